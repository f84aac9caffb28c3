using System.Windows.Media;

namespace valviRel.UI.ReceptionStreamManagement
{
    /// <summary>
    /// One card in the content list: the card's id, its reason text and the brush it is drawn with.
    /// </summary>
    public class ReceptionStreamListItem
    {
        public ReceptionStreamListItem(string key, string name, Brush brush)
        {
            Key = key;
            Name = name;
            Brush = brush;
        }

        public string Key { get; }
        public string Name { get; }
        public Brush Brush { get; }

        public override string ToString() => Name;
    }
}
