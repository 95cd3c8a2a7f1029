/*
 * Checks the Hunspell Library against its dictionary: a correct word passes, a misspelling fails
 * and is offered the right word, and an empty or null word throws ArgumentNullException.
 */
using System;
using System.Linq;
using MelnoTec.SpellSharp.Hunspell;
using Xunit;

namespace MelnoTec.SpellSharp.Tests
{
    public class HunspellLibraryTests
    {
        [Fact]
        public void ChecksWordsAndSuggestsCorrections()
        {
            Assert.True(Library.IsSpelledCorrect("spelling"));
            Assert.False(Library.IsSpelledCorrect("speling"));
            Assert.Contains("spelling", Library.DetermineSuggestions("speling"));
        }

        [Fact]
        public void RejectsAnEmptyWord()
        {
            Assert.Throws<ArgumentNullException>(() => Library.IsSpelledCorrect(""));
            Assert.Throws<ArgumentNullException>(() => Library.DetermineSuggestions(null));
        }
    }
}
