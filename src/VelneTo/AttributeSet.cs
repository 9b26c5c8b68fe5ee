/*
 * Holds a list of attribute type assets and declares their shared base types. GetAttributeTypes
 * runs each entry's Init, which sets the typed default and constraint from inspector fields, so a
 * later Instantiate builds an Attribute from current values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VelneTo
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "NewAttributeSet", menuName = "ELRIVIO/Attributes/AttributeSet", order = 20)]
    public class AttributeSet : ScriptableObject
    {
        [SerializeField] private List<AttributeType> attributeTypes = null;


        /// <summary>
        /// Init runs on every call, so later inspector edits are picked up; a null list or a null
        /// entry makes the loop throw.
        /// </summary>
        public List<AttributeType> GetAttributeTypes()
        {
            foreach (var item in attributeTypes)
            {
                item.Init();
            }
            return attributeTypes;
        }

        public abstract class AttributeType : ScriptableObject
        {
            public string description = "default";
            public Constraint<object> constraint;
            [Header("Helpers")]
            public bool createLeaderVariable;
            public bool createHelperFunction;
            public bool overrideHelper;
            public string overrideHelperName = string.Empty;
            public virtual string typeName { get { return "none"; } }

            public abstract Attribute Instantiate();

            public abstract void Init();
        }

        public abstract class AttributeType<T> : AttributeType
        {
            [HideInInspector] public T defaultValue;
            protected Constraint<T> constraint;
        }

        /// <summary>
        /// Returns whether _val already obeys the rule; _correct receives the corrected value.
        /// </summary>
        public delegate bool Constraint<T>(T _val, out T _correct);
    }
}
