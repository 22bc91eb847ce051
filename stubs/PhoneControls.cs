// Stand-in for the phone's Microsoft.Phone.Controls and the phone toolkit's parts of it: the page and
// the frame, orientations, TiltEffect and the GestureListener with its gestures' event arguments.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    [Flags]
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        internal OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            Orientation = PageOrientation.Portrait;
        }

        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public IApplicationBar ApplicationBar { get; set; }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { }
        /// <summary>
        /// This base method does nothing and the stub has no BackKeyPress event, so only an
        /// override of this method sees the key, unlike the phone, whose base method raises that
        /// event.
        /// </summary>
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void OrientationChanged(PageOrientation orientation)
        {
            Orientation = orientation;
            OnOrientationChanged(new OrientationChangedEventArgs(orientation));
        }

        internal void BackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        public PhoneApplicationFrame()
        {
            NavigationService = new NavigationService(this);
        }

        public UriMapperBase UriMapper { get; set; }
        internal NavigationService NavigationService { get; private set; }

        /// <summary>How the phone is held; None until it is first turned.</summary>
        internal PageOrientation Orientation { get; set; }
    }

    public static class TiltEffect
    {
        /// <summary>
        /// The property is only stored; no control tilts when tapped, unlike the toolkit's
        /// TiltEffect.
        /// </summary>
        public static readonly DependencyProperty IsTiltEnabledProperty = new DependencyProperty("IsTiltEnabled", typeof(bool));
    }

    public static class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty = new DependencyProperty("GestureListener", typeof(GestureListener));

        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            return (GestureListener)obj.GetValue(GestureListenerProperty);
        }
    }

    /// <summary>The gestures that the phone's flick, drag and pinch commands make on an element.</summary>
    public class GestureListener
    {
        /// <summary>
        /// Tap and DoubleTap are declared but never raised here, since the phone's commands raise
        /// only flick, drag and pinch.
        /// </summary>
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<FlickGestureEventArgs> Flick;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<PinchGestureEventArgs> PinchCompleted;

        internal void RaiseFlick(UIElement source, double horizontalVelocity)
        {
            if (Flick != null) Flick(source, new FlickGestureEventArgs { OriginalSource = source, HorizontalVelocity = horizontalVelocity });
        }

        internal void RaiseDrag(UIElement source, double horizontalChange, double verticalChange)
        {
            if (DragDelta != null) DragDelta(source, new DragDeltaGestureEventArgs { OriginalSource = source, HorizontalChange = horizontalChange, VerticalChange = verticalChange });
        }

        /// <summary>Fingers 100 pixels apart around the centre, ending ratio times as far apart.</summary>
        internal void RaisePinch(FrameworkElement source, double ratio)
        {
            var x = double.IsNaN(source.Width) ? 0 : source.Width / 2;
            var y = double.IsNaN(source.Height) ? 0 : source.Height / 2;
            var start = new PinchStartedGestureEventArgs { OriginalSource = source, Fingers = new[] { new Point(x - 50, y), new Point(x + 50, y) } };
            var end = new PinchGestureEventArgs { OriginalSource = source, DistanceRatio = ratio, Fingers = new[] { new Point(x - 50 * ratio, y), new Point(x + 50 * ratio, y) } };
            if (PinchStarted != null) PinchStarted(source, start);
            if (PinchDelta != null) PinchDelta(source, end);
            if (PinchCompleted != null) PinchCompleted(source, end);
        }
    }

    public class GestureEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class FlickGestureEventArgs : GestureEventArgs
    {
        public double HorizontalVelocity { get; internal set; }
    }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
    }

    public class PinchStartedGestureEventArgs : GestureEventArgs
    {
        internal Point[] Fingers;

        /// <summary>
        /// relativeTo is ignored, and the positions are those RaisePinch set around the source's
        /// own centre, unlike the toolkit, which maps positions into the given element's
        /// coordinates.
        /// </summary>
        public Point GetPosition(UIElement relativeTo, int index)
        {
            return Fingers[index];
        }
    }

    public class PinchGestureEventArgs : PinchStartedGestureEventArgs
    {
        public double DistanceRatio { get; internal set; }
    }
}
