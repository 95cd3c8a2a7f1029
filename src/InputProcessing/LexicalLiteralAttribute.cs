/*
 * Attribute that may be placed several times on a field, each carrying a trimmed literal; null,
 * empty or whitespace-only values throw ArgumentNullException.
 */
using System;

namespace MelnoTec.SpellSharp.InputProcessing
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
    public sealed class LexicalLiteralAttribute : Attribute
    {
        public string Value { get; private set; }


        public LexicalLiteralAttribute(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentNullException("value");
            }

            Value = value.Trim();
        }
    }
}
