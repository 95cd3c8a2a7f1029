using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.IO;

namespace MelnoTec.SpellSharp.InputProcessing
{
    /// <summary>
    /// Processors are built per lexical element enum; EnumerateWordTokensToSpellCheck creates a
    /// fresh scanner and parser on every call, so no scanning or parsing state is shared between
    /// calls.
    /// </summary>
    public abstract class Processor<TLexicalElements> : IProcessor
        where TLexicalElements : struct
    {
        /// <summary>
        /// Creates the scanner that turns text into tokens.
        /// </summary>
        protected abstract IScanner CreateScanner();

        /// <summary>
        /// Creates the parser that selects word tokens from the scanned tokens.
        /// </summary>
        protected abstract IParser CreateParser();

        /// <summary>
        /// Scans the text of the reader into tokens and returns the word tokens that the parser selects for spell checking.
        /// </summary>
        /// <param name="reader">The reader of text.</param>
        /// <param name="offset">The token offset of the first token found in text.</param>
        public virtual IEnumerable<DocumentToken> EnumerateWordTokensToSpellCheck(DocumentReader reader, int offset = 0)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            IScanner scanner = this.CreateScanner();
            TokenNode startNode = scanner.ScanTextIntoTokenNodes(reader, offset);
            IParser parser = this.CreateParser();

            // Nothing is scanned here beyond the first token: TokenNode pulls tokens lazily, and
            // the parser's result is itself an iterator, so scanning runs only while the returned
            // sequence is enumerated.
            return parser.EnumerateWordTokens(startNode);
        }

        /// <summary>
        /// A token that represents a (not neccessarily valid) instance of a lexical element.
        /// </summary>
        public class Token : DocumentToken
        {
            /// <summary>
            /// Gets the kind of lexical element that this token represents.
            /// </summary>
            public TLexicalElements LexicalElement { get; private set; }

            public Token(string text, int start, int length, DocumentPosition position, TLexicalElements lexicalElement)
                : base(text, start, length, position)
            {
                this.LexicalElement = lexicalElement;
            }
        }

        /// <summary>
        /// Provides access to a sequence of related Token instances.
        /// </summary>
        public class TokenNode
        {
            /// <summary>
            /// The shared token source; every node of one sequence holds the same delegate, so
            /// creating a node consumes the next token from the underlying enumerator.
            /// </summary>
            private Func<Token> getNext;
            private TokenNode _Next;

            /// <summary>
            /// Gets the current Token that this TokenNode represents.
            /// </summary>
            public Token Token { get; private set; }

            /// <summary>
            /// Gets the previous TokenNode or null if this instance represents the first Token of a Token sequence.
            /// </summary>
            public TokenNode Previous { get; private set; }

            /// <summary>
            /// Gets the next TokenNode in the sequence or null if this instance represents the last Token of a Token sequence.
            /// </summary>
            public TokenNode Next
            {
                get
                {
                    // The successor is created once and cached, so walking back and forth never
                    // pulls a token twice; a null result is not cached, so reading Next on the
                    // last node calls getNext again each time.
                    if (this._Next == null)
                    {
                        this._Next = Create(this.getNext, this);
                    }

                    return this._Next;
                }
            }

            private TokenNode(Func<Token> getNext, Token token, TokenNode previous)
            {
                this.getNext = getNext;
                this.Token = token;
                this.Previous = previous;
            }

            /// <summary>
            /// Creates a new TokenNode.
            /// </summary>
            /// <remarks>
            /// getNext() will be called right away.
            /// </remarks>
            public static TokenNode Create(Func<Token> getNext)
            {
                if (getNext == null)
                {
                    throw new ArgumentNullException("getNext");
                }

                return Create(getNext, null);
            }

            private static TokenNode Create(Func<Token> getNext, TokenNode previous)
            {
                // getNext is invoked before the node exists, so a null token means the sequence is
                // over and no node is returned; an empty source therefore yields a null head.
                Token token = getNext();

                if (token == null)
                {
                    return null;
                }

                return new TokenNode(getNext, token, previous);
            }
        }

        /// <summary>
        /// Provides for processing an incrementing ParsingState through an operation sequence.
        /// </summary>
        public class ParsingState
        {
            private List<DocumentToken> selected = new List<DocumentToken>();

            /// <summary>
            /// Gets a TokenNode that represents the head of an operations pipeline.
            /// </summary>
            /// <remarks>
            /// If Node is null, then the end of the pipeline has been reached and no further token will be retrieved through
            /// the parser.
            /// </remarks>
            /// <seealso cref="P:ParsingState.HasNode" />
            public virtual TokenNode Node { get; protected set; }

            /// <summary>
            /// Gets a flag indicating whether Node is not null.
            /// </summary>
            /// <seealso cref="P:ParsingState.Node" />
            public bool HasNode
            {
                get
                {
                    return this.Node != null;
                }
            }

