using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using VelneTo;
using Xunit;
using static Tests.Velneto;

namespace Tests
{
    /// <summary>
    /// Elimination through the story (host/Data/velneto-elimination.txt plays it from the intro): a crew that sends all
    /// of its characters to the Reef Serpent and follows it down into the reef loses them all and has no interlude; the
    /// next turn's start drops that player and, with one crew left, ends the game with the winner's title.
    /// </summary>
    [Collection("engine")]
    public class EliminationTests
    {
        [Fact]
        public void A_crew_lost_whole_in_the_reef_drops_out_and_the_other_is_named_the_winner()
        {
            string dir = Path.Combine(Path.GetTempPath(), "t4b_elim_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                // DeckSystem's debug event (the host's pre-build line `event danger_serpent Danger`) fills the island with serpents.
                var game = BeginWith("danger_serpent", "Danger");
                Arrive();

                var lost = game.GetCurrentPlayer();
                var crew = lost.charactersInHand.ToList();
                Assert.Equal(2, crew.Count);
                // Strong enough together for the serpent's challenge (strength 4), whatever the draw.
                foreach (Character c in crew) { SetStat(c, "strength", 5); }
                foreach (Character c in crew)
                {
                    Do("drag " + Label(c) + " \"Reef Serpent\"");
                    Do("wait 1");
                }
                var serpent = game.currentIsland.locations.Single(l => l.GetTeam() != null && l.GetTeam().Count > 0);
                Assert.Equal(crew, serpent.GetTeam());

                var winner = game.GetCurrentPlayer();
                Assert.NotSame(lost, winner);
                // The other crew's hand goes to its ship.
                Do("click End of turn");

                bool followed = false, watched = false;
                for (int i = 0; i < 40 && game.currentPhase != GameSystem.GamePhase.ENDGAME; i++)
                {
                    Do("wait 1");
                    string screen = HostCommands.Screen();
                    if (screen.Contains("button Label: Follow the serpent down into the reef"))
                    {
                        Assert.Contains("button Label: Hurry back to the boat", screen);
                        Do("click Follow the serpent down into the reef");
                        followed = true;
                    }
                    else if (screen.Contains("button Label: Mend the sails")) { Do("click Mend the sails"); }
                    else if (screen.Contains("button Label: Tell stories by the lantern")) { Do("click Tell stories by the lantern"); watched = followed; }
                    else { Do("click ClickCatcher"); }
                }
                Do("wait 1");

                Assert.True(followed);
                // The lost crew has no interlude; the winner's crew still keeps the first night's watch.
                Assert.True(watched);
                Assert.Equal(GameSystem.GamePhase.ENDGAME, game.currentPhase);
                Assert.True(game.GetMapPiecesCount() < game.settings.mapPiecesTarget);
                Assert.Empty(lost.GetCrew().GetContent());
                Assert.DoesNotContain(lost, game.alivePlayers);
                Assert.Same(winner, game.alivePlayers.Single());
                Assert.Same(winner, game.GetWinnerPlayer());

                // The title, in the winner's colour, drawn above the fade.
                Assert.Equal(winner.name + " WINS !", Text("WinnerName"));
                Assert.Contains("WinnerName: " + winner.name + " WINS !", HostCommands.Screen());
                var title = Find<GameUI>().winnerName;
                var fade = Find<GameUI>().fadeScreen;
                Assert.Equal(winner.color, title.color);
                Assert.True(title.enabled && title.gameObject.activeInHierarchy);
                Assert.Same(fade.transform.parent, title.transform.parent);
                Assert.True(title.transform.GetSiblingIndex() > fade.transform.GetSiblingIndex());
                // Nothing shown is drawn after it on the canvas (the fade is white or clear, depending on whether an interlude played).
                var canvas = title.GetComponentInParent<Canvas>();
                Assert.DoesNotContain(Engine.FindObjectsOfType<Graphic>(), g => g != title && g.GetComponentInParent<Canvas>() == canvas
                    && Shows(g) && string.CompareOrdinal(Order(g.transform, canvas.transform), Order(title.transform, canvas.transform)) > 0);

                string log = File.ReadAllText("log.txt");
                Assert.Contains(lost.name, log);
                Assert.Contains(winner.name, log);
            }
            finally { Directory.SetCurrentDirectory(cwd); Directory.Delete(dir, true); }
        }

        /// <summary>A graphic that draws something: active, enabled, not clear, under no transparent CanvasGroup.</summary>
        static bool Shows(Graphic g)
        {
            if (!g.gameObject.activeInHierarchy || !g.enabled || g.color.a <= 0f) { return false; }
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                if (t.GetComponents<CanvasGroup>().Any(c => c.enabled && c.alpha <= 0f)) { return false; }
            }
            return true;
        }

        /// <summary>Draw order on a canvas: the sibling indexes from the canvas down, as a sortable string.</summary>
        static string Order(Transform t, Transform canvas)
        {
            string order = string.Empty;
            for (; t != canvas; t = t.parent) { order = t.GetSiblingIndex().ToString("D4") + "/" + order; }
            return order;
        }
    }
}
