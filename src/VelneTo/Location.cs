/*
 * A map location held as an AttributeDatabase containing its attribute table plus inventory,
 * character and NPC databases. The template, event card, texts, challenges and UI link are kept as
 * plain fields. The getters find each database by path and return null if the element is absent or
 * not an EnumerableDatabase.
 */
using System;
using System.Collections.Generic;

namespace VelneTo
{
    public class Location : AttributeDatabase
    {
        public LocationTemplate template;

        public EventCard card = null;

        public string description;
        /// <summary>
        /// benefit and challenges are marked NonSerialized, so serializers that honour that
        /// attribute leave them out.
        /// </summary>
        [System.NonSerialized]
        public string benefit;

        [System.NonSerialized]
        public List<Challenge> challenges;

        public string inkPath;

        public Player exclusivePlayer = null;

        public LocationUI locationUI = null;

        public List<Character> recruitCandidates = new List<Character>();
        public Location(string _name, AttributeTable _attributes, EnumerableDatabase _inventory, EnumerableDatabase _characters, EnumerableDatabase _npcs, LocationTemplate _template, bool _temp) : base(_name, null)
        {
            template = _template;

            AddInternal(_attributes);
            AddInternal(_inventory);
            AddInternal(_characters);
            AddInternal(_npcs);
        }

        public EnumerableDatabase GetInventory()
        {
            return GetElementFromPath("inventory") as EnumerableDatabase;
        }

        public EnumerableDatabase GetCharacters()
        {
            return GetElementFromPath("characters") as EnumerableDatabase;
        }

        public EnumerableDatabase GetNPCs()
        {
            return GetElementFromPath("npcs") as EnumerableDatabase;
        }

        /// <summary>
        /// Recruits are held both in the NPC database and in recruitCandidates. Adding and removing
        /// through these two methods keeps the two in step.
        /// </summary>
        public void AddRecruit(Character character)
        {
            GetNPCs().AddInstance(character);
            recruitCandidates.Add(character);
        }

        public void RemoveRecruit(Character character)
        {
            GetNPCs().RemoveInstance(character);
            recruitCandidates.Remove(character);
        }

        /// <summary>
        /// Returns null when the characters database has no content. Entries that aren't Characters
        /// become null in the list.
        /// </summary>
        public List<Character> GetTeam()
        {
            List<DataElement> content = GetCharacters().GetContent();

            return content != null ? content.ConvertAll(new Converter<DataElement, Character>((a) => { return a as Character; }))
                                     : null;
        }
    }
}
