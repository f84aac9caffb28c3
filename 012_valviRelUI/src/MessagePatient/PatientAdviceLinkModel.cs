/*
 * Wraps a patient information link entity for display, using its name as both the display text and
 * the description and exposing its URL as given.
 */
namespace valviRel.UI.MessagePatient
{
    using Valvirel.Library.Extensions;
    using ServiceLayer.Entities;
    using Shared;

    public class PatientAdviceLinkModel : DescribedItem
    {
        public PatientAdviceLinkModel(PatientInformationLink entity)
        {
            this.Entity = entity;
        }

        public string Display => this.Entity.Name;
        public string Url => this.Entity.Url;

        public PatientInformationLink Entity { get; }

        public override string Description => this.Display;
    }
}
