// Replacement for the unserved Prism library: the types of region navigation (parameters, context, result, INavigationAware).
using System.Collections;

namespace Prism.Regions
{
    /// <summary>Implemented by a view or its view model (DataContext) to take part in navigation.</summary>
    public interface INavigationAware
    {
        /// <summary>Whether this existing view is reused for the navigation request (otherwise a new one is created).</summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>Key/value pairs passed with a navigation request; a missing key reads as null.</summary>
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new();

        public object this[string key] => TryGetValue(key, out object value) ? value : null;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (KeyValuePair<string, object> entry in _entries)
            {
                if (entry.Key == key && entry.Value is T typed)
                {
                    value = typed;
                    return true;
                }
            }

            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters parameters)
        {
            NavigationService = navigationService;
            Uri = uri;
            Parameters = parameters ?? new NavigationParameters();
        }

        /// <summary>The navigation service of the region being navigated (null when the region was not found).</summary>
        public IRegionNavigationService NavigationService { get; }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        public NavigationContext Context { get; }

        public bool? Result { get; }

        public Exception Error { get; }

        public override string ToString() =>
            $"Navigation to '{Context?.Uri}': {(Result == true ? "succeeded" : "failed")}{(Error == null ? string.Empty : " (" + Error.Message + ")")}";
    }

    /// <summary>Orders the views of a region that shows many (tabs, items): by hint, ordinal.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewSortHintAttribute : Attribute
    {
        public ViewSortHintAttribute(string hint)
        {
            Hint = hint;
        }

        public string Hint { get; }
    }
}
