/*
 * Implements the text-box interface with fixed sample values: newlines accepted, bullet shown, a
 * watermark and margins.
 */
using System.Windows;
using System.Windows.Controls;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
    public class TextBoxWithCommandMockViewModel : ITextBoxWithCommandViewModel
    {
        public string Text { get; set; }

        /// <summary>
        /// All four commands are never assigned, so they stay null.
        /// </summary>
        public RelayCommand EnterCommand { get; }

        public RelayCommand UpCommand { get; }

        public RelayCommand DownCommand { get; }
        public RelayCommand BackCommand { get; }

        public FocusManager FocusManager { get; } = new FocusManager();

        public bool AcceptsNewline { get; } = true;

        public string Watermark { get; } = "Some watermark";

        /// <summary>
        /// Order is left, top, right, bottom: 10 left, 3 top.
        /// </summary>
        public Thickness OuterMargin { get; } = new Thickness(10, 3, 0, 0);
        /// <summary>
        /// Same left inset, with no top offset.
        /// </summary>
        public Thickness BorderMargin { get; } = new Thickness(10, 0, 0, 0);

        public bool BulletVisible { get; } = true;

        public TextBoxWithCommandMockViewModel()
        {
        }
    }
}