            /// <summary>
            /// Gets the Token instance that Node is associated with or null if no token is associated with the pipeline head.
            /// </summary>
            public Token Token
            {
                get
                {
                    if (this.Node == null)
                    {
                        throw new InvalidOperationException("No node");
                    }

                    return this.Node.Token;
                }
            }

            /// <summary>
            /// Gets the lexical element that the Token instance associated with Node represents.
            /// </summary>
            public TLexicalElements LexicalElement
            {
                get
                {
                    return this.Token.LexicalElement;
                }
            }

            /// <summary>
            /// Gets all tokens that the processor has selected and preserved thus far through the parser.
            /// </summary>
            public virtual IEnumerable<DocumentToken> Selected
            {
                get
                {
                    return this.selected;
                }
            }

            public ParsingState(TokenNode node)
            {
                if (node == null)
                {
                    throw new ArgumentNullException("node");
                }

                this.Node = node;
            }

            /// <summary>
            /// Returns the TokenNode that exists peekIndex number of nodes away from Node.
            /// </summary>
            /// <param name="peekIndex">The index into nodes relative to the current position.</param>
            public TokenNode PeekNode(int peekIndex)
            {
                // Positive steps walk Next and may pull new tokens from the scanner; negative
                // steps walk Previous. Running off either end returns null rather than throwing,
                // e.g. PeekNode(5) on a three-node tail gives null.
                if (peekIndex == 0)
                {
                    return this.Node;
                }
                else if (peekIndex > 0)
                {
                    TokenNode node = this.Node;

                    for (; peekIndex > 0 && node != null; node = node.Next, peekIndex--)
                    {
                    }

                    return node;
                }
                else
                {
                    TokenNode node = this.Node;

                    for (; peekIndex < 0 && node != null; node = node.Previous, peekIndex++)
                    {
                    }

                    return node;
                }
            }

            /// <summary>
            /// Returns the Token instance that is associated with the TokenNode located peekIndex number of nodes away from Node.
            /// </summary>
            /// <param name="peekIndex">The index into nodes relative to the current position.</param>
            /// <returns>The Token or null if no Token is associated with the node specified by peekIndex.</returns>
            public Token PeekToken(int peekIndex)
            {
                TokenNode node = this.PeekNode(peekIndex);

                if (node == null)
                {
                    return null;
                }
                else
                {
                    return node.Token;
                }
            }

            /// <summary>
            /// Returns the lexical element of the Token instance that is associated with the TokenNode located peekIndex number of nodes away from Node.
            /// </summary>
            /// <param name="peekIndex">The index into nodes relative to the current position.</param>
            public TLexicalElements? PeekLexicalElement(int peekIndex)
            {
                TokenNode node = this.PeekNode(peekIndex);

                // Returns a nullable so callers can tell "no token at that position" from the
                // enum's default member.
                if (node == null || node.Token == null)
                {
                    return null;
                }
                else
                {
                    return node.Token.LexicalElement;
                }
            }

            /// <summary>
            /// Moves the current pipeline to the next node.
            /// </summary>
            /// <returns>HasNode</returns>
            /// <seealso cref="P:ParsingState.HasNode" />
            /// <seealso cref="P:ParsingState.Node" />
            public virtual bool MoveToNext()
            {
                // Safe to call at the end: once Node is null it stays null and false is returned.
                if (this.Node != null)
                {
                    this.Node = this.Node.Next;
                }

                return this.HasNode;
            }

            /// <summary>
            /// Selects a word token to get further checked by a spell checker.
            /// </summary>
            /// <param name="word">The word token.</param>
            public void Select(DocumentToken word)
            {
                this.Select(new DocumentToken[] { word });
            }

            /// <summary>
            /// Selects word tokens to get further checked by a spell checker.
            /// </summary>
            /// <param name="words">The word tokens.</param>
            public virtual void Select(IEnumerable<DocumentToken> words)
            {
                if (words == null)
                {
                    throw new ArgumentNullException("words");
                }

                // Materializing before AddRange means a lazy sequence, such as one from a
                // sub-processor, is enumerated exactly once here.
                IList<DocumentToken> list = words as IList<DocumentToken>;

                if (list == null)
                {
                    list = words.ToList<DocumentToken>();
                }

                this.selected.AddRange(list);
            }

            /// <summary>
            /// Sends the current Token to the specified processor and selects all resulting valid word tokens for spell checking.
            /// </summary>
            /// <param name="processorType">The kind of processor.</param>
            public void SelectTokenUsingProcessor(ProcessorType processorType)
            {
                this.Select(this.EnumerateTokenUsingProcessor(processorType));
            }

            /// <summary>
            /// Sends the current Token to the specified processor, selects all resulting valid word tokens for spell checking and increments the pipeline.
            /// </summary>
            /// <param name="processorType">The kind of processor.</param>
            public void SelectTokenUsingProcessorAndMoveToNext(ProcessorType processorType)
            {
                // Order matters: the sub-processor reads the current Token, so the move must come
                // after selection.
                this.SelectTokenUsingProcessor(processorType);
                this.MoveToNext();
            }

