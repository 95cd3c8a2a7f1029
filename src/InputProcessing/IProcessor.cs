using System;
using System.Collections.Generic;
using System.Collections;

namespace MelnoTec.SpellSharp.InputProcessing
{
    /// <summary>
    /// AppendCurrentChar is zero, so it cannot be tested with a flag check; it is what applies when
    /// no other flag is set.
    /// </summary>
    [Flags]
    public enum ScanningActions
    {
        /// <summary>
        /// Default behavior. Append the character we're currently looking at to the scanned token.
        /// </summary>
        AppendCurrentChar = 0,

        /// <summary>
        /// Yield the token scanned up until the character we're currently looking at.
        /// </summary>
        YieldCurrentToken = 1,

        /// <summary>
        /// Do not append the character we're currently looking at to the scan token. 
        /// Means taking out this particular character out of the "stream" of text scanned token characters.
        /// </summary>
        SuppressCurrentChar = 2,

        /// <summary>
        /// The combination of <see cref="ScanningActions.YieldCurrentToken"/> and <see cref="ScanningActions.SuppressCurrentChar"/>.
        /// </summary>
        YieldCurrentTokenAndSuppressCurrentChar = YieldCurrentToken | SuppressCurrentChar
    }

    /// <summary>
    /// Returns the word tokens from a reader that need spell checking; offset defaults to 0.
    /// </summary>
    public interface IProcessor
    {
        IEnumerable<DocumentToken> EnumerateWordTokensToSpellCheck(DocumentReader reader, int offset = 0);
    }
}
