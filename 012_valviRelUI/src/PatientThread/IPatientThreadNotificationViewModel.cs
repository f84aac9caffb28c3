/*
 * Declares a notification's display text, link text, the ICommand behind it, and brushes for its
 * background and link.
 */
using System.Windows.Input;
using System.Windows.Media;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.PatientThread
{
    public interface IPatientThreadNotificationViewModel
    {
        string Display { get; }
        string LinkDisplay { get; }

        ICommand Command { get; }
        Brush BackgroundBrush { get; }
        Brush LinkBrush { get; }
    }
}
