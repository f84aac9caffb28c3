// Stand-in for MahApps.Metro (not served here): the title bar settings of MetroWindow that the
// popout windows set. The stand-in window keeps the system title bar, so they are only held.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public partial class MetroWindow
    {
        public bool ShowMinButton { get; set; } = true;

        public bool ShowMaxRestoreButton { get; set; } = true;

        public CharacterCasing TitleCharacterCasing { get; set; } = CharacterCasing.Upper;
    }
}
