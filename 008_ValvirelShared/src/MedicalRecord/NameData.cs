/*
 * Holds a name as a usual segment and a nickname segment, each split into prefix, given and family
 * parts. It is built either from the principal system's flat fields or from server name entries,
 * and display properties read the segments with fallbacks. ContactDetails picks phone numbers and
 * an email address out of its stored fields.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    public class NameData
    {
        public static NameData Empty { get; } = new NameData(NameDataSegment.Empty, NameDataSegment.Empty);

        /// <summary>
        /// A null title or surname gives an empty part, but an empty string is kept as one empty
        /// entry. First names are trimmed and split on whitespace, and null entries are dropped. A
        /// blank calling name leaves the nickname with no given name.
        /// </summary>
        public static NameData CreateFromPrincipalSystem(string title, string firstNames, string surname, string callingName) => new NameData(
            new NameDataSegment(_ToArray(title), _ToArray(firstNames.TrimSafe()?.SplitOnWhitespace()), _ToArray(surname)),
            new NameDataSegment(ImmutableArray<string>.Empty, _ToArray(callingName.IsNullEmptyOrWhiteSpace() ? null : callingName), ImmutableArray<string>.Empty)
            );

        /// <summary>
        /// Takes the first entry marked Usual and the first marked Nickname; a null list, or no
        /// such entry, gives an empty segment.
        /// </summary>
        public static NameData CreateFromServer(ImmutableArray<PatientName>? names) => CreateFromServer(
            names?.FirstOrDefault(x=> x.Use == PatientNameUse.Usual),
            names?.FirstOrDefault(x => x.Use == PatientNameUse.Nickname)
            );

        public static NameData CreateFromServer(PatientName usualName, PatientName nickName) => new NameData(Convert(usualName), Convert(nickName));

        public NameData(NameDataSegment usual, NameDataSegment nickname)
        {
            Usual = usual;
            Nickname = nickname;
        }

        public NameDataSegment Usual { get; }
        public NameDataSegment Nickname { get; }        

        public string Title => (Usual.Prefix).FirstOrDefault();
        public string FirstNames => Usual.Given.ToSeperatedString(" ");
        public string Surname => (Usual.Family).FirstOrDefault();
        /// <summary>
        /// Falls back from the nickname's first given name to the usual first given name, then to
        /// an empty string.
        /// </summary>
        public string CallingName => Nickname.Given.FirstOrDefault() ?? Usual.Given.FirstOrDefault() ?? string.Empty;
        /// <summary>
        /// Upper-cases the surname and adds a comma and space before FirstNames. Surname "ab" with
        /// FirstNames "c d" gives "AB, c d", while a blank surname gives "c d" alone.
        /// </summary>
        public string FullName => (Surname.IsNullEmptyOrWhiteSpace() ? "" : Surname.ToUpper() + ", ") + FirstNames;

        /// <summary>
        /// Compares title, first names and surname with case-sensitive string equality and ignores
        /// the nickname; a null argument does not match.
        /// </summary>
        public bool IsSameName(NameData other)
        {
            if(other == null)
            {
                return false;
            }
            return Title == other.Title
                   && FirstNames == other.FirstNames
                   && Surname == other.Surname;
        }

        private static ImmutableArray<string> _ToArray(string name) => name == null
            ? ImmutableArray<string>.Empty
            : ImmutableArray.Create(name);

        private static ImmutableArray<string> _ToArray(string[] names) => names == null
            ? ImmutableArray<string>.Empty
            : names.FilterNotNullImmutableArray();

        /// <summary>
        /// A null name gives NameDataSegment.Empty, and each null part becomes an empty array.
        /// </summary>
        internal static NameDataSegment Convert(PatientName dto) => dto == null
            ? NameDataSegment.Empty
            : new NameDataSegment(dto.Prefix ?? ImmutableArray<string>.Empty, dto.Given ?? ImmutableArray<string>.Empty, dto.Family ?? ImmutableArray<string>.Empty);
    }

    public class NameDataSegment
    {
        public static NameDataSegment Empty { get; } = new NameDataSegment(ImmutableArray<string>.Empty, ImmutableArray<string>.Empty, ImmutableArray<string>.Empty);

        public NameDataSegment(ImmutableArray<string> prefix, ImmutableArray<string> given, ImmutableArray<string> family)
        {
            Prefix = prefix;
            Given = given;
            Family = family;
        }

        public ImmutableArray<string> Prefix { get; }
        public ImmutableArray<string> Given { get; }
        public ImmutableArray<string> Family { get; }
    }

    public class ContactDetails
    {
        public static ContactDetails Empty { get; } = new ContactDetails(String.Empty, String.Empty, String.Empty, String.Empty, string.Empty);
        public ContactDetails(string email, string mobileTelephone, string homeTelephone, string workTelephone, string address)
        {
            Email = email;
            MobileTelephone = mobileTelephone;
            HomeTelephone = homeTelephone;
            WorkTelephone = workTelephone;
            Address = address;
        }

        public string Email { get; }
        public string MobileTelephone { get; }
        public string HomeTelephone { get; }
        public string WorkTelephone { get; }
        public string Address { get; }

        /// <summary>
        /// Prefers the first valid UK mobile number, else the first stored number of any kind; the
        /// result is null when none are stored. An empty mobile, a work number and a valid mobile
        /// in home give the home value.
        /// </summary>
        public string GetPhoneNumber() => _GetAllNumbers().FirstOrDefault( MobileNumberHelper.IsValidUkMobileNumber ) ?? _GetAllNumbers().FirstOrDefault();

        public string GetMobilePhoneNumber() => _GetAllNumbers().FirstOrDefault( MobileNumberHelper.IsValidUkMobileNumber );

        /// <summary>
        /// This can return the MobileTelephone value itself if that value fails the UK mobile
        /// check.
        /// </summary>
        public string GetNonMobileNumber() => _GetAllNumbers().FirstOrDefault( ( x ) => !MobileNumberHelper.IsValidUkMobileNumber( x ) );
        public string GetEmailAddress() => EmailHelper.IsValidEmailAddress(Email) ? Email : null;

        /// <summary>
        /// The order is mobile, work, home, skipping null or empty values; the getters above return
        /// the first match in this order.
        /// </summary>
        private ImmutableArray<string> _GetAllNumbers() =>
            new[] { MobileTelephone, WorkTelephone, HomeTelephone }
                .FilterToImmutableArray(x => !x.IsNullOrEmpty());
    }
}
