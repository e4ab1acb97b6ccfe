using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Install.Pages;
using Microsoft.Win32;
using QassandraInstaller.Pages;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Install.Tests
{
  /// <summary>
  /// Starts the wizard through Program.Main and drives it as a user does, by clicking the buttons
  /// that the pages register while they paint. HOME must be a temporary folder (README's test
  /// command makes one): the wizard writes there, and Mono keeps the registry under it.
  /// </summary>
  static class Wizard
  {
    public static readonly string Home = Environment.GetEnvironmentVariable("HOME");
    /// <summary>Where the cmd.exe on PATH records the clean-up line that the uninstaller starts.</summary>
    public static readonly string CleanUpLine = Path.Combine(Home, "cleanup-line.txt");
    public const string AppKey = @"HKEY_CURRENT_USER\Software\Zenlania\Qassandra";
    public static readonly string[] Keys =
    {
      @"Software\Zenlania\Qassandra",
      @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Qassandra",
      @"Software\Classes\.qas",
      @"Software\Classes\Zenlania.Qassandra.QAS",
    };

    static Wizard()
    {
      // The clean-up line that the uninstaller starts is recorded, not run.
      var bin = Directory.CreateDirectory(Path.Combine(Home, "bin")).FullName;
      File.WriteAllText(Path.Combine(bin, "cmd.exe"), "#!/bin/sh\nprintf '%s' \"$*\" > \"" + CleanUpLine + "\"\n");
      Process.Start("chmod", "+x " + Path.Combine(bin, "cmd.exe")).WaitForExit();
      Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>A fresh machine: no install in the registry, a desktop folder, nothing recorded.</summary>
    public static void Clean()
    {
      foreach (var key in Keys)
        Registry.CurrentUser.DeleteSubKeyTree(key, false);
      Directory.CreateDirectory(Path.Combine(Home, "Desktop"));
      File.Delete(CleanUpLine);
      // Mono puts the Start-menu and autostart shortcuts in the working folder.
      Environment.CurrentDirectory = Home;
    }

    /// <summary>
    /// Runs Program.Main on a thread of its own with the arguments, as a new start of the program
    /// would (fresh pages and flags). Once the window shows, the user acts on it from this thread;
    /// then the window is closed if still open, and Main must return.
    /// </summary>
    public static void Run(Action<Form1> user, params string[] args)
    {
      Utility.CommandUninstall = Utility.CommandExitOnFinish = false;
      Utility.CommandInstallPath = null;
      WelcomePage.Instance = new WelcomePage();
      EULAPage.Instance = new EULAPage();
      PathPage.Instance = new PathPage();
      OptionsPage.Instance = new OptionsPage();
      InstallingPage.Instance = new InstallingPage();
      UninstallingPage.Instance = new UninstallingPage();

      Exception crash = null;
      var main = typeof(Form1).Assembly.GetType("Install.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
      var program = new Thread(() =>
      {
        try { main.Invoke(null, new object[] { args }); }
        catch (TargetInvocationException x) { crash = x.InnerException; }
      });
      program.SetApartmentState(ApartmentState.STA);
      program.Start();
      Form1 form = null;
      Xunit.Assert.True(WaitUntil(() => (form = Application.OpenForms.OfType<Form1>().SingleOrDefault()) != null
        && form.Visible && Field<StateInfo>(form, "_state").State != null));
      try
      {
        user(form);
      }
      finally
      {
        try { form.Invoke(new MethodInvoker(form.Close)); }
        catch (Exception) { } // closed already
        Xunit.Assert.True(program.Join(TimeSpan.FromMinutes(1)));
      }
      if (crash != null)
        ExceptionDispatchInfo.Capture(crash).Throw();
    }

    /// <summary>Runs the action on the window's own thread, once the window has its handle (Mono
    /// makes some windows anew while they show).</summary>
    public static T On<T>(Control control, Func<T> action)
    {
      WaitUntil(() => control.IsHandleCreated);
      return (T)control.Invoke(action);
    }

    public static void On(Control control, Action action)
    {
      On(control, () => { action(); return 0; });
    }

    public static List<string> Buttons(Form1 form)
    {
      return On(form, () => Paint(form).Select(b => b.Code).ToList());
    }

    public static void Click(Form1 form, string code)
    {
      On(form, () =>
      {
        var area = Paint(form).First(b => b.Code == code).Rectangle;
        var click = new MouseEventArgs(MouseButtons.Left, 1, (int)(area.X + area.Width / 2), (int)(area.Y + area.Height / 2), 0);
        typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { click });
      });
    }

    /// <summary>Paints the window now, as its timer does, and gives the buttons that the page registered.</summary>
    static List<RegisteredButton> Paint(Form1 form)
    {
      using (var graphics = form.CreateGraphics())
        typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
          .Invoke(form, new object[] { new PaintEventArgs(graphics, form.ClientRectangle) });
      return Field<List<RegisteredButton>>(form, "_regbuttons");
    }

    public static IPage Page(Form1 form)
    {
      return On(form, () => Field<StateInfo>(form, "_state").State);
    }

    public static List<T> Controls<T>(Form1 form)
    {
      return On(form, () => Below<T>(form).ToList());
    }

    static IEnumerable<T> Below<T>(Control parent)
    {
      return parent.Controls.Cast<Control>().SelectMany(c => Below<T>(c).Concat(c is T t ? new[] { t } : new T[0]));
    }

    /// <summary>Waits until done holds, for at most a minute.</summary>
    public static bool WaitUntil(Func<bool> done)
    {
      var watch = Stopwatch.StartNew();
      while (!done())
      {
        if (watch.Elapsed.TotalMinutes > 1)
          return false;
        Thread.Sleep(20);
      }
      return true;
    }

    /// <summary>The first window other than the wizard's, once it shows.</summary>
    public static Form Dialog()
    {
      Form dialog = null;
      WaitUntil(() => (dialog = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => !(f is Form1) && f.IsHandleCreated)) != null);
      return dialog;
    }

    /// <summary>From the Welcome page to the Installing page, with the folder typed and both options ticked.</summary>
    public static void Install(Form1 form, string folder)
    {
      Click(form, "NEXT");
      Click(form, "NEXT");
      var path = Controls<TextBox>(form).Single();
      On(form, () => path.Text = folder);
      Click(form, "NEXT");
      foreach (var box in Controls<CheckBox>(form))
        On(form, () => box.Checked = true);
      Click(form, "NEXT");
    }

    public static T Call<T>(object page, string method, params object[] args)
    {
      return (T)page.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, args);
    }

    static T Field<T>(object owner, string name)
    {
      return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }
  }
}
