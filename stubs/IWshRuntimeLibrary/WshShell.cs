// Stand-in for the COM type library IWshRuntimeLibrary (Windows Script Host Object Model), which no
// registry serves: the members ShortcutHelper calls, as plain interfaces. On Windows the interop
// assembly generated from the type library takes its place.
namespace IWshRuntimeLibrary
{
    /// <summary>The shell object: special folders and shortcut creation.</summary>
    public interface WshShell
    {
        IWshCollection SpecialFolders { get; }

        /// <summary>Returns an <see cref="IWshShortcut"/> for the .lnk path; nothing is written until Save.</summary>
        object CreateShortcut(string pathLink);
    }

    /// <summary>A collection indexed by name or position, such as "Desktop".</summary>
    public interface IWshCollection
    {
        object Item(ref object index);
    }

    /// <summary>A shell link (.lnk) file.</summary>
    public interface IWshShortcut
    {
        string Arguments { get; set; }
        string Description { get; set; }
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }
}
