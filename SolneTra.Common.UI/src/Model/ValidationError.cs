/*
 * Immutable pair of a path and an error message, both set by the constructor.
 */
namespace SolneTra.Common.UI.Model
{
    public class ValidationError
    {
        public ValidationError(string path, string error)
        {
            Path = path;
            Error = error;
        }

        public string Path { get; }
        public string Error { get; }
    }
}
