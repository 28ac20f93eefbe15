/*
 * An exception for an action the current permissions do not allow. One extra constructor builds
 * the message from the missing permission.
 */
using System;
using System.Runtime.Serialization;

namespace SolneTra.Domain.Exceptions
{
    [Serializable]
    public class InvalidPermissionException : Exception
    {
        public InvalidPermissionException()
            : base() { }
        public InvalidPermissionException(string message)
            : base(message)
        { }

        public InvalidPermissionException(string message, System.Exception inner)
            : base(message, inner)
        { }


        /// <summary>
        /// The message uses the member name. For example, CanEditClient gives "To perform this
        /// action, you need the CanEditClient permission".
        /// </summary>
        public InvalidPermissionException(SolneTraPermission permission) : base("To perform this action, you need the " + permission.ToString() + " permission")
        { }

        protected InvalidPermissionException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
