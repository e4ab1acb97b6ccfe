/*
 * A wizard page where the user picks the install folder, by typing or through a Browse label that
 * opens a folder dialog, before moving to the options page. The typed path is copied into the
 * state's Config on every paint, so Previous can hand it back to Init when the user returns. Each
 * paint checks that the folder is accessible, and Next is disabled while it is not. InstallPath is
 * also read by Form1 when the uninstaller closes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Install;
using Install.Pages;

namespace QassandraInstaller.Pages
{
  class PathPage : IPage
  {
    /// <summary>
    /// One shared instance; Form1 reads InstallPath from it when cleaning up after an uninstall.
    /// </summary>
    public static PathPage Instance = new PathPage();

    private StateInfo _info;
    private Install.Form1 _form;

    private TextBox tb_install;
    private FolderBrowserDialog fod;

    /// <summary>
    /// Reads the text box once it exists, or the cached path before that; the setter updates both.
    /// </summary>
    public string InstallPath { get { return tb_install == null ? _installPath : tb_install.Text; } set { _installPath = value; if (tb_install != null) tb_install.Text = value; } }
    string _installPath = "";

    public void Init(Install.Form1 form, StateInfo info, string config)
    {
      _form = form;
      _info = info;
      _info.NextState = OptionsPage.Instance;

      // if the input config is not null or empty, try and install to the path defined
      string pathToInstall = config;

      // A non-blank config wins; otherwise an existing install's folder is used, and failing that
      // the default path. For example, returning through Previous passes back the path typed
      // earlier.
      if (string.IsNullOrWhiteSpace(pathToInstall))
      {
        // if we already have an installation, use that
        if (Utility.IsInstalled())
          pathToInstall = Utility.GetCurrentInstall();

        // otherwise pick a default directory
        else
          pathToInstall = Utility.GetDefaultInstallPath();
      }

      _installPath = pathToInstall;

      // Stored so Previous can restore this path when coming back to the page.
      _info.Config = _installPath;

      if (_form == null)
        return;

      tb_install = new TextBox();
      fod = new FolderBrowserDialog();
      fod.ShowNewFolderButton = true;
      tb_install.Left = (int)(_form.ClientRectangle.Width * 0.15f);
      // 60% of the client width minus the Browse label's width at this font size, which leaves
      // room for the label Paint draws to the right.
      tb_install.Width = (int)(_form.ClientRectangle.Width * 0.6f - Utility.GetSize(_form, 3.0f, Language.Entry("PATHS_BROWSE")).Width);
      tb_install.Font = Utility.GetFont(_form, 3.0f);
      tb_install.Top = (int)(_form.ClientRectangle.Height * 0.3f);
      tb_install.Text = _installPath;
      _form.Controls.Add(tb_install);
    }

    public void ButtonPress(RegisteredButton button)
    {
      if (button.Code == "INSTALLPATH")
      {
        // The dialog opens at the typed path, or at the cached path if the box is blank.
        fod.SelectedPath = string.IsNullOrWhiteSpace(tb_install.Text) ? _installPath : tb_install.Text;

        if (fod.ShowDialog(_form) == DialogResult.OK)
        {
          tb_install.Text = fod.SelectedPath;
          _installPath = tb_install.Text;
          // Config is updated at once, and Paint keeps it in step after that.
          _info.Config = _installPath;
        }
      }
    }
    
    public void Paint(Graphics gr, List<RegisteredButton> buttons)
    {
      using (Font fTitle = Utility.GetFont(_form, 4.0f))
      using (Font f = Utility.GetFont(_form, 3.0f))
      using (StringFormat sf = new StringFormat())
      {
        sf.Alignment = StringAlignment.Near;
        sf.LineAlignment = StringAlignment.Near;

        RectangleF rectI = new RectangleF(_form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
        gr.DrawString(Language.Entry("PATHS_TITLE1"), fTitle, Utility.TextBrush, rectI, sf);

        rectI = new RectangleF(_form.ClientRectangle.Width * 0.15f, _form.ClientRectangle.Height * 0.17f, _form.ClientRectangle.Width * 0.7f, _form.ClientRectangle.Height);
        gr.DrawString(Language.Entry("PATHS_REVIEW1"), f, Utility.TextBrush, rectI, sf);

        string button = Language.Entry("PATHS_BROWSE");
        // The gap runs from the text box's right edge to 85% of the width. The label is centred in
        // the middle 80% of that gap and registered as INSTALLPATH, so a click on it reaches
        // ButtonPress.
        float width = _form.ClientRectangle.Width * 0.85f - tb_install.Right;
        rectI = new RectangleF(tb_install.Right + width * 0.1f, _form.ClientRectangle.Height * 0.29f, width * 0.8f, tb_install.Height + _form.ClientRectangle.Height * 0.02f);
        sf.Alignment = StringAlignment.Center;
        sf.LineAlignment = StringAlignment.Center;
        gr.DrawString(button, f, Utility.TextBrush, rectI, sf);
        buttons.Add(new RegisteredButton("INSTALLPATH", rectI.Left, rectI.Top, rectI.Width, rectI.Height));

        // Picks up typed text on every timer-driven paint.
        _installPath = tb_install.Text;
        _info.Config = _installPath;

        // If the folder is not accessible, a message is drawn under the box and Next is disabled,
        // so NEXT is not registered and cannot be clicked.
        bool accessible = Utility.IsAccessible(InstallPath);

        if (!accessible)
        {
          rectI = new RectangleF(tb_install.Left, tb_install.Bottom + _form.ClientRectangle.Height * 0.01f, 9999, 9999);
          sf.Alignment = StringAlignment.Near;
          sf.LineAlignment = StringAlignment.Near;
          gr.DrawString(Language.Entry("PATHS_NOTACCESSIBLE"), f, Utility.ErrorBrush, rectI, sf);
        }

        _form.DrawControlButtons(gr, Install.ButtonState.Enabled, accessible ? Install.ButtonState.Enabled : Install.ButtonState.Disabled);
      }
    }
  }
}
