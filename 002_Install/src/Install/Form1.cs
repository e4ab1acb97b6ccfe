/*
 * Hosts the setup wizard: each page object paints itself onto this form and registers clickable
 * rectangles that the click handler then dispatches on. _state holds the current page and its
 * StateInfo. StateMachine appends it to the _states history and calls the page's Init. Next builds
 * a fresh StateInfo from the page's NextState, and Previous steps back through the history,
 * handing the earlier page its saved Config string. A timer repaints the form on each tick, and
 * each paint rebuilds _regbuttons, so clicks are tested against the rectangles from the latest
 * paint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Install.Pages;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Drawing.Drawing2D;

namespace Install
{
	internal partial class Form1 : Form
	{
		/// <summary>
		/// Set when the form starts closing; declared volatile so a read from a thread other than
		/// the UI thread sees the write without caching.
		/// </summary>
		public volatile bool Exiting;

		/// <summary>
		/// Starts with no page; Form1_Load assigns WelcomePage before the first StateMachine call.
		/// </summary>
		private StateInfo _state = new StateInfo(null);
		/// <summary>
		/// Visited states in order; after StateMachine the last entry is the current state, which
		/// Previous and the Previous-button check depend on.
		/// </summary>
		private List<StateInfo> _states = new List<StateInfo>();
		/// <summary>
		/// Last mouse position in client coordinates, used by paint to decide which button is
		/// outlined as hovered.
		/// </summary>
		private Point _mpos;

		/// <summary>
		/// Cleared and refilled on every paint, so it only ever holds the rectangles drawn by the
		/// current page.
		/// </summary>
		private List<RegisteredButton> _regbuttons = new List<RegisteredButton>();

		public Form1()
		{
			// Enabled because the timer repaints the whole form continuously, which would
			// otherwise flicker.
			DoubleBuffered = true;

			InitializeComponent();
			Icon = Utility.Icon;
		}

		private void Form1_Load(object sender, EventArgs e)
		{
			this.Text = string.Format("{0} {1}", Utility.IsUninstaller() ? Language.Entry("TITLE_UN") : Language.Entry("TITLE"), Utility.InstallerVersion);

			Rectangle wa = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
			// The client area is half the work area wide and two-thirds of that tall, centred. For
			// example, a 1920-wide work area gives a 960 by 640 client area.
			int s = wa.Width / 2;
			Left = wa.Left + (wa.Width - s) / 2;
			Top = wa.Top + (wa.Height - s * 2 / 3) / 2;

			// Outer size minus client size is the border thickness, added back so the client area
			// itself is exactly s by 2s/3.
			int borderW = Width - ClientRectangle.Width;
			int borderH = Height - ClientRectangle.Height;
			Width = s + borderW;
			Height = s * 2 / 3 + borderH;

			BackColor = QassandraSettings.CommonColors.Col_Back;

			_state.State = WelcomePage.Instance;
			tm.Start();

			StateMachine();
		}

		public void StateMachine(string conf = null)
		{
			// A page whose NextState is null ends the wizard, because Next wraps that null into a
			// new StateInfo that lands here.
			if (_state == null || _state.State == null)
			{
				Close();
				return;
			}

			// Drops the previous page's controls before the new page's Init adds its own.
			Controls.Clear();
			// Added before Init so the NextState and Config that Init writes land on the object
			// kept in history.
			_states.Add(_state);
			_state.State.Init(this, _state, conf);
		}

		private void Form1_Paint(object sender, PaintEventArgs e)
		{
			// GetBitmap caches the background per client size, so repeated ticks reuse the scaled
			// copy.
			e.Graphics.DrawImage(Utility.GetBitmap("background", Utility.Background, ClientRectangle.Width , ClientRectangle.Height), 0, 0);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			_regbuttons.Clear();

			if (_state == null || _state.State == null)
				return;
			
			_state.State.Paint(e.Graphics, _regbuttons);

			// Outlines are drawn over the page's own painting, and the Hovered flag is refreshed
			// at the same time.
			foreach (RegisteredButton rb in _regbuttons)
			{
				if (rb.Selected)
					e.Graphics.DrawRectangle(Utility.Selected, rb.Rectangle.Left, rb.Rectangle.Top, rb.Rectangle.Width, rb.Rectangle.Height);

				if (rb.Rectangle.Contains(_mpos))
				{
					rb.Hovered = true;
					e.Graphics.DrawRectangle(Utility.Hovered, rb.Rectangle.Left, rb.Rectangle.Top, rb.Rectangle.Width, rb.Rectangle.Height);
				}
				else
					rb.Hovered = false;
			}
		}

		public void DrawControlButtons(Graphics gr, ButtonState prev, ButtonState next)
		{
			// Font height is 3.5 percent of the usable client height; see Utility.GetFont.
			using (Font fb = Utility.GetFont(this, 3.5f))
			{
				// Buttons are laid out right to left on a line at 90% of the height: Cancel ends
				// at 95% of the width, then Next, then Previous, with one text height between
				// each.
				float bottom = ClientRectangle.Height * 0.90f;

				string msg = Language.Entry("CANCEL");
				SizeF sz = gr.MeasureString(msg, fb);
				float right = ClientRectangle.Width * 0.95f - sz.Width;
				// Each clickable rectangle extends 10% of the text height beyond the text on every
				// side.
				float half = (float)(sz.Height * 0.1);

				gr.DrawString(msg, fb, Utility.TextBrush, right, bottom);
				_regbuttons.Add(new RegisteredButton("CANCEL", right - half, bottom - half, sz.Width + 2 * half, sz.Height + 2 * half));



				// With both states None, only Cancel is drawn.
				if (next != ButtonState.None || prev != ButtonState.None)
				{
					using (SolidBrush b = new SolidBrush(Utility.TextColor))
					{
						// One brush is reused, with its colour switched to gray for a disabled
						// button.
						b.Color = next == ButtonState.Disabled ? QassandraSettings.CommonColors.Col_GrayTextbox : Utility.TextColor;

						right -= sz.Height;
						msg = Language.Entry("NEXT");
						sz = gr.MeasureString(msg, fb);
						right -= sz.Width;
				

						if (next != ButtonState.None)
							gr.DrawString(msg, fb, b, right, bottom);

						// Only an enabled button is registered, so a disabled one is visible but
						// cannot be clicked.
						if (next == ButtonState.Enabled)
							_regbuttons.Add(new RegisteredButton("NEXT", right - half, bottom - half, sz.Width + 2 * half, sz.Height + 2 * half));

						// On the first page the history holds only the current state, so Previous
						// is neither drawn nor registered.
						if (_states.Count <= 1)
							return;

						b.Color = prev == ButtonState.Disabled ? QassandraSettings.CommonColors.Col_GrayTextbox : Utility.TextColor;

						right -= sz.Height;
						if (prev != ButtonState.None)
						{
							msg = Language.Entry("PREV");
							sz = gr.MeasureString(msg, fb);
							right -= sz.Width;

							gr.DrawString(msg, fb, b, right, bottom);
						}

						if (prev == ButtonState.Enabled)
							_regbuttons.Add(new RegisteredButton("PREV", right - half, bottom - half, sz.Width + 2 * half, sz.Height + 2 * half));
					}
				}
			}
		}

		public void Next()
		{
			_state = new StateInfo(_state.NextState);
			StateMachine();
		}

		public void Previous()
		{
			// Removes the current state and the one before it, then StateMachine re-adds the
			// earlier one with its saved Config. With history [Welcome, Path, Options], Options
			// and Path are removed, and Path is re-added and re-initialised with its stored
			// folder.
			string old = _states[_states.Count - 2].Config;

			_states.RemoveAt(_states.Count - 1);
			_state = _states[_states.Count - 1];
			_states.RemoveAt(_states.Count - 1);
			StateMachine(old);
		}

		public void Cancel()
		{
			Close();
		}

		private void Form1_MouseMove(object sender, MouseEventArgs e)
		{
			_mpos = e.Location;
		}

		private void Form1_MouseLeave(object sender, System.EventArgs e)
		{
			// An off-screen point, so no button shows as hovered once the mouse has left.
			_mpos = new Point(-999, -999);
		}

		private void Form1_MouseClick(object sender, MouseEventArgs e)
		{
			if (_state == null)
				return;

			_mpos = e.Location;
			foreach (RegisteredButton b in _regbuttons.ToList())
				if (b.Rectangle.Contains(_mpos))
				{
					// Navigation codes are handled here and any other code goes to the current
					// page; only the first matching rectangle is acted on.
					if (b.Code == "NEXT")
					{
						Next();
						return;
					}
					else if (b.Code == "PREV")
					{
						Previous();
						return;
					}
					else if (b.Code == "CANCEL")
					{
						Cancel();
						return;
					}
					else
					{
						_state.State.ButtonPress(b);
						break;
					}
				}
		}

		private void tm_Tick(object sender, EventArgs e)
		{
			// Periodic repaint keeps the hover outlines and page drawing current without explicit
			// invalidation.
			if (Visible)
				Refresh();
		}

		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			Exiting = true;

			// Runs only for the uninstaller, and only once uninstallation progress has reached
			// 100.
			if(Utility.IsUninstaller() && UninstallingPage.Instance.Progress >= 100)
			{
				try
				{
					string dir = Path.GetDirectoryName(Application.ExecutablePath);
					// A hidden shell waits about one second through choice's timeout so this
					// process can exit. It then deletes the executable and install-files.txt and
					// removes the folder; RmDir without /S succeeds only if the folder is empty.
					Process p = Process.Start(new ProcessStartInfo()
					{
						Arguments = string.Format("/C choice /C Y /N /D Y /T 1 & Del \"{0}\" & Del \"{1}\" & RmDir \"{2}\"", Application.ExecutablePath, Path.Combine(dir, "install-files.txt"), dir),
						WindowStyle = ProcessWindowStyle.Hidden,
						CreateNoWindow = true,
						FileName = "cmd.exe"
					});
				}
				catch (Exception ex)
				{
					// A failure to start the shell is ignored and closing goes ahead.
					Utility.Unused(ex);
				}
			}
		}
	}
}
