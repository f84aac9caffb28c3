/*
 * Supplies fixed footer data for design time: a thread context naming a doctor, a connection
 * status built from the Open hub state, and both loading flags set to true.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
    public class PatientThreadHostFooterMockViewModel : IPatientThreadHostFooterViewModel
    {
        public ThreadContextViewModel Context { get; } = new ThreadContextViewModel("Dr Devy McDevlin", null, true, null);
        public TextBrush ConnectionStatus { get; } = TextBrush.Create(HubConnectionState.Open);
        public bool ShowSystemLoading { get; set; } = true;
        public bool IsSystemLoaded { get; set; } = true;
    }
}
