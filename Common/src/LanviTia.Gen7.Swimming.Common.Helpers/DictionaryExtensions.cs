namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    public static class DictionaryExtensions
    {
        /// <summary>Adds the key with the value, or replaces the value of a key already there.</summary>
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>The value of the key, or the default (null) when the key is missing.</summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default;
        }
    }
}
