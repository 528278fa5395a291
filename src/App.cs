using RalraRex.Views;
using Xamarin.Forms;

namespace RalraRex
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new ScanResultPage());
        }
    }
}