            public IEnumerable<DocumentToken> EnumerateTokenUsingProcessor(ProcessorType processorType)
            {
                // Throws InvalidOperationException when there is no current node. The token text
                // is rescanned from the position just before its first character, where a
                // DocumentReader starts, and token.Start becomes the offset, so the sub-tokens'
                // positions and Start values are absolute within the outer buffer.
                Token token = this.Token;
                IProcessor processor = ProcessorFactory.Create(processorType);

                return processor.EnumerateWordTokensToSpellCheck(
                    new DocumentReader(new StringReader(token.Text), token.Position.Increment(0, -1)),
                    token.Start);
            }
        }

        /// <summary>
        /// Maintains context-sensitive ParsingState information within scopes.
        /// </summary>
        /// <remarks>
        /// It is often the case that a text document's structure conveys scoping rules - a .NET source file being one of these.
        /// In a source file, parameter names exist within a method definition, and a method definition exists within a class
        /// definition, and so on.
        /// In that case, TScopeTypes may be an enum in which each member is indicative of the different kinds of scope that exist.
        /// In the case of a .NET source file, these may be ScopeType.Class and ScopeType.Method for example.
        /// Whether or not scoping rules exist in a text document, deriving from ScopedParsingState is required to take advantage
        /// of a parser that supports transactions.
        /// With a transaction-supporting parser, one does not have to manually keep track of which tokens and position to
        /// rollback the ParsingState to in the case that a parsing sequence fails.
        /// Instead, the accumulated changes to ParsingState can simply be committed only on successes and rolled back on failures
        /// of a parsing sequence.
        /// </remarks>
        /// <typeparam name="TScopeTypes">The set of scope types.</typeparam>
        public class ScopedParsingState<TScopeTypes> : ParsingState
        {
            /// <summary>
            /// RestoreNode is the pipeline head at the moment the scope began; Selected holds words
            /// chosen inside this scope until it is committed or discarded.
            /// </summary>
            public class Scope
            {
                public TScopeTypes ScopeType { get; private set; }
                public TokenNode RestoreNode { get; private set; }
                public List<DocumentToken> Selected { get; private set; }

                public Scope(TScopeTypes scopeType, TokenNode restoreNode)
                {
                    this.ScopeType = scopeType;
                    this.RestoreNode = restoreNode;
                    this.Selected = new List<DocumentToken>();
                }
            }

            /// <summary>
            /// Index 0 is the bottom of the stack and the last element is the current scope.
            /// Nothing in this class pushes a global scope, so a subclass or parser must call
            /// StartScope before Selected, Select or CurrentScopeType are used, or they throw
            /// ArgumentOutOfRangeException.
            /// </summary>
            private List<Scope> scopeStack = new List<Scope>();

            /// <summary>
            /// Initializes a ScopedParsingState instance.
            /// </summary>
            public ScopedParsingState(TokenNode node)
                : base(node)
            {
            }

            /// <summary>
            /// Gets all tokens that the processor has selected and preserved thus far through the parser in the local scope.
            /// </summary>
            public override IEnumerable<DocumentToken> Selected
            {
                get
                {
                    // Only the innermost scope's words are returned; words from committed inner
                    // scopes appear here because commit moves them into the enclosing scope.
                    return this.Peek(0).Selected;
                }
            }

            /// <summary>
            /// Gets the type of the scope that was most recently created.
            /// </summary>
            public TScopeTypes CurrentScopeType
            {
                get
                {
                    return this.PeekScopeType(0);
                }
            }

            /// <summary>
            /// Creates a new scope for the specified scopeType and places it on the top of the scope stack.
            /// </summary>
            public void StartScope(TScopeTypes scopeType)
            {
                this.scopeStack.Add(new Scope(scopeType, this.Node));
            }

            /// <summary>
            /// Retrieves the type of the scope that is located at depthFromTop number of levels from the top of the scope stack.
            /// </summary>
            /// <param name="depthFromTop">The depth of the scope to return.</param>
            /// <returns>The scope type information.</returns>
            public TScopeTypes PeekScopeType(int depthFromTop)
            {
                return this.Peek(depthFromTop).ScopeType;
            }

            private Scope Peek(int depthFromTop)
            {
                // depthFromTop 0 is the top; e.g. with three scopes, depth 2 maps to index 0 and
                // depth 3 throws.
                if (depthFromTop < 0 || this.scopeStack.Count <= depthFromTop)
                {
                    throw new ArgumentOutOfRangeException("depthFromTop");
                }

                int index = this.scopeStack.Count - (depthFromTop + 1);
                return this.scopeStack[index];
            }

            /// <summary>
            /// Selects a word token in the current scope to get further checked by a spell checker.
            /// </summary>
            /// <param name="words">The words.</param>
            public override void Select(IEnumerable<DocumentToken> words)
            {
                if (words == null)
                {
                    throw new ArgumentNullException("words");
                }

                IList<DocumentToken> list = words as IList<DocumentToken>;

                if (list == null)
                {
                    list = words.ToList<DocumentToken>();
                }

                // Words go to the top scope instead of the base list, so a rollback can drop them
                // by discarding the scope.
                this.Peek(0).Selected.AddRange(list);
            }

