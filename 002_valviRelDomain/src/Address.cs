/*
 * Holds an immutable postal address of five free-text parts. Empty is one shared instance with
 * every part null, so readers must expect null on any property.
 */
namespace valviRel.Domain
{
    public class Address
    {
        public static Address Empty { get; } = new Address(null, null, null, null, null);
        public Address(string addressOne, string addressTwo, string town, string county, string postCode)
        {
            AddressOne = addressOne;
            AddressTwo = addressTwo;
            Town = town;
            County = county;
            PostCode = postCode;
        }

        public string AddressOne { get; }
        public string AddressTwo { get; }
        public string Town { get; }
        public string County { get; }
        public string PostCode { get; }
    }
}
