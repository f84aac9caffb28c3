using Valvirel.Library.Extensions;
using Xunit;

namespace valviRel.Tests
{
    public class LibraryExtensionsTests
    {
        [Fact]
        public void PostCodeIsNormalisedAndBadOneRefusedWithItsShapeOnly()
        {
            Assert.Equal("EH1 1AA", UkPostCodeHelper.NormalizePostCode(" eh11aa ").Result);
            var bad = UkPostCodeHelper.NormalizePostCode("12345X");
            Assert.False(bad.Success);
            Assert.Contains("NNNNNA", bad.Error);
        }
    }
}