            /// <summary>
            /// Commits changes that have been made to ParsingState in the current scope.
            /// </summary>
            public void CommitScope()
            {
                this.EndScope(false);
            }

            /// <summary>
            /// Commits changes that have been made to ParsingState in the current scope and moves to the next node.
            /// </summary>
            public void CommitScopeAndMoveToNext()
            {
                this.CommitScope();
                this.MoveToNext();
            }

            /// <summary>
            /// Rolls back changes to ParsingState that one had made to ParsingState in the current scope.
            /// </summary>
            public void RollbackScope()
            {
                this.EndScope(true);
            }

            private void EndScope(bool performRollback)
            {
                // The bottom scope can never be ended, which keeps Selected and Select usable
                // after every commit or rollback. With an empty stack this check passes and the
                // indexing below throws.
                if (this.scopeStack.Count == 1)
                {
                    throw new InvalidOperationException("Cannot end global scope");
                }

                int index = this.scopeStack.Count - 1;
                Scope scope = this.scopeStack[index];
                // The scope is popped before its words are re-selected, so the overridden Select
                // adds them to the enclosing scope, not back into the one being ended.
                this.scopeStack.RemoveAt(index);

                if (performRollback)
                {
                    // Rollback rewinds the pipeline to where the scope started and discards its
                    // selected words; commit keeps the current node position and only promotes the
                    // words.
                    this.Node = scope.RestoreNode;
                }
                else
                {
                    this.Select(scope.Selected);
                }
            }
        }

        /// <summary>
        /// Defines operations for processing a TokenNode instance.
        /// </summary>
        public abstract class Parser : IParser
        {
            /// <summary>
            /// Contains the logic that will parse the current token, possibly skip tokens and select zero or more valid word tokens.
            /// </summary>
            /// <remarks>
            /// Advancing through a token sequence can be achieved simply by moving current's Node to the next node.
            /// </remarks>
            /// <seealso cref="P:ParsingState.Node" />
            /// <seealso cref="M:ParsingState.MoveToNext" />
            /// <seealso cref="M:ParsingState.SelectTokenUsingProcessorAndMoveToNext" />
            protected abstract void Parse(ParsingState current);

            /// <summary>
            /// Processes the token sequence, starting at startNode, and returns the resulting valid word tokens.
            /// </summary>
            public virtual IEnumerable<DocumentToken> EnumerateWordTokens(TokenNode startNode)
            {
                // A null start node, as produced for empty text, yields no words.
                if (startNode != null)
                {
                    ParsingState current = this.CreateParsingState(startNode);

                    try
                    {
                        // Any exception from Parse is swallowed so that a malformed document still
                        // returns the words selected before the failure. With a scoped state,
                        // words still held in uncommitted inner scopes are not returned.
                        this.Parse(current);
                    }
                    catch
                    {
                        // Failover - return what has been captured to this point.
                    }

                    // Because this is an iterator, parsing does not start until the result is
                    // first enumerated, and it runs again on each new enumeration.
                    foreach (DocumentToken word in current.Selected)
                    {
                        yield return word;
                    }
                }
            }

            /// <summary>
            /// Creates a new ParsingState instance.
            /// </summary>
            protected virtual ParsingState CreateParsingState(TokenNode startNode)
            {
                return new ParsingState(startNode);
            }
        }

        /// <summary>
        /// Defines a means to process lexical elements and provide valid word tokens.
        /// </summary>
        public interface IParser
        {
            /// <summary>
            /// Processes a TokenNode linked list of Token instances.
            /// </summary>
            /// <param name="startNode">The TokenNode to process.</param>
            /// <returns>All selected valid tokens.</returns>
            IEnumerable<DocumentToken> EnumerateWordTokens(TokenNode startNode);
        }

        /// <summary>
        /// Provides a means to find a lexical element name that corresponds to a literal.
        /// </summary>
        public class LiteralToElementRecognizer
        {
            /// <summary>
            /// Built once per closed generic type in the static constructor, so the literal set is
            /// fixed for the life of the AppDomain.
            /// </summary>
            private static Dictionary<string, TLexicalElements> literalToLexicalElementTable;

            /// <summary>
            /// A static constructor to initialize table based upon TLexicalElements's fields.
            /// </summary>
            static LiteralToElementRecognizer()
            {
                IEqualityComparer<string> comparer = DetermineStringComparer();
                Dictionary<string, TLexicalElements> table = new Dictionary<string, TLexicalElements>(comparer);

                foreach (FieldInfo field in typeof(TLexicalElements).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    foreach (LexicalLiteralAttribute literalAttribute in field.GetCustomAttributes(typeof(LexicalLiteralAttribute), false))
                    {
                        string literal = literalAttribute.Value;

                        // Empty literals are skipped. When several fields declare the same
                        // literal, the first one reflection returns wins, and later duplicates are
                        // ignored without error.
                        if (!string.IsNullOrEmpty(literal) && !table.ContainsKey(literal))
                        {
                            table.Add(literal, (TLexicalElements)field.GetValue(null));
                        }
                    }
                }

                literalToLexicalElementTable = table;
            }

