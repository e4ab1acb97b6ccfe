/*
 * Runs an installer wizard as a chain of page objects. Each StateInfo holds a page, the page that
 * follows it and a config string. StateMachine clears the form's controls, pushes the state onto a
 * history list and lets the page set itself up. A timer repaints the form; during each paint the
 * page draws itself and registers clickable rectangles, which the form outlines when selected or
 * under the mouse. Clicks are matched against the rectangles from the latest paint: NEXT, PREV and
 * CANCEL drive navigation, and any other code goes to the page. Closing after a finished uninstall
 * starts a hidden cmd that deletes the leftover files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Install.Pages;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;

namespace Install
{
  partial class Form1 : Form
  {
    /// <summary>
    /// The state on screen; Load sets its page to the welcome page before the first StateMachine
    /// call.
    /// </summary>
    StateInfo _state = new StateInfo(null);
    /// <summary>
    /// History of every state passed to StateMachine, with the current one last; Previous pops from
    /// it, and the Previous button is not drawn while it holds one entry or none.
    /// </summary>
    List<StateInfo> _states = new List<StateInfo>();
    /// <summary>
    /// Rebuilt on every paint, so a click can only hit buttons drawn in the most recent paint.
    /// </summary>
    List<RegisteredButton> _regbuttons = new List<RegisteredButton>();
    /// <summary>
    /// Set when closing starts; volatile so a read on another thread does not see a stale cached
    /// value.
    /// </summary>
    public volatile bool Exiting = false;

    public Form1()
    {
      // Double buffering keeps the full-form repaint on each timer tick from flickering.
      this.DoubleBuffered = true;
      InitializeComponent();
      this.Icon = Utility.Icon;
    }

    private void Form1_Load(object sender, EventArgs e)
    {
      // The title is the installer or uninstaller title followed by the installer version.
      this.Text = string.Format("{0} {1}", Utility.IsUninstaller() ? Language.Entry("TITLE_UN") : Language.Entry("TITLE"), Utility.InstallerVersion);

      Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
      // The client area is half the working-area width wide and two thirds of that tall, centred;
      // for example, a 1920-wide area gives a 960×640 client area at left offset 480.
      int size = workingArea.Width / 2;
      this.Left = workingArea.Left + (workingArea.Width - size) / 2;
      this.Top = workingArea.Top + (workingArea.Height - size * 2 / 3) / 2;
      // The border and caption sizes are measured from the current size and added back, so the
      // computed size applies to the client area, not the outer window.
      int widthMargin = this.Width - this.ClientRectangle.Width;
      int heightMargin = this.Height - this.ClientRectangle.Height;
      this.Width = size + widthMargin;
      this.Height = (size * 2 / 3) + heightMargin;

      this.BackColor = QassandraSettings.CommonColors.Col_Back;
      _state.State = WelcomePage.Instance;
      tm.Start();
      StateMachine();
    }

    /// <summary>
    /// Closes the form when there is no state or page; otherwise the page's Init gets the optional
    /// config, which Previous uses to restore what the page last held.
    /// </summary>
    public void StateMachine(string conf = null)
    {
      if (_state == null || _state.State == null)
      {
        Close();
        return;
      }

      // Removes the controls the previous page added in its Init, such as text boxes and check
      // boxes.
      this.Controls.Clear();
      _states.Add(_state);
      _state.State.Init(this, _state, conf);
    }

    private void Form1_Paint(object sender, PaintEventArgs e)
    {
      e.Graphics.DrawImage(Utility.GetBitmap("background", Utility.Background, ClientRectangle.Width, ClientRectangle.Height), 0, 0);
      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
      // Cleared before the page paints, so the page and DrawControlButtons register everything
      // afresh.
      _regbuttons.Clear();

      // With no page, no buttons are registered, so clicks do nothing.
      if (_state == null || _state.State == null)
        return;

      _state.State.Paint(e.Graphics, _regbuttons);

      foreach(var button in _regbuttons)
      {
        if (button.Selected)
        {
          e.Graphics.DrawRectangle(Utility.Selected, button.Rectangle.Left, button.Rectangle.Top, button.Rectangle.Width, button.Rectangle.Height);
        }

        // Hover is worked out again on each paint from the last known mouse position.
        if (button.Rectangle.Contains(_mpos))
        {
          button.Hovered = true;
          e.Graphics.DrawRectangle(Utility.Hovered, button.Rectangle.Left, button.Rectangle.Top, button.Rectangle.Width, button.Rectangle.Height);
        }
        else
          button.Hovered = false;
      }
    }

    /// <summary>
    /// Buttons are laid out right to left, Cancel always first. A disabled button is drawn gray and
    /// not registered. A Hidden button is not drawn.
    /// </summary>
    public void DrawControlButtons(Graphics gr, ButtonState prev, ButtonState next)
    {
      using (Font f = Utility.GetFont(this, 3.5f))
      {
        // Buttons sit at 90% of the height, with Cancel's right edge at 95% of the width. Each
        // further button is placed one text height left of the one before it, and its hit
        // rectangle is padded by 10% of the text height.
        float top = this.ClientRectangle.Height * 0.9f;

        string button = Language.Entry("CANCEL");
        SizeF size = gr.MeasureString(button, f);
        float left = this.ClientRectangle.Width * 0.95f - size.Width;
        float margin = size.Height * 0.1f;
        gr.DrawString(button, f, Utility.TextBrush, left, top);
        _regbuttons.Add(new RegisteredButton("CANCEL", left - margin, top - margin, size.Width + 2f * margin, size.Height + 2f * margin));

        if (next != ButtonState.Hidden || prev != ButtonState.Hidden)
        {
          using (SolidBrush b = new SolidBrush(Utility.TextColor))
          {
            b.Color = next == ButtonState.Disabled ? QassandraSettings.CommonColors.Col_GrayTextbox : Utility.TextColor;
            left -= size.Height;
            button = Language.Entry("NEXT");
            size = gr.MeasureString(button, f);
            // Next takes up its space even when hidden, so Previous keeps its position.
            left -= size.Width;
            if (next != ButtonState.Hidden)
              gr.DrawString(button, f, b, left, top);

            if (next == ButtonState.Enabled)
              _regbuttons.Add(new RegisteredButton("NEXT", left - margin, top - margin, size.Width + 2f * margin, size.Height + 2f * margin));

            // With one state or none in the history, the first page gets no Previous button.
            if (_states.Count <= 1)
              return;

            b.Color = prev == ButtonState.Disabled ? QassandraSettings.CommonColors.Col_GrayTextbox : Utility.TextColor;

            left -= size.Height;
            if (prev != ButtonState.Hidden)
            {
              button = Language.Entry("PREV");
              size = gr.MeasureString(button, f);
              left -= size.Width;
              gr.DrawString(button, f, b, left, top);
            }

            if (prev == ButtonState.Enabled)
              _regbuttons.Add(new RegisteredButton("PREV", left - margin, top - margin, size.Width + 2f * margin, size.Height + 2f * margin));
          }
        }
      }
    }

    public void Next()
    {
      // Starts a fresh StateInfo for the page the current one named; a null NextState makes
      // StateMachine close the form.
      _state = new StateInfo(_state.NextState);
      StateMachine();
    }

    /// <summary>
    /// The history ends with [target, current]. The target's config is read, the current state is
    /// dropped, and the target becomes the state and is removed too, because StateMachine adds it
    /// again. For example, [W, P, O] becomes [W], then StateMachine makes it [W, P] and P gets its
    /// old path.
    /// </summary>
    public void Previous()
    {
      string config = _states[_states.Count - 2].Config;
      _states.RemoveAt(_states.Count - 1);
      _state = _states[_states.Count - 1];
      _states.RemoveAt(_states.Count - 1);
      StateMachine(config);
    }

    public void Cancel()
    {
      Close();
    }

    Point _mpos;

    private void Form1_MouseMove(object sender, MouseEventArgs e)
    {
      _mpos = e.Location;
    }
    private void Form1_MouseLeave(object sender, EventArgs e)
    {
      // An off-screen point, so no button counts as hovered once the mouse has left the form.
      _mpos = new Point(-999, -999);
    }

    private void Form1_MouseClick(object sender, MouseEventArgs e)
    {
      if (_state == null)
        return;

      _mpos = e.Location;

      // Iterates a copy so the loop is not affected if a handler changes the registered list; only
      // the first matching rectangle is acted on.
      foreach(var button in _regbuttons.ToList())
      {
        if (button.Rectangle.Contains(_mpos))
        {
          if (button.Code == "NEXT") Next();
          else if (button.Code == "PREV") Previous();
          else if (button.Code == "CANCEL") Cancel();
          else _state.State.ButtonPress(button);
          break;
        }
      }
    }

    private void tm_Tick(object sender, EventArgs e)
    {
      // Each refresh raises Paint, which is where hover outlines update.
      if (this.Visible)
        Refresh();
    }

    private void Form1_FormClosing(object sender, FormClosingEventArgs e)
    {
      Exiting = true;
      // Runs only after a finished removal. The running uninstaller cannot delete itself, so cmd
      // waits about one second via choice, deletes the install folder's uninstall.exe and file list,
      // then removes the folder.
      // RmDir without /S succeeds only if the folder is empty.
      if (Utility.IsUninstaller() && Install.Pages.UninstallingPage.Instance.Progress >= 100)
      {
        //Start uninstaller removing it self from disk and removing files (lock-hack)
        try
        {
          // The folder comes from the path page and is the one the cmd line empties and removes.
          string currentDir = QassandraInstaller.Pages.PathPage.Instance.InstallPath;
          ProcessStartInfo info = new ProcessStartInfo();
          info.Arguments = string.Format("/C choice /C Y /N /D Y /T 1 & Del \"{0}\" & Del \"{1}\" & RmDir \"{2}\"", Path.Combine(currentDir, "uninstall.exe"), Path.Combine(currentDir, "install-files.txt"), currentDir);
          info.WindowStyle = ProcessWindowStyle.Hidden;
          info.CreateNoWindow = true;
          info.FileName = "cmd.exe";
          Process.Start(info);
        }
        catch(Exception ex)
        {
          // A failure to start cmd is discarded, and the form still closes.
          Utility.Unused(ex);
        }
      }
    }
  }
}
