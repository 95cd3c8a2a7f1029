/*
 * Tokenizes C# source and walks the tokens with a recursive-descent parser that picks out declared
 * names, string literals, comments and directive texts and selects them for the DotNetNaming or
 * XmlFragment processor. CSharpScanner switches ScanMethod modes per character, and
 * DetermineLexicalElement classes each token by LexicalElements, whose high bits mark groups.
 * CSharpParsingState evaluates #if branches and selects comments inside its MoveToNext, so grammar
 * methods moving through it deal with code tokens. CSharpParser's nested classes share that one
 * state: Declarations calls Type, Type calls Statements, and Statements calls Expressions. Each
 * construct opens a scope that is committed on success, and a ParseException becomes a rollback
 * plus a skip to a closing token.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.SpellSharp.InputProcessing.Processors
{
    /// <summary>
    /// Wires the C# scanner and parser into the Processor base; the generic argument ties it to the
    /// LexicalElements enum declared further down.
    /// </summary>
    public class CSharpProcessor : Processor<CSharpProcessor.LexicalElements>
    {
        /// <summary>
        /// Returns a new CSharpScanner on each call, so no scanner instance is shared between
        /// calls.
        /// </summary>
        protected override IScanner CreateScanner()
        {
            return new CSharpScanner();
        }

        /// <summary>
        /// Returns a new CSharpParser on each call. The parser and its nested classes keep no
        /// per-run fields: their static tables are only read after construction, and everything
        /// that changes while parsing lives in the CSharpParsingState.
        /// </summary>
        protected override IParser CreateParser()
        {
            return new CSharpParser();
        }

        /// <summary>
        /// Grammar entry point. The nested static classes split the grammar by area and pass one
        /// CSharpParsingState between them; a construct fails by throwing ParseException, which an
        /// enclosing catch turns into recovery.
        /// </summary>
        public class CSharpParser : Parser
        {
            /// <summary>
            /// The state built here must be a CSharpParsingState, because Parse(ParsingState)
            /// downcasts to it; any other type would make that cast throw InvalidCastException.
            /// </summary>
            protected override ParsingState CreateParsingState(TokenNode startNode)
            {
                return new CSharpParsingState(startNode);
            }

            protected override void Parse(ParsingState current)
            {
                // Forwards to the typed overload below.
                Parse((CSharpParsingState)current);
            }
            /// <summary>
            /// Top-level loop: reads one declaration per iteration until the stream runs out.
            /// </summary>
            protected void Parse(CSharpParsingState current)
            {
                while (current.HasNode)
                {
                    try
                    {
                        // Declarations.Parse consumes one construct, or a single modifier keyword;
                        // see its default case.
                        Declarations.Parse(current);
                    }
                    catch
                    {
                        // On any exception the failing token is stepped over, so the next
                        // iteration starts one token further on instead of retrying the same spot.
                        current.MoveToNextExplicit();
                    }
                }
            }

            /// <summary>
            /// Reads LINQ query expressions. Clauses are recognized in one fixed order per
            /// Parse_From call: join, let, where, group (which may be followed by a second where),
            /// orderby, select, and finally a nested from that recurses. Apart from that second
            /// where, each clause appears at most once per call.
            /// </summary>
            public static class Query
            {
                /// <summary>
                /// Expects from as the current token. Expressions.Parse routes here because From
                /// has its own table entry, which is looked up before the identifier test.
                /// </summary>
                public static void Parse_From(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    // While Query is the current scope type, IsUnknown treats query words as
                    // keywords, so a range variable named select or where is rejected here but
                    // accepted as a name outside a query.
                    current.StartScope(CSharpProcessor.ScopeTypes.Query);
                    try
                    {
                        // Guard only: throws when the current token is not from, and the catch
                        // below then rolls the scope back.
                        current.IsLexicalElementExpected(LexicalElements.From);

                        current.MoveToNextExplicit();
                        // The range variable must be a name; it is selected for DotNetNaming and
                        // stepped over.
                        Declarations.ExpectedUnknown(current);
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);

                        current.IsLexicalElementExpected(LexicalElements.In);

                        current.MoveToNextExplicit();
                        // Source expression. Expressions.Parse stops at the next query word
                        // because those carry no Group_Operators bit: for from x in items where
                        // ..., it reads items and leaves where current.
                        Expressions.Parse(current);

                        // Each optional clause test only looks at the current token; the clause
                        // parser steps over its own keyword.
                        if (current.LexicalElement == LexicalElements.Join)
                        {
                            Parse_Join(current);
                        }

                        if (current.LexicalElement == LexicalElements.Let)
                        {
                            Parse_Let(current);
                        }

                        if (current.LexicalElement == LexicalElements.Where)
                        {
                            // A where clause is its keyword followed by one expression.
                            current.MoveToNextExplicit();
                            Expressions.Parse(current);
                        }

                        if (current.LexicalElement == LexicalElements.Group)
                        {
                            Parse_Group(current);
                            // A where may also follow group, as in a group ... into g where ...
                            // continuation.
                            if (current.LexicalElement == LexicalElements.Where)
                            {
                                current.MoveToNextExplicit();
                                Expressions.Parse(current);
                            }
                        }

                        if (current.LexicalElement == LexicalElements.OrderBy)
                        {
                            Parse_OrderBy(current);
                        }

                        if (current.LexicalElement == LexicalElements.Select)
                        {
                            Parse_Select(current);
                        }

                        // A further from starts a nested Parse_From, which opens and then commits
                        // or rolls back its own Query scope inside this one.
                        if (current.LexicalElement == LexicalElements.From)
                        {
                            Parse_From(current);
                        }

                        // Reached only when every clause parsed; a throw anywhere above skips this
                        // commit.
                        current.CommitScope();
                    }
                    catch
                    {
                        // Any failure rolls the Query scope back and skips over the next ';' found
                        // at bracket balance zero, counted from the failing token, so the rest of
                        // the enclosing statement is passed over with the query.
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_SemiColon);
                    }
                }

                /// <summary>
                /// join name in source on left equals right, with an optional into name; the join
                /// keyword is current on entry.
                /// </summary>
                private static void Parse_Join(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    Declarations.ExpectedUnknown(current);
                    current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);

                    current.IsLexicalElementExpected(LexicalElements.In);

                    current.MoveToNextExplicit();
                    Expressions.Parse(current);

                    // on and then equals are required in this order; a missing one throws to
                    // Parse_From's catch. Each expression in between stops at the next query word,
                    // since those are not operators.
                    current.IsLexicalElementExpected(LexicalElements.On);

                    current.MoveToNextExplicit();
                    Expressions.Parse(current);

                    current.IsLexicalElementExpected(LexicalElements.Equals);

                    current.MoveToNextExplicit();
                    Expressions.Parse(current);

                    // An into continuation names the joined group; that name is selected like the
                    // range variable.
                    if (current.LexicalElement == LexicalElements.Into)
                    {
                        current.MoveToNextExplicit();
                        Declarations.ExpectedUnknown(current);
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);
                    }
                }

                /// <summary>
                /// let name = expression; the name is selected for DotNetNaming.
                /// </summary>
                private static void Parse_Let(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    Declarations.ExpectedUnknown(current);
                    current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);

                    // Symbol_EqualsTo is '=' alone; '==' lexes as a different element and throws
                    // here.
                    current.IsLexicalElementExpected(LexicalElements.Symbol_EqualsTo);

                    current.MoveToNextExplicit();
                    Expressions.Parse(current);
                }

                /// <summary>
                /// group element by key, with an optional into name.
                /// </summary>
                private static void Parse_Group(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    // The grouped element must be a single name token; it is stepped over without
                    // being selected, unlike the into name below.
                    Declarations.ExpectedUnknown(current);
                    current.MoveToNextExplicit();

                    // by must follow that one token directly.
                    current.IsLexicalElementExpected(LexicalElements.By);

                    current.MoveToNextExplicit();
                    Expressions.Parse(current);

                    if (current.LexicalElement == LexicalElements.Into)
                    {
                        current.MoveToNextExplicit();
                        Declarations.ExpectedUnknown(current);
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);
                    }
                }

                /// <summary>
                /// One or more ordering keys separated by commas, each optionally followed by
                /// ascending or descending. The loop re-enters only on a comma, which is consumed
                /// before the next key is parsed.
                /// </summary>
                private static void Parse_OrderBy(CSharpParsingState current)
                {
                    // Steps over orderby itself; each key is read by the loop below.
                    current.MoveToNextExplicit();
                    do
                    {
                        Expressions.Parse(current);

                        // An optional direction keyword after a key is stepped over; no other
                        // token is consumed here.
                        switch (current.LexicalElement)
                        {
                            case LexicalElements.Ascending:
                            case LexicalElements.Descending:
                                current.MoveToNextExplicit();
                                break;
                        }
                    }
                    while (current.LexicalElement == LexicalElements.Symbol_Comma && current.MoveToNext());
                }

                private static void Parse_Select(CSharpParsingState current)
                {
                    // Steps over select.
                    current.MoveToNextExplicit();
                    // select new { ... }: the anonymous object's body is skipped as a whole to the
                    // '}' that matches its '{' by bracket counting, then that '}' is stepped over;
                    // member names inside are not selected.
                    if (current.LexicalElement == LexicalElements.New)
                    {
                        current.MoveToNextExplicit();
                        current.IsLexicalElementExpected(LexicalElements.Symbol_CurlyBracketOpen);
                        current.SkipToExplicitly(LexicalElements.Symbol_CurlyBracketClose);
                        current.MoveToNextExplicit();
                        return;
                    }
                    // Otherwise a single name is stepped over and anything after it is left to the
                    // caller. For select x.Name the '.' stays current, and Expressions.Parse, once
                    // Parse_From returns, treats '.' as an operator and reads Name.
                    if (Declarations.IsUnknown(current))
                        current.MoveToNextExplicit();
                }
            }

            /// <summary>
            /// Skips over a type reference without selecting any part of it: a built-in type
            /// keyword, or an optional global:: prefix followed by dotted names with optional
            /// generic arguments, then an optional '*' or [...] suffix.
            /// </summary>
            public static class ReferencedType
            {
                /// <summary>
                /// Returns true with the type consumed. On failure it rolls its scope back and
                /// either rethrows (throwError true, the default) or returns false; the cast probe
                /// in Parse_ParenthesisOpen passes false.
                /// </summary>
                public static bool Skip(CSharpParsingState current, bool throwError = true)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    // With no current node it returns false at once, before any scope is opened
                    // and even when throwError is true.
                    if (current.Node == null)
                        return false;

                    current.StartScope(ScopeTypes.ReferencedType);
                    try
                    {
                        // A built-in keyword such as int, string or var is taken as the whole
                        // type: the scope is committed and the keyword stepped over.
                        if (current.IsLexicalElementMemberOf(LexicalElements.Group_LanguageTypes))
                        {
                            current.CommitScopeAndMoveToNext();
                            return true;
                        }
                        // global::Name: both prefix tokens are stepped over and the chain then
                        // starts at Name.
                        if (current.LexicalElement == LexicalElements.Global)
                        {
                            current.MoveToNextExplicit();
                            current.IsLexicalElementExpected(LexicalElements.Symbol_Colon_Colon);
                            current.MoveToNextExplicit();
                        }

                        // The loop alternates between expecting a name (isIdentifier true) and
                        // expecting a separator. For System.Text.StringBuilder sb: System, '.',
                        // Text, '.' and StringBuilder are consumed in turn; at sb the separator
                        // test fails and the loop ends with isIdentifier false, leaving sb
                        // current.
                        bool isIdentifier = true;
                        while (HasSkippedSection(current, isIdentifier, throwError))
                        {
                            current.MoveToNextExplicit();
                            isIdentifier = !isIdentifier;
                        }

                        // Ending while a name was still due means the first token, or the token
                        // after a dot, was not a name.
                        if (isIdentifier)
                        {
                            if (throwError)
                                throw new ParseException();
                            current.RollbackScope();
                            return false;
                        }

                        // Optional suffix after the chain: a pointer '*' is one token; '[' is
                        // skipped to its matching ']', which covers ranks such as [] and [,] and
                        // also an index such as [i] after a variable, and that ']' is stepped
                        // over.
                        switch (current.LexicalElement)
                        {
                            case LexicalElements.Symbol_Asterix:
                                current.MoveToNextExplicit();
                                break;
                            case LexicalElements.Symbol_SquaredBracketOpen:
                                current.SkipToExplicitly(LexicalElements.Symbol_SquaredBracketClose);
                                current.MoveToNextExplicit();
                                break;
                        }

                        current.CommitScope();
                        return true;
                    }
                    catch
                    {
                        // The scope is rolled back before choosing between rethrow and false.
                        // Exceptions from inside HasSkippedSection land here too: for the probe of
                        // (a < b) the '>' check after b finds ')' and throws, and with throwError
                        // false this catch turns that into a false result.
                        current.RollbackScope();
                        if (throwError)
                            throw;
                        return false;
                    }
                }

                /// <summary>
                /// One step of the alternating loop in Skip. True means the current token belongs
                /// to the type and the caller should step over it; false ends the chain.
                /// </summary>
                private static bool HasSkippedSection(CSharpParsingState current, bool isIdentifier, bool throwError)
                {
                    // A name section is judged by its text, not its lexical element, so keyword
                    // text such as this or new also passes as a name here.
                    if (isIdentifier)
                    {
                        if (!HasStartedWith_UnderScoreOrLetter_ContinuesWith_UnderScoreOrLetterOrDigit(current.Token.Text))
                        {
                            if (throwError)
                                throw new ParseException();
                            return false;
                        }
                        return true;
                    }
                    else if (current.LexicalElement == LexicalElements.Symbol_AngledBracketOpen)
                    {
                        // Generic argument list: each argument is a full type read by a recursive
                        // Skip, separated by commas. The list consumes its own '>' and returns
                        // false, so the type ends right after it; a '.' instead returns true so
                        // the caller steps over it.
                        do
                        {
                            current.MoveToNextExplicit();
                            Skip(current);
                        }
                        while (current.LexicalElement == LexicalElements.Symbol_Comma);

                        current.IsLexicalElementExpected(LexicalElements.Symbol_AngledBracketClose);
                        current.MoveToNextExplicit();
                        return false;
                    }
                    else
                        return current.LexicalElement == LexicalElements.Symbol_Dot;
                }

                private static bool HasStartedWith_UnderScoreOrLetter_ContinuesWith_UnderScoreOrLetterOrDigit(string value)
                {
                    // Checking for empty or whitespace-only text first keeps value[0] from
                    // throwing on an empty token.
                    if (string.IsNullOrWhiteSpace(value) || !value[0].IsUnderScoreOrLetter())
                        return false;
                    for (int i = 1; i < value.Length; i++)
                        if (!value[i].IsUnderScoreOrLetterOrDigit())
                            return false;
                    return true;
                }
            }

            /// <summary>
            /// Statement grammar. Parse looks the current token up in a table built once by the
            /// static constructor; names go to Parse_Unknown, and anything else is read as an
            /// expression followed by a member call. Control-flow keywords only have their head
            /// consumed; the body that follows is read as the next statement by the caller's loop.
            /// </summary>
            public static class Statements
            {
                /// <summary>
                /// Shared signature for the table entries; each handler receives the state
                /// positioned on the statement's first token.
                /// </summary>
                private delegate void ParseMethod(CSharpParsingState current);
                /// <summary>
                /// Filled only in the static constructor and read afterwards. Dictionary.Add throws
                /// on a duplicate key, so adding an element twice would make the type initializer
                /// fail.
                /// </summary>
                private static Dictionary<LexicalElements, ParseMethod> statements;
                static Statements()
                {
                    statements = new Dictionary<LexicalElements, ParseMethod>();
                    // A nested block recurses through Parse_Scoped, which opens its own
                    // ScopedStatements scope.
                    statements.Add(LexicalElements.Symbol_CurlyBracketOpen, new ParseMethod(Parse_Scoped));
                    // The '}' is left current: it is the token Parse_Scoped's loop condition waits
                    // for, so consuming it here would end the block one token late.
                    statements.Add(LexicalElements.Symbol_CurlyBracketClose, new ParseMethod(DoNothing));
                    // An empty statement, and also the ';' left behind by handlers that stop
                    // before it, such as declarations, break and return.
                    statements.Add(LexicalElements.Symbol_SemiColon, new ParseMethod(MoveToNextExplicit));
                    // A built-in type starts a declaration such as int x = 1; see
                    // Parse_VariableDeclarationOrStaticMethod for the call alternative.
                    statements.Add(LexicalElements.Bool, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.Byte, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.Char, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.Decimal, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.Double, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    // dynamic and var get declaration-only entries; inside a block IsUnknown
                    // refuses them as names. void has no contextual bit, so IsUnknown refuses it
                    // everywhere.
                    statements.Add(LexicalElements.Dynamic, new ParseMethod(Parse_VariableDeclaration));
                    statements.Add(LexicalElements.Float, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.Int, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.Long, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.Object, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.SByte, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.Short, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.String, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.UInt, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.ULong, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.UShort, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    statements.Add(LexicalElements.Var, new ParseMethod(Parse_VariableDeclaration));
                    statements.Add(LexicalElements.Void, new ParseMethod(Parse_VariableDeclaration));
                    // break and continue consume only the keyword; the ';' that follows is read as
                    // a separate empty statement.
                    statements.Add(LexicalElements.Break, new ParseMethod(MoveToNextExplicit));
                    // case and default labels, including their ':'.
                    statements.Add(LexicalElements.Case, new ParseMethod(Parse_SwitchLabel));
                    statements.Add(LexicalElements.Catch, new ParseMethod(Parse_Catch));
                    statements.Add(LexicalElements.Checked, new ParseMethod(Parse_CheckedOrUnchecked));
                    statements.Add(LexicalElements.Continue, new ParseMethod(MoveToNextExplicit));
                    statements.Add(LexicalElements.Default, new ParseMethod(Parse_SwitchLabel));
                    // do, else, finally, try and yield consume only the keyword. The block or
                    // statement after them is read next on its own, so yield return x; becomes
                    // yield followed by a return statement, and yield break; becomes yield
                    // followed by break.
                    statements.Add(LexicalElements.Do, new ParseMethod(MoveToNextExplicit));
                    statements.Add(LexicalElements.Else, new ParseMethod(MoveToNextExplicit));
                    statements.Add(LexicalElements.Finally, new ParseMethod(MoveToNextExplicit));
                    statements.Add(LexicalElements.Fixed, new ParseMethod(Parse_Fixed));
                    statements.Add(LexicalElements.For, new ParseMethod(Parse_For));
                    statements.Add(LexicalElements.Foreach, new ParseMethod(Parse_Foreach));
                    statements.Add(LexicalElements.Goto, new ParseMethod(Parse_Goto));
                    // if, lock, switch and while read only their parenthesised head; the body is
                    // the next statement. The while of a do-while loop is read the same way, and
                    // its trailing ';' then becomes an empty statement.
                    statements.Add(LexicalElements.If, new ParseMethod(Parse_ParenthesisScopedExpression));
                    statements.Add(LexicalElements.Lock, new ParseMethod(Parse_ParenthesisScopedExpression));
                    // return and throw step over the keyword and read one expression, leaving the
                    // ';' for the next statement.
                    statements.Add(LexicalElements.Return, new ParseMethod(MoveToNextAndParseExpression));
                    statements.Add(LexicalElements.Switch, new ParseMethod(Parse_ParenthesisScopedExpression));
                    statements.Add(LexicalElements.Throw, new ParseMethod(MoveToNextAndParseExpression));
                    statements.Add(LexicalElements.Try, new ParseMethod(MoveToNextExplicit));
                    statements.Add(LexicalElements.Unchecked, new ParseMethod(Parse_CheckedOrUnchecked));
                    statements.Add(LexicalElements.While, new ParseMethod(Parse_ParenthesisScopedExpression));
                    statements.Add(LexicalElements.Yield, new ParseMethod(MoveToNextExplicit));
                    // global starts a global::-qualified chain, which ReferencedType.Skip consumes
                    // before the call-or-declaration decision.
                    statements.Add(LexicalElements.Global, new ParseMethod(Parse_VariableDeclarationOrStaticMethod));
                    // using statement with a parenthesised resource declaration; a using directive
                    // at file or namespace level goes through Declarations instead.
                    statements.Add(LexicalElements.Using, new ParseMethod(Parse_Using));
                }

                /// <summary>
                /// Reads a { ... } block. Inside its ScopedStatements scope IsUnknown treats var,
                /// dynamic, global and yield as keywords rather than names.
                /// </summary>
                public static void Parse_Scoped(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    // This check runs before the scope exists, so a missing '{' throws straight to
                    // the caller instead of being handled by the skip in the catch below.
                    current.IsLexicalElementExpected(LexicalElements.Symbol_CurlyBracketOpen);
                    current.StartScope(ScopeTypes.ScopedStatements);
                    try
                    {
                        current.IsLexicalElementExpected(LexicalElements.Symbol_CurlyBracketOpen);

                        current.MoveToNextExplicit();
                        // Statements are read until a '}' or end of stream. Nested blocks consume
                        // their own closing braces, so the '}' that stops this loop is normally
                        // this block's.
                        while (current.HasReachedElementOrEndOfStream(LexicalElements.Symbol_CurlyBracketClose) != true)
                            Parse(current);

                        // Commits and steps past this block's '}'.
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        // On failure, skips from the failing token to the next '}' at bracket
                        // balance zero and steps over it; a '}' closing an inner block opened
                        // after that point is passed by the counting.
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_CurlyBracketClose);
                    }
                }

                /// <summary>
                /// The table is tried before the identifier test, so var and dynamic always take
                /// their table entries, even in scopes where IsUnknown would accept them as names.
                /// </summary>
                public static void Parse(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    ParseMethod specificStatementMethod;
                    if (statements.TryGetValue(current.LexicalElement, out specificStatementMethod))
                    {
                        specificStatementMethod(current);
                        return;
                    }

                    // A statement starting with a name is decided by the token after it; see
                    // Parse_Unknown.
                    if (Declarations.IsUnknown(current))
                    {
                        Parse_Unknown(current);
                        return;
                    }

                    // Any other start is read as an expression that must be followed by '.', a
                    // member name and an argument list; the member name is not selected.
                    Expressions.Parse(current);
                    current.IsLexicalElementExpected(LexicalElements.Symbol_Dot);
                    current.MoveToNextExplicit();
                    Declarations.ExpectedUnknown(current);
                    current.MoveToNextExplicit();
                    Expressions.ParseMethodCallArguments(current);
                }

                /// <summary>
                /// After the type, '(' means the skipped chain ended in a method name, as in
                /// global::System.Console.WriteLine(x); otherwise one or more declarators follow up
                /// to ';', which is left current.
                /// </summary>
                private static void Parse_VariableDeclarationOrStaticMethod(CSharpParsingState current)
                {
                    ReferencedType.Skip(current);

                    if (current.LexicalElement == LexicalElements.Symbol_ParenthesisOpen)
                    {
                        Expressions.ParseMethodCallArguments(current);
                        return;
                    }

                    Parse_OneOrMoreVariableDeclarationsWithOptionalInitialization(current, LexicalElements.Symbol_SemiColon);
                }

                /// <summary>
                /// var, dynamic and void: a type followed by declarators up to ';'. For var a = 1,
                /// b = 2; both a and b are selected for DotNetNaming.
                /// </summary>
                private static void Parse_VariableDeclaration(CSharpParsingState current)
                {
                    ReferencedType.Skip(current);
                    Parse_OneOrMoreVariableDeclarationsWithOptionalInitialization(current, LexicalElements.Symbol_SemiColon);
                }

                /// <summary>
                /// Case label with a single literal value, or "default" with none. A string label's
                /// text goes to the XmlFragment processor for spell checking. A case token that is
                /// not in the value group throws.
                /// </summary>
                private static void Parse_SwitchLabel(CSharpParsingState current)
                {
                    // For default: the next token is ':', which is neither a string nor a value,
                    // and isDefault keeps that from throwing, so control reaches the ':' check
                    // directly.
                    var isDefault = current.LexicalElement == LexicalElements.Default;
                    current.MoveToNextExplicit();
                    if (current.LexicalElement == LexicalElements.StringValue)
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.XmlFragment);
                    else if (current.IsLexicalElementMemberOf(LexicalElements.Group_Values))
                        current.MoveToNextExplicit();
                    else if (isDefault != true)
                        throw new ParseException();

                    current.IsLexicalElementExpected(LexicalElements.Symbol_Colon);
                    current.MoveToNextExplicit();
                }

                /// <summary>
                /// The exception variable in "catch (T name)" is optional, as in "catch (T)". A bare
                /// "catch" just steps over the keyword, and the block follows as the next statement.
                /// </summary>
                private static void Parse_Catch(CSharpParsingState current)
                {
                    // Steps over catch; without a '(' the method returns with the block's '{'
                    // current.
                    current.MoveToNextExplicit();
                    if (current.LexicalElement == LexicalElements.Symbol_ParenthesisOpen)
                    {
                        current.MoveToNextExplicit();
                        ReferencedType.Skip(current);
                        // When the type is followed by anything but ')', that token must be the
                        // exception variable's name, which is selected.
                        if (current.LexicalElement != LexicalElements.Symbol_ParenthesisClose)
                        {
                            Declarations.ExpectedUnknown(current);
                            current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);
                        }

                        current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);
                        current.MoveToNextExplicit();
                    }
                }

                /// <summary>
                /// checked(expr) at a statement start reads the parenthesised expression; checked {
                /// ... } returns with '{' current so the block is read as the next statement. Any
                /// other token after the keyword throws.
                /// </summary>
                private static void Parse_CheckedOrUnchecked(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    switch (current.LexicalElement)
                    {
                        case LexicalElements.Symbol_ParenthesisOpen:
                            current.MoveToNextExplicit();
                            Expressions.Parse(current);
                            current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);
                            current.MoveToNextExplicit();
                            return;
                        case LexicalElements.Symbol_CurlyBracketOpen:
                            return;
                    }
                    throw new ParseException();
                }

                /// <summary>
                /// fixed (Type name = expr, ...): declarators are read up to ')' instead of ';',
                /// then the ')' is stepped over and the body is the next statement.
                /// </summary>
                private static void Parse_Fixed(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisOpen);

                    current.MoveToNextExplicit();
                    ReferencedType.Skip(current);
                    Parse_OneOrMoreVariableDeclarationsWithOptionalInitialization(current, LexicalElements.Symbol_ParenthesisClose);

                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);
                    current.MoveToNextExplicit();
                }

                /// <summary>
                /// for (init; condition; iterator): each part may be empty. The initializer must be
                /// a single typed declaration with '=', the condition is one expression, and the
                /// iterator is read as one statement.
                /// </summary>
                private static void Parse_For(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisOpen);

                    current.MoveToNextExplicit();
                    // An empty initializer leaves ';' current, so only the check below runs.
                    if (current.LexicalElement != LexicalElements.Symbol_SemiColon)
                        Parse_SingleVariableDeclarationWithExplicitInitialization(current);

                    current.IsLexicalElementExpected(LexicalElements.Symbol_SemiColon);
                    current.MoveToNextExplicit();

                    if (current.LexicalElement != LexicalElements.Symbol_SemiColon)
                        Expressions.Parse(current);

                    current.IsLexicalElementExpected(LexicalElements.Symbol_SemiColon);
                    current.MoveToNextExplicit();

                    // The iterator is read as a statement: for i++ Parse_Unknown sees
                    // Symbol_Plus_Plus after i, steps both tokens and leaves ')' current.
                    if (current.LexicalElement != LexicalElements.Symbol_ParenthesisClose)
                        Parse(current);

                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);
                    current.MoveToNextExplicit();
                }

                /// <summary>
                /// foreach (Type name in expr): for foreach (var item in items), var is one
                /// built-in-type token, item is selected, and items is read as the expression
                /// before ')'.
                /// </summary>
                private static void Parse_Foreach(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisOpen);

                    current.MoveToNextExplicit();
                    Parse_SingleVariableDeclaration(current);

                    current.IsLexicalElementExpected(LexicalElements.In);
                    current.MoveToNextExplicit();

                    Expressions.Parse(current);
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);

                    // Steps over ')'; the loop body is the next statement.
                    current.MoveToNextExplicit();
                }

                /// <summary>
                /// goto name;: the label is stepped over without being selected, then the ';' is
                /// required and consumed here, unlike after break.
                /// </summary>
                private static void Parse_Goto(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    Declarations.ExpectedUnknown(current);

                    current.MoveToNextExplicit();
                    current.IsLexicalElementExpected(LexicalElements.Symbol_SemiColon);
                    current.MoveToNextExplicit();
                }

                /// <summary>
                /// Shared by if, lock, switch and while: keyword, '(', one expression, ')'. Only
                /// the head is consumed.
                /// </summary>
                private static void Parse_ParenthesisScopedExpression(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisOpen);
                    current.MoveToNextExplicit();
                    Expressions.Parse(current);
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);
                    current.MoveToNextExplicit();
                }

                /// <summary>
                /// using (Type name = expr): the resource must be a single declaration with an
                /// initializer; the body follows as the next statement.
                /// </summary>
                private static void Parse_Using(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisOpen);

                    current.MoveToNextExplicit();
                    Parse_SingleVariableDeclarationWithExplicitInitialization(current);

                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);
                    current.MoveToNextExplicit();
                }

                /// <summary>
                /// Reads a statement that starts with a name by peeking one token ahead without
                /// moving. The name is still current when each case begins, so cases that consume
                /// two tokens step over the name and the peeked token.
                /// </summary>
                private static void Parse_Unknown(CSharpParsingState current)
                {
                    switch (current.PeekLexicalElement(1))
                    {
                        // Local call Name(args): the method name is stepped over without being
                        // selected.
                        case LexicalElements.Symbol_ParenthesisOpen:
                            current.MoveToNextExplicit();
                            Expressions.ParseMethodCallArguments(current);
                            return;

                        // Label name: the label is selected for DotNetNaming and its ':' stepped
                        // over.
                        case LexicalElements.Symbol_Colon:
                            Declarations.ExpectedUnknown(current);
                            current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);
                            current.MoveToNextExplicit();
                            return;

                        // i++ or i--: both tokens consumed; the ';' that follows is a separate
                        // statement.
                        case LexicalElements.Symbol_Minus_Minus:
                        case LexicalElements.Symbol_Plus_Plus:
                            current.MoveToNextExplicit();
                            current.MoveToNextExplicit();
                            return;

                        // A dotted chain such as a.b.c is consumed by ReferencedType.Skip, then
                        // the next token decides: '(' is a call, an operator (including '=')
                        // starts an assignment whose right side is one expression, and anything
                        // else is a declaration of a variable of that qualified type.
                        case LexicalElements.Symbol_Dot:
                            ReferencedType.Skip(current);
                            if (current.LexicalElement == LexicalElements.Symbol_ParenthesisOpen)
                            {
                                Expressions.ParseMethodCallArguments(current);
                                return;
                            }
                            if (current.IsLexicalElementMemberOf(LexicalElements.Group_Operators))
                            {
                                current.MoveToNextExplicit();
                                Expressions.Parse(current);
                                return;
                            }
                            Parse_OneOrMoreVariableDeclarationsWithOptionalInitialization(current, LexicalElements.Symbol_SemiColon);
                            return;

                        // Assignment and compound assignment: the name and operator are stepped
                        // over and the right side is read as one expression. For x = 5; the tokens
                        // x and = are stepped, and 5 is read by ParseDefault, which stops on ';'.
                        case LexicalElements.Symbol_Minus_EqualsTo:
                        case LexicalElements.Symbol_Percentage_EqualsTo:
                        case LexicalElements.Symbol_Ampersand_EqualsTo:
                        case LexicalElements.Symbol_Asterix_EqualsTo:
                        case LexicalElements.Symbol_ForwardSlash_EqualsTo:
                        case LexicalElements.Symbol_Caret_EqualsTo:
                        case LexicalElements.Symbol_Pipe_EqualsTo:
                        case LexicalElements.Symbol_Plus_EqualsTo:
                        case LexicalElements.Symbol_AngledBracketOpen_AngledBracketOpen_EqualsTo:
                        case LexicalElements.Symbol_EqualsTo:
                        case LexicalElements.Symbol_AngledBracketClose_AngledBracketClose_EqualsTo:
                            current.MoveToNextExplicit();
                            current.MoveToNextExplicit();
                            Expressions.Parse(current);
                            return;

                        // p->Member: steps over p and '->', requires a name and recurses on it
                        // with the same lookahead.
                        case LexicalElements.Symbol_Minus_AngledBracketClose:
                            current.MoveToNextExplicit();
                            current.MoveToNextExplicit();
                            Declarations.ExpectedUnknown(current);
                            Parse_Unknown(current);
                            return;

                        // The name is stepped over and another name must follow, which makes the
                        // first one a type. For Foo bar = baz; the recursion on bar sees '=' and
                        // reads baz as the right side; bar is not selected on this path, unlike
                        // the dotted-type path above.
                        default:
                            current.MoveToNextExplicit();
                            if (Declarations.IsUnknown(current))
                            {
                                Parse_Unknown(current);
                                return;
                            }
                            throw new ParseException();
                    }
                }

                /// <summary>
                /// Type followed by exactly one name, which is selected; the name must pass
                /// IsUnknown.
                /// </summary>
                private static void Parse_SingleVariableDeclaration(CSharpParsingState current)
                {
                    ReferencedType.Skip(current);
                    Declarations.ExpectedUnknown(current);
                    current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);
                }

                /// <summary>
                /// Adds a required '= expression' to the single declaration, as for and using need.
                /// </summary>
                private static void Parse_SingleVariableDeclarationWithExplicitInitialization(CSharpParsingState current)
                {
                    Parse_SingleVariableDeclaration(current);
                    current.IsLexicalElementExpected(LexicalElements.Symbol_EqualsTo);
                    current.MoveToNextExplicit();
                    Expressions.Parse(current);
                }

                /// <summary>
                /// Reads name [= expr] {, name [= expr]} up to expectedEndToken, which is left
                /// current for the caller. For a = 1, b; with ';' as the end: a is selected, 1 is
                /// read, the ',' is stepped over, b is selected, and the loop stops on ';'.
                /// </summary>
                private static void Parse_OneOrMoreVariableDeclarationsWithOptionalInitialization(CSharpParsingState current, LexicalElements expectedEndToken)
                {
                    while (true)
                    {
                        Declarations.ExpectedUnknown(current);
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);

                        if (current.LexicalElement == LexicalElements.Symbol_EqualsTo)
                        {
                            current.MoveToNextExplicit();
                            Expressions.Parse(current);
                        }

                        // The end test comes before the comma check, so any token other than the
                        // end or ',' throws from that check.
                        if (current.LexicalElement == expectedEndToken)
                            break;
                        current.IsLexicalElementExpected(LexicalElements.Symbol_Comma);
                        current.MoveToNextExplicit();
                    }
                }

                /// <summary>
                /// Handler for '}'; see its table entry.
                /// </summary>
                private static void DoNothing(CSharpParsingState current)
                {

                }

                /// <summary>
                /// Adapts the state's method to the ParseMethod delegate shape for single-keyword
                /// statements.
                /// </summary>
                private static void MoveToNextExplicit(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                }

                /// <summary>
                /// return and throw: keyword, then one expression.
                /// </summary>
                private static void MoveToNextAndParseExpression(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    Expressions.Parse(current);
                }
            }

            /// <summary>
            /// Type-level grammar: delegates, interfaces, classes and structs, their members, and
            /// parameter lists.
            /// </summary>
            public static class Type
            {
                /// <summary>
                /// delegate ReturnType Name(parameters); with the delegate keyword current on
                /// entry. The name is selected; the return type is only skipped.
                /// </summary>
                public static void ParseDelegate(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    current.StartScope(CSharpProcessor.ScopeTypes.Delegate);
                    try
                    {
                        current.MoveToNextExplicit();
                        ReferencedType.Skip(current);

                        Declarations.ExpectedUnknown(current);
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);

                        // '(' must follow the name directly; ParseMethodParameters consumes
                        // through the ')'.
                        current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisOpen);
                        ParseMethodParameters(current);

                        // Commits and steps over the closing ';'.
                        current.IsLexicalElementExpected(LexicalElements.Symbol_SemiColon);
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        // On failure, skips to the next ';' at bracket balance zero and steps over
                        // it.
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_SemiColon);
                    }
                }

                /// <summary>
                /// interface Name&lt;...&gt; ... { members }: ParseTypeName consumes the header
                /// through '{', allowing in/out variance markers on type parameters.
                /// </summary>
                public static void ParseInterface(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    current.StartScope(ScopeTypes.Interface);
                    try
                    {
                        current.MoveToNextExplicit();

                        string ignoredName;
                        // The name is not needed afterwards: interface members are not checked for
                        // constructors.
                        ParseTypeName(current, true, out ignoredName);

                        // Members are read until '}' or end of stream; a member rethrows on
                        // failure, which abandons the rest of the interface through the catch
                        // below.
                        while (current.HasReachedElementOrEndOfStream(LexicalElements.Symbol_CurlyBracketClose) != true)
                            ParseInterfaceMember(current);
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        // Skips from the failing member to the next '}' at bracket balance zero
                        // and steps over it.
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_CurlyBracketClose);
                    }
                }

                /// <summary>
                /// Reads one interface member: optional attributes and event keyword, a type, then
                /// an indexer, a method, a property, or a member ending in ';'.
                /// </summary>
                private static void ParseInterfaceMember(CSharpParsingState current)
                {
                    current.StartScope(CSharpProcessor.ScopeTypes.TypeMember);
                    try
                    {
                        Declarations.ParseAnyAttributeAnnotations(current);
                        if (current.LexicalElement == LexicalElements.Event)
                            current.MoveToNextExplicit();
                        ReferencedType.Skip(current);

                        // Indexer this[...]: the parameters are read, then the accessor block is
                        // skipped to its matching '}' and stepped over, so accessor names are not
                        // inspected.
                        if (current.LexicalElement == LexicalElements.This)
                        {
                            current.MoveToNextExplicit();
                            current.IsLexicalElementExpected(LexicalElements.Symbol_SquaredBracketOpen);
                            ParseIndexerParameters(current);
                            current.SkipToExplicitly(LexicalElements.Symbol_CurlyBracketClose);
                            current.CommitScopeAndMoveToNext();
                            return;
                        }

                        // Member name, selected for DotNetNaming.
                        Declarations.ExpectedUnknown(current);
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);

                        switch (current.LexicalElement)
                        {
                            // Method: parameters through ')', then ';' is required and stepped
                            // over.
                            case LexicalElements.Symbol_ParenthesisOpen:
                                ParseMethodParameters(current);
                                current.IsLexicalElementExpected(LexicalElements.Symbol_SemiColon);
                                current.CommitScopeAndMoveToNext();
                                return;

                            // Property: the accessor block is skipped to its matching '}' and
                            // stepped over.
                            case LexicalElements.Symbol_CurlyBracketOpen:
                                current.SkipToExplicitly(LexicalElements.Symbol_CurlyBracketClose);
                                current.CommitScopeAndMoveToNext();
                                return;

                            // Field-like event, or any member whose name is followed by ';'.
                            case LexicalElements.Symbol_SemiColon:
                                current.CommitScopeAndMoveToNext();
                                return;

                            default:
                                throw new ParseException();
                        }
                    }
                    catch
                    {
                        // The member's scope is rolled back and the exception passed on to
                        // ParseInterface.
                        current.RollbackScope();
                        throw;
                    }
                }

                /// <summary>
                /// class or struct, with the keyword current on entry; ParseTypeName consumes the
                /// header through '{'. The type name is kept so members can recognize constructors.
                /// </summary>
                public static void ParseComplexType(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    // Converts the keyword's element to the scope type with the same numeric
                    // value: LexicalElements.Class and ScopeTypes.Class are both 0x08000000 | 96,
                    // and Struct is 101 in both after the same run of implicit increments.
                    var scopeType = (ScopeTypes)current.LexicalElement;
                    current.StartScope(scopeType);
                    try
                    {
                        current.MoveToNextExplicit();

                        string typeName;
                        // allowVariance is false here, so an in or out marker before a type
                        // parameter fails the name check and throws.
                        ParseTypeName(current, false, out typeName);

                        while (current.HasReachedElementOrEndOfStream(LexicalElements.Symbol_CurlyBracketClose) != true)
                            ParseComplexTypeMember(current, typeName);
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_CurlyBracketClose);
                    }
                }

                /// <summary>
                /// Member of a class or struct. Attributes and any run of modifiers come first.
                /// Then either a constructor (the type name followed by '('), an indexer,
                /// or a type followed by the member name, which is spell-checked. The token after
                /// the name picks field, property, method or initialised field.
                /// </summary>
                private static void ParseComplexTypeMember(CSharpParsingState current, string typeName)
                {
                    current.StartScope(CSharpProcessor.ScopeTypes.TypeMember);
                    try
                    {
                        Declarations.ParseAnyAttributeAnnotations(current);

                        // hasEventModifier records whether event appeared anywhere in the modifier
                        // run, since Event is a Group_Modifiers member and is stepped over with
                        // the rest.
                        bool hasEventModifier = false;
                        while (current.IsLexicalElementMemberOf(LexicalElements.Group_Modifiers))
                        {
                            hasEventModifier |= current.LexicalElement == LexicalElements.Event;
                            current.MoveToNextExplicit();
                        }
                        // Constructor detection by the type name followed by '('. The name is
                        // passed over without being spell-checked.
                        if (current.Token.Text == typeName && current.PeekLexicalElement(1) == LexicalElements.Symbol_ParenthesisOpen)
                            current.MoveToNextExplicit();
                        else
                        {
                            // Otherwise the member type is skipped; its parts are not selected.
                            ReferencedType.Skip(current);

                            // Indexer: this directly after the type.
                            if (current.LexicalElement == LexicalElements.This)
                            {
                                current.MoveToNextExplicit();
                                ParseComplexTypeMember_Indexer(current);
                                current.CommitScopeAndMoveToNext();
                                return;
                            }

                            // Member name, selected for DotNetNaming.
                            Declarations.ExpectedUnknown(current);
                            current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);
                        }

                        // Events are handled before the switch, so event Handler Changed; and the
                        // accessor form both go to ParseComplexTypeMember_Event, which leaves the
                        // ';' or '}' for the commit below to step over.
                        if (hasEventModifier)
                        {
                            ParseComplexTypeMember_Event(current);
                            current.CommitScopeAndMoveToNext();
                            return;
                        }

                        // The token after the name picks the member kind.
                        switch (current.LexicalElement)
                        {
                            // Field or abstract member ending in ';': committed and the ';'
                            // stepped over. The property and initialised-field cases jump here to
                            // do the same with their last token.
                            case LexicalElements.Symbol_SemiColon:
                                current.CommitScopeAndMoveToNext();
                                return;

                            // Property: the accessors are read up to the block's '}', which the
                            // jump to the ';' case then steps over.
                            case LexicalElements.Symbol_CurlyBracketOpen:
                                ParseComplexTypeMember_Property(current);
                                goto case LexicalElements.Symbol_SemiColon;

                            // Method or constructor: ParseComplexTypeMember_Method has already
                            // consumed the ';' or body, so the scope is committed without moving.
                            case LexicalElements.Symbol_ParenthesisOpen:
                                ParseComplexTypeMember_Method(current);
                                current.CommitScope();
                                return;

                            // Initialised field: the value is one expression, which must end on
                            // ';'.
                            case LexicalElements.Symbol_EqualsTo:
                                current.MoveToNextExplicit();
                                Expressions.Parse(current);
                                current.IsLexicalElementExpected(LexicalElements.Symbol_SemiColon);
                                goto case LexicalElements.Symbol_SemiColon;

                            default:
                                throw new ParseException();
                        }
                    }
                    catch
                    {
                        // Rolls the member scope back and passes the exception on to
                        // ParseComplexType.
                        current.RollbackScope();
                        throw;
                    }
                }

                /// <summary>
                /// Reads a property's accessors after '{', leaving the closing '}' current. Each
                /// accessor may carry attributes and modifiers, as in private set, and ends with
                /// ';' for an auto accessor or with a block read by Parse_Scoped.
                /// </summary>
                private static void ParseComplexTypeMember_Property(CSharpParsingState current)
                {
                    current.IsLexicalElementExpected(LexicalElements.Symbol_CurlyBracketOpen);
                    current.MoveToNextExplicit();

                    while (true)
                    {
                        Declarations.ParseAnyAttributeAnnotations(current);
                        while (current.IsLexicalElementMemberOf(LexicalElements.Group_Modifiers) == true)
                            current.MoveToNextExplicit();

                        switch (current.LexicalElement)
                        {
                            case LexicalElements.Symbol_CurlyBracketClose:
                                return;

                            case LexicalElements.Get:
                            case LexicalElements.Set:
                                current.MoveToNextExplicit();
                                switch (current.LexicalElement)
                                {
                                    case LexicalElements.Symbol_SemiColon:
                                        current.MoveToNextExplicit();
                                        break;
                                    case LexicalElements.Symbol_CurlyBracketOpen:
                                        Statements.Parse_Scoped(current);
                                        break;
                                }
                                break;

                            default:
                                throw new ParseException();
                        }
                    }
                }

                /// <summary>
                /// Field-like event ";" returns at once. Otherwise an optional '{' is entered, and
                /// add/remove accessors are read until '}', which is left for the caller.
                /// </summary>
                private static void ParseComplexTypeMember_Event(CSharpParsingState current)
                {
                    switch (current.LexicalElement)
                    {
                        case LexicalElements.Symbol_SemiColon:
                            return;

                        case LexicalElements.Symbol_CurlyBracketOpen:
                            current.MoveToNextExplicit();
                            break;
                    }

                    // Attributes on each accessor are read before the add/remove test.
                    while (true)
                    {
                        Declarations.ParseAnyAttributeAnnotations(current);
                        switch (current.LexicalElement)
                        {
                            case LexicalElements.Symbol_CurlyBracketClose:
                                return;

                            case LexicalElements.Add:
                            case LexicalElements.Remove:
                                current.MoveToNextExplicit();
                                // An add or remove accessor ends with ';' or with a block read by
                                // Parse_Scoped; any other token is met by the next pass of the
                                // loop.
                                switch (current.LexicalElement)
                                {
                                    case LexicalElements.Symbol_SemiColon:
                                        current.MoveToNextExplicit();
                                        break;
                                    case LexicalElements.Symbol_CurlyBracketOpen:
                                        Statements.Parse_Scoped(current);
                                        break;
                                }
                                break;

                            default:
                                throw new ParseException();
                        }
                    }
                }

                /// <summary>
                /// this has already been stepped over, so '[' must be current. Parameters are read
                /// through ']', then the accessor block, leaving its '}' current for the caller's
                /// commit.
                /// </summary>
                private static void ParseComplexTypeMember_Indexer(CSharpParsingState current)
                {
                    current.IsLexicalElementExpected(LexicalElements.Symbol_SquaredBracketOpen);
                    ParseIndexerParameters(current);

                    current.IsLexicalElementExpected(LexicalElements.Symbol_CurlyBracketOpen);
                    current.MoveToNextExplicit();

                    while (true)
                    {
                        Declarations.ParseAnyAttributeAnnotations(current);
                        while (current.IsLexicalElementMemberOf(LexicalElements.Group_Modifiers) == true)
                            current.MoveToNextExplicit();

                        switch (current.LexicalElement)
                        {
                            case LexicalElements.Symbol_CurlyBracketClose:
                                return;

                            // Each indexer accessor must have a block body: Parse_Scoped's check
                            // before it opens a scope throws on anything but '{'.
                            case LexicalElements.Get:
                            case LexicalElements.Set:
                                current.MoveToNextExplicit();
                                Statements.Parse_Scoped(current);
                                break;

                            default:
                                throw new ParseException();
                        }
                    }
                }

                /// <summary>
                /// Consumes a ';'. A body is consumed by Parse_Scoped, including its '}'.
                /// </summary>
                private static void ParseComplexTypeMember_Method(CSharpParsingState current)
                {
                    ParseMethodParameters(current);
                    switch (current.LexicalElement)
                    {
                        case LexicalElements.Symbol_SemiColon:
                            // MoveToNext does not throw, so a ';' as the last token of the input
                            // still ends the method without an exception.
                            current.MoveToNext();
                            return;

                        case LexicalElements.Symbol_CurlyBracketOpen:
                            Statements.Parse_Scoped(current);
                            return;

                        default:
                            throw new ParseException();
                    }
                }

                /// <summary>
                /// Reads a type declaration header and consumes everything through its '{'. name
                /// receives the text of the first token, the declared type name.
                /// </summary>
                private static void ParseTypeName(CSharpParsingState current, bool allowVariance, out string name)
                {
                    name = current.Token.Text;
                    Declarations.ExpectedUnknown(current);
                    current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);

                    // Type parameters <T, U>: each is a name that is selected; with allowVariance
                    // an in or out marker before it is stepped over first.
                    if (current.LexicalElement == LexicalElements.Symbol_AngledBracketOpen)
                    {
                        do
                        {
                            current.MoveToNextExplicit();
                            if (allowVariance)
                            {
                                switch (current.LexicalElement)
                                {
                                    case LexicalElements.Out:
                                    case LexicalElements.In:
                                        current.MoveToNextExplicit();
                                        break;
                                }
                            }
                            Declarations.ExpectedUnknown(current);
                            current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);
                        }
                        while (current.LexicalElement == LexicalElements.Symbol_Comma);

                        current.IsLexicalElementExpected(LexicalElements.Symbol_AngledBracketClose);
                        current.MoveToNextExplicit();
                    }
                    // Base types and where-constraints are skipped unread up to the header's '{'.
                    // Counting starts after the type parameters, so for class Box<T> : IBox where
                    // T : new() { the parentheses of new() raise and lower the count and the first
                    // '{' at balance zero ends the skip.
                    current.SkipToExplicitly(LexicalElements.Symbol_CurlyBracketOpen);
                    // Steps over '{' without throwing at end of stream; the caller's member loop
                    // then runs until '}'.
                    current.MoveToNext();
                }

                /// <summary>
                /// Reads [ parameters ] of an indexer with '[' current; the loop stops at ']',
                /// which is then stepped over.
                /// </summary>
                private static void ParseIndexerParameters(CSharpParsingState current)
                {
                    current.StartScope(CSharpProcessor.ScopeTypes.IndexerProperty);
                    try
                    {
                        current.MoveToNextExplicit();
                        // ParseParameter leaves ']' current after the last parameter and steps
                        // over each ',' between them.
                        while (current.HasReachedElementOrEndOfStream(LexicalElements.Symbol_SquaredBracketClose) != true)
                            ParseParameter(current, LexicalElements.Symbol_SquaredBracketClose);
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        // On failure, skips to the next ']' at bracket balance zero and steps over
                        // it.
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_SquaredBracketClose);
                    }
                }

                /// <summary>
                /// Reads ( parameters ) with '(' current and steps over the closing ')'. Used by
                /// delegates, interface and class methods, and block-bodied lambdas.
                /// </summary>
                public static void ParseMethodParameters(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    // Checked before the scope opens, so a missing '(' throws to the caller rather
                    // than triggering the skip below.
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisOpen);

                    current.StartScope(CSharpProcessor.ScopeTypes.ParameterList);
                    try
                    {
                        current.MoveToNextExplicit();
                        while (current.HasReachedElementOrEndOfStream(LexicalElements.Symbol_ParenthesisClose) != true)
                            ParseParameter(current, LexicalElements.Symbol_ParenthesisClose);
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_ParenthesisClose);
                    }
                }

                /// <summary>
                /// Reads one parameter: attributes, an optional out, params or ref, the type, the
                /// name (selected) and an optional default value. It leaves
                /// endOfParameterListElement current, or steps over the ',' after the parameter.
                /// </summary>
                private static void ParseParameter(CSharpParsingState current, LexicalElements endOfParameterListElement)
                {
                    current.StartScope(CSharpProcessor.ScopeTypes.Parameter);
                    try
                    {
                        Declarations.ParseAnyAttributeAnnotations(current);
                        switch (current.LexicalElement)
                        {
                            // __arglist ends the list: it must be followed directly by ')', and
                            // that ')' is left for the caller's loop.
                            case LexicalElements.ArgList:
                                current.MoveToNextExplicit();
                                current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);
                                current.CommitScope();
                                return;

                            case LexicalElements.Out:
                            case LexicalElements.Params:
                            case LexicalElements.Ref:
                                current.MoveToNextExplicit();
                                break;
                        }

                        ReferencedType.Skip(current);

                        Declarations.ExpectedUnknown(current);
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);

                        // With a default value, the tokens after '=' are walked one by one up to
                        // ',' or the list end, selecting any string literal for XmlFragment. For
                        // string s = "abc") the loop steps over '=', selects "abc" and stops on
                        // ')'.
                        bool hasDefaultValue = current.LexicalElement == LexicalElements.Symbol_EqualsTo;
                        while (true)
                        {
                            if (hasDefaultValue == true && current.LexicalElement == LexicalElements.StringValue)
                                current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.XmlFragment);

                            if (current.LexicalElement == endOfParameterListElement)
                            {
                                current.CommitScope();
                                return;
                            }

                            if (current.LexicalElement == LexicalElements.Symbol_Comma)
                            {
                                current.CommitScopeAndMoveToNext();
                                return;
                            }

                            // Without '=', the name must be followed by ',' or the end element.
                            if (hasDefaultValue != true)
                                throw new ParseException();

                            current.MoveToNextExplicit();
                        }

                    }
                    catch
                    {
                        // Rolls the parameter scope back and rethrows, so the list's catch skips
                        // to its closing bracket.
                        current.RollbackScope();
                        throw;
                    }
                }
            }

            /// <summary>
            /// Expression grammar. A table keyed by the first token picks a handler; a null entry
            /// marks a one-token operand or prefix operator read by ParseDefault. After a handler
            /// returns, Parse inspects the following token to decide whether the expression goes
            /// on.
            /// </summary>
            public static class Expressions
            {
                private delegate void ParseMethod(CSharpParsingState current);
                /// <summary>
                /// Built once in the static constructor and only read afterwards. TryGetValue tells
                /// a missing entry from an entry whose value is null, and Parse relies on that
                /// difference.
                /// </summary>
                private static Dictionary<LexicalElements, ParseMethod> expressions;
                static Expressions()
                {
                    expressions = new Dictionary<LexicalElements, ParseMethod>();
                    // Unary operators have null entries: ParseDefault steps over the operator and
                    // then parses the operand, as in -x or !flag.
                    expressions.Add(LexicalElements.Symbol_Minus, null);
                    expressions.Add(LexicalElements.Symbol_Minus_Minus, null);
                    expressions.Add(LexicalElements.Symbol_ExclamationMark, null);
                    expressions.Add(LexicalElements.Symbol_Tilde, null);
                    expressions.Add(LexicalElements.Symbol_Plus, null);
                    expressions.Add(LexicalElements.Symbol_Plus_Plus, null);

                    // sizeof(T) and typeof(T): the parenthesised part is a type, not an
                    // expression.
                    expressions.Add(LexicalElements.SizeOf, new ParseMethod(Parse_ParenthesisScopedType));
                    expressions.Add(LexicalElements.TypeOf, new ParseMethod(Parse_ParenthesisScopedType));

                    // '(' may start a lambda, a cast or a parenthesised expression;
                    // Parse_ParenthesisOpen decides.
                    expressions.Add(LexicalElements.Symbol_ParenthesisOpen, new ParseMethod(Parse_ParenthesisOpen));

                    // A built-in type at the start of an expression must be followed by '.' and a
                    // member, as in int.MaxValue or int.Parse(s).
                    expressions.Add(LexicalElements.Bool, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.Byte, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.Char, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.Decimal, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.Double, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.Float, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.Int, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.Long, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.Object, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.SByte, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.Short, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.String, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.UInt, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.ULong, new ParseMethod(Parse_StaticMethod));
                    expressions.Add(LexicalElements.UShort, new ParseMethod(Parse_StaticMethod));

                    // Literals: the token itself is the whole operand. String literals have a
                    // handler instead, because their text is selected for XmlFragment.
                    expressions.Add(LexicalElements.CharValue, null);
                    expressions.Add(LexicalElements.StringValue, new ParseMethod(Parse_StringValue));
                    expressions.Add(LexicalElements.IntegerValue, null);
                    expressions.Add(LexicalElements.RealValue, null);
                    expressions.Add(LexicalElements.False, null);
                    expressions.Add(LexicalElements.Null, null);
                    expressions.Add(LexicalElements.True, null);

                    // from starts a query expression; this entry is found before the identifier
                    // test, which would otherwise accept from outside a Query scope.
                    expressions.Add(LexicalElements.From, new ParseMethod(Query.Parse_From));

                    expressions.Add(LexicalElements.Base, new ParseMethod(Parse_Base));
                    expressions.Add(LexicalElements.This, new ParseMethod(Parse_This));
                    // value, as in a property setter, is a plain operand.
                    expressions.Add(LexicalElements.Value, null);

                    expressions.Add(LexicalElements.New, new ParseMethod(Parse_New));
                    expressions.Add(LexicalElements.StackAlloc, new ParseMethod(Parse_StackAlloc));

                    // __makeref, __reftype and __refvalue take one parenthesised expression;
                    // __arglist is read the same way.
                    expressions.Add(LexicalElements.MakeRef, new ParseMethod(Parse_ParenthesisScopedExpression));
                    expressions.Add(LexicalElements.RefType, new ParseMethod(Parse_ParenthesisScopedExpression));
                    expressions.Add(LexicalElements.RefValue, new ParseMethod(Parse_ParenthesisScopedExpression));

                    expressions.Add(LexicalElements.ArgList, new ParseMethod(Parse_ParenthesisScopedExpression));
                }

                /// <summary>
                /// Reads one expression and leaves the token after it current. Operators chain by
                /// recursion: for a + b * c, a is read, '+' is stepped over and Parse recurses on b
                /// * c, so no precedence is applied; only the expression's extent is found.
                /// </summary>
                public static void Parse(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    // An immediate ')' is an empty expression and nothing is consumed. This lets
                    // Foo() pass through ParseCallArguments, whose first Parse call sees ')' at
                    // once.
                    if (current.LexicalElement == LexicalElements.Symbol_ParenthesisClose)
                        return;

                    ParseMethod specificExpressionMethod;
                    if (expressions.TryGetValue(current.LexicalElement, out specificExpressionMethod) != true)
                    {
                        // A token that has no entry and cannot be a name, such as '{' or '&',
                        // throws.
                        if (Declarations.IsUnknown(current) != true)
                            throw new ParseException();
                        // Names, and contextual words accepted as names in the current scope, go
                        // to Parse_Unknown.
                        specificExpressionMethod = new ParseMethod(Parse_Unknown);
                    }

                    if (specificExpressionMethod == null)
                    {
                        ParseDefault(current);
                        return;
                    }

                    specificExpressionMethod(current);
                    // The token after the operand decides whether the expression continues.
                    switch (current.LexicalElement)
                    {
                        // Delimiters end the expression and are left for the caller.
                        case LexicalElements.Symbol_ParenthesisClose:
                        case LexicalElements.Symbol_Comma:
                        case LexicalElements.Symbol_SemiColon:
                        case LexicalElements.Symbol_SquaredBracketClose:
                        case LexicalElements.Symbol_CurlyBracketClose:
                            return;

                        // x is T or x as T: the type is consumed and the expression ends right
                        // after it.
                        case LexicalElements.As:
                        case LexicalElements.Is:
                            current.MoveToNextExplicit();
                            ReferencedType.Skip(current);
                            return;

                        // An index or element access after the operand, read as bracketed
                        // arguments.
                        case LexicalElements.Symbol_SquaredBracketOpen:
                            Parse_SquaredBracketOpen(current);
                            return;

                        default:
                            // An operator continues the expression: it is stepped over and the
                            // right side parsed by recursion. '.', '?', ':' and '=>' are
                            // Group_Operators members too, so for c ? a : b both branches are
                            // read, and for x => x + 1 the lambda body is read as the right side.
                            if (current.IsLexicalElementMemberOf(LexicalElements.Group_Operators))
                            {
                                current.MoveToNextExplicit();
                                Parse(current);
                            }
                            // Any other token ends the expression and stays current, such as a
                            // query word after a query's source.
                            break;
                    }
                }

                /// <summary>
                /// Handles one-token operands and prefix operators alike: the current token is
                /// stepped over, a delimiter ends the expression, an operator is stepped over too,
                /// and Parse continues on what follows. For 5 + 3 the 5 and '+' are stepped and
                /// Parse reads 3; for !flag the '!' is stepped and, flag not being an operator,
                /// Parse reads flag.
                /// </summary>
                private static void ParseDefault(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    switch (current.LexicalElement)
                    {
                        case LexicalElements.Symbol_ParenthesisClose:
                        case LexicalElements.Symbol_Comma:
                        case LexicalElements.Symbol_SemiColon:
                        case LexicalElements.Symbol_SquaredBracketClose:
                        case LexicalElements.Symbol_CurlyBracketClose:
                            return;
                    }

                    if (current.IsLexicalElementMemberOf(LexicalElements.Group_Operators))
                        current.MoveToNextExplicit();
                    Parse(current);
                }

                /// <summary>
                /// keyword ( type ): the type is skipped by ReferencedType and must be followed by
                /// ')'.
                /// </summary>
                private static void Parse_ParenthesisScopedType(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisOpen);
                    current.MoveToNextExplicit();
                    ReferencedType.Skip(current);
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);
                    current.MoveToNextExplicit();
                }

                /// <summary>
                /// Reads an expression starting with '(' by first looking past its matching ')'.
                /// </summary>
                private static void Parse_ParenthesisOpen(CSharpParsingState current)
                {
                    current.StartScope(ScopeTypes.Parenthesis);
                    try
                    {
                        // PeekSkipOver finds the ')' that matches the current '(' without moving:
                        // the '(' itself raises the count, and only the balancing ')' brings it
                        // back to zero.
                        var closingNode = current.PeekSkipOver(LexicalElements.Symbol_ParenthesisClose);
                        if (closingNode != null && closingNode.Next != null)
                        {
                            switch (closingNode.Next.Token.LexicalElement)
                            {
                                //lambda
                                case LexicalElements.Symbol_CurlyBracketOpen:
                                    // '{' after the ')' means a parameter list with a block body.
                                    // The Parenthesis scope is committed first; the parameter list
                                    // and the block then open and close scopes of their own.
                                    current.CommitScope();
                                    Type.ParseMethodParameters(current);
                                    Statements.Parse_Scoped(current);
                                    return;

                                //lambda
                                case LexicalElements.Symbol_EqualsTo_AngledBracketClose:
                                    // '=>' after the ')' means a lambda with a parenthesised list
                                    // of plain parameter names. The body is read as one statement,
                                    // so for (x) => Foo(x) the body is a call read by
                                    // Statements.Parse_Unknown.
                                    Parse_LambdaParameters(current);
                                    current.IsLexicalElementExpected(LexicalElements.Symbol_EqualsTo_AngledBracketClose);
                                    current.MoveToNextExplicit();
                                    Statements.Parse(current);
                                    current.CommitScope();
                                    return;
                            }
                        }

                        // Steps inside the '(' for the cast probe or the inner expression.
                        current.MoveToNextExplicit();
                        // Non-throwing probe in a scope of its own. A type followed directly by ')'
                        // is read as a cast, and the operand after it is parsed. Otherwise the
                        // probe is rolled back and the contents are parsed as an expression.
                        current.StartScope(ScopeTypes.ReferencedType);
                        if (ReferencedType.Skip(current, throwError: false) && current.PeekLexicalElement(0) == LexicalElements.Symbol_ParenthesisClose)
                        {
                            // Two commits: the probe's ReferencedType scope, then the Parenthesis
                            // scope while stepping over ')'. The cast's operand is read next; for
                            // (Foo)bar that is bar. A parenthesised single name followed by an
                            // operator, as in (a) + b, also takes this path, and + b is then read
                            // as a unary operand, which consumes the same tokens.
                            current.CommitScope();
                            current.CommitScopeAndMoveToNext();
                            Parse(current);
                            return;
                        }

                        // Not a cast: the probe is undone and the inside is read as an expression
                        // that must end on ')'.
                        current.RollbackScope();
                        Parse(current);
                        current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        // On failure, skips to the next ')' at bracket balance zero and steps over
                        // it.
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_ParenthesisClose);
                    }
                }

                /// <summary>
                /// "int.Parse(...)" style call, or "int.MaxValue" style member, on a built-in type.
                /// The member name is stepped over without being spell-checked.
                /// </summary>
                private static void Parse_StaticMethod(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    current.IsLexicalElementExpected(LexicalElements.Symbol_Dot);
                    current.MoveToNextExplicit();
                    Declarations.ExpectedUnknown(current);
                    current.MoveToNextExplicit();
                    if (current.LexicalElement == LexicalElements.Symbol_ParenthesisOpen)
                        ParseMethodCallArguments(current);
                }

                /// <summary>
                /// The literal's text is selected for XmlFragment; this is the path by which string
                /// literals in code reach spell checking.
                /// </summary>
                private static void Parse_StringValue(CSharpParsingState current)
                {
                    current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.XmlFragment);
                }

                /// <summary>
                /// base.Member: the dot is required, and the member is read like any name operand,
                /// including a following call or index.
                /// </summary>
                private static void Parse_Base(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    current.IsLexicalElementExpected(LexicalElements.Symbol_Dot);
                    current.MoveToNextExplicit();
                    Declarations.ExpectedUnknown(current);
                    Parse_Unknown(current);
                }

                /// <summary>
                /// this alone, as when passed as an argument, is just stepped over; this.Member
                /// reads the member like a name operand.
                /// </summary>
                private static void Parse_This(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    switch (current.LexicalElement)
                    {
                        case LexicalElements.Symbol_Dot:
                            current.MoveToNextExplicit();
                            Declarations.ExpectedUnknown(current);
                            Parse_Unknown(current);
                            return;
                    }
                }

                /// <summary>
                /// Reads the part after new: an implicit array new[] { ... }, an explicit array T[]
                /// { ... }, a constructor call T(args), or a sized array T[n]. After any of these
                /// Parse inspects the following token as usual.
                /// </summary>
                private static void Parse_New(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    // new[] is tested before the type is skipped, since the '[' directly after new
                    // has no type in front of it.
                    if (Parse_NewArrayInitializer(current))
                        return;

                    // The type is skipped. For new Foo[n] the skip itself consumes [n]; for new
                    // int[n] the skip stops after int and the '[' case below reads n as a
                    // bracketed argument.
                    ReferencedType.Skip(current);
                    if (Parse_NewArrayInitializer(current))
                        return;

                    switch (current.LexicalElement)
                    {
                        case LexicalElements.Symbol_ParenthesisOpen:
                            ParseMethodCallArguments(current);
                            return;
                        case LexicalElements.Symbol_SquaredBracketOpen:
                            Parse_SquaredBracketOpen(current);
                            return;
                    }
                }

                /// <summary>
                /// Only '[' directly followed by ']' counts. Both are stepped over and the braces
                /// are read like call arguments, one expression per element: for new[] { 1, 2 }
                /// both numbers are read by ParseDefault and the '}' is stepped over.
                /// </summary>
                private static bool Parse_NewArrayInitializer(CSharpParsingState current)
                {
                    if (current.LexicalElement != LexicalElements.Symbol_SquaredBracketOpen
                        || current.PeekLexicalElement(1) != LexicalElements.Symbol_SquaredBracketClose)
                    {
                        return false;
                    }

                    current.MoveToNextExplicit();
                    current.MoveToNextExplicit();
                    ParseCallArguments(current, LexicalElements.Symbol_CurlyBracketOpen, LexicalElements.Symbol_CurlyBracketClose);
                    return true;
                }

                /// <summary>
                /// stackalloc T[n]: for a built-in T the skip stops after the keyword and Parse
                /// then reads [n] through its '[' case; for other types the skip consumes the
                /// brackets itself.
                /// </summary>
                private static void Parse_StackAlloc(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    ReferencedType.Skip(current);
                }

                /// <summary>
                /// A name operand: ReferencedType.Skip consumes a dotted chain and any generic
                /// arguments, then a call or an index may follow. Names read as expressions are not
                /// selected.
                /// </summary>
                private static void Parse_Unknown(CSharpParsingState current)
                {
                    ReferencedType.Skip(current);
                    switch (current.LexicalElement)
                    {
                        case LexicalElements.Symbol_ParenthesisOpen:
                            ParseMethodCallArguments(current);
                            return;
                        case LexicalElements.Symbol_SquaredBracketOpen:
                            Parse_SquaredBracketOpen(current);
                            return;
                    }
                }

                /// <summary>
                /// Bracketed arguments such as an index [i, j]; the named-argument check in
                /// ParseCallArguments applies here as well.
                /// </summary>
                private static void Parse_SquaredBracketOpen(CSharpParsingState current)
                {
                    ParseCallArguments(current, LexicalElements.Symbol_SquaredBracketOpen, LexicalElements.Symbol_SquaredBracketClose);
                }

                /// <summary>
                /// Reads lambda parameters after '(' through the matching ')', which is stepped
                /// over.
                /// </summary>
                private static void Parse_LambdaParameters(CSharpParsingState current)
                {
                    current.StartScope(ScopeTypes.ParameterList);
                    try
                    {
                        current.MoveToNextExplicit();
                        while (current.HasReachedElementOrEndOfStream(LexicalElements.Symbol_ParenthesisClose) != true)
                            Parse_LambdaParameter(current);
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_ParenthesisClose);
                    }
                }

                /// <summary>
                /// Lambda parameter name, spell-checked, with optional ref or out. A type is not
                /// accepted here. Any token other than ',' or ')' after the name fails the
                /// parameter.
                /// </summary>
                private static void Parse_LambdaParameter(CSharpParsingState current)
                {
                    current.StartScope(ScopeTypes.Parameter);
                    try
                    {
                        switch (current.LexicalElement)
                        {
                            case LexicalElements.Out:
                            case LexicalElements.Ref:
                                current.MoveToNextExplicit();
                                break;
                        }

                        Declarations.ExpectedUnknown(current);
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);
                        switch (current.LexicalElement)
                        {
                            case LexicalElements.Symbol_ParenthesisClose:
                                current.CommitScope();
                                return;
                            case LexicalElements.Symbol_Comma:
                                current.CommitScopeAndMoveToNext();
                                return;
                        }
                        throw new ParseException();
                    }
                    catch
                    {
                        current.RollbackScope();
                        throw;
                    }
                }

                /// <summary>
                /// keyword ( expression ): exactly one expression inside the parentheses.
                /// </summary>
                private static void Parse_ParenthesisScopedExpression(CSharpParsingState current)
                {
                    current.MoveToNextExplicit();
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisOpen);
                    current.MoveToNextExplicit();
                    Parse(current);
                    current.IsLexicalElementExpected(LexicalElements.Symbol_ParenthesisClose);
                    current.MoveToNextExplicit();
                }

                /// <summary>
                /// Public entry for argument lists in parentheses, used by statements and
                /// attributes as well as expressions.
                /// </summary>
                public static void ParseMethodCallArguments(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    ParseCallArguments(current, LexicalElements.Symbol_ParenthesisOpen, LexicalElements.Symbol_ParenthesisClose);
                }

                private static void ParseCallArguments(CSharpParsingState current, LexicalElements startElement, LexicalElements endElement)
                {
                    current.IsLexicalElementExpected(startElement);
                    current.StartScope(ScopeTypes.CallArguments);
                    try
                    {
                        current.MoveToNextExplicit();

                        while (true)
                        {
                            if (Declarations.IsUnknown(current))
                            {
                                if (current.PeekLexicalElement(1) == LexicalElements.Symbol_Colon)
                                {
                                    current.MoveToNextExplicit();
                                    current.MoveToNextExplicit();
                                }
                            }
                            Parse(current);

                            if (current.LexicalElement != LexicalElements.Symbol_Comma)
                                break;

                            current.MoveToNextExplicit();
                        }
                        if (current.LexicalElement != endElement)
                            throw new ParseException();

                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        current.RollbackScopeAndSkipOver(endElement, LexicalElements.Symbol_SemiColon);
                    }
                }
            }

            public static class Declarations
            {
                public static void Parse(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    switch (current.LexicalElement)
                    {
                        case LexicalElements.Using:
                            ParseUsing(current);
                            return;

                        case LexicalElements.Symbol_SquaredBracketOpen:
                            ParseAnyAttributeAnnotations(current);
                            return;

                        case LexicalElements.NameSpace:
                            ParseNameSpace(current);
                            return;

                        case LexicalElements.Delegate:
                            Type.ParseDelegate(current);
                            return;

                        case LexicalElements.Enum:
                            ParseEnum(current);
                            return;

                        case LexicalElements.Interface:
                            Type.ParseInterface(current);
                            return;

                        case LexicalElements.Class:
                        case LexicalElements.Struct:
                            Type.ParseComplexType(current);
                            return;

                        default:
                            if (current.IsLexicalElementMemberOf(LexicalElements.Group_Modifiers))
                            {
                                current.MoveToNextExplicit();
                                return;
                            }
                            throw new ParseException();
                    }
                }

                public static void ParseAnyAttributeAnnotations(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    while (current.LexicalElement == LexicalElements.Symbol_SquaredBracketOpen)
                    {
                        current.StartScope(CSharpProcessor.ScopeTypes.AttributeAnnotation);
                        try
                        {
                            do
                            {
                                current.MoveToNextExplicit();
                                if (current.IsLexicalElementMemberOf(LexicalElements.Group_Modifiers))
                                {
                                    current.MoveToNextExplicit();
                                    current.IsLexicalElementExpected(LexicalElements.Symbol_Colon);
                                    current.MoveToNextExplicit();
                                }

                                ExpectedUnknown(current);
                                ReferencedType.Skip(current);

                                if (current.LexicalElement == LexicalElements.Symbol_ParenthesisOpen)
                                    Expressions.ParseMethodCallArguments(current);
                            }
                            while (current.LexicalElement == LexicalElements.Symbol_Comma);

                            current.IsLexicalElementExpected(LexicalElements.Symbol_SquaredBracketClose);
                            current.CommitScopeAndMoveToNext();
                        }
                        catch
                        {
                            current.RollbackScopeAndSkipOver(LexicalElements.Symbol_SquaredBracketClose);
                        }
                    }
                }

                private static void ParseUsing(CSharpParsingState current)
                {
                    current.StartScope(ScopeTypes.Using);
                    try
                    {
                        current.MoveToNextExplicit();

                        ExpectedUnknown(current);
                        if (current.PeekLexicalElement(1) == LexicalElements.Symbol_EqualsTo)
                        {
                            ExpectedUnknown(current);
                            current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);
                            current.IsLexicalElementExpected(LexicalElements.Symbol_EqualsTo);
                        }

                        current.SkipToExplicitly(LexicalElements.Symbol_SemiColon);
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_SemiColon);
                    }
                }

                private static void ParseNameSpace(CSharpParsingState current)
                {
                    current.StartScope(ScopeTypes.NameSpace);
                    try
                    {
                        do
                        {
                            current.MoveToNextExplicit();
                            ExpectedUnknown(current);
                            current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);
                        }
                        while (current.LexicalElement == LexicalElements.Symbol_Dot);

                        current.IsLexicalElementExpected(LexicalElements.Symbol_CurlyBracketOpen);
                        current.MoveToNextExplicit();
                        while (current.HasReachedElementOrEndOfStream(LexicalElements.Symbol_CurlyBracketClose) != true)
                            try
                            {
                                Parse(current);
                            }
                            catch
                            {
                                current.MoveToNextExplicit();
                            }
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_CurlyBracketClose);
                    }
                }

                private static void ParseEnum(CSharpParsingState current)
                {
                    current.StartScope(ScopeTypes.Enum);
                    try
                    {
                        current.MoveToNextExplicit();
                        ExpectedUnknown(current);
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);

                        current.IsLexicalElementExpected(LexicalElements.Symbol_CurlyBracketOpen);
                        current.MoveToNextExplicit();
                        while (current.HasReachedElementOrEndOfStream(LexicalElements.Symbol_CurlyBracketClose) != true)
                            ParseEnumMember(current);
                        current.CommitScopeAndMoveToNext();
                    }
                    catch
                    {
                        current.RollbackScopeAndSkipOver(LexicalElements.Symbol_CurlyBracketClose);
                    }
                }

                private static void ParseEnumMember(CSharpParsingState current)
                {
                    current.StartScope(CSharpProcessor.ScopeTypes.TypeMember);
                    try
                    {
                        ParseAnyAttributeAnnotations(current);

                        ExpectedUnknown(current);
                        current.SelectTokenUsingProcessorAndMoveToNext(ProcessorType.DotNetNaming);

                        switch (current.LexicalElement)
                        {
                            case LexicalElements.Symbol_CurlyBracketClose:
                                current.CommitScope();
                                return;

                            case LexicalElements.Symbol_Comma:
                                current.CommitScopeAndMoveToNext();
                                return;

                            case LexicalElements.Symbol_EqualsTo:
                                current.MoveToNextExplicit();
                                while (true)
                                {
                                    switch (current.LexicalElement)
                                    {
                                        case LexicalElements.Symbol_Comma:
                                            current.CommitScopeAndMoveToNext();
                                            return;

                                        case LexicalElements.Symbol_CurlyBracketClose:
                                            current.CommitScope();
                                            return;
                                    }
                                    current.MoveToNextExplicit();
                                }

                            default:
                                throw new ParseException();
                        }
                    }
                    catch
                    {
                        current.RollbackScope();
                        throw;
                    }
                }

                public static void ExpectedUnknown(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    if (IsUnknown(current) != true)
                        throw new ParseException();
                }

                public static bool IsUnknown(CSharpParsingState current)
                {
                    if (current == null)
                        throw new ArgumentNullException("current");

                    if (current.LexicalElement == LexicalElements.Unknown)
                        return true;

                    if (current.IsLexicalElementMemberOf(LexicalElements.Group_ContextualKeywords))
                    {
                        switch (current.LexicalElement)
                        {
                            case LexicalElements.Assembly:
                            case LexicalElements.Field:
                            case LexicalElements.Method:
                            case LexicalElements.Module:
                            case LexicalElements.Type:
                                return current.CurrentScopeType != ScopeTypes.AttributeAnnotation;

                            case LexicalElements.Dynamic:
                            case LexicalElements.Global:
                            case LexicalElements.Var:
                            case LexicalElements.Yield:
                                return current.CurrentScopeType != ScopeTypes.ScopedStatements;

                            case LexicalElements.Ascending:
                            case LexicalElements.By:
                            case LexicalElements.Descending:
                            case LexicalElements.Equals:
                            case LexicalElements.From:
                            case LexicalElements.Group:
                            case LexicalElements.Into:
                            case LexicalElements.Join:
                            case LexicalElements.Let:
                            case LexicalElements.On:
                            case LexicalElements.OrderBy:
                            case LexicalElements.Select:
                            case LexicalElements.Where:
                                return current.CurrentScopeType != ScopeTypes.Query;

                            case LexicalElements.Add:
                            case LexicalElements.Get:
                            case LexicalElements.Partial:
                            case LexicalElements.Remove:
                            case LexicalElements.Set:
                            case LexicalElements.Value:
                                return true;
                        }
                    }
                    return false;
                }
            }
        }

        public class CSharpParsingState : ScopedParsingState<ScopeTypes>
        {
            public CSharpParsingState(TokenNode currentNode)
                : base(currentNode)
            {
                StartScope(ScopeTypes.None);
                ProcessSilentTokens(startOfFile: true);
            }

            private void ProcessSilentTokens(bool startOfFile)
            {
                while (HasNode)
                {
                    switch (LexicalElement)
                    {
                        case LexicalElements.PreprocessorDefine:
                            DefineLocalSymbol(startOfFile, true);
                            continue;
                        case LexicalElements.PreprocessorUndefine:
                            DefineLocalSymbol(startOfFile, false);
                            continue;
                        case LexicalElements.PreprocessorIf:
                            Process_If();
                            continue;
                        case LexicalElements.PreprocessorElseIf:
                            Process_ElseIf();
                            continue;
                        case LexicalElements.PreprocessorElse:
                            Process_Else();
                            continue;
                        case LexicalElements.PreprocessorEndIf:
                            Process_EndIf();
                            continue;
                        case LexicalElements.PreprocessorError:
                        case LexicalElements.PreprocessorWarning:
                            Process_Feedback();
                            continue;
                        case LexicalElements.PreprocessorLine:
                        case LexicalElements.PreprocessorPragma:
                            SkipToNextLine();
                            continue;
                        case LexicalElements.PreprocessorEndRegion:
                        case LexicalElements.PreprocessorRegion:
                            SelectTokenUsingProcessorAndMoveToNext(ProcessorType.XmlFragment);
                            continue;
                        case LexicalElements.Comment:
                        case LexicalElements.XmlComment:
                            SelectTokenUsingProcessorAndMoveToNext(ProcessorType.XmlFragment);
                            continue;

                    }
                    break;
                }
            }

            /// <summary>
            /// Skips an excluded branch, starting with the current token: the first one after the
            /// directive line that the caller has consumed. It stops on #elif or #else at nesting
            /// depth zero, leaving that directive current for the caller's loop. It also stops once
            /// an #endif drives the counter below zero, or at end of stream. Nested #if lines raise
            /// the counter and #endif lines lower it, so a nested #endif does not stop the skip.
            /// </summary>
            private void SkipConditionalBranch()
            {
                int depthOfNestedIfElse = 0;
                if (HasNode == false)
                    return;
                do
                {
                    switch (LexicalElement)
                    {
                        case LexicalElements.PreprocessorIf:
                            depthOfNestedIfElse++;
                            goto case LexicalElements.PreprocessorElse;
                        case LexicalElements.PreprocessorEndIf:
                            depthOfNestedIfElse--;
                            break;
                        case LexicalElements.PreprocessorElseIf:
                        case LexicalElements.PreprocessorElse:
                            if (depthOfNestedIfElse == 0)
                                return;
                            break;
                    }
                }
                while (0 <= depthOfNestedIfElse && base.MoveToNext());
            }

            private void DefineLocalSymbol(bool startOfFile, bool isDefined)
            {
                if (startOfFile)
                {
                    var symbol = Token.Text.Trim();
                    if (symbol.Any(c => char.IsWhiteSpace(c)) != true)
                        localDefinedPreprocessorSymbols[symbol] = isDefined;
                }
                base.MoveToNext();
            }

            private void Process_If()
            {
                bool shouldInclude = ShouldIncludeSection();
                preprocessorConditionStack.Add(shouldInclude);
                if (shouldInclude == false)
                    SkipConditionalBranch();
            }

            private void Process_ElseIf()
            {
                // The condition is always evaluated, which consumes the #elif line, so the skip
                // starts on the next line. With a true condition and no open #if, the property
                // throws InvalidOperationException.
                if (ShouldIncludeSection()
                    && CurrentConditionHadPreviousInclusion == false)
                {
                    CurrentConditionHadPreviousInclusion = true;
                    return;
                }
                SkipConditionalBranch();
            }

            private void Process_Else()
            {
                if (CurrentConditionHadPreviousInclusion == false)
                {
                    base.MoveToNext();
                    return;
                }
                SkipToNextLine();
                SkipConditionalBranch();
            }

            private void Process_EndIf()
            {
                if (preprocessorConditionStack.Count > 0)
                    preprocessorConditionStack.RemoveAt(preprocessorConditionStack.Count - 1);

                SkipToNextLine();
            }

            private void Process_Feedback()
            {
                SkipToNextLine(() =>
                    SelectTokenUsingProcessor(ProcessorType.XmlFragment));
            }

            private readonly HashSet<string> globalDefinedPreprocessorSymbols = new HashSet<string>();
            private readonly Dictionary<string, bool> localDefinedPreprocessorSymbols = new Dictionary<string, bool>();
            private readonly List<bool> preprocessorConditionStack = new List<bool>();
            private static readonly Token tokenTrue = new Token("true", 0, 0, new DocumentPosition(0, 0), LexicalElements.True);
            private static readonly Token tokenFalse = new Token("false", 0, 0, new DocumentPosition(0, 0), LexicalElements.False);

            private bool ShouldIncludeSection()
            {
                try
                {
                    var expressionList = new List<Token>();
                    SkipToNextLine(() => expressionList.Add(Token));
                    return EvaluateWithSymbolAndParenthesisSubstitution(expressionList, offset: 0);
                }
                catch
                {
                    return false;
                }
            }

            private bool EvaluateWithSymbolAndParenthesisSubstitution(List<Token> expressionList, int offset)
            {
                for (int i = offset; i < expressionList.Count; i++)
                {
                    Token token = expressionList[i];
                    switch (token.LexicalElement)
                    {
                        case LexicalElements.Unknown:
                            SubstituteToken(expressionList, i, condition: IsDefined(token.Text));
                            break;
                        case LexicalElements.Symbol_ParenthesisOpen:
                            SubstituteToken(expressionList, i, condition: EvaluateWithSymbolAndParenthesisSubstitution(expressionList, i + 1));
                            break;
                        case LexicalElements.Symbol_ParenthesisClose:
                            var result = EvaluateWithNegationSubstitution(expressionList, offset, ref i);
                            expressionList.RemoveRange(offset - 1, i - offset + 1);
                            return result;
                    }
                }
                int end = expressionList.Count;
                return EvaluateWithNegationSubstitution(expressionList, 0, ref end);
            }

            private bool EvaluateWithNegationSubstitution(List<Token> expressionList, int offset, ref int end)
            {
                for (int i = offset; i < end; i++)
                {
                    Token token = expressionList[i];
                    if (token.LexicalElement == LexicalElements.Symbol_ExclamationMark)
                    {
                        if (end <= i + 1)
                            throw new ParseException();
                        var nextToken = expressionList[i + 1];
                        switch (nextToken.LexicalElement)
                        {
                            case LexicalElements.Null:
                                break;
                            case LexicalElements.True:
                                expressionList.RemoveAt(i);
                                SubstituteToken(expressionList, i, condition: false);
                                end--;
                                break;
                            case LexicalElements.False:
                                expressionList.RemoveAt(i);
                                SubstituteToken(expressionList, i, condition: true);
                                end--;
                                break;
                            case LexicalElements.Symbol_ExclamationMark:
                                expressionList.RemoveRange(i, 2);
                                end -= 2; i--;
                                break;
                        }
                    }
                }

                return EvaluateWithOperatorSubstitution(expressionList, offset, ref end);
            }

            /// <summary>
            /// Binary operators are reduced in C#'s order of precedence, each left to right: ==
            /// first, then !=, then &amp;&amp;, then ||. Worked example: [true, ||, false,
            /// &amp;&amp;, false] → &amp;&amp; gives [true, ||, false] → || gives [true]. Exactly
            /// one token must remain.
            /// </summary>
            private bool EvaluateWithOperatorSubstitution(List<Token> expressionList, int offset, ref int end)
            {
                SubstituteOperator(expressionList, offset, ref end, LexicalElements.Symbol_EqualsTo_EqualsTo,
                    (a, b) => a == b);

                SubstituteOperator(expressionList, offset, ref end, LexicalElements.Symbol_ExclamationMark_EqualsTo,
                    (a, b) => a != b);

                SubstituteOperator(expressionList, offset, ref end, LexicalElements.Symbol_Ampersand_Ampersand,
                    (a, b) => a && b);

                SubstituteOperator(expressionList, offset, ref end, LexicalElements.Symbol_Pipe_Pipe,
                    (a, b) => a || b);

                if (end - offset != 1)
                    throw new ParseException();

                return GetValue(expressionList[offset]);
            }

            private void SubstituteOperator(
                List<Token> expressionList,
                int offset,
                ref int end,
                LexicalElements operatorElement,
                Func<bool, bool, bool> performOperator)
            {
                for (int i = offset; i < end - 2; i++)
                {
                    Token left = expressionList[i],
                        op = expressionList[i + 1],
                        right = expressionList[i + 2];
                    if (op.LexicalElement == operatorElement)
                    {
                        expressionList.RemoveRange(i, 2);
                        end -= 2;
                        SubstituteToken(expressionList, i, condition: performOperator(GetValue(left), GetValue(right)));
                        i--;
                    }
                }
            }

            private bool IsDefined(string symbol)
            {
                bool isDefined;
                if (localDefinedPreprocessorSymbols.TryGetValue(symbol, out isDefined))
                    return isDefined;
                return globalDefinedPreprocessorSymbols.Contains(symbol);
            }

            private bool GetValue(Token token)
            {
                switch (token.LexicalElement)
                {
                    case LexicalElements.True:
                        return true;
                    case LexicalElements.False:
                        return false;
                    default:
                        throw new ParseException();
                }
            }

            private void SubstituteToken(List<Token> expressionList, int index, bool condition)
            {
                var token = condition ? tokenTrue : tokenFalse;
                if (expressionList.Count <= index)
                    throw new ParseException();
                expressionList[index] = token;
            }

            private bool CurrentConditionHadPreviousInclusion
            {
                get
                {
                    if (preprocessorConditionStack.Count == 0)
                        throw new InvalidOperationException("Empty stack");
                    return preprocessorConditionStack[preprocessorConditionStack.Count - 1];
                }
                set
                {
                    if (preprocessorConditionStack.Count == 0)
                        throw new InvalidOperationException("Empty stack");
                    preprocessorConditionStack[preprocessorConditionStack.Count - 1] = value;
                }
            }

            public override bool MoveToNext()
            {
                return MoveToNext(false);
            }

            public void MoveToNextExplicit()
            {
                MoveToNext(true);
            }

            private bool MoveToNext(bool throwError)
            {
                if (base.MoveToNext())
                    ProcessSilentTokens(false);

                if (HasNode == true)
                    return true;

                if (throwError)
                    throw new ParseException();
                return false;
            }

            private void SkipToNextLine(Action action = null)
            {
                for (var line = Token.Position.Line; base.MoveToNext() && line == Token.Position.Line; )
                    if (action != null)
                        action();
            }

            public bool SkipTo(params LexicalElements[] skipElements)
            {
                return SkipTo(false, skipElements);
            }

            public void SkipToExplicitly(params LexicalElements[] skipElements)
            {
                SkipTo(true, skipElements);
            }

            private bool SkipTo(bool throwError, params LexicalElements[] skipElements)
            {
                var parenthesisBracketCounter = 0;
                var squaredBracketCounter = 0;
                var curlyBracketCounter = 0;

                while (HasNode)
                {
                    if (HasSkippedTo(skipElements, LexicalElement, ref parenthesisBracketCounter, ref squaredBracketCounter, ref curlyBracketCounter))
                        return true;
                    MoveToNext(throwError);
                }
                return false;
            }

            public TokenNode PeekSkipOver(params LexicalElements[] skipElements)
            {
                var parenthesisBracketCounter = 0;
                var squaredBracketCounter = 0;
                var curlyBracketCounter = 0;

                for (var node = Node; node != null; node = node.Next)
                {
                    if (HasSkippedTo(skipElements, node.Token.LexicalElement, ref parenthesisBracketCounter, ref squaredBracketCounter, ref curlyBracketCounter))
                        return node;
                }
                return null;
            }

            private static bool HasSkippedTo(LexicalElements[] skipElements, LexicalElements currentLexicalElement,
                ref int parenthesisBracketCounter, ref int squaredBracketCounter, ref int curlyBracketCounter)
            {
                switch (currentLexicalElement)
                {
                    case LexicalElements.Symbol_ParenthesisClose:
                        parenthesisBracketCounter--;
                        break;
                    case LexicalElements.Symbol_SquaredBracketClose:
                        squaredBracketCounter--;
                        break;
                    case LexicalElements.Symbol_CurlyBracketClose:
                        curlyBracketCounter--;
                        break;
                }

                if (0 == parenthesisBracketCounter
                    && 0 == squaredBracketCounter
                    && 0 == curlyBracketCounter
                    && skipElements.Any(skipElement => currentLexicalElement == skipElement))
                    return true;

                switch (currentLexicalElement)
                {
                    case LexicalElements.Symbol_ParenthesisOpen:
                        parenthesisBracketCounter++;
                        break;
                    case LexicalElements.Symbol_SquaredBracketOpen:
                        squaredBracketCounter++;
                        break;
                    case LexicalElements.Symbol_CurlyBracketOpen:
                        curlyBracketCounter++;
                        break;
                }
                return false;
            }

            public void RollbackScopeAndSkipOver(params LexicalElements[] skipElements)
            {
                RollbackScope();
                StartScope(ScopeTypes.None);
                SkipTo(false, skipElements);
                CommitScopeAndMoveToNext();
            }

            public void IsLexicalElementExpected(LexicalElements expectedLexicalElement)
            {
                if (LexicalElement != expectedLexicalElement)
                    throw new ParseException();
            }

            public bool IsLexicalElementMemberOf(LexicalElements lexicalGroup)
            {
                return (LexicalElement & lexicalGroup) != 0;
            }

            public bool HasReachedElementOrEndOfStream(LexicalElements endElement)
            {
                return HasNode == false || LexicalElement == endElement;
            }
        }

        public class CSharpScanner : Scanner<ScanMethod>
        {
            protected override ScanningActions DetermineScanningAction(ScanningState state)
            {
                var scanMethod = state.CurrentScannerState;
                try
                {
                    switch (state.CurrentScannerState)
                    {
                        case ScanMethod.Preprocessor:
                            return DetermineScanningActionTillNotLetter(state, ref scanMethod);

                        case ScanMethod.PreprocessorDefine:
                        case ScanMethod.PreprocessorUndefine:
                        case ScanMethod.PreprocessorRegion:
                        case ScanMethod.PreprocessorEndRegion:
                            return DetermineScanningActionTillEndOfLine(state, ref scanMethod);

                        case ScanMethod.EscapedChar:
                            return DetermineScanningActionInEscapedChar(state, ref scanMethod);

                        case ScanMethod.EscapedString:
                            return DetermineScanningActionInEscapedString(state, ref scanMethod);

                        case ScanMethod.VerbatimString:
                            return DetermineScanningActionInVerbatimString(state, ref scanMethod);

                        case ScanMethod.SingleLineComment:
                            return DetermineScanningActionTillEndOfLine(state, ref scanMethod);

                        case ScanMethod.MultiLineComment:
                            return DetermineScanningActionInMultiLineComment(state, ref scanMethod);

                        case ScanMethod.XmlComment:
                            return DetermineScanningActionInXmlComment(state, ref scanMethod);

                        case ScanMethod.Number:
                        case ScanMethod.NumberReal:
                            return NumberRecognizer.DetermineScanningAction(state, ref scanMethod);

                        case ScanMethod.SymbolOperator:
                            return DetermineScanningActionInSymbolOperator(state, ref scanMethod);
                    }
                    return DetermineScanningActionDefault(state, ref scanMethod);
                }
                finally
                {
                    state.CurrentScannerState = scanMethod;
                }
            }

            private ScanningActions DetermineScanningActionTillNotLetter(ScanningState state, ref ScanMethod scanMethod)
            {
                if (char.IsLetter(state.CurrentInputChar) != true)
                {
                    scanMethod = ScanMethod.Default;
                    return ScanningActions.YieldCurrentToken;
                }
                return ScanningActions.AppendCurrentChar;
            }

            public ScanningActions DetermineScanningActionTillEndOfLine(ScanningState state, ref ScanMethod scanMethod)
            {
                if (ScanningRules.IsEndOfLine(state))
                {
                    scanMethod = ScanMethod.Default;
                    return ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                }
                return ScanningActions.AppendCurrentChar;
            }

            public static ScanningActions DetermineScanningActionDefault(ScanningState state, ref ScanMethod scanMethod)
            {
                ScanningActions scanningAction;
                if (RequiresScanMethodChange(state, ref scanMethod, out scanningAction))
                    return scanningAction;

                if (ScanningRules.HasStartedWith_UnderScoreOrLetter_ContinuesWith_UnderScoreOrLetterOrDigit(state)
                    || ScanningRules.IsContinuesCharsOfNumberOrPunctuationOrSymbolOrWhiteSpace(state))
                    return ScanningActions.AppendCurrentChar;

                return ScanningActions.YieldCurrentToken;
            }

            public static bool RequiresScanMethodChange(ScanningState state, ref ScanMethod scanMethod, out ScanningActions onScanMethodChange)
            {
                switch (state.CurrentInputChar)
                {
                    case hashChar:
                        if (IsPreprocessing(state, ref scanMethod, out onScanMethodChange))
                            return true;
                        break;

                    case singleQuoteChar:
                        scanMethod = ScanMethod.EscapedChar;
                        onScanMethodChange = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                        return true;

                    case doubleQuoteChar:
                        scanMethod = ScanMethod.EscapedString;
                        onScanMethodChange = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                        return true;

                    case verbatimStringChar:
                        if (IsVerbatimString(state, ref scanMethod, out onScanMethodChange))
                            return true;
                        break;

                    case forwardSlashChar:
                        if (IsComment(state, ref scanMethod, out onScanMethodChange))
                            return true;
                        break;
                }

                if (NumberRecognizer.ShouldScanAsNumber(state))
                {
                    scanMethod = ScanMethod.Number;
                    onScanMethodChange = ScanningActions.YieldCurrentToken;
                    return true;
                }

                if (SymbolRecognizer.ShouldScanAsSymbolOperator(state))
                {
                    scanMethod = ScanMethod.SymbolOperator;
                    onScanMethodChange = ScanningActions.YieldCurrentToken;
                    return true;
                }

                onScanMethodChange = ScanningActions.AppendCurrentChar;
                return false;
            }

            private static bool IsPreprocessing(ScanningState state, ref ScanMethod scanMethod, out ScanningActions onScanMethodChange)
            {
                if (state.CanPeekString(1, "define"))
                {
                    var nextChar = state.PeekInputChar(7);
                    if (char.IsWhiteSpace(nextChar ?? 'x'))
                    {
                        state.InputIncrement = 7;
                        scanMethod = ScanMethod.PreprocessorDefine;
                        onScanMethodChange = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                        return true;
                    }
                }

                if (state.CanPeekString(1, "undef"))
                {
                    var nextChar = state.PeekInputChar(6);
                    if (char.IsWhiteSpace(nextChar ?? 'x'))
                    {
                        state.InputIncrement = 6;
                        scanMethod = ScanMethod.PreprocessorUndefine;
                        onScanMethodChange = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                        return true;
                    }
                }

                if (state.CanPeekString(1, "region"))
                {
                    var nextChar = state.PeekInputChar(7);
                    if (char.IsWhiteSpace(nextChar ?? 'x'))
                    {
                        state.InputIncrement = 7;
                        scanMethod = ScanMethod.PreprocessorRegion;
                        onScanMethodChange = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                        return true;
                    }
                }

                if (state.CanPeekString(1, "endregion"))
                {
                    var nextChar = state.PeekInputChar(10);
                    if (char.IsWhiteSpace(nextChar ?? 'x'))
                    {
                        state.InputIncrement = 10;
                        scanMethod = ScanMethod.PreprocessorEndRegion;
                        onScanMethodChange = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                        return true;
                    }
                }

                scanMethod = ScanMethod.Preprocessor;
                onScanMethodChange = ScanningActions.YieldCurrentToken;
                return true;
            }

            private static bool IsVerbatimString(ScanningState state, ref ScanMethod scanMethod, out ScanningActions onScanMethodChange)
            {
                var nextChar = state.NextInputChar;
                if (nextChar != '"' || nextChar == null)
                {
                    onScanMethodChange = ScanningActions.AppendCurrentChar;
                    return false;
                }

                state.InputIncrement = 2;
                scanMethod = ScanMethod.VerbatimString;
                onScanMethodChange = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                return true;
            }

            private static bool IsComment(ScanningState state, ref ScanMethod scanMethod, out ScanningActions onScanMethodChange)
            {
                var nextChar = state.NextInputChar;
                if (nextChar != null)
                    switch (nextChar.Value)
                    {
                        case asterixChar:
                            state.InputIncrement = 2;
                            scanMethod = ScanMethod.MultiLineComment;
                            onScanMethodChange = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                            return true;
                        case forwardSlashChar:
                            var thirdChar = state.PeekInputChar(2);
                            if (thirdChar == '/' && thirdChar != null)
                            {
                                state.InputIncrement = 3;
                                scanMethod = ScanMethod.XmlComment;
                                onScanMethodChange = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                                return true;
                            }
                            state.InputIncrement = 2;
                            scanMethod = ScanMethod.SingleLineComment;
                            onScanMethodChange = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                            return true;
                    }
                onScanMethodChange = ScanningActions.AppendCurrentChar;
                return false;
            }

            protected override LexicalElements DetermineLexicalElement(string text, ScanMethod scanMethod)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    return LexicalElements.WhiteSpace;
                }

                switch (scanMethod)
                {
                    case ScanMethod.PreprocessorDefine:
                        return LexicalElements.PreprocessorDefine;
                    case ScanMethod.PreprocessorUndefine:
                        return LexicalElements.PreprocessorUndefine;
                    case ScanMethod.PreprocessorRegion:
                        return LexicalElements.PreprocessorRegion;
                    case ScanMethod.PreprocessorEndRegion:
                        return LexicalElements.PreprocessorEndRegion;

                    case ScanMethod.EscapedChar:
                        return LexicalElements.CharValue;
                    case ScanMethod.EscapedString:
                    case ScanMethod.VerbatimString:
                        return LexicalElements.StringValue;
                    case ScanMethod.SingleLineComment:
                    case ScanMethod.MultiLineComment:
                        return LexicalElements.Comment;
                    case ScanMethod.XmlComment:
                        return LexicalElements.XmlComment;
                    case ScanMethod.Number:
                        if (text == ".")
                            break;
                        return LexicalElements.IntegerValue;
                    case ScanMethod.NumberReal:
                        return LexicalElements.RealValue;
                }

                LexicalElements lexicalElement;
                if (LiteralToElementRecognizer.TryDetermine(text, out lexicalElement))
                    return lexicalElement;

                return LexicalElements.Unknown;
            }

            protected override bool IsTokenIgnored(Token token)
            {
                return token.LexicalElement == LexicalElements.WhiteSpace;
            }

            public static class EscapedCharRecognizer
            {
                public static ScanningActions DetermineScanningAction(ScanningState state)
                {
                    var nextChar = state.NextInputChar;
                    if (nextChar == null)
                        return ScanningActions.SuppressCurrentChar;

                    switch (nextChar.Value)
                    {
                        case '\'':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '\'');
                            break;
                        case '"':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '"');
                            break;
                        case '\\':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '\\');
                            break;
                        case '0':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '\0');
                            break;
                        case 'a':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '\a');
                            break;
                        case 'b':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '\b');
                            break;
                        case 'f':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '\f');
                            break;
                        case 'n':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '\n');
                            break;
                        case 'r':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '\r');
                            break;
                        case 't':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '\t');
                            break;
                        case 'v':
                            ProcessEscapedSequence_Simple(state, charToAddInstead: '\v');
                            break;
                        case 'u':
                            ProcessEscapedSequence_Unicode(state, minDigits: 4, maxDigits: 4);
                            break;
                        case 'U':
                            ProcessEscapedSequence_Unicode(state, minDigits: 8, maxDigits: 8);
                            break;
                        case 'x':
                            ProcessEscapedSequence_Unicode(state, minDigits: 1, maxDigits: 4);
                            break;
                    }
                    return ScanningActions.SuppressCurrentChar;
                }

                private static void ProcessEscapedSequence_Simple(ScanningState state, char charToAddInstead)
                {
                    state.Append(charToAddInstead);
                    state.InputIncrement = 2;
                }

                private static void ProcessEscapedSequence_Unicode(ScanningState state, int minDigits, int maxDigits)
                {
                    var unicodeValue = 0;
                    var digitCount = 0;
                    const int position1HexBitShiftValue = 4;
                    for (; digitCount < maxDigits; digitCount++)
                    {
                        var nextChar = state.PeekInputChar(digitCount + 2);
                        int hexValue;
                        if (nextChar == null || TryGetHexValueFromCharacter(nextChar.Value, out hexValue) == false)
                            break;
                        unicodeValue = (unicodeValue << position1HexBitShiftValue) + hexValue;
                    }

                    if (digitCount < minDigits)
                        return;

                    const int escapeSequenceUsedCharCount = 2; //backslash and the `u` or `x`.
                    try
                    {
                        state.Append(char.ConvertFromUtf32(unicodeValue));
                    }
                    catch { }
                    finally
                    {
                        state.InputIncrement = escapeSequenceUsedCharCount + digitCount;
                    }
                }

                /// <summary>
                /// '0'-'9', 'A'-'F' and 'a'-'f' are read as hex digits.
                /// </summary>
                private static bool TryGetHexValueFromCharacter(char character, out int value)
                {
                    switch (character)
                    {
                        case '0':
                            value = 0;
                            return true;
                        case '1':
                            value = 1;
                            return true;
                        case '2':
                            value = 2;
                            return true;
                        case '3':
                            value = 3;
                            return true;
                        case '4':
                            value = 4;
                            return true;
                        case '5':
                            value = 5;
                            return true;
                        case '6':
                            value = 6;
                            return true;
                        case '7':
                            value = 7;
                            return true;
                        case '8':
                            value = 8;
                            return true;
                        case '9':
                            value = 9;
                            return true;

                        case 'A':
                        case 'a':
                            value = 10;
                            return true;
                        case 'B':
                        case 'b':
                            value = 11;
                            return true;
                        case 'C':
                        case 'c':
                            value = 12;
                            return true;
                        case 'D':
                        case 'd':
                            value = 13;
                            return true;
                        case 'E':
                        case 'e':
                            value = 14;
                            return true;
                        case 'F':
                        case 'f':
                            value = 15;
                            return true;
                    }

                    value = 0;
                    return false;
                }
            }

            public static ScanningActions DetermineScanningActionInEscapedChar(ScanningState state, ref ScanMethod scanMethod)
            {
                var currentChar = state.CurrentInputChar;
                if (currentChar == backSlashChar)
                    return EscapedCharRecognizer.DetermineScanningAction(state);

                if (currentChar == singleQuoteChar)
                {
                    scanMethod = ScanMethod.Default;
                    return ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                }

                return ScanningActions.AppendCurrentChar;
            }

            public static ScanningActions DetermineScanningActionInEscapedString(ScanningState state, ref ScanMethod scanMethod)
            {
                var currentChar = state.CurrentInputChar;
                if (currentChar == backSlashChar)
                    return EscapedCharRecognizer.DetermineScanningAction(state);

                if (currentChar == doubleQuoteChar)
                {
                    scanMethod = ScanMethod.Default;
                    return ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                }

                return ScanningActions.AppendCurrentChar;
            }

            public static ScanningActions DetermineScanningActionInVerbatimString(ScanningState state, ref ScanMethod scanMethod)
            {
                var currentChar = state.CurrentInputChar;
                if (currentChar == '"')
                {
                    var nextChar = state.NextInputChar;
                    if (nextChar == '"' && nextChar != null)
                    {
                        state.InputIncrement = 2;
                        return ScanningActions.AppendCurrentChar;
                    }

                    scanMethod = ScanMethod.Default;
                    return ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                }

                return ScanningActions.AppendCurrentChar;
            }

            public static ScanningActions DetermineScanningActionInMultiLineComment(ScanningState state, ref ScanMethod scanMethod)
            {
                if (state.CurrentInputChar == '*')
                {
                    var nextChar = state.NextInputChar;
                    if (nextChar == '/' && nextChar != null)
                    {
                        state.InputIncrement = 2;
                        scanMethod = ScanMethod.Default;
                        return ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                    }
                }
                return ScanningActions.AppendCurrentChar;
            }

            public static ScanningActions DetermineScanningActionInXmlComment(ScanningState state, ref ScanMethod scanMethod)
            {
                if (ScanningRules.IsEndOfLine(state))
                {
                    scanMethod = ScanMethod.Default;
                    return ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                }
                return ScanningActions.AppendCurrentChar;
            }

            public static ScanningActions DetermineScanningActionInSymbolOperator(ScanningState state, ref ScanMethod scanMethod)
            {
                if (SymbolRecognizer.ShouldYieldAsToken(state) != true)
                    return ScanningActions.AppendCurrentChar;

                scanMethod = ScanMethod.Default;
                ScanningActions scanningAction;
                if (RequiresScanMethodChange(state, ref scanMethod, out scanningAction))
                    return scanningAction;

                return ScanningActions.YieldCurrentToken;
            }

            public static class NumberRecognizer
            {
                public static bool ShouldScanAsNumber(ScanningState state)
                {
                    // A digit after a leading letter or '_' continues an identifier such as "x1" or
                    // "_x1" instead of starting a number.
                    if (state.LengthAddedChars > 0 && state.FirstCharAdded.IsUnderScoreOrLetter() == true)
                        return false;
                    var currentChar = state.CurrentInputChar;
                    return char.IsDigit(currentChar) || currentChar == '.';
                }

                public static ScanningActions DetermineScanningAction(ScanningState state, ref ScanMethod scanMethod)
                {
                    var scanningAction = ScanningActions.YieldCurrentToken;
                    try
                    {
                        if (scanMethod == ScanMethod.Number)
                        {
                            if (state.CurrentInputChar == '.')
                            {
                                scanMethod = ScanMethod.NumberReal;
                                return ScanningActions.AppendCurrentChar;
                            }
                            if (TryAsHexInteger(state, ref scanningAction))
                                return scanningAction;

                            if (TryAsInteger(state, ref scanningAction))
                                return scanningAction;
                        }
                        else if (scanMethod == ScanMethod.NumberReal)
                        {
                            if (TryAsReal(state, ref scanningAction))
                                return scanningAction;
                        }
                        else
                            throw new ArgumentOutOfRangeException("scanMethod");
                    }
                    finally
                    {
                        if ((scanningAction & ScanningActions.YieldCurrentToken) != 0)
                            scanMethod = ScanMethod.Default;
                    }

                    return scanningAction;
                }

                private static bool TryAsHexInteger(ScanningState state, ref ScanningActions scanningAction)
                {
                    if (state.FirstCharAdded != '0')
                        return false;

                    var currentChar = state.CurrentInputChar;
                    if (state.LengthAddedChars == 1)
                    {
                        if (IsHexSeparator(currentChar) != true)
                            return false;
                        scanningAction = ScanningActions.AppendCurrentChar;
                        return true;
                    }

                    if (IsHexSeparator(state.CharAdded(1)) != true)
                        return false;

                    var lastChar = state.LastCharAdded;
                    if (state.LengthAddedChars > 2 && IsHexValue(lastChar) != true)
                        return false;

                    if (IsHexValue(currentChar) == true)
                    {
                        scanningAction = ScanningActions.AppendCurrentChar;
                        return true;
                    }

                    if (HasSkippedIntegerTypeSuffix(state))
                    {
                        scanningAction = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                        return true;
                    }
                    return true;
                }

                private static bool IsHexSeparator(char character)
                {
                    return character == 'x' || character == 'X';
                }

                private static bool IsHexValue(char character)
                {
                    return "0123456789abcdefABCDEF".Any(c => c == character);
                }

                private static bool TryAsInteger(ScanningState state, ref ScanningActions scanningAction)
                {
                    var currentChar = state.CurrentInputChar;
                    if (char.IsDigit(currentChar) != true)
                    {
                        return false;
                    }

                    scanningAction = ScanningActions.AppendCurrentChar;
                    if (HasSkippedIntegerTypeSuffix(state))
                    {
                        scanningAction = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                        return true;
                    }
                    return true;
                }

                private static bool HasSkippedIntegerTypeSuffix(ScanningState state)
                {
                    var currentChar = state.CurrentInputChar;
                    if (IsU(currentChar))
                    {
                        if (state.NextInputChar != null && IsL(state.NextInputChar.Value))
                            state.InputIncrement++;
                        return true;
                    }

                    if (IsL(currentChar))
                    {
                        if (state.NextInputChar != null && IsU(state.NextInputChar.Value))
                            state.InputIncrement++;
                        return true;
                    }

                    return false;
                }

                private static bool IsU(char character)
                {
                    return character == 'u' || character == 'U';
                }

                private static bool IsL(char character)
                {
                    return character == 'l' || character == 'L';
                }

                private static bool TryAsReal(ScanningState state, ref ScanningActions scanningAction)
                {
                    var currentChar = state.CurrentInputChar;
                    if (char.IsDigit(currentChar) == true)
                    {
                        scanningAction = ScanningActions.AppendCurrentChar;
                        return true;
                    }

                    if (state.LastCharAdded == '.')
                    {
                        return false;
                    }

                    scanningAction = ScanningActions.YieldCurrentToken;
                    if (HasSkippedExponent(state))
                    {
                        scanningAction = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                    }

                    if (HasSkippedRealTypeSuffix(state))
                    {
                        // decimal suffix is optional
                        scanningAction = ScanningActions.YieldCurrentTokenAndSuppressCurrentChar;
                    }
                    return true;
                }

                private static bool HasSkippedExponent(ScanningState state)
                {
                    var currentChar = state.CurrentInputChar;
                    if (currentChar != 'e' && currentChar != 'E')
                        return false;

                    var exponentDigitCount = 0;
                    while (true)
                    {
                        var digitChar = state.PeekInputChar(exponentDigitCount + 1);
                        if (digitChar == null || char.IsDigit(digitChar.Value) == false)
                            break;
                        exponentDigitCount++;
                    }
                    if (exponentDigitCount == 0)
                        return false;

                    state.InputIncrement += exponentDigitCount;
                    return true;
                }

                private static bool HasSkippedRealTypeSuffix(ScanningState state)
                {
                    var currentChar = state.CurrentInputChar;
                    if ("fFdDmM".Any(c => c == currentChar) != true)
                        return false;

                    state.InputIncrement += 1;
                    return true;
                }
            }

            public const char hashChar = '#';
            public const char singleQuoteChar = '\'';
            public const char doubleQuoteChar = '"';
            public const char verbatimStringChar = '@';
            public const char backSlashChar = '\\';
            public const char forwardSlashChar = '/';
            public const char asterixChar = '*';

            public static class SymbolRecognizer
            {
                private delegate bool RecognizeMethod(ScanningState state);
                private static Dictionary<char, RecognizeMethod> firstCharToRecognizerMethodTable;
                static SymbolRecognizer()
                {
                    firstCharToRecognizerMethodTable = new Dictionary<char, RecognizeMethod>
                    {
                        { '-', s => YieldSymbolWithOptional(s, '-', '=', '>') },
                        { '!', YieldSymbol_EqualsTo },
                        { '%', YieldSymbol_EqualsTo },
                        { '&', s => YieldSymbolWithOptional(s, '&', '=') },
                        { '(', YieldSymbol },
                        { ')', YieldSymbol },
                        { '*', YieldSymbol_EqualsTo },
                        { ',', YieldSymbol },
                        { '.', YieldSymbol },
                        { '/', YieldSymbol_EqualsTo },
                        { ':', s => YieldSymbolWithOptional(s, ':') },
                        { ';', YieldSymbol },
                        { '?', s => YieldSymbolWithOptional(s, '?') },
                        { '[', YieldSymbol },
                        { ']', YieldSymbol },
                        { '^', YieldSymbol_EqualsTo },
                        { '{', YieldSymbol },
                        { '}', YieldSymbol },
                        { '|', s => YieldSymbolWithOptional(s, '|', '=') },
                        { '~', YieldSymbol },
                        { '+', s => YieldSymbolWithOptional(s, '+', '=') },
                        { '<', YieldSymbolAsAngledBracketOpen },
                        { '=', s => YieldSymbolWithOptional(s, '=', '>') },
                        { '>', YieldSymbolAsAngledBracketClose }
                    };
                }

                public static bool ShouldScanAsSymbolOperator(ScanningState state)
                {
                    return firstCharToRecognizerMethodTable.ContainsKey(state.CurrentInputChar);
                }

                public static bool ShouldYieldAsToken(ScanningState state)
                {
                    var firstChar = state.FirstCharAdded;
                    var recognizer = firstCharToRecognizerMethodTable[firstChar];
                    return recognizer(state);
                }

                private static bool YieldSymbol(ScanningState state)
                {
                    return true;
                }

                private static bool YieldSymbol_EqualsTo(ScanningState state)
                {
                    return YieldSymbolWithOptional(state, '=');
                }

                private static bool YieldSymbolWithOptional(ScanningState state, params char[] charsToMatch)
                {
                    if (state.LengthAddedChars == 1 && charsToMatch.Contains(state.CurrentInputChar))
                        return false;
                    return true;
                }

                private static bool YieldSymbolAsAngledBracketOpen(ScanningState state)
                {
                    if (state.LengthAddedChars == 1
                        && (state.CurrentInputChar == '=' || state.CurrentInputChar == '<'))
                        return false;
                    else if (state.LengthAddedChars == 2
                        && state.CurrentInputChar == '=')
                        return false;
                    return true;
                }

                private static bool YieldSymbolAsAngledBracketClose(ScanningState state)
                {
                    if (state.LengthAddedChars == 1
                        && (state.CurrentInputChar == '=' || state.CurrentInputChar == '>'))
                        return false;
                    else if (state.LengthAddedChars == 2
                        && state.CurrentInputChar == '=')
                        return false;
                    return true;
                }
            }
        }

        [LexicalElementComparison(StringComparison.Ordinal)]
        public enum LexicalElements : uint
        {
            /// <summary>
            /// The scanner's fallback kind for identifiers; IsUnknown reads it as a name, and it
            /// carries no group bit.
            /// </summary>
            Unknown,
            WhiteSpace,
            Comment,
            XmlComment,

            Group_PreprocessorDirectives = 0x800000,
            Group_Operators = 0x01000000,
            Group_LanguageTypes = 0x02000000,
            Group_Values = 0x04000000,

            Group_Declarations = 0x08000000,
            Group_Modifiers = 0x10000000,
            Group_Statements = 0x20000000,
            Group_QueryStatements = 0xC0000000,
            Group_ContextualKeywords = 0x80000000,

            [LexicalLiteral("#define")]
            PreprocessorDefine = Group_PreprocessorDirectives | 4,
            [LexicalLiteral("#elif")]
            PreprocessorElseIf,
            [LexicalLiteral("#else")]
            PreprocessorElse,
            [LexicalLiteral("#endif")]
            PreprocessorEndIf,
            [LexicalLiteral("#endregion")]
            PreprocessorEndRegion,
            [LexicalLiteral("#error")]
            PreprocessorError,
            [LexicalLiteral("#if")]
            PreprocessorIf,
            [LexicalLiteral("#line")]
            PreprocessorLine,
            [LexicalLiteral("#pragma")]
            PreprocessorPragma,
            [LexicalLiteral("#region")]
            PreprocessorRegion,
            [LexicalLiteral("#undef")]
            PreprocessorUndefine,
            [LexicalLiteral("#warning")]
            PreprocessorWarning,

            [LexicalLiteral("-")]
            Symbol_Minus = Group_Operators | 18,
            [LexicalLiteral("--")]
            Symbol_Minus_Minus,
            [LexicalLiteral("-=")]
            Symbol_Minus_EqualsTo,
            [LexicalLiteral("->")]
            Symbol_Minus_AngledBracketClose,
            [LexicalLiteral("!")]
            Symbol_ExclamationMark,
            [LexicalLiteral("!=")]
            Symbol_ExclamationMark_EqualsTo,
            [LexicalLiteral("%")]
            Symbol_Percentage,
            [LexicalLiteral("%=")]
            Symbol_Percentage_EqualsTo,
            [LexicalLiteral("&")]
            Symbol_Ampersand,
            [LexicalLiteral("&&")]
            Symbol_Ampersand_Ampersand,
            [LexicalLiteral("&=")]
            Symbol_Ampersand_EqualsTo,
            [LexicalLiteral("(")]
            Symbol_ParenthesisOpen,
            [LexicalLiteral(")")]
            Symbol_ParenthesisClose,
            [LexicalLiteral("*")]
            Symbol_Asterix,
            [LexicalLiteral("*=")]
            Symbol_Asterix_EqualsTo,
            [LexicalLiteral(",")]
            Symbol_Comma,
            [LexicalLiteral(".")]
            Symbol_Dot,
            [LexicalLiteral("/")]
            Symbol_ForwardSlash,
            [LexicalLiteral("/=")]
            Symbol_ForwardSlash_EqualsTo,
            [LexicalLiteral(":")]
            Symbol_Colon,
            [LexicalLiteral("::")]
            Symbol_Colon_Colon,
            [LexicalLiteral(";")]
            Symbol_SemiColon,
            [LexicalLiteral("?")]
            Symbol_QuestionMark,
            [LexicalLiteral("??")]
            Symbol_QuestionMark_QuestionMark,
            [LexicalLiteral("[")]
            Symbol_SquaredBracketOpen,
            [LexicalLiteral("]")]
            Symbol_SquaredBracketClose,
            [LexicalLiteral("^")]
            Symbol_Caret,
            [LexicalLiteral("^=")]
            Symbol_Caret_EqualsTo,
            [LexicalLiteral("{")]
            Symbol_CurlyBracketOpen,
            [LexicalLiteral("}")]
            Symbol_CurlyBracketClose,
            [LexicalLiteral("|")]
            Symbol_Pipe,
            [LexicalLiteral("||")]
            Symbol_Pipe_Pipe,
            [LexicalLiteral("|=")]
            Symbol_Pipe_EqualsTo,
            [LexicalLiteral("~")]
            Symbol_Tilde,
            [LexicalLiteral("+")]
            Symbol_Plus,
            [LexicalLiteral("++")]
            Symbol_Plus_Plus,
            [LexicalLiteral("+=")]
            Symbol_Plus_EqualsTo,
            [LexicalLiteral("<")]
            Symbol_AngledBracketOpen,
            [LexicalLiteral("<<")]
            Symbol_AngledBracketOpen_AngledBracketOpen,
            [LexicalLiteral("<<=")]
            Symbol_AngledBracketOpen_AngledBracketOpen_EqualsTo,
            [LexicalLiteral("<=")]
            Symbol_AngledBracketOpen_EqualsTo,
            [LexicalLiteral("=")]
            Symbol_EqualsTo,
            [LexicalLiteral("==")]
            Symbol_EqualsTo_EqualsTo,
            [LexicalLiteral("=>")]
            Symbol_EqualsTo_AngledBracketClose,
            [LexicalLiteral(">")]
            Symbol_AngledBracketClose,
            [LexicalLiteral(">=")]
            Symbol_AngledBracketClose_EqualsTo,
            [LexicalLiteral(">>")]
            Symbol_AngledBracketClose_AngledBracketClose,
            [LexicalLiteral(">>=")]
            Symbol_AngledBracketClose_AngledBracketClose_EqualsTo,
            [LexicalLiteral("as")]
            As,
            [LexicalLiteral("is")]
            Is,
            [LexicalLiteral("sizeof")]
            SizeOf,
            [LexicalLiteral("stackalloc")]
            StackAlloc,
            [LexicalLiteral("typeof")]
            TypeOf,

            [LexicalLiteral("bool")]
            Bool = Group_LanguageTypes | 71,
            [LexicalLiteral("byte")]
            Byte,
            [LexicalLiteral("char")]
            Char,
            [LexicalLiteral("decimal")]
            Decimal,
            [LexicalLiteral("double")]
            Double,
            [LexicalLiteral("dynamic")]
            Dynamic = Group_ContextualKeywords | Group_LanguageTypes | 76,
            [LexicalLiteral("float")]
            Float = Group_LanguageTypes | 77,
            [LexicalLiteral("int")]
            Int,
            [LexicalLiteral("long")]
            Long,
            [LexicalLiteral("object")]
            Object,
            [LexicalLiteral("sbyte")]
            SByte,
            [LexicalLiteral("short")]
            Short,
            [LexicalLiteral("string")]
            String,
            [LexicalLiteral("uint")]
            UInt,
            [LexicalLiteral("ulong")]
            ULong,
            [LexicalLiteral("ushort")]
            UShort,
            [LexicalLiteral("var")]
            Var = Group_ContextualKeywords | Group_LanguageTypes | 87,
            [LexicalLiteral("void")]
            Void = Group_LanguageTypes | 88,

            CharValue = Group_Values | 89,
            StringValue,
            IntegerValue,
            RealValue,
            [LexicalLiteral("false")]
            False,
            [LexicalLiteral("null")]
            Null,
            [LexicalLiteral("true")]
            True,

            /// <summary>
            /// The value must match ScopeTypes.Class. ParseComplexType casts one enum to the
            /// other, and Struct likewise.
            /// </summary>
            [LexicalLiteral("class")]
            Class = Group_Declarations | 96,
            [LexicalLiteral("delegate")]
            Delegate,
            [LexicalLiteral("enum")]
            Enum,
            [LexicalLiteral("interface")]
            Interface,
            [LexicalLiteral("namespace")]
            NameSpace,
            [LexicalLiteral("struct")]
            Struct,

            [LexicalLiteral("abstract")]
            Abstract = Group_Modifiers | 102,
            [LexicalLiteral("assembly")]
            Assembly = Group_ContextualKeywords | Group_Modifiers | 103,
            [LexicalLiteral("const")]
            Const = Group_Modifiers | 104,
            [LexicalLiteral("event")]
            Event,
            [LexicalLiteral("extern")]
            Extern,
            [LexicalLiteral("field")]
            Field = Group_ContextualKeywords | Group_Modifiers | 107,
            [LexicalLiteral("internal")]
            Internal = Group_Modifiers | 108,
            [LexicalLiteral("method")]
            Method = Group_ContextualKeywords | Group_Modifiers | 109,
            [LexicalLiteral("module")]
            Module,
            [LexicalLiteral("override")]
            Override = Group_Modifiers | 111,
            [LexicalLiteral("out")]
            Out,
            [LexicalLiteral("param")]
            Param,
            [LexicalLiteral("params")]
            Params,
            [LexicalLiteral("partial")]
            Partial = Group_ContextualKeywords | Group_Modifiers | 115,
            [LexicalLiteral("private")]
            Private = Group_Modifiers | 116,
            [LexicalLiteral("property")]
            Property,
            [LexicalLiteral("protected")]
            Protected,
            [LexicalLiteral("public")]
            Public,
            [LexicalLiteral("readonly")]
            ReadOnly,
            [LexicalLiteral("ref")]
            Ref,
            [LexicalLiteral("sealed")]
            Sealed,
            [LexicalLiteral("static")]
            Static,
            [LexicalLiteral("type")]
            Type = Group_ContextualKeywords | Group_Modifiers | 124,
            [LexicalLiteral("unsafe")]
            Unsafe = Group_Modifiers | 125,
            [LexicalLiteral("virtual")]
            Virtual,
            [LexicalLiteral("volatile")]
            Volatile,

            [LexicalLiteral("break")]
            Break = Group_Statements | 128,
            [LexicalLiteral("case")]
            Case,
            [LexicalLiteral("catch")]
            Catch,
            [LexicalLiteral("checked")]
            Checked,
            [LexicalLiteral("continue")]
            Continue,
            [LexicalLiteral("default")]
            Default,
            [LexicalLiteral("do")]
            Do,
            [LexicalLiteral("else")]
            Else,
            [LexicalLiteral("finally")]
            Finally,
            [LexicalLiteral("fixed")]
            Fixed,
            [LexicalLiteral("for")]
            For,
            [LexicalLiteral("foreach")]
            Foreach,
            [LexicalLiteral("goto")]
            Goto,
            [LexicalLiteral("if")]
            If,
            [LexicalLiteral("lock")]
            Lock,
            [LexicalLiteral("return")]
            Return,
            [LexicalLiteral("switch")]
            Switch,
            [LexicalLiteral("throw")]
            Throw,
            [LexicalLiteral("try")]
            Try,
            [LexicalLiteral("unchecked")]
            Unchecked,
            [LexicalLiteral("while")]
            While,
            [LexicalLiteral("yield")]
            Yield = Group_ContextualKeywords | Group_Statements | 149,

            [LexicalLiteral("ascending")]
            Ascending = Group_QueryStatements | 150,
            [LexicalLiteral("by")]
            By,
            [LexicalLiteral("descending")]
            Descending,
            [LexicalLiteral("equals")]
            Equals,
            [LexicalLiteral("from")]
            From,
            [LexicalLiteral("group")]
            Group,
            [LexicalLiteral("into")]
            Into,
            [LexicalLiteral("join")]
            Join,
            [LexicalLiteral("let")]
            Let,
            [LexicalLiteral("on")]
            On,
            [LexicalLiteral("orderby")]
            OrderBy,
            [LexicalLiteral("select")]
            Select,
            [LexicalLiteral("where")]
            Where,

            [LexicalLiteral("add")]
            Add = Group_ContextualKeywords | 163,
            [LexicalLiteral("base")]
            Base = 164,
            [LexicalLiteral("explicit")]
            Explicit,
            [LexicalLiteral("get")]
            Get = Group_ContextualKeywords | 166,
            [LexicalLiteral("global")]
            Global,
            [LexicalLiteral("implicit")]
            Implicit = 168,
            [LexicalLiteral("operator")]
            Operator,
            [LexicalLiteral("remove")]
            Remove = Group_ContextualKeywords | 170,
            [LexicalLiteral("set")]
            Set,
            [LexicalLiteral("this")]
            This = 172,
            [LexicalLiteral("using")]
            Using,
            [LexicalLiteral("value")]
            Value = Group_ContextualKeywords | 174,
            [LexicalLiteral("__makeref")]
            MakeRef = 175,
            [LexicalLiteral("__reftype")]
            RefType,
            [LexicalLiteral("__refvalue")]
            RefValue,
            [LexicalLiteral("__arglist")]
            ArgList,

            [LexicalLiteral("new")]
            New = Group_Modifiers | Group_Operators | 179,
            [LexicalLiteral("in")]
            In = Group_QueryStatements | Group_Statements | 180,
        }

        public enum ScopeTypes : uint
        {
            None,
            AttributeAnnotation,
            Using,
            TypeName,
            TypeMember,
            IndexerProperty,
            ParameterList,
            Parameter,
            ScopedStatements,
            CallArguments,
            Parenthesis,
            Query,
            ReferencedType,

            Class = DeclarationsGroup | 96,
            Delegate,
            Enum,
            Interface,
            NameSpace,
            Struct,

            DeclarationsGroup = 0x08000000
        }
        public enum ScanMethod
        {
            Default,
            Preprocessor,
            PreprocessorDefine,
            PreprocessorUndefine,
            PreprocessorRegion,
            PreprocessorEndRegion,
            EscapedChar,
            EscapedString,
            VerbatimString,
            SingleLineComment,
            MultiLineComment,
            XmlComment,
            Number,
            NumberReal,
            SymbolOperator,
        }
    }
}
