/*
 * Exception types for patient data failures, both derived from ExtractException; the inflation one
 * reuses its inner exception's Message, so that inner exception must not be null.
 */
using System;

namespace Extract.Patient.Exceptions
{
    public class PatientParseException : ExtractCore.ExtractException
    {
        public PatientParseException(string message, Exception inner) : base(message, inner)
        {
            
        }

        public PatientParseException(string message) : base(message)
        {
        }
    }

    public class PatientInflationException : ExtractCore.ExtractException
    {
        public PatientInflationException(Exception inner) : base(inner.Message, inner)
        {
            
        }
    }
}
