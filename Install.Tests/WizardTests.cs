/*
 * Each test runs the installer program through Wizard.Run and drives it by clicking the buttons
 * its pages register while painting, then checks the page shown, the buttons offered, the files,
 * shortcuts and registry values left behind. Install and uninstall tests chain runs: a first run
 * installs with exitonfinish and must close by itself, then a second run starts with "uninstall
 * installpath <folder>" against what the first left. The manifest test skips the window and calls
 * the pages' private ExtractZip and DeleteManifestList through Wizard.Call.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Install.Pages;
using Install.Properties;
using Microsoft.Win32;
using QassandraInstaller.Pages;
using Xunit;

namespace Install.Tests
{
  public class WizardTests
  {
    /// <summary>
    /// xUnit builds a new instance for every fact, so this constructor resets the machine before
    /// each test.
    /// </summary>
    public WizardTests()
    {
      // An InstallLocation left by an earlier test would grey Welcome's NEXT and change the
      // default folder, so the registry keys are cleared first.
      Wizard.Clean();
    }

    [Fact]
    public void Start_OpensTheInstallerOnTheWelcomePage()
    {
      Wizard.Run(form =>
      {
        Assert.Equal("Qassandra Installer 26.0.0", form.Text);
        Assert.Same(WelcomePage.Instance, Wizard.Page(form));
        Assert.Equal(new[] { "CANCEL", "NEXT" }, Wizard.Buttons(form));
      });
    }

    [Fact]
    public void Welcome_GreysNextWhileQassandraRunsOrIsInstalled()
    {
      // A copy of /bin/sleep under the app's executable name gives a process with that name for
      // sixty seconds.
      var app = Path.Combine(Directory.CreateDirectory(Path.Combine(Wizard.Home, "running")).FullName, "Qassandra");
      File.Copy("/bin/sleep", app, true);
      using (var running = Process.Start(app, "60"))
        try
        {
          Wizard.Run(form => Assert.DoesNotContain("NEXT", Wizard.Buttons(form)));
        }
        finally
        {
          // Killed in finally so the sleeper cannot outlive a failed assertion and block later
          // runs.
          running.Kill();
        }

      // A recorded install location alone also withholds NEXT on the Welcome page.
      Registry.SetValue(Wizard.AppKey, "InstallLocation", Wizard.Home);
      Wizard.Run(form => Assert.DoesNotContain("NEXT", Wizard.Buttons(form)));
      // The uninstaller is not blocked by the install it removes.
      Wizard.Run(form => Assert.Contains("NEXT", Wizard.Buttons(form)), "uninstall");
    }

    [Fact]
    public void Licence_ShowsTheEulaReadOnlyAndIAcceptGoesOn()
    {
      Wizard.Run(form =>
      {
        Wizard.Click(form, "NEXT");
        var licence = Wizard.Controls<RichTextBox>(form).Single();
        Assert.True(licence.ReadOnly);
        Assert.Equal(Resources.EULA, Wizard.On(form, () => licence.Text));
        // The one NEXT is "I accept": the Next of the button row is grey.
        Assert.Equal(new[] { "CANCEL", "PREV", "NEXT" }, Wizard.Buttons(form));
        Wizard.Click(form, "NEXT");
        Assert.Same(PathPage.Instance, Wizard.Page(form));
      });
    }

    [Fact]
    public void InstallFolder_DefaultsTypedBrowsedAndNotAccessible()
    {
      var chosen = Directory.CreateDirectory(Path.Combine(Wizard.Home, "Chosen")).FullName;
      Wizard.Run(form =>
      {
        Wizard.Click(form, "NEXT");
        Wizard.Click(form, "NEXT");
        var box = Wizard.Controls<TextBox>(form).Single();
        // With no InstallLocation in the registry, the folder defaults to a path below HOME.
        Assert.Equal(Path.Combine(Wizard.Home, ".local/share/Zenlania/Qassandra"), Wizard.On(form, () => box.Text));

        var file = Path.Combine(Wizard.Home, "a-file");
        File.WriteAllText(file, "");
        // A folder below an existing file cannot be made, so the page withholds NEXT.
        Wizard.On(form, () => box.Text = Path.Combine(file, "Qassandra"));
        Assert.DoesNotContain("NEXT", Wizard.Buttons(form));

        Wizard.On(form, () => box.Text = chosen);
        // Clicking INSTALLPATH opens a modal dialog and Click waits on the window's thread until
        // it closes, so a separate task must find the dialog and accept it first.
        var accept = Task.Run(() =>
        {
          var dialog = Wizard.Dialog();
          Wizard.On(dialog, () => dialog.AcceptButton.PerformClick());
        });
        Wizard.Click(form, "INSTALLPATH");
        Assert.True(accept.Wait(1000));
        // Accepting without choosing keeps the chosen folder that the box held when the dialog
        // opened.
        Assert.Equal(chosen, Wizard.On(form, () => box.Text));

        Wizard.On(form, () => box.Text = Path.Combine(Wizard.Home, "Typed"));
        Wizard.Click(form, "NEXT");
        Assert.Same(OptionsPage.Instance, Wizard.Page(form));
        // NEXT copies the box text into PathPage.InstallPath.
        Assert.Equal(Path.Combine(Wizard.Home, "Typed"), PathPage.Instance.InstallPath);
      });

      // An existing install is the default.
      Wizard.Run(form =>
      {
        Wizard.Click(form, "NEXT");
        // Set only after leaving Welcome, since a recorded install would grey Welcome's NEXT; the
        // path page reads the value when it is entered.
        Registry.SetValue(Wizard.AppKey, "InstallLocation", chosen);
        Wizard.Click(form, "NEXT");
        var box = Wizard.Controls<TextBox>(form).Single();
        Assert.Equal(chosen, Wizard.On(form, () => box.Text));
      });
    }

    [Fact]
    public void Options_KeepTheirTicksAcrossPreviousAndNext()
    {
      Wizard.Run(form =>
      {
        Wizard.Click(form, "NEXT");
        Wizard.Click(form, "NEXT");
        Wizard.Click(form, "NEXT");
        var boxes = Wizard.Controls<CheckBox>(form).ToList();
        Assert.Equal(2, boxes.Count);
        boxes.ForEach(box => Wizard.On(form, () => box.Checked = true));
        // PREV then NEXT re-enters the options page; the boxes are queried again and must still be
        // ticked, and the page's properties must match.
        Wizard.Click(form, "PREV");
        Wizard.Click(form, "NEXT");
        Assert.All(Wizard.Controls<CheckBox>(form), box => Assert.True(Wizard.On(form, () => box.Checked)));
        Assert.True(OptionsPage.Instance.CreateDesktopIcon && OptionsPage.Instance.CreateAutoStart);
      });
    }

    [Fact]
    public void Navigation_PreviousBringsBackTheTypedPathAndCancelCloses()
    {
      var typed = Path.Combine(Wizard.Home, "Typed");
      Wizard.Run(form =>
      {
        Wizard.Click(form, "NEXT");
        Wizard.Click(form, "NEXT");
        var box = Wizard.Controls<TextBox>(form).Single();
        Wizard.On(form, () => box.Text = typed);
        Wizard.Click(form, "NEXT");
        Wizard.Click(form, "PREV");
        Assert.Same(PathPage.Instance, Wizard.Page(form));
        // Fetched again instead of reusing the old reference, so the check covers whatever box the
        // page shows now.
        box = Wizard.Controls<TextBox>(form).Single();
        Assert.Equal(typed, Wizard.On(form, () => box.Text));
        Wizard.Click(form, "PREV");
        Assert.Same(EULAPage.Instance, Wizard.Page(form));
        Wizard.Click(form, "CANCEL");
        // Cancel closes the window here; the Close in Run's finally then throws and is ignored.
        Assert.True(form.IsDisposed);
      });
    }

    [Fact]
    public void Install_LeavesPayloadShortcutsAndRegistryAndClosesWithExitOnFinish()
    {
      // A failed extraction (a folder stands where readme.txt goes) is reported and still closes.
      var blocked = Directory.CreateDirectory(Path.Combine(Wizard.Home, "Blocked", "readme.txt")).Parent.FullName;
      Wizard.Run(form =>
      {
        Wizard.Install(form, blocked);
        // The message reports the failed extraction; closing it lets exitonfinish close the
        // wizard.
        var message = Wizard.Dialog();
        Wizard.On(message, message.Close);
        Assert.True(Wizard.WaitUntil(() => form.IsDisposed));
      }, "exitonfinish");

      // A space in the path checks that quoted registry commands and shortcuts keep it whole.
      var folder = Path.Combine(Wizard.Home, "My Apps", "Qassandra");
      Wizard.Run(form =>
      {
        Wizard.Install(form, folder);
        Assert.True(Wizard.WaitUntil(() => form.IsDisposed));
      }, "exitonfinish");

      string In(string name) => Path.Combine(folder, name);
      // Ordinal order puts capitals first, so "Icon.ico" and "Qassandra.exe" come before
      // "install-files.txt".
      Assert.Equal(new[] { "Icon.ico", "Qassandra.exe", "install-files.txt", "readme.txt", "uninstall.exe" },
        Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, System.StringComparer.Ordinal));
      Assert.Equal(Resources.uninstaller_binary, File.ReadAllBytes(In("uninstall.exe")));
      // The first two bytes of a Windows executable are "MZ".
      Assert.Equal(new byte[] { (byte)'M', (byte)'Z' }, File.ReadAllBytes(In("uninstall.exe")).Take(2));
      // The manifest lists only payload files, each as path, tab, FILE; uninstall.exe and the
      // manifest itself are absent.
      Assert.Equal(new[] { In("Icon.ico") + "\tFILE", In("readme.txt") + "\tFILE", In("Qassandra.exe") + "\tFILE" },
        File.ReadAllLines(In("install-files.txt")));

      // The shortcuts land in the desktop folder, in the working folder set by Clean, and in a
      // start-menu path below it; each must hold a TargetPath line.
      foreach (var shortcut in new[] { "Desktop/Qassandra.lnk", "Qassandra.lnk", "Zenlania/Qassandra/Qassandra.lnk" })
        Assert.Contains("TargetPath=" + In("Qassandra.exe"), File.ReadAllLines(Path.Combine(Wizard.Home, shortcut)));

      const string entry = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\Qassandra";
      Assert.Equal(folder, Registry.GetValue(Wizard.AppKey, "InstallLocation", null));
      Assert.Equal("Qassandra", Registry.GetValue(entry, "DisplayName", null));
      Assert.Equal(In("Icon.ico"), Registry.GetValue(entry, "DisplayIcon", null));
      Assert.Equal("\"" + In("uninstall.exe") + "\" uninstall", Registry.GetValue(entry, "UninstallString", null));
      Assert.Equal("Zenlania", Registry.GetValue(entry, "Publisher", null));
      // Kilobytes by integer division over readme and executable only; for example 1500 + 600
      // bytes give 2100 / 1024 = 2.
      Assert.Equal((int)((new FileInfo(In("readme.txt")).Length + new FileInfo(In("Qassandra.exe")).Length) / 1024),
        Registry.GetValue(entry, "EstimatedSize", null));
      // An empty value name reads the key's default value.
      Assert.Equal("Zenlania.Qassandra.QAS", Registry.GetValue(@"HKEY_CURRENT_USER\Software\Classes\.qas", "", null));
      Assert.Equal("\"" + In("Qassandra.exe") + "\" \"%1\"",
        Registry.GetValue(@"HKEY_CURRENT_USER\Software\Classes\Zenlania.Qassandra.QAS\shell\open\command", "", null));
    }

    [Fact]
    public void Uninstall_RemovesWhatTheInstallLeftAndStartsTheCleanUpOnFinish()
    {
      var folder = Path.Combine(Wizard.Home, "Qassandra");
      Wizard.Run(form =>
      {
        Wizard.Install(form, folder);
        Assert.True(Wizard.WaitUntil(() => form.IsDisposed));
      }, "exitonfinish");

      Wizard.Run(form =>
      {
        Assert.Equal("Qassandra Uninstaller 26.0.0", form.Text);
        Wizard.Click(form, "NEXT");
        Assert.Same(UninstallingPage.Instance, Wizard.Page(form));
        // CANCEL appears once removal has finished.
        Assert.True(Wizard.WaitUntil(() => Wizard.Buttons(form).Contains("CANCEL")));

        // Only the two files that the clean-up line deletes remain.
        Assert.Equal(new[] { "install-files.txt", "uninstall.exe" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
        foreach (var shortcut in new[] { "Desktop/Qassandra.lnk", "Qassandra.lnk", "Zenlania" })
          Assert.False(File.Exists(Path.Combine(Wizard.Home, shortcut)) || Directory.Exists(Path.Combine(Wizard.Home, shortcut)), shortcut);
        Assert.All(Wizard.Keys, key => Assert.Null(Registry.CurrentUser.OpenSubKey(key)));

        // Cancel on the finished page starts the clean-up line, which the cmd.exe on PATH writes
        // to a file.
        Wizard.Click(form, "CANCEL");
      }, "uninstall", "installpath", folder);

      Assert.True(Wizard.WaitUntil(() => File.Exists(Wizard.CleanUpLine)));
      // choice waits one second with Y as default before the deletes, and the path keeps its own
      // separators from Path.Combine.
      Assert.Equal(string.Format("/C choice /C Y /N /D Y /T 1 & Del {0}/uninstall.exe & Del {0}/install-files.txt & RmDir {0}", folder),
        File.ReadAllText(Wizard.CleanUpLine));
    }

    [Fact]
    public void Uninstall_WithoutTheListSaysSoAndOffersFinish()
    {
      // An empty folder has no install-files.txt, so uninstalling reports it.
      var folder = Directory.CreateDirectory(Path.Combine(Wizard.Home, "Empty")).FullName;
      Wizard.Run(form =>
      {
        Wizard.Click(form, "NEXT");
        var message = Wizard.Dialog();
        // The message text is read from the dialog form's private field, since the form gives no
        // public property for it.
        var text = message.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);
        Assert.Equal("install-files.txt was not found in:\n" + folder, text);
        Wizard.On(message, message.Close);
        // After the message only CANCEL is offered.
        Assert.True(Wizard.WaitUntil(() => Wizard.Buttons(form).SequenceEqual(new[] { "CANCEL" })));
      }, "uninstall", "installpath", folder);
    }

    [Fact]
    public void Manifest_WhatTheInstallerListsTheUninstallerRemovesDeepestFolderFirst()
    {
      var folder = Path.Combine(Wizard.Home, "Listed");
      var manifest = Path.Combine(folder, "install-files.txt");
      var zip = new MemoryStream();
      // leaveOpen keeps the stream usable; disposing the archive writes its directory before
      // ToArray.
      using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
      {
        archive.CreateEntry("data/");
        archive.CreateEntry("data/deep/");
        using (var writer = new StreamWriter(archive.CreateEntry("data/deep/file.txt").Open()))
          writer.Write("payload");
      }
      // ExtractZip returns true when the entries were written and listed.
      Assert.True(Wizard.Call<bool>(new InstallingPage(), "ExtractZip", zip.ToArray(), folder, manifest, 15f, 80f));
      var data = Path.Combine(folder, "data/");
      var deep = Path.Combine(folder, "data/deep/");
      // Entries are listed in archive order, folders as DIR with their trailing slash, files as
      // FILE.
      Assert.Equal(new[] { data + "\tDIR", deep + "\tDIR", deep + "file.txt\tFILE" }, File.ReadAllLines(manifest));

      // Skipped: a line without a kind, the running executable and the list itself.
      var unlisted = Path.Combine(folder, "unlisted.txt");
      File.WriteAllText(unlisted, "");
      var exe = Application.ExecutablePath;
      var exeBytes = File.ReadAllBytes(exe);
      // Appended: an empty line, a path without a tab, the test host's executable and the manifest
      // itself.
      File.AppendAllLines(manifest, new[] { "", unlisted, exe + "\tFILE", manifest + "\tFILE" });
      try
      {
        Wizard.Call<object>(new UninstallingPage(), "DeleteManifestList", manifest);
      }
      finally
      {
        // Put back only if it was deleted, so a failure cannot leave the test host without its
        // executable.
        if (!File.Exists(exe))
          File.WriteAllBytes(exe, exeBytes);
      }
      // data could only go once deep and its file were gone, so the deepest entries are deleted
      // first.
      Assert.False(Directory.Exists(data));
      // None of the skipped lines was deleted.
      Assert.True(File.Exists(unlisted) && File.Exists(manifest) && File.Exists(exe));
    }
  }
}
