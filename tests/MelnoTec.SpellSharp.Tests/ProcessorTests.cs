/*
 * Checks the word splitting of the processors that ProcessorFactory creates. Every token must sit
 * at its Start and Length in the input, and each processor type yields its expected words.
 * Underscores and digits split .NET names and vanish, and a token's Position gives a 1-based line
 * and column.
 */
using System.IO;
using System.Linq;
using MelnoTec.SpellSharp.InputProcessing;
using Xunit;

namespace MelnoTec.SpellSharp.Tests
{
    public class ProcessorTests
    {
        /// <summary>
        /// Runs the processor as the tagger does and checks that every word's Start and Length
        /// point at the word in the input; returns the words joined by spaces.
        /// </summary>
        internal static string Words(ProcessorType processorType, string text)
        {
            var tokens = ProcessorFactory.Create(processorType)
                .EnumerateWordTokensToSpellCheck(new DocumentReader(new StringReader(text)))
                .ToList();

            foreach (var token in tokens)
            {
                // Start is an offset into the whole text, not the line, so words on later lines
                // are checked at their absolute offsets.
                Assert.Equal(token.Text, text.Substring(token.Start, token.Length));
            }

            return string.Join(" ", tokens.Select(token => token.Text));
        }

        [Theory]
        [InlineData(ProcessorType.CSharp,
            "namespace Shiping\n{\n    // A coment\n    class OrdrBook\n    {\n        string titel = \"helo wrld\";\n    }\n}\n",
            "Shiping A coment Ordr Book titel helo wrld")]
        [InlineData(ProcessorType.Text, "Helo wrld,\r\nsecnd lne.", "Helo wrld secnd lne")]
        [InlineData(ProcessorType.XmlFragment, "<p>Frst</p>\n<b class=\"x\">secnd</b> thrd", "Frst secnd thrd")]
        [InlineData(ProcessorType.DotNetNaming, "XMLReader\nmySystem", "XML Reader my System")]
        [InlineData(ProcessorType.Unknown, "Helo wrld\nsecnd lne", "")]
        public void SplitsInputIntoWords(ProcessorType processorType, string text, string expectedWords)
        {
            // Text drops the comma and full stop, XmlFragment keeps element text but not tags or
            // attribute values, DotNetNaming ends a capital run before the capital that starts a
            // word, and Unknown gives no words.
            Assert.Equal(expectedWords, Words(processorType, text));
        }

        [Fact]
        public void DropsTheCharactersThatSplitDotNetNames()
        {
            Assert.Equal("count my value item name a b", Words(ProcessorType.DotNetNaming, "_count my_value item2name a12b"));
            Assert.Equal("MAX VALUE HTTP", Words(ProcessorType.DotNetNaming, "MAX_VALUE HTTP2"));
            Assert.Equal("Cls count", Words(ProcessorType.CSharp, "class Cls { private int _count; }"));
        }

        [Theory]
        [InlineData(ProcessorType.Text, "Helo wrld", 6)]
        [InlineData(ProcessorType.XmlFragment, "<a>Helo</a>", 4)]
        [InlineData(ProcessorType.CSharp, "/* multi", 4)]
        public void GivesTheColumnOfAWordFoundByASubProcessor(ProcessorType processorType, string text, int column)
        {
            var last = ProcessorFactory.Create(processorType)
                .EnumerateWordTokensToSpellCheck(new DocumentReader(new StringReader("\n" + text)))
                .Last();

            Assert.Equal(new DocumentPosition(2, column), last.Position);
        }
    }
}
