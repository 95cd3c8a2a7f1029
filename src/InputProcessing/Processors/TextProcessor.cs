/*
 * Splits plain prose into tokens and sends those that contain letters to the DotNetNaming
 * processor, which splits them into words for checking. The scanner labels each char as a letter,
 * whitespace or something else, and ScanningRules decide where a token ends. Whitespace tokens are
 * dropped. Tokens with no letters, such as numbers or runs of punctuation, reach the parser but
 * are skipped.
 */
using System;

namespace MelnoTec.SpellSharp.InputProcessing.Processors
{
    public class TextProcessor : Processor<TextProcessor.LexicalElements>
    {
        public enum LexicalElements
        {
            Whitespace,
            NoLetters,
            ContainsLetters
        }

        protected override IScanner CreateScanner()
        {
            return new TextScanner();
        }

        protected override IParser CreateParser()
        {
            return new TextParser();
        }

        public class TextScanner : Scanner<LexicalElements>
        {
            protected override ScanningActions DetermineScanningAction(ScanningState state)
            {
                if (char.IsLetter(state.CurrentInputChar))
                {
                    state.CurrentScannerState = LexicalElements.ContainsLetters;
                }
                else if (char.IsWhiteSpace(state.CurrentInputChar))
                {
                    state.CurrentScannerState = LexicalElements.Whitespace;
                }
                else if (state.CurrentScannerState != LexicalElements.ContainsLetters)
                {
                    state.CurrentScannerState = LexicalElements.NoLetters;
                }

                // A token ends only when neither rule lets the current char continue it, and that
                // char then begins the next token.
                if (
                        (!ScanningRules.HasStartedWith_UnderScoreOrLetter_ContinuesWith_UnderScoreOrLetterOrDigit(state))
                        && (!ScanningRules.IsContinuesCharsOfNumberOrPunctuationOrSymbolOrWhiteSpace(state))
                   )
                {
                    return ScanningActions.YieldCurrentToken;
                }
                return ScanningActions.AppendCurrentChar;
            }

            protected override LexicalElements DetermineLexicalElement(string text, LexicalElements previousScannerState)
            {
                // The label is simply the scanner state passed in with the token text.
                return previousScannerState;
            }

            protected override bool IsTokenIgnored(Token token)
            {
                // Whitespace tokens never reach the parser.
                return token.LexicalElement == LexicalElements.Whitespace;
            }
        }

        public class TextParser : Parser
        {
            protected override void Parse(ParsingState current)
            {
                while (current.HasNode)
                {
                    switch (current.LexicalElement)
                    {
                        case LexicalElements.ContainsLetters:
                            {
                                // Going through DotNetNaming breaks "camelCase" into "camel" and
                                // "Case" and drops digits and underscores.
                                current.SelectTokenUsingProcessor(ProcessorType.DotNetNaming); 
                                break;
                            }
                    }

                    current.MoveToNext();
                }
            }
        }
    }
}
