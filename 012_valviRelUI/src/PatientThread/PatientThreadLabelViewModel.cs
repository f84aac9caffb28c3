/*
 * Extends the ticket Label with a command, passing code, name and label type unchanged to the base
 * constructor.
 */
using System.Windows.Input;
using Valvirel.Ticket.PublicDto;

namespace valviRel.UI.PatientThread
{
    public class PatientThreadLabelViewModel : Label
    {
        public PatientThreadLabelViewModel(string code, string name, LabelType labelType, ICommand matchTicketLabelButton) : base(code, name, labelType)
        {
            MatchTicketLabelButton = matchTicketLabelButton;
        }

        public ICommand MatchTicketLabelButton { get; }
    }
}
