using UnityEngine;

namespace VelneTo
{
    public abstract class Value<T>
    {
        public T value;
        public bool empty;

        public Value(T _value, bool _empty)
        {
            value = _value;
            empty = _empty;
        }

        public override string ToString()
        {
            // Prints "null" when empty, followed by the runtime type name in parentheses.
            return (empty ? "null" : value.ToString()) + " (" + base.ToString() + ")";
        }

        /// <summary>
        /// An empty value comes back as null, so nullable casts on the result read it as missing.
        /// </summary>
        public virtual object GetValue()
        {
            if (empty) return null;
            return value;
        }
    }
}
