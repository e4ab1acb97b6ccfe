/*
 * Wraps a raw window handle so it can be passed wherever an IWin32Window owner is expected.
 */
using System;
using System.Windows.Forms;

namespace FolderSelect
{
  public class WindowWrapper : IWin32Window
  {
    private IntPtr _hwnd;

    public WindowWrapper(IntPtr handle)
    {
      _hwnd = handle;
    }

    public IntPtr Handle
    {
      get { return _hwnd; }
    }
  }
}
