/*
 * Builds and edits typed attribute records kept in AttributeDatabase containers. An AttributeTable
 * starts with one attribute per type of an AttributeSet and edits them by name, while
 * FreeAttributeDatabase starts empty. Each Attribute subclass stores edits in the inherited value
 * field, narrowing the input to its own type; FloatAttribute alone runs the type's constraint, and
 * FreeAttribute has no type and takes any object.
 */
using UnityEngine;

namespace VelneTo
{
    public class AttributeTable : AttributeDatabase
    {
        public AttributeTable(string _name, AttributeSet _baseSet) : base(_name, null)
        {
            // AttributeType.Instantiate makes each entry, and AddInternal logs and skips any entry
            // whose id is already present.
            foreach (AttributeSet.AttributeType att in _baseSet.GetAttributeTypes())
            {
                Attribute sheetEntry = att.Instantiate();
                AddInternal(sheetEntry);
            }
        }

        public void EditAttribute(string _attribute, object _newVal)
        {
            // A name that is missing or not an Attribute gives null, which is logged rather than
            // thrown.
            var att = GetInstance(_attribute) as Attribute;
            if (att != null)
            {
                att.Edit(_newVal);
            }
            else
            {
                Debug.LogError("Attribute does not exist in attribute table");
            }
        }

        public object GetAttribute(string _path)
        {
            // Returns the element found at the path, not its value; callers read .value
            // themselves.
            return GetElementFromPath(_path);
        }

        public void AddAttribute(Attribute _attribute)
        {
            AddInternal(_attribute);
        }
    }

    public class FreeAttributeDatabase: AttributeDatabase
    {
        public FreeAttributeDatabase(string _name): base(_name, null)
        {
        }
    }

    public abstract class Attribute : DataElement
    {
        public AttributeSet.AttributeType attributeType;

        public abstract void Edit(object _value);
        public abstract object CoerceToAttributeType(object _value);

        public Attribute(string _name, object _value, AttributeSet.AttributeType _attributeType) : base(_name, _value)
        {
            attributeType = _attributeType;
        }
    }

    public class FloatAttribute : Attribute
    {
        public FloatAttribute(string _name, object _value, AttributeSet.AttributeType _attributeType) : base(_name, _value, _attributeType) { }

        public override void Edit(object _newValue)
        {
            var valid = true;

            if (attributeType.constraint != null)
            {
                // The constraint gets null for anything that is not a boxed float, such as a boxed
                // int. Since value is passed as out, the constraint sets it even when it returns
                // false, and that result only decides the error log.
                valid = attributeType.constraint(_newValue as float?, out value);
            }
            else
            {
                value = _newValue;
            }

            if (!valid)
            {
                Debug.LogError("Unvalid value");
            }
        }

        public override object CoerceToAttributeType(object _value)
        {
            return _value.TryCoerce<float>();
        }
    }

    public class BoolAttribute : Attribute
    {
        public BoolAttribute(string _name, object _value, AttributeSet.AttributeType _attributeType) : base(_name, _value, _attributeType) { }

        public override void Edit(object _newValue)
        {
            // Anything but a boxed bool becomes null here, so a wrongly typed edit clears the
            // value instead of failing; the int and string versions behave the same way.
            value = _newValue as bool?;
        }

        public override object CoerceToAttributeType(object _value)
        {
            return _value.TryCoerce<bool>();
        }
    }

    public class IntAttribute : Attribute
    {
        public IntAttribute(string _name, object _value, AttributeSet.AttributeType _attributeType) : base(_name, _value, _attributeType) { }

        public override void Edit(object _newValue)
        {
            value = _newValue as int?;
        }

        public override object CoerceToAttributeType(object _value)
        {
            return _value.TryCoerce<int>();
        }
    }

    public class StringAttribute : Attribute
    {
        public StringAttribute(string _name, object _value, AttributeSet.AttributeType _attributeType) : base(_name, _value, _attributeType) { }

        public override void Edit(object _newValue)
        {
            value = _newValue as string;
        }

        public override object CoerceToAttributeType(object _value)
        {
            return _value.TryCoerce<string>();
        }
    }

    public class FreeAttribute : Attribute
    {
        /// <summary>
        /// With a null attribute type, nothing constrains or converts this attribute's value.
        /// </summary>
        public FreeAttribute(string _name, object _value) : base(_name, _value, null) 
        { }


        public override void Edit(object _newValue)
        {
            value = _newValue;
        }

        public override object CoerceToAttributeType(object _value)
        {
            return _value;
        }
    }
}
