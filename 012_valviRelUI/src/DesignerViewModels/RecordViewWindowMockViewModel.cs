/*
 * Derives from the record view window view model, passing null for all three constructor arguments
 * so it builds without services.
 */
using valviRel.Desktop.Shared.EventsTracking;
using valviRel.ServiceLayer.Chain;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Desktop;
using valviRel.UI.RecordView;

namespace valviRel.UI.DesignerViewModels
{
    public class RecordViewWindowMockViewModel : RecordViewWindowViewModel
    {
        public RecordViewWindowMockViewModel() : base(null, null, null)
        {
        }
    }    
}
