using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using VelneTo;
using Xunit;

namespace Tests
{
    /// <summary>InkFlow and its TGQInkFunctionLibrary playing Data/gaps.ink: "$" lines, custom function outputs, EXTERNAL functions.</summary>
    [Collection("engine")]
    public class InkFlowTests
    {
        /// <summary>InkFlow with its protected Init and GetInkBlock within reach of the test.</summary>
        class StoryFlow : InkFlow
        {
            public void Open() => Init();
            public void Jump(string path) => story.ChoosePathString(path);
            public string NextBlock() => GetInkBlock(out ELRIVIOTextContent text, out _, out _) ? text.text : null;
            public void Set(string variable, object value) => story.variablesState[variable] = value;
        }

        /// <summary>A fresh engine and the flow on Data/gaps.ink with the velneto library, its header read, for one player.</summary>
        static StoryFlow Open(Player player)
        {
            Engine.Reset();
            var go = new GameObject("InkFlow");
            go.SetActive(false);
            var game = go.AddComponent<GameSystem>();
            game.alivePlayers = new List<Player> { player };
            var flow = go.AddComponent<StoryFlow>();
            flow.game = game;
            flow.debugger = go.AddComponent<GenericDebugger>();
            flow.referenceLibrary = VelnetoData.Build().library;
            flow.characterAliases = new CharacterAliases();
            flow.inkJSONAsset = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gaps.json")));
            flow.Open();
            return flow;
        }

        [Fact]
        public void A_block_runs_its_dollar_lines_then_shows_a_line_reading_their_output_and_an_external()
        {
            var player = new Player { resources = 5 };
            var flow = Open(player);
            flow.Jump("pay_fees");

            // $IncrementResources:3 raises the current player's resources; $Floor:2.7 writes 2 to OUTPUT_0,
            // which the next line reads; CAP is the library's EXTERNAL and returns "Maren".
            Assert.Equal("Maren counts 2 crates.", flow.NextBlock());
            Assert.Equal(8, player.resources);
        }

        [Fact]
        public void Story_functions_store_text_booleans_add_floats_to_ints_pass_over_missing_paths_and_draw_new_randoms()
        {
            var flow = Open(new Player());
            // anna: strength 4, available.
            var anna = (Character)flow.referenceLibrary.InstantiateTemplate("anna");
            flow.Set("TARGET", anna.id);
            flow.Jump("story_functions");

            // $SetValue with the text "false"; ext_SetValue on a path that names nothing; strength + 1.5 as a whole
            // number; then three ext_Random() draws with no arguments.
            string[] draws = flow.NextBlock().Split(' ');
            Assert.Equal(false, AttributeDatabase.GetAttributeValueFromPath(anna.id, "available"));
            Assert.Equal(5, AttributeDatabase.GetAttributeValueFromPath(anna.id, "strength"));
            Assert.Equal(3, draws.Distinct().Count());
        }
    }
}
