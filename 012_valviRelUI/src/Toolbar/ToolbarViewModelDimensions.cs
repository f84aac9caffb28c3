/*
 * Computes the pixel size of the toolbar from the features the user has enabled. FromUserState
 * gives each button slot either its fixed width or zero. The private constructor stores each slot
 * width and sums all of them into Width, while Height stays fixed at 40. Empty keeps only the drag
 * bar and the menu, so no feature buttons take up room.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Constants;
using System.Collections.Immutable;
using System.Linq;
using static valviRel.ServiceLayer.Entities.AppSettingExtensions;

namespace valviRel.UI.Toolbar
{
    public class ToolbarViewModelDimensions
    {
        private const int _toolbarHeight = 40;
        private const int _toolbarDragBarWidth = 20;
        private const int _toolbarMenuWidth = 40;
        private const int _featureWidth = 40;
        private const int _syneNorSearchWidth = 180;

        /// <summary>
        /// Width here is 20 + 40 = 60, so OuterWidth is 62 and OuterHeight is 42.
        /// </summary>
        public static ToolbarViewModelDimensions Empty { get; }
            = new ToolbarViewModelDimensions(_toolbarHeight, _toolbarDragBarWidth, 0, 0, 0, 0, 0, 0, 0, 0, _toolbarMenuWidth);

        /// <summary>
        /// Each slot is a boolean test on the inputs that yields either a fixed width or 0. The
        /// argument order must match the constructor's parameter order, because all the arguments
        /// are unnamed ints.
        /// </summary>
        public static ToolbarViewModelDimensions FromUserState(
            ImmutableArray<FeatureName> enabledFeatures,
            bool anyLoadedReceptionContent,
            bool isUserResident,
            bool canChangeInternalToolsEnabled)
        {
            // This is an all-of check: the video consult slot needs both MessagePatientV2 and
            // PatientVideo to be enabled.
            bool AreFeaturesEnabled(params FeatureName[] featureNames)
                => featureNames.All(x => enabledFeatures.IsFeatureEnabled(x));

            // The visibility rules for the patient thread and unified inbox buttons come from
            // ToolbarButtonHelper rather than from AreFeaturesEnabled.
            var showPatientThreadButton = ToolbarButtonHelper.ShowPatientThreadButton(enabledFeatures);
            var showUnifiedInboxButton = ToolbarButtonHelper.ShowUnifiedInboxButton(enabledFeatures, canChangeInternalToolsEnabled);
            var unifiedInboxWidth = showUnifiedInboxButton ? _featureWidth : 0;
            var patientThreadWidth = showPatientThreadButton ? _featureWidth : 0;

            // The SyneNor search box needs loaded reception content as well as the feature. The
            // external email slot and the contact browser slot (the seventh and eighth arguments)
            // use the same condition, so they always appear together.
            return new ToolbarViewModelDimensions(
                _toolbarHeight,
                _toolbarDragBarWidth,
                anyLoadedReceptionContent && AreFeaturesEnabled(FeatureName.SyneNor) ? _syneNorSearchWidth : 0,
                AreFeaturesEnabled(FeatureName.MessagePatientV2) ? _featureWidth : 0,
                AreFeaturesEnabled(FeatureName.Voip) ? _featureWidth : 0,
                AreFeaturesEnabled(FeatureName.MessagePatientV2, FeatureName.PatientVideo) ? _featureWidth : 0,
                isUserResident && AreFeaturesEnabled(FeatureName.ExternalEmail) ? _featureWidth : 0,
                isUserResident && AreFeaturesEnabled(FeatureName.ExternalEmail) ? _featureWidth : 0,
                patientThreadWidth,
                unifiedInboxWidth,
                _toolbarMenuWidth);

        }

        private ToolbarViewModelDimensions(int height,
            int dragBarWidth,
            int syneNorSearchWidth,
            int messagePatientWidth,
            int voipWidth,
            int videoConsultWidth,
            int externalEmailWidth,
            int contactBrowserWidth,
            int patientThreadWidth,
            int unifiedInboxWidth,
            int menuWidth)
        {
            Height = height;
            // When every slot is shown, the sum is 20 + 180 + 8 × 40 = 520.
            Width = new[]
               {
                dragBarWidth,
                syneNorSearchWidth,
                messagePatientWidth,
                voipWidth,
                videoConsultWidth,
                externalEmailWidth,
                contactBrowserWidth,
                patientThreadWidth,
                unifiedInboxWidth,
                menuWidth
               }
               .Sum();
            DragBarWidth = dragBarWidth;
            SyneNorSearchWidth = syneNorSearchWidth;
            MessagePatientWidth = messagePatientWidth;
            VoipWidth = voipWidth;
            VideoConsultWidth = videoConsultWidth;
            ExternalEmailWidth = externalEmailWidth;
            ContactBrowserWidth = contactBrowserWidth;
            PatientThreadWidth = patientThreadWidth;
            UnifiedInboxWidth = unifiedInboxWidth;
            MenuWidth = menuWidth;

        }

        // Extra space from border padding
        public int Height { get; }
        public int Width { get; }
        /// <summary>
        /// OuterHeight and OuterWidth are computed on each read from the stored Height and Width.
        /// </summary>
        public int OuterHeight => Height + 2;
        public int OuterWidth => Width + 2;

        public int DragBarWidth { get; }
        public int SyneNorSearchWidth { get; }
        public int MessagePatientWidth { get; }
        public int VoipWidth { get; }
        public int VideoConsultWidth { get; }
        public int ExternalEmailWidth { get; }
        public int ContactBrowserWidth { get; }
        public int PatientThreadWidth { get; }
        public int UnifiedInboxWidth { get; }
        public int MenuWidth { get; }
    }
}
