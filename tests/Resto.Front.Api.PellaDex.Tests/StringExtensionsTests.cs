/*
 * Checks GetCode: a URL gives its last path segment, a bare barcode or empty text gives empty, and
 * null stays null.
 */
using Resto.Front.Api.PellaDex.Extensions;
using Xunit;

namespace Resto.Front.Api.PellaDex.Tests
{
    public class StringExtensionsTests
    {
        [Theory]
        [InlineData("https://pelladex.example/qr/QR-100", "QR-100")]
        [InlineData("4601234567890", "")]
        [InlineData("", "")]
        [InlineData(null, null)]
        public void GetCodeKeepsTheLastSegmentOfAServiceText(string text, string code)
        {
            Assert.Equal(code, text.GetCode());
        }
    }
}
