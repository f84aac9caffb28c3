/*
 * Supplies an IEntityAssociationViewModel with a fixed grid: a header of four names and three
 * rows, each holding one checkbox per name. Both are built by _CreateBoxes, which maps up to four
 * optional flags to EntityCheckBox values through _ToType, so the header and every row list the
 * same names in the same order.
 */
using System.Collections.Immutable;
using valviRel.ServiceLayer.Services;
using valviRel.UI.ReceptionStreamManagement;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class EntityAssociationMockViewModel : IEntityAssociationViewModel
    {
        public string UserFilter { get; set; } = "Some text";

        public string CardFilter { get; set; } = "More";

        public EntityAssociationMockViewModel()
        {
            // Header reuses a box list built with default flags and keeps only each box's Name.
            Header = _CreateBoxes().ToImmutableArray(_ => _.Name);

            // For example, Cough passes true, true, false and a defaulted null, giving On, On,
            // None, Off.
            Rows = new[]
            {
                new ReasonEntityRow("Cough",  _CreateBoxes(true, true, false)),
                new ReasonEntityRow("Hospital",  _CreateBoxes()),
                new ReasonEntityRow("SMears",  _CreateBoxes(false, true, false, true)),
            }.ToImmutableArray();
        }


        /// <summary>
        /// The third flag defaults to false rather than null, so _CreateBoxes() yields Off, Off,
        /// None, Off.
        /// </summary>
        private static ImmutableArray<EntityCheckBox> _CreateBoxes(bool? o1 =  null, bool? o2 = null, bool? o3 = false, bool? o4 = null)
            => new[]
            {
                _Create("Timmy", o1),
                _Create("Dr Bruce", o2),
                _Create("Nurse Nigel", o3),
                _Create("Dr Nigela McFranklin", o4),
            }.ToImmutableArray();

        public ImmutableArray<string> Header { get; }

        public ImmutableArray<ReasonEntityRow> Rows { get; }

        /// <summary>
        /// The name goes in as both of the first two arguments, and the handler ignores its input.
        /// </summary>
        private static EntityCheckBox _Create(string name, bool? isChecked)
            => new EntityCheckBox(name, name, _ToType(isChecked), _ => { });

        private static CheckedType _ToType(bool? isChecked)
        {
            if (isChecked == true)
            {
                return CheckedType.On;
            }

            // Null means Off, not None; only an explicit false yields None.
            return isChecked == false ? CheckedType.None : CheckedType.Off;
        }
    }
}
