using System.Collections.Generic;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelneTo;

namespace Tests
{
    /// <summary>The scene "velneto" as the host builds it, for the tests of the VelneTo game's rules and jobs.</summary>
    static class Velneto
    {
        /// <summary>A fresh engine and the scene, after its first frame (InkFlow has read the story's header: cards, interludes).</summary>
        public static GameSystem Scene(int seed = 11, bool skipIntro = false, int players = 2)
        {
            Engine.Reset();
            UnityEngine.Random.InitState(seed);
            var game = VelnetoScene.Build();
            game.settings.skipIntro = skipIntro;
            game.settings.playerCount = players;
            Engine.Frame();
            return game;
        }

        /// <summary>The scene with the intro skipped and a game begun on the starter screen: turn 1, an island, placement.</summary>
        public static GameSystem Begin(int players = 2, int seed = 11)
        {
            var game = Scene(seed, true, players);
            for (int i = 0; i < players; i++) { Do("click Starter" + i); }
            Do("click Validate");
            return game;
        }

        /// <summary>Begin with DeckSystem's debug event on: the host's pre-build line <c>event &lt;path&gt; &lt;deck&gt;</c>, which serves that one build.</summary>
        public static GameSystem BeginWith(string path, string deck, int players = 2)
        {
            Do("event " + path + " " + deck);
            return Begin(players);
        }

        /// <summary>The island shows its name until a click; then the camera comes in and the placement UI fades in.</summary>
        public static void Arrive()
        {
            Do("wait 2");
            Do("click ClickCatcher");
            Do("wait 2");
        }

        public static T Find<T>() where T : Object => Engine.FindObjectOfType<T>();

        public static EventDeck Deck(string name) => Find<DeckSystem>().decks.Single(d => d.name == name);

        /// <summary>A host command, as typed.</summary>
        public static void Do(string command) => Program.Execute(command);

        /// <summary>The text the named object shows (UI Text or TMP).</summary>
        public static string Text(string objectName)
        {
            var go = Engine.Find(objectName);
            var t = go.GetComponentInChildren<Text>(true);
            return t != null ? t.text : go.GetComponentInChildren<TMP_Text>(true).text;
        }

        /// <summary>Places characters for the current player, as the placement UI's drop does.</summary>
        public static GameSystem.PlacementMoveResult Place(GameSystem game, Location location, params Character[] characters)
        {
            return game.TryPlaceCharacters(new List<Character>(characters), location);
        }

        /// <summary>The name a character's card shows.</summary>
        public static string Label(Character c) => (string)AttributeDatabase.GetAttributeValueFromPath(c.id, "label");

        public static void SetStat(Character c, string stat, int value) => AttributeDatabase.SetAttributeValueFromPath(c.id, stat, value);

        /// <summary>A location of the current island without a challenge, other than the ones given.</summary>
        public static Location Plain(GameSystem game, params Location[] not) =>
            game.currentIsland.locations.First(l => l.challenges.Count == 0 && !not.Contains(l));
    }
}
