/*
 * Runs the uninstall on a background thread and animates its progress. Init resolves the install
 * directory and starts the worker. The worker removes shortcuts, registry keys, the files and
 * folders listed in the install manifest, and finally the emptied folders, raising Progress at
 * each stage. Paint runs on the UI thread, reads Progress and moves a figure from right to left in
 * steps toward it. Once the shown progress reaches 100, a finish button appears.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using QassandraInstaller.Pages;

namespace Install.Pages
{
    class UninstallingPage : IPage
    {
        //singleton pattern:
        public static UninstallingPage Instance = new();

        private StateInfo _info;
        private Form1 _form;
        private Thread _thread;
        /// <summary>
        /// Written by the worker thread and read by Paint on the UI thread, hence volatile; ranges
        /// 0 to 100.
        /// </summary>
        public volatile float  Progress;
        /// <summary>
        /// Animated value that trails Progress; JumpStart and JumpTarget bound the hop currently
        /// being drawn.
        /// </summary>
        private float ShownProgress;
        private float JumpTarget;
        private float JumpStart;

        public void Init(Form1 form, StateInfo info, string config)
        {
            // The install path is taken first from the command line, then from the uninstaller's
            // own folder, then from the current install or the default path.
            if (!string.IsNullOrWhiteSpace(Utility.CommandInstallPath))
                PathPage.Instance.InstallPath = Utility.CommandInstallPath;
            else if(Utility.IsUninstaller())
                PathPage.Instance.InstallPath = Path.GetDirectoryName(Application.ExecutablePath);
            else
                PathPage.Instance.InstallPath = Utility.GetCurrentInstall() ?? Utility.GetDefaultInstallPath();

            _form = form;
            _info = info;
            // NextState is null, so no page follows this one.
            _info.Config = "ok";
            _info.NextState = null;
            _thread = new Thread(ThreadStartUninstall);
            _thread.Start();
        }

        public void ButtonPress(RegisteredButton button)
        {
        }

        public void Paint(Graphics gr, List<RegisteredButton> buttons)
        {
            using Font BigFont = Utility.GetFont(_form, 8f);
            using Font Font = Utility.GetFont(_form, 3.5f);
            using StringFormat sf = new();

            // When the current hop is done, the next hop runs from the old target to whatever
            // Progress is now, so progress that arrives mid-hop waits for the next hop.
            if (ShownProgress >= JumpTarget)
            {
                JumpStart = JumpTarget;
                JumpTarget = Progress;
            }

            if (ShownProgress <= JumpTarget)
                ShownProgress = Math.Min(JumpTarget, ShownProgress + (JumpTarget - JumpStart) * 0.25f);

            float up = 1;

            // Without a real hop the span is near zero, so the division is skipped and the figure
            // rests at up = 1.
            if (JumpTarget > JumpStart + 0.01f)
            {
                up = (ShownProgress - JumpStart) / (JumpTarget - JumpStart);
                // up = |1 - 2f|², where f is the fraction of the hop done: 1 at both ends, 0
                // halfway, 0.25 at f = 0.25. A larger y draws lower, so the figure rises mid-hop
                // and lands at each end.
                up = Math.Abs(1 - up * 2);
                up *= up;
            }

            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Near;
            RectangleF rect = new(0, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
            gr.DrawString(ShownProgress < 100 ? Language.Entry("UNINSTALLING_TITLE") : Language.Entry("UNINSTALLING_TITLE_FINISHED") ,
                BigFont, Utility.TextBrush, rect, sf);

            rect = new(_form.ClientRectangle.Width * 0.13f,
                _form.ClientRectangle.Height * 0.2f,
                _form.ClientRectangle.Width * 0.74f,
                _form.ClientRectangle.Height * 0.6f);
            sf.Alignment = StringAlignment.Center;
            gr.DrawString(ShownProgress < 100 ? Language.Entry("UNINSTALLING_CONTENT") : Language.Entry("UNINSTALLING_CONTENT_FINISHED"),
                Font, Utility.TextBrush, rect, sf);

            int size = (int)(_form.ClientRectangle.Height * 0.1f);
            Bitmap img = Utility.GetBitmap("SumoFigure", Utility.SumoFigure, size, size);

            // At 0 the figure sits at the right edge (0.95 width minus its size); at 100 it
            // reaches 0.05 width.
            float x = _form.ClientRectangle.Width * 0.05f + (_form.ClientRectangle.Width * 0.9f - size) * (100 - ShownProgress) * 0.01f;
            float y = _form.ClientRectangle.Height * 0.63f - size * 0.5f + up * size * 0.1f;
            gr.DrawImage(img, x, y);

            // The label shows the share still remaining, e.g. 30% once the shown progress is 70.
            string drawstr = (100 - ShownProgress).ToString("0") + "%" ;
            SizeF textsize = gr.MeasureString(drawstr, Font);
            gr.DrawString(drawstr, Font, Utility.TextBrush, x + size * 0.5f - textsize.Width * 0.5f, _form.ClientRectangle.Height * 0.63f + 0.5f * size);

            if (ShownProgress >= 100)
            {
                float top = _form.ClientRectangle.Height * 0.9f;
                string buttonText = Language.Entry("FINISH");
                SizeF btSize = gr.MeasureString(buttonText, Font);
                float left = _form.ClientRectangle.Width * 0.95f - btSize.Width;
                float off = btSize.Height * 0.1f;
                gr.DrawString(buttonText, Font, Utility.TextBrush, left, top);
                // The hit area pads the text by a tenth of its height on each side.
                buttons.Add(new("CANCEL", left - off, top - off, btSize.Width + 2 * off, btSize.Height + 2 * off, false));
            }
        }

        /// <summary>
        /// Steps run in a fixed order: shortcuts, registry, manifest entries, then folders. A
        /// missing manifest sets Progress to 100 and returns at once, skipping the exit-on-finish
        /// close. An exception shows its message and leaves Progress at the last stage reached.
        /// </summary>
        private void ThreadStartUninstall()
        {
            string installPath = PathPage.Instance.InstallPath;
            string manifestPath = Path.Combine(installPath, "install-files.txt");
            if (!File.Exists(manifestPath))
            {
                MessageBox.Show("install-files.txt was not found in:\n" + installPath);
                Progress = 100;
                return;
            }

            try
            {
                DeleteShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Qassandra.lnk"));
                DeleteShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Qassandra.lnk"));
                DeleteShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Zenlania", "Qassandra", "Qassandra.lnk"));
                Progress = 20;

                RemoveRegistryTree(Registry.CurrentUser, "Software\\Zenlania\\Qassandra");
                RemoveRegistryTree(Registry.CurrentUser, "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Qassandra");
                RemoveRegistryTree(Registry.CurrentUser, "Software\\Classes\\.qas");
                RemoveRegistryTree(Registry.CurrentUser, "Software\\Classes\\Zenlania.Qassandra.QAS");
                Progress = 40;

                DeleteManifestList(manifestPath);
                Progress = 95;

                // Folders go child before parent because Directory.Delete without recursion only
                // removes empty folders; a failure leaves the folder in place.
                TryDeleteDirectory(installPath);
                TryDeleteDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Zenlania", "Qassandra"));
                TryDeleteDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Zenlania"));
                Utility.SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
                Progress = 100;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            if (Utility.CommandExitOnFinish)
                _form.Invoke(new MethodInvoker(() => _form.Close()));
        }

        /// <summary>
        /// Failures are ignored so that one locked or missing shortcut does not stop the uninstall;
        /// the two helpers below follow the same rule.
        /// </summary>
        private void DeleteShortcut(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        private void TryDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        private void RemoveRegistryTree(RegistryKey root, string path)
        {
            try
            {
                // false means a missing key is not an error.
                root.DeleteSubKeyTree(path, false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each manifest line is "path&lt;TAB&gt;type"; lines with fewer than two fields are
        /// skipped. DIR entries are collected and deleted after all files, and every other entry is
        /// treated as a file.
        /// </summary>
        private void DeleteManifestList(string manifestPath)
        {
            if (!File.Exists(manifestPath))
                return;

            List<string> directories = new();
            foreach (string line in File.ReadAllLines(manifestPath))
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                string[] parts = line.Split('\t');
                if (parts.Length < 2)
                    continue;

                string path = parts[0];
                if (parts[1] == "DIR")
                {
                    directories.Add(path);
                    continue;
                }

                // The running executable and the manifest itself are kept, because they cannot or
                // should not be removed while the uninstall is running.
                if (path.Equals(Application.ExecutablePath, StringComparison.OrdinalIgnoreCase) ||
                    path.Equals(manifestPath, StringComparison.OrdinalIgnoreCase))
                    continue;

                try
                {
                    if (File.Exists(path))
                    {
                        // Clearing attributes such as read-only lets File.Delete succeed.
                        File.SetAttributes(path, FileAttributes.Normal);
                        File.Delete(path);
                    }
                }
                catch (Exception)
                {
                }
            }

            // Longest path first, so nested folders are emptied before their parents: "C:\A\B" (6
            // chars) comes before "C:\A" (4).
            directories.Sort((a, b) => b.Length.CompareTo(a.Length));
            foreach (string directory in directories)
            {
                try
                {
                    if (Directory.Exists(directory))
                        Directory.Delete(directory);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
