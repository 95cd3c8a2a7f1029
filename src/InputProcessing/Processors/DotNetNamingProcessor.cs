namespace MelnoTec.SpellSharp.InputProcessing.Processors
{
    /// <summary>
    /// Splits an identifier into words by case, digit and underscore, and selects the words for
    /// checking.
    /// </summary>
    public class DotNetNamingProcessor : Processor<DotNetNamingProcessor.LexicalElements>
    {
        public enum LexicalElements
        {
            Unknown,
            Underscore,
            Digit,
            Word,
        }


        protected override IScanner CreateScanner()
        {
            return new DotNetNamingScanner();
        }

        protected override IParser CreateParser()
        {
            return new DotNetNamingParser();
        }

        public class DotNetNamingParser : Parser
        {
            protected override void Parse(ParsingState current)
            {
                while (current.HasNode)
                {
                    switch (current.LexicalElement)
                    {
                        case LexicalElements.Word:
                        {
                            // Only word tokens are selected.
                            current.Select(current.Token);
                            break;
                        }
                    }

                    current.MoveToNext();
                }
            }
        }

        public class DotNetNamingScanner : Scanner<LexicalElements>
        {
            public const char underScoreChar = '_';

            protected override ScanningActions DetermineScanningAction(ScanningState state)
            {
                if (char.IsLetter(state.CurrentInputChar))
                {
                    state.CurrentScannerState = LexicalElements.Word;
                    // The first letter of a token always appends, so a leading capital stays with
                    // its word: "My" in "MySystem".
                    if (char.IsLower(state.CurrentInputChar) || (state.LengthAddedChars == 0))
                    {
                        // Keep like word appending chars. Example: mySystem
                        return ScanningActions.AppendCurrentChar;
                    }
                    else
                    {
                        if (char.IsLower(state.LastCharAdded))
                        {
                            // Upper case letter after lower character means new word.
                            return ScanningActions.YieldCurrentToken;
                        }
                        else
                        {
                            var nextChar = state.NextInputChar;
                            // In an upper-case run, an upper letter stays with the run unless a
                            // lower letter follows, so "XMLReader" gives "XML" and "Reader" and
                            // "MAX_VALUE" gives "MAX" and "VALUE"; at end of input the letter stays.
                            if ((nextChar == null) || !char.IsLower(nextChar.Value))
                            {
                                return ScanningActions.AppendCurrentChar;
                            }
                            else
                            {
                                return ScanningActions.YieldCurrentToken;
                            }
                        }
                    }
                }
                else if (char.IsDigit(state.CurrentInputChar))
                {
                    // Each digit ends the token and is dropped, so "a12b" breaks at every digit.
                    state.CurrentScannerState = LexicalElements.Digit;
                    return ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                }
                else if (state.CurrentInputChar == underScoreChar)
                {
                    state.CurrentScannerState = LexicalElements.Underscore;
                    return ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                }

                // Any other char, such as '.', ends the token and is dropped.
                state.CurrentScannerState = LexicalElements.Unknown;
                return ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
            }



            #region Determine lexical element

            protected override LexicalElements DetermineLexicalElement(string text, LexicalElements lexicalElement)
            {
                return lexicalElement;
            }

            #endregion

            protected override bool IsTokenIgnored(Token token)
            {
                // Only Word tokens reach the parser; underscores, digits and other chars never
                // become part of a token.
                return token.LexicalElement != LexicalElements.Word;
            }
        }

    }
}
