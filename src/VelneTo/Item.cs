/*
 * Item instance built from a template. Its attribute table is added to a named AttributeDatabase,
 * and GetItemAttributeFromPath prefixes paths with "attributes.", so "damage" reads
 * "attributes.damage".
 */
namespace VelneTo
{
    /// <summary>
    /// Instance of an item template
    /// </summary>
    public class Item : AttributeDatabase
    {
        public ItemTemplate template;

        public Item(string _name, AttributeTable _attributes, ItemTemplate _template)
            : base(_name, null)
        {
            template = _template;

            AddInternal(_attributes);
        }

        public object GetItemAttributeFromPath(string _path)
        {
            return GetValueFromPath("attributes." + _path);
        }
    }
}
