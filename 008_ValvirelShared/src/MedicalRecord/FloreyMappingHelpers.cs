/*
 * Converts patient-thread questionnaire DTOs into the shared record types that the consultation
 * generator consumes. MapFloreyCode turns a general code into a FloreyCode, returning null when
 * the concept id or write type is unusable. BuildFloreyWriteToRecordItems flattens every
 * response's write-to-record entries into one array. Each entry is built by
 * BuildFloreyWriteToRecordItem with its response's question and attachment count. All codes are
 * tagged as SNOMED.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using static Valvirel.Ticket.PublicDto.PatientThreadFloreyResponses;
using valviRel.Shared.Classes;
using Serilog;

namespace valviRel.Shared.MedicalRecord
{
	public static class FloreyMappingHelpers
	{
		public static FloreyCode MapFloreyCode(PatientThreadFloreyCode code)
		{
			var codeString = code.ConceptId;
			// A failed cast gives null, which is checked after the concept id. Both failures log a
			// warning and return null so that callers can drop the code.
			var writeType = code.WriteToRecordType.TryCastEnumDirect<FloreyCodeWriteToRecordType>();

			if (null == codeString)
			{
				Log.Warning("Patient Thread: _MapFloreyCodes: Failed to map Snomed Code.");
				return null;
			}

			if (writeType == null || writeType == FloreyCodeWriteToRecordType.None)
			{
				Log.Warning("Patient Thread: _MapFloreyCodes: Failed to map Write to Record Type.");
				return null;
			}

			return new FloreyCode(new MedicalCodeIdentity(codeString, Scheme.SNOMED), writeType.Value);
		}

		public static ImmutableArray<FloreyWriteToRecordItem> BuildFloreyWriteToRecordItems(ImmutableArray<FloreyResponse> responses)
		{
			// Responses with no write-to-record list are skipped. Every entry from one response
			// gets the same attachment count, which counts attachments that have an id and are not
			// soft-deleted; a missing Event counts as not deleted. For example, three attachments
			// with one soft-deleted and two entries give two items, each with count 2.
			return responses
				.Select(floreyResponse =>
					floreyResponse
						.Answer
						.FloreyWriteToRecordItems
						?.Select(writeData => new { floreyResponse, writeData, attachmentCount = floreyResponse.Answer.FloreyPatientAttachments?.Count(a => a.AttachmentId != null && a.Event?.IsSoftDelete != true) ?? 0 })
				)
				.WhereNotNull()
				.ToImmutableArrayMany()
				.Select(x => BuildFloreyWriteToRecordItem(x.floreyResponse, x.writeData, x.attachmentCount))
				.ToImmutableArray();
		}

		public static FloreyWriteToRecordItem BuildFloreyWriteToRecordItem(FloreyResponse response, FloreyWriteToRecordData items, int attachmentCount)
		{
			// A present code with a null ConceptId still produces a SNOMED identity.
			var code = items.Code != null ? new MedicalCodeIdentity(items.Code?.ConceptId, Scheme.SNOMED) : null;
			var numericDoubleItem = items.NumericDoubleItem != null ? new NumericDoubleItem(items.NumericDoubleItem.Value, items.NumericDoubleItem.Unit) : null;
			var floreyCodeWriteToRecordType = _CastWriteToRecordType(items.WriteToRecordType);

			return new FloreyWriteToRecordItem(code, response.Question, items.Text, numericDoubleItem, floreyCodeWriteToRecordType, attachmentCount);
		}

		/// <summary>
		/// None and any unknown value log an error and map to None, which the consultation
		/// generator later logs again and discards.
		/// </summary>
		private static FloreyCodeWriteToRecordType _CastWriteToRecordType(FloreyResponseCodeWriteToRecordType writeToRecordType)
		{
			switch (writeToRecordType)
			{
				case FloreyResponseCodeWriteToRecordType.History:
					return FloreyCodeWriteToRecordType.History;
				case FloreyResponseCodeWriteToRecordType.Examination:
					return FloreyCodeWriteToRecordType.Examination;
				case FloreyResponseCodeWriteToRecordType.Comment:
					return FloreyCodeWriteToRecordType.Comment;
				case FloreyResponseCodeWriteToRecordType.None:
				default:
					Log.Error("Unexpected FloreyCode WriteType: {writeToRecordType}", writeToRecordType);
					return FloreyCodeWriteToRecordType.None;
			}
		}
	}
}
