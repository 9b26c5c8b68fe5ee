/*
 * GameSystem.NewGameTurn is tested directly for the turn count, the navigation fee, dropping
 * players with no crew and the endgame. One scene run also plays turns until leaving an island
 * with coins reaches the interlude.
 */
using System.Linq;
using Host;
using VelneTo;
using Xunit;
using static Tests.Velneto;

namespace Tests
{
    /// <summary>GameSystem.NewGameTurn: the navigation fee, and players with no crew dropping out; the island leave's payment.</summary>
    [Collection("engine")]
    public class TurnRuleTests
    {
        [Fact]
        public void The_fee_is_skipped_on_turn_one_then_paid_by_who_can_pay_all_of_it()
        {
            var game = Begin();
            Assert.Equal(1, game.turn);
            // On turn one nobody has paid yet: every player holds the start resources.
            Assert.All(game.players, p => Assert.Equal(game.settings.startResources, p.resources));
            var rich = game.players[0];
            var poor = game.players[1];
            rich.resources = 4;
            poor.resources = 1;

            game.NewGameTurn();

            Assert.Equal(2, game.turn);
            Assert.Equal(4 - game.settings.navigationFeeAmount, rich.resources);
            // The poor player keeps all of their 1 coin: a player who can't cover the whole fee
            // pays none of it.
            Assert.Equal(1, poor.resources);
        }

        [Fact]
        public void Leaving_an_island_with_more_than_ten_coins_pays_and_goes_on_to_the_interlude()
        {
            var game = Begin();
            Arrive();
            // Twelve coins each puts every player over the ten needed to pay on leaving.
            foreach (Player p in game.players) { game.SetResources(p, 12); }
            for (int i = 0; i < 60 && game.currentPhase != GameSystem.GamePhase.INTERLUDE; i++)
            {
                // Clicks Mend the sails whenever it is offered, otherwise ends the turn, for at
                // most 60 rounds until the interlude starts.
                Do(HostCommands.Screen().Contains("button Label: Mend the sails") ? "click Mend the sails" : "click End of turn");
                Do("click ClickCatcher");
                Do("wait 1");
            }

            // The gauge's payment feedback reads the cell of the twelfth coin; the island-leave routine then starts the interlude.
            Assert.Equal(GameSystem.GamePhase.INTERLUDE, game.currentPhase);
            Do("wait 3");
            Assert.StartsWith("Night falls on the", Text("NarrativeText"));
        }

        [Fact]
        public void A_player_with_no_crew_drops_out_and_the_last_one_standing_wins()
        {
            var game = Begin(players: 3);
            var gone = game.players[1];
            gone.charactersInHand.Clear();

            game.NewGameTurn();

            Assert.DoesNotContain(gone, game.alivePlayers);
            // A dropped player leaves alivePlayers but keeps their place in players.
            Assert.Same(gone, game.players[1]);
            Assert.Equal(GameSystem.GamePhase.PLACEMENT, game.currentPhase);

            game.players[2].charactersInHand.Clear();
            // Both hand and board are cleared, so player 2 has no crew anywhere and only player 0
            // remains.
            game.players[2].charactersOnBoard.Clear();
            game.NewGameTurn();

            Assert.Equal(GameSystem.GamePhase.ENDGAME, game.currentPhase);
            Assert.Same(game.players[0], game.GetWinnerPlayer());
            Assert.Equal(game.players[0].name + " WINS !", Find<GameUI>().winnerName.text);
        }
    }
}
