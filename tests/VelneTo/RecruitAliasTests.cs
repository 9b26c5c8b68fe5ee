/*
 * These tests play the brig's recruit card and the cove's alias card through text commands,
 * checking hand membership, ink variables, portraits and narration after each choice. They then
 * test AddRecruitFromRecruitInfo, CharacterAliases and InkParser's selector tags directly. Visit,
 * Choose and Next each wait after clicking so the story's next step is showing before the asserts
 * run. Var reads ink variables from InkFlow's private story field through Story.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using VelneTo;
using Xunit;
using static Tests.Velneto;

namespace Tests
{
    /// <summary>Issue 5 jobs 3 (recruits) and 6 (characters by alias) in the velneto scene, and their rules.</summary>
    [Collection("engine")]
    public class RecruitAliasTests
    {
        /// <summary>Places Anna on the location, ends the turn and clicks on to the location's first narration.</summary>
        static Location Visit(GameSystem game, string location)
        {
            // The order matters: arrive, place Anna, end the turn, then wait before the catcher
            // click moves on to the first narration.
            Arrive();
            Do("drag Anna \"" + location + "\"");
            Do("click End of turn");
            Do("wait 3");
            Do("click ClickCatcher");
            Do("wait 3");
            // Returns the location the game now treats as current, which the callers use instead
            // of their own copy.
            return game.GetCurrentLocation();
        }

        static void Choose(string label)
        {
            Do("click " + label);
            Do("wait 3");
        }

        static void Next()
        {
            Do("click ClickCatcher");
            Do("wait 3");
        }

        static object Var(string name) => Story().variablesState[name];

        static Ink.Runtime.Story Story() =>
            (Ink.Runtime.Story)typeof(InkFlow).GetField("story", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Find<InkFlow>());

        /// <summary>
        /// Every button must carry a TMP text, because the text is read without a null check.
        /// </summary>
        static string[] ChoiceLabels() =>
            Engine.Find("NarrativeChoices").GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<TMPro.TMP_Text>().text).ToArray();

        [Fact]
        public void Job3_recruit_cards_on_the_brig_enroll_gain_loose_and_set_recruit_and_leader()
        {
            // Starts a one-player game with the recruit_brig card from the Recruit deck.
            var game = BeginWith("recruit_brig", "Recruit", players: 1);
            Arrive();
            Location brig = game.currentIsland.locations.First(l => l.name == "Pirate Brig");
            // Three recruits from the card's recruit info: random (greenhorn), the smuggler template (veteran), a hidden random one.
            Assert.Equal(new[] { "sailor", "smuggler", "sailor" }, brig.recruitCandidates.Select(c => c.template.name));
            // Only the third candidate is hidden.
            Assert.Equal(new[] { false, false, true }, brig.recruitCandidates.Select(c => c.hidden));
            Character smuggler = brig.recruitCandidates[1];
            Assert.Equal(4, smuggler.GetValueFromPath("attributes.strength"));
            Assert.True(AttributeDatabase.TryGetValueFromPath(smuggler.id, "traits.veteran", out object _));
            // Only the two candidates that aren't hidden get a card in the location's slot group.
            var cards = brig.locationUI.characterSlotGroup.GetComponentsInChildren<CharacterCard>().Select(c => c.character);
            Assert.Equal(brig.recruitCandidates.Take(2), cards);

            brig = Visit(game, "Pirate Brig");
            Player me = game.players[0];
            // Copied, because the choices below remove candidates from recruitCandidates while the
            // test still needs them.
            var pirates = brig.recruitCandidates.ToList();
            // The story is given the first candidate's label as RECRUIT_NAME on entry.
            Assert.Equal(Label(pirates[0]), Var("RECRUIT_NAME"));
            Assert.StartsWith("Pirates lounge on the deck of the brig. " + Label(pirates[0]), Text("NarrativeText"));

            // $Enroll three times: every candidate, the hidden one too, leaves the location for the hand.
            Choose("Hire every pirate aboard");
            Assert.All(pirates, p => Assert.Contains(p, me.charactersInHand));
            // Enrolling also sets each recruit's player to the one who hired them.
            Assert.All(pirates, p => Assert.Same(me, p.player));
            Assert.All(pirates, p => Assert.DoesNotContain(p, brig.recruitCandidates));

            // $AddRandomRecruit at run time, then $SetRecruit: story variables and the right portrait.
            Next();
            // Single requires exactly one candidate. The three hired pirates have left, so this is
            // the castaway added at run time.
            Character castaway = brig.recruitCandidates.Single();
            Assert.Equal(castaway.id, Var("RECRUIT_ID"));
            Assert.Contains(Label(castaway) + " begs to come aboard", Text("NarrativeText"));
            // The recruit's head appears in the right-hand portrait.
            Assert.Same(castaway.headSprite, Find<GameUI>().rightCharFull.sprite);
            Choose("Pull " + Label(castaway) + " aboard");
            Assert.Contains(castaway, me.charactersInHand);
            Assert.DoesNotContain(castaway, brig.recruitCandidates);

            // $LooseChar takes the castaway from the crew, $GainChar adds the hermit, $SetLeader makes the hermit lead.
            Next();
            // The castaway has joined the crew, so the only candidate left is the hermit.
            Character hermit = brig.recruitCandidates.Single();
            Choose("Trade " + Label(castaway) + " for the hermit");
            Assert.DoesNotContain(castaway, me.charactersInHand);
            // A character taken from the crew has no player.
            Assert.Null(castaway.player);
            Assert.Contains(hermit, me.charactersInHand);
            Assert.Same(hermit, game.currentLeader);
            Assert.Equal("Oswin", Var("NAME"));
            // The left panel shows the player tag and the new leader's name.
            Assert.Equal("P1 / Oswin", Text("LeftCharText"));
            Assert.Same(hermit.headSprite, Find<GameUI>().leftCharFull.sprite);
            Assert.StartsWith("Oswin the Hermit climbs aboard and takes the lead", Text("NarrativeText"));
        }

        [Fact]
        public void Job6_the_cove_binds_aliases_writes_traits_special_values_and_groups_and_hides_an_unavailable_alias()
        {
            var game = BeginWith("alias_cove", "Explore", players: 1);
            Visit(game, "Haunted Cove");
            var aliases = Find<InkFlow>().characterAliases;
            Character ghost = aliases.GetCharacter("ghost");
            // Anna is searched in the hand and in the location's team, since she was placed on the
            // cove.
            Character anna = game.players[0].charactersInHand.Concat(game.GetCurrentLocation().GetTeam()).First(c => Label(c) == "Anna");
            Assert.Equal("hermit", ghost.template.name);
            // The mate alias points to the very same Anna instance.
            Assert.Same(anna, aliases.GetCharacter("mate"));
            // A $ line's arguments arrive as text: the new special value is stored as the string "3".
            Assert.Equal("3", ghost.GetValueFromPath("special.haunting"));
            Assert.Equal("The ghost of Oswin the Hermit sits on a rock, guarding 1 treasure. Haunting: 3.", Text("NarrativeText"));
            Assert.Equal(new[] { "The ghost points at a hidden grotto", "Anna draws a blade at the ghost", "The crew sings a shanty to the ghost" }, ChoiceLabels());

            // COMPANION:all, then $GroupSet and $GroupIncrement on the team.
            int luck = (int)anna.GetValueFromPath("attributes.luck");
            Choose("The crew sings a shanty to the ghost");
            // Morale is set to 5 outright, while luck goes up by exactly one.
            Assert.Equal(5, anna.GetValueFromPath("attributes.morale"));
            Assert.Equal(luck + 1, anna.GetValueFromPath("attributes.luck"));
            Next();
            Assert.Equal("The tide turns. Anna has morale 5 and luck " + (luck + 1) + ".", Text("NarrativeText"));

            // $RemTrait, then $HasTrait reads false; $PurgeChar at the end drops the temporary aliases.
            Assert.True(AttributeDatabase.TryGetValueFromPath(ghost.id, "traits.restless", out object _));
            Choose("Ask the ghost for a blessing");
            Assert.False(AttributeDatabase.TryGetValueFromPath(ghost.id, "traits.restless", out object _));
            Assert.Equal("The ghost is at peace and drifts out to sea.", Text("NarrativeText"));
            Next();
            // Both aliases were temporary, so the purge at the end of the knot drops them.
            Assert.Null(aliases.GetCharacter("ghost"));
            Assert.Null(aliases.GetCharacter("mate"));
        }

        [Fact]
        public void A_selector_in_a_choice_draws_from_the_current_players_crew()
        {
            var game = BeginWith("alias_cove", "Explore", players: 1);
            // Singing and going on leads to the node holding the cook selector.
            Visit(game, "Haunted Cove");
            Choose("The crew sings a shanty to the ghost");
            Next();

            // <cook=mate,?>: the mate if the crew holds him, else the choice is left out.
            Assert.Contains("Anna cooks a fish stew for the ghost", ChoiceLabels());
            // The selector binds cook while the choice list is built, and stays bound after it.
            Character cook = Find<InkFlow>().characterAliases.GetCharacter("cook");
            Assert.Equal("Anna", Label(cook));
            Assert.Contains(cook, game.GetCurrentPlayer().GetCrew().GetContent());
            Choose("Anna cooks a fish stew for the ghost");
            Assert.Equal("The ghost sniffs the pot and smiles for the first time in a hundred years.", Text("NarrativeText"));
        }

        [Fact]
        public void Job6_an_alias_marked_unavailable_drops_its_choice()
        {
            var game = BeginWith("alias_cove", "Explore", players: 1);
            Visit(game, "Haunted Cove");
            Choose("Anna draws a blade at the ghost");
            Next();
            // Exact list and order, so any choice kept despite its unavailable alias would fail
            // this.
            Assert.Equal(new[] { "Anna rows the crew back to the Red Heron", "Anna cooks a fish stew for the ghost" }, ChoiceLabels());
        }

        [Fact]
        public void AddRecruitFromRecruitInfo_makes_random_template_hidden_and_modified_recruits_on_the_location()
        {
            // One player and the first location; before lets the end count only the three recruits
            // added here.
            var game = Begin(players: 1);
            Location location = game.currentIsland.locations[0];
            int before = location.recruitCandidates.Count;
            var lib = Find<InkFlow>().referenceLibrary;
            var hermitTemplate = (CharacterTemplate)lib.GetTemplateReference("hermit");

            // A random recruit: the random base template, renamed by CharacterRandomizer.
            int id = game.AddRecruitFromRecruitInfo(location, new EventCardTemplate.RecruitInfo());
            Character random = location.recruitCandidates.Last();
            Assert.Equal(random.id, id);
            Assert.Equal("sailor", random.template.name);
            Assert.Contains(Label(random), new[] { "Maren", "Ines", "Yara", "Tove", "Teo", "Ravi", "Odo", "Soren" });
            // The recruit is also registered among the location's NPCs under that id.
            Assert.NotNull(location.GetNPCs().GetData(id));

            // A template recruit, hidden: still a candidate, flagged hidden.
            var info = new EventCardTemplate.RecruitInfo { randomRecruit = false, recruitTemplate = hermitTemplate, hidden = true };
            id = game.AddRecruitFromRecruitInfo(location, info);
            Character hermit = location.recruitCandidates.Last();
            Assert.Equal(hermit.id, id);
            Assert.Equal("Oswin", Label(hermit));
            Assert.True(hermit.hidden);
            // The hidden flag comes from the RecruitInfo, so the earlier random recruit stays
            // visible.
            Assert.False(random.hidden);

            // Generation modifiers run their ink knot on the new recruit: veteran +1 strength and the trait, greenhorn +1 luck.
            info = new EventCardTemplate.RecruitInfo { randomRecruit = false, recruitTemplate = hermitTemplate };
            // Both modifiers apply to one recruit: veteran adds strength and its trait, greenhorn
            // adds luck.
            info.recruitModifiers.Add("veteran");
            info.recruitModifiers.Add("greenhorn");
            game.AddRecruitFromRecruitInfo(location, info);
            Character veteran = location.recruitCandidates.Last();
            // Compared with a plain hermit made from the same template, so each modifier's gain is
            // exactly one.
            Assert.Equal((int)hermit.GetValueFromPath("attributes.strength") + 1, veteran.GetValueFromPath("attributes.strength"));
            Assert.Equal((int)hermit.GetValueFromPath("attributes.luck") + 1, veteran.GetValueFromPath("attributes.luck"));
            Assert.True(AttributeDatabase.TryGetValueFromPath(veteran.id, "traits.veteran", out object _));
            // The trait goes only on the modified recruit, not on the template's earlier instance.
            Assert.False(AttributeDatabase.TryGetValueFromPath(hermit.id, "traits.veteran", out object _));
            Assert.Equal(before + 3, location.recruitCandidates.Count);
        }

        static Character[] Crew(int count)
        {
            var lib = Find<InkFlow>().referenceLibrary;
            // Each call makes fresh sailor instances, so the characters have distinct ids.
            return Enumerable.Range(0, count).Select(_ => (Character)lib.InstantiateTemplate("sailor")).ToArray();
        }

        static Character Pick(string tag, CharacterAliases aliases, EnumerableDatabase pool, out bool skip)
        {
            // The parse itself must succeed; the picked character, which may be null, and the skip
            // flag are what the tests check.
            Assert.True(InkParser.ParseAndExtractCharacter(tag, aliases, pool, out Character c, out skip));
            return c;
        }

        [Fact]
        public void CharacterAliases_temporary_aliases_shadow_permanent_ones_and_purge_drops_only_them()
        {
            Scene();
            var c = Crew(4);
            var aliases = new CharacterAliases();
            aliases.AddCharacter("hero", c[0], false);
            // A second permanent binding for a name already bound is ignored: the first one stays.
            aliases.AddCharacter("hero", c[1], false);
            Assert.Same(c[0], aliases.GetCharacter("hero"));
            // A temporary binding shadows the permanent one.
            aliases.AddCharacter("hero", c[2], true);
            Assert.Same(c[2], aliases.GetCharacter("hero"));
            // UseCharacter binds by id. The purge below shows these bindings are temporary: hero
            // falls back to c[0], and mate disappears.
            aliases.UseCharacter("hero", c[3].id);
            aliases.UseCharacter("mate", c[1].id);
            Assert.Same(c[3], aliases.GetCharacter("hero"));
            Assert.Same(c[1], aliases.GetCharacter("mate"));
            aliases.Purge();
            Assert.Same(c[0], aliases.GetCharacter("hero"));
            Assert.Null(aliases.GetCharacter("mate"));
        }

        [Fact]
        public void CharacterAliases_selectors_pick_from_the_pool_by_name_exclusion_speakers_and_availability()
        {
            Scene();
            var c = Crew(3);
            // All three sailors go into the pool the selectors pick from.
            var pool = new EnumerableDatabase("companions", null);
            foreach (var ch in c) { pool.AddInstance(ch); }
            var aliases = new CharacterAliases();
            aliases.AddCharacter("a", c[0], true);
            aliases.AddCharacter("b", c[1], true);

            // Names: the first listed alias still in the pool; "<x=...>" binds the pick to x.
            Assert.Same(c[1], Pick("<x=b/a>", aliases, pool, out _));
            Assert.Same(c[1], aliases.GetCharacter("x"));
            // not: and ! (last speakers) and nochoice (choice speakers) remove characters.
            aliases.RegisterCharacterDialog(c[0]);
            aliases.RegisterCharacterChoice(c[1]);
            Assert.Same(c[2], Pick("<=!,nochoice>", aliases, pool, out _));
            // Excluding a and b by name leaves the same single character.
            Assert.Same(c[2], Pick("<=not:a,not:b>", aliases, pool, out _));
            // The last filter is dropped while nobody is left: "a" (already removed by !) falls off, "!,nochoice" stays.
            // (picked several times: the last resort, anyone at random, would not always give c[2]).
            for (int i = 0; i < 8; i++) { Assert.Same(c[2], Pick("<=!,nochoice,a>", aliases, pool, out _)); }
            bool skip;
            // "?" allows nobody: the line is skipped.
            Assert.Null(Pick("<=?,not:a,not:b,nobody>", aliases, pool, out skip));
            Assert.True(skip);
            // A plain alias whose character is unavailable skips its line.
            AttributeDatabase.SetAttributeValueFromPath(c[0].id, "available", false);
            // The character is still returned, but skip tells the caller to leave its line out.
            Assert.Same(c[0], Pick("<a>", aliases, pool, out skip));
            Assert.True(skip);
            Assert.Same(c[1], Pick("<b>", aliases, pool, out skip));
            Assert.False(skip);
        }
    }
}
