/*
 * Models a character as an attribute database filled from a template and a list of elements, with
 * typed shortcuts that read fixed paths under "attributes" and cast the stored value. Names come
 * from the label and surname attributes looked up by the character's id, and static helpers turn
 * an alignment number into a word and join several characters' names into one phrase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VelneTo
{
    //File name is for JSON editing
    //-> CharacterId concept has been removed / hidden
    [Serializable]
    public class Character : AttributeDatabase
    {
        public CharacterTemplate template;
        public Color fontColor;
        // Unique entity per character ?
        public bool temp;

        [NonSerialized]
        public Player player;

        public Location currentLocation;
        public Sprite headSprite;

        public bool hidden = false;

        public Character(string _name, List<DataElement> content, CharacterTemplate _template, bool _temp) : base(_name, null)
        {
            template = _template;
            // Sprite and font color are copied from the template once, at construction.
            headSprite = _template.headSprite;
            temp = _temp;
            fontColor = template.fontColor;

            //Template is added like this, but we could use split templates
            //All content of template is already added by the character designer
            foreach (var o in content)
            {
                // Elements are keyed by id, so one whose id is already present is logged and
                // skipped.
                AddInternal(o);
            }
        }

        public int morale
        {
            // The stored value must be a boxed int; a boxed float or long makes this unboxing cast
            // throw.
            get { return (int)GetElementFromPath("attributes.morale").value; }
            set { GetElementFromPath("attributes.morale").value = value; }
        }
        public int experience
        {
            get { return (int)GetElementFromPath("attributes.internal_experience").value; }
            set { GetElementFromPath("attributes.internal_experience").value = value; }
        }
        public string alignment
        {
            get { return AlignmentDisplay((int)GetElementFromPath("attributes.alignment").value); }
        }
        public string reputation { get { return ((int)GetElementFromPath("attributes.reputation").value).ToString(); } }
        public string age { get { return ((int)GetElementFromPath("attributes.age").value).ToString() ; } }


        public EnumerableDatabase GetInventory()
        {
            return GetElementFromPath("inventory") as EnumerableDatabase;
        }

        public string ShortName()
        {
            return (string)AttributeDatabase.GetAttributeValueFromPath(this.id, "label");
        }

        public string CompleteName()
        {
            string label = (string)AttributeDatabase.GetAttributeValueFromPath(this.id, "label");
            string surname = (string)AttributeDatabase.GetAttributeValueFromPath(this.id, "surname");
            // Length is read straight away, so the surname attribute must hold a string, not null;
            // an empty surname yields the label alone.
            if (surname.Length > 0)
                return label + " " + surname;
            else
                return label;
        }

        public static string AlignmentDisplay(int alignment)
        {
            // Values of -2 or less read OUTLAW, -1 REBEL, 0 NEUTRAL, 1 LAWFUL, and 2 or more
            // LOYALIST.
            if (alignment < -1)
                return "OUTLAW";
            else if (alignment < 0)
                return "REBEL";
            else if (alignment == 0)
                return "NEUTRAL";
            else if (alignment == 1)
                return "LAWFUL";
            else
                return "LOYALIST";
        }

        public static string MakeTeamNames(List<Character> team, bool useFullName = false)
        {
            string ret = string.Empty;
            for (int i = 0 ; i < team.Count; i++)
            {
                // Only the last name is preceded by " and ", the others by ", ": three characters
                // give "A, B and C", two give "A and B", one gives just the name, and an empty
                // list gives an empty string.
                if (i != 0)
                    if (i >= team.Count - 1)
                        ret += " and ";
                    else
                        ret += ", ";

                string name;
                if (useFullName)
                    name = team[i].CompleteName();
                else
                    name = team[i].ShortName();

                ret += name;
            }
            return ret;
        }

		public override string ToString()
		{
			return this.CompleteName()+" ("+this.template.name+") " + base.ToString();
		}
    }

    [Serializable]
    public class CharacterFontStyle
    {
        public Font font;
        public Material fontMaterial;
        public Color fontColor;
        public float fontScale = 1;
    }
}
