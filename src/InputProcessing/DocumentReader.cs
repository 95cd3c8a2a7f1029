/*
 * Wraps another TextReader and tracks the line and column of the character it last read, so
 * callers can tell where in the document a token came from. Read passes each character through and
 * advances Position, while Peek leaves Position unchanged. The nested Node class builds a lazily
 * read linked chain of characters on the same reader. Each node holds its character, its
 * zero-based index and the position taken right after that character was read.
 */
using System;
using System.IO;

namespace MelnoTec.SpellSharp.InputProcessing
{
    public class DocumentReader : TextReader
    {
        private TextReader reader;
        private char currentCharacter;
        private char previousCharacter;

        public DocumentPosition Position { get; private set; }

        public DocumentReader(TextReader reader, DocumentPosition? position = null)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            this.reader = reader;
            if (position != null)
            {
                Position = position.Value;
            }
        }
        
        
        public override int Peek()
        {
            return reader.Peek();
        }

        public override int Read()
        {
            var current = reader.Read();
            if (current == -1)
            {
                return current;
            }
            previousCharacter = currentCharacter;
            currentCharacter = (char)current;

            var line = Position.Line == 0 ? 1 : Position.Line;
            // A line ends after '\n', or after a '\r' not followed by '\n'. In "\r\n" the '\n'
            // stays on the same line and the char after it starts the next one, so "a\r\nb" puts
            // 'b' at column 1 of the following line.
            if ((previousCharacter == '\n') || ((previousCharacter == '\r') && (currentCharacter != '\n')))
            {
                Position = new DocumentPosition(line + 1, 1);
            }
            else
            {
                Position = new DocumentPosition(line, Position.Column + 1);
            }
            return current;
        }

        public class Node
        {
            private DocumentReader reader;
            public char Character { get; private set; }
            public int Index { get; private set; }
            public DocumentPosition Position { get; private set; }

            private Node _Next;
            /// <summary>
            /// The first access reads the next character from the shared reader and caches it, so
            /// the chain follows reads in the order Next is first touched. At end of input Next is
            /// null.
            /// </summary>
            public Node Next
            {
                get 
                {
                    if (_Next == null)
                    {
                        _Next = Create(reader, Index);
                    }
                    return _Next;
                }
            }

            private Node(DocumentReader reader, char character, int index, DocumentPosition position)
            {
                this.reader = reader;
                this.Character = character;
                this.Index = index;
                this.Position = position;
            }

            public static Node Create(DocumentReader reader)
            {
                if (reader == null)
                {
                    throw new ArgumentNullException("reader");
                }
                // Passing -1 gives the first node an Index of 0.
                return Create(reader, -1);
            }

            private static Node Create(DocumentReader reader, int oldIndex)
            {
                var current = reader.Read();
                if (current < 0)
                {
                    return null;
                }
                return new Node(reader, (char)current, oldIndex + 1, reader.Position);
            }

            public override string ToString()
            {
                return string.Format("Character : {0}; Position : {1}", Character, Position);
            }
        }
    }
}