            private static IEqualityComparer<string> DetermineStringComparer()
            {
                StringComparison comparisonType = StringComparison.Ordinal;

                // Only the first comparison attribute is used; without one, literals match
                // ordinally and case-sensitively.
                foreach (LexicalElementComparisonAttribute comparisonAttribute in typeof(TLexicalElements).GetCustomAttributes(typeof(LexicalElementComparisonAttribute), false))
                {
                    comparisonType = comparisonAttribute.Value;

                    break;
                }

                IEqualityComparer<string> comparer = DetermineStringComparer(comparisonType);

                if (comparer != null)
                {
                    return comparer;
                }

                return DetermineStringComparer(StringComparison.Ordinal);
            }

            private static IEqualityComparer<string> DetermineStringComparer(StringComparison comparisonType)
            {
                // Maps a StringComparison name to the StringComparer static property of the same
                // name, e.g. OrdinalIgnoreCase gives StringComparer.OrdinalIgnoreCase. A value
                // with no matching property falls back to ordinal matching.
                PropertyInfo property = typeof(StringComparer).GetProperty(comparisonType.ToString(), BindingFlags.Public | BindingFlags.Static);

                if (property == null)
                {
                    return null;
                }

                return (IEqualityComparer<string>)property.GetValue(null, null);
            }

            /// <summary>
            /// Finds the lexical element that corresponds to the specified literal.
            /// </summary>
            /// <param name="literal">The literal.</param>
            /// <param name="lexicalElement">The lexical element.</param>
            /// <returns>
            /// True if it could find a corresponding lexical element; otherwise, false.
            /// </returns>
            public static bool TryDetermine(string literal, out TLexicalElements lexicalElement)
            {
                // A null literal makes the dictionary throw ArgumentNullException.
                return literalToLexicalElementTable.TryGetValue(literal, out lexicalElement);
            }
        }

        /// <summary>
        /// Defines a means to scan over a text document.
        /// </summary>
        public interface IScanner
        {
            /// <summary>
            /// Scans the specified text for Token instances.
            /// </summary>
            /// <remarks>
            /// If the provided reader was opened on a document file, then Token.Position returns the actual line and column coordinates
            /// of the start of the token.
            /// </remarks>
            /// <seealso cref="P:Token.Position" />
            /// <param name="reader">The reader of text.</param>
            /// <param name="offset">The token Offset of the first token found in text.</param>
            /// <returns>The zero or more tokens found in text.</returns>
            TokenNode ScanTextIntoTokenNodes(DocumentReader reader, int offset);
        }

