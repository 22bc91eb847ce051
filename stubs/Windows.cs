// Stand-in for Silverlight for Windows Phone's System.Windows core: dependency objects with their
// value store and bindings, the element tree, the application, the dispatcher (the phone's one UI
// thread) and the message box. It draws nothing; the phone (Phone.cs) shows a page as text.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Data;
using System.Windows.Resources;
using System.Windows.Threading;
using PhoneStandIn;

namespace System.Windows
{
    public class DependencyProperty
    {
        internal readonly string Name;
        internal readonly Type PropertyType;

        internal DependencyProperty(string name, Type propertyType)
        {
            Name = name;
            PropertyType = propertyType;
        }
    }

    /// <summary>A value store keyed by property name; a stored Binding is read through at each read.</summary>
    public class DependencyObject
    {
        /// <summary>
        /// Values are keyed by property name, and no change callback or binding update runs when
        /// one is written, unlike the platform's property system; a bound value stays current only
        /// because Read fetches it at each read.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }

        public object GetValue(DependencyProperty dp)
        {
            return Read(dp.Name, dp.PropertyType, null);
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            Write(dp.Name, value);
        }

        internal bool HasValue(string name)
        {
            return values.ContainsKey(name);
        }

        internal object Read(string name, Type type, object fallback)
        {
            object value;
            if (!values.TryGetValue(name, out value)) return fallback;
            var binding = value as Binding;
            // A binding whose source gives null, or a value that converts to null, yields the
            // fallback instead.
            return binding == null ? value : Converter.To(binding.Read(this as FrameworkElement, type), type) ?? fallback;
        }

        internal void Write(string name, object value)
        {
            object old;
            var binding = values.TryGetValue(name, out old) ? old as Binding : null;
            // A write to a property holding a two-way binding goes to the bound source and keeps
            // the binding, whereas a write over a one-way binding replaces it.
            if (binding != null && binding.TwoWay && !(value is Binding))
                binding.Write(this as FrameworkElement, value);
            else
                values[name] = value;
        }

        protected T Get<T>(T fallback = default(T), [CallerMemberName] string name = null)
        {
            return (T)Read(name, typeof(T), fallback);
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            Write(name, value);
        }
    }

    public enum Visibility { Visible, Collapsed }

    public enum TextAlignment { Center, Left, Right }

    public struct FontWeight
    {
        internal bool IsBold;
    }

    public static class FontWeights
    {
        public static FontWeight Bold { get { return new FontWeight { IsBold = true }; } }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get { return Get<Visibility>(); } set { Set(value); } }
        public Media.Transform RenderTransform { get { return Get<Media.Transform>(); } set { Set(value); } }
        public Point RenderTransformOrigin { get { return Get<Point>(); } set { Set(value); } }
        public Media.Geometry Clip { get { return Get<Media.Geometry>(); } set { Set(value); } }

        /// <summary>
        /// Tap is raised only on the element tapped and does not bubble up to its ancestors, unlike
        /// the phone's routed Tap event.
        /// </summary>
        public event EventHandler<Input.GestureEventArgs> Tap;

        internal void RaiseTap()
        {
            if (Tap != null) Tap(this, new Input.GestureEventArgs { OriginalSource = this });
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public FrameworkElement()
        {
            Resources = new ResourceDictionary();
        }

        public string Name { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public ResourceDictionary Resources { get; private set; }
        public double Width { get { return Get(double.NaN); } set { Set(value); } }
        public double Height { get { return Get(double.NaN); } set { Set(value); } }

        /// <summary>Inherited from the parent unless set here.</summary>
        public object DataContext
        {
            get { return HasValue("DataContext") ? Get<object>() : Parent == null ? null : Parent.DataContext; }
            set { Set(value); }
        }

        public object FindName(string name)
        {
            object found;
            for (var e = this; e != null; e = e.Parent)
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out found)) return found;
            return null;
        }

        /// <summary>The elements below this one in the tree, in order.</summary>
        internal virtual IEnumerable<FrameworkElement> VisualChildren()
        {
            return Enumerable.Empty<FrameworkElement>();
        }

