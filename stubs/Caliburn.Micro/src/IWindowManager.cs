// Stand-in for Caliburn.Micro 3's IWindowManager (no WPF types, so callers load under Mono).
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        /// <summary>Shows the model's view as a modal window and returns its dialog result.</summary>
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}
