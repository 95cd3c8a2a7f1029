/*
 * Checks that the T-SQL processor keeps the words of line and block comments, bracketed and plain
 * names and N strings, splitting it''s at the doubled quote, while keywords, numbers and the hex
 * literal give none.
 */
using MelnoTec.SpellSharp.InputProcessing;
using Xunit;

namespace MelnoTec.SpellSharp.Tests
{
    public class TSqlProcessorTests
    {
        [Fact]
        public void SelectsTheWordsOfCommentsNamesAndStringsButNoKeyword()
        {
            const string text = "-- Loads the custmer ordrs\r\n" +
                                "SELECT [Custmer Nme], Totl /* blok\n   comnt */\n" +
                                "from Ordrs where Stat = N'it''s shiped' AND Qty > 0x1F";

            Assert.Equal("Loads the custmer ordrs Custmer Nme Totl blok comnt Ordrs Stat it s shiped Qty",
                ProcessorTests.Words(ProcessorType.TSql, text));
        }
    }
}
