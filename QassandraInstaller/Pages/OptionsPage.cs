/*
 * A wizard page with desktop-shortcut and autostart check boxes that leads to the installing page.
 * The properties read the check boxes once they exist and the cached fields before that. Each
 * paint copies the boxes' states into the fields, so re-entering the page creates new boxes that
 * start with the last choices.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Install;
using Install.Pages;

namespace QassandraInstaller.Pages
{
  class OptionsPage : IPage
  {
    /// <summary>
    /// One shared instance, so choices survive moving back and forth between pages.
    /// </summary>
    public static OptionsPage Instance = new OptionsPage();

    private StateInfo _info;
    private Install.Form1 _form;

    private CheckBox cbDesktop;
    private CheckBox cbAutostart;

    private bool _desktop;
    private bool _autostart;

    public bool CreateDesktopIcon { get { return cbDesktop == null ? _desktop : cbDesktop.Checked; } }
    public bool CreateAutoStart { get { return cbAutostart == null ? _autostart : cbAutostart.Checked; } }
    /// <summary>
    /// Returns true, with no check box behind it.
    /// </summary>
    public bool RegisterFileAssociation { get { return true; } }

    public void Init(Install.Form1 form, StateInfo info, string config)
    {
      _form = form;
      _info = info;
      // Config is a fixed non-empty marker, and Init ignores its config argument.
      _info.NextState = InstallingPage.Instance;
      _info.Config = "ok";

      // With no form, only the navigation fields are set.
      if (_form == null)
        return;

      cbDesktop = new CheckBox();
      cbAutostart = new CheckBox();
      cbDesktop.Text = Language.Entry("OPTIONS_DESKTOP");
      cbDesktop.Font = Utility.GetFont(_form, 3.0f);
      cbDesktop.ForeColor = Utility.TextColor;
      cbDesktop.AutoSize = true;
      cbDesktop.BackColor = Color.Transparent;
      cbDesktop.UseVisualStyleBackColor = false;
      cbDesktop.Left = (int)(_form.ClientRectangle.Width * 0.15f);
      cbDesktop.Top = (int)(_form.ClientRectangle.Height * 0.2f);
      cbDesktop.Checked = _desktop;

      cbAutostart.Text = Language.Entry("OPTIONS_AUTOSTART");
      cbAutostart.Font = Utility.GetFont(_form, 3.0f);
      cbAutostart.ForeColor = Utility.TextColor;
      cbAutostart.AutoSize = true;
      cbAutostart.BackColor = Color.Transparent;
      cbAutostart.UseVisualStyleBackColor = false;
      cbAutostart.Left = (int)(_form.ClientRectangle.Width * 0.15f);
      // Placed 8 pixels below the desktop box.
      cbAutostart.Top = cbDesktop.Bottom + 8;
      cbAutostart.Checked = _autostart;

      _form.Controls.Add(cbDesktop);
      _form.Controls.Add(cbAutostart);
    }

    public void Paint(Graphics gr, List<RegisteredButton> buttons)
    {
      // Caching the states here lets the next Init restore them after navigation recreates the
      // boxes.
      _desktop = cbDesktop.Checked;
      _autostart = cbAutostart.Checked;

      using (Font fTitle = Utility.GetFont(_form, 4.0f))
      using (StringFormat sf = new StringFormat())
      {
        sf.Alignment = StringAlignment.Near;
        sf.LineAlignment = StringAlignment.Near;

        RectangleF rectI = new RectangleF(_form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
        gr.DrawString(Language.Entry("OPTIONS_TITLE"), fTitle, Utility.TextBrush, rectI, sf);
      }

      // Both Previous and Next are always enabled on this page.
      _form.DrawControlButtons(gr, Install.ButtonState.Enabled, Install.ButtonState.Enabled);
    }

    /// <summary>
    /// This page registers no buttons of its own, so there is nothing to handle.
    /// </summary>
    public void ButtonPress(RegisteredButton button)
    {
    }
  }
}
