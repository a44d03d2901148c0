/*
 * Base exception for the extract code; the constructor taking only an inner exception reads
 * inner.Message, so inner must not be null.
 */
using System;

namespace ExtractCore
{
    public class ExtractException : Exception
    {
        public ExtractException()
        {
        }

        public ExtractException(string message)
            : base(message)
        {

        }

        public ExtractException(string message, Exception inner)
            :
            base(message, inner)
        {
        }

        public ExtractException(Exception inner)
            : base(inner.Message, inner)
        {
        }
    }
}
