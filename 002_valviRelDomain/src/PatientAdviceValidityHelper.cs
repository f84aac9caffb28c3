/*
 * Works out the SMS character count display and whether the message is over the limit. Non-SMS
 * delivery always gets no display strings and a valid result. SMS text is counted after GSM
 * sanitisation, and the same count feeds both the display and the over-limit check.
 */
using valviRel.Shared.Classes;
using valviRel.Desktop.Shared.MessageValidation;

namespace valviRel.Domain
{
    internal static class PatientAdviceValidityHelper
    {
        public static MessageValidations<MessageValidity> GetCharacterCountValidation(
            string generatedMsg,
            PatientAdviceMessageDelivery delivery, int messageCharacterLimit) {
            var (characterDisplayString, characterCalloutDisplayString) =
                _GetCharacterCountDisplayString(messageCharacterLimit, generatedMsg, delivery);

            var characterCountResult =
                new MessageValidations<MessageValidity>(characterDisplayString,
                    characterCalloutDisplayString);

            characterCountResult.Add(_GetCharacterCountValidity(delivery, messageCharacterLimit, generatedMsg));
            return characterCountResult;
        }

        private static MessageValidity _GetCharacterCountValidity(
            PatientAdviceMessageDelivery delivery,
            int messageCharacterLimit,
            string generatedMsg) {
            if (delivery != PatientAdviceMessageDelivery.Sms) {
                return new MessageValidity(MessageValidityType.Valid, null);
            }

            // Item1 is the count minus the limit, so it is positive only when the message is over
            // the limit. A count of 170 with a limit of 160 gives 10 and TooManyLetters; a count
            // of 160 gives 0 and Valid.
            var remainingCharCount = _GetCharacterDetails(_GetCharacterResult(generatedMsg),
                messageCharacterLimit).Item1;
            if (remainingCharCount <= 0) {
                return new MessageValidity(MessageValidityType.Valid, null);
            }

            return new MessageValidity(MessageValidityType.TooManyLetters, null);
        }

        private static (string, string) _GetCharacterCountDisplayString(int messageCharacterLimit, string generatedMsg,
            PatientAdviceMessageDelivery delivery) {
            if (delivery != PatientAdviceMessageDelivery.Sms) {
                return (null, null);
            }

            var characterResult = _GetCharacterResult(generatedMsg);

            // For a count of 120, a limit of 160 and a fragment count of 1, this gives "120/160 (1
            // fragment)" and "Message cost: 1 fragment". Any other fragment count uses the word
            // "fragments".
            var fragmentCount = characterResult.CalculateFragments();
            var basicDisplayString = string.Format("{0}/{1}", characterResult.CharacterCount, messageCharacterLimit);
            string extraCalloutDisplayText = null;
            var fragmentString = fragmentCount == 1 ? "fragment" : "fragments";

            var finalText = basicDisplayString + string.Format(" ({0} {1})", fragmentCount, fragmentString);
            extraCalloutDisplayText = string.Format("Message cost: {0} {1}", fragmentCount, fragmentString);

            return (finalText, extraCalloutDisplayText);
        }

        private static SmsCharacterResult _GetCharacterResult(string generatedMsg) {
            return SmsCharacterResult.WithGsmSanitisation(generatedMsg);
        }

        /// <summary>
        /// Returns the overshoot and the raw count; callers read only the overshoot.
        /// </summary>
        private static (int, int) _GetCharacterDetails(SmsCharacterResult result, int messageCharacterLimit) {
            var charCount = result.CharacterCount;

            return (charCount - messageCharacterLimit, charCount);
        }
    }
}
