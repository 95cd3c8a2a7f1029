/*
 * Separates an XML fragment into tag and text tokens so that only the text between tags is spell
 * checked. The scanner keeps one flag between calls, true inside a tag, and ends a token wherever
 * a tag opens or closes. The parser sends each Text token through the Text processor and skips
 * tags, together with their element names and attributes.
 */
namespace MelnoTec.SpellSharp.InputProcessing.Processors
{
    public class XmlFragmentProcessor : Processor<XmlFragmentProcessor.LexicalElements>
    {
        public enum LexicalElements
        {
            Text,
            Tag
        }

        protected override IScanner CreateScanner()
        {
            return new XmlFragmentScanner();
        }

        protected override IParser CreateParser()
        {
            return new XmlFragmentParser();
        }

        public class XmlFragmentScanner : Scanner<bool>
        {
            public const char angledBracketOpen = '<';
            public const char angledBracketClose = '>';
            public const char forwardSlashChar = '/';

            protected override ScanningActions DetermineScanningAction(ScanningState state)
            {
                // The flag is kept in a local and written back in the finally block, so every
                // return stores the new state for the next char.
                var inTag = state.CurrentScannerState;

                try
                {
                    if (!inTag)
                    {
                        // Only a '<' followed by a letter or '/' opens a tag, so "a < b" and "x<3"
                        // stay text. At end of input GetValueOrDefault gives '\0', which is
                        // neither a letter nor '/'.
                        if (state.CurrentInputChar == angledBracketOpen 
                            &&
                                (
                                    char.IsLetter(state.NextInputChar.GetValueOrDefault())
                                    ||
                                    state.NextInputChar.GetValueOrDefault() == forwardSlashChar
                                )
                            )
                        {
                            // The '<' is not added to the text token being ended; it begins the
                            // tag token.
                            inTag = true;
                            return ScanningActions.YieldCurrentToken;
                        }
                        return ScanningActions.AppendCurrentChar;
                    }
                    else if (state.CurrentInputChar == angledBracketClose)
                    {
                        // The '>' is not added to the tag token; with the flag cleared, it begins
                        // the following text token.
                        inTag = false;
                        return ScanningActions.YieldCurrentToken;
                    }
                    return ScanningActions.AppendCurrentChar;
                }
                finally
                {
                    state.CurrentScannerState = inTag;
                }
            }


            protected override LexicalElements DetermineLexicalElement(string text, bool isTag)
            {
                // Tokens are labeled from the scanner state passed in with the text.
                return isTag ? LexicalElements.Tag : LexicalElements.Text;
            }
        }

        public class XmlFragmentParser : Parser
        {
            protected override void Parse(ParsingState current)
            {
                while (current.HasNode)
                {
                    switch (current.LexicalElement)
                    {
                        // Tags are never selected, so attribute values inside them are not checked
                        // either.
                        case LexicalElements.Text:
                            {
                                current.SelectTokenUsingProcessor(ProcessorType.Text);
                                break;
                            }
                    }

                    current.MoveToNext();
                }
            }
        }
    }
}
