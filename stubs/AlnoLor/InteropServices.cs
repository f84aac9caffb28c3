// Stand-in for the clinical system's interop web services (Interop.asmx and
// InteropFileRecordService.asmx), whose generated SOAP clients the decompiled patient access
// client (009 AlnoLor) calls but does not hold. Only the called members: each posts its request
// to the service at Url and returns the answer; no server of this kind exists here.
using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace AlnoLor.InteropService
{
    [WebServiceBinding(Name = "InteropSoap", Namespace = "http://tempuri.org/")]
    public class Interop : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/Execute")]
        public string Execute(string request) => (string)Invoke(nameof(Execute), new object[] { request })[0];
    }

    public class ExecuteCompletedEventArgs : EventArgs
    {
    }
}

namespace AlnoLor.InteropFileRecordService
{
    [WebServiceBinding(Name = "InteropFileRecordServiceSoap", Namespace = "http://tempuri.org/")]
    public class InteropFileRecordService : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/ExecuteFileRecord")]
        public string ExecuteFileRecord(string request, byte[][] attachments) =>
            (string)Invoke(nameof(ExecuteFileRecord), new object[] { request, attachments })[0];
    }

    public class ExecuteCompletedEventArgs : EventArgs
    {
    }

    public class ExecuteFileRecordCompletedEventArgs : EventArgs
    {
    }
}
