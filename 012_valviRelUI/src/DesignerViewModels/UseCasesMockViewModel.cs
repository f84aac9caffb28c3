/*
 * Supplies the use-case picker with five fixed options that share one do-nothing command, plus
 * feedback and compose commands that complete at once. The options live in a static array built
 * once per type, so every instance exposes the same option objects.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.UI.Commands;
using valviRel.UI.ExternalEmail;
using valviRel.Desktop.Shared.Extensions;


namespace valviRel.UI.DesignerViewModels
{
    public class UseCasesMockViewModel : IUseCasesViewModel
    {
        /// <summary>
        /// Declared before _items, which matters because static initializers run in textual order
        /// and the array reads this field.
        /// </summary>
        private static readonly RelayCommand _emptyCommand = new RelayCommand(Actions.Empty);
        /// <summary>
        /// The first three options all use UseCase.ReferralByGP and differ only in label and icon;
        /// each option passes null first and pairs a Blue Intensity100 icon with an Intensity25
        /// background.
        /// </summary>
        private static readonly ImmutableArray<UseCaseOptionViewModel> _items = ImmutableArray.Create(
            new UseCaseOptionViewModel(
                null,
                UseCase.ReferralByGP,
                _emptyCommand,
                "Make a referral",
                SvgIconsHelper.GetIcon("Line.Mail", BrushesHelper.Blue.Intensity100),
                BrushesHelper.Blue.Intensity25),
            new UseCaseOptionViewModel(
                null,
                UseCase.ReferralByGP,
                _emptyCommand,
                "Chase a referral",
                SvgIconsHelper.GetIcon("Line.Clock", BrushesHelper.Blue.Intensity100),
                BrushesHelper.Blue.Intensity25),
            new UseCaseOptionViewModel(
                null,
                UseCase.ReferralByGP,
                _emptyCommand,
                "District nursing",
                SvgIconsHelper.GetIcon("Line.ID", BrushesHelper.Blue.Intensity100),
                BrushesHelper.Blue.Intensity25),
            new UseCaseOptionViewModel(
                null,
                UseCase.HospitalOrCommunityPharmacyReferral,
                _emptyCommand,
                "Local pharmacy",
                SvgIconsHelper.GetIcon("Line.Medication", BrushesHelper.Blue.Intensity100),
                BrushesHelper.Blue.Intensity25),
            new UseCaseOptionViewModel(
                null,
                UseCase.OtherHospitalDepartmentReferral,
                _emptyCommand,
                "Other service",
                SvgIconsHelper.GetIcon("Line.Info", BrushesHelper.Blue.Intensity100),
                BrushesHelper.Blue.Intensity25)
        );

        /// <summary>
        /// ImmutableArray is a struct, so this copies the wrapper and shares the same underlying
        /// items as _items.
        /// </summary>
        public ImmutableArray<UseCaseOptionViewModel> Items { get; } = _items;
        public ICommand OpenFeedbackLinkOrWindow { get; } = new AsyncRelayCommand(() => Task.CompletedTask);
        public ICommand ComposeCommand { get; } = new AsyncRelayCommand(() => Task.CompletedTask);
    }
}
