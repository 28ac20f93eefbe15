/*
 * Screens set up asynchronously from InitialiseOption-keyed values, returning a success flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolneTra.Common.UI.Interfaces
{
    public interface IInitialisableScreen
    {
        Task<bool> InitialiseAsync(IDictionary<InitialiseOption, object> initliseOptions);
    }
}
