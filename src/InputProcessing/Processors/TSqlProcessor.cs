/*
 * Splits T-SQL source into tokens and hands the parts worth spell checking to other processors.
 * Between calls the scanner keeps one bool, true while it is inside a comment, a string or a
 * delimited name. DetermineLexicalElement then labels each token as whitespace, a comment, a
 * keyword element or Unknown, and whitespace tokens are dropped. The parser walks the remaining
 * tokens and sends comments and single-quoted strings to the Text processor and names to the
 * DotNetNaming processor. So "-- custmer table" is checked as prose, while "@CustomerId" is split
 * into "Customer" and "Id".
 */
using System;

namespace MelnoTec.SpellSharp.InputProcessing.Processors
{
    public class TSqlProcessor : Processor<TSqlProcessor.LexicalElements>
    {
        /// <summary>
        /// Keyword literals are compared ordinally and without regard to case, so "select",
        /// "Select" and "SELECT" all map to Select.
        /// </summary>
        [LexicalElementComparison(StringComparison.OrdinalIgnoreCase)]
        public enum LexicalElements
        {
            /// <summary>
            /// Unknown covers every token that is neither whitespace, a comment nor a keyword:
            /// names, strings, numbers and symbols. Of all the elements, only Unknown and Comment
            /// tokens are ever selected by the parser.
            /// </summary>
            Unknown,
            WhiteSpace,
            /// <summary>
            /// Comment and WhiteSpace carry no literal; they are recognized from the token text
            /// before any keyword lookup.
            /// </summary>
            Comment,
            /// <summary>
            /// Each member from here on carries the keyword text it stands for. Keywords are
            /// recognized but never selected, so reserved words are not spell checked.
            /// </summary>
            [LexicalLiteral("ADD")]
            Add,
            [LexicalLiteral("ALL")]
            All,
            [LexicalLiteral("ALTER")]
            Alter,
            [LexicalLiteral("AND")]
            And,
            [LexicalLiteral("ANY")]
            Any,
            [LexicalLiteral("AS")]
            As,
            [LexicalLiteral("ASC")]
            Asc,
            [LexicalLiteral("AUTHORIZATION")]
            Authorization,
            [LexicalLiteral("BACKUP")]
            Backup,
            [LexicalLiteral("BEGIN")]
            Begin,
            [LexicalLiteral("BETWEEN")]
            Between,
            [LexicalLiteral("BREAK")]
            Break,
            [LexicalLiteral("BROWSE")]
            Browse,
            [LexicalLiteral("BULK")]
            Bulk,
            [LexicalLiteral("BY")]
            By,
            [LexicalLiteral("CASCADE")]
            Cascade,
            [LexicalLiteral("CASE")]
            Case,
            [LexicalLiteral("CHECK")]
            Check,
            [LexicalLiteral("CHECKPOINT")]
            Checkpoint,
            [LexicalLiteral("CLOSE")]
            Close,
            [LexicalLiteral("CLUSTERED")]
            Clustered,
            [LexicalLiteral("COALESCE")]
            Coalesce,
            [LexicalLiteral("COLLATE")]
            Collate,
            [LexicalLiteral("COLUMN")]
            Column,
            [LexicalLiteral("COMMIT")]
            Commit,
            [LexicalLiteral("COMPUTE")]
            Compute,
            [LexicalLiteral("CONSTRAINT")]
            Constraint,
            [LexicalLiteral("CONTAINS")]
            Contains,
            [LexicalLiteral("CONTAINSTABLE")]
            ContainsTable,
            [LexicalLiteral("CONTINUE")]
            Continue,
            [LexicalLiteral("CONVERT")]
            Convert,
            [LexicalLiteral("CREATE")]
            Create,
            [LexicalLiteral("CROSS")]
            Cross,
            [LexicalLiteral("CURRENT")]
            Current,
            /// <summary>
            /// "CURRENT_DATE" reaches the lookup as a single token because '_' is a name char, so
            /// it matches here instead of being split into CURRENT and a name.
            /// </summary>
            [LexicalLiteral("CURRENT_DATE")]
            Current_Date,
            [LexicalLiteral("CURRENT_TIME")]
            Current_Time,
            [LexicalLiteral("CURRENT_TIMESTAMP")]
            Current_TimeStamp,
            [LexicalLiteral("CURRENT_USER")]
            Current_User,
            [LexicalLiteral("CURSOR")]
            Cursor,
            [LexicalLiteral("DATABASE")]
            Database,
            [LexicalLiteral("DBCC")]
            Dbcc,
            [LexicalLiteral("DEALLOCATE")]
            Deallocate,
            [LexicalLiteral("DECLARE")]
            Declare,
            [LexicalLiteral("DEFAULT")]
            Default,
            [LexicalLiteral("DELETE")]
            Delete,
            [LexicalLiteral("DENY")]
            Deny,
            [LexicalLiteral("DESC")]
            Desc,
            [LexicalLiteral("DISK")]
            Disk,
            [LexicalLiteral("DISTINCT")]
            Distinct,
            [LexicalLiteral("DISTRIBUTED")]
            Distributed,
            [LexicalLiteral("DOUBLE")]
            Double,
            [LexicalLiteral("DROP")]
            Drop,
            [LexicalLiteral("DUMP")]
            Dump,
            [LexicalLiteral("ELSE")]
            Else,
            [LexicalLiteral("END")]
            End,
            [LexicalLiteral("ERRLVL")]
            ErrorLevel,
            [LexicalLiteral("ESCAPE")]
            Escape,
            [LexicalLiteral("EXCEPT")]
            Except,
            /// <summary>
            /// Two literals map both spellings to one element, so "EXEC" and "EXECUTE" are both
            /// Execute; PROC and TRAN further down work the same way.
            /// </summary>
            [LexicalLiteral("EXECUTE")]
            [LexicalLiteral("EXEC")]
            Execute,
            [LexicalLiteral("EXISTS")]
            Exists,
            [LexicalLiteral("EXIT")]
            Exit,
            [LexicalLiteral("EXTERNAL")]
            External,
            [LexicalLiteral("FETCH")]
            Fetch,
            [LexicalLiteral("FILE")]
            File,
            [LexicalLiteral("FILLFACTOR")]
            Fillfactor,
            [LexicalLiteral("FOR")]
            For,
            [LexicalLiteral("FOREIGN")]
            Foreign,
            [LexicalLiteral("FREETEXT")]
            FreeText,
            [LexicalLiteral("FREETEXTTABLE")]
            FreeTextTable,
            [LexicalLiteral("FROM")]
            From,
            [LexicalLiteral("FULL")]
            Full,
            [LexicalLiteral("FUNCTION")]
            Function,
            [LexicalLiteral("GOTO")]
            Goto,
            [LexicalLiteral("GRANT")]
            Grant,
            [LexicalLiteral("GROUP")]
            Group,
            [LexicalLiteral("HAVING")]
            Having,
            [LexicalLiteral("HOLDLOCK")]
            HoldLock,
            [LexicalLiteral("IDENTITY")]
            Identity,
            [LexicalLiteral("IDENTITY_INSERT")]
            Identity_Insert,
            [LexicalLiteral("IDENTITYCOL")]
            IdentityColumn,
            [LexicalLiteral("IF")]
            If,
            [LexicalLiteral("IN")]
            In,
            [LexicalLiteral("INDEX")]
            Index,
            [LexicalLiteral("INNER")]
            Inner,
            [LexicalLiteral("INSERT")]
            Insert,
            [LexicalLiteral("INTERSECT")]
            Intersect,
            [LexicalLiteral("INTO")]
            Into,
            [LexicalLiteral("IS")]
            Is,
            [LexicalLiteral("JOIN")]
            Join,
            [LexicalLiteral("KEY")]
            Key,
            [LexicalLiteral("KILL")]
            Kill,
            [LexicalLiteral("LEFT")]
            Left,
            [LexicalLiteral("LIKE")]
            Like,
            [LexicalLiteral("LINENO")]
            LineNumber,
            [LexicalLiteral("LOAD")]
            Load,
            [LexicalLiteral("MERGE")]
            Merge,
            [LexicalLiteral("NATIONAL")]
            National,
            [LexicalLiteral("NOCHECK ")]
            NoCheck,
            [LexicalLiteral("NONCLUSTERED")]
            NonClustered,
            [LexicalLiteral("NOT")]
            Not,
            [LexicalLiteral("NULL")]
            Null,
            [LexicalLiteral("NULLIF")]
            NullIf,
            [LexicalLiteral("OF")]
            Of,
            [LexicalLiteral("OFF")]
            Off,
            [LexicalLiteral("OFFSETS")]
            Offsets,
            [LexicalLiteral("ON")]
            On,
            [LexicalLiteral("OPEN")]
            Open,
            [LexicalLiteral("OPENDATASOURCE")]
            OpenDataSource,
            [LexicalLiteral("OPENQUERY")]
            OpenQuery,
            [LexicalLiteral("OPENROWSET")]
            OpenRowSet,
            [LexicalLiteral("OPENXML")]
            OpenXml,
            [LexicalLiteral("OPTION")]
            Option,
            [LexicalLiteral("OR")]
            Or,
            [LexicalLiteral("ORDER")]
            Order,
            [LexicalLiteral("OUTER")]
            Outer,
            [LexicalLiteral("OVER")]
            Over,
            [LexicalLiteral("PERCENT")]
            Percent,
            [LexicalLiteral("PIVOT")]
            Pivot,
            [LexicalLiteral("PLAN")]
            Plan,
            [LexicalLiteral("PRECISION")]
            Precision,
            [LexicalLiteral("PRIMARY")]
            Primary,
            [LexicalLiteral("PRINT")]
            Print,
            [LexicalLiteral("PROCEDURE")]
            [LexicalLiteral("PROC")]
            Procedure,
            [LexicalLiteral("PUBLIC")]
            Public,
            [LexicalLiteral("RAISERROR")]
            RaiseError,
            [LexicalLiteral("READ")]
            Read,
            [LexicalLiteral("READTEXT")]
            ReadText,
            [LexicalLiteral("RECONFIGURE")]
            Reconfigure,
            [LexicalLiteral("REFERENCES")]
            References,
            [LexicalLiteral("REPLICATION")]
            Replication,
            [LexicalLiteral("RESTORE")]
            Restore,
            [LexicalLiteral("RESTRICT")]
            Restrict,
            [LexicalLiteral("RETURN")]
            Return,
            [LexicalLiteral("REVERT")]
            Revert,
            [LexicalLiteral("REVOKE")]
            Revoke,
            [LexicalLiteral("RIGHT")]
            Right,
            [LexicalLiteral("ROLLBACK")]
            Rollback,
            [LexicalLiteral("ROWCOUNT")]
            RowCount,
            [LexicalLiteral("ROWGUIDCOL")]
            RowGuidColumn,
            [LexicalLiteral("RULE")]
            Rule,
            [LexicalLiteral("SAVE")]
            Save,
            [LexicalLiteral("SCHEMA")]
            Schema,
            [LexicalLiteral("SECURITYAUDIT")]
            SecurityAudit,
            [LexicalLiteral("SELECT")]
            Select,
            [LexicalLiteral("SESSION_USER")]
            Session_User,
            [LexicalLiteral("SET")]
            Set,
            [LexicalLiteral("SETUSER")]
            SetUser,
            [LexicalLiteral("SHUTDOWN")]
            Shutdown,
            [LexicalLiteral("SOME")]
            Some,
            [LexicalLiteral("STATISTICS")]
            Statistics,
            [LexicalLiteral("SYSTEM_USER")]
            System_User,
            [LexicalLiteral("TABLE")]
            Table,
            [LexicalLiteral("TABLESAMPLE")]
            TableSample,
            [LexicalLiteral("TEXTSIZE")]
            TextSize,
            [LexicalLiteral("THEN")]
            Then,
            [LexicalLiteral("TO")]
            To,
            [LexicalLiteral("TOP")]
            Top,
            [LexicalLiteral("TRAN")]
            [LexicalLiteral("TRANSACTION")]
            Transaction,
            [LexicalLiteral("TRIGGER")]
            Trigger,
            [LexicalLiteral("TRUNCATE")]
            Truncate,
            [LexicalLiteral("TSEQUAL")]
            TSequal,
            [LexicalLiteral("UNION")]
            Union,
            [LexicalLiteral("UNIQUE")]
            Unique,
            [LexicalLiteral("UNPIVOT")]
            UnPivot,
            [LexicalLiteral("UPDATE")]
            Update,
            [LexicalLiteral("UPDATETEXT")]
            UpdateText,
            [LexicalLiteral("USE")]
            Use,
            [LexicalLiteral("USER")]
            User,
            [LexicalLiteral("VALUES")]
            Values,
            [LexicalLiteral("VARYING")]
            Varying,
            [LexicalLiteral("VIEW")]
            View,
            [LexicalLiteral("WAITFOR")]
            WaitFor,
            [LexicalLiteral("WHEN")]
            When,
            [LexicalLiteral("WHERE")]
            Where,
            [LexicalLiteral("WHILE")]
            While,
            [LexicalLiteral("WITH")]
            With,
            [LexicalLiteral("WRITETEXT")]
            WriteText
        }

