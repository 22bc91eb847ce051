/*
 * Pairs a text label with a memory usage figure, both fixed by the internal constructor and
 * read-only afterwards.
 */
using System.Windows;
using ExifLib;
using System.Windows.Media.Animation;
using PrivateCamera;

namespace PrivateCamera
{
	public class MemoryCheckpoint
	{
		internal MemoryCheckpoint(string text, long memoryUsage)
		{
			Text = text;
			MemoryUsage = memoryUsage;
		}

		public string Text { get; private set; }

		public long MemoryUsage { get; private set; }
	}
}
