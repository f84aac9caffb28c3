/*
 * Turns templates and patient details into message text. The template methods end in
 * _RenderWithGreeting, which picks a greeting from the patient's age and name fields and places it
 * above the trimmed body; scheduled templates first replace the today's-date token. The exception
 * is a blank custom body, which logs an error and returns an empty string. Missing name fields
 * become visible placeholders wrapped in five asterisks, and IsTemplateComplete checks finished
 * text for any that remain. The class holds no state besides two tokens, so calls need no
 * particular order.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.Constants;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.Domain
{
    public static class MessageRenderer
    {
        /// <summary>
        /// Marks both ends of an unfilled field, for example "*****PATIENT NAME*****".
        /// IsTemplateComplete searches for this token.
        /// </summary>
        private const string _fieldToken = "*****";
        private static readonly string _todaysDatePlaceholder = MessageTemplateTokens.TodaysDate;


        public static string RenderSections(
            params string[] sections
        )
        {
            // Null or empty sections are dropped before joining, so a missing part adds no extra
            // newline. Whitespace-only sections are kept.
            return sections.WhereNot(x => x.IsNullOrEmpty()).ToJoinedWithNewline();
        }


        #region Templates

        public static string RenderLocalTemplate(
            LocalMessageTemplate messageTemplate,
            MessageTemplatePatient patient
        )
        {
            var type = messageTemplate.Type;
            switch (type)
            {
                case LocalMessageTemplate.LocalMessageTemplateType.NoTemplate:
                    return WithGreeting(messageTemplate.Body);
                default:
                    // Any other type, including None, throws. The local function declared below
                    // the switch is still in scope inside it.
                    throw new ArgumentOutOfRangeException("messageTemplateType", type, null);
            }
            
            string WithGreeting(string body) => _RenderWithGreeting(body, patient);
        }

        public static string RenderCustomTemplate(
            CustomMessageTemplate messageTemplate,
            MessageTemplatePatient patient
        )
        {
            return RenderCustomTemplate(messageTemplate.Body, patient);
        }

        public static string RenderCustomTemplate(
            string body,
            MessageTemplatePatient patient
        )
        {
            // Here whitespace-only bodies count as empty, unlike in RenderSections, which keeps
            // them.
            if (body.IsNullEmptyOrWhiteSpace())
            {
                Log.Error("Expected non-empty custom message template body");
                return string.Empty;
            }

            return _RenderWithGreeting(body, patient);
        }

        public static string RenderScheduledMessageTemplate(
            ScheduledMessageTemplate messageTemplate,
            MessageTemplatePatient patient,
            DateTime today
        )
        {
            // A blank body still yields a greeting with an empty section under it, rather than the
            // empty string RenderCustomTemplate returns. Otherwise the date token is replaced
            // before the greeting is added.
            return messageTemplate.Body.IsNullEmptyOrWhiteSpace()
                ? _RenderWithGreeting("\n", patient)
                : _RenderWithGreetingAndSignOffAndToday(messageTemplate.Body, patient, today);
        }

        #endregion

        /// <summary>
        /// Any run of five asterisks counts as an unfilled field, so a body containing one for
        /// another reason is also reported as incomplete.
        /// </summary>
        public static bool IsTemplateComplete(
            string messageBody
        ) => !messageBody.Contains(_fieldToken);

        public static string RenderField(
            string fieldName,
            string fieldValue = ""
        )
        {
            // Whitespace-only values count as missing. For example, RenderField("Patient Name", "
            // ") returns "*****PATIENT NAME*****".
            return fieldValue.IsNullEmptyOrWhiteSpace() ? _RenderPlaceholder(fieldName) : fieldValue;
        }

        public static string RenderGreeting(
            int? age,
            string title,
            string firstName,
            string lastName,
            bool renderPlaceholder = true
        )
        {
            // Both thresholds come from SmsConstants. At or below the child threshold, the
            // greeting addresses a parent or guardian; below the tone threshold it is informal;
            // otherwise it is formal. A null age makes both lifted comparisons false, so it falls
            // through to the formal greeting.
            if (age <= SmsConstants.ChildGreetingThresholdAgeYears)
            {
                return _RenderChildGreeting(firstName, renderPlaceholder);
            }

            if (age < SmsConstants.GreetingToneThresholdAgeYears)
            {
                return _RenderInformalGreeting(firstName, renderPlaceholder);
            }

            return _RenderFormalGreeting(title, firstName, lastName, renderPlaceholder);
        }

        /// <summary>
        /// renderPlaceholder keeps its default of true, so missing names always become tokens here.
        /// </summary>
        public static string RenderGreetingForPatient(
            MessageTemplatePatient patient
        ) =>
            RenderGreeting(
                patient.AgeInYears,
                patient.Title,
                patient.FirstName,
                patient.LastName
            );

        #region Private methods

        private static string _RenderChildGreeting(
            string patientFirstName,
            bool renderPlaceholder
        )
        {
            // The name is dropped only when it is missing and placeholders are off. With
            // placeholders on, a missing name becomes the token.
            if (patientFirstName.IsNullEmptyOrWhiteSpace() && !renderPlaceholder)
            {
                return "Hi,";
            }

            return $"Dear parent/guardian of {RenderField("Patient Name", patientFirstName)},";
        }

        private static string _RenderInformalGreeting(
            string patientFirstName,
            bool renderPlaceholder
        )
        {
            string greeting = "Hi";
            if (patientFirstName.IsNullEmptyOrWhiteSpace() && !renderPlaceholder)
            {
                return $"{greeting},";
            }

            return $"{greeting} {RenderField("Patient Name", patientFirstName)},";
        }

        private static string _RenderFormalGreeting(
            string patientTitle,
            string patientFirstName,
            string patientLastName,
            bool renderPlaceholder
        )
        {
            string greeting = "Dear";
            // Title plus surname is preferred, for example "Dear Dr Smith,". Both were checked
            // non-blank, so RenderField returns them unchanged.
            if (!patientTitle.IsNullEmptyOrWhiteSpace() && !patientLastName.IsNullEmptyOrWhiteSpace())
            {
                return $"{greeting} {RenderField("Patient Title", patientTitle)} {RenderField("Patient Name", patientLastName)},";
            }

            // With every name part blank and placeholders off, the greeting is "Hi,". Otherwise it
            // uses the first name. For example, a title with no surname gives "Dear Sam,", or
            // "Dear *****PATIENT NAME*****," when the first name is blank as well.
            if (patientTitle.IsNullEmptyOrWhiteSpace() && patientFirstName.IsNullEmptyOrWhiteSpace() &&
                patientLastName.IsNullEmptyOrWhiteSpace() && !renderPlaceholder)
            {
                return $"Hi,";
            }

            return $"{greeting} {RenderField("Patient Name", patientFirstName)},";
        }

        private static string _RenderWithGreetingAndSignOffAndToday(
            string body,
            MessageTemplatePatient patient,
            DateTime today
        )
        {
            // Every occurrence of the token is replaced with today's date as formatted by
            // ToLongDateWithDaySuffix.
            var bodyWithTodaysDate = body.Replace(_todaysDatePlaceholder, today.ToLongDateWithDaySuffix());
            return _RenderWithGreeting(bodyWithTodaysDate, patient);
        }

        private static string _RenderWithGreeting(
            string body,
            MessageTemplatePatient patient
        )
        {
            // The body's leading whitespace is removed and one newline is added before it. After
            // the newline join, this leaves one blank line between greeting and body, however the
            // body started.
            return RenderSections(RenderGreetingForPatient(patient), "\n" + body.TrimStart());
        }

        private static string _RenderPlaceholder(
            string fieldName
        )
        {
            return _fieldToken + fieldName.ToUpper() + _fieldToken;
        }

        #endregion
    }
}