        protected override IScanner CreateScanner()
        {
            return new TSqlScanner();
        }

        protected override IParser CreateParser()
        {
            return new TSqlParser();
        }

        public class TSqlScanner : Scanner<bool>
        {
            public const char singleQuoteChar = '\'';
            public const char doubleQuoteChar = '"';
            public const char squaredBracketOpenChar = '[';
            public const char squaredBracketCloseChar = ']';
            /// <summary>
            /// Only an uppercase N is dropped; a lowercase 'n' before a quote stays as a token of
            /// its own.
            /// </summary>
            public const char nationalStringChar = 'N';

            /// <summary>
            /// The scanner state is true inside a comment, a string or a [bracketed] or "quoted"
            /// name, which keep their delimiters; the token's first char tells which char closes it.
            /// Outside, whitespace runs and runs of letters, digits, '_', '@', '#' and '$' are
            /// tokens, and every other char is a token of its own. The N of N'...' is dropped.
            /// </summary>
            protected override ScanningActions DetermineScanningAction(ScanningState state)
            {
                // The flag is read into a local so each branch can change it, and the finally
                // block writes it back on every return path; without that write-back, an opening
                // or closing char would not change the state seen by the next call.
                var isDelimited = state.CurrentScannerState;
                var currentChar = state.CurrentInputChar;
                var nextChar = state.NextInputChar;

                try
                {
                    if (isDelimited)
                    {
                        switch (state.FirstCharAdded)
                        {
                            case '-':
                                // "--" runs to the end of the line; the line break is not part of
                                // the comment.
                                if (currentChar == '\r' || currentChar == '\n')
                                {
                                    // The flag clears and the comment token is yielded here, so
                                    // the line break is scanned next as an ordinary char and
                                    // starts a whitespace token.
                                    isDelimited = false;
                                    return ScanningActions.YieldCurrentToken;
                                }
                                break;

                            case '/':
                                // "*/" closes, but not the '*' of the opening "/*".
                                isDelimited = !(currentChar == '/' && state.LastCharAdded == '*' && state.LengthAddedChars > 2);
                                break;

                            default:
                                // A doubled closing char, as in 'it''s', stands for one and keeps
                                // the token open; both are kept so the text matches the source.
                                var closingChar = state.FirstCharAdded == squaredBracketOpenChar ? squaredBracketCloseChar : state.FirstCharAdded;
                                if (currentChar == closingChar && nextChar == closingChar)
                                {
                                    // Append adds one copy and the returned AppendCurrentChar adds
                                    // the other, while InputIncrement 2 steps past the second
                                    // input char so it is not read again as a closing char. For
                                    // 'it''s' the token stays open and ends as 'it''s'.
                                    state.Append(currentChar);
                                    state.InputIncrement = 2;
                                }
                                else if (currentChar == closingChar)
                                {
                                    // A lone closing char, such as the last quote of 'abc', ends
                                    // the delimited part.
                                    isDelimited = false;
                                }
                                break;
                        }

                        // The closing char is appended; the next char then ends the token.
                        return ScanningActions.AppendCurrentChar;
                    }

                    // Dropping the N and ending the token before it means N'abc' reaches the lexer
                    // as 'abc' and is treated like any single-quoted string.
                    if (currentChar == nationalStringChar && nextChar == singleQuoteChar)
                    {
                        return ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                    }

                    // A lone '-' or '/' is only an operator; the next char decides whether a
                    // comment begins. The opener is not added to the token being ended and begins
                    // the new delimited one.
                    if (currentChar == singleQuoteChar || currentChar == doubleQuoteChar || currentChar == squaredBracketOpenChar
                        || (currentChar == '-' && nextChar == '-') || (currentChar == '/' && nextChar == '*'))
                    {
                        isDelimited = true;
                        return ScanningActions.YieldCurrentToken;
                    }

                    // A token grows while it is empty, while a whitespace run goes on, or while
                    // both its first char and the current char are name chars. So "@id1" is one
                    // token, while "a+b" gives "a", "+" and "b", and each symbol stands alone
                    // because its first char is not a name char.
                    if (state.LengthAddedChars == 0
                        || ScanningRules.IsContinuesCharsOfWhiteSpace(state)
                        || (IsNameChar(state.FirstCharAdded) && IsNameChar(currentChar)))
                    {
                        return ScanningActions.AppendCurrentChar;
                    }

                    // Any other char ends the token and begins the next one.
                    return ScanningActions.YieldCurrentToken;
                }
                finally
                {
                    state.CurrentScannerState = isDelimited;
                }
            }

