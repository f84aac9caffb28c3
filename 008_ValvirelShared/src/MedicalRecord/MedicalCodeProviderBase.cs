/*
 * Resolves medical code identities to full codes. It looks first in a built-in map of advice and
 * SMS/email consent codes shared across the process, then, for SNOMED only, goes to the subclass
 * fallback. GetMedicalCode asserts existence, so it returns a placeholder term for an unknown
 * code. GetPreferableMedicalCode resolves without asserting and picks the first code of a term
 * that resolves.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.Shared.MedicalRecord
{
	public abstract class MedicalCodeProviderBase : IMedicalCodeProvider
	{
		/// <summary>
		/// Built on first access and then shared by every instance and every subclass.
		/// </summary>
		private static readonly System.Lazy<ImmutableDictionary<MedicalCodeIdentity, MedicalCode>> _staticCodeTerms = LazyHelper.Create(_BuildStaticCodeMap);

		/// <summary>
		/// Called only for SNOMED identities that are not in the static map.
		/// </summary>
		protected abstract System.Threading.Tasks.Task<Valvirel.Library.Extensions.WrappedResult<valviRel.Shared.MedicalRecord.MedicalCode>> _GetSnomedCodeFallback(valviRel.Shared.MedicalRecord.MedicalCodeIdentity code);

		public System.Threading.Tasks.Task<MedicalCode> GetMedicalCode(MedicalCodeIdentity identity)
		{
			return _GetMedicalCodeTerm(identity, assertExists: true);
		}

		public async Task<MedicalCode> GetPreferableMedicalCode( CodedTerm term )
		{
			// A null term or a term with no codes gives null without any lookup.
			if( term == null || term.Codes.None() )
				return null;

			// Every code of the term is resolved, even after one succeeds; the first non-null
			// result in the term's own order wins.
			var resolvedCodes = await term.Codes.ToImmutableArrayAsync( async x =>
			{
				var retCode = await _GetMedicalCodeTerm( x.ToIdentity(), assertExists: false );
				return retCode;

			} );
			var taskMedicalCode = resolvedCodes.FirstOrDefault( x => x != null );
			if( taskMedicalCode == null )
			{
				Log.Information( "Could not load any codes from: {codes}", term.Codes.Select( x => x.DebugDisplay ).ToCommaSeperated() );
				return null;
			}

			return taskMedicalCode;
		}

		private async Task<MedicalCode> _GetMedicalCodeTerm(MedicalCodeIdentity code, bool assertExists)
		{
			if ( code == null )
				return null;
			
			// READV2, ALTATEC and CTV3 come only from the built-in map. SNOMED may also go to the
			// subclass fallback.
			switch ( code.CodeScheme ) {
							case Scheme.READV2:
							case Scheme.ALTATEC:
							case Scheme.CTV3:
								return _GetCodeFromStaticMapOnly(code, assertExists);
							
							case Scheme.SNOMED:
								return await _GetSnomedCodeTerm(code, assertExists, _GetSnomedCodeFallback);

							default:
								Log.Error("Unexpected scheme '{scheme}'", code.CodeScheme );
								return null;
						}
		}
		
		/// <summary>
		/// With assertExists false, a missing code gives null and nothing is logged.
		/// </summary>
		private static MedicalCode _GetCodeFromStaticMapOnly(MedicalCodeIdentity code, bool assertExists = true)
		{
			var retCode = _staticCodeTerms.Value.TryGet( code );
			if (retCode != null)
				return retCode;

			if (assertExists)
				Log.Information( "Could not load code: {scheme}, {code}", code.CodeScheme, code.Code );

			return assertExists ? _CreateUnknownTerm(code) : null;
		}
		
		private static async System.Threading.Tasks.Task<MedicalCode> _GetSnomedCodeTerm(MedicalCodeIdentity code, bool assertExists, System.Func<MedicalCodeIdentity, System.Threading.Tasks.Task<WrappedResult<MedicalCode>>> fnFallback)
		{
			// The static map is checked first, so a SNOMED code present there never reaches the
			// fallback.
			var retCode = _staticCodeTerms.Value.TryGet( code );
			if (retCode != null)
				return retCode;
			
			var wrapper = await fnFallback( code );

			// A fallback that reports success with a null result is not logged, but it still
			// yields a placeholder when existence is asserted.
			if (!wrapper.Success && assertExists) 
				Log.Information( "Could not load code: {scheme}, {code}", Scheme.SNOMED, code.Code );

			// A failed or empty fallback gives a placeholder term when existence is asserted, else null.
			return wrapper.Result ?? (assertExists ? _CreateUnknownTerm(code) : null);
		}

		/// <summary>
		/// ToImmutableDictionary throws on a repeated identity, so the combined code lists must not
		/// share an identity.
		/// </summary>
		private static ImmutableDictionary<MedicalCodeIdentity, MedicalCode> _BuildStaticCodeMap()
			=> PatientAdviceCodes.All
				.Concat(SmsConsentCodes.SmsConsentGiven)
				.Concat(SmsConsentCodes.SmsConsentDeclined)
				.Concat(EmailConsentCodes.EmailConsentGiven)
				.Concat(EmailConsentCodes.EmailConsentDeclined)
				.ToImmutableDictionary(x => x.ToIdentity());

		/// <summary>
		/// Builds the placeholder from the identity alone, without any lookup, so asserted lookups
		/// still return a non-null code.
		/// </summary>
		private static MedicalCode _CreateUnknownTerm( MedicalCodeIdentity code)
		{
			return code.ToMedicalCode(code.Code, null);
		}
    }
}
