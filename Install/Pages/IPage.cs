/*
 * Contract for an installer page: it is set up with form and state, draws itself and registers
 * clickable buttons, then handles their presses.
 */
using Install.Pages;
using System.Collections.Generic;
using System.Drawing;

namespace Install.Pages
{
    interface IPage
    {
        void Init(Form1 form, StateInfo info, string config);

        void Paint(Graphics gr, List<RegisteredButton> buttons);

        void ButtonPress(RegisteredButton button);
    }
}
