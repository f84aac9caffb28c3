/*
 * Wraps a ReasonEntity so that selection lists show its EntityName. Instances are made only
 * through Create, which works as a method group when converting arrays.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using valviRel.ServiceLayer.Entities;

    public class ReasonEntityDisplay
    {
        public static ReasonEntityDisplay Create(ReasonEntity dto)
        {
            return new ReasonEntityDisplay(dto);
        }

        private ReasonEntityDisplay(ReasonEntity dto)
        {
            Dto = dto;
        }

        public ReasonEntity Dto { get; }

        /// <summary>
        /// Lists that have no item template display this text, which is the entity's name.
        /// </summary>
        public override string ToString()
        {
            return Dto.EntityName;
        }
    }
}
