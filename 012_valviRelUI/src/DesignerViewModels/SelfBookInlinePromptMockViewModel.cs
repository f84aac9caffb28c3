/*
 * Design-time inline self-book prompt whose commands and Dispose do nothing; ShowExperiment stays
 * false and the two cross icons differ only in brush, for the normal and hover states.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Resources;
using ReactiveUI;

namespace valviRel.UI.DesignerViewModels
{
    public class SelfBookInlinePromptMockViewModel : ISelfBookInlinePromptViewModel, IDisposable
    {
        /// <summary>
        /// No setter or initialiser, so this is always false.
        /// </summary>
        public bool ShowExperiment { get; }

        public void Dispose()
        {
        }

        public ICommand ClosePrompt { get; } = new RelayCommand(() => { });
        public ICommand AddBookingLink { get; } = new RelayCommand(() => { });

        /// <summary>
        /// Built once per instance from the SVG helper; the hover variant below uses the same icon
        /// key with a blue brush.
        /// </summary>
        public ImageSource CloseIcon { get; } =
            SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.GreyScale.Night);

        public ImageSource CloseIconHover { get; } =
            SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.Blue.Intensity100);
    }
}
