using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.Desktop.Shared.Extensions;
using valviRel.ServiceLayer.Base;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.Enums;
using valviRel.Shared.DTO;
using valviRel.Shared.Extensions;
using valviRel.UI.ExternalEmail.RecordView;
using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;

namespace valviRel.UI.DesignerViewModels
{
    /// <summary>
    /// Design-time record sections for the Altatec system. The true flag and the empty callbacks only
    /// satisfy the base constructor.
    /// </summary>
    public class RecordSectionsMockViewModel : RecordSectionsViewModel
    {
        public RecordSectionsMockViewModel() : base(PrincipalSystemType.Altatec, true, () => { },
            (ImmutableArray<PatientRecordSection> x) => Task.CompletedTask)
        {
        }
    }
}
