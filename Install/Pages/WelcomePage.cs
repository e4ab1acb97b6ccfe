/*
 * First page of the wizard, shown for both installing and uninstalling. Init picks the flow: the
 * uninstaller goes straight to the uninstalling page with config "uninstall", and the installer
 * goes on to the EULA page with "install". Paint draws a greeting that matches the mode and extra
 * notices. It blocks the forward button while the application is running, or when an install is
 * attempted over an existing one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Install.Pages
{
    class WelcomePage : IPage
    {
        //singleton pattern:
        public static IPage Instance = new WelcomePage();

        private StateInfo _info;
        private Form1 _form;

        public void Init(Form1 form, StateInfo info, string config)
        {
            _form = form;
            _info = info;
            if (Utility.IsUninstaller())
            {
                _info.Config = "uninstall";
                _info.NextState = UninstallingPage.Instance;
            }
            else
            {
                _info.Config = "install";
                _info.NextState = EULAPage.Instance;
            }
        }

        public void Paint(Graphics gr, List<RegisteredButton> buttons)
        {
            bool installed = Utility.IsInstalled();
            bool appRunning = Utility.IsAppRunningNow();
            // The uninstaller is blocked only by a running application; the installer is also
            // blocked by an existing install.
            bool isBlocked = appRunning || (!Utility.IsUninstaller() && installed);
            using Font BigFont = Utility.GetFont(_form, 8f);
            using Font Font = Utility.GetFont(_form, 3.5f);
            using StringFormat sf = new();

            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Near;
            RectangleF rect = new(0, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
            gr.DrawString(Language.Entry("WELCOME_TITLE"), BigFont, Utility.TextBrush, rect, sf);

            rect = new(_form.ClientRectangle.Width * 0.13f,
            _form.ClientRectangle.Height * 0.2f,
            _form.ClientRectangle.Width * 0.74f,
            _form.ClientRectangle.Height * 0.6f);
            // The title is centred, but the body text is left-aligned.
            sf.Alignment = StringAlignment.Near;
            string content = Utility.IsUninstaller() ? Language.Entry("WELCOME_CONTENT_UN") : Language.Entry("WELCOME_CONTENT");
            if (appRunning)
                content += "\n" + Language.Entry("WELCOME_APP_RUNNING");
            gr.DrawString(content, Font, Utility.TextBrush, rect, sf);

            if (installed && !Utility.IsUninstaller())
            {
                // The warning is placed a tenth of the client height below the top of the body
                // text, reusing its width and height.
                rect = new RectangleF(rect.Left, rect.Top + _form.ClientRectangle.Height * 0.1f, rect.Width, rect.Height);
                gr.DrawString(Language.Entry("WELCOME_ALREADY_INSTALLED"), Font, Utility.ErrorBrush, rect, sf);
            }

            // The first control button is always hidden, and the second is disabled whenever
            // isBlocked is true.
            _form.DrawControlButtons(gr, ButtonState.Hidden, isBlocked ? ButtonState.Disabled : ButtonState.Enabled);
        }

        public void ButtonPress(RegisteredButton button)
        {
        }
    }
}
