/*
 * Turns a patient's questionnaire outcome into an ordered list of consultation record items.
 * GenerateInitialConsultationItems opens the list with a line saying whether the questionnaire was
 * completed and closes it with a received-on or expired-on timestamp. In between it maps general
 * codes and per-question write-to-record items through the two mapping methods. Both mappers
 * resolve codes through the injected provider via _CreateCodedTerm, and both return null for an
 * unexpected write type, which the generator then filters out.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using Serilog;

namespace valviRel.Shared.MedicalRecord
{
	public class ConsultationItemGenerator
	{
		/// <summary>
		/// Resolves code identities to medical codes; it is used here only by _CreateCodedTerm.
		/// </summary>
		private readonly IMedicalCodeProvider _medicalCodeProvider;

		public ConsultationItemGenerator(IMedicalCodeProvider medicalCodeProvider)
		{
			_medicalCodeProvider = medicalCodeProvider;
		}

		/// <summary>
		/// The date part comes from ToUKDate and the time is formatted as 24-hour HH:mm, joined by
		/// "at" and labelled as a comment.
		/// </summary>
		public static ConsultationItem CreateReceivedOnComment(DateTimeOffset timestamp)
		{
			var dateString = $"{timestamp.DateTime.ToUKDate()} at {timestamp.LocalDateTime:HH:mm}";
			return ConsultationItemHelper.CreateComment(dateString, "Received on");
		}

		public static ConsultationItem CreateExpiredOnComment(DateTimeOffset timestamp)
		{
			var dateString = $"{timestamp.DateTime.ToUKDate()} at {timestamp.LocalDateTime:HH:mm}";
			return ConsultationItemHelper.CreateComment(dateString, "Link expired on");
		}

		public async Task<ImmutableArray<ConsultationItem>> GenerateInitialConsultationItems(DateTimeOffset enrolmentFinishedAt, bool anyResponses,
			ImmutableArray<FloreyWriteToRecordItem> floreyWriteToRecordItems, ImmutableArray<FloreyCode> generalCodes)
		{
			// The opening text depends only on anyResponses and carries no date.
			var dateString = anyResponses ? "Online questionnaire completed by patient" : "Online questionnaire not completed by patient";
			// Wraps the single comment into a one-element array so that later items can be
			// appended after it in order.
			var initialLine = ConsultationItemHelper.CreateComment(dateString).Apply(ImmutableArray.Create);

			// Keeps items with a non-blank answer, and also keeps uncoded items even when their
			// answer is blank.
			var writeToRecordItemsWithAnyAnswer = floreyWriteToRecordItems.Where(y => !y.Answer.IsNullEmptyOrWhiteSpace() || y.Code == null).ToImmutableArray();
			// Coded items with a blank answer, so that each item falls into exactly one list.
			// It gives one entry per item.
			var writeToRecordItemsWithCode = floreyWriteToRecordItems.Where(y => y.Code != null && y.Answer.IsNullEmptyOrWhiteSpace()).ToImmutableArray();

			//Generate items
			var written = await (generalCodes
				.Select(_MapGraphCodeToConsultationItem)
				.Concat(writeToRecordItemsWithCode.Select(MapToConsultationItem))
				.Concat(writeToRecordItemsWithAnyAnswer.Select(MapToConsultationItem))).ToImmutableArrayAsync(FuncCreator.PassThrough);

			// Closes the list with the enrolment finish time, labelled as received when there were
			// responses and as link expiry otherwise.
			var conclusion = anyResponses ? CreateReceivedOnComment(enrolmentFinishedAt) : CreateExpiredOnComment(enrolmentFinishedAt);

			// The output order is: opening line, general codes, coded blank-answer items, other
			// items, closing line. Items are therefore grouped by list rather than kept in input
			// order, and nulls from unexpected write types are dropped.
			return initialLine
				.AddRange(written.WhereNotNull())
				.Add(conclusion);
		}

		/// <summary>
		/// Builds one record item of the item's write type, carrying its answer text, question,
		/// optional coded term and optional numeric value.
		/// </summary>
		public async Task<ConsultationItem> MapToConsultationItem(FloreyWriteToRecordItem writeToRecordItem)
		{
			var numericItem = null == writeToRecordItem.NumericDoubleItem ? null : new NumericItem(writeToRecordItem.NumericDoubleItem.Value, new UoM(writeToRecordItem.NumericDoubleItem.Unit));
			var question = writeToRecordItem.Question;
			var answer = writeToRecordItem.Answer;

			// "No answer" is filled in only when the answer is null (not merely blank) and there
			// is no numeric value or code to record instead.
			if (question != null && answer == null && numericItem == null && writeToRecordItem.Code == null)
				answer = "No answer";

			// With a null answer the text starts with a newline, e.g. "\nPatient uploaded 2
			// attachments"; a count of 1 gives "attachment".
			if (writeToRecordItem.AttachmentCount != 0)
			{
				string plural = writeToRecordItem.AttachmentCount > 1 ? "s" : "";
				answer = $"{answer}\nPatient uploaded {writeToRecordItem.AttachmentCount} attachment{plural}";
			}

			// Unexpected write types, including None, are logged and yield null, which
			// GenerateInitialConsultationItems filters out.
			switch (writeToRecordItem.WriteToRecordType)
			{
				case FloreyCodeWriteToRecordType.Comment:
					return ConsultationItemHelper.CreateComment(answer, writeToRecordItem.Question, await _CreateCodedTerm(writeToRecordItem.Code), numericItem);
				case FloreyCodeWriteToRecordType.Examination:
					return ConsultationItemHelper.CreateExam(await _CreateCodedTerm(writeToRecordItem.Code), answer, writeToRecordItem.Question, numericItem);
				case FloreyCodeWriteToRecordType.History:
					return ConsultationItemHelper.CreateHistory(await _CreateCodedTerm(writeToRecordItem.Code), answer, writeToRecordItem.Question, numericItem);
				default:
					Log.Error("Unexpected FloreyCode WriteType: {code.WriteType}", writeToRecordItem.WriteToRecordType);
					return null;
			}
		}

		/// <summary>
		/// Maps a general code, which has no question or answer, into a bare coded entry of its
		/// write type.
		/// </summary>
		private async Task<ConsultationItem> _MapGraphCodeToConsultationItem(FloreyCode code)
		{
			switch (code.WriteType)
			{
				case FloreyCodeWriteToRecordType.Comment:
					return ConsultationItemHelper.CreateComment(answer: null, question: null, codedTerm: await _CreateCodedTerm(code.Code));
				case FloreyCodeWriteToRecordType.Examination:
					return ConsultationItemHelper.CreateExam(await _CreateCodedTerm(code.Code));
				case FloreyCodeWriteToRecordType.History:
					return ConsultationItemHelper.CreateHistory(await _CreateCodedTerm(code.Code));
				default:
					Log.Error("Unexpected FloreyCode WriteType: {code.WriteType}", code.WriteType);
					return null;
			}
		}

		/// <summary>
		/// Returns null for a null identity or when the provider returns no code; otherwise returns
		/// a term wrapping that one code.
		/// </summary>
		private async Task<CodedTerm> _CreateCodedTerm(MedicalCodeIdentity code)
		{
			if (null == code)
				return null;

			var medCode = await _medicalCodeProvider.GetMedicalCode(code);
			if( medCode == null )
				return null;
			
			return CodedTerm.Single( medCode );
		}
	}
}
