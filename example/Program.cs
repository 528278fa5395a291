// The phone's stand-in: starts the app on its main thread, prints the screen, then reads commands
// from standard input, one a line, runs each on the main thread as a user's touch and prints the
// screen again. Commands: show, tap TEXT, toggle NAME, slide NAME VALUE, enter ROW COL TEXT,
// swipe up|down|left|right, back, bluetooth on|off, wait MS, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;

namespace RalraRex
{
    public class Program
    {
        public static async Task Main()
        {
            App app = null;
            await Device.InvokeOnMainThreadAsync(() =>
            {
                app = new App();
                app.MainPage.SendAppearing();
            });
            await Device.InvokeOnMainThreadAsync(() => Show(app));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                string command = line.Split(' ')[0];
                string rest = line.Substring(command.Length).Trim();
                if (command == "quit")
                    break;
                if (command == "wait" && int.TryParse(rest, out int ms))
                    Thread.Sleep(ms);
                else if (command != "")
                    await Device.InvokeOnMainThreadAsync(() => Run(app, command, rest));
                await Device.InvokeOnMainThreadAsync(() => Show(app));
            }
        }

        private static void Run(App app, string command, string rest)
        {
            var navigation = (NavigationPage)app.MainPage;
            var page = (ContentPage)navigation.CurrentPage;
            var views = Views(page.Content).ToList();
            string[] args = rest.Split(' ', 3);
            switch (command)
            {
                case "show":
                    break;
                case "tap":
                    var button = views.OfType<Button>().FirstOrDefault(b => b.IsEnabled && b.Text == rest);
                    if (button == null)
                        Console.WriteLine("No enabled button " + rest);
                    else
                        button.SendClicked();
                    break;
                case "toggle":
                    if (Named(page, rest) is Switch toggle)
                        toggle.IsToggled = !toggle.IsToggled;
                    else
                        Console.WriteLine("No switch " + rest);
                    break;
                case "slide":
                    if (Named(page, args[0]) is Slider slider && args.Length == 2
                        && double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                        slider.Value = value;
                    else
                        Console.WriteLine("No slider and value in: " + rest);
                    break;
                case "enter":
                    var entry = views.OfType<Entry>().FirstOrDefault(e => args.Length >= 2
                        && Grid.GetRow(e).ToString() == args[0] && Grid.GetColumn(e).ToString() == args[1]);
                    if (entry == null)
                        Console.WriteLine("No entry at row and column " + rest);
                    else
                    {
                        entry.Text = args.Length > 2 ? args[2] : "";
                        entry.SendCompleted();
                    }
                    break;
                case "swipe":
                    View swiped = null;
                    SwipeGestureRecognizer recognizer = null;
                    if (Enum.TryParse(rest, true, out SwipeDirection direction))
                        foreach (var view in views)
                            if (recognizer == null)
                            {
                                swiped = view;
                                recognizer = view.GestureRecognizers.FirstOrDefault(g => g.Direction == direction);
                            }
                    if (recognizer == null)
                        Console.WriteLine("Nothing to swipe " + rest);
                    else
                        recognizer.SendSwiped(swiped, direction);
                    break;
                case "back":
                    navigation.PopAsync();
                    break;
                case "bluetooth":
                    if (rest == "on" || rest == "off")
                        CrossBluetoothLE.Current.State = rest == "on" ? BluetoothState.On : BluetoothState.Off;
                    else
                        Console.WriteLine("Unknown command: " + command + " " + rest);
                    break;
                default:
                    Console.WriteLine("Unknown command: " + command + " " + rest);
                    break;
            }
        }

        private static IEnumerable<View> Views(View view)
        {
            if (view == null || !view.IsVisible)
                yield break;
            yield return view;
            foreach (var child in Children(view).ToList())
                foreach (var descendant in Views(child))
                    yield return descendant;
        }

        private static IEnumerable<View> Children(View view)
        {
            return view is ScrollView scroll ? new[] { scroll.Content }
                : view is StackLayout stack ? stack.Children
                : view is Grid grid ? grid.Children
                : Enumerable.Empty<View>();
        }

        private static object Named(Page page, string name)
        {
            return page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(page);
        }

        private static void Show(App app)
        {
            var page = (ContentPage)((NavigationPage)app.MainPage).CurrentPage;
            var names = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.GetValue(page) is View).ToDictionary(f => f.GetValue(page), f => f.Name);
            Console.WriteLine("=== " + page.Title);
            Print(page.Content, names);
            Console.WriteLine();
        }

        private static void Print(View view, Dictionary<object, string> names)
        {
            if (view == null || !view.IsVisible)
                return;
            if (view is Grid grid)
                foreach (var row in grid.Children.Where(c => c.IsVisible).GroupBy(Grid.GetRow).OrderBy(r => r.Key))
                    Console.WriteLine(string.Join(" | ", row.OrderBy(Grid.GetColumn).Select(c => Cell(c, names))));
            else if (view is Layout)
                foreach (var child in Children(view))
                    Print(child, names);
            else if (Cell(view, names) != "")
                Console.WriteLine(Cell(view, names));
        }

        private static string Cell(View view, Dictionary<object, string> names)
        {
            names.TryGetValue(view, out string name);
            switch (view)
            {
                case Label label:
                    return label.Text ?? "";
                case Button button:
                    return button.IsEnabled ? $"[{button.Text}]" : $"[{button.Text} (disabled)]";
                case Entry entry:
                    return $"<{entry.Text}>";
                case Switch toggle:
                    return $"{name} {(toggle.IsToggled ? "on" : "off")}";
                case Slider slider:
                    return $"{name} {slider.Value}";
                default:
                    return "";
            }
        }
    }
}
