/*
 * Describes one location kind: prefabs picked by weight, UI and audio assets, and three string
 * attributes. FillAttributes copies those strings into an attribute table, and LocationHelper
 * reads them back from whichever AttributeDatabase is set as queriedLocation, so the key names in
 * both places must stay spelled alike.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace VelneTo
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "NewLocationTemplate", menuName = "ELRIVIO/Templates/Location Template", order = 5)]
    public class LocationTemplate : InstantiableTemplate
    {
        public GameObject iconPrefab;
        public GameObject[] prefabs;
        public List<float> weights;
        public string inkPath;
        public Sprite sprite;
        public LocationUI locationUIPrefab;
        public AudioClip ambiance;
        
        
        [Tooltip("spoken name of the item")]
        public stringValue label = new stringValue("ItemName");
        [Tooltip("actual hidden name (unused ftm)")]
        public stringValue label_true = new stringValue("ItemName");
        [Tooltip("original template name")]
        public stringValue template = new stringValue("TemplateName");
        /// <summary>
        /// weight is a plain float, not a wrapped attribute value, so FillAttributes leaves it out
        /// of the table.
        /// </summary>
        public float weight = 1f;



        public LocationTemplate() { }
        

        public override void FillAttributes(AttributeTable _table)
        {
            // generic attributes
            _table.EditAttribute("label", label.GetValue());
            _table.EditAttribute("label_true", label_true.GetValue());
            _table.EditAttribute("template", template.GetValue());
        }

        /// <summary>
        /// The index from Toolkit.WeightedRandomId, given weights and the x, y pair, goes straight
        /// into prefabs; an index outside that array throws IndexOutOfRangeException.
        /// </summary>
        public GameObject GetPrefab(int x, int y)
        {
            return prefabs[Toolkit.WeightedRandomId(weights, new int[]{x, y})];
        }
        
    }

    public static class LocationHelper
    {
        /// <summary>
        /// Must be set before any property below is read, or the getters throw
        /// NullReferenceException.
        /// </summary>
        public static AttributeDatabase queriedLocation;

        public static string label
        {
            get { return (string)queriedLocation.GetValueFromPath("attributes.label"); }
        }
        public static string label_true
        {
            get { return (string)queriedLocation.GetValueFromPath("attributes.label_true"); }
        }
        public static string template
        {
            get { return (string)queriedLocation.GetValueFromPath("attributes.template"); }
        }

        /// <summary>
        /// Same substring rewrite as ItemHelper.CleanExpression, limited to the three location
        /// attributes; label matches whole words only, so that label_true is qualified once.
        /// </summary>
        public static string CleanExpression(string s)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(s);

            // string substitution for each expression (label, label_true, template)
            QueryHelper.ReplaceWord(sb, "label", "LocationHelper.label");         
            // Runs after the word-only label rewrite; had label used plain Replace, label_true
            // would already read LocationHelper.label_true and this line would prefix it a second
            // time.
            sb.Replace("label_true", "LocationHelper.label_true");         
            sb.Replace("template", "LocationHelper.template");         

            return sb.ToString();
        }
    }
}
