/*
 * Validates UK mobile numbers and normalises them to "+447" followed by nine digits.
 * SanitiseUkMobileNumber is the core: it rejects empty or letter-bearing input, keeps only digits,
 * chooses the expected prefix from the digit count, swaps that prefix for +447, and checks the
 * result against a pattern. The other public methods build on it to report validity as a bool or
 * Result, compare two numbers by their normalised form, parse one into a long, and pair a request
 * number with a demographic number to decide whether an override number applies.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using Serilog;

namespace Valvirel.Library.Extensions
{
    public static class MobileNumberHelper
    {
        public const string InvalidMobileNumberError = "Please enter a valid UK mobile number";

        public static bool IsValidUkMobileNumber(this string rawNumber)
        {
            // Valid exactly when SanitiseUkMobileNumber succeeds; the failure reason is dropped.
            WrappedResult<String> result = SanitiseUkMobileNumber(rawNumber);
            return result.Success;
        }

        public static Result GetUkMobileNumberValidity(string rawNumber)
        {
            WrappedResult<String> sanitisedNumberResult = SanitiseUkMobileNumber(rawNumber);
            
            if (!sanitisedNumberResult.Success)
            {
                // Passes on the sanitiser's error text and helper text as the failure.
                return Result.Fail(sanitisedNumberResult.Error, sanitisedNumberResult.HelperText);
            }
                
            return Result.Succeed();
        }

        public static bool IsNA(this string number)
        {
            // Compared after ToLower, so "N/A" and "n/a" both count, and null gives false.
            return number?.ToLower().Equals("n/a") ?? false;
        }

        /// <summary>
        /// Strips non-numeric characters from a UK mobile number and normalises it to the +447 format.
        /// </summary>
        /// <param name="rawNumber">Mobile number to whose components to filter and validate.</param>
        /// <returns>The sanitised mobile number, or a failure if it is not a valid UK mobile number</returns>
        public static WrappedResult<string> SanitiseUkMobileNumber(string rawNumber)
        {
            // Empty input fails before any character checks.
            if (rawNumber.IsNullOrEmpty())
            {
                return WrappedResult.Fail<string>("Empty number", null);
            }

            // Check for letters before removing them
            if (rawNumber.Any(char.IsLetter))
            {
                return WrappedResult.Fail<string>("Number contains letters", null);
            }
            
            // Spaces, brackets, dashes and '+' are dropped; each remaining digit, including
            // non-ASCII Unicode digits, is mapped to its ASCII form through its numeric value.
            var numericOnly = rawNumber.Where(char.IsNumber).Select(x => (char) ('0' + char.GetNumericValue(x)));
            var filtered = StringExtensions.CreateString(numericOnly);

            var length = filtered.Length;
            // The digit count chooses the prefix that must be present: "+44 7123 456789" gives
            // "447123456789", 12 digits, prefix "447", result "+447123456789"; "07123 456789"
            // gives 11 digits with prefix "07". Each length leaves nine digits after its prefix,
            // so every success is 13 characters.
            return length switch
            {
                10 => _ReplaceStartValidate(filtered, "7"),
                11 => _ReplaceStartValidate(filtered, "07"),
                12 => _ReplaceStartValidate(filtered, "447"),
                13 => _ReplaceStartValidate(filtered, "4407"),
                14 => _ReplaceStartValidate(filtered, "00447"),
                15 => _ReplaceStartValidate(filtered, "004407"),
                _ => WrappedResult.Fail<string>("Invalid mobile number length", null)
            };
        }

        public static bool TrySanitiseUkMobileNumbers(
            string mobileNumber,
            string demographicMobileNumber,
            [NotNullWhen(true)] out (string sanitisedMobile, string overrideMobileNumber, bool containsOverrideMobileNumber)? result,
            ILogger logger)
        {
            // Cleared first so that every false return leaves result null.
            result = null;
            var sanitisedRequestMobileResult = SanitiseUkMobileNumber(mobileNumber);
            if (!sanitisedRequestMobileResult.Success)
            {
                // Only an invalid request number makes this return false; it is logged at Error
                // through the supplied logger.
                logger.Error("Mobile number {mobileNumber} is invalid", mobileNumber);
                return false;
            }

            // An invalid demographic number does not fail this method; it gives no override, as
            // set in _GetOverrideNumber.
            var overrideMobile = _GetOverrideNumber(sanitisedRequestMobileResult.Result, demographicMobileNumber);
            result = (sanitisedRequestMobileResult.Result, overrideMobile.overrideMobileNumber, overrideMobile.isOverrideMobilePresent);
            return true;
        }

        public static bool ConsiderEqual(string number1, string number2)
        {
            // If they are identical, they are identical
            if (number1 == number2)
                return true;

            // Else if they are valid, compare caste by case
            WrappedResult<string> sanitise1 = SanitiseUkMobileNumber(number1);
            WrappedResult<string> sanitise2 = SanitiseUkMobileNumber(number2);

            return sanitise1.Success && sanitise2.Success
                                     && sanitise1.Result == sanitise2.Result;
        }

        [return: NotNullIfNotNull("number")]
        public static string Obfuscate(string number)
        {
            return number.RedactUpTo(3);
        }

        private static WrappedResult<string> _ReplaceStartValidate(string number, string startString)
        {
            if (!number.StartsWith(startString))
            {
                return WrappedResult.Fail<string>("Mobile number starts with unexpected characters", null);
            }
            
            // The prefix always ends in 7, so swapping it for "+447" keeps the remaining nine
            // digits unchanged.
            var replaced = "+447" + number.Substring(startString.Length);
            // A normalised number matches the first branch, "+44" then groups of four, three and
            // three digits, e.g. +44 7123 456 789.
            bool isValid = Regex.Match(replaced,
                "^(((\\+44\\s?\\d{4}|\\(?0\\d{4}\\)?)\\s?\\d{3}\\s?\\d{3})|((\\+44\\s?\\d{3}|\\(?0\\d{3}\\)?)\\s?\\d{3}\\s?\\d{4})|((\\+44\\s?\\d{2}|\\(?0\\d{2}\\)?)\\s?\\d{4}\\s?\\d{4}))(\\s?\\#(\\d{4}|\\d{3}))?$",
                RegexOptions.IgnoreCase).Success;

            if (!isValid)
            {
                return WrappedResult.Fail<string>("Sanitized Mobile Number doesn't not match regex", null);
            }
            
            return WrappedResult.Create<string>(replaced);
        }

        public static long? TryParseLong(string mobileNumber)
        {
            var sanitiseResult = SanitiseUkMobileNumber(mobileNumber);
            if (!sanitiseResult.Success) return null;
            // The leading '+' is removed before parsing, so "+447123456789" becomes 447123456789;
            // invalid numbers give null without a parse attempt.
            return ParseValueExtensions.TryParseLong(sanitiseResult.Result.TrimStart('+'));
        }
        
        private static (string overrideMobileNumber, bool isOverrideMobilePresent) _GetOverrideNumber(
            string requestMobileNumber,
            string demographicMobileNumber)
        {
            // With no demographic number the request number is compared with null, so it comes
            // back as an override.
            if (demographicMobileNumber.IsNullOrEmpty())
            {
                return GetOverrideNumber(requestMobileNumber, null);
            }
                
            // The demographic number is normalised first so different spellings of the same number
            // count as equal to the request number.
            var sanitisedDemographicMobileResult = SanitiseUkMobileNumber(demographicMobileNumber);
            if (!sanitisedDemographicMobileResult.Success)
            {
                // Logs through the static Log rather than the logger passed to
                // TrySanitiseUkMobileNumbers, and returns no override.
                Log.Error("Cannot update patient demographic mobile number {mobileNumber} is invalid", demographicMobileNumber);
                return (null, false);
            }

            return GetOverrideNumber(requestMobileNumber, sanitisedDemographicMobileResult.Result);
        }

        internal static (string overrideMobileNumber, bool isOverrideMobilePresent) GetOverrideNumber(string requestMobileNumber, string demographicsMobileNumber)
        {
            // The plain string comparison is exact, so equal normalised numbers mean no override,
            // and otherwise the request number becomes the override.
            if (requestMobileNumber == demographicsMobileNumber)
            {
                return (null, false);
            }
            else
            {
                return (requestMobileNumber, true);
            }
        }
    }
}
