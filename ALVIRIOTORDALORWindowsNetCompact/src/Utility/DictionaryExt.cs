using System.Collections.Generic;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility
{
    /// <summary>
    /// Class DictionaryExt
    /// </summary>
    public static class DictionaryExt
    {
        //
        //  Get get a elements
        //
        //   parameter
        //       IDictionary<Key, Value> dic  Dictionary<string, string>
        //       TKey key
        //
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key)
        {
            // A missing key is not an error here: TryGetValue leaves the default value, so absent
            // keys yield null for reference types and 0 for numbers.
            dic.TryGetValue(key, out TValue value);
            return value;
        }
    }
}
