/*
 * Immutable line-and-column position, ordered by line first and then by column. Equals, CompareTo
 * and all six operators go through Compare, so equality and ordering always agree; Increment
 * returns a new value instead of changing this one.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.SpellSharp.InputProcessing
{
    public struct DocumentPosition : IComparable<DocumentPosition>, IEquatable<DocumentPosition>
    {
        private Int32 _Line;
        private Int32 _Column;


        public Int32 Line
        {
            get
            {
                return _Line;
            }
        }


        public Int32 Column
        {
            get
            {
                return _Column;
            }
        }


        public DocumentPosition(Int32 line, Int32 column)
        {
            _Line = line;
            _Column = column;
        }


        public override Boolean Equals(Object other)
        {
            return
                (
                    other is DocumentPosition &&
                    Equals((DocumentPosition) other)
                );
        }


        public override Int32 GetHashCode()
        {
            // Equal positions get equal hashes, but XOR collides freely: (1, 2) and (2, 1) both
            // hash to 3.
            return Line ^ Column;
        }


        public override String ToString()
        {
            return String.Format("{{ Line : {0}; Column : {1} }}", Line, Column);
        }


        /// <summary>
        /// Column decides only on equal lines: (2, 0) sorts after (1, 9), while (3, 4) sorts before
        /// (3, 7).
        /// </summary>
        public static Int32 Compare(DocumentPosition a, DocumentPosition b)
        {
            Int32 result =
                                         Comparer<Int32>.Default.Compare(a.Line, b.Line);

            if (result != 0)
            {
                return result;
            }
            else
            {
                return
                    Comparer<Int32>.Default.Compare(a.Column, b.Column);
            }
        }


        public Int32 CompareTo(DocumentPosition other)
        {
            return Compare(this, other);
        }


        /// <summary>
        /// Equality is Compare returning zero, the same test the == operator uses.
        /// </summary>
        public Boolean Equals(DocumentPosition other)
        {
            return Compare(this, other) == 0;
        }


        /// <summary>
        /// Both parts are added independently with no wrap to a new line, so (1, 5).Increment(1, 0)
        /// gives (2, 5).
        /// </summary>
        public DocumentPosition Increment(Int32 lineIncrement, Int32 columnIncrement)
        {
            return new DocumentPosition(Line + lineIncrement, Column + columnIncrement);
        }


        #region Operators

        public static bool operator <(DocumentPosition a, DocumentPosition b)
        {
            return Compare(a, b) < 0;
        }


        public static bool operator <=(DocumentPosition a, DocumentPosition b)
        {
            return Compare(a, b) <= 0;
        }


        public static bool operator ==(DocumentPosition a, DocumentPosition b)
        {
            return Compare(a, b) == 0;
        }


        public static bool operator !=(DocumentPosition a, DocumentPosition b)
        {
            return Compare(a, b) != 0;
        }


        public static bool operator >=(DocumentPosition a, DocumentPosition b)
        {
            return Compare(a, b) >= 0;
        }


        public static bool operator >(DocumentPosition a, DocumentPosition b)
        {
            return Compare(a, b) > 0;
        }

        #endregion Operators
    }
}
