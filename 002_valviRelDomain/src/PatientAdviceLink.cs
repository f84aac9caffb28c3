/*
 * A named link and its address, held as an immutable pair.
 */
namespace valviRel.Domain
{
    public class PatientAdviceLink
    {
        public PatientAdviceLink(
            string name,
            string url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; }
        public string Url { get; }
    }
}
