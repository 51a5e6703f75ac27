// Stand-in for the phone's screen and touch (the Forms Android activity and its renderers):
// prints what the current page shows after each change, presses the button or toolbar item a
// typed line names, taps board tile N on "tap N", goes back on "back", and prints each alert
// and answers it from the next typed line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AdCustomView;
using Guzzles;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AlphaSlidePro.Droid
{
    public class Screen
    {
        readonly NavigationPage navigation;
        readonly TextWriter output;
        readonly Queue<AlertArguments> alerts = new Queue<AlertArguments>();
        readonly Timer refresh;
        string shown, seen;

        Screen(Application app, TextWriter output)
        {
            this.output = output;
            navigation = (NavigationPage)app.MainPage;
            navigation.Pushed += (s, e) => Switch(navigation.StackDepth > 1 ? navigation.Navigation.NavigationStack[navigation.StackDepth - 2] : null, e.Page);
            navigation.Popped += (s, e) => Switch(e.Page, navigation.CurrentPage);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                lock (alerts)
                    alerts.Enqueue(alert);
                Write("[alert] " + alert.Title + ": " + alert.Message + "  (" + string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(a => a != null)) + ")");
            });
            SynchronizationContext.SetSynchronizationContext(new MainLooper(this));
            refresh = new Timer(_ => Refresh(), null, 300, 300);
        }

        // What LoadApplication does on the phone: starts the app and shows its main page.
        public static Screen LoadApplication(Application app, TextWriter output)
        {
            var screen = new Screen(app, output);
            app.SendStart();
            screen.Switch(null, screen.navigation);
            return screen;
        }

        public AlertArguments Alert
        {
            get { lock (alerts) return alerts.Count > 0 ? alerts.Peek() : null; }
        }

        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
                Do(line.Trim());
        }

        public void Do(string line)
        {
            AlertArguments alert;
            lock (alerts)
                alert = alerts.Count > 0 ? alerts.Dequeue() : null;
            Page page = navigation.CurrentPage;
            if (alert != null)
                alert.SetResult(alert.Accept != null && line.Equals(alert.Accept.Trim(), StringComparison.OrdinalIgnoreCase));
            else if (line.StartsWith("tap ") && int.TryParse(line.Substring(4), out int cell))
                Tap(cell);
            else if (line == "back")
                navigation.PopAsync();
            else if (Find<Button>(page).FirstOrDefault(b => b.IsVisible && b.IsEnabled && Named(b.Text, line)) is Button button)
                ((IButtonController)button).SendClicked();
            else if (page.ToolbarItems.FirstOrDefault(t => Named(t.Text, line)) is ToolbarItem item)
                ((IMenuItemController)item).Activate();
            else if (line.Length > 0)
                Write("Nothing on this page is named \"" + line + "\".");
        }

        void Tap(int cell)
        {
            var squares = Find<XuzzleSquare>(navigation.CurrentPage).ToList();
            int num = (int)Math.Round(Math.Sqrt(squares.Count + 1));
            var square = squares.FirstOrDefault(s => s.Row * num + s.Col == cell);
            var tap = square?.GestureRecognizers.OfType<TapGestureRecognizer>().First();
            if (tap == null)
                Write("No tile at " + cell + ".");
            else
                tap.Command.Execute(tap.CommandParameter);
        }

        // A page on the phone has its renderer: Forms holds back its alerts until it is marked so.
        static readonly System.Reflection.PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled");

        void Switch(Page from, Page to)
        {
            ((IPageController)from)?.SendDisappearing();
            PlatformEnabled.SetValue(navigation.CurrentPage, true);
            to.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            ((IPageController)to).SendAppearing();
            Refresh();
        }

        static bool Named(string text, string line) =>
            text != null && text.Trim().Equals(line, StringComparison.OrdinalIgnoreCase);

        static IEnumerable<T> Find<T>(Element element) where T : Element =>
            ((IElementController)element).LogicalChildren.SelectMany(child => child is T found ? new[] { found } : Find<T>(child));

        // Prints the page once it has stayed the same since the last look.
        void Refresh()
        {
            string now;
            try
            {
                now = Render();
            }
            catch (InvalidOperationException)
            {
                return;
            }
            // Unlike a real screen, a page state that changes again within one 300 ms tick is
            // never printed, since printing needs two equal renders in a row.
            if (now == seen && now != shown)
            {
                shown = now;
                Write(now);
            }
            seen = now;
        }

        public string Render()
        {
            Page page = navigation.CurrentPage;
            var text = new StringBuilder("==== " + page.GetType().Name + " ====\n");
            text.AppendLine("Toolbar: " + string.Join(" | ", page.ToolbarItems.Select(t => t.Text.Trim())));
            Render(page, text);
            return text.ToString();
        }

        static void Render(Element element, StringBuilder text)
        {
            if (element is VisualElement view && !view.IsVisible)
                return;
            switch (element)
            {
                case Button button:
                    text.AppendLine("[ " + button.Text.Trim() + " ]");
                    return;
                case Label label:
                    if (!string.IsNullOrWhiteSpace(label.Text))
                        text.AppendLine(label.Text);
                    return;
                case AdMobView ad:
                    text.AppendLine("(ad banner " + ad.AdUnitId + ")");
                    return;
                case AbsoluteLayout board when board.Children.Count > 0:
                    var squares = board.Children.OfType<XuzzleSquare>().ToList();
                    int num = (int)Math.Round(Math.Sqrt(squares.Count + 1));
                    for (int row = 0; row < num; row++)
                    {
                        for (int col = 0; col < num; col++)
                        {
                            var square = squares.FirstOrDefault(s => s.Row == row && s.Col == col);
                            text.Append($"{row * num + col,3}:" + (square == null ? " " : ((Label)square.Content).Text));
                        }
                        text.AppendLine();
                    }
                    return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
                Render(child, text);
        }

        void Write(string text)
        {
            lock (output)
                output.WriteLine(text);
        }

        // The phone's main loop: runs what the app posts to it, and reports an exception the app
        // leaves uncaught instead of ending the program.
        class MainLooper : SynchronizationContext
        {
            readonly Screen screen;

            public MainLooper(Screen screen) => this.screen = screen;

            /// <summary>
            /// Unlike the phone's single main thread, each posted callback gets its own thread-pool
            /// thread, so two continuations may run at the same time or out of order.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state) => ThreadPool.QueueUserWorkItem(_ =>
            {
                SetSynchronizationContext(this);
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    screen.Write("[error] " + e.GetType().Name + ": " + e.Message);
                }
            });
        }
    }
}
