/*
 * Pairs a property label with a validation message; both Validate methods in this document return
 * lists of these, and both values are fixed at construction.
 */
namespace SolneTra.Domain
{
    public class DataValidation
    {
        public DataValidation(string propertyName, string errorMessage)
        {
            PropertyName = propertyName;
            ErrorMessage = errorMessage;
        }
        public string PropertyName { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
