/*
 * Loads the first icon embedded in the entry executable, either as a System.Drawing.Icon or as a
 * WPF ImageSource. Both methods extract the native icon handle, return null when extraction yields
 * a zero handle, build their managed result and then destroy the handle.
 */
namespace LandaNix
{
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Interop;
	using System.Windows.Media;

	class IconUtil
	{
		[DllImport("shell32.dll")]
		public static extern IntPtr ExtractIcon(IntPtr hInst, string file, int nIconIndex);

		[DllImport("user32.dll", SetLastError = true)]
		static extern bool DestroyIcon(IntPtr hIcon);
		
		internal static Icon GetIcon()
		{
			string location           = Assembly.GetEntryAssembly().Location;
			IntPtr ptr                = ExtractIcon(IntPtr.Zero, location, 0);

			if (ptr == IntPtr.Zero)
			{
			    return null;
			}

            // Clone gives the returned icon its own copy, so the native handle can be destroyed on
            // the next line without invalidating the result.
            Icon icon = (Icon)System.Drawing.Icon.FromHandle(ptr).Clone();

            DestroyIcon(ptr);

            return icon;
		}

        internal static ImageSource GetIconImageSource()
        {
            string location = Assembly.GetEntryAssembly().Location;
            IntPtr ptr = ExtractIcon(IntPtr.Zero, location, 0);

            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            System.Windows.Media.Imaging.BitmapSource bs =
                    Imaging.CreateBitmapSourceFromHIcon
                        (
                             ptr,
                             Int32Rect.Empty,
                             System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()
                        );

            DestroyIcon(ptr);

            return bs;
        }
	}
}
