/*
 * These tests drive the velneto scene through text commands to check three things: the armory's
 * query-driven narration and choice filtering, the expand and fold of character cards, and the
 * debug panels. They then call Queries directly on a bag built from the scene's items. Being in
 * the "engine" xUnit collection keeps these tests from running in parallel with the other scene
 * classes. xUnit builds a new instance for every test, so the constructor resets the engine and
 * refills bag and things before each one. The scene tests then start their game with Begin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.UI;
using VelneTo;
using Xunit;
using static Tests.Velneto;

namespace Tests
{
    /// <summary>Issue 5, jobs 7 (queries), 8 (card inspection) and 9 (debug tools) through the velneto scene, then Queries' request language.</summary>
    [Collection("engine")]
    public class QueryInspectDebugTests
    {
        /// <summary>
        /// Takes each button's text from a TMP text, falling back to a legacy Text, and drops
        /// buttons that have neither.
        /// </summary>
        static List<string> ChoiceLabels() =>
            Engine.Find("NarrativeChoices").GetComponentsInChildren<Button>()
                .Select(b => b.GetComponentInChildren<TMPro.TMP_Text>()?.text ?? b.GetComponentInChildren<Text>()?.text).Where(t => t != null).ToList();

        [Fact]
        public void Job7_the_armory_counts_the_leaders_things_with_queries_and_offers_only_the_object_choices_whose_request_matches()
        {
            // Output is captured only while Begin runs; the finally restores the real console even
            // if Begin throws.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            // Given before Begin so that the build it starts forces the query_armory card from the
            // Work deck, as Job9 checks.
            Do("event query_armory Work");
            Console.SetOut(log);
            GameSystem game;
            try { game = Begin(); }
            finally { Console.SetOut(console); }
            // DatabaseTest ran its query ("wooden") on its start items and logged the count: the oar.
            Assert.Equal("1", log.ToString().Split('\n')[0].Trim());

            // Anna is put in the armory and two turns end, which leads into the armory's
            // narration.
            Arrive();
            Do("drag Anna \"Old Armory\"");
            Do("click End of turn");
            Do("click End of turn");
            var seen = new HashSet<string>();
            // Waits at most 60 rounds and records every narration shown on the way. It clicks the
            // catcher whenever no choices are up, so a stalled story fails the asserts instead of
            // hanging.
            for (int i = 0; i < 60 && !ChoiceLabels().Contains("Leave the armory"); i++)
            {
                Do("wait 2");
                seen.Add(Text("NarrativeText"));
                if (ChoiceLabels().Count == 0) { Do("click ClickCatcher"); }
            }
            // An extra wait so the narration shown beside the final choices is in place before it
            // is read straight from the screen.
            Do("wait 2");

            // Anna's cutlass plus the armory's cutlass, spyglass and rum.
            Assert.Contains("Worth five coins or more: 3.", seen);
            // Worked counts over cutlass 6, cutlass 6, spyglass 8 and rum 3. Price 5 or more gives
            // both cutlasses and the spyglass, so 3. Weapons are the two cutlasses. Valuable but
            // no weapon leaves only the spyglass.
            Assert.Contains("Weapons: 2.", seen);
            Assert.Contains("Valuable or weapon: 3.", seen);
            Assert.Contains("Valuable but no weapon: 1.", seen);
            Assert.Contains("The first of the 2 weapons is a cutlass.", seen);
            // Read from the live screen rather than from seen, because this is the text still
            // showing when the loop stops.
            Assert.Equal("Cheap things the whole team carries: 1.", Text("NarrativeText"));
            var offered = ChoiceLabels();
            // Seven choices: the row narrows its buttons so that each lies on the 1920 px wide screen, in reach of a pointer.
            Assert.All(Engine.Find("NarrativeChoices").GetComponentsInChildren<Button>(), b =>
            {
                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0
                // is the left edge and index 2 the right edge.
                var corners = new Vector3[4];
                ((RectTransform)b.transform).GetWorldCorners(corners);
                // The left edge must be at or right of 0 and not past the right edge, and the
                // right edge must be at most 1920.
                Assert.InRange(corners[0].x, 0f, corners[2].x);
                Assert.InRange(corners[2].x, corners[0].x, 1920f);
            });
            // Every listed label must be among the offered choices. Extra offered choices are not
            // checked here.
            foreach (string matched in new[]
            {
                "Show a fine blade (weapon, price 5 or more)",
                "Share a cheap drink (alcoholic, price 3 or less)",
                "Sell a treasure (price above 5 but not 6)",
                "Trade something valuable that is no weapon (request, weapon=false)",
                "Give the second blade to the crew (weapon, not the first)",
                "Lay the first blade on the table (id, one distractor)",
                "Leave the armory",
            }) { Assert.Contains(matched, offered); }
            // Nothing costs below 1, and no weapon costs above 6: those choices are not offered.
            Assert.DoesNotContain("Throw away something worthless (price below 1)", offered);
            // The only weapons are the cutlasses at 6, so a weapon above 6 matches nothing and the
            // choice is hidden.
            Assert.DoesNotContain("Sell a costly weapon (weapon, price above 6)", offered);
        }

        /// <summary>The name a click finds this card by: its label, numbered when another card shows the same.</summary>
        static string Tap(CharacterCard card)
        {
            // Tries label#1, label#2 and so on while Find still returns something, and returns the
            // first numbered name whose parent card is this one. Numbering is assumed to have no
            // gaps: the search stops at the first free number and falls back to the bare label.
            string label = Label(card.character);
            for (int n = 1; HostCommands.Find(label + "#" + n).Count > 0; n++)
            {
                if (HostCommands.Find(label + "#" + n)[0].GetComponentInParent<CharacterCard>() == card) { return label + "#" + n; }
            }
            return label;
        }

        [Fact]
        public void Job8_a_tap_expands_a_character_card_with_stats_traits_and_items_and_a_tap_on_another_folds_it()
        {
            var game = Begin();
            // Anna is the card that is tapped first; second is any other hand card, so the second
            // tap lands on a different card.
            Character first = game.GetCurrentPlayer().charactersInHand.First(c => Label(c) == "Anna");
            Character second = game.GetCurrentPlayer().charactersInHand.First(c => c != first);
            Arrive();
            var cards = Engine.FindObjectsOfType<CharacterCard>();
            // Cards are matched by the character they show, not by their order in the scene.
            CharacterCard a = cards.First(c => c.character == first), b = cards.First(c => c.character == second);
            // A trait from the story ($AddTrait); a hand card shows it from its next refresh (here at once).
            Find<InkFlow>().inkFunctionLibrary.RunCustomFunction("$AddTrait", new[] { first.id.ToString(), "lucky_charm", "Carries a coin that never lies" });
            // A hand card shows new traits only on a refresh, so it is refreshed here before the
            // tap.
            a.UpdateStats();

            // Expanded, the card shows "-" as its fold sign, its trait lines and its items, and
            // the screen dump lists its traits.
            Do("click " + Tap(a));
            Assert.True(a.expanded);
            Assert.True(a.cardExpansion.gameObject.activeInHierarchy);
            Assert.Equal("-", a.cardExtendText.text);
            Assert.Contains("- Carries a coin that never lies", a.traitsText.text);
            Assert.Contains("- Has a <color=#FFBB00>cutlass</color>", a.traitsText.text);
            Assert.Contains("REPUTATION : 3", a.extensionText.text);
            Assert.Contains("Traits: ", HostCommands.Screen());

            // Tapping b expands it and folds a, so at most one card stays expanded.
            Do("click " + Tap(b));
            Assert.True(b.expanded);
            Assert.False(a.expanded);
            Assert.False(a.cardExpansion.gameObject.activeInHierarchy);
            Assert.Equal("+", a.cardExtendText.text);
        }

        [Fact]
        public void Job9_event_forces_one_card_and_the_debug_panels_show_ink_variables_time_bar_and_tasks_and_D_arms_the_next_click()
        {
            // The event command comes before Begin. Once that build has used it, DebugEventPath is
            // cleared, so later builds are not forced.
            Do("event query_armory Work");
            var game = Begin();
            var decks = Find<DeckSystem>();
            Assert.True(decks.debugEvent);
            Assert.Equal(1000f, Deck("Work").weight);
            Assert.Contains(game.currentIsland.locations, l => l.name == "Old Armory");
            // The line served that one build.
            Assert.Null(VelnetoScene.DebugEventPath);

            // The story is a private field of InkFlow, so it is read by reflection. A renamed
            // field would make GetField return null and this line throw.
            var story = (Ink.Runtime.Story)typeof(InkFlow).GetField("story", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Find<InkFlow>());
            // Set by hand so the ink panel has a known value to show.
            story.variablesState["G_TIME_ELAPSED"] = 180;
            Do("debug ink");
            Do("debug tasks");
            // One frame is rendered so the panels' gui calls reach the screen dump before it is
            // read.
            Do("frames 1");
            string screen = HostCommands.Screen();
            Assert.Contains("gui TURNS_ELAPSED = ", screen);
            Assert.Contains("G_TIME_ELAPSED = 180", screen);
            Assert.Contains("gui texture UnityWhite 480x30 at 0,0", screen);
            Assert.Contains("gui Pending :", screen);
            Assert.Contains("gui Running :", screen);
            // A second "debug ink" turns the variables panel off, so after the next frame the
            // variable is gone.
            Do("debug ink");
            Do("frames 1");
            Assert.DoesNotContain("G_TIME_ELAPSED", HostCommands.Screen());

            var debugger = Find<GenericDebugger>();
            // The key is handled during a frame, so a frame runs before the flag is checked.
            Do("key D");
            Do("frames 1");
            Assert.True(debugger.debugNextClick);
            // The click that follows uses up the armed state and clears the flag.
            Do("click ClickCatcher");
            Assert.False(debugger.debugNextClick);
        }

        // ------------------------------------------------------------------ Queries' request language

        readonly EnumerableDatabase bag = new EnumerableDatabase("bag");
        /// <summary>
        /// Maps each template name to its item, so tests can name one item or read its id.
        /// </summary>
        readonly Dictionary<string, Item> things = new Dictionary<string, Item>();

        /// <summary>A bag of the scene's items: cutlass (weapon, 6), spyglass (8), rum (alcoholic, 3), gold idol (30), oar (wooden, 2).</summary>
        public QueryInspectDebugTests()
        {
            // Reset comes first so every test's bag is built on a fresh engine.
            Engine.Reset();
            var data = VelnetoData.Build();
            foreach (ItemTemplate t in data.items)
            {
                // Each item gets its own attribute table, built from the library's item attribute
                // set and filled from its template.
                var table = new AttributeTable("attributes", data.library.itemAttributeSet);
                t.FillAttributes(table);
                var item = new Item(t.name, table, t);
                bag.AddInstance(item);
                things[t.name] = item;
            }
        }

        /// <summary>
        /// Sorted by name so the asserts don't depend on the order the bag holds. Anything other
        /// than an Item would fail the cast.
        /// </summary>
        List<string> Names(List<AttributeDatabase> items) => items.Select(i => ((Item)i).template.name).OrderBy(n => n).ToList();

        List<string> Query(string request)
        {
            // The distractor list is thrown away; only the matches are compared.
            Queries.NewQuery_Advanced(bag, request, out List<AttributeDatabase> results, out List<AttributeDatabase> _);
            return Names(results);
        }

        [Fact]
        public void Each_comparison_operator_filters_by_the_attribute_converted_to_its_type()
        {
            // Prices are cutlass 6, spyglass 8, rum 3, gold idol 30 and oar 2. So >=6 keeps
            // cutlass, spyglass and gold idol, and >6 drops the cutlass.
            Assert.Equal(new[] { "cutlass", "gold_idol", "spyglass" }, Query("price>=6"));
            Assert.Equal(new[] { "gold_idol", "spyglass" }, Query("price>6"));
            Assert.Equal(new[] { "cutlass", "oar", "rum" }, Query("price<=6"));
            Assert.Equal(new[] { "oar", "rum" }, Query("price<6"));
            Assert.Equal(new[] { "cutlass" }, Query("price=6"));
            Assert.Equal(new[] { "gold_idol", "oar", "rum", "spyglass" }, Query("price!=6"));
            Assert.Equal(new[] { "spyglass" }, Query("label=spyglass"));
            // A bare term is a check against true; "false" and numbers are read as booleans too.
            Assert.Equal(new[] { "cutlass" }, Query("weapon"));
            // "1" is read as true, so only the cutlass matches; weapon=false keeps the other four
            // items.
            Assert.Equal(new[] { "cutlass" }, Query("weapon=1"));
            Assert.Equal(4, Query("weapon=false").Count);
            // Terms joined with '&' must all match.
            Assert.Equal(new[] { "rum" }, Query("alcoholic&price<5"));
            // The cutlass is the only weapon and costs 6, so nothing is left.
            Assert.Empty(Query("weapon&price>6"));
        }

        [Fact]
        public void A_term_without_an_operator_is_a_check_against_true_whatever_the_term_before_it()
        {
            Assert.Equal(new[] { "cutlass" }, Query("weapon&price>=5"));
            Assert.Equal(new[] { "cutlass" }, Query("price>=5&weapon"));
            // price!=8 drops the spyglass, then the bare "weapon" leaves only the cutlass.
            Assert.Equal(new[] { "cutlass" }, Query("price!=8&weapon"));
        }

        [Fact]
        public void Inappropriate_adds_that_many_non_matching_items_only_when_something_matched()
        {
            // One match plus two distractors gives 3 results. The distractors are also listed in
            // wrong, and none of them is the cutlass.
            Queries.NewQuery_Advanced(bag, "weapon&inappropriate=2", out List<AttributeDatabase> results, out List<AttributeDatabase> wrong);
            Assert.Equal(3, results.Count);
            Assert.Contains(things["cutlass"], results);
            Assert.Equal(2, wrong.Count);
            Assert.All(wrong, w => Assert.True(results.Contains(w) && w != things["cutlass"]));

            // Nothing costs over 100, so no distractors are added and wrong stays null rather than
            // empty.
            Queries.NewQuery_Advanced(bag, "price>100&inappropriate=2", out results, out wrong);
            Assert.Empty(results);
            Assert.Null(wrong);
        }

        [Fact]
        public void Request_intersects_with_a_stored_result_and_id_keeps_or_removes_one_item()
        {
            // NewQuery stores its result and returns a handle. Here it holds cutlass, spyglass and
            // gold idol.
            int costly = Queries.NewQuery(bag, "price>=6", out int count);
            Assert.Equal(3, count);
            Assert.Equal(3, Queries.GetQueryCount(costly));
            // The stored set joined with price<10 drops the gold idol at 30.
            Assert.Equal(new[] { "cutlass", "spyglass" }, Query("request=" + costly + "&price<10"));
            // The stored result is intersected even when the request follows another filter.
            Assert.Equal(new[] { "oar", "rum" }, Query("price<7&request=" + Queries.NewQuery(bag, "human_made=false", out count)));
            Assert.Equal(new[] { "spyglass" }, Query("request=" + costly + "&id=" + things["spyglass"].id));
            Assert.Equal(new[] { "cutlass", "gold_idol" }, Query("request=" + costly + "&id!=" + things["spyglass"].id));
        }

        [Fact]
        public void A_request_without_a_filter_before_an_id_inequality_or_distractors_starts_from_every_item()
        {
            // With no filter before it, id!= starts from all five items and removes only the
            // spyglass.
            string notSpyglass = "id!=" + things["spyglass"].id;
            Assert.Equal(new[] { "cutlass", "gold_idol", "oar", "rum" }, Query(notSpyglass));
            Assert.Equal(new[] { "cutlass", "gold_idol" }, Query(notSpyglass + "&price>5"));
            Queries.NewQuery_Advanced(bag, "inappropriate=2", out List<AttributeDatabase> results, out List<AttributeDatabase> wrong);
            // With no filter, all five items match, so there are no non-matching items left to add
            // as distractors.
            Assert.Equal(5, results.Count);
            Assert.Empty(wrong);
        }

        List<string> Smart(string request)
        {
            // Unlike NewQuery_Advanced, this returns only the matches.
            Queries.SmartQuery(bag, request, out List<AttributeDatabase> results);
            return Names(results);
        }

        [Fact]
        public void A_smart_query_keeps_doubled_operators_and_whole_names_that_hold_id_all_or_a_shorter_name()
        {
            Assert.Equal(new[] { "cutlass" }, Smart("weapon&&price>5"));
            Assert.Equal(new[] { "cutlass" }, Smart("price==6"));
            // Each of these names contains a shorter word or another attribute's name, so a match
            // must cover the whole name.
            Assert.Equal(new[] { "rum" }, Smart("liquid_container"));
            Assert.Equal(new[] { "cutlass", "gold_idol" }, Smart("metallic"));
            // Leading "!" negates a term. Items that are not human but are human_made are the
            // cutlass and the spyglass.
            Assert.Equal(new[] { "cutlass", "spyglass" }, Smart("!human&human_made"));
        }

        [Fact]
        public void A_group_query_passes_over_an_empty_group_and_members_without_the_sub_path()
        {
            var crew = new EnumerableDatabase("crew");
            // An empty group yields no results rather than failing.
            Queries.NewGroupQuery(crew, "weapon", "inventory", out List<AttributeDatabase> found, out List<AttributeDatabase> _);
            Assert.Empty(found);
            var inventory = new EnumerableDatabase("inventory");
            inventory.AddInstance(things["cutlass"]);
            // Anna holds the cutlass in an inventory sub-database. The oar has no inventory, so it
            // is passed over instead of tested.
            crew.AddInstance(new Character("anna", new List<DataElement> { inventory }, ScriptableObject.CreateInstance<CharacterTemplate>(), false));
            crew.AddInstance(things["oar"]);
            Queries.NewGroupQuery(crew, "weapon", "inventory", out found, out List<AttributeDatabase> _);
            Assert.Equal(new[] { "cutlass" }, Names(found));
        }
    }
}
