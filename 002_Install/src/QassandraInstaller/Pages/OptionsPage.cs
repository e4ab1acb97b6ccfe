/*
 * Wizard page offering desktop-shortcut and autostart check boxes before installation. Init points
 * NextState at InstallingPage and, when given a form, creates the two boxes. Paint copies their
 * states into fields on every repaint, so the choices survive after the form clears its controls.
 * The public properties read the live boxes when they exist, and file association is always
 * reported as on.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Install;
using Install.Pages;

namespace QassandraInstaller.Pages
{
	class OptionsPage : IPage
	{
		/// <summary>
		/// A single shared instance is reused on every visit, so its fields keep the user's choices
		/// when the page is shown again.
		/// </summary>
		public static OptionsPage Instance = new OptionsPage();


		StateInfo _info = null;
		Form1 _form = null;
		CheckBox cbDesktop = null;
		CheckBox cbAutostart = null;


		bool _desktop = false;
		bool _autostart = false;

		/// <summary>
		/// Falls back to the stored value until Init has created the box.
		/// </summary>
		public bool CreateDesktopIcon
		{
			get
			{
				if (cbDesktop == null)
					return _desktop;

				return cbDesktop.Checked;
			}
		}

		public bool CreateAutoStart
		{
			get
			{
				if (cbAutostart == null)
					return _autostart;

				return cbAutostart.Checked;
			}
		}

		public bool RegisterFileAssociation
		{
			get
			{
 				return true;
			}
		}

		public void Init(Form1 form, StateInfo info, string config)
		{
			_form = form;
			_info = info;

			_info.NextState = InstallingPage.Instance;
			// Fixed config string; this page restores its choices from its own fields instead of
			// from the config.
			_info.Config = "ok";

			// Without a form only the state links are set, and no controls are created.
			if (_form == null)
				return;

			cbDesktop = new CheckBox();
			cbAutostart = new CheckBox();

			cbDesktop.Text = Language.Entry("OPTIONS_DESKTOP");
			cbDesktop.Font = Utility.GetFont(_form, 3);
			cbDesktop.ForeColor = Utility.TextColor;
			cbDesktop.AutoSize = true;
			cbDesktop.BackColor = Color.Transparent;
			cbDesktop.UseVisualStyleBackColor = false;
			cbDesktop.Left = (int) (_form.ClientRectangle.Width * 0.15);
			cbDesktop.Top = (int) (_form.ClientRectangle.Height * 0.20);
			// Restores the choice saved by the last paint when the page is revisited.
			cbDesktop.Checked = _desktop;

			cbAutostart.Text = Language.Entry("OPTIONS_AUTOSTART");
			cbAutostart.Font = Utility.GetFont(_form, 3);
			cbAutostart.ForeColor = Utility.TextColor;
			cbAutostart.AutoSize = true;
			cbAutostart.BackColor = Color.Transparent;
			cbAutostart.UseVisualStyleBackColor = false;
			cbAutostart.Left = (int)(_form.ClientRectangle.Width * 0.15);
			// Stacked 8 pixels below the desktop box.
			cbAutostart.Top = cbDesktop.Bottom + 8;
			cbAutostart.Checked = _autostart;

			_form.Controls.Add(cbDesktop);
			_form.Controls.Add(cbAutostart);
		}

		public void Paint(Graphics gr, List<RegisteredButton> buttons)
		{
			// Saved on every paint so the values persist in the fields after StateMachine clears
			// the controls.
			_desktop = cbDesktop.Checked;
			_autostart = cbAutostart.Checked;

			using (Font fb = Utility.GetFont(_form, 4))
			{
				using (StringFormat sf = new StringFormat())
				{
					sf.Alignment = StringAlignment.Near;
					sf.LineAlignment = StringAlignment.Near;

					RectangleF r = new RectangleF(_form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
					gr.DrawString(Language.Entry("OPTIONS_TITLE"), fb, Utility.TextBrush, r, sf);
				}
			}

			// Both navigation buttons are always enabled on this page.
			_form.DrawControlButtons(gr, ButtonState.Enabled, ButtonState.Enabled);
		}

		public void ButtonPress(RegisteredButton button)
		{
		}
	}
}
