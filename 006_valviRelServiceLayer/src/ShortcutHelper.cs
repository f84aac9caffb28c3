/*
 * Creates Windows .lnk shortcut files through the Windows Script Host Shell COM object. Both
 * public creators share one routine and differ only in how the target folder is chosen: the user's
 * Desktop special folder, or a directory passed in. The file is named from the display name. For
 * example, "valviRel Desktop" on the desktop becomes "<desktop>\valviRel Desktop.lnk".
 */
using System;
using System.IO;
using IWshRuntimeLibrary;
using Microsoft.CSharp.RuntimeBinder;

namespace valviRel.ServiceLayer
{
	public static class ShortcutHelper
	{
		public const string ValviRelChainDisplayNameLegacy = "valviRel Chain";
		public const string ValviRelDesktopDisplayName = "valviRel Desktop";

		public const string ValvirelChainDescription = "valviRel.Host";
		public const string ValvirelUpdaterDescription = "valviRel.Updater";
		public const string ValvirelLauncherDescription = "valviRel.Launcher";
		
		public static void CreateDesktopIcon(string targetPath, string displayName, string description, string arguments = null)
		{
			_CreateShortcut(targetPath, displayName, description, arguments,
				shell =>
				{
					// SpecialFolders.Item takes its argument by ref as an object, so the folder
					// name is held in an object variable.
					object desktopFolder = "Desktop";
					return (string)shell.SpecialFolders.Item(ref desktopFolder);
				});
		}

		public static void CreateShortcutAt(string shortcutDirectory, string targetPath, string displayName, string description)
		{
			_CreateShortcut(targetPath, displayName, description, null,
				_ => shortcutDirectory);
		}

		public static string GetIconFileName(string displayName)
		{
			return displayName + ".lnk";
		}

		private static void _CreateShortcut(string targetPath, string displayName, string description, string arguments, Func<WshShell, string> fnGetShortcutDirectory)
		{
			var targetFolderPath = Path.GetDirectoryName(targetPath);
			var dynamicShell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"))); //Windows Script Host Shell Object

			var shell = (WshShell)dynamicShell;

			var shortcutDirectory = fnGetShortcutDirectory(shell);

			var shortcutIconFile = shortcutDirectory + @"\" + GetIconFileName(displayName);
			IWshShortcut shortcut = (IWshShortcut) shell.CreateShortcut(shortcutIconFile);

			shortcut.Description = description;
			shortcut.TargetPath = targetPath;
			// The shortcut starts in the target's own folder.
			shortcut.WorkingDirectory = targetFolderPath;
			// Arguments are set only when given, leaving them empty for CreateShortcutAt, which
			// passes null.
			if(arguments != null)
			{
				shortcut.Arguments = arguments;
			}
			shortcut.Save();
		}
	}
}
