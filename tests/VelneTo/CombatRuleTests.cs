using System.Linq;
using VelneTo;
using Xunit;
using static Tests.Velneto;

namespace Tests
{
    /// <summary>GameSystem.ResolveCombatWithAttribute at a location two crews contest: team sums, ties.</summary>
    [Collection("engine")]
    public class CombatRuleTests
    {
        /// <summary>The first player puts one character on a plain location, the second joins with two; placement ends and the lottery starts.</summary>
        static (GameSystem game, Player first, Player second, Location cove) Contest(int first, int second1, int second2)
        {
            var game = Begin();
            var a = game.GetCurrentPlayer();
            var cove = Plain(game);
            SetStat(a.charactersInHand[0], "strength", first);
            Place(game, cove, a.charactersInHand[0]);
            game.EndOfTurn(a.id);
            var b = game.GetCurrentPlayer();
            SetStat(b.charactersInHand[0], "strength", second1);
            SetStat(b.charactersInHand[1], "strength", second2);
            Place(game, cove, b.charactersInHand[0], b.charactersInHand[1]);
            game.EndOfTurn(b.id);
            Assert.Equal(GameSystem.GamePhase.COMBAT, game.currentPhase);
            return (game, a, b, cove);
        }

        [Fact]
        public void The_team_with_the_higher_sum_wins_and_the_losers_go_back_to_hand()
        {
            var (game, first, second, cove) = Contest(5, 3, 3);
            var lone = cove.GetTeam()[0];

            // The lottery drew strength.
            game.ResolveCombatWithAttribute("strength");

            Assert.All(cove.GetTeam(), c => Assert.Same(second, c.player));
            Assert.Equal(2, cove.GetTeam().Count);
            Assert.Contains(lone, first.charactersInHand);
            Assert.DoesNotContain(lone, first.charactersOnBoard);
        }

        [Fact]
        public void On_a_tie_the_crew_that_came_first_keeps_the_location()
        {
            var (game, first, second, cove) = Contest(4, 2, 2);

            game.ResolveCombatWithAttribute("strength");

            Assert.Same(first, cove.GetTeam().Single().player);
            Assert.Equal(2, second.charactersInHand.Count);
        }

        [Fact]
        public void Actions_won_back_by_a_loser_outlast_the_next_combat()
        {
            var game = Begin();
            var cove = Plain(game);
            var bay = Plain(game, cove);
            // Each player puts a strong character on one location and a weak one on the other.
            var a = game.GetCurrentPlayer();
            SetStat(a.charactersInHand[0], "strength", 9);
            SetStat(a.charactersInHand[1], "strength", 1);
            Place(game, cove, a.charactersInHand[0]);
            Place(game, bay, a.charactersInHand[0]);
            var b = game.GetCurrentPlayer();
            Assert.NotSame(a, b);
            SetStat(b.charactersInHand[0], "strength", 1);
            SetStat(b.charactersInHand[1], "strength", 9);
            Place(game, cove, b.charactersInHand[0]);
            Place(game, bay, b.charactersInHand[0]);
            Assert.Equal(GameSystem.GamePhase.COMBAT, game.currentPhase);

            // The second player loses at the cove, the first at the bay: one action back each.
            game.ResolveCombatWithAttribute("strength");
            game.NextCombat();
            Assert.Same(bay, game.GetCurrentLocation());
            game.ResolveCombatWithAttribute("strength");

            Assert.Equal((1, 1), (a.actions, b.actions));
        }
    }
}
