// Stand-in for the phone itself, the program's Main: boots the app as the phone does, shows the page
// as text and takes one command a line (taps, typing, the application bar, the back key, turning the
// phone, the camera button, the camera's scene, gestures), running the work already queued before each
// and the app to rest after each, unless the line ends in " &".
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneStandIn
{
    public class Phone
    {
        /// <summary>Where the phone reads commands and answers, and where it prints.</summary>
        public static TextReader Input = Console.In;
        public static TextWriter Output = Console.Out;

        /// <summary>How many words each command needs after its name.</summary>
        private static readonly Dictionary<string, int> Needs = new Dictionary<string, int>
        {
            { "tap", 1 }, { "type", 2 }, { "bar", 1 }, { "turn", 1 }, { "shutter", 1 }, { "scene", 1 }, { "flick", 2 }, { "drag", 3 }, { "pinch", 2 }
        };

        private PhoneApplicationFrame frame;

        /// <summary>The phone that runs the app, whose screen shows behind a question.</summary>
        internal static Phone Current;

        public bool Closed { get; private set; }

        public static void Main(string[] args)
        {
            var phone = Boot(args.Length > 0 ? args[0] : null);
            string line;
            while (!phone.Closed && (line = ReadLine()) != null)
                phone.Do(line);
        }

        internal static void Print(string text)
        {
            Output.WriteLine(text);
        }

        internal static string ReadLine()
        {
            return Input.ReadLine();
        }

        /// <summary>Creates the app, raises Launching and opens the manifest's DefaultTask page, or the uri given.</summary>
        public static Phone Boot(string uri = null)
        {
            Dispatcher.Current.Clear();
            PhotoCamera.Scene = null;
            CameraButtons.Reset();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) store.CreateDirectory("Shared/ShellContent");
            var phone = Current = new Phone();
            phone.Run(() =>
            {
                // The app class is the first Application subclass that reflection finds in this
                // assembly, not a class that a package manifest names.
                var appType = typeof(Phone).Assembly.GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
                var app = (Application)Activator.CreateInstance(appType);
                phone.frame = (PhoneApplicationFrame)app.RootVisual;
                PhoneApplicationService.Raise("Launching");
                var manifest = XDocument.Load(Xaml.Open(new Uri("Properties/WMAppManifest.xml", UriKind.Relative)));
                var start = "/" + (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage");
                phone.frame.NavigationService.Navigate(new Uri(uri ?? start, UriKind.Relative));
            });
            return phone;
        }

        /// <summary>Runs the work already queued for the UI thread, as the phone does while idle, then one command, then
        /// the app to rest, and prints the screen; one that ends in " &" lets the next come at once.</summary>
        public void Do(string command)
        {
            var words = command.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var toRest = words.LastOrDefault() != "&";
            if (!toRest) words = words.Take(words.Length - 1).ToArray();
            if (words.Length == 0 || Closed) return;
            int needed;
            if (Needs.TryGetValue(words[0], out needed) && words.Length <= needed) words = new[] { "help" };
            Run(() =>
            {
                // Queued work runs here without waiting for background threads, so a reply that a
                // background thread has not yet posted arrives only after a later command; on the
                // phone the UI thread runs queued work on its own while the user acts.
                Dispatcher.Current.RunToRest(false);
                Command(words[0], words.Skip(1).ToArray());
            }, toRest);
        }

        private void Run(Action action, bool toRest = true)
        {
            try
            {
                action();
                if (!toRest) return;
                Dispatcher.Current.RunToRest();
            }
            catch (Exception e)
            {
                Print("-- the app stopped on an exception that it did not handle:\n" + e);
                Closed = true;
                return;
            }
            if (!Closed) Print(Screen());
        }

        private PhoneApplicationPage Page { get { return (PhoneApplicationPage)frame.Content; } }

        private void Command(string verb, string[] args)
        {
            var rest = string.Join(" ", args);
            switch (verb)
            {
                case "tap":
                    var element = Find(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
                    if (element == null) return;
                    // Tap and then Click are raised at once on the element found; no touch down,
                    // pointer capture or release happens as on the phone.
                    element.RaiseTap();
                    if (element is Button) ((Button)element).RaiseClick();
                    if (element is CheckBox) ((CheckBox)element).IsChecked = ((CheckBox)element).IsChecked != true;
                    break;
                case "type":
                    var box = Find(args[0], 0) as PasswordBox;
                    if (box == null) return;
                    var text = string.Join(" ", args.Skip(1));
                    box.Focus();
                    // The whole text arrives as one TextInputStart and one Password write, not as
                    // one key after another as on the phone's keyboard.
                    box.RaiseTextInputStart(text);
                    box.Password = text;
                    break;
                case "bar":
                    var bar = Page.ApplicationBar;
                    var item = bar == null ? null : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(i => i.Text == rest);
                    if (item == null || !item.IsEnabled) Print("-- no enabled application bar item " + rest);
                    else item.RaiseClick();
                    break;
                case "back":
                    var e = new CancelEventArgs();
                    Page.BackKeyPress(e);
                    if (e.Cancel) return;
                    if (frame.NavigationService.CanGoBack) frame.NavigationService.GoBack();
                    else Close();
                    break;
                case "turn":
                    // The orientation is applied whatever the page's SupportedOrientations allows,
                    // unlike the phone, which turns only a page that supports the new orientation.
                    frame.Orientation = (PageOrientation)Enum.Parse(typeof(PageOrientation), rest.Replace("-", ""), true);
                    Page.OrientationChanged(frame.Orientation);
                    break;
                case "shutter":
                    CameraButtons.Press(rest);
                    break;
                case "scene":
                    PhotoCamera.Scene = Path.GetFullPath(rest);
                    break;
                case "flick":
                case "drag":
                case "pinch":
                    var target = Find(args[0], 0);
                    var listener = target == null ? null : GestureService.GetGestureListener(target);
                    var n = args.Skip(1).Select(a => double.Parse(a, CultureInfo.InvariantCulture)).ToArray();
                    if (listener == null) Print("-- " + args[0] + " takes no gestures");
                    else if (verb == "flick") listener.RaiseFlick(target, n[0]);
                    else if (verb == "drag") listener.RaiseDrag(target, n[0], n[1]);
                    else listener.RaisePinch(target, n[0]);
                    break;
                case "quit":
                    Close();
                    break;
                default:
                    Print("-- commands: tap NAME [N], type NAME TEXT, bar TEXT, back, turn landscape|landscape-right|portrait, shutter half|full|release, scene FILE, flick NAME VX, drag NAME DX DY, pinch NAME RATIO, quit");
                    break;
            }
        }

        /// <summary>The app leaves its page and closes.</summary>
        private void Close()
        {
            Page.NavigatingFrom(new System.Windows.Navigation.NavigatingCancelEventArgs());
            Page.NavigatedFrom(new System.Windows.Navigation.NavigationEventArgs());
            PhoneApplicationService.Raise("Closing");
            Closed = true;
            Print("-- the app has closed");
        }

        /// <summary>The visible element named so; with item, inside that item (from 1) of the visible list.</summary>
        private FrameworkElement Find(string name, int item)
        {
            // An element counts as on the screen when it and every ancestor are Visible; position,
            // size, clip and covering are not checked, so unlike a real touch a command can reach
            // an element that is scrolled away or hidden behind another.
            var within = item == 0 ? Visible(Page) : Visible(Page).OfType<ItemsControl>().SelectMany(list => list.VisualChildren().Skip(item - 1).Take(1)).SelectMany(Visible);
            var found = within.FirstOrDefault(e => e.Name == name);
            if (found == null) Print("-- no " + name + (item > 0 ? " in item " + item : "") + " on the screen");
            else if (found is Control && !((Control)found).IsEnabled) Print("-- " + name + " is disabled");
            else return found;
            return null;
        }

        /// <summary>The element and the visible ones below it, in tree order.</summary>
        private static IEnumerable<FrameworkElement> Visible(FrameworkElement element)
        {
            if (element.Visibility != Visibility.Visible) return Enumerable.Empty<FrameworkElement>();
            return new[] { element }.Concat(element.VisualChildren().SelectMany(Visible));
        }

        /// <summary>The page's class, each visible element that shows something, then the application bar.</summary>
        public string Screen()
        {
            var screen = new StringBuilder("== " + Page.GetType().Name + " (" + Page.Orientation + ")\n");
            Show(Page, "", screen);
            var bar = Page.ApplicationBar;
            if (bar != null)
                foreach (var item in bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()))
                    screen.AppendLine((item is ApplicationBarIconButton ? "[bar] " : "[menu] ") + item.Text + (item.IsEnabled ? "" : " (disabled)"));
            return screen.ToString().TrimEnd();
        }

        private static void Show(FrameworkElement element, string prefix, StringBuilder screen)
        {
            if (element.Visibility != Visibility.Visible) return;
            var parts = new List<string>();
            var what = What(element);
            if (what != null) parts.Add(what);
            var transform = element.RenderTransform as CompositeTransform;
            if (transform != null && (transform.ScaleX != 1 || transform.ScaleY != 1 || transform.TranslateX != 0 || transform.TranslateY != 0 || transform.Rotation != 0))
                parts.Add(string.Format(CultureInfo.InvariantCulture, "scale {0:0.##},{1:0.##} offset {2:0.##},{3:0.##} rotation {4:0.##}", transform.ScaleX, transform.ScaleY, transform.TranslateX, transform.TranslateY, transform.Rotation));
            if (element is Control && !((Control)element).IsEnabled) parts.Add("(disabled)");
            if (element == Control.Focused) parts.Add("(focus)");
            if (parts.Count > 0) screen.AppendLine(prefix + (element.Name ?? element.GetType().Name) + ": " + string.Join(" ", parts));
            var number = 0;
            if (element is Button) return;
            foreach (var child in element.VisualChildren())
                Show(child, element is ItemsControl ? prefix + "  " + ++number + ". " : prefix, screen);
        }

        private static string What(FrameworkElement element)
        {
            if (element is TextBlock) return ((TextBlock)element).Text;
            if (element is PasswordBox) return "[" + new string('•', ((PasswordBox)element).Password.Length) + "]";
            if (element is CheckBox) return ((CheckBox)element).IsChecked == true ? "[x]" : "[ ]";
            if (element is ProgressBar) return "(progress)";
            if (element is ItemsControl) return element.VisualChildren().Count() + " items";
            if (element is Image) return Picture(((Image)element).Source);
            var panel = element as Panel;
            var viewfinder = panel == null ? null : panel.Background as VideoBrush;
            var zoom = viewfinder == null ? null : viewfinder.RelativeTransform as CompositeTransform;
            if (viewfinder != null) return "[viewfinder " + viewfinder.Camera.Resolution + (zoom != null && zoom.ScaleX != 1 ? " zoom " + zoom.ScaleX : "") + "]";
            var button = element as Button;
            if (button == null) return null;
            var content = button.Content as FrameworkElement;
            return content == null ? "[" + button.Content + "]" : "[" + What(content) + "]";
        }

        private static string Picture(ImageSource source)
        {
            var bitmap = source as BitmapSource;
            if (bitmap == null) return "(no picture)";
            var image = bitmap as BitmapImage;
            return image != null && image.UriSource != null ? image.UriSource.OriginalString : bitmap.PixelWidth + "x" + bitmap.PixelHeight;
        }
    }
}
