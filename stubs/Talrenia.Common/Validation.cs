// Stand-in for the maker's Talrenia.Common library: holds only what Talrenia.CodeMaintenance calls.
using System.Collections.Generic;

namespace Talrenia.Common.Validation
{
    /// <summary>
    /// Collects validation errors by the name of the field they belong to.
    /// </summary>
    public class ModelStateTracker
    {
        public Dictionary<string, List<string>> Errors { get; } = new Dictionary<string, List<string>>();

        public bool IsValid => Errors.Count == 0;

        public void AddModelError(string key, string errorMessage)
        {
            if (!Errors.TryGetValue(key, out List<string> messages))
            {
                Errors[key] = messages = new List<string>();
            }
            messages.Add(errorMessage);
        }

        public void AddErrors(ModelStateTracker other)
        {
            foreach (KeyValuePair<string, List<string>> error in other.Errors)
            {
                error.Value.ForEach(message => AddModelError(error.Key, message));
            }
        }
    }
}
