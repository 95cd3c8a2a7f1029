/*
 * Processor that yields no tokens whatever the reader and offset, so nothing from it gets
 * spell-checked.
 */
using System.Collections.Generic;

namespace MelnoTec.SpellSharp.InputProcessing.Processors
{
    public class NullProcessor : IProcessor
    {
        public IEnumerable<DocumentToken> EnumerateWordTokensToSpellCheck(DocumentReader reader, int offset = 0)
        {
            yield break;
        }
    }
}
