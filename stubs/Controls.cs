// Stand-in for Silverlight for Windows Phone's System.Windows.Controls, .Shapes and .Input: the
// controls that the pages' XAML uses, with the members that the code calls. Nothing is laid out.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            owner.Adopt(item);
            base.InsertItem(index, item);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IEnumerable<FrameworkElement> VisualChildren()
        {
            return Children.OfType<FrameworkElement>();
        }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class Canvas : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get { return Get<string>(); } set { Set(value); } }
        public TextAlignment TextAlignment { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public Brush Foreground { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get { return Get<ImageSource>(); } set { Set(value); } }
    }

    public class Control : FrameworkElement
    {
        /// <summary>The control that has the focus on the phone's screen.</summary>
        internal static Control Focused;

        public bool IsEnabled { get { return Get(true); } set { Set(value); } }

        public event RoutedEventHandler GotFocus;

        /// <summary>
        /// In this stub Focus always succeeds and raises GotFocus at once, even for a disabled
        /// control, unlike Silverlight, which returns false for a control that cannot take the
        /// focus.
        /// </summary>
        public bool Focus()
        {
            Focused = this;
            if (GotFocus != null) GotFocus(this, new RoutedEventArgs { OriginalSource = this });
            return true;
        }
    }

    public class ContentControl : Control
    {
        public object Content
        {
            get { return Get<object>(); }
            set
            {
                Adopt(value);
                Set(value);
            }
        }

        internal override IEnumerable<FrameworkElement> VisualChildren()
        {
            var element = Content as FrameworkElement;
            return element == null ? base.VisualChildren() : new[] { element };
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class CheckBox : ContentControl
    {
        public bool? IsChecked { get { return Get<bool?>(false); } set { Set(value); } }
    }

    public class UserControl : ContentControl { }

    public class PasswordBox : Control
    {
        public string Password { get { return Get(""); } set { Set(value); } }

        public event TextCompositionEventHandler TextInputStart;

        /// <summary>
        /// In this stub SelectAll does nothing, unlike Silverlight, where it selects the whole
        /// password.
        /// </summary>
        public void SelectAll() { }

        internal void RaiseTextInputStart(string text)
        {
            if (TextInputStart != null) TextInputStart(this, new TextCompositionEventArgs { Text = text });
        }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>Builds one copy of its ItemTemplate per item of ItemsSource, the item as its DataContext.</summary>
    public class ItemsControl : Control
    {
        private readonly Dictionary<object, FrameworkElement> copies = new Dictionary<object, FrameworkElement>();

        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        internal override IEnumerable<FrameworkElement> VisualChildren()
        {
            if (ItemsSource == null || ItemTemplate == null) return base.VisualChildren();
            return ItemsSource.Cast<object>().ToList().Select(item =>
            {
                FrameworkElement copy;
                if (!copies.TryGetValue(item, out copy)) copies[item] = copy = ItemTemplate.LoadContent(item, this);
                return copy;
            }).ToList();
        }
    }

    public class ListBox : ItemsControl
    {
        /// <summary>
        /// Nothing in this stub raises SelectionChanged, unlike Silverlight's ListBox, which raises
        /// it whenever the selection changes.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }

    public class TextCompositionEventArgs : RoutedEventArgs
    {
        public string Text { get; internal set; }
    }

    public delegate void TextCompositionEventHandler(object sender, TextCompositionEventArgs e);
}
