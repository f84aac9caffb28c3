using System.ComponentModel;
using System.Runtime.InteropServices;

namespace AlnoLor
{
    /// <summary>
    /// The event (source) interface the patient access object offers to COM clients; it raises no
    /// events of its own.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Description("Events interface for PatientAccess Object")]
    public interface IPatientAccessEventsAltatecWeb
    {
    }
}
