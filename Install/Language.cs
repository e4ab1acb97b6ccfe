/*
 * Maps interface keys to English text and exposes the license text stored in the project
 * resources. The form and pages fetch every caption through Entry, which returns the key itself
 * when there is no match, so a missing entry shows as its raw key instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;

namespace Install
{
  static class Language
  {
    /// <summary>
    /// The only table; for example, CANCEL, NEXT and PREV are drawn by DrawControlButtons, and the
    /// PATHS_ entries are used by the path page.
    /// </summary>
    static readonly Dictionary<string, string> _en = new Dictionary<string, string>
    {
      // Common
      {"TITLE", "Qassandra Installer" },
      { "TITLE_UN", "Qassandra Uninstaller" },
      { "CANCEL", "Cancel" },
      { "NEXT", "Next" },
      { "PREV", "Previous" },
      { "FINISH", "Finish" },

      // Welcome
      { "WELCOME_TITLE", "Welcome to Qassandra Setup" },
      { "WELCOME_CONTENT", "This installer will guide you through the installation of Qassandra." },
      { "WELCOME_CONTENT_UN", "This uninstaller will guide you through the uninstallation of Qassandra." },
      { "WELCOME_APP_RUNNING", "Please close Qassandra before continuing." },
      { "WELCOME_ALREADY_INSTALLED", "A previous version of Qassandra is already installed. Please uninstall it first." },

      // License
      { "LICENSE_TITLE", "License Agreement" },
      { "LICENSE_REVIEW", "Please review and accept the license terms before installing Qassandra." },
      { "LICENSE_ACCEPT", "I accept" },

      // Paths
      { "PATHS_TITLE1", "Choose install location" },
      { "PATHS_REVIEW1", "Select the folder where Qassandra will be installed." },
      { "PATHS_BROWSE", "Browse" },
      { "PATHS_NOTACCESSIBLE", "The selected folder is not accessible." },

      // Options
      { "OPTIONS_TITLE", "Choose installer options" },
      { "OPTIONS_DESKTOP", "Create a desktop shortcut" },
      { "OPTIONS_AUTOSTART", "Start Qassandra when Windows starts" },
      { "OPTIONS_ASSOCIATE", "Associate .qas files with Qassandra" },

      // Installing
      { "INSTALLING_TITLE", "Installing Qassandra" },
      { "INSTALLING_TITLE_FINISHED", "Qassandra was installed" },
      { "INSTALLING_CONTENT", "Please wait for the installation of Qassandra..." },
      { "INSTALLING_CONTENT_FINISHED", "Qassandra was successfully installed on your machine." },

      // Uninstalling
      { "UNINSTALLING_TITLE", "Uninstalling Qassandra" },
      { "UNINSTALLING_TITLE_FINISHED", "Qassandra was uninstalled" },
      { "UNINSTALLING_CONTENT", "Please wait for uninstallation of Qassandra..." },
      { "UNINSTALLING_CONTENT_FINISHED", "Qassandra was successfully uninstalled from your machine." }
    };

    /// <summary>
    /// The license text is read from the compiled project resources, not from this table.
    /// </summary>
    static public string Eula { get { return Install.Properties.Resources.EULA; } }

    /// <summary>
    /// For example, Entry("NEXT") gives "Next" and Entry("FOO") gives "FOO"; a null key makes the
    /// Dictionary lookup throw ArgumentNullException.
    /// </summary>
    static public string Entry(string key)
    {
      if (!_en.ContainsKey(key))
        return key;

      return _en[key];
    }
  }
}
