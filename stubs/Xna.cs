// Stand-in for XNA's media library (Microsoft.Xna.Framework.Media) and Vector2: the media library is
// the folder Phone below the local application data folder; Vector2 does the arithmetic PinchZoom uses.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary
    {
        internal static string Folder(string name)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Phone", name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public Picture SavePictureToCameraRoll(string name, byte[] source)
        {
            var path = Path.Combine(Folder("Camera Roll"), name);
            File.WriteAllBytes(path, source);
            return new Picture(path);
        }

        /// <summary>The token that the photo viewer hands the app is the picture's file name here.</summary>
        public Picture GetPictureFromToken(string token)
        {
            return new Picture(Path.Combine(Folder("Pictures"), token));
        }
    }

    public sealed class Picture
    {
        private readonly string path;

        internal Picture(string path)
        {
            this.path = path;
        }

        public Stream GetImage()
        {
            return File.OpenRead(path);
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
        public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.X / f, a.Y / f); }
    }
}
