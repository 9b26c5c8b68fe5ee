using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Swing.Boats;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Issue 6, parts 1 and 5, through the host's own start (Program.Run) and typed commands: the Boats human
    /// seat played on HumanPlayer's IMGUI panel (key A, Space), the sample wheel, the editor's context menus.
    /// </summary>
    [Collection("engine")]
    public class BoatsPlayWheelTests
    {
        /// <summary>Command lines for Program.Run, each with a check run just before the host reads it.</summary>
        sealed class Steps : TextReader
        {
            readonly Queue<(string line, Action before)> m_Lines = new Queue<(string, Action)>();

            public Steps Then(string line, Action before = null)
            {
                m_Lines.Enqueue((line, before));
                return this;
            }

            public override string ReadLine()
            {
                if (m_Lines.Count == 0) { return null; }
                var (line, before) = m_Lines.Dequeue();
                before?.Invoke();
                return line;
            }
        }

        static string Run(string scene, Steps steps)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try { Program.RunOnLargeStack(() => Program.Run(scene, steps)); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        static Game CurrentGame => Engine.FindObjectOfType<Game>();

        [Fact]
        public void Boats_play_seat_0_places_and_ends_its_turn_on_the_panel_key_A_hands_it_to_the_AI_and_Space_reloads()
        {
            Game first = null;
            Character anne = null;
            int onBoard = 0;
            Run("boats-play", new Steps()
                .Then("seed 3")
                .Then("frames 1")
                // The AI seats played their moves inside Game.Start and stopped at seat 0, which waits for its panel.
                .Then("click Select Anne", () =>
                {
                    first = CurrentGame;
                    Assert.Equal((1, 0, Game.GamePhase.PLACEMENT), (first.turn, first.currentPlayerIndex, first.currentPhase));
                    Assert.Contains("[End of turn]", Engine.GuiLog);
                    anne = first.players[0].charactersInHand.Single(c => c.name == "Anne");
                })
                .Then("click Drop in Shipyard with")
                .Then("frames 1", () =>
                {
                    var shipyard = first.currentIsland.locations.Single(l => l.name == "Shipyard");
                    Assert.Equal(new[] { anne }, shipyard.characters);
                    Assert.Contains(anne, first.players[0].charactersOnBoard);
                    Assert.Equal(0, first.currentPlayerIndex);
                })
                .Then("click End of turn", () => Assert.Contains("[Drop in Shipyard with Anne]", Engine.GuiLog))
                // Passing ends seat 0's placement; the AIs finish theirs, the turn resolves and the next one waits on seat 0 again.
                .Then("frames 1", () => Assert.Equal(2, first.turn))
                .Then("key A", () =>
                {
                    Assert.Equal((0, Game.GamePhase.PLACEMENT), (first.currentPlayerIndex, first.currentPhase));
                    onBoard = first.players[0].charactersOnBoard.Count;
                })
                .Then("frames 1")
                // Key A: seat 0's own AIPlayer made one move for it (a character placed), then play came back to the panel.
                .Then("key Space", () =>
                {
                    Assert.Equal(onBoard + 1, first.players[0].charactersOnBoard.Count);
                    Assert.Equal(0, first.currentPlayerIndex);
                })
                .Then("frames 2")
                .Then("quit", () =>
                {
                    // The reload happened at the end of the Space frame: the old scene is gone, a new game is up and waits on seat 0.
                    Assert.True(first == null);
                    Assert.Single(Engine.FindObjectsOfType<HumanPlayer>());
                    Assert.Equal((1, Game.GamePhase.PLACEMENT, 0), (CurrentGame.turn, CurrentGame.currentPhase, CurrentGame.currentPlayerIndex));
                }));
        }

        [Fact]
        public void Wheel_the_arrow_keys_turn_the_wheel_and_its_motion_amount_follows()
        {
            string output = Run("wheel", new Steps().Then("frames 1").Then("hold UpArrow 30").Then("screen").Then("hold DownArrow 10").Then("screen"));
            Assert.Contains("wheel Wheel: angular velocity x -30.00 rad/s, motion amount 0.250", output);
            Assert.Contains("wheel Wheel: angular velocity x -20.00 rad/s, motion amount 0.200", output);
        }

        [Fact]
        public void Menu_calls_a_context_menu_method_by_its_item_or_its_name_and_the_scene_scripts_run_in_velneto()
        {
            Camera camera = null;
            Transform islet = null;
            Vector2 cell = default;
            string output = Run("velneto", new Steps()
                .Then("frames 3")
                .Then("menu \"Main Camera\" WideShot", () =>
                {
                    camera = Camera.main;
                    camera.GetComponent<VelneTo.BoatsCamera>().wideShot = new Vector3(4, 5, -20);
                    // The gauge's helper (private Place, its menu "Helper place") lays its cells back out from its origin.
                    var gauge = Engine.FindObjectsOfType<GaugePlacementHelper>().Single();
                    cell = gauge.images[3].rectTransform.anchoredPosition;
                    gauge.images[3].rectTransform.anchoredPosition = new Vector2(999, 999);
                    islet = Engine.Find("Islet0").transform;
                })
                .Then("menu mapMapPieces Place", () => Assert.Equal(new Vector3(4, 5, -20), camera.transform.position))
                // QueryParser's "Debug" item instantiates the "book" template and evaluates its query on it.
                .Then("menu QueryParser Debug")
                .Then("frames 20", () => Assert.Equal(cell, Engine.FindObjectsOfType<GaugePlacementHelper>().Single().images[3].rectTransform.anchoredPosition))
                .Then("screen", () =>
                {
                    // Unseeded, the islets bob (IslandMover); the cursor is drawn at the mouse (CursorMove), focus given at start.
                    Assert.NotEqual(3f, islet.localPosition.y);
                    Assert.Contains(Engine.GuiLog, g => g.StartsWith("texture cursor 32x32"));
                }));
            Assert.Contains("menu Main Camera > WideShot (BoatsCamera.SetWideShot)", output);
            Assert.Contains("menu mapMapPieces > Helper place (GaugePlacementHelper.Place)", output);
            Assert.Contains("menu QueryParser > Debug (QueryParser.Test)\nTrue\nTrue\n", output.Replace("\r", string.Empty));
        }
    }
}
