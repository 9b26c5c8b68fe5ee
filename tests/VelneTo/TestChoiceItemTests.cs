using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using VelneTo;
using Xunit;
using static Tests.Velneto;

namespace Tests
{
    /// <summary>
    /// Issue 5 jobs 4 (test choices and expressions) and 5 (items and object choices) through the velneto scene and
    /// typed commands, then the rule: InkFlow.ComputeTestChoices' greedy assignment and slot variables.
    /// </summary>
    [Collection("engine")]
    public class TestChoiceItemTests
    {
        static object Var(string name)
        {
            var story = (Ink.Runtime.Story)typeof(InkFlow).GetField("story", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Find<InkFlow>());
            return story.variablesState[name];
        }

        /// <summary>Reads on (clicks), taking the ship's chapter choice, until the screen shows the text; returns that screen.</summary>
        static string ReadUntil(string text)
        {
            for (int i = 0; i < 40; i++)
            {
                string screen = HostCommands.Screen();
                if (screen.Contains(text)) { return screen; }
                Do(screen.Contains("button Label: Mend the sails") ? "click Mend the sails" : "click ClickCatcher");
                Do("wait 3");
            }
            return HostCommands.Screen();
        }

        /// <summary>Places the given characters of the player who owns them on the first location of that name; the others end their turn.</summary>
        static void PlaceAndEnd(GameSystem game, string location, params Character[] characters)
        {
            for (int i = 0; i < 12 && game.currentPhase == GameSystem.GamePhase.PLACEMENT; i++)
            {
                var mine = characters.Where(c => game.GetCurrentPlayer().charactersInHand.Contains(c)).ToList();
                Do(mine.Count > 0 ? "drag " + Label(mine[0]) + " \"" + location + "\"" : "click End of turn");
                Do("wait 1");
            }
        }

        [Fact]
        public void Job4_test_choices_go_greedily_to_the_crew_the_picked_one_leads_and_the_expressions_read_the_team()
        {
            var game = BeginWith("trial_grounds", "Explore");
            Arrive();
            var owner = game.players.First(p => p.charactersInHand.Any(c => Label(c) == "Anna"));
            var anna = owner.charactersInHand.First(c => Label(c) == "Anna");
            var mate = owner.charactersInHand.First(c => c != anna);
            // Anna: strength 4, mind 2, luck 3 (and a cutlass). Her mate: strength 1, mind 1, luck 3.
            SetStat(mate, "strength", 1); SetStat(mate, "mind", 1); SetStat(mate, "luck", 3);
            PlaceAndEnd(game, "Proving Grounds", anna, mate);
            Assert.Equal(new[] { anna, mate }, game.currentIsland.locations.Single(l => l.GetTeam() != null && l.GetTeam().Contains(anna)).GetTeam());

            Assert.Contains("NarrativeText: Together Anna and " + Label(mate) + " lift stones worth 5 strength.", ReadUntil("lift stones"));
            Assert.Contains("NarrativeText: The sharpest mind among them scores 2.", ReadUntil("sharpest mind"));
            Assert.Contains("NarrativeText: The unluckiest of them throws 3 at dice.", ReadUntil("unluckiest"));
            Assert.Contains("NarrativeText: Anna is the strongest of the team.", ReadUntil("strongest"));
            Assert.Contains("NarrativeText: The finest thing Anna carries is the cutlass.", ReadUntil("finest thing"));

            // Anna scores best at the anchor (3), so the dice go to her mate (2, Anna's 2 there no longer counts);
            // nobody passes the riddle, so it is not offered.
            string trials = ReadUntil("Three trials wait");
            Assert.Contains("button Label: Anna lifts the anchor stone", trials);
            Assert.Contains("button Label: " + Label(mate) + " wins the dice game", trials);
            Assert.DoesNotContain("riddle", trials);
            // The choices are shown after the line, so the line's start does not drop them from the IMGUI fallback.
            Assert.Contains("gui [Anna lifts the anchor stone]", trials);
            Assert.Equal(("Anna", anna.id, true), (Var("A"), Var("A_ID"), Var("CHOICE_A")));
            Assert.Equal((Label(mate), mate.id, true), (Var("B"), Var("B_ID"), Var("CHOICE_B")));

            Do("click " + Label(mate) + " wins the dice game");
            Do("wait 3");
            Assert.Contains("NarrativeText: " + Label(mate) + " rolls three sixes in a row.", HostCommands.Screen());
            Assert.Equal(mate.id, Var("LEADER_ID"));
            Assert.Contains("NarrativeText: The anchor stone went to Anna, the dice to " + Label(mate) + ".", ReadUntil("anchor stone went"));

            // $ChoiceTest: luck-1 goes to the luckier (a tie goes to either), mind-20 to nobody.
            string back = ReadUntil("Who finds the way back");
            Assert.Contains("button Label: Follow ", back);
            Assert.DoesNotContain("read the stars", back);
            Assert.Equal((false, -1, "No one"), (Var("CHOICE_B"), Var("B_ID"), Var("B")));
        }

