using System.Collections.Generic;

namespace CommonClasses.Const
{
    /// <summary>
    /// A table of named constants; reading a key that was never set gives default(TValue).
    /// </summary>
    public class Const<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get { return values.TryGetValue(key, out TValue value) ? value : default(TValue); }
            set { values[key] = value; }
        }
    }
}
