// Stand-in for Silverlight for Windows Phone's navigation: PhoneApplicationFrame, NavigationService
// and NavigationContext. Navigate runs later on the dispatcher, as on the phone; the back stack keeps
// the pages left, and GoBack shows the same page again.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using PhoneStandIn;

namespace System.Windows.Navigation
{
    /// <summary>
    /// In this stub these arguments carry no Uri or NavigationMode, unlike Silverlight's, which
    /// name the target and tell a new navigation from a back one.
    /// </summary>
    public class NavigationEventArgs : EventArgs { }

    public class NavigatingCancelEventArgs : CancelEventArgs { }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public class JournalEntry
    {
        internal PhoneApplicationPage Page;

        public Uri Source { get; internal set; }
    }

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    public sealed class NavigationService
    {
        private readonly PhoneApplicationFrame frame;
        private readonly List<JournalEntry> backStack = new List<JournalEntry>();
        private Uri current;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack { get { return backStack.Count > 0; } }

        public bool Navigate(Uri source)
        {
            Dispatcher.Current.BeginInvoke(() => Show(source, null));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No entries in back stack to navigate to.");
            Dispatcher.Current.BeginInvoke(() =>
            {
                var entry = RemoveBackEntry();
                if (entry != null) Show(entry.Source, entry.Page);
            });
        }

        public JournalEntry RemoveBackEntry()
        {
            var entry = backStack.LastOrDefault();
            if (entry != null) backStack.RemoveAt(backStack.Count - 1);
            return entry;
        }

        /// <summary>Leaves the page shown for the one at uri: a new one, or the one kept on the back stack.</summary>
        private void Show(Uri uri, PhoneApplicationPage page)
        {
            var mapped = frame.UriMapper == null ? uri : frame.UriMapper.MapUri(uri);
            var parts = mapped.OriginalString.Split(new[] { '?' }, 2);
            var back = page != null;
            if (!back)
            {
                var type = typeof(Phone).Assembly.GetType(Xaml.ClassOf(new Uri(parts[0], UriKind.Relative)), true);
                page = (PhoneApplicationPage)Activator.CreateInstance(type);
                page.NavigationContext = new NavigationContext((parts.Length > 1 ? parts[1].Split('&') : new string[0])
                    .Select(p => p.Split(new[] { '=' }, 2))
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : ""));
            }
            var old = frame.Content as PhoneApplicationPage;
            if (old != null)
            {
                // This stub never reads Cancel on these arguments, so the page changes anyway,
                // unlike Silverlight, where cancelling in OnNavigatingFrom keeps the current page.
                old.NavigatingFrom(new NavigatingCancelEventArgs());
                if (!back) backStack.Add(new JournalEntry { Source = current, Page = old });
                old.NavigatedFrom(new NavigationEventArgs());
            }
            page.NavigationService = this;
            if (frame.Orientation != PageOrientation.None) page.Orientation = frame.Orientation;
            current = uri;
            frame.Content = page;
            page.NavigatedTo(new NavigationEventArgs());
        }
    }
}
