/*
 * Stores and reads photos in the app's isolated storage, encrypting the bytes with ProtectedData
 * before writing and decrypting them on reading. A picture is a pair of files with one base name:
 * ".photo" for the full image and ".tn" for the thumbnail, and deletion and restore act on both.
 * Bitmaps are encoded to JPEG in memory and pass through SavePicture into SaveBytesToIsf, while
 * reads go through ReadBytesFromIsf and are decoded back into a WriteableBitmap. Some deletions
 * are started with Observable.Start and can finish after the call returns.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Reactive;
using Microsoft.Xna.Framework.Media;

namespace PrivateCamera
{
    public class Helper
    {
        public static void ReadAndSaveToCameraRoll(string photoName)
        {
            // The bytes are decrypted here, so the plain JPEG goes to the media library, not the
            // stored encrypted form.
            var buffer = Helper.ReadBytesFromIsf(photoName, true);
            var mediaLibrary = new MediaLibrary();
            // A new GUID names each export, so exporting the same photo twice gives two entries
            // with different names.
            mediaLibrary.SavePictureToCameraRoll(string.Format("{0}.jpg", Guid.NewGuid().ToString()), buffer);
        }
        //does not remove temp file
        public static void DeletePicture(string fileName)
        {
            // Either name of the pair gives the same base, so "abc.tn" and "abc.photo" both become
            // "abc"; Replace removes every occurrence, not just a trailing one.
            var fn = fileName.Replace(".photo", "").Replace(".tn", "");
            var bigFile = fn + ".photo";
            var smallFile = fn + ".tn";
            Helper.DeleteFile(bigFile);
            // The full photo goes at once, but the thumbnail is removed only after the delay in
            // DeleteFileLater.
            Helper.DeleteFileLater(smallFile);
        }
        static void DeleteFileLater(string fn)
        {
            Observable.Start(() =>
            {
                // The ten-second wait runs inside the Observable.Start work, not on the caller's
                // thread.
                Thread.Sleep(10 * 1000);
                using (var isf = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The file is gone already when the picture was deleted twice.
                    if (isf.FileExists(fn))
                        isf.DeleteFile(fn);
                }
            }).Subscribe(); 
        }
        public static void DeleteAllTmpFiles()
        {
            Observable.Start(() =>
            {
                using (var isf = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The pattern matches names ending in ".tmp" in the store's root directory
                    // only.
                    var fns = isf.GetFileNames("*.tmp");
                    foreach (var f in fns)
                    {
                        isf.DeleteFile(f);
                    }
                }
            }).Subscribe();
        }
        static void DeleteFile(string fn)
        {
            // Any failure, including a missing file, is swallowed so that DeletePicture still goes
            // on to schedule the thumbnail deletion.
            try
            {
                using (var isf = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    isf.DeleteFile(fn);
                }
            }
            catch (Exception)
            { 
            }
        }
        public static void RestorePicture(string fileName)
        {
            // ".delete" is stripped too, so "abc.photo.delete", "abc.tn" and "abc.photo" all give
            // "abc".
            var fn = fileName.Replace(".photo", "").Replace(".tn","").Replace(".delete","");
            try
            {
                using (var isf = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
                {
                    var f1 = fn + ".photo";
                    var f2 = fn + ".tn";
                    // The photo is moved first; if that throws, for example because its ".delete"
                    // file is absent or the target exists, the thumbnail move is skipped and the
                    // error is swallowed.
                    isf.MoveFile(f1 + ".delete", f1); 
                    isf.MoveFile(f2 + ".delete", f2);
                }
            }
            catch (Exception) { }
        }
        public static void SavePicture(Stream photoStream,string fileName)
        {
            // Rewinding lets a stream that was just written be read from its start; the whole
            // length is read in a single Read call.
            photoStream.Position = 0; 
            var buffer = new byte[photoStream.Length];
            photoStream.Read(buffer, 0, buffer.Length);
            SaveBytesToIsf(buffer, fileName, true); 
        }
        public static void SaveWriteableBitmap(WriteableBitmap photo, string fileName, Size desireSize)
        {
            MemoryStream ms = new MemoryStream(); 
            // Orientation 0 and quality 100, the highest JPEG quality.
            photo.SaveJpeg(ms, (int)desireSize.Width, (int)desireSize.Height, 0, 100); 
            ms.Position = 0;
            App.GetTimeUsage("SaveJpeg", false);
            Helper.SavePicture(ms, fileName);
            App.GetTimeUsage("SavePicture", false);
        } 

        public static void SaveWriteableBitmapAsync(WriteableBitmap photo, string fileName,int maxSize=-1)
        {
            double width = photo.PixelWidth;
            double height = photo.PixelHeight;
            // The longer side becomes maxSize and the other keeps the aspect ratio: 3264×2448 with
            // maxSize 800 gives height 800/3264*2448 = 600 and width 800. Smaller images are
            // scaled up, since no check stops that.
            if (maxSize > 0)
            {
                if (width > height)
                {
                    // Height must be computed before width is overwritten, because the formula
                    // uses the original width.
                    height = maxSize / width * height;
                    width = maxSize;
                }
                else
                {
                    width = maxSize / height * width;
                    height = maxSize;
                }
            }
            // The encoding and saving below run on the calling thread.
            Profiler.Start("SaveWriteableBitmapAsync"); 
            MemoryStream ms = new MemoryStream();
            photo.SaveJpeg(ms, (int)width, (int)height, 0, 100);
            ms.Position = 0;
            Profiler.Measure("savejpeg", "SaveWriteableBitmapAsync");
            Helper.SavePicture(ms, fileName);
            Profiler.Stop("done", "SaveWriteableBitmapAsync");
        }
        //************ Photo IO ************
        public static WriteableBitmap ReadPicture(string filename)
        {
            try
            {
                // A missing file gives a null buffer, which makes the MemoryStream constructor
                // throw, so the method returns null, as it does for any decode failure.
                var buffer = ReadBytesFromIsf(filename, true);
                var stream = new MemoryStream(buffer); 
                return stream.ToWriteableBitmap();
            }
            catch (Exception)
            {
            }
            return null;
        }
        public static WriteableBitmap ReadPicture(string filename, int maxSize)
        {
            try
            {
                var buffer = ReadBytesFromIsf(filename, true);
                MemoryStream ms = new MemoryStream(buffer);
                ms.Position = 0;
                return ms.DecodeToWriteableBitmap(maxSize);
            }
            catch (Exception)
            {
            }
            return null;
        } 
        //************ files IO ************
        public static string[] GetAllPhotoFiles()
        {
            using (var isf = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                var files = isf.GetFileNames("*.photo");
                // Oldest first by creation time; ToArray runs the ordering before the store is
                // disposed, which GetCreationTime needs.
                return files.OrderBy(s => isf.GetCreationTime(s)).ToArray();
            } 
        }
        public static void SaveBytesToIsf(byte[] bytes, string filename, bool isProtected)
        {
            var start = DateTime.Now; 
            try
            {
                if (isProtected)
                    bytes = ProtectedData.Protect(bytes, null);
                using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // An existing file is removed first, so CreateFile starts from an empty file.
                    if (isf.FileExists(filename))
                        isf.DeleteFile(filename);

                    using (var file = isf.CreateFile(filename))
                    {
                        file.Write(bytes, 0, bytes.Length);
                        file.Flush();
                        file.Close();
                    }
                }
            }
            catch (Exception)
            {
                // The caller learns that nothing was saved, for example when storage is full.
                throw;
            }
        }
        public static byte[] ReadBytesFromIsf(string filename, bool isProtected)
        {
            try
            {
                byte[] buffer;
                using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!isf.FileExists(filename))
                    {
                        // A missing file yields null rather than an exception.
                        return null; 
                    }
                    using (var file = isf.OpenFile(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {

                        buffer = new byte[file.Length];
                        file.Read(buffer, 0, buffer.Length);
                        file.Close(); 
                    } 
                }
                if (isProtected)
                    buffer = ProtectedData.Unprotect(buffer, null);
                return buffer;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
