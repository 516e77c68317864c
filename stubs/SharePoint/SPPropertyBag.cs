// Stand-in for SharePoint's SPPropertyBag: a web's property bag as a StringDictionary (so keys
// are lower case, as in SharePoint), stored by Update.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Microsoft.SharePoint
{
    public class SPPropertyBag : StringDictionary
    {
        private readonly Hashtable _store;
        private readonly Dictionary<string, string> _loadedKeys = new Dictionary<string, string>();

        internal SPPropertyBag(Hashtable store)
        {
            _store = store;
            foreach (DictionaryEntry entry in store)
            {
                string key = entry.Key.ToString();
                if (entry.Value is string)
                {
                    base[key] = (string)entry.Value;
                    _loadedKeys[key.ToLowerInvariant()] = key;
                }
            }
        }

        public void Update()
        {
            foreach (KeyValuePair<string, string> loaded in _loadedKeys)
            {
                if (!ContainsKey(loaded.Key) || loaded.Key != loaded.Value)
                    _store.Remove(loaded.Value);
            }
            _loadedKeys.Clear();
            foreach (DictionaryEntry entry in this)
            {
                _store[entry.Key] = entry.Value;
                _loadedKeys[(string)entry.Key] = (string)entry.Key;
            }
        }
    }
}
