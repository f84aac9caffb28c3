/*
 * Pairs a title with an image source string, both fixed at construction and read-only afterwards.
 */
namespace valviRel.ServiceLayer.Entities
{
    public class SummaryData
    {
        public SummaryData(string title, string imageSource)
        {
            Title = title;
            ImageSource = imageSource;
        }

        public string Title { get; }
        public string ImageSource { get; }
    }
}
