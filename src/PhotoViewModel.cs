/*
 * Holds the state behind a private photo gallery and camera screen. LoadData builds the photo list
 * from stored files, newest insertions go to the front, and GetNext and GetPrevious walk that list
 * with wrap-around while keeping a "position/total" label. Save turns a captured JPEG into a
 * full-size file and a thumbnail, rotating it by its EXIF orientation first, and Import does the
 * same for an outside picture. Login details are written to and read from an XML file in isolated
 * storage, and LoadData reads them, so it should run before any password check uses them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ExifLib;
using Microsoft.Phone;
using Microsoft.Phone.Reactive;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using System.Xml.Linq;

namespace PrivateCamera
{
    public class PhotoViewModel : INotifyPropertyChanged
    {
        #region std property
        /// <summary>
        /// The emulator always counts as a trial, so trial limits can be exercised without a store
        /// licence.
        /// </summary>
        public static bool IsTrial()
        {
            return Microsoft.Devices.Environment.DeviceType == Microsoft.Devices.DeviceType.Emulator ||
                new Microsoft.Phone.Marketplace.LicenseInformation().IsTrial();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The zoom and translate values are set here so bindings read defined values before any
        /// gesture updates them.
        /// </summary>
        public PhotoViewModel()
        {
            PhotoFiles = new ObservableCollection<PhotoListItemViewModel>();
            ZoomValue = 1;
            Translate = new Point(-800, 0);
        }

        public bool IsDataLoaded{get;set;}

        public void LoadData()
        {
            // Temporary files are cleared before the list is built, so they are not picked up as
            // photos.
            Helper.DeleteAllTmpFiles();

            // The query is lazy and runs when the loop below enumerates it. The thumbnail path
            // replaces every "photo" in the path with "tn", so "2013.photo" becomes "2013.tn".
            var photos = Helper.GetAllPhotoFiles()
                .Select(f => new PhotoListItemViewModel
                {
                    BigFile = f,
                    SmallFile = f.Replace("photo", "tn"),
                    IsSelected = false
                });
            // Take runs before Reverse. With 15 files in a trial, the first ten from
            // GetAllPhotoFiles are kept and then shown in reverse order.
            if(IsTrial())
            {
                photos = photos.Take(10);
            }
            photos = photos.Reverse();
            // Items are added one by one into the existing collection rather than replacing it, so
            // bound views keep their reference and get a change notification for each item.
            PhotoFiles.Clear();
            foreach (var photo in photos)
            {
                PhotoFiles.Add(photo);
            }
            PhotoCount = PhotoFiles.Count;
            // Any parse error from the security file ends the load here, and IsDataLoaded then
            // stays false.
            LoadSecurityInform();
            IsDataLoaded = true;
        }
        #endregion

        #region UI property

        private PhotoListItemViewModel photo;
        public PhotoListItemViewModel Photo
        {
            get
            {
                return photo;
            }
            set
            {
                // Like the other setters below, this one raises PropertyChanged only when the
                // value really changes, which avoids redundant UI refreshes.
                if (value != this.photo)
                {
                    this.photo = value;
                    NotifyPropertyChanged("Photo");
                }
            }
        }

        private BitmapSource image;
        public BitmapSource Image
        {
            get
            {
                return image;
            }
            set
            {
                if (value != this.image)
                {
                    this.image = value;
                    NotifyPropertyChanged("Image");
                }
            }
        }

        private int photoCount;
        public int PhotoCount
        {
            get
            {
                return photoCount;
            }
            set
            {
                if (value != this.photoCount)
                {
                    this.photoCount = value;
                    NotifyPropertyChanged("PhotoCount");
                }
            }
        }

        private string _focusMode;
        public string FocusMode
        {
            get
            {
                return _focusMode;
            }
            set
            {
                if (value != _focusMode)
                {
                    _focusMode = value;
                    NotifyPropertyChanged("FocusMode");
                }
            }
        }

        private Size resolution;
        public Size Resolution
        {
            get
            {
                return resolution;
            }
            set
            {
                if (value != this.resolution)
                {
                    this.resolution = value;
                    NotifyPropertyChanged("Resolution");
                }
            }
        }

        private string flushIcon;
        public string FlushIcon
        {
            get
            {
                return flushIcon;
            }
            set
            {
                if (value != this.flushIcon)
                {
                    this.flushIcon = value;
                    NotifyPropertyChanged("FlushIcon");
                }
            }
        }

        private Size viewFinderSize;
        public Size ViewFinderSize
        {
            get
            {
                return viewFinderSize;
            }
            set
            {
                if (value != this.viewFinderSize)
                {
                    this.viewFinderSize = value;
                    NotifyPropertyChanged("ViewFinderSize");
                }
            }
        }

        private Point translate;
        public Point Translate
        {
            get
            {
                return translate;
            }
            set
            {
                if (value != this.translate)
                {
                    this.translate = value;
                    NotifyPropertyChanged("Translate");
                }
            }
        }

        private double zoomValue;
        public double ZoomValue
        {
            get
            {
                return zoomValue;
            }
            set
            {
                if (value != this.zoomValue)
                {
                    this.zoomValue = value;
                    NotifyPropertyChanged("ZoomValue");
                }
            }
        }

        private string slidePos;
        public string SlidePos
        {
            get
            {
                return slidePos;
            }
            set
            {
                if (value != this.slidePos)
                {
                    this.slidePos = value;
                    NotifyPropertyChanged("SlidePos");
                }
            }
        }

        /// <summary>
        /// These auto-properties raise no change notification. Only Password, LastLoginAttemptTime
        /// and FailedLoginAttempts are written to disk, by SaveSecurityInform.
        /// </summary>
        public string Password { get; set; }
        public string PasswordHint { get; set; }
        public DateTime LastLoginAttemptTime { get; set; }
        public int FailedLoginAttempts { get; set; }
        public bool IsLogined { get; set; }
        #endregion

        public ObservableCollection<PhotoListItemViewModel> PhotoFiles { get; private set; }

        /// <summary>
        /// The item leaves the list before its file is deleted. If the deletion throws, the list
        /// has already shrunk, but Photo and PhotoCount keep their old values. With Photo null,
        /// reading BigFile throws, and the empty catch leaves everything as it was.
        /// </summary>
        public void Delete()
        {
            try
            {
                PhotoFiles.Remove(Photo);
                Helper.DeletePicture(Photo.BigFile);
                Photo = null;
                PhotoCount = PhotoFiles.Count;
            }
            catch (Exception)
            {
            }
        }

        public void GetNext()
        {
            // Starting from -1 means the step below lands on index 0 when no photo is current.
            // IndexOf also returns -1 for a photo not in the list, with the same result.
            var index = -1;
            if (Photo != null)
            {
                index = PhotoFiles.IndexOf(Photo);
            }

            GetNext(index);
        }
        public void GetNext(int index)
        {
            var photos = PhotoFiles;
            index++;
            // This wraps at the end of the list. With 5 photos and index 4, the index becomes 5,
            // which is past 4, so it goes back to 0 and SlidePos reads "1/5".
            if (index > photos.Count - 1)
            {
                index = 0;
            }
            // An empty list clears the selection and the label instead of indexing.
            if (photos.Count > 0)
            {
                Photo = photos[index];
                SlidePos = string.Format("{0}/{1}", index + 1, photos.Count);
            }
            else
            {
                Photo = null;
                SlidePos = "";
            }
        }

        public void GetPrevious()
        {
            // Starting from 0 means the decrement gives -1, which wraps to the last photo. With 5
            // photos and none current, the result is index 4 and "5/5".
            var index = 0;
            if (Photo != null)
                index = PhotoFiles.IndexOf(Photo);

            GetPrevious(index);
        }
        public void GetPrevious(int index)
        {
            var photos = PhotoFiles;
            if (photos.Count == 0)
            {
                Photo = null;
                SlidePos = "";
                return;
            }
            index--;
            // A photo not found by IndexOf gives -1, which becomes -2 here and also wraps to the
            // last item.
            if (index < 0)
            {
                index = photos.Count - 1;
            }
            Photo = photos[index];
            SlidePos = string.Format("{0}/{1}", index + 1, photos.Count);
        }

        public void InsertPhoto(PhotoListItemViewModel newPhoto)
        {
            // The trial cap counts the photos currently listed. A trial user at 10 photos gets a
            // purchase prompt, and the photo is not added to the list.
            if (IsTrial() == false || App.ViewModel.PhotoFiles.Count < 10)
            {
                // Inserting at position 0 puts the newest photo first, which matches the reversed
                // order built by LoadData.
                App.ViewModel.PhotoFiles.Insert(0, newPhoto);
                App.ViewModel.Photo = newPhoto;
                PhotoCount = PhotoFiles.Count;
            }
            else
            {
                var result = MessageBox.Show(
                        "This is a trial version, you can save unlimited pictures, but only view max 10 pictures. \nDo you want to purchase the full version? \nPress OK to purchase. \nPress cancel to continue.",
                        "Trial version",
                        MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    var marketplaceDetailTask = new MarketplaceDetailTask();
                    marketplaceDetailTask.Show();
                }
            }
        }

        public IObservable<Unit[]> Save(Stream photoStream, PhotoListItemViewModel newPhoto)
        {
            Profiler.Start("save");
            App.GetMemoryUsage("Save0");
            // The JPEG is decoded into a WriteableBitmap. The stream is then rewound so the EXIF
            // reader starts at the file header again.
            var photo = PictureDecoder.DecodeJpeg(photoStream);
            Profiler.Measure("decode", "save");
            photoStream.Position = 0;
            App.GetMemoryUsage("Save1.0");
            var photoInfo = ExifReader.ReadJpeg(photoStream, "");
            App.GetMemoryUsage("Save1.1");
            // The stream is closed and disposed here, so callers must not use it after Save.
            photoStream.Close();
            photoStream.Dispose();
            App.GetMemoryUsage("Save1.2");
            var oriDegree = 0.0;
            // Orientations not listed here leave the angle at 0, so the picture is saved
            // unrotated.
            switch (photoInfo.Orientation)
            {
                case ExifOrientation.TopLeft:
                case ExifOrientation.Undefined:
                    oriDegree = 0;
                    break;
                case ExifOrientation.BottomRight:
                    oriDegree = 180;
                    break;
                case ExifOrientation.TopRight:
                    oriDegree = 90;
                    break;
                case ExifOrientation.BottomLeft:
                    oriDegree = 270;
                    break;
            }

            App.GetMemoryUsage("Save2");
            if (oriDegree > 0)
            {
                App.GetMemoryUsage("RotateWriteableBitmap 0");
                // The pixels are copied into ImageData to be rotated. Both old references are then
                // nulled and a collection is forced, so the unrotated buffer can be freed before
                // the new bitmap is allocated, which lowers peak memory.
                var imageData = new ImageData
                                    {
                                        Width = photo.PixelWidth,
                                        Height = photo.PixelHeight
                                    };
                imageData.Pixels = photo.Pixels;
                var imageData2 = imageData.Rotate((int)oriDegree);
                imageData = null;
                photo = null;
                GC.Collect();
                App.GetMemoryUsage("RotateWriteableBitmap 0.5");
                // The new bitmap takes the rotated dimensions, so a 90 or 270 degree turn swaps
                // width and height before the pixels are copied in.
                photo = new WriteableBitmap(imageData2.Width, imageData2.Height);
                App.GetMemoryUsage("RotateWriteableBitmap 0.6");
                Array.Copy(imageData2.Pixels, photo.Pixels, imageData2.Pixels.Length);
                App.GetMemoryUsage("RotateWriteableBitmap 0.7");
                imageData2 = null;
                GC.Collect();
                App.GetMemoryUsage("RotateWriteableBitmap 1");
                Profiler.Measure("Rotate", "save");
            }
            App.GetMemoryUsage("Save3.0");
            App.GetMemoryUsage("Save3.1");

            // The full-size file and the thumbnail are written by two background actions that
            // share the same bitmap. ForkJoin yields one array of both results once both have
            // finished.
            var result = Observable.ForkJoin(Observable.Start(() =>
            {
                Size newResolution;
                // Resolution is taken as landscape. For a portrait bitmap its sides are swapped,
                // so 640x480 becomes 480x640.
                if (photo.PixelWidth > photo.PixelHeight)
                {
                    newResolution = Resolution;
                }
                else
                {
                    newResolution = new Size(Resolution.Height, Resolution.Width);
                }
                Helper.SaveWriteableBitmap(photo, newPhoto.BigFile, newResolution);
            }
            ),
            Observable.Start(() =>
            {
                Size newResolution;
                if (photo.PixelWidth > photo.PixelHeight)
                {
                    // The thumbnail is 151 on its long side, and the short side uses the
                    // Resolution ratio in double arithmetic. For 640x480, that gives 151 x 113.25,
                    // or 113.25 x 151 in portrait.
                    newResolution = new Size(151,
                        151 * Resolution.Height / Resolution.Width);
                }
                else
                {
                    newResolution = new Size(151 * Resolution.Height / Resolution.Width,
                        151);
                }
                Helper.SaveWriteableBitmap(photo, newPhoto.SmallFile, newResolution);
            }));
            // The profiler's "done" mark is recorded when a subscriber's sequence ends, whether it
            // completes or fails.
            var finalResult = result.Finally(() => {
                Profiler.Measure("done", "save");
                });
            App.GetMemoryUsage("Save4");
            return finalResult;
        }

        public IObservable<PhotoListItemViewModel> Import(Stream photoStream)
        {
            var photo = PictureDecoder.DecodeJpeg(photoStream);

            // ToAsync runs the lambda on a background scheduler when invoked and emits the new
            // list item. That item is not inserted into PhotoFiles here.
            var saveToLocal = Observable.ToAsync<WriteableBitmap, Stream, PhotoListItemViewModel>(
                (p, s) =>
                {
                    // File names come from the current time down to ten-thousandths of a second,
                    // which keeps names from imports made in quick succession apart.
                    var fileName = string.Format("{0:yyyyMMddHHmmssffff}", DateTime.Now);
                    var newPhoto = new PhotoListItemViewModel
                                       {
                                           BigFile = fileName + ".photo",
                                           SmallFile = fileName + ".tn"
                                       };
                    // The original stream is stored as the full-size file as it is, with no
                    // rotation or rescaling.
                    Helper.SavePicture(s, newPhoto.BigFile);
                    Size newResolution;
                     // Here the thumbnail ratio comes from the real pixel sizes in integer
                     // arithmetic. For 3264x2448, that is 151 x (151*2448/3264) = 151 x 113, with
                     // 113.25 truncated.
                     if (p.PixelWidth > p.PixelHeight)
                     {
                         newResolution = new Size(151,
                             151 * p.PixelHeight / p.PixelWidth);
                     }
                     else
                     {
                         newResolution = new Size(151 * p.PixelWidth / p.PixelHeight,
                             151);
                     }
                    Helper.SaveWriteableBitmap(p, newPhoto.SmallFile, newResolution);
                    return newPhoto;
                });
            return saveToLocal(photo, photoStream);
        }

        public void SaveSecurityInform()
        {
            // Ticks are stored rather than a formatted date, so LoadSecurityInform can rebuild the
            // exact DateTime with long.Parse.
            var xedocument = new XElement("security",
                new XElement("Password", Password),
                new XElement("LastLoginAttemptTime", LastLoginAttemptTime.Ticks),
                new XElement("FailedLoginAttempts", FailedLoginAttempts)
                );
            var valueString = xedocument.ToString();
            byte[] valueAsByteArray = Encoding.UTF8.GetBytes(valueString);
            Helper.SaveBytesToIsf(valueAsByteArray, "security.xml", true);
        }

        void LoadSecurityInform()
        {
            // A null result means no security file exists yet, and the defaults below are used.
            var valueAsByteArray = Helper.ReadBytesFromIsf("security.xml", true);

            if (valueAsByteArray != null)
            {
                var loadedValueString = Encoding.UTF8.GetString(valueAsByteArray, 0, valueAsByteArray.Length);
                // Parse and the Element lookups throw on malformed content or a missing element.
                // This method does not catch that.
                var loadedXElement = XElement.Parse(loadedValueString);

                Password = loadedXElement.Element("Password").Value;
                LastLoginAttemptTime = new DateTime(long.Parse(loadedXElement.Element("LastLoginAttemptTime").Value));
                FailedLoginAttempts = int.Parse(loadedXElement.Element("FailedLoginAttempts").Value);
            }
            else
            {
                Password = "";
                // With no saved data, the last attempt is placed a hundred years in the past and
                // the failure count is zero.
                LastLoginAttemptTime = DateTime.Now.AddYears(-100);
                FailedLoginAttempts = 0;
            }
        }

        /// <summary>
        /// Only the security details are written here. The photo list is rebuilt from the stored
        /// files by LoadData.
        /// </summary>
        public void SaveState()
        {
            // A failed save keeps the login details in memory only, so a login still goes on.
            try
            {
                SaveSecurityInform();
            }
            catch (Exception)
            {
            }
        }
    }
}