            private static bool IsNameChar(char character)
            {
                // char.IsLetterOrDigit accepts any Unicode letter or digit, so names with accented
                // letters stay whole, and "123abc" also forms a single token.
                return char.IsLetterOrDigit(character) || character == '_' || character == '@' || character == '#' || character == '$';
            }


            /// <summary>
            /// Whitespace and comments are told by their text, and so is a keyword, in any case.
            /// Names, strings, numbers and other symbols are Unknown.
            /// </summary>
            protected override LexicalElements DetermineLexicalElement(string text, bool isDelimited)
            {
                // A token made only of whitespace is labeled before anything else.
                if (string.IsNullOrWhiteSpace(text))
                {
                    return LexicalElements.WhiteSpace;
                }

                if (text.StartsWith("--", StringComparison.Ordinal) || text.StartsWith("/*", StringComparison.Ordinal))
                {
                    return LexicalElements.Comment;
                }

                LexicalElements lexicalElement;
                // A quoted or bracketed keyword such as 'select' or [select] keeps its delimiters
                // and so matches no literal. It stays Unknown and gets checked.
                if (LiteralToElementRecognizer.TryDetermine(text, out lexicalElement))
                {
                    return lexicalElement;
                }

                return LexicalElements.Unknown;
            }

            protected override bool IsTokenIgnored(Token token)
            {
                // Only whitespace is dropped; comments, keywords and symbols all reach the parser.
                return token.LexicalElement == LexicalElements.WhiteSpace;
            }
        }

