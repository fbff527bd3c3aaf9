// Stand-in for AutoCompleteTextBox's ISuggestionProvider: the source of the suggestions for a typed filter.
using System.Collections;

namespace AutoCompleteTextBox.Editors
{
    public interface ISuggestionProvider
    {
        /// <summary>
        /// Called off the UI thread, so it may block.
        /// </summary>
        IEnumerable GetSuggestions(string filter);
    }
}
