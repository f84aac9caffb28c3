/*
 * Ticket label whose code and name are set at construction; only LabelType can be reassigned
 * afterwards, through its public setter.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class Label
    {
        public Label(
            string code,
            string name,
            LabelType labelType)
        {
            Code = code;
            Name = name;
            LabelType = labelType;
        }

        public string Code { get; private set; }
        public string Name { get; private set; }
        public LabelType LabelType { get; set; }
    }
}
