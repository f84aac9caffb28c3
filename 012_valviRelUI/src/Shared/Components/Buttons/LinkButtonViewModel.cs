/*
 * Builds a clickable text link with an icon. The constructor stores the text and the action to
 * run, then renders the icon once from a named SVG resource in the fixed blue foreground colour.
 * OnClick runs the stored action.
 */
using valviRel.UI.Shared.Components;
using System;
using System.Windows.Media;

namespace valviRel.UI.Shared.Components.Buttons
{
    public interface ILinkButtonViewModel
    {
        void OnClick();
        LinkButtonViewModel.IconType Icon { get; }
        string Text { get; }
    }

    public interface ILinkButtonViewModelForDesigner : ILinkButtonViewModel
    {
        ImageSource IconSource { get; }
        SolidColorBrush ForegroundColor { get; }
    }

    /// <summary>
    /// A text link with an icon; a click runs the action it was given.
    /// </summary>
    public class LinkButtonViewModel : ILinkButtonViewModelForDesigner
    {
        public enum IconType
        {
            LeftArrow
        }

        private readonly Action _linkCommand;

        public LinkButtonViewModel(string text, Action linkCommand, IconType iconType)
        {
            Text = text;
            _linkCommand = linkCommand;
            Icon = iconType;
            // Only LeftArrow maps to a resource name, so any other IconType value, such as one
            // cast from an integer, throws ArgumentOutOfRangeException at construction.
            // ForegroundColor is already set here because auto-property initializers run before
            // the constructor body.
            IconSource = SvgIconsHelper.GetIcon(iconType switch
            {
                IconType.LeftArrow => "Line.Arrow.Left",
                _ => throw new ArgumentOutOfRangeException(nameof(iconType))
            }, ForegroundColor);
        }

        /// <summary>
        /// A null action makes the click do nothing instead of throwing.
        /// </summary>
        public void OnClick() => _linkCommand?.Invoke();

        public IconType Icon { get; }
        public string Text { get; }
        public ImageSource IconSource { get; }
        public SolidColorBrush ForegroundColor { get; } = BrushesHelper.Blue.Intensity100;
    }
}
