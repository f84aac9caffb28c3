using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace AlnoLor.InteropFileRecordService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ExecuteCompletedEventHandler(object sender, ExecuteCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ExecuteFileRecordCompletedEventHandler(object sender, ExecuteFileRecordCompletedEventArgs e);
}
