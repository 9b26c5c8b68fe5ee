using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using VelneTo;
using Xunit;
using static Tests.Velneto;
using Result = VelneTo.GameSystem.PlacementMoveResult;

namespace Tests
{
    /// <summary>GameSystem.TryPlaceCharacters in the velneto scene: ships are exclusive; what PLACEMENT and COMBAT allow.</summary>
    [Collection("engine")]
    public class PlacementRuleTests
    {
        [Fact]
        public void Another_players_ship_refuses_the_crew_and_ones_own_takes_it()
        {
            var game = Begin();
            var me = game.GetCurrentPlayer();
            var other = game.alivePlayers.Single(p => p != me);
            var sailor = me.charactersInHand[0];
            // The player holds the card (the UI returns the held card when the game refuses it).
            Arrive();
            Do("mouse " + Label(sailor));
            Do("press");

            Assert.Equal(Result.FAIL, Place(game, game.currentIsland.ships[other.id], sailor));
            Assert.Contains(sailor, me.charactersInHand);
            Assert.Equal(game.settings.actionMaxCount, me.actions);
            Assert.Empty(game.resolutionOrder);

            Do("release");
            Assert.Equal(Result.SUCCESS, Place(game, game.currentIsland.ships[me.id], sailor));
            Assert.Contains(sailor, me.charactersOnBoard);
        }

        [Fact]
        public void The_panels_end_of_turn_sends_the_hand_of_a_player_seated_off_his_index_to_his_own_ship()
        {
            // Seed 1 breaks the initiative tie for P2 (id 1), who takes seat 0.
            var game = Begin(seed: 1);
            var me = game.GetCurrentPlayer();
            var hand = me.charactersInHand.ToList();
            Assert.NotEqual(game.currentPlayerIndex, me.id);

            // While the island's name shows, the placement UI is hidden: the click reaches HumanPlayer's IMGUI panel.
            Do("click End of turn");

            Assert.Equal(hand, game.currentIsland.ships[me.id].GetTeam());
            Assert.Empty(me.charactersInHand);
            Assert.NotSame(me, game.GetCurrentPlayer());
        }

        [Fact]
        public void In_placement_a_held_location_is_joined_and_listed_once()
        {
            var game = Begin();
            var first = game.GetCurrentPlayer();
            var cove = Plain(game);
            Place(game, cove, first.charactersInHand[0]);
            game.EndOfTurn(first.id);
            var second = game.GetCurrentPlayer();
            Assert.NotSame(first, second);

            Assert.Equal(Result.SUCCESS, Place(game, cove, second.charactersInHand[0]));

            Assert.Equal(2, cove.GetTeam().Count);
            Assert.Single(game.resolutionOrder, cove);
        }

        /// <summary>A screen point on the location's marker above its slots, where only the 2D ray finds the location.</summary>
        static Vector3 Above(Location l)
        {
            Bounds b = l.locationUI.GetComponentInChildren<SpriteRenderer>().bounds;
            Vector3 p = Camera.main.WorldToScreenPoint(b.center + new Vector3(0, b.extents.y * 0.8f, 0));
            return new Vector3(p.x, p.y, 0);
        }

        [Fact]
        public void A_card_carried_over_one_location_straight_onto_another_is_placed_on_the_second()
        {
            var game = Begin();
            Arrive();
            var me = game.GetCurrentPlayer();
            var cove = Plain(game);
            var bay = Plain(game, cove);
            var sailor = me.charactersInHand[0];
            Do("mouse " + Label(sailor));
            Do("press");
            Do("frames 8");
            // From the bay's marker straight onto the cove's, one frame on each.
            Input.SetMouse(Above(bay));
            Do("frames 1");
            Input.SetMouse(Above(cove));
            Do("frames 1");
            Do("release");

            Assert.Contains(sailor, cove.GetTeam());
            Assert.True(bay.GetTeam() == null || bay.GetTeam().Count == 0);
        }

        [Fact]
        public void In_the_replacement_round_only_an_empty_location_without_challenge_or_ones_own_takes_a_crew()
        {
            var game = Begin();
            Arrive();
            var winner = game.GetCurrentPlayer();
            var cove = Plain(game);
            var bay = Plain(game, cove);
            var guarded = game.currentIsland.locations.First(l => l.challenges.Count > 0);
            foreach (string stat in new[] { "strength", "mind", "luck" })
            {
                SetStat(winner.charactersInHand[0], stat, 9);
                SetStat(game.alivePlayers.Single(p => p != winner).charactersInHand[0], stat, 1);
            }
            Place(game, cove, winner.charactersInHand[0], winner.charactersInHand[1]);
            game.EndOfTurn(winner.id);
            var loser = game.GetCurrentPlayer();
            var beaten = loser.charactersInHand[0];
            Place(game, cove, beaten);
            game.EndOfTurn(loser.id);
            var answers = new List<Result>();
            game.placeCharacterEvent += answers.Add;
            // The lottery fights the cove; its popup is clicked away; the beaten crew gets a re-placement turn.
            // (The hand's old cards, detached by EndOfTurn, are destroyed at the end of the next frame.)
            Do("wait 1");
            for (int i = 0; i < 15 && HostCommands.Find(Label(beaten)).Count == 0; i++)
            {
                Do("wait 1");
                Do("click ClickCatcher");
            }
            Do("wait 1");
            Assert.Equal(GameSystem.GamePhase.COMBAT, game.currentPhase);
            Assert.Same(loser, game.GetCurrentPlayer());

            Do("drag \"" + Label(beaten) + "\" " + cove.name);
            Do("drag \"" + Label(beaten) + "\" " + guarded.name);
            Assert.Contains(beaten, loser.charactersInHand);
            Assert.DoesNotContain(beaten, cove.GetTeam());
            Assert.True(guarded.GetTeam() == null || !guarded.GetTeam().Contains(beaten));

            Do("drag \"" + Label(beaten) + "\" " + bay.name);
            Assert.Contains(beaten, bay.GetTeam());
            Assert.Contains(bay, game.resolutionOrder);
            Assert.Equal(new[] { Result.FAIL, Result.FAIL, Result.SUCCESS }, answers);
        }
    }
}
