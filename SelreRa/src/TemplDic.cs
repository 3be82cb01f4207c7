using System.Collections.Generic;

namespace SelreRa
{
    /// <summary>
    /// Sorted string map. Add throws on a duplicate key, while Get returns null for a missing one.
    /// </summary>
    class TemplDic
    {
        private readonly SortedDictionary<string, string> _dic;
        public TemplDic()
        {
            _dic = new SortedDictionary<string, string>();
        }
        public void Add(string key, string value)
        {
            _dic.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return _dic.ContainsKey(key);
        }

        public string Get(string key)
        {
            if (!_dic.ContainsKey(key))
                return null;
            return _dic[key];
        }

        /// <summary>
        /// Returns the internal dictionary itself, so changes the caller makes show up here.
        /// </summary>
        public SortedDictionary<string, string> Dictionary()
        {
            return _dic;
        }
    }
}
