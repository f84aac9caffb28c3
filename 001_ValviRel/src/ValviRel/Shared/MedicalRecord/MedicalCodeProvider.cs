/*
 * Supplies the SNOMED fallback for MedicalCodeProviderBase. It passes the code's Code value to the
 * injected IWebSnomedCodeLoader and returns its wrapped result.
 */
using System;
using System.Threading.Tasks;
using valviRel.Desktop.Shared.Interfaces;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    public class MedicalCodeProvider : MedicalCodeProviderBase
    {
        private readonly IWebSnomedCodeLoader _webSnomedCodeLoader;

        public MedicalCodeProvider(IWebSnomedCodeLoader webSnomedCodeLoader)
        {
            _webSnomedCodeLoader = webSnomedCodeLoader;
        }

        protected override async Task<WrappedResult<MedicalCode>> _GetSnomedCodeFallback(MedicalCodeIdentity code)
            => await _webSnomedCodeLoader.GetSnomedCodeByConceptId(code.Code);
    }
}