        internal void Adopt(object child)
        {
            var element = child as FrameworkElement;
            if (element != null) element.Parent = this;
        }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point && (Point)o == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y); }
    }

    public struct Size
    {
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        public override bool Equals(object o) { return o is Size && (Size)o == this; }
        public override int GetHashCode() { return Width.GetHashCode() ^ Height.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0}x{1}", Width, Height); }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            // Of the phone's theme resources only PhoneAccentColor is present, and it is fixed
            // rather than taken from the user's chosen theme.
            Resources = new ResourceDictionary { { "PhoneAccentColor", Media.Color.FromArgb(255, 27, 161, 226) } };
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public UIElement RootVisual { get; set; }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            return new StreamResourceInfo { Stream = Xaml.Open(uriResource) };
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.Load(component, resourceLocator);
        }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    /// <summary>Prints its caption and text; with OKCancel, the screen behind it too, and the next input line, ok or cancel, answers.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // The OK box prints and returns OK at once instead of waiting for the user to dismiss
            // it.
            if (button == MessageBoxButton.OK)
            {
                Phone.Print("-- message " + caption + "\n" + messageBoxText);
                return MessageBoxResult.OK;
            }
            Phone.Print(Phone.Current.Screen() + "\n-- message " + caption + "\n" + messageBoxText + "\n-- ok or cancel?");
            return (Phone.ReadLine() ?? "").Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public Stream Stream { get; internal set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>{Binding Path, Mode=TwoWay, Converter=...} against the element's inherited DataContext.</summary>
    internal class Binding
    {
        internal string Path = "";
        internal bool TwoWay;
        internal IValueConverter Converter;

        internal object Read(FrameworkElement target, Type type)
        {
            var source = target == null ? null : target.DataContext;
            var property = source == null || Path == "" ? null : source.GetType().GetProperty(Path);
            var value = property == null ? source : property.GetValue(source);
            // The converter always gets null as its parameter and the current culture, since this
            // binding has no ConverterParameter or ConverterCulture.
            return Converter == null ? value : Converter.Convert(value, type, null, CultureInfo.CurrentCulture);
        }

        internal void Write(FrameworkElement target, object value)
        {
            var source = target.DataContext;
            var property = source.GetType().GetProperty(Path);
            property.SetValue(source, System.Windows.Converter.To(value, property.PropertyType));
        }
    }
}

namespace System.Windows
{
    /// <summary>Turns XAML text and bound values into the type of the property that takes them.</summary>
    internal static class Converter
    {
        internal static object To(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            var text = value as string;
            if (type == typeof(string)) return string.Format(CultureInfo.InvariantCulture, "{0}", value);
            if (text == null) return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Media.ImageSource)) return new Media.Imaging.BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(Point))
            {
                var xy = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return new Point(xy[0], xy[1]);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The phone's one UI thread: BeginInvoke queues work that the phone runs in order. Work started
    /// in the background (the phone's Rx, the camera) is counted, so the phone can run to rest.
    /// </summary>
    public class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();
        private readonly Queue<Action> queue = new Queue<Action>();
        private int running;

        /// <summary>
        /// Unlike the platform's method, this returns nothing, and queued work runs only when the
        /// phone calls RunToRest.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Runs work off the UI thread; an exception that escapes it reaches the phone's loop.</summary>
        internal void Start(Action work)
        {
            lock (queue) running++;
            new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // The exception is rethrown on the UI thread with its original stack trace,
                    // where Phone.Run reports it and closes the app.
                    BeginInvoke(() => Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw());
                }
                finally
                {
                    lock (queue)
                    {
                        running--;
                        Monitor.PulseAll(queue);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Runs the queue until it is empty and, when told to wait, no background work is running.</summary>
        internal void RunToRest(bool wait = true)
        {
            while (true)
            {
                Action next;
                lock (queue)
                {
                    while (wait && queue.Count == 0 && running > 0) Monitor.Wait(queue);
                    if (queue.Count == 0) return;
                    next = queue.Dequeue();
                }
                next();
            }
        }

        internal void Clear()
        {
            lock (queue) queue.Clear();
        }
    }
}
