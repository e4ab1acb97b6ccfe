/*
 * Gathers shared installer helpers: naming and version constants, drawing resources, and the
 * command-line flags set by Program. GetFont measures a scale factor once on the first form it
 * sees, then sizes fonts as a percentage of the client height. GetBitmap caches scaled copies of
 * images per target size. Other helpers read the install location from the per-user registry, test
 * whether a folder is writable by creating and deleting a probe subfolder, and detect another
 * running copy of the application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Install.Pages;
using Microsoft.Win32;

namespace Install
{
	static class Utility
	{
		public const string AppName = "Qassandra";
		public const string PublisherName = "Zenlania";
		public const string AppExeName = AppName + ".exe";
		public const string RegistryVersion = AppName;
		public const string InstallerName = AppName + " Installer";
		public const string InstallerVersion = "26.0.0";

		private static Regex AsciiDrive = new Regex(@"^[a-zA-Z]\:[\\/]?$");
		private static Regex AsciiFolder = new Regex(@"^[-a-zA-Z0-9_ ]+$", RegexOptions.Compiled);
		private static readonly Bitmap Empty = new Bitmap(1, 1);

		/// <summary>
		/// Keyed first by source image, then by a "WxH" string; nothing here removes entries, so
		/// each distinct size stays in memory.
		/// </summary>
		private static Dictionary<Image, Dictionary<string, Bitmap>> _imageCache = new Dictionary<Image, Dictionary<string, Bitmap>>();

		/// <summary>
		/// Fraction of the client height that font sizes are measured against; GetFont's size
		/// argument is a percentage of it.
		/// </summary>
		public const float UsableHeight = 0.63f;
		/// <summary>
		/// Negative means not yet measured; GetFont computes it on the first call and keeps it.
		/// </summary>
		public static float FontScale = -1;
		public static bool UseCustomFont = true;

		public static Icon Icon = Properties.Resources.icon;
		public static Image SumoFigure = Properties.Resources.Q_logo;
		public static Image Background = Properties.Resources.Q_background_installer;

		public static readonly Color TextColor = Color.Navy;
		public static readonly Pen Selected = new Pen(Color.FromArgb(96, TextColor));
		public static readonly Pen Hovered = new Pen(Color.FromArgb(96, TextColor));
		public static readonly SolidBrush TextBrush = new SolidBrush(TextColor);
		public static readonly SolidBrush ErrorBrush = new SolidBrush(Color.Red);

		public static bool CommandUninstall = false;
		public static bool CommandExitOnFinish = false;
		public static string CommandInstallPath = null;

		static Utility()
		{
			// The dotted pattern tells the hover outline apart from the solid selected outline,
			// which uses the same colour.
			Hovered.DashPattern = new float[] { 2, 5 };
		}

		public static SizeF GetSize(Form1 form, float size, string text)
		{
			using (Font f = GetFont(form, size))
			{
				using (Graphics gr = form.CreateGraphics())
				{
					return gr.MeasureString(text, f);
				}
			}
		}

		public static Font GetFont(Form1 form, float size)
		{
			// Calibration runs once. It measures the height of "T" at a trial size and divides by
			// the nominal size and a fixed constant. If creating the font throws, the system
			// default font is measured with a different constant and used from then on.
			if (FontScale < 0)
			{
				using (Graphics gr = form.CreateGraphics())
				{
					try
					{
						using (Font f = new Font("Segoe UI", form.ClientRectangle.Height * UsableHeight * size * 0.01f))
						{
							FontScale = gr.MeasureString("T", f).Height / f.Size / 2.425f;
							UseCustomFont = true;
						}
					}
					catch (Exception)
					{
						FontScale = gr.MeasureString("T", SystemFonts.DefaultFont).Height / SystemFonts.DefaultFont.Size / 2.09f;
						UseCustomFont = false;
					}
				}
			}

			// Size is client height × 0.63 × size × 0.01 ÷ FontScale. For example, a 640-pixel
			// client height with size 4 gives 16.128 before dividing by FontScale.
			if (UseCustomFont)
				return new Font("Segoe UI", form.ClientRectangle.Height * UsableHeight * size * 0.01f / FontScale);

			return new Font(SystemFonts.DefaultFont.FontFamily, form.ClientRectangle.Height * UsableHeight * size * 0.01f / FontScale);
		}

		public static bool IsUninstaller()
		{
			// True when started with the uninstall argument, or when the executable is named
			// uninstall.exe (compared case-insensitively).
			string exe = Environment.ProcessPath ?? "";
			return CommandUninstall || Path.GetFileName(exe).Equals("uninstall.exe", StringComparison.OrdinalIgnoreCase);
		}

		public static string GetDefaultInstallPath()
		{
			// Per-user path under local application data, with a publisher folder and then an
			// application folder.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PublisherName, AppName);
		}

		public static string GetCurrentInstall()
		{
			// Returns the per-user InstallLocation value, or null when the key or value is absent.
			object loc = Registry.GetValue(string.Format(@"HKEY_CURRENT_USER\Software\{0}\{1}", PublisherName, RegistryVersion), "InstallLocation", null);
			return loc?.ToString();
		}

		public static bool IsInstalled()
		{
			return !string.IsNullOrWhiteSpace(GetCurrentInstall());
		}

		public static bool IsAccessible(string path)
		{
			try
			{
				// Finds the first numbered name (0, 1, 2, …) that does not already exist under
				// path, so the probe never touches an existing folder.
				var first = new DirectoryInfo(Path.Combine(path, "0"));

				int x = 0;
				while (first.Exists)
				{
					x++;
					first = new DirectoryInfo(Path.Combine(path, x.ToString()));
				}

				return IsAccessibleRec(new DirectoryInfo(path), first);
			}
			catch(Exception)
			{
				return false;
			}
		}

		private static bool IsAccessibleRec(DirectoryInfo di, DirectoryInfo child)
		{
			// Walks up to the nearest existing ancestor and probes by creating the child below it.
			// For C:\A\B where only C:\A exists, it creates and deletes C:\A\B. A missing drive
			// root has no Parent, and the resulting exception makes IsAccessible return false.
			if (!di.Exists)
				return IsAccessibleRec(di.Parent, di);

			try
			{
				Directory.CreateDirectory(child.FullName);
				if (!Directory.Exists(child.FullName))
					return false;

				// Only the empty probe folder is deleted, leaving the target as it was.
				Directory.Delete(child.FullName);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool IsAppRunningNow()
		{
			foreach (Process p in Process.GetProcesses())
			{
				try
				{
					// Matches other processes named like the application (ProcessName has no
					// extension) and excludes this one; processes whose details throw are skipped.
					if (p.ProcessName.Equals(AppName, StringComparison.OrdinalIgnoreCase) && p.Id != Process.GetCurrentProcess().Id)
						return true;
				}
				catch (Exception)
				{
				}
			}

			return false;
		}

		public static Bitmap GetBitmap(string identifier, Image image, int width, int height)
		{
			try
			{
				if (!_imageCache.ContainsKey(image))
					_imageCache[image] = new Dictionary<string, Bitmap>();

				// Sizes are raised to at least 2 so a tiny or negative client size still yields a
				// bitmap.
				if (width < 2) width = 2;
				if (height < 2) height = 2;

				string code = string.Format("{0}x{1}", width, height);
				if (_imageCache[image].ContainsKey(code))
					return _imageCache[image][code];

				// The bitmap is one pixel larger than the drawn image on each axis.
				Bitmap b = new Bitmap(width + 1, height + 1);
				Graphics gb = Graphics.FromImage(b);
				gb.SmoothingMode = SmoothingMode.AntiAlias;
				gb.DrawImage(image, 0, 0, width, height);
				gb.Dispose();

				_imageCache[image][code] = b;
				return b;
			}
			catch (Exception)
			{
				// Any failure returns a shared 1×1 bitmap instead of throwing.
				return Empty;
			}
		}

		public static Bitmap GetBitmapWithHeight(string identifier, Image image, int height)
		{
			try
			{
				// Keeps the aspect ratio with integer arithmetic: a 300×200 image at height 100
				// gives width 150. A zero-height image throws and yields Empty.
				int width = image.Width * height / image.Height;

				return GetBitmap(identifier, image, width, height);
			}
			catch (Exception)
			{
				return Empty;
			}
		}

		public static string GetShortName(string longFileName)
		{
			// GetShortPathName returns 0 on failure, and Win32Exception picks up the error code
			// recorded through SetLastError.
			StringBuilder shortPath = new StringBuilder(259);
			if (GetShortPathName(longFileName, shortPath, shortPath.Capacity) == 0)
				throw new Win32Exception();

			return shortPath.ToString();
		}

		/// <summary>
		/// Returns its argument; lets a caught exception be referenced without acting on it.
		/// </summary>
		public static object Unused(object o)
		{
			return o;
		}

		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern int GetShortPathName(string longPath, StringBuilder shortPath, int bufSize);

		[DllImport("Shell32.dll")]
		internal static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);
	}
}
