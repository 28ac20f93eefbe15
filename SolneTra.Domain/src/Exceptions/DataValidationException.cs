/*
 * An exception that carries a set of DataValidation results. Only the constructor that takes
 * validations sets Validations; the other constructors leave it null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Exceptions
{
    [System.Serializable]
    public class DataValidationException : Exception
    {
        /// <summary>
        /// Marked NonSerialized, so serialization drops the validations and a deserialized
        /// exception has null Validations.
        /// </summary>
        [NonSerialized]
        private IEnumerable<DataValidation> validations;

        public DataValidationException()
        {
        }

        public DataValidationException(IEnumerable<DataValidation> validations)
        {
            Validations = validations;
        }


        public DataValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DataValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public IEnumerable<DataValidation> Validations
        {
            get => validations;
            private set => validations = value;
        }
    }
}
