/*
 * Attribute placed at most once on an enum to carry a StringComparison value, stored as given
 * without checks.
 */
using System;

namespace MelnoTec.SpellSharp.InputProcessing
{
    [AttributeUsage(AttributeTargets.Enum, Inherited = false, AllowMultiple = false)]
    public sealed class LexicalElementComparisonAttribute : Attribute
    {
        public StringComparison Value { get; private set; }


        public LexicalElementComparisonAttribute(StringComparison value)
        {
            Value = value;
        }
    }
}
