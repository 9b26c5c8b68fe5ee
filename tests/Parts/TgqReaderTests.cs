using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using Ink.Runtime;
using Swing.TGQ;
using UnityEngine;
using VelneTo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The TGQ story reader through the scene "tgq" as the host builds and drives it, then its rules:
    /// GameflowManager's content blocks (a speaker tag after shown lines holds, untagged lines stay with
    /// the speaker, a manual pause holds) and InkParser's tag and choice parsing.
    /// </summary>
    [Collection("engine")]
    public class TgqReaderTests
    {
        static List<string> Run(string commands)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { Program.Run("tgq", new StringReader(commands), 1); }
            finally { Console.SetOut(console); }
            return output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        }

        /// <summary>The lines of each screen shown, in order.</summary>
        static List<List<string>> Screens(List<string> lines)
        {
            var screens = new List<List<string>>();
            foreach (string l in lines)
            {
                if (l.StartsWith("--- screen")) { screens.Add(new List<string>()); }
                else if (screens.Count > 0 && l.StartsWith("  ")) { screens[screens.Count - 1].Add(l.Trim()); }
            }
            return screens;
        }

        [Fact]
        public void The_tgq_scene_reads_the_story_block_by_block_with_backgrounds_choices_objects_and_music()
        {
            string next = "click NextButton\nwait 2\nscreen\n";
            var lines = Run("wait 0.5\n" + next + "sounds\n" + string.Concat(Enumerable.Repeat(next, 5))
                + "click Cut the mooring rope\nwait 0.3\nscreen\nclick Cutlass\nwait 2\nscreen\n"
                + "click NextButton\nwait 0.2\nscreen\nsounds\nwait 2\nscreen\nclick NextButton\nwait 2\nscreen\nquit\n");
            Assert.Empty(Engine.Errors);
            var s = Screens(lines);

            // The first block: the harbour (its figures at the group origin) and the first track.
            Assert.Contains("NarrativeText: The fog lifts over the harbour. /", s[0]);
            Assert.Contains("background harbour at (0.00, 0.00, 0.00)", s[0]);
            Assert.Contains("figure Oswin at (0.00, -2.00, 0.00)", s[0]);
            Assert.Contains("  playing harbour_theme on MusicSourceA", lines);
            // Blocks: narration, Anna's two lines together, Bruno up to the pause, the narration after it.
            Assert.Contains("NarrativeText: Gulls circle the masts. /", s[1]);
            Assert.Contains("NarrativeText: We sail at dawn. / The tide will not wait for us. /", s[2]);
            Assert.Contains("speakers (latest first): Anna", s[2]);
            Assert.Contains("NarrativeText: Then the tide can wait for me. /", s[3]);
            Assert.Contains("speakers (latest first): Bruno, Anna", s[3]);
            Assert.Contains("NarrativeText: He pats his pockets. No boots. /", s[4]);
            // The view "pier" moved the background; the three choices came after the text.
            Assert.Contains("background harbour at (-3.00, 0.00, 0.00)", s[5]);
            Assert.Contains("button Label: Take the Red Heron out", s[5]);
            Assert.Contains("button Label: Wait for the evening tide", s[5]);
            Assert.Contains("button Label: Cut the mooring rope", s[5]);
            // The object choice opens its inventory insert with the one weapon; choosing it reads on with its name.
            Assert.Contains("button Label: Cutlass", s[6]);
            Assert.DoesNotContain("button Label: Spyglass", s[6]);
            Assert.Contains("NarrativeText: The cutlass bites through the rope. /", s[7]);
            Assert.DoesNotContain(s[7], l => l.StartsWith("button"));
            // The next block changes background under the transition cover, with the stinger into the storm.
            Assert.Contains(s[8], l => l.StartsWith("transition cover"));
            Assert.Contains("  playing storm_stinger on StingerSource", lines);
            Assert.Contains("background open_sea at (0.00, 0.00, 0.00)", s[9]);
            Assert.Contains("NarrativeText: The harbour falls behind them. /", s[9]);
            Assert.DoesNotContain(s[9], l => l.StartsWith("transition cover"));
            Assert.Contains("background open_sea at (0.00, 2.00, 0.00)", s[10]);
            Assert.Contains("NarrativeText: Storm ahead. /", s[10]);
        }

        // ------------------------------------------------------------------ GameflowManager's content blocks

        static readonly MethodInfo ProcessContentBlock = typeof(GameflowManager).GetMethod("ProcessContentBlock", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>One content block as the reader cuts it: its entries (text, speaker label or null) and its tags.</summary>
        static List<(string text, string speaker)> Block(GameflowManager reader, out TGQTagSet tags, out List<ELRIVIOChoice> choices)
        {
            var args = new object[4];
            ProcessContentBlock.Invoke(reader, args);
            tags = args[3] as TGQTagSet;
            choices = args[2] as List<ELRIVIOChoice>;
            return ((List<ELRIVIOTextContent>)args[0]).Select(c => (c.text, c.character == null ? null : (string)c.character.GetValueFromPath("attributes.label"))).ToList();
        }

        static string Label(Character c) => (string)c.GetValueFromPath("attributes.label");

        [Fact]
        public void A_content_block_keeps_a_speakers_untagged_lines_and_ends_at_a_new_speaker_tag_a_manual_pause_or_a_music_switch()
        {
            Engine.Reset();
            var reader = TgqScene.Build();

            // A music switch ends the block after its line.
            var b = Block(reader, out var tags, out _);
            Assert.Equal(new[] { ("The fog lifts over the harbour.\n", (string)null) }, b);
            Assert.Equal("harbour_theme", tags.m_musicSwitchTag);
            Assert.Equal("Harbour", tags.m_backgroundTag.name);
            // A speaker tag after a shown line holds it for the next block.
            Assert.Equal(new[] { ("Gulls circle the masts.\n", (string)null) }, Block(reader, out _, out _));
            // The speaker's untagged lines join its entry; the next speaker tag holds.
            Assert.Equal(new[] { ("We sail at dawn.\nThe tide will not wait for us.\n", "Anna") }, Block(reader, out _, out _));
            // The manual pause holds and is never shown; the next block starts after it, with no speaker.
            Assert.Equal(new[] { ("Then the tide can wait for me.\n", "Bruno") }, Block(reader, out _, out _));
            Assert.Equal(new[] { ("He pats his pockets. No boots.\n", (string)null) }, Block(reader, out _, out _));
            // A tagged line after a shown one starts the next block; its choices come with it, classified.
            b = Block(reader, out tags, out var choices);
            Assert.Equal(new[] { ("The pier creaks under their feet.\n", (string)null) }, b);
            Assert.Equal("pier", tags.m_viewTag);
            Assert.Equal(3, choices.Count);
            Assert.Equal("Anna", Label(choices[0].character));
            Assert.Equal("Wait for the evening tide", choices[1].text);
            var objectChoice = Assert.IsType<ELRIVIOObjectChoice>(choices[2]);
            Assert.Equal("Cut the mooring rope", objectChoice.text);
            Assert.Equal(new[] { "itm_cutlass" }, objectChoice.objectOptions.Select(o => o.name));
        }

        [Fact]
        public void A_choice_with_a_timing_prefix_shows_its_text_without_the_prefix()
        {
            Engine.Reset();
            var reader = TgqScene.Build();
            var story = new Story(File.ReadAllText(TgqScene.StoryPath));
            while (story.canContinue) { story.Continue(); }
            Choice choice = story.currentChoices[1];
            choice.text = "(2.5') Wait for the evening tide";

            var args = new object[] { new List<Choice> { choice }, null };
            var shown = ((List<ELRIVIOChoice>)typeof(GameflowManager).GetMethod("ExtractInkChoices", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reader, args)).Single();

            Assert.Equal(("Wait for the evening tide", 2.5f), (shown.text, shown.timeSpan));
        }

        // ------------------------------------------------------------------ InkParser

        [Fact]
        public void InkParser_reads_the_tgq_tags_the_manual_pause_and_custom_function_lines()
        {
            InkParser.ParseAllTagsTGQ(new List<string> { "background:bgd_harbour", "view:pier", "wipe", "switch_music:storm", "view:horizon" },
                out string background, out string view, out string music);
            Assert.Equal("bgd_harbour", background);
            Assert.Equal("horizon", view);
            Assert.Equal("storm", music);
            InkParser.ParseAllTagsTGQ(new List<string> { "wipe" }, out background, out view, out music);
            Assert.Null(background);
            Assert.Null(view);
            Assert.Null(music);

            Assert.True(InkParser.ParseManualPause("...\n"));
            Assert.False(InkParser.ParseManualPause("... and then\n"));
            Assert.False(InkParser.ParseManualPause("..."));

            var calls = new List<string>();
            string kept = InkParser.ParseCustomFunctions("$NewChar:anna,anna,false\nShe waves.\n$=hidden", (f, a) => calls.Add(f + "(" + string.Join(",", a ?? new string[0]) + ")"));
            Assert.Equal(new[] { "$NewChar(anna,anna,false)" }, calls);
            Assert.Equal("\nShe waves.", kept);
        }

        [Fact]
        public void InkParser_reads_object_character_conditional_and_fallback_choices()
        {
            var story = new Story(File.ReadAllText(TgqScene.StoryPath));
            while (story.canContinue) { story.Continue(); }
            Choice choice = story.currentChoices[0];

            choice.text = "OBJ:weapon,FROM 3:Cut the rope";
            Assert.True(InkParser.ParseItemChoice(choice, out string visible, out string request, out int database));
            Assert.Equal(("Cut the rope", "weapon", 3), (visible, request, database));
            choice.text = "Cut the rope";
            Assert.False(InkParser.ParseItemChoice(choice, out _, out _, out database));
            Assert.Equal(-1, database);

            var aliases = new CharacterAliases();
            Engine.Reset();
            var data = VelnetoData.Build();
            data.library.BuildFinders();
            ReferenceLibrary.SetInstance(data.library);
            var anna = (Character)data.library.InstantiateTemplate("anna");
            aliases.AddCharacter("anna", anna, false);
            choice.text = "<anna> Take the helm";
            Assert.True(InkParser.ParseCharacterChoice(choice, aliases, new EnumerableDatabase("pool"), out visible, out Character speaker, out bool skip));
            Assert.Equal((" Take the helm", anna, false), (visible, speaker, skip));
            choice.text = "Take the helm";
            Assert.False(InkParser.ParseCharacterChoice(choice, aliases, new EnumerableDatabase("pool"), out _, out speaker, out _));
            Assert.Null(speaker);

            choice.text = "CONDITIONAL:MIN=1,MAX=2:Anything else";
            Assert.True(InkParser.ParseChoiceDependentChoice(choice, out visible, out int min, out int max));
            Assert.Equal(("Anything else", 1, 2), (visible, min, max));
            choice.text = "CONDITIONAL:MAX=0:Only this";
            Assert.True(InkParser.ParseChoiceDependentChoice(choice, out visible, out min, out max));
            Assert.Equal(("Only this", 0, 0), (visible, min, max));

            choice.text = " FALLBACK Give up";
            Assert.True(InkParser.ParseFallbackChoice(choice, out visible));
            Assert.Equal(" Give up", visible);
            choice.text = "Give up";
            Assert.False(InkParser.ParseFallbackChoice(choice, out _));
        }
    }
}