        public class TSqlParser : Parser
        {
            /// <summary>
            /// Comments and string literals are split as plain text and names as .NET names;
            /// keywords, numbers and other symbols are never checked.
            /// </summary>
            protected override void Parse(ParsingState current)
            {
                // Each token is visited once, and keyword elements fall through the switch
                // unselected.
                while (current.HasNode)
                {
                    switch (current.LexicalElement)
                    {
                        case LexicalElements.Comment:
                            {
                                current.SelectTokenUsingProcessor(ProcessorType.Text);
                                break;
                            }
                        case LexicalElements.Unknown:
                            {
                                // The token's first char tells strings, names and other Unknown
                                // tokens apart.
                                char first = current.Token.Text[0];
                                if (first == TSqlScanner.singleQuoteChar)
                                {
                                    // Single-quoted strings, including N'...' once the N has been
                                    // dropped, are checked as prose.
                                    current.SelectTokenUsingProcessor(ProcessorType.Text);
                                }
                                else if (char.IsLetter(first) || "_@#[\"".IndexOf(first) >= 0)
                                {
                                    // Names starting with a letter, '_', '@', '#', '[' or '"' are
                                    // split as .NET names. DotNetNaming drops '@', brackets,
                                    // spaces and other non-letters, so "[Order Details]" gives
                                    // "Order" and "Details". Tokens starting with a digit, '$' or
                                    // a symbol are left unchecked.
                                    current.SelectTokenUsingProcessor(ProcessorType.DotNetNaming);
                                }
                                break;
                            }
                    }

                    current.MoveToNext();
                }
            }
        }
    }
}
