// Stand-in for the phone's launchers and choosers (Microsoft.Phone.Tasks) and the store's licence
// (Microsoft.Phone.Marketplace). The photo chooser asks on the console for a picture file; the store
// page is only printed; the licence answers that the app is a trial, as an unpaid store would.
using System;
using System.IO;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using PhoneStandIn;

namespace Microsoft.Phone.Tasks
{
    public class PhotoResult : EventArgs
    {
        public Stream ChosenPhoto { get; internal set; }
    }

    public class PhotoChooserTask
    {
        public bool ShowCamera { get; set; }

        public event EventHandler<PhotoResult> Completed;

        /// <summary>Asks for a picture file; an empty line, or no such file, cancels. The app is away while the chooser shows.</summary>
        public void Show()
        {
            PhoneApplicationService.Raise("Deactivated");
            PhoneStandIn.Phone.Print("-- choose a picture file (an empty line cancels)");
            var file = (PhoneStandIn.Phone.ReadLine() ?? "").Trim();
            var result = new PhotoResult { ChosenPhoto = File.Exists(file) ? new MemoryStream(File.ReadAllBytes(file)) : null };
            PhoneApplicationService.Raise("Activated");
            Dispatcher.Current.BeginInvoke(() => Completed(this, result));
        }
    }

    public enum MarketplaceContentType { Applications = 1 }

    public class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }
        public string ContentIdentifier { get; set; }

        public void Show()
        {
            PhoneStandIn.Phone.Print("-- store: the page of " + (ContentIdentifier ?? "this app"));
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}