        /// <summary>
        /// Defines a means to process text documents into a stream of Token instances.
        /// </summary>
        public abstract class Scanner<TScannerState> : IScanner
            where TScannerState : struct
        {
            /// <summary>
            /// Defines the set of rules that Scanner subclasses utilize to simplify scanning code into small, atomic, re-usable and accurate declarative
            /// statements.
            /// </summary>
            /// <seealso cref="T:Scanner&lt;TScannerState&gt;.ScanningState" />
            public static class ScanningRules
            {
                public const char carriageReturnChar = '\r';
                public const char newLineChar = '\n';

                /// <summary>
                /// Determines the continuation of runs of two or more chars that constitute a number.
                /// </summary>
                public static bool IsContinuesCharsOfNumber(ScanningState state)
                {
                    // The first character of a token only needs to be a number; after that both
                    // the last added character and the current one must be numbers. The sibling
                    // rules below follow the same pattern for their own character classes.
                    return (state.LengthAddedChars == 0 || char.IsNumber(state.LastCharAdded))
                        && char.IsNumber(state.CurrentInputChar);
                }

                /// <summary>
                /// Determines the continuation of runs of two or more chars that constitute punctuation.
                /// </summary>
                public static bool IsContinuesCharsOfPunctuation(ScanningState state)
                {
                    return (state.LengthAddedChars == 0 || char.IsPunctuation(state.LastCharAdded))
                        && char.IsPunctuation(state.CurrentInputChar);
                }

                /// <summary>
                /// Determines the continuation of runs of two or more chars that constitute a symbol.
                /// </summary>
                public static bool IsContinuesCharsOfSymbol(ScanningState state)
                {
                    return (state.LengthAddedChars == 0 || char.IsSymbol(state.LastCharAdded))
                        && char.IsSymbol(state.CurrentInputChar);
                }

                /// <summary>
                /// Determines the continuation of runs of two or more chars that constitute white space.
                /// </summary>
                public static bool IsContinuesCharsOfWhiteSpace(ScanningState state)
                {
                    return (state.LengthAddedChars == 0 || char.IsWhiteSpace(state.LastCharAdded))
                        && char.IsWhiteSpace(state.CurrentInputChar);
                }

                /// <summary>
                /// Determines the continuation of runs of two or more chars that constitute numbers or punctuation or symbols or white space.
                /// </summary>
                public static bool IsContinuesCharsOfNumberOrPunctuationOrSymbolOrWhiteSpace(ScanningState state)
                {
                    return IsContinuesCharsOfNumber(state)
                        || IsContinuesCharsOfPunctuation(state)
                        || IsContinuesCharsOfSymbol(state)
                        || IsContinuesCharsOfWhiteSpace(state);
                }

                /// <summary>
                /// Determines the continuation of runs of three or more chars that represents an identifier/reference of the general form '_xyz'.
                /// </summary>
                public static bool HasStartedWith_UnderScoreOrLetter_ContinuesWith_UnderScoreOrLetterOrDigit(ScanningState state)
                {
                    // For an empty token, only the current character is checked, so the token may
                    // start with an underscore or letter. Digits are allowed only after the first
                    // character, e.g. "_a1" continues but "1a" never starts.
                    if (state.LengthAddedChars == 0)
                    {
                        return state.CurrentInputChar.IsUnderScoreOrLetter();
                    }

                    return state.FirstCharAdded.IsUnderScoreOrLetter()
                        && state.LastCharAdded.IsUnderScoreOrLetterOrDigit()
                        && state.CurrentInputChar.IsUnderScoreOrLetterOrDigit();
                }

                /// <summary>
                /// Determines if the current character indicates the transition to a new line.
                /// </summary>
                public static bool IsEndOfLine(ScanningState state)
                {
                    char currentInputChar = state.CurrentInputChar;
                    char? nextInputChar = state.NextInputChar;

                    int inputIncrement = 1;
                    bool result = false;

                    if (currentInputChar == carriageReturnChar)
                    {
                        // A carriage return followed by a newline is consumed as one line end by
                        // stepping two characters. A lone carriage return or newline steps one.
                        if (nextInputChar == newLineChar && nextInputChar != null)
                        {
                            inputIncrement = 2;
                        }

                        result = true;
                    }
                    else if (currentInputChar == newLineChar)
                    {
                        result = true;
                    }

                    if (result)
                    {
                        // If an earlier rule already raised the increment above 1, the line-end
                        // step is added to it rather than replacing it. Otherwise the increment is
                        // set, e.g. from 1 to 2 for a carriage return and newline pair.
                        if (state.InputIncrement != 1)
                        {
                            state.InputIncrement += inputIncrement;
                        }
                        else
                        {
                            state.InputIncrement = inputIncrement;
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Provides a means to capture context-sensitive information during scanning.
            /// </summary>
            /// <remarks>
            /// When implementing a scanner, one can implement the method DetermineScanningAction() such that
            /// these members' logic-completeness can be achieved with simple if-statements.
            /// </remarks>
            /// <seealso cref="M:Scanner&lt;TScannerState&gt;.DetermineScanningAction" />
            public class ScanningState
            {
                private StringBuilder tokenTextBuilder;
                private int _InputIncrement;

                /// <summary>
                /// Gets the node from which the current token originated.
                /// </summary>
                public DocumentReader.Node StartNode { get; private set; }

                /// <summary>
                /// Gets the node from which the chars of Text were added.
                /// </summary>
                public DocumentReader.Node CurrentNode { get; private set; }

                /// <summary>
                /// Gets the number of UTF-16 code units that have been added to the token string so far.
                /// </summary>
                public int LengthAddedChars
                {
                    get
                    {
                        return this.tokenTextBuilder.Length;
                    }
                }

                /// <summary>
                /// Gets the first UTF-16 code unit that was added to the token string.
                /// </summary>
                public char FirstCharAdded
                {
                    get
                    {
                        // Throws when nothing has been added yet; callers should check
                        // LengthAddedChars first.
                        return this.tokenTextBuilder[0];
                    }
                }

                /// <summary>
                /// Gets the last UTF-16 code unit that was added to the token string.
                /// </summary>
                public char LastCharAdded
                {
                    get
                    {
                        return this.tokenTextBuilder[this.tokenTextBuilder.Length - 1];
                    }
                }

                /// <summary>
                /// Gets the character from the text reader that is currently being processed.
                /// </summary>
                public char CurrentInputChar
                {
                    get
                    {
                        return this.CurrentNode.Character;
                    }
                }

                /// <summary>
                /// Gets the character from the text reader that comes after CurrentInputChar.
                /// </summary>
                public char? NextInputChar
                {
                    get
                    {
                        return this.PeekInputChar(1);
                    }
                }

                /// <summary>
                /// Gets or sets the amount by which to advance within the text reader after processing of the current character in the text
                /// reader has been completed.
                /// </summary>
                /// <remarks>
                /// For most scanners, this property will
                /// always return 1; however, a scanner may choose to set this value to a different value in certain cases. Eg. a C# scanner will
                /// advance the text reader by two units when it encounters the carriage-return/newline, special case.
                /// </remarks>
                /// <exception cref="ArgumentOutOfRangeException">InputIncrement is set to a value that is less than one.</exception>
                public int InputIncrement
                {
                    get
                    {
                        return this._InputIncrement;
                    }
                    set
                    {
                        if (value < 1)
                        {
                            throw new ArgumentOutOfRangeException("value");
                        }

                        this._InputIncrement = value;
                    }
                }

                /// <summary>
                /// Gets the scanner's state prior to scanning of the previous input charater.
                /// </summary>
                /// <seealso cref="P:Scanner&lt;TScannerState&gt;.ScanningState.CurrentScannerState" />
                public TScannerState? PreviousScannerState { get; private set; }

                /// <summary>
                /// Gets or sets the scanner's state prior to scanning of the input character that is now current.
                /// </summary>
                /// <seealso cref="P:Scanner&lt;TScannerState&gt;.ScanningState.PreviousScannerState" />
                public TScannerState CurrentScannerState { get; set; }

                /// <summary>
                /// Initializes an instance of ScanningState.
                /// </summary>
                public ScanningState(DocumentReader.Node startNode, DocumentReader.Node currentNode, StringBuilder tokenTextBuilder, TScannerState? scannerState)
                {
                    if (startNode == null)
                    {
                        throw new ArgumentNullException("startNode");
                    }
                    else if (currentNode == null)
                    {
                        throw new ArgumentNullException("currentNode");
                    }
                    else if (tokenTextBuilder == null)
                    {
                        throw new ArgumentNullException("tokenTextBuilder");
                    }

                    this.StartNode = startNode;
                    this.CurrentNode = currentNode;
                    this.tokenTextBuilder = tokenTextBuilder;

                    // A fresh state is built for every input character, so the increment resets to
                    // 1 and any change applies to one step only.
                    this._InputIncrement = 1;
                    this.PreviousScannerState = scannerState;
                    // The current state starts as the carried-over previous state, or the enum
                    // default on the first character; DetermineScanningAction may overwrite it.
                    this.CurrentScannerState = scannerState.GetValueOrDefault();
                }

                /// <summary>
                /// Appends the specified UTF-16 code unit value to the text of the token.
                /// </summary>
                public void Append(char value)
                {
                    this.tokenTextBuilder.Append(value);
                }

                /// <summary>
                /// Appends the specified UTF-16 string to the text of the token.
                /// </summary>
                public void Append(string value)
                {
                    this.tokenTextBuilder.Append(value);
                }

                /// <summary>
                /// Returns the character in Text at the specified position.
                /// </summary>
                /// <param name="index">A position within the text.</param>
                public char CharAdded(int index)
                {
                    return this.tokenTextBuilder[index];
                }

                /// <summary>
                /// Returns the character from the text reader that is ahead of CurrentInputChar by the specified amount.
                /// </summary>
                /// <param name="offset">The amount to peek ahead from the text reader.</param>
                /// <remarks>
                /// This method differs from the property NextInputChar in that one can ask for an arbitrary amount that is ahead of the next
                /// character.
                /// </remarks>
                public char? PeekInputChar(int offset)
                {
                    if (offset < 0)
                    {
                        throw new ArgumentOutOfRangeException("offset");
                    }

                    DocumentReader.Node node = this.CurrentNode;

                    for (int i = 0; i < offset; i++)
                    {
                        // Peeking past the end of input returns null instead of throwing; offset 0
                        // returns the current character.
                        if (node == null)
                        {
                            return null;
                        }

                        node = node.Next;
                    }

                    if (node == null)
                    {
                        return null;
                    }

                    return node.Character;
                }

                /// <summary>
                /// Determines whether the char at the position offset characters away from the current position plus the chars in value match.
                /// </summary>
                /// <param name="offset">The offset into the text reader.</param>
                /// <param name="value">value.</param>
                public bool CanPeekString(int offset, string value)
                {
                    if (offset < 0)
                    {
                        throw new ArgumentOutOfRangeException("offset");
                    }
                    else if (string.IsNullOrEmpty(value))
                    {
                        throw new ArgumentNullException("value");
                    }

                    for (int i = 0; i < value.Length; i++)
                    {
                        // A null peek result never equals a char, so a value running past the end
                        // of input returns false.
                        if (this.PeekInputChar(offset + i) != value[i])
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            /// <summary>
            /// Decides, for each input character, whether the text built so far becomes a token and
            /// whether this character is added to the next one. It may also change
            /// CurrentScannerState and InputIncrement.
            /// </summary>
            protected abstract ScanningActions DetermineScanningAction(ScanningState state);
            protected abstract TLexicalElements DetermineLexicalElement(string text, TScannerState previousScannerState);

            /// <summary>
            /// Scans text documents and produces a stream of Token instances representing the source arrangement of lexical elements in the text.
            /// </summary>
            /// <param name="reader">The reader.</param>
            /// <param name="offset">The token offset of the first token found in text.</param>
            /// <returns>The tokens.</returns>
            public TokenNode ScanTextIntoTokenNodes(DocumentReader reader, int offset)
            {
                if (reader == null)
                {
                    throw new ArgumentNullException("reader");
                }

                DocumentReader.Node node = DocumentReader.Node.Create(reader);

                IEnumerator<Token> tokenEnumerator = this.EnumerateTokens(node, offset).GetEnumerator();

                // TokenNode.Create pulls the first token right away, so scanning of the first
                // token happens here; later tokens are scanned only as nodes are walked.
                return TokenNode.Create(() =>
                {
                    if (!tokenEnumerator.MoveNext())
                    {
                        return null;
                    }

                    return tokenEnumerator.Current;
                });
            }

            private IEnumerable<Token> EnumerateTokens(DocumentReader.Node startNode, int offset)
            {
                if (startNode != null)
                {
                    DocumentReader.Node currentNode = startNode;
                    DocumentReader.Node previousNode = startNode;
                    StringBuilder tokenTextBuilder = new StringBuilder();

                    TScannerState? currentScannerState = null;

                    do
                    {
                        // After a yield, startNode is null until a character is appended. Here it
                        // falls back to the current node, so a token's start and length are
                        // measured from the first character added to it.
                        var state = new ScanningState(startNode ?? currentNode, currentNode, tokenTextBuilder, currentScannerState);

                        var scannerAction = this.DetermineScanningAction(state);
                        // Carried to the next iteration, so each state's PreviousScannerState is
                        // the state in effect before the current character.
                        currentScannerState = state.CurrentScannerState;

                        if ((scannerAction & ScanningActions.YieldCurrentToken) != 0)
                        {
                            var token = this.CreateToken(offset, tokenTextBuilder, state, false);

                            if (token != null)
                            {
                                yield return token;
                            }

                            // Cleared even when no token was produced or it was ignored, so the
                            // next appended character starts a new token.
                            startNode = null;
                        }

                        // Yielding happens before appending, so the current character is never
                        // part of the token just yielded. It begins the next token unless it is
                        // suppressed.
                        AppendCurrentChar(ref startNode, currentNode, tokenTextBuilder, state, scannerAction);
                        IncrementCurrentNode(ref currentNode, ref previousNode, state);
                    }
                    while (currentNode != null);

                    // Flushes the text still pending at end of input, which no further characters
                    // can trigger. previousNode is the last character stepped over, so that
                    // character must be counted in the length.
                    if (startNode != null)
                    {
                        var state = new ScanningState(startNode, previousNode, tokenTextBuilder, currentScannerState);
                        var token = this.CreateToken(offset, tokenTextBuilder, state, true);

                        if (token != null)
                        {
                            yield return token;
                        }
                    }
                }
            }

            private Token CreateToken(int offset, StringBuilder tokenTextBuilder, ScanningState state, bool isEndOfText)
            {
                // Returns null for an empty token, e.g. when YieldCurrentToken comes right after a
                // previous yield or after only suppressed characters.
                if (tokenTextBuilder.Length == 0)
                {
                    return null;
                }

                string text = tokenTextBuilder.ToString();
                // The shared builder is cleared here, so a token's text cannot leak into the next
                // one, even when the token is then ignored.
                tokenTextBuilder.Clear();

                TScannerState currentScannerState = state.PreviousScannerState ?? state.CurrentScannerState;
                // Length spans reader positions, not text, so characters suppressed in the middle
                // still count. E.g. a start at index 4 and a yield at index 9 gives 5. At end of
                // text the current node is the last character, so 1 is added.
                int length = state.CurrentNode.Index - state.StartNode.Index;

                if (isEndOfText)
                {
                    currentScannerState = state.CurrentScannerState;
                    length++;
                }

                // Start is shifted by the caller's offset, so tokens from a re-scanned sub-string
                // keep their position in the outer buffer.
                var token = new Token(text, offset + state.StartNode.Index, length, state.StartNode.Position, this.DetermineLexicalElement(text, currentScannerState));

                if (this.IsTokenIgnored(token))
                {
                    return null;
                }

                return token;
            }

            protected virtual bool IsTokenIgnored(Token token)
            {
                return false;
            }

            private static void AppendCurrentChar(ref DocumentReader.Node startNode, DocumentReader.Node currentNode, StringBuilder tokenTextBuilder, ScanningState state, ScanningActions scannerAction)
            {
                if ((scannerAction & ScanningActions.SuppressCurrentChar) == 0)
                {
                    tokenTextBuilder.Append(state.CurrentInputChar);

                    // Only the first appended character fixes a token's start; a suppressed
                    // leading character does not move the start.
                    if (startNode == null)
                    {
                        startNode = currentNode;
                    }
                }
            }

            private static void IncrementCurrentNode(ref DocumentReader.Node currentNode, ref DocumentReader.Node previousNode, ScanningState state)
            {
                // Stops at end of input even when the increment would go past it; previousNode
                // then holds the last real character.
                for (int i = 0; i < state.InputIncrement && currentNode != null; i++)
                {
                    previousNode = currentNode;
                    currentNode = currentNode.Next;
                }
            }
        }
    }
}
