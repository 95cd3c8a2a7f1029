using System;

namespace MelnoTec.SpellSharp.InputProcessing
{
    /// <summary>
    /// Represents a word token (or simply word) that is found in a text document.
    /// </summary>
    /// <remarks>
    /// Tokens are normally produced by the EnumerateWordTokensToSpellCheck() method of processors, which however skip all tokens other then words.
    /// </remarks>
    public class DocumentToken
    {
        /// <summary>
        /// Gets the word.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Gets the (zero-based) index into the text buffer where the word begins.
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        /// Gets the number of UTF-16 code units in the word.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Gets the position within the text document where the word begins.
        /// </summary>
        /// <seealso cref="P:Token.Length" />
        public DocumentPosition Position { get; private set; }

        /// <summary>
        /// Text must be non-empty; Start and Length are not checked, so a caller may pass a Length
        /// that differs from Text.Length when scanned characters were suppressed.
        /// </summary>
        public DocumentToken(string text, int start, int length, DocumentPosition position)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentNullException("text");
            }

            this.Text = text;
            this.Start = start;
            this.Length = length;
            this.Position = position;
        }
    }
}
