// Stand-in for Microsoft.WindowsAPICodePack (package not served here). Only the taskbar jump list
// members the program calls; the list is handed on to WPF's own System.Windows.Shell.JumpList,
// which writes the same Windows jump list.
using System.Collections.Generic;
using System.Linq;
using WpfJumpList = System.Windows.Shell.JumpList;
using WpfJumpTask = System.Windows.Shell.JumpTask;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class JumpList
    {
        private readonly List<JumpListCustomCategory> _categories = new();

        private JumpList() { }

        /// <summary>A jump list for the current application's taskbar button.</summary>
        public static JumpList CreateJumpList() => new();

        public void AddCustomCategories(params JumpListCustomCategory[] customCategories) => _categories.AddRange(customCategories);

        /// <summary>Replaces the application's jump list with the categories added so far.</summary>
        public void Refresh()
        {
            var list = new WpfJumpList();
            foreach (var category in _categories)
            foreach (var link in category.Links)
                list.JumpItems.Add(new WpfJumpTask
                {
                    ApplicationPath = link.Path,
                    Title = link.Title,
                    Arguments = link.Arguments,
                    CustomCategory = category.Name
                });

            WpfJumpList.SetJumpList(System.Windows.Application.Current, list);
            list.Apply();
        }
    }

    public class JumpListCustomCategory
    {
        internal readonly List<JumpListLink> Links = new();

        public JumpListCustomCategory(string categoryName) => Name = categoryName;

        public string Name { get; }

        public void AddJumpListItems(params JumpListLink[] items) => Links.AddRange(items);
    }

    /// <summary>A link that starts the program at <see cref="Path"/> with <see cref="Arguments"/>.</summary>
    public class JumpListLink
    {
        public JumpListLink(string pathValue, string titleValue)
        {
            Path = pathValue;
            Title = titleValue;
        }

        public string Path { get; }

        public string Title { get; }

        public string Arguments { get; set; }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    // The program imports this namespace (App.xaml.cs) and calls none of its members.
    internal static class ShellNamespace { }
}
