using System;
using System.Windows;

namespace valviRel.UI.Shared
{
    /// <summary>
    /// One text box of a TextBoxList. Its Enter, Up, Down and Back keys are handed to the list,
    /// which adds, moves between and removes boxes.
    /// </summary>
    public class TextBoxWithCommandViewModel : ViewModelBase, ITextBoxWithCommandViewModel
    {
        private string _text;

        public TextBoxWithCommandViewModel(string text, string watermark, bool acceptsNewline, Thickness outerMargin, Thickness borderMargin,
            bool bulletVisible, Action<string> onTextChanged, Action<TextBoxWithCommandViewModel> onEnter,
            Action<TextBoxWithCommandViewModel> onUp, Action<TextBoxWithCommandViewModel> onDown, Action<TextBoxWithCommandViewModel> onBack)
        {
            _text = text;
            Watermark = watermark;
            AcceptsNewline = acceptsNewline;
            OuterMargin = outerMargin;
            BorderMargin = borderMargin;
            BulletVisible = bulletVisible;
            _onTextChanged = onTextChanged;
            EnterCommand = new RelayCommand(() => onEnter(this));
            UpCommand = new RelayCommand(() => onUp(this));
            DownCommand = new RelayCommand(() => onDown(this));
            BackCommand = new RelayCommand(() => onBack(this));
        }

        private readonly Action<string> _onTextChanged;

        public FocusManager FocusManager { get; } = new FocusManager();

        public string Text
        {
            get => _text;
            set => SetPropertyWithAction(ref _text, value, _onTextChanged);
        }

        public bool AcceptsNewline { get; }
        public string Watermark { get; }
        public Thickness OuterMargin { get; }
        public Thickness BorderMargin { get; }
        public bool BulletVisible { get; }
        public RelayCommand EnterCommand { get; }
        public RelayCommand UpCommand { get; }
        public RelayCommand DownCommand { get; }
        public RelayCommand BackCommand { get; }
    }
}
