// Stand-in for the Windows Script Host's shortcut object (the COM library IWshRuntimeLibrary), which
// this machine lacks: WshShell.CreateShortcut and IWshShortcut with the members that the installer
// calls. Save writes the shortcut file as text: its target, working folder, icon and description.
using System.IO;

namespace IWshRuntimeLibrary
{
  public interface IWshShortcut
  {
    string Description { get; set; }
    string TargetPath { get; set; }
    string WorkingDirectory { get; set; }
    string IconLocation { get; set; }
    void Save();
  }

  public class WshShell
  {
    public object CreateShortcut(string pathLink)
    {
      return new Shortcut(pathLink);
    }

    class Shortcut : IWshShortcut
    {
      readonly string _pathLink;

      public Shortcut(string pathLink)
      {
        _pathLink = pathLink;
      }

      public string Description { get; set; }
      public string TargetPath { get; set; }
      public string WorkingDirectory { get; set; }
      public string IconLocation { get; set; }

      public void Save()
      {
        File.WriteAllLines(_pathLink, new[]
        {
          "[Shortcut]",
          "TargetPath=" + TargetPath,
          "WorkingDirectory=" + WorkingDirectory,
          "IconLocation=" + IconLocation,
          "Description=" + Description,
        });
      }
    }
  }
}
