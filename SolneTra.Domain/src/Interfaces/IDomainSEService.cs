/*
 * Looks up HmrcBusinessDetails for the given nino string; SaveIndividualBusinessAsync accepts the
 * same type.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using SolneTra.Domain.Models.SelfEmployment;

namespace SolneTra.Domain.Interfaces
{
    public interface IDomainSEService
    {
        Task<IEnumerable<HmrcBusinessDetails>> GetBusinessDetailsAsync(string nino);
    }
}
