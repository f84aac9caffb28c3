/*
 * Decides whether a write to a patient record may go ahead by comparing the target patient with
 * the one selected in the principal system. A matching patient proceeds with no prompt. A missing
 * or different selection asks the user through a Yes/No dialog, and only Yes allows the write.
 */
using System.Threading.Tasks;
using valviRel.Shared.Patient;

namespace valviRel.UI.PopoutWindow
{
    public static class SummaryViewModelHelper
    {
        public static async Task<bool> PerformPatientCheck(
            string principalSystem,
            PatientIdentity patient,
            PatientIdentity currentSystemPatient,
            System.Func<IDialogService> fnGetDialogService
        )
        {
            // The null arm is tested first, so the second arm only runs when a system patient is
            // selected; for example, a selected patient that IdentifiesSamePatient rejects yields
            // the different-patient warning.
            var alertText = (currentSystemPatient, patient) switch
            {
                (null, _) =>
                    $"You are about to write to a patient record but no patient is selected in {principalSystem}. Are you sure you want to do this?",

                (_, var pt) when !pt.IdentifiesSamePatient(currentSystemPatient) =>
                    $"You are about to write to the record of a different patient to the one in {principalSystem}. Are you sure you want to do this?",

                _ => null
            };

            if (alertText == null)
            {
                return true;
            }

            var dialogService = fnGetDialogService();
            // With no dialog service the user can't confirm, so the write is refused.
            if (dialogService == null)
            {
                return false;
            }

            var result = await dialogService.CreateMessageDialog(
                "Save warning",
                alertText,
                MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative,
                _ => MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative,
                new MahApps.Metro.Controls.Dialogs.MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No",
                });

            return result == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative;
        }
    }
}
