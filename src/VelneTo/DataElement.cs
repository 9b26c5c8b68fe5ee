using UnityEngine;

namespace VelneTo
{
    /// <summary>
    /// Base class for our data element
    /// Contains only the most trivial things:
    /// - a name
    /// - a value
    ///
    /// DataElements carry value from 2 different worlds:
    /// - value world:
    ///     - setting data from connections
    ///     - viewing data from connections
    ///
    /// - structure world:
    ///     - navigation in structure hierarchy through path
    /// </summary>
    public abstract class DataElement : UniqueObject<DataElement>
    {
        public string name;
        //WARN should NOT be public! Should use polymorphism instead
        //      use an isntance of subclass, not hold a box with a value.
        public object value;

        /// <summary>
        /// Stores the name and the boxed value as given, with no conversion.
        /// </summary>
        public DataElement(string _name, object _value)
        {
            name = _name;
            value = _value;
        }
    }
}
