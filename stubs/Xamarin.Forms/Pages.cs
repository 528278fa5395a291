// Stand-in for Xamarin.Forms' application, pages and navigation; no renderer.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application
    {
        public static Application Current { get; private set; }
        public Page MainPage { get; set; }

        public Application()
        {
            Current = this;
        }
    }

    public class Page
    {
        static readonly Dispatcher dispatcher = new Dispatcher();

        public string Title { get; set; }
        public INavigation Navigation { get; internal set; }
        public Dispatcher Dispatcher => dispatcher;

        public Task DisplayAlert(string title, string message, string cancel)
        {
            Console.WriteLine($"ALERT {title}: {message} [{cancel}]");
            return Task.CompletedTask;
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        public void SendAppearing() => OnAppearing();
        public void SendDisappearing() => OnDisappearing();
    }

    public class ContentPage : Page
    {
        public View Content { get; set; }
    }

    public interface INavigation
    {
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PopToRootAsync();
    }

    public class NavigationPage : Page, INavigation
    {
        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root)
        {
            Navigation = this;
            Add(root);
        }

        public Page CurrentPage => stack[stack.Count - 1];

        void Add(Page page)
        {
            page.Navigation = this;
            stack.Add(page);
        }

        protected override void OnAppearing() => CurrentPage.SendAppearing();

        public Task PushAsync(Page page)
        {
            CurrentPage.SendDisappearing();
            Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            var leaving = stack.Count > 1 ? CurrentPage : null;
            if (leaving != null)
                Leave(stack.Count - 1);
            return Task.FromResult(leaving);
        }

        public Task PopToRootAsync()
        {
            if (stack.Count > 1)
                Leave(1);
            return Task.CompletedTask;
        }

        void Leave(int keep)
        {
            var leaving = CurrentPage;
            stack.RemoveRange(keep, stack.Count - keep);
            leaving.SendDisappearing();
            CurrentPage.SendAppearing();
        }
    }
}