        [Fact]
        public void Job5_an_object_choice_opens_the_inventory_insert_and_the_picked_object_reaches_the_story()
        {
            var game = BeginWith("item_pawnshop", "Work");
            Arrive();
            var anna = game.players.SelectMany(p => p.charactersInHand).First(c => Label(c) == "Anna");
            PlaceAndEnd(game, "Pawn Shop", anna);

            // Anna's cutlass comes from her template's inventoryAtStart; the chapter adds a rum and a gold idol.
            Assert.Contains("NarrativeText: Anna empties her bag on the counter: 1 bottle of rum, 1 cutlass and 1 gold idol.", ReadUntil("empties her bag"));
            string offer = ReadUntil("stares at the gold idol");
            Assert.Contains("button Label: Pawn a weapon", offer);
            Assert.Contains("button Label: Sell a treasure", offer);
            Assert.DoesNotContain("magic charm", offer);
            int reso = anna.player.resources;

            // The object choice opens its insert: the cutlass and one inappropriate object, one button each.
            Do("click Pawn a weapon");
            Do("wait 1");
            var objects = Engine.FindObjectsOfType<ObjectButton>().Select(o => o.text.text).OrderBy(s => s).ToList();
            Assert.Equal(2, objects.Count);
            Assert.Contains("Cutlass", objects);
            Assert.Contains(objects.Single(o => o != "Cutlass"), new[] { "Bottle of rum", "Gold idol" });

            Do("click Cutlass");
            Do("wait 3");
            var cutlass = AttributeDatabase.FindById<Item>((int)Var("CHOICE_OBJECT"));
            Assert.Equal("itm_cutlass", cutlass.name);
            Assert.Equal(("cutlass", 0), (Var("CHOICE_NAME"), Var("CHOICE_INAPPROPRIATE")));
            Assert.Contains("NarrativeText: The pawnbroker pays two coins for the cutlass.", HostCommands.Screen());
            Assert.Empty(Engine.FindObjectsOfType<ObjectButton>());
            Assert.Equal(reso + 2, anna.player.resources);
            Assert.Contains("NarrativeText: Anna leaves with 0 cutlass, 1 bottle of rum and 1 gold idol.", ReadUntil("leaves with"));
        }

        static readonly MethodInfo Compute = typeof(InkFlow).GetMethod("ComputeTestChoices", BindingFlags.NonPublic | BindingFlags.Instance);

        static ELRIVIOTestChoice Test(string request) => new ELRIVIOTestChoice { text = "%LABEL% " + request, request = request };

        /// <summary>ComputeTestChoices on the given crew; returns the choices left to show.</summary>
        static List<ELRIVIOChoice> Assign(GameSystem game, List<Character> crew, params ELRIVIOChoice[] choices)
        {
            game.currentCharacters = crew;
            var args = new object[] { choices.OfType<ELRIVIOTestChoice>().ToList(), choices.ToList() };
            Compute.Invoke(Find<InkFlow>(), args);
            return (List<ELRIVIOChoice>)args[1];
        }

        [Fact]
        public void ComputeTestChoices_takes_the_best_pairs_first_one_choice_per_character_and_fills_each_choices_own_slot()
        {
            var game = Begin();
            var crew = game.players.SelectMany(p => p.charactersInHand).Take(2).ToList();
            Character strong = crew[0], lucky = crew[1];
            SetStat(strong, "strength", 5); SetStat(strong, "luck", 4); SetStat(strong, "mind", 1);
            SetStat(lucky, "strength", 2); SetStat(lucky, "luck", 3); SetStat(lucky, "mind", 1);

            // Scores: anchor strong 4, lucky 1; dice strong 3, lucky 2; riddle nobody. The best pair (strong, anchor)
            // goes first, so the dice go to lucky though strong scores more there; the riddle is hidden.
            ELRIVIOTestChoice anchor = Test("strength-1"), dice = Test("luck-1"), riddle = Test("mind-9");
            var plain = new ELRIVIOChoice { text = "Leave" };
            var shown = Assign(game, crew, anchor, dice, riddle, plain);
            Assert.Equal(new ELRIVIOChoice[] { anchor, dice, plain }, shown);
            Assert.Equal((strong, Label(strong) + " strength-1"), (anchor.character, anchor.text));
            Assert.Equal((lucky, Label(lucky) + " luck-1"), (dice.character, dice.text));
            // Slots follow the choices' places among the test choices (A anchor, B dice), not the order of assignment.
            Assert.Equal((Label(strong), strong.id, true), (Var("A"), Var("A_ID"), Var("CHOICE_A")));
            Assert.Equal((Label(lucky), lucky.id, true), (Var("B"), Var("B_ID"), Var("CHOICE_B")));

            // A later choice taken first keeps its own slot: the dice (B) go to strong first, the anchor (A) to lucky.
            SetStat(strong, "strength", 2); SetStat(strong, "luck", 9);
            ELRIVIOTestChoice anchor2 = Test("strength-1"), dice2 = Test("luck-1");
            Assign(game, crew, anchor2, dice2);
            Assert.Equal((strong, lucky), (dice2.character, anchor2.character));
            Assert.Equal((Label(lucky), Label(strong)), (Var("A"), Var("B")));

            // One character passes one test only: with a single crew member the weaker of two tests is hidden.
            ELRIVIOTestChoice anchor3 = Test("strength-1"), dice3 = Test("luck-1");
            Assert.Equal(new ELRIVIOChoice[] { dice3 }, Assign(game, new List<Character> { strong }, anchor3, dice3));
        }
    }
}
