/*
 * View-model classes that WPF buttons bind to. ButtonViewModel holds the command plus the visible,
 * enabled, text, tooltip and new-badge state, and each subclass adds one kind of extra look: an
 * image path, a drawing, brushes, highlight brushes or a spinner flag. Every setter stores its
 * value through the base class's SetProperty. ButtonFactory in this document builds
 * ButtonViewModel and ButtonSpinnerViewModel instances and changes Enabled, Text and
 * IsSpinnerActive while their commands run.
 */
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared
{
    public class ButtonViewModel : ViewModelBase
    {
        private bool _isVisible;
        private string _text;
        private string _tooltip;
        private bool _enabled;
        private bool _isNewBadgeVisible;

        /// <summary>
        /// Main constructor that all the others reach, directly or through a base call. Each
        /// instance gets its own FocusManager.
        /// </summary>
        public ButtonViewModel(ICommand command, bool visible, 
            string text, string tooltip = "", bool enabled = true, bool isNewBadgeVisible = false)
        {
            Command = command;
            _isVisible = visible;
            _text = text;
            _tooltip = tooltip;
            _enabled = enabled;
            _isNewBadgeVisible = isNewBadgeVisible;
            
            FocusManager = new FocusManager();
        }

        /// <summary>
        /// Takes its arguments in a different order, with visible after tooltip, and always sets
        /// the new badge off. For example, (cmd, "Save") gives a visible, enabled button with an
        /// empty tooltip.
        /// </summary>
        public ButtonViewModel(ICommand command, string text,  string tooltip = "", bool visible = true, bool enabled = true)
            : this(command, visible, text, tooltip, enabled, false) {}

        /// <summary>
        /// Set only in the constructor and handed to the view exactly as given; the view model
        /// never calls it itself.
        /// </summary>
        public ICommand Command { get; }

        public bool Visible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        /// <summary>
        /// ButtonFactory commands read this value, write false while the wrapped function runs, and
        /// restore the saved value in a finally block. A value set from outside during that time is
        /// therefore overwritten when the command ends.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { SetProperty(ref _enabled, value); }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                SetProperty(ref _text, value);
            }
        }

        public string Tooltip
        {
            get
            {
                return _tooltip;
            }
            set
            {
                SetProperty(ref _tooltip, value);
            }
        }

        public bool IsNewBadgeVisible
        {
            get
            {
                return _isNewBadgeVisible;
            }
            set
            {
                SetProperty(ref _isNewBadgeVisible, value);
            }
        }

        public FocusManager FocusManager { get; }
    }

    /// <summary>
    /// Does not pass a badge flag to the base constructor, so the new badge starts hidden.
    /// </summary>
    public class ButtonImageViewModel : ButtonViewModel
    {
        private string _imageSource;

        public ButtonImageViewModel(ICommand command, bool visible, string text, 
            string imageSource, string tooltip = "", bool enabled = true)
            : base(command, visible, text, tooltip, enabled)
        {
            // Only null is replaced by the fallback relative resource path; an empty string is
            // kept as given.
            _imageSource = imageSource ??"../Resources/Empty-64.png";
        }

        public string ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                SetProperty(ref _imageSource, value);
            }
        }
    }

    public class ButtonDrawingImageViewModel : ButtonViewModel
    {
        private DrawingImage _imageSource;

        public ButtonDrawingImageViewModel(ICommand command, bool visible, string text, 
            DrawingImage imageSource, string tooltip = "", bool enabled = true, bool isNewBadgeVisible = false)
            : base(command, visible, text, tooltip, enabled, isNewBadgeVisible)
        {
            // A null drawing becomes SvgIconsHelper.Empty, so the binding still gets a
            // DrawingImage object.
            _imageSource = imageSource ?? SvgIconsHelper.Empty;
        }

        public DrawingImage ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                SetProperty(ref _imageSource, value);
            }
        }
    }

    /// <summary>
    /// Derives from ButtonBrushViewModel rather than ButtonDrawingImageViewModel, so it has brushes
    /// as well as a drawing. It passes no badge flag, so the badge starts hidden.
    /// </summary>
    public class ButtonBrushDrawingImageViewModel : ButtonBrushViewModel
    {
        private DrawingImage _imageSource;

        public ButtonBrushDrawingImageViewModel(ICommand command, bool visible, string text, DrawingImage imageSource, string tooltip = "", bool enabled = true)
            : base(command, visible, text, tooltip, enabled)
        {
            // The drawing is stored exactly as passed, and no fallback is applied to null here.
            _imageSource = imageSource;
        }

        public DrawingImage ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                SetProperty(ref _imageSource, value);
            }
        }
    }

    /// <summary>
    /// The constructor sets neither brush, so Foreground and Background stay null until a caller
    /// assigns them.
    /// </summary>
    public class ButtonBrushViewModel : ButtonViewModel
    {
        private Brush _foreground;
        private Brush _background;

        public ButtonBrushViewModel(ICommand command, bool visible, string text, string tooltip = "", bool enabled = true, bool isNewBadgeVisible = false)
            : base(command, visible, text, tooltip, enabled, isNewBadgeVisible)
        {
        }

        public Brush Foreground
        {
            get { return _foreground; }
            set { SetProperty(ref _foreground, value); }
        }

        public Brush Background
        {
            get { return _background; }
            set { SetProperty(ref _background, value); }
        }
    }

    public class ButtonWithHighlightViewModel : ButtonBrushViewModel
    {
        /// <summary>
        /// These highlight brushes are also null until set; only the image gets a default value.
        /// </summary>
        private Brush _border;
        private Brush _highlightedBackground;
        private ImageSource _imageSource;
        private Brush _mouseOverBorder;

        public ButtonWithHighlightViewModel(ICommand command, bool visible, string text, ImageSource imageSource = null, 
            string tooltip = "", bool enabled = true, bool isNewBadgeVisible = false)
            : base(command, visible, text, tooltip, enabled, isNewBadgeVisible)
        {
            // A null image falls back to SvgIconsHelper.Empty, the same fallback that
            // ButtonDrawingImageViewModel uses.
            _imageSource = imageSource ?? SvgIconsHelper.Empty;
        }

        public Brush HighlightedBackground
        {
            get { return _highlightedBackground; }
            set { SetProperty(ref _highlightedBackground, value); }
        }

        public Brush MouseOverBorder
        {
            get { return _mouseOverBorder; }
            set { SetProperty(ref _mouseOverBorder, value); }
        }

        public Brush Border
        {
            get { return _border; }
            set { SetProperty(ref _border, value); }
        }

        public ImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                SetProperty(ref _imageSource, value);
            }
        }
    }

    /// <summary>
    /// Represents a <see cref="ButtonViewModel"/> and adds support for optional spin UI whilst the enveloped command is performing
    /// </summary>
    public class ButtonSpinnerViewModel : ButtonViewModel
    {
        private bool _isSpinnerActive;

        public ButtonSpinnerViewModel(ICommand command, bool visible, string text, 
            string tooltip = "", bool enabled = true)
            : base(command, visible, text, tooltip, enabled)
        {
        }

        /// <summary>
        /// ButtonFactory saves this flag, sets it to true while the command runs, and restores the
        /// saved value in a finally block, even if the command throws.
        /// </summary>
        public bool IsSpinnerActive
        {
            get
            {
                return _isSpinnerActive;
            }
            set
            {
                SetProperty(ref _isSpinnerActive, value);
            }
        }
    }
}
