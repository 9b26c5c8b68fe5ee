/*
 * Asset type for a nullable boolean attribute: Init copies the inspector default, and Instantiate
 * wraps it in a BoolAttribute named after the asset.
 */
using System;
using UnityEngine;

namespace VelneTo
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "Bool Attribute", menuName = "ELRIVIO/Attributes/Bool Attribute", order = 30)]
    public class BoolAttributeType : AttributeSet.AttributeType<bool?>
    {
        [Header("Behavior")]
        public bool def;

        public override string typeName
        {
            get
            {
                return "bool?";
            }
        }

        public override void Init()
        {
            // def is a plain bool, so defaultValue is never null here, and no constraint applies.
            defaultValue = def;
            constraint = null;
        }

        public override Attribute Instantiate()
        {
            return new BoolAttribute(name, defaultValue, this);
        }
    }
}
