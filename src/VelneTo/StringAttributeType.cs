/*
 * Asset type for a string attribute: Init copies def as the default, and Instantiate wraps it in a
 * StringAttribute named after the asset.
 */
using System;
using UnityEngine;

namespace VelneTo
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "String Attribute", menuName = "ELRIVIO/Attributes/String Attribute", order = 10)]
    public class StringAttributeType : AttributeSet.AttributeType<string>
    {
        [Header("Behavior")]
        public string def;

        public override string typeName
        {
            get
            {
                return "string";
            }
        }

        public override void Init()
        {
            defaultValue = def;
            // Strings get no constraint; constraint stays null after every Init.
            constraint = null;
        }

        public override Attribute Instantiate()
        {
            return new StringAttribute(name, defaultValue, this);
        }
    }
}
