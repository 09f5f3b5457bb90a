/*
 * Checks that a culture with no translation of its own falls back to the neutral strings, where
 * "Send" reads "Send".
 */
using System.Globalization;
using cer_dialog.strings;
using Xunit;

namespace tests
{
    public class TranslationSourceTests
    {
        [Fact]
        public void CultureWithNoTranslationReadsTheEnglishText()
        {
            TranslationSource.Instance.CurrentCulture = new CultureInfo(1041);

            Assert.Equal("Send", TranslationSource.Instance["Send"]);
        }
    }
}
