/*
 * Asset type for a nullable float attribute with an optional range. Init picks the default (null
 * when noValue is set) and installs Clamp as the constraint, and Instantiate passes that default
 * and this asset to a new FloatAttribute.
 */
using System;
using UnityEngine;

namespace VelneTo
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "Float Attribute", menuName = "ELRIVIO/Attributes/Float Attribute", order = 10)]
    public class FloatAttributeType : AttributeSet.AttributeType<float?>
    {
        [Header("Behavior")]
        public float def;
        public bool              noValue;
        public float min;
        public float             max;
        public bool              useRange;

        public override string typeName
        {
            get
            {
                return "float?";
            }
        }

        public override void Init()
        {
            defaultValue = noValue ? (float?)null : def;
            constraint = Clamp;
        }

        public override Attribute Instantiate()
        {
            return new FloatAttribute(name, defaultValue, this);
        }

        /// <summary>
        /// With useRange, a value is clamped to min..max and the result says whether it was already
        /// inside: min 0, max 1, input 1.5 yields 1 and false. A null input yields null and false;
        /// without useRange the input passes unchanged with true.
        /// </summary>
        protected bool Clamp(float? _value, out float? _clamped)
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
