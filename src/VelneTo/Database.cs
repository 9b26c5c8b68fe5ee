/*
 * Keeps DataElements in a dictionary keyed by their own id, created only on the first add. Until
 * then every reader copes with the missing map: GetData returns null, GetCount 0, Iterate a
 * default pair, and GetContent null rather than an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VelneTo
{
    /// <summary>
    /// Database keybinding to DataElements
    ///
    /// Abstracts access from IDs to DataElements.
    ///
    /// Database operations:
    /// - adding/removing DataElements
    /// - accessing DataElements through IDs
    /// - free iteration through all elements of a database
    /// </summary>
    public abstract class Database : DataElement
    {
        protected Dictionary<int, DataElement> content;

        public Database(string _name, object _value) : base(_name, _value)
        {
        }

        protected virtual int AddInternal(DataElement _data)
        {
            if (content == null)
                content = new Dictionary<int, DataElement>();
            DataElement found;
            // An id already present is logged and -1 returned; the stored element is kept.
            if (!content.TryGetValue(_data.id, out found))
            {
                content.Add(_data.id, _data);
                return _data.id;
            }
            else
            {
                Debug.LogError("This instance of " + _data.name + " is already registered in database " + this.name);
            }
            return -1;
        }

        protected virtual bool RemoveInternal(DataElement _data)
        {
            if (content == null)
                return false;
            if (content.ContainsKey(_data.id))
            {
                content.Remove(_data.id);
                return true;
            }
            return false;
        }

        public DataElement GetData(int _id)
        {
            if (content == null)
                return null;
            DataElement found;
            if (content.TryGetValue(_id, out found))
                return found;
            return null;
        }

        protected object GetValue(int _id)
        {
            // GetData returns null for an unknown id, so reading .value then throws.
            return GetData(_id).value;
        }

        protected int GetCount()
        {
            return content != null ? content.Count : 0;
        }

        protected KeyValuePair<int, DataElement> Iterate(int _iterator)
        {
            if (content == null)
                return new KeyValuePair<int, DataElement>();
            // ElementAt walks the dictionary from the start on each call, and dictionary order is
            // not defined, so an index says nothing about insertion order.
            return content.ElementAt(_iterator);
        }

        public List<DataElement> GetContent()
        {
            if (content == null)
                return null;
            if (content.Values == null)
                return null;
            // ToList returns a new list, so adding to or removing from it leaves the database as
            // it was.
            return content.Values.ToList();
        }
    }
}
