/*
 * Validates a single entity with Entity Framework inside a new SolneTraContext and converts each
 * error into a DataValidation; the per-property check reruns the whole-entity validation and keeps
 * the first error for that property.
 */
namespace SolneTra.Data
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Domain;
    using Domain.Interfaces;

    [Export(typeof(IEntityValidations))]
    public class EntityValidations : IEntityValidations
    {
        public IEnumerable<DataValidation> ValidateEntity(object entity)
        {
            var result = new List<DataValidation>();
            using (var context = new SolneTraContext())
            {
                var validated = context.Validate(context.Entry(entity));
                // A null result or a valid entity leaves the list empty, so callers get an empty
                // sequence, never null.
                if (validated != null && !validated.IsValid)
                {
                    result.AddRange(validated.ValidationErrors.Select(x => new DataValidation(x.PropertyName, x.ErrorMessage)));
                }
            }
            return result;
        }

        public DataValidation ValidateProperty(object entity, string propertyName)
        {
            // Validates the whole entity on every call; yields the default value when no error
            // names the property.
            return this.ValidateEntity(entity).FirstOrDefault(x => x.PropertyName == propertyName);
        }
    }
}
