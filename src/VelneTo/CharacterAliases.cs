/*
 * Binds script aliases to characters in two maps: temporary bindings, which can be rebound and are
 * cleared by Purge, and permanent ones, where the first registration stays. The serialized aliases
 * and characterData lists mirror the maps for the inspector, since Unity does not serialize
 * dictionaries. Alongside, it keeps a most-recent-first list of speakers and the characters
 * offered in the current choice.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelneTo
{
    [System.Serializable]
    public class CharacterAliases
    {
        [SerializeField]
        List<string> aliases = new List<string>();

        [SerializeField]
        [ReadOnly]
        List<Character> characterData = new List<Character>();

        Dictionary<string, Character> characters = new Dictionary<string, Character>(); //Contains only temp
        Dictionary<string, Character> permanentCharacters = new Dictionary<string, Character>();

        [SerializeField]
        [ReadOnly]
        List<Character> lastSpeakingCharacters = new List<Character>();

        public List<Character> LastSpeakers { get { return lastSpeakingCharacters; } }

        [SerializeField]
        [ReadOnly]
        List<Character> currentChoiceCharacters = new List<Character>();
        public List<Character> ChoiceSpeakers { get { return currentChoiceCharacters; } }

        public void RegisterCharacterDialog(Character _character)
        {
            // Only a repeat of the newest speaker is skipped, so speakers A, B, A give [A, B, A]
            // with A first.
            if (lastSpeakingCharacters.Count == 0 || lastSpeakingCharacters[0] != _character)
                lastSpeakingCharacters.Insert(0, _character);
        }

        public void RegisterCharacterChoice(Character _character)
        {
            currentChoiceCharacters.Add(_character);
        }

        public void EmptyChoiceCharacters()
        {
            currentChoiceCharacters.Clear();
        }

        public void AddCharacter(string _alias, Character _character, bool _temp)
        {
            Dictionary<string, Character> store;
            if (_temp)
                store = characters;
            else
                store = permanentCharacters;

            Character outCharacter;

            // New aliases go into the chosen map and both lists; a repeat permanent registration
            // is only logged and the first character stays bound.
            if (!store.TryGetValue(_alias, out outCharacter))
            {
                aliases.Add(_alias);
                characterData.Add(_character);
                store.Add(_alias, _character);
            }
            else if (_temp)
            {
                // Rebinding a temporary alias swaps the old character for the new one in
                // characterData; aliases already holds the name.
                characterData.Remove(outCharacter);
                if (!characterData.Contains(_character))
                    characterData.Add(_character);
                store[_alias] = _character;
            }
            else
                Debug.Log(string.Format("Permanent character {0} has already been registered", _alias));
        }

        public void UseCharacter(string _alias, int _id)
        {
            var character = UniqueObject<DataElement>.FindById<Character>(_id);
            // An existing temporary alias is rebound, and the serialized list follows.
            if (characters.ContainsKey(_alias))
            {
                characterData.Remove(characters[_alias]);
                characterData.Add(character);
                characters[_alias] = character;
            }
            else
            {
                // An alias that is only permanent lands here too, so a temporary binding is added
                // and then shadows the permanent one in GetCharacter.
                AddCharacter(_alias, character, true);
            }
        }


        public void Purge()
        {
            foreach (var kp in characters)
            {
                // Permanent bindings and both speaker lists are left as they are.
                aliases.Remove(kp.Key);
                characterData.Remove(kp.Value);
            }
            characters.Clear();
        }

        public Character GetCharacter(string _alias)
        {
            Character outCharacter;
            // Temporary bindings are searched first; null means the alias is in neither map.
            if (characters.TryGetValue(_alias, out outCharacter))
                return outCharacter;
            else if (permanentCharacters.TryGetValue(_alias, out outCharacter))
                return outCharacter;
            else
                return null;
        }
    }
}
