/*
 * Validates an object: the whole object yields a sequence of DataValidation results, and one named
 * property yields a single result.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Timers;
using SolneTra.Domain.Models;

namespace SolneTra.Domain.Interfaces
{
    public interface IEntityValidations
    {
        IEnumerable<DataValidation> ValidateEntity(object entity);
        DataValidation ValidateProperty(object entity, string propertyName);
    }
}
