/*
 * Drives the installer and uninstaller UI for Qassandra: shared helpers for sizing fonts to the
 * window, caching resized images, probing write access and reading install state, plus two wizard
 * pages and the state object they share. Each page's Init records the next page and a config
 * string in a StateInfo, and its Paint draws text and registers clickable regions in the supplied
 * button list. InstallingPage starts a worker thread that writes files, shortcuts and registry
 * entries while publishing a Progress value. The UI thread then animates toward that value on each
 * paint. Font sizes everywhere are percentages of the form's client height, calibrated once by
 * GetFont.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Compression;
using Install.Properties;
using QassandraInstaller.Pages;

namespace Install
{
    static class Utility
    {
        /// <summary>
        /// AppName also serves as the process name matched by IsAppRunningNow and as the last
        /// segment of the registry key and default install path.
        /// </summary>
        public const string AppName = "Qassandra";
        public const string PublisherName = "Zenlania";
        public const string AppExeName = "Qassandra.exe";
        public const string RegistryVersion = "Qassandra";
        public const string InstallerName = "Qassandra Installer";
        public const string InstallerVersion = "26.0.0";

        /// <summary>
        /// Accepts a bare drive such as "C:", "C:\" or "c:/"; anything after the optional separator
        /// fails to match.
        /// </summary>
        static Regex AsciiDrive = new Regex(@"^[a-zA-Z]\:[\\/]?$");
        /// <summary>
        /// Accepts names made only of ASCII letters, digits, hyphen, underscore and space, so "My
        /// App_2" matches while an empty string or a name with a dot or accented letter does not.
        /// </summary>
        static Regex AsciiFolder = new Regex(@"^[-a-zA-Z0-9_ ]+$", RegexOptions.Compiled);

        /// <summary>
        /// Win32 short-path lookup; it returns 0 on failure, and SetLastError lets Win32Exception
        /// pick up the error code.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        static extern int GetShortPathName(
            [MarshalAs(UnmanagedType.LPTStr)] string longPath,
            StringBuilder shortPath,
            int bufSize);


        /// <summary>
        /// Shared 1x1 fallback returned by the bitmap helpers on any failure; it is the same
        /// instance every time, so disposing it would break later fallbacks.
        /// </summary>
        static readonly Bitmap Empty = new Bitmap(1, 1);
        /// <summary>
        /// Outer key is the Image reference, inner key a "WxH" string; entries are added on demand
        /// and nothing in this class removes them.
        /// </summary>
        private static Dictionary<Image, Dictionary<string, Bitmap>> _imageCache = new Dictionary<Image, Dictionary<string, Bitmap>>();
        /// <summary>
        /// Fraction of the client height that percentage font sizes are measured against.
        /// </summary>
        public const float UsableHeight = 0.63f;
        /// <summary>
        /// Negative means not yet calibrated; the first GetFont call sets it and the value is then
        /// kept for the rest of the process, even if the form is resized.
        /// </summary>
        public static float FontScale = -1;
        public static bool UseCustomFont = true;

        public static Icon Icon = Resources.icon;
        public static Image SumoFigure = Resources.Q_logo;
        public static Image Background = Resources.Q_background_installer;

        public static readonly Color TextColor = Color.Navy;
        /// <summary>
        /// Selected and Hovered share the same translucent navy; the static constructor makes only
        /// Hovered dashed.
        /// </summary>
        public static readonly Pen Selected = new Pen(Color.FromArgb(96, Utility.TextColor));
        public static readonly Pen Hovered = new Pen(Color.FromArgb(96, Utility.TextColor));
        public static readonly SolidBrush TextBrush = new SolidBrush(TextColor);
        public static readonly SolidBrush ErrorBrush = new SolidBrush(Color.Red);

        static Utility()
        {
            Utility.Hovered.DashPattern = new float[] { 2, 5 };
        }

        /// <summary>
        /// Builds a throwaway font and Graphics from the form, measures the text and disposes both,
        /// so the result matches what Paint would draw at that size.
        /// </summary>
        public static SizeF GetSize(Form1 form, float size, string text)
        {
            using (var font = GetFont(form, size))
            using (var graphics = form.CreateGraphics())
                return graphics.MeasureString(text, font);
        }

        /// <summary>
        /// Size is a percentage of the usable height: with a 500 px client height and size 4, the
        /// nominal em size is 500 * 0.63 * 4 * 0.01 = 12.6, then divided by FontScale. The caller
        /// owns and must dispose the returned Font.
        /// </summary>
        public static Font GetFont(Form1 form, float size)
        {
            // Calibration happens only once, on the first call, using whatever form is passed
            // then.
            if (FontScale < 0)
                using (Graphics g0 = form.CreateGraphics())
                {
                    try
                    {
                        // Segoe UI is tried first; if creating or measuring it throws, the catch
                        // switches every later call to the system default font family.
                        using (var f0 = new Font("Segoe UI", form.ClientRectangle.Height * UsableHeight * size * 0.01f))
                        {
                            // Ratio of the measured line height of "T" to the em size, normalised
                            // by a fixed divisor; later sizes are divided by it so rendered height
                            // rather than nominal point size follows the requested percentage.
                            FontScale = g0.MeasureString("T", f0).Height / f0.Size / 2.425f;
                            UseCustomFont = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Fallback calibration uses the default system font with its own divisor
                        // and turns off the custom font for all later calls.
                        FontScale = g0.MeasureString("T", SystemFonts.DefaultFont).Height / SystemFonts.DefaultFont.Size / 2.09f;
                        UseCustomFont = false;
                    }
                }

            if (UseCustomFont)
                return new Font("Segoe UI", form.ClientRectangle.Height * UsableHeight * size * 0.01f / FontScale);
            else
                return new Font(SystemFonts.DefaultFont.FontFamily, form.ClientRectangle.Height * UsableHeight * size * 0.01f / FontScale);
        }

        /// <summary>
        /// All three start off or empty; IsUninstaller reads CommandUninstall and the install
        /// thread reads CommandExitOnFinish.
        /// </summary>
        public static bool CommandUninstall  = false;
        public static bool CommandExitOnFinish  = false;
        public static string CommandInstallPath  = null;

        /// <summary>
        /// Uninstall mode applies when the flag is set or when the running executable is named
        /// uninstall.exe in any case, which is the name the install thread gives the copied
        /// uninstaller.
        /// </summary>
        public static bool IsUninstaller()
        {

            string processPath = Application.ExecutablePath;

            return CommandUninstall || Path.GetFileName(processPath).Equals("uninstall.exe", StringComparison.OrdinalIgnoreCase);

               

        }


        /// <summary>
        /// Per-user location under local application data, e.g.
        /// ...\AppData\Local\Zenlania\Qassandra, so no elevation is needed.
        /// </summary>
        public static string GetDefaultInstallPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                PublisherName,
                AppName
            );

        }

        /// <summary>
        /// Reads the same HKCU value that WriteInstallRegistry sets; Registry.GetValue yields null
        /// when the key or value is absent, and the null-conditional keeps the result null.
        /// </summary>
        public static string GetCurrentInstall()
        {
            return Registry.GetValue($@"HKEY_CURRENT_USER\Software\{PublisherName}\{AppName}", "InstallLocation", null)?.ToString();
            
        }

        /// <summary>
        /// An empty or whitespace-only InstallLocation counts as not installed.
        /// </summary>
        public static bool IsInstalled()
        {
            return !string.IsNullOrWhiteSpace(GetCurrentInstall());
        }

        /// <summary>
        /// Tests write access by creating and deleting a probe directory. Any exception, including
        /// the null parent reached when no ancestor exists, makes the answer false.
        /// </summary>
        public static bool IsAccessible(string path)
        {
            try
            {
                var newDir = new DirectoryInfo(Path.Combine(path, "0"));
                var count = 0;
                // Picks the first numbered name that is free: if "0" and "1" already exist, the
                // probe is "2".
                while (newDir.Exists)
                {
                    count++;
                    newDir = new DirectoryInfo(Path.Combine(path, count.ToString()));
                }
                return IsAccessibleRec(new DirectoryInfo(path), newDir);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Walks up to the nearest existing ancestor, carrying along the directory one level below
        /// it. For a missing path the probe becomes its first missing component, so the test never
        /// creates more than one level.
        /// </summary>
        static bool IsAccessibleRec(DirectoryInfo di, DirectoryInfo child)
        {
            if (!di.Exists)
                return IsAccessibleRec(di.Parent, di);
            try
            {
                // A directory just created is empty, so Directory.Delete without recursion can
                // remove it; the Exists check catches a create that silently did nothing.
                Directory.CreateDirectory(child.FullName);
                if (!Directory.Exists(child.FullName))
                    return false;
                Directory.Delete(child.FullName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ProcessName carries no ".exe", so it is compared with AppName directly. Processes whose
        /// details throw, for example because they already exited, are skipped.
        /// </summary>
        public static bool IsAppRunningNow()
        {
            foreach (var p in Process.GetProcesses())
                try
                {
                    if (p.ProcessName.Equals(AppName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The current process is excluded so the check does not match itself.
                        if (p.Id != Process.GetCurrentProcess().Id)
                            return true;
                    }
                }
                catch (Exception)
                { }

            return false;
        }



        /// <summary>
        /// ImageCache.
        /// </summary>
        public static Bitmap GetBitmap(string identifier, Image image, int width, int height)
        {
            // The cache key is the Image reference plus the clamped "WxH" size; the returned
            // bitmap is the cached instance, shared by all callers asking for that size.
            try
            {
                if (!_imageCache.ContainsKey(image))
                    _imageCache[image] = new Dictionary<string, Bitmap>();

                // Sizes below 2 are clamped, so a request for 0x5 is served and cached under
                // "2x5".
                if (width < 2)
                    width = 2;
                if (height < 2)
                    height = 2;

                var size = width.ToString() + "x" + height.ToString();
                if (_imageCache[image].ContainsKey(size))
                    return _imageCache[image][size];

                // The bitmap is one pixel larger on each axis than the drawn area, leaving a
                // transparent extra row and column.
                var resizedImage = new Bitmap(width + 1, height + 1);
                var gr = Graphics.FromImage(resizedImage);
                gr.SmoothingMode = SmoothingMode.AntiAlias;
                gr.DrawImage(image, 0, 0, width, height);
                gr.Dispose();

                _imageCache[image][size] = resizedImage;
                return resizedImage;
            }
            catch (Exception)
            {
                // Any failure, such as a disposed image or invalid size, yields the shared Empty
                // bitmap rather than throwing into Paint.
                return Empty;
            }
        }

        public static Bitmap GetBitmapWithHeight(string identifier, Image image, int height)
        {
            try
            {
                // Integer math keeps the aspect ratio: a 300x150 image at height 40 gives 300 * 40
                // / 150 = 80. A zero image height throws and returns Empty.
                var width = image.Width * height / image.Height;
                return GetBitmap(identifier, image, width, height);
            }
            catch (Exception)
            {
                return Empty;
            }
        }

        /// <summary>
        /// Creates non-unicode file name
        /// http://stackoverflow.com/questions/1065738/converting-unicode-path-to-ascii-path
        /// </summary>
        public static string GetShortName(string longFileName)
        {
            // The buffer is allocated once at capacity 259; a zero return from the API becomes a
            // Win32Exception built from the last error.
            var sb = new StringBuilder(259);
            if (0 == GetShortPathName(longFileName, sb, sb.Capacity))
                throw new Win32Exception();
            return sb.ToString();
        }

        public static object Unused(object o)
        {
            return o;
        }


        [DllImport("Shell32.dll")]
        internal static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

    }


}

namespace Install.Pages
{
    /// <summary>
    /// Shows the licence text; accepting leads to PathPage. Instance is a single shared page
    /// object.
    /// </summary>
    class EULAPage : IPage
    {
        StateInfo _info;
        Form1 _form;
        RichTextBox rtb;

        public static IPage Instance = new EULAPage();

        /// <summary>
        /// The next page and "ok" config are set before the null-form check, so a caller without a
        /// window still advances.
        /// </summary>
        public void Init(Form1 form, StateInfo info, string config)
        {
            _form = form;
            _info = info;
            _info.NextState = PathPage.Instance;
            _info.Config = "ok";

            if (form == null)
                return;
            rtb = new RichTextBox();
            var pan = new System.Windows.Forms.Panel();
            pan.BackColor = Color.White;
            pan.Padding = new Padding(6);
            rtb.Font = Utility.GetFont(_form, 3.0f);
            rtb.ReadOnly = true;
            rtb.BorderStyle = 0;
            rtb.Dock = DockStyle.Fill;
            rtb.BackColor = QassandraSettings.CommonColors.Col_Back;
            rtb.Text = Install.Language.Eula;
            pan.Controls.Add(rtb);
            form.Controls.Add(pan);
            // Layout in fractions of the client area: on 800x500 the panel sits at 104,100 with
            // size 592x260.
            pan.Left = (int)(_form.ClientRectangle.Width * 0.13f);
            pan.Top = (int)(_form.ClientRectangle.Height * 0.2f);
            pan.Width = (int)(_form.ClientRectangle.Width * 0.74f);
            pan.Height = (int)(_form.ClientRectangle.Height * 0.52f);
        
        }

        /// <summary>
        /// Draws the heading and subheading, draws the form's control buttons with the first
        /// enabled and the second disabled, then registers the accept text as the "NEXT" region.
        /// </summary>
        public void Paint(Graphics gr, List<RegisteredButton> buttons)
        {
            using (var titleFont = Utility.GetFont(_form, 4))
            using (var subFont = Utility.GetFont(_form, 3.5f))
            using (var format = new StringFormat())
            {
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Near;

                var rect = new RectangleF(
                     _form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.05f,
                     _form.ClientRectangle.Width, _form.ClientRectangle.Height);

                gr.DrawString(Language.Entry("LICENSE_TITLE"), titleFont, Utility.TextBrush, rect, format);

                rect = new RectangleF(
                     _form.ClientRectangle.Width * 0.15f, _form.ClientRectangle.Height * 0.12f,
                     _form.ClientRectangle.Width, _form.ClientRectangle.Height);
                gr.DrawString(Language.Entry("LICENSE_REVIEW"), subFont, Utility.TextBrush, rect, format);
                _form.DrawControlButtons(gr, ButtonState.Enabled, ButtonState.Disabled);
            }
            using (var font = Utility.GetFont(_form, 3.5f))
            {
                var y = _form.ClientRectangle.Height * 0.9f;
                var str = Language.Entry("LICENSE_ACCEPT");
                var size = gr.MeasureString(str, font);
                var x = _form.ClientRectangle.Width * 0.05f;

                // Padding is 10% of the text height on every side: text 20 px tall gives p = 2, so
                // the hit box starts 2 px up-left and is 4 px larger each way.
                var p = size.Height * 0.1f;
                gr.DrawString(str, font, Utility.TextBrush, x, y);
                buttons.Add(new RegisteredButton("NEXT", x - p, y - p, size.Width + 2 * p, size.Height + 2 * p, false));
            }
        }

        public void ButtonPress(RegisteredButton button)
        {

        }
    }

    /// <summary>
    /// Shows installation progress while a worker thread performs the install; a figure slides
    /// across the window in hops toward the current percentage.
    /// </summary>
    class InstallingPage : IPage
    {
        StateInfo _info;
        Form1 _form;
        Thread _thread;
        /// <summary>
        /// Written by the worker thread and read on the UI thread during Paint; volatile makes each
        /// paint see the latest value. It ranges over 0 to 100.
        /// </summary>
        volatile float Progress = 0;

        /// <summary>
        /// Animation state that only Paint touches: the shown value moves from JumpStart toward
        /// JumpTarget in quarter steps of that span.
        /// </summary>
        float ShownProgress = 0, JumpTarget = 0, JumpStart = 0;
        /// <summary>
        /// Running byte total of extracted files, later written to the uninstall entry in
        /// kilobytes.
        /// </summary>
        long installSize = 0;

        public static InstallingPage Instance = new InstallingPage();

        /// <summary>
        /// The worker starts as soon as the page is initialised; NextState is null because this is
        /// the last page. A new Thread is a foreground thread by default, so the process stays
        /// alive until it returns.
        /// </summary>
        public void Init(Form1 form, StateInfo info, string config)
        {
            _form = form;
            _info = info;
            _info.Config = "ok";
            _info.NextState = null;

            _thread = new Thread(ThreadStartInstall);
            _thread.Start();

        }

        public void ButtonPress(RegisteredButton button)
        {

        }

        public void Paint(Graphics gr, List<RegisteredButton> buttons)
        {
            using (var titleFont = Utility.GetFont(_form, 8))
            using (var subFont = Utility.GetFont(_form, 3.5f))
            using (var format = new StringFormat())
            {
                // A new hop begins only once the previous target is reached. Trace: Progress 15,
                // start and target 0 gives start 0, target 15, then shown becomes 3.75, 7.5,
                // 11.25, 15 over four paints.
                if (ShownProgress >= JumpTarget)
                {
                    JumpStart = JumpTarget;
                    JumpTarget = Progress;
                }
                if (ShownProgress <= JumpTarget)
                    ShownProgress = Math.Min(JumpTarget, ShownProgress + (JumpTarget - JumpStart) * 0.25f);

                // Hop height per segment: fraction 0 or 1 gives 1 and the midpoint gives 0,
                // squared for easing. Larger y is lower on screen, so the figure is highest
                // mid-hop. Spans of 0.01 or less keep jump at 1.
                var jump = 1f;
                if (JumpTarget > JumpStart + 0.01f)
                {
                    jump = (ShownProgress - JumpStart) / (JumpTarget - JumpStart);
                    jump = Math.Abs(1 - jump * 2);
                    jump *= jump;
                }

                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Near;
                var rect = new RectangleF(0, _form.ClientRectangle.Height * 0.05f,
                                _form.ClientRectangle.Width, _form.ClientRectangle.Height);

                gr.DrawString(
                    ShownProgress < 100 ? Language.Entry("INSTALLING_TITLE") : Language.Entry("INSTALLING_TITLE_FINISHED"),
                    titleFont, Utility.TextBrush, rect, format);

                rect = new RectangleF(_form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.2f,
                                     _form.ClientRectangle.Width * 0.74f, _form.ClientRectangle.Height * 0.6f);
                format.Alignment = StringAlignment.Center;
                gr.DrawString(
                    ShownProgress < 100 ? Language.Entry("INSTALLING_CONTENT") : Language.Entry("INSTALLING_CONTENT_FINISHED"),
                    subFont, Utility.TextBrush, rect, format);

                // The figure is 10% of the client height square; x runs from 5% of the width at 0%
                // to 95% minus the figure size at 100%.
                var size = (int)(_form.ClientRectangle.Height * 0.1f);
                var img = Utility.GetBitmap("SumoFigure", Utility.SumoFigure, size, size);
                float x = _form.ClientRectangle.Width * 0.05f + (_form.ClientRectangle.Width * 0.9f - size) * ShownProgress * 0.01f;
                float y = _form.ClientRectangle.Height * 0.63f - size * 0.5f + jump * size * 0.1f;
                gr.DrawImage(img, x, y);

                var percent = ShownProgress.ToString("0") + "%";
                var txtSize = gr.MeasureString(percent, subFont);
                // The percentage is centred under the figure, just below its lower edge.
                gr.DrawString(percent, subFont, Utility.TextBrush, x + size * 0.5f - txtSize.Width * 0.5f, _form.ClientRectangle.Height * 0.63f + 0.5f * size);

            }

            // The finish text appears only after the animation reaches 100, and it is registered
            // under the "CANCEL" name.
            if (ShownProgress >= 100)
            {
                using (var font = Utility.GetFont(_form, 3.5f))
                {
                    var y = _form.ClientRectangle.Height * 0.9f;
                    var str = Language.Entry("FINISH");
                    var size = gr.MeasureString(str, font);
                    float x = _form.ClientRectangle.Width * 0.95f - size.Width;

                    var p = size.Height * 0.1f;
                    gr.DrawString(str, font, Utility.TextBrush, x, y);
                    buttons.Add(new RegisteredButton("CANCEL", x - p, y - p, size.Width + 2 * p, size.Height + 2 * p, false));
                }
            }
        }

        /// <summary>
        /// Install order: create the folder, copy the uninstaller, save the icon, extract the
        /// payload, add shortcuts, write registry entries, notify the shell. Progress is raised at
        /// each checkpoint for the UI.
        /// </summary>
        void ThreadStartInstall()
        {
            string installPath = PathPage.Instance.InstallPath;
            string uninstallExe = Path.Combine( installPath , "uninstall.exe");
            string manifestPath = Path.Combine(installPath, "install-files.txt");
            string iconPath = Path.Combine(installPath, "Icon.ico");

            try
            {
                Directory.CreateDirectory(installPath);

                Progress = 5;
                WriteUninstallerFile(uninstallExe);

                Progress = 10;
                SaveIconFile(iconPath);

                // The manifest records the icon and, during extraction, every extracted file and
                // directory, each on its own line.
                AppendManifestLine(manifestPath, iconPath, isDirectory: false);

                Progress = 15;
                // Extraction reports progress inside the 15 to 80 band of the bar.
                bool ok = ExtractZip(Resources.install, installPath, manifestPath, 15, 80);


                // If the form is closing or extraction failed, shortcuts and registry entries are
                // skipped. Files already extracted and listed in the manifest stay. A failed
                // extraction still closes the form with exit-on-finish.
                if ( _form.Exiting || !ok)
                {
                    if (!_form.Exiting && Utility.CommandExitOnFinish)
                        _form.Invoke(new Action(() => _form.Close()));
                    return;
                }

                // The Start Menu shortcut is always created; the others depend on choices held by
                // the OptionsPage singleton, read here on the worker thread.
                CreateStartMenuShortcut(installPath);

                Progress = 85;

                if (OptionsPage.Instance.CreateDesktopIcon)
                    CreateDesktopShortcut(installPath);

                if (OptionsPage.Instance.CreateAutoStart)
                    CreateStartupShortcut(installPath);

                Progress = 90;

                // Registry values are written only after all files and shortcuts exist, so
                // IsInstalled becomes true only for a completed install.
                WriteInstallRegistry(installPath, uninstallExe, iconPath);

                if (OptionsPage.Instance.RegisterFileAssociation)
                    RegisterQasAssociation(installPath, iconPath);

                // Sends a shell change notification once all shortcuts and registry entries are
                // written.
                Utility.SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);

                Progress = 100;

              

            }
            catch (Exception x)
            {
                // An exception from any step is shown and ends the install there; execution still
                // reaches the exit-on-finish check.
                MessageBox.Show(x.Message);
            }

            // Invoke runs Close on the form's UI thread, since the form cannot be closed from this
            // worker thread.
            if (Utility.CommandExitOnFinish)
                _form.Invoke(new Action(() => _form.Close()));




        }

        void SaveIconFile(string iconPath )
        {
            // FileMode.Create replaces any icon left by an earlier install.
            using (var stream = new FileStream(iconPath, FileMode.Create, FileAccess.Write))
            {
                Resources.icon.Save(stream);
            }
        }

        /// <summary>
        /// Reads the embedded archive from memory. Entries with an empty Name, meaning paths ending
        /// in a separator, are directories. Returns false after showing the error if anything
        /// throws; entries already extracted stay on disk.
        /// </summary>
        bool ExtractZip(byte[] resource, string extractPath , string manifestPath, float min, float max)
        {
            try
            {
                using (var memoryStream = new System.IO.MemoryStream(resource))
                using (var zip = new System.IO.Compression.ZipArchive(memoryStream, System.IO.Compression.ZipArchiveMode.Read))
                {
                    var total = zip.Entries.Count;
                    var processed = 0;



                    foreach (var entry in zip.Entries)
                    {
                        var targetPath = System.IO.Path.Combine(extractPath, entry.FullName);

                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            // Directory entry
                            System.IO.Directory.CreateDirectory(targetPath);
                            AppendManifestLine(manifestPath, targetPath, isDirectory: true);
                        }
                        else
                        {
                            // File entry
                            var directoryName = System.IO.Path.GetDirectoryName(targetPath);
                            // Parent folders are created first because a file entry can appear
                            // before, or without, its directory entry.
                            System.IO.Directory.CreateDirectory(directoryName);

                            // Overwrite lets a reinstall into the same folder replace existing
                            // files.
                            entry.ExtractToFile(targetPath, overwrite: true);
                            AppendManifestLine(manifestPath, targetPath, isDirectory: false);

                            var fi = new FileInfo(targetPath);
                            installSize += fi.Length;
                        }

                        processed++;
                        // Maps entries into the band: 20 entries with 5 processed gives 15 + 5/20
                        // * 65 = 31.25.
                        Progress = min + (float) processed / total * (max - min);

                    }
                    
                }
                 // Also covers an empty archive, where the loop never runs and total stays 0.
                 Progress = max;
                return true;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
                return false;
            }
        
           
        }



        /// <summary>
        /// Opens, appends one "path&lt;TAB&gt;DIR" or "path&lt;TAB&gt;FILE" line and closes for
        /// every call, so lines written before a failure stay on disk.
        /// </summary>
        void AppendManifestLine(string manifestPath, string path, bool isDirectory)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(manifestPath));

            using (var sw = new StreamWriter(manifestPath, append: true))
                sw.WriteLine("{0}\t{1}", path, isDirectory ? "DIR" : "FILE");
        }

        /// <summary>
        /// Uses the Windows Script Host COM object to write a .lnk pointing at the target with the
        /// given working folder and icon.
        /// </summary>
        static void CreateShortcut(string shortcutAddress, string targetPath, string workingDirectory, string iconPath)
        {
            var shell = new IWshRuntimeLibrary.WshShell();
            var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutAddress);
            shortcut.Description = "Qassandra";
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = workingDirectory;
            shortcut.IconLocation = iconPath;
            shortcut.Save();
        }
        /// <summary>
        /// The Start Menu folder must exist before the shortcut is saved into it.
        /// </summary>
        void CreateStartMenuShortcut(string installPath)
        {
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Programs),
                "Zenlania",
                "Qassandra"
            );
            Directory.CreateDirectory(dir);

            CreateShortcut(
                Path.Combine(dir, "Qassandra.lnk"),
                Path.Combine(installPath, "Qassandra.exe"),
                installPath,
                Path.Combine(installPath, "Icon.ico")
            );
        }
        void CreateDesktopShortcut(string installPath)
        {
            var dir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            CreateShortcut(
                Path.Combine(dir, "Qassandra.lnk"),
                Path.Combine(installPath, "Qassandra.exe"),
                installPath,
                Path.Combine(installPath, "Icon.ico")
            );
        }
        void CreateStartupShortcut(string installPath)
        {
            var dir = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            CreateShortcut(
                Path.Combine(dir, "Qassandra.lnk"),
                Path.Combine(installPath, "Qassandra.exe"),
                installPath,
                Path.Combine(installPath, "Icon.ico")
            );
        }


        /// <summary>
        /// Registry.SetValue creates missing keys. InstallLocation is the value GetCurrentInstall
        /// reads back, and the uninstall command quotes the path and passes "uninstall".
        /// EstimatedSize is in kilobytes: 5,242,880 bytes gives 5120.
        /// </summary>
        void WriteInstallRegistry(string installPath, string uninstallExe, string iconPath)
        {
            var keyApp = $@"HKEY_CURRENT_USER\Software\{Utility.PublisherName}\{Utility.AppName}";
            var keyUninstall = $@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\Qassandra";

            // App registry
            Registry.SetValue(keyApp, "InstallLocation", installPath, RegistryValueKind.String);

            // Windows Uninstall Entry
            Registry.SetValue(keyUninstall, "DisplayName", "Qassandra", RegistryValueKind.String);
            Registry.SetValue(keyUninstall, "DisplayIcon", iconPath, RegistryValueKind.String);
            Registry.SetValue(keyUninstall, "UninstallString", $"\"{uninstallExe}\" uninstall", RegistryValueKind.String);
            Registry.SetValue(keyUninstall, "Publisher", "Zenlania", RegistryValueKind.String);
            Registry.SetValue(keyUninstall, "EstimatedSize", installSize / 1024, RegistryValueKind.DWord);
        }


        /// <summary>
        /// Maps the .qas extension to a per-user class with a description, the installed icon and
        /// an open command, where "%1" is replaced by the opened file's path.
        /// </summary>
        void RegisterQasAssociation(string installPath, string iconPath)
        {
            var exe = Path.Combine(installPath, "Qassandra.exe");

            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Classes\.qas", "", "Zenlania.Qassandra.QAS");
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Classes\Zenlania.Qassandra.QAS", "", "Qassandra Project");
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Classes\Zenlania.Qassandra.QAS\DefaultIcon", "", iconPath);
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Classes\Zenlania.Qassandra.QAS\shell\open\command", "", $"\"{exe}\" \"%1\"");
        }


        void WriteUninstallerFile(string uninstallExe)
        {
            // Copies the embedded uninstaller into the install folder, replacing any existing
            // copy; the uninstall-mode check recognises it by this file name.
            File.WriteAllBytes(uninstallExe, Resources.uninstaller_binary);
        }

    }

    /// <summary>
    /// Carries wizard state between pages: State is the current page, while NextState and Config
    /// are set by each page's Init, and ToString returns Config.
    /// </summary>
    class StateInfo
    {
        public IPage NextState { get; set; }
        public IPage State { get; set; }
        public string Config { get; set; }

        public StateInfo(IPage page)
        {
            State = page;
        }

        public override string ToString()
        {
            return Config;
        }

    }
}
