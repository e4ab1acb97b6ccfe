/*
 * Shared color constants and a three-way state for the form's control buttons.
 */
using System.Drawing;

namespace Install
{
    internal static class QassandraSettings
    {
        public static class CommonColors
        {
            public static readonly Color Col_Back = Color.White;
            public static readonly Color Col_GrayTextbox = Color.Gray;
        }
    }

    /// <summary>
    /// Passed to Form1.DrawControlButtons to choose how each control button is shown.
    /// </summary>
    enum ButtonState
    {
        Hidden,
        Disabled,
        Enabled,
    }
}
