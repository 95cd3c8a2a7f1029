/*
 * Exception for parse failures with the usual four constructors; [Serializable] and the protected
 * serialization constructor let it be serialized with the base Exception data.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.SpellSharp.InputProcessing
{
    [Serializable]
    public class ParseException : Exception
    {
        public ParseException()
        {
        }


        public ParseException(String message)
            : base(message)
        {
        }


        public ParseException(String message, Exception inner)
            : base(message, inner)
        {
        }


        protected ParseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
