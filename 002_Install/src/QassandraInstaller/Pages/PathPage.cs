/*
 * Wizard page for choosing the install folder through a text box and a drawn Browse button that
 * opens a folder dialog. Init picks the starting path from the config string handed back by
 * Previous, else the registered install location, else the per-user default, and stores it as this
 * state's Config. Paint copies the typed text into _installPath and Config on every repaint and
 * checks writability with Utility.IsAccessible. It disables Next while the folder cannot be
 * written.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Install;
using Install.Pages;

namespace QassandraInstaller.Pages
{
	class PathPage : IPage
	{
		public static PathPage Instance = new PathPage();

		private string _installPath = "";
		private StateInfo _info = null;
		private Form1 _form = null;
		private TextBox tb_install = null;
		private FolderBrowserDialog fod;

		/// <summary>
		/// Reads the live text box once it exists, otherwise the stored path; the setter updates
		/// both.
		/// </summary>
		public string InstallPath
		{
			get
			{
				if (tb_install == null)
					return _installPath;

				return tb_install.Text;
			}
			set
			{
				_installPath = value;

				if (tb_install != null)
					tb_install.Text = value;
			}
		}

		public void Init(Form1 form, StateInfo info, string config)
		{
			_form = form;
			_info = info;

			_info.NextState = OptionsPage.Instance;

			string def = config;
			// A blank config means no saved choice; when Previous returns to this page it passes
			// the saved folder here instead.
			if (string.IsNullOrWhiteSpace(def))
				def = Utility.IsInstalled() ? Utility.GetCurrentInstall() : Utility.GetDefaultInstallPath();

			_installPath = def;
			_info.Config = _installPath;
				
			if (_form == null)
				return;

			tb_install = new TextBox();

			fod = new FolderBrowserDialog();
			fod.ShowNewFolderButton = true;

			tb_install.Left = (int) (_form.ClientRectangle.Width * 0.15);
			// Leaves room for the Browse label: the width is 60% of the client width minus the
			// label's measured width.
			tb_install.Width = (int)(_form.ClientRectangle.Width * 0.6 - Utility.GetSize(_form, 3, Language.Entry("PATHS_BROWSE")).Width);
			tb_install.Font = Utility.GetFont(_form, 3);
			tb_install.Top = (int) (_form.ClientRectangle.Height * 0.30);
			tb_install.Text = _installPath;

			_form.Controls.Add(tb_install);
		}

		public void ButtonPress(RegisteredButton button)
		{
			// Only the Browse rectangle registered in Paint is handled here.
			if (button.Code != "INSTALLPATH")
				return;

			// The dialog opens at the typed path, or at the stored one if the box is blank.
			fod.SelectedPath = string.IsNullOrWhiteSpace(tb_install.Text) ? _installPath : tb_install.Text;

			if (fod.ShowDialog(_form) == DialogResult.OK)
			{
				tb_install.Text = fod.SelectedPath;
				_installPath = tb_install.Text;
				_info.Config = _installPath;
			}
		}

		public void Paint(Graphics gr, List<RegisteredButton> buttons)
		{
			using (Font fb = Utility.GetFont(_form, 4))
			{
				using (Font fr = Utility.GetFont(_form, 3))
				{
					using (StringFormat sf = new StringFormat())
					{
						sf.Alignment = StringAlignment.Near;
						sf.LineAlignment = StringAlignment.Near;

						RectangleF r = new RectangleF(_form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
						gr.DrawString(Language.Entry("PATHS_TITLE1"), fb, Utility.TextBrush, r, sf);

						r = new RectangleF(_form.ClientRectangle.Width * 0.15f, _form.ClientRectangle.Height * 0.17f, _form.ClientRectangle.Width * 0.7f, _form.ClientRectangle.Height);
						gr.DrawString(Language.Entry("PATHS_REVIEW1"), fr, Utility.TextBrush, r, sf);


						string msg = Language.Entry("PATHS_BROWSE");
						// The Browse label sits in the middle 80% of the gap between the text box
						// and 85% of the client width.
						float walk = _form.ClientRectangle.Width * 0.85f - tb_install.Right;
						r = new RectangleF(tb_install.Right + walk * 0.1f, _form.ClientRectangle.Height * 0.29f, (walk) * 0.8f, tb_install.Height + _form.ClientRectangle.Height * 0.02f);

						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gr.DrawString(msg, fr, Utility.TextBrush, r, sf);

						buttons.Add(new RegisteredButton("INSTALLPATH", r.Left, r.Top, r.Width, r.Height));

						// Pulled from the text box on each repaint, so navigating away keeps the
						// latest typed edit.
						_installPath = tb_install.Text;
						_info.Config = _installPath;

						// Runs on every timer-driven repaint, creating and deleting a probe folder
						// each time.
						bool canWrite = Utility.IsAccessible(InstallPath);

						if (!canWrite)
						{
							r = new RectangleF(tb_install.Left, tb_install.Bottom + _form.ClientRectangle.Height * 0.01f, 9999, 9999);

							sf.Alignment = StringAlignment.Near;
							sf.LineAlignment = StringAlignment.Near;
							gr.DrawString(Language.Entry("PATHS_NOTACCESSIBLE"), fr, Utility.ErrorBrush, r, sf);
						}


						// While the folder is not writable, Next is drawn gray and not registered.
						_form.DrawControlButtons(gr, ButtonState.Enabled, canWrite ? ButtonState.Enabled : ButtonState.Disabled);
					}
				}
			}
		}
	}
}
