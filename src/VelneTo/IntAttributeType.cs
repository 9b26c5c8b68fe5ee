/*
 * Asset type for a nullable int attribute, laid out like the float one but with private serialized
 * range fields. Init sets the default (null when noValue is on) and Clamp as the constraint, and
 * Instantiate hands the default and this asset to a new IntAttribute.
 */
using System;
using UnityEngine;

namespace VelneTo
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "Int Attribute", menuName = "ELRIVIO/Attributes/Int Attribute", order = 0)]
    public class IntAttributeType : AttributeSet.AttributeType<int?>
    {
        [Header("Behavior")]
        public int def;
        [SerializeField] private bool noValue;

        [SerializeField] private int min;
        [SerializeField] private int max;
        [SerializeField] private bool                  useRange;

        public override string typeName
        {
            get
            {
                return "int?";
            }
        }

        public override void Init()
        {
            defaultValue = noValue ? (int?)null : def;
            constraint = Clamp;
        }

        public override Attribute Instantiate()
        {
            return new IntAttribute(name, defaultValue, this);
        }

        /// <summary>
        /// Same rule as the float Clamp, on integers: with useRange, min 1 and max 5, an input of 0
        /// gives 1 and false, 3 gives 3 and true, and null gives null and false.
        /// </summary>
        protected bool Clamp(int? _value, out int? _clamped)
        {
            if (useRange)
            {
                if (_value.HasValue)
                {
                    _clamped = Mathf.Clamp(_value.Value, min, max);
                    return
                        _value.HasValue ?
                            (_value.Value >= min && _value.Value <= max)
                        : false;
                }
                else
                {
                    _clamped = null;
                    return false;
                }
            }else
            {
                _clamped = _value;
                return true;
            }
        }
    }
}
