/*
 * Gives an item component an int attribute, a float attribute and a vector, and exposes the float
 * by enum or by exact string name for reading and by string name for writing; any other name
 * throws. Each attribute wraps a value with exists and hasValue flags, and ItemDatabase turns a
 * numeric field id back into the same name string.
 */
using UnityEngine;

namespace Dradetix
{
    public class InventoryItem : MonoBehaviour
    {
        public enum Field {
            myFloat=1
        }

        //attributes
        public IntAttribute myInt;
        public FloatAttribute myFloat;
        public Vector3 vector3;

        //methods
        public float ink_getFloat(Field field)
        {
            switch(field)
            {
                // Field.myFloat and ItemDatabase.fieldId_myFloat are both 1, and idToString(1)
                // yields the "myFloat" name that the string overloads match.
                case Field.myFloat:return myFloat.value;
            }
            throw new System.Exception("bouuu");
        }

        ////duplicated for string intead of enum
        public float ink_getFloat(string field)
        {
            switch(field)
            {
                case "myFloat": return myFloat.value;
            }
            throw new System.Exception("bouuu");
        }
        public void ink_setFloat(string field, float value)
        {
            switch (field)
            {
                // Writes straight into the FloatAttribute; its exists and hasValue flags are left
                // as they were.
                case "myFloat": myFloat.value=value;return;
            }
            throw new System.Exception("bouuu");
        }
    }

	public class QuestInventoryItem : InventoryItem
	{
	}

	public class FruitItem
	:InventoryItem
	{
		public WoodAttribute wood;
	}



    [System.Serializable]
    public abstract class ItemAttribute<T>
    {
        //value
        public bool exists;
        public bool hasValue;
        public T value;
    }

    [System.Serializable]
    public class IntAttribute : ItemAttribute<int> { }
    [System.Serializable]
    public class FloatAttribute:ItemAttribute<float> { }

	public class WoodAttribute:FloatAttribute
	{
	}

	public class WoodAttributeDescriptor
	{
		public float min;
		public float max;
	}

//ItemDatabase, where each string has an id
//this is where I would remap attribute names (changing one must remap the other)
public class ItemDatabase
{
    public string idToString(int id)
    {
        switch (id)
        {
             case ItemDatabase.fieldId_myFloat: return "myFloat";
        }
        throw new System.Exception("unknoz id!!");
    }

    public const int fieldId_myFloat=1;
}


}
