/*
 * Reads the case-insensitive arguments uninstall, exitonfinish and installpath <path> into flags
 * on Utility, ignores any others, then runs the wizard form.
 */
using System;
using System.Windows.Forms;

namespace Install
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i].ToLowerInvariant())
				{
					case "uninstall":
						Utility.CommandUninstall = true;
						break;

					case "exitonfinish":
						Utility.CommandExitOnFinish = true;
						break;

					case "installpath":
						// A trailing installpath with no value is ignored; when a value is given,
						// it is consumed so it isn't read as a flag.
						if(i + 1 < args.Length)
						{
							Utility.CommandInstallPath = args[i + 1];
							i++;
						}

						break;
				}
			}
			
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}
	}
}
