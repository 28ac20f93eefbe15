/*
 * An exception for a licence problem, with the standard constructor set. It includes the protected
 * serialization constructor that a Serializable exception needs.
 */
using System;
using System.Runtime.Serialization;

namespace SolneTra.Domain.Exceptions
{
    [Serializable]
    public class InvalidLicenceException : Exception
    {
        public InvalidLicenceException()
            : base() { }

        public InvalidLicenceException(string message)
            : base(message)
        { }

        public InvalidLicenceException(string message, System.Exception inner)
            : base(message, inner)
        { }

        protected InvalidLicenceException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
