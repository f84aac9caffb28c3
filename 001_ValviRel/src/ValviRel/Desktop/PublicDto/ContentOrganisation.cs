/*
 * Mutable holder for an organisation's optional numeric id, its name and its national code.
 */
namespace Valvirel.Desktop.PublicDto
{
    public class ContentOrganisation {
        public int? Id { get; set; }
        public string Name  { get; set; }
        public string NationalCode { get; set; }
    }
}
