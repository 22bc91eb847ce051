// Stand-in for the phone's Microsoft.Phone.Shell: the application's lifetime events, the
// application bar, and the start tile, whose update the phone prints.
using System;
using System.Collections;
using System.Collections.Generic;
using PhoneStandIn;

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>Raises the named lifetime event on each service the application holds.</summary>
        internal static void Raise(string lifetimeEvent)
        {
            foreach (var service in System.Windows.Application.Current.ApplicationLifetimeObjects)
            {
                var s = service as PhoneApplicationService;
                if (s == null) continue;
                if (lifetimeEvent == "Launching" && s.Launching != null) s.Launching(s, new LaunchingEventArgs());
                if (lifetimeEvent == "Activated" && s.Activated != null) s.Activated(s, new ActivatedEventArgs());
                if (lifetimeEvent == "Deactivated" && s.Deactivated != null) s.Deactivated(s, new DeactivatedEventArgs());
                if (lifetimeEvent == "Closing" && s.Closing != null) s.Closing(s, new ClosingEventArgs());
            }
        }
    }

    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            Buttons = new List<object>();
            MenuItems = new List<object>();
        }

        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
        /// <summary>
        /// IsVisible and IsMenuEnabled start false here, whereas both start true on the phone's
        /// bar.
        /// </summary>
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null) Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
    }

    public sealed class ShellTile
    {
        private static readonly List<ShellTile> tiles = new List<ShellTile> { new ShellTile() };

        public static IEnumerable<ShellTile> ActiveTiles { get { return tiles; } }

        /// <summary>
        /// Nothing is drawn: the update is only printed, and any tile data other than
        /// StandardTileData fails at the cast.
        /// </summary>
        public void Update(ShellTileData data)
        {
            var standard = (StandardTileData)data;
            PhoneStandIn.Phone.Print(string.Format("-- tile: {0}, count {1}, background {2}", standard.Title, standard.Count, standard.BackgroundImage));
        }
    }
}
