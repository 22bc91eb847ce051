using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PhoneStandIn;
using PrivateCamera;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrivateCamera.Tests
{
    /// <summary>
    /// Drives the app in process through the same phone as the start command, each test from an
    /// empty store in a folder of the run's own.
    /// </summary>
    public abstract class PhoneTest
    {
        protected static readonly string Home = Path.Combine(Path.GetTempPath(), "private-camera-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void UseOwnFolder()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
        }

        protected Phone Phone;

        protected PhoneTest()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) store.Remove();
            var phoneFolder = Path.Combine(Home, "Phone");
            if (Directory.Exists(phoneFolder)) Directory.Delete(phoneFolder, true);
            NewViewModel();
        }

        /// <summary>The app keeps one view model for the whole process; a new start makes a new one.</summary>
        private static void NewViewModel()
        {
            typeof(App).GetField("viewModel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>Quits the app and starts it again, as a new process would.</summary>
        protected string Restart()
        {
            Do("quit");
            NewViewModel();
            return Boot();
        }

        /// <summary>Starts the app as the phone does; returns what the phone printed.</summary>
        protected string Boot(string uri = null, params string[] answers)
        {
            return Printed(answers, () => Phone = Phone.Boot(uri));
        }

        /// <summary>Runs one command; answers are the input lines that message boxes and choosers read.</summary>
        protected string Do(string command, params string[] answers)
        {
            return Printed(answers, () => Phone.Do(command));
        }

        private static string Printed(string[] answers, Action action)
        {
            var output = new StringWriter();
            Phone.Input = new StringReader(string.Join("\n", answers));
            Phone.Output = output;
            action();
            return output.ToString();
        }

        protected static string[] Stored(string pattern)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.GetFileNames(pattern);
        }

        protected static string[] CameraRoll()
        {
            var folder = Path.Combine(Home, "Phone", "Camera Roll");
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        /// <summary>A JPEG of the size given, coloured by pixel, with an EXIF orientation when one is given.</summary>
        protected static byte[] Jpeg(int width, int height, Func<int, int, SKColor> color, int orientation = 0)
        {
            using (var bitmap = new SKBitmap(width, height))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bitmap.SetPixel(x, y, color(x, y));
                var jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray();
                if (orientation == 0) return jpeg;
                var exif = new byte[] { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0,
                    1, 0, 0x12, 1, 3, 0, 1, 0, 0, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0 };
                return jpeg.Take(2).Concat(exif).Concat(jpeg.Skip(2)).ToArray();
            }
        }

        protected static string SceneFile(byte[] jpeg)
        {
            var file = Path.Combine(Home, Guid.NewGuid().ToString("N") + ".jpg");
            Directory.CreateDirectory(Home);
            File.WriteAllBytes(file, jpeg);
            return file;
        }

        protected static SKBitmap Decrypted(string storedFile)
        {
            return SKBitmap.Decode(Helper.ReadBytesFromIsf(storedFile, true));
        }
    }
}
