/*
 * Holds one way of contacting a patient as an immutable list item, with its display values derived
 * from the delivery type. The constructor sets every stored property once. The icon, type label
 * and colour are recomputed on each read, and they treat Sms as phone and every other delivery
 * type as email.
 */
using System;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient
{
    public class ContactMethodListItem : DescribedItem
    {
        public ContactMethodListItem(
            string contactAddress,
            string text,
            ContactMethodSource source,
            PatientAdviceMessageDelivery type,
            bool isPreferred = false,
            DateTimeOffset? lastCreatedAt = null
            )
        {
            Description = contactAddress + " (" + text + ")";
            ContactAddress = contactAddress;
            Source = source;
            Type = type;
            IsPreferred = isPreferred;
            LastCreatedAt = lastCreatedAt;
        }

        public override string Description { get; }

        public string ContactAddress { get; }

        public ContactMethodSource Source { get; }

        public PatientAdviceMessageDelivery Type { get; }

        public bool IsPreferred { get; }

        public DateTimeOffset? LastCreatedAt { get; }

        public System.Windows.Media.ImageSource Icon => SvgIconsHelper.GetIcon(Type == PatientAdviceMessageDelivery.Sms ? "Line.Phone" : "Line.Mail", BrushesHelper.GreyScale.White); 
        
        public string DeliveryTypeText => Type == PatientAdviceMessageDelivery.Sms ? "Phone" : "Email"; 
        
        public System.Windows.Media.SolidColorBrush DeliveryTypeColour => Type == PatientAdviceMessageDelivery.Sms ? BrushesHelper.Green.Intensity100 : BrushesHelper.Orange.Intensity100;
    }
}
