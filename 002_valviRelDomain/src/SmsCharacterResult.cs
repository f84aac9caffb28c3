using System.Collections.Generic;
using System.Text;

namespace valviRel.Domain
{
    /// <summary>
    /// Size of a text as an SMS: typographic characters are first replaced by their GSM 03.38
    /// equivalents, then any character still outside the GSM alphabet makes the whole message
    /// Unicode (UCS-2), which shortens each fragment.
    /// </summary>
    public class SmsCharacterResult
    {
        // GSM 03.38 default alphabet: one septet per character.
        private const string _gsmBasic =
            "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?" +
            "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";

        // GSM 03.38 extension table: an escape septet plus one, so two septets per character.
        private const string _gsmExtended = "\f^{}\\[~]|€";

        private static readonly Dictionary<char, string> _gsmReplacements = new Dictionary<char, string>
        {
            ['\u2018'] = "'", ['\u2019'] = "'", ['\u201A'] = "'", ['\u2032'] = "'",
            ['\u201C'] = "\"", ['\u201D'] = "\"", ['\u201E'] = "\"", ['\u2033'] = "\"",
            ['\u2013'] = "-", ['\u2014'] = "-", ['\u2212'] = "-", ['\u2022'] = "-",
            ['\u2026'] = "...",
            ['\u00A0'] = " ", ['\t'] = " ",
        };

        private const int _gsmSingleLimit = 160;
        private const int _gsmFragmentSize = 153;
        private const int _unicodeSingleLimit = 70;
        private const int _unicodeFragmentSize = 67;

        private SmsCharacterResult(int characterCount, bool usingUnicode)
        {
            CharacterCount = characterCount;
            UsingUnicode = usingUnicode;
        }

        /// <summary>
        /// Septets for a GSM message (extension characters count two), UTF-16 units for Unicode.
        /// </summary>
        public int CharacterCount { get; }

        public bool UsingUnicode { get; }

        public static SmsCharacterResult WithGsmSanitisation(string message)
        {
            var sanitised = new StringBuilder();
            foreach (var c in message ?? string.Empty)
            {
                if (_gsmReplacements.TryGetValue(c, out var replacement))
                    sanitised.Append(replacement);
                else
                    sanitised.Append(c);
            }

            var text = sanitised.ToString();
            var septets = 0;
            foreach (var c in text)
            {
                if (_gsmBasic.IndexOf(c) >= 0)
                    septets += 1;
                else if (_gsmExtended.IndexOf(c) >= 0)
                    septets += 2;
                else
                    return new SmsCharacterResult(text.Length, usingUnicode: true);
            }

            return new SmsCharacterResult(septets, usingUnicode: false);
        }

        /// <summary>
        /// A message within the single-SMS limit is one fragment; a longer one is split into
        /// fragments that each lose room to the concatenation header.
        /// </summary>
        public int CalculateFragments()
        {
            var singleLimit = UsingUnicode ? _unicodeSingleLimit : _gsmSingleLimit;
            var fragmentSize = UsingUnicode ? _unicodeFragmentSize : _gsmFragmentSize;

            return CharacterCount <= singleLimit
                ? 1
                : (CharacterCount + fragmentSize - 1) / fragmentSize;
        }
    }
}
