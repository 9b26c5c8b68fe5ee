/*
 * Inspector data bundling a character template with a colour, ship sprite, ship name and intro
 * chapter name.
 */
using UnityEngine;

namespace VelneTo
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "NewStarter", menuName = "ELRIVIO/Templates/Starter Character", order = 5)]
    public class StarterCharacter : ScriptableObject
    {
        public CharacterTemplate template;
        public Color color;
        public Sprite ship;
        public string shipName;
        public string introChapter;
    }
}
