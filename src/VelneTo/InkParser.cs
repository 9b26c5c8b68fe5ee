/*
 * Static helpers that read markers out of ink story lines, tags and choices, returning what they
 * find through out parameters along with the text left for display. Line checks match exact
 * markers such as the manual pause, deal start, map action and feedback lines, while
 * ParseCustomFunctions strips function lines and hands each to a callback. Character tags are
 * resolved through CharacterAliases, or by ExtractCharacter filtering a pool of available
 * characters. Each choice parser looks for one prefix or embedded tag, and the item, companion and
 * test parsers share ParseDatabaseChoice.
 */
using System;
using System.Collections.Generic;
using Ink;
using Ink.Runtime;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VelneTo
{
    /// <summary>
    /// This class contains static functions to perform operations on ink text, such as parsing tags, dialog lines and choices.
    /// </summary>
    public static class InkParser
    {
        private const char CHARACTER_DIALOG_BEGIN_TAG = '<';
        private const char CHARACTER_DIALOG_END_TAG = '>';
        private const string MANUAL_PAUSE_CHAR = "...\n";
        private const char INLINE_CHOICE_TAG = '@';
        private const string ITEM_CHOICE_BEGIN_TAG = "OBJ:";
        private const string ITEM_CHOICE_END_TAG = ":";
        private const string OBJECT_DEPENDENT_CHOICE_TAG = "CONDITIONAL:";
        private const string OBJECT_DEPENDENT_CHOICE_END_TAG = ":";
        private const string FALLBACK_CHOICE_TAG = "FALLBACK";
        private const string COMPANION_CHOICE_TAG = "COMPANION:";
        private const string TEST_CHOICE_TAG = "TEST:";
        private const string DATABASEID_TAG = "FROM";
        private const string CUSTOMFUNCTIONS_TAG = "$";
        private const string CUSTOMFUNCTIONSRESULT_TAG = "$=";
        private const string RUNE_CHOICE_TAG = "OWL ";
        private const string RUNE_DROP_TAG = "DROP";
        private const string RUNE_GRAB_TAG = "GRAB";
        private const string TAG_WIPE = "wipe";
        private const string TAG_WIPECHAR = "wipechar";
        private const string TAG_WAIT = "wait";
        private const string TAG_TRANSITION = "transition";
        private const string TAG_BACKGROUND = "background";
        private const string TAG_VIEW = "view";
        private const string TAG_FOCUS = "focus";
        private const string TAG_EMOTE = "emote";
        private const string TAG_MUSIC = "music";
        private const string TAG_MUSIC_OFF = "off";
        private const string TAG_MUSIC_NOLOOP = "noloop";
        private const string TAG_MUSIC_SWITCH = "switch_music";
        private const string TAG_STOWMAP = "stow_map";
        private const string TAG_HIDEMAP = "hide_map";
        private const string TAG_SHOWMAP = "show_map";
        private const string TAG_PANORAMA = "panorama";
        private const string TAG_DELETELOCATION = "delete_location";
        private const string TAG_END = "end";
        private const string TAG_CAPSULE = "capsule";
        private const string TAG_HIDECAPSULE = "hide_capsule";
        private const string TAG_SHOWCAPSULE = "show_capsule";
        private const string TAG_CAPSULE_INSERT_SHOW = "capsule_insert";
        private const string TAG_CAPSULE_INSERT_HIDE = "capsule_insert_hide";
        private const string EMOTE_SHOW = "show";
        private const string EMOTE_HIDE = "hide";
        private const string EMOTE_SURPRISE = "surprised";
        private const string EMOTE_SUSPICIOUS = "suspicious";
        private const string EMOTE_EMBARASSED = "embarassed";
        private const string EMOTE_IDLE = "idle";
        private const string EMOTE_LAUGH = "laugh";
        private const string EMOTE_SPIN = "spin";
        private const string EMOTE_SMILE = "smile";
        private const string EMOTE_INSIDE = "inside";
        private const string EMOTE_OUTSIDE = "outside";
        private const string DEAL_START = "<DEAL>";
        private const char DEAL_PARAMETER_SEPARATOR = ':';
        private const char DEAL_MODIFIER_SEPARATOR = ',';
        private const string DEAL_SELLER = "dealer";
        private const string DEAL_SELLS = "sells";
        private const string DEAL_BUYS = "buys";
        private const string DEAL_BALANCE = "balance";
        private const string DEAL_MAXBUY = "maxBuy";
        private const string DEAL_MAXSELL = "maxSell";
        private const string MAPACTION_START = "<MAP>";
        private const string FEEDBACK = "<FEEDBACK:";

        /// <summary>
        /// Matches only the exact string of three dots plus a newline; "..." without the newline,
        /// or with surrounding spaces, is not a pause.
        /// </summary>
        public static bool ParseManualPause(string _text)
        {
            return _text == MANUAL_PAUSE_CHAR;
        }

        /// <summary>
        /// Keeps the value after the first ':' for background, view and switch_music tags. If a
        /// kind repeats, the last one wins, and a kind that never appears stays null. Unrecognised
        /// tags are ignored, but a recognised tag must carry a ':' because part [1] is read
        /// directly.
        /// </summary>
        public static void ParseAllTagsTGQ(List<string> _tags, out string _backgroundChange, out string _viewName, out string _musicSwitch)
        {
            _backgroundChange = null;
            _viewName = null;
            _musicSwitch = null;
            for (int i = 0; i < _tags.Count; i++)
            {
                string[] tagParts = _tags[i].Split(':');
                switch (tagParts[0])
                {
                    case TAG_BACKGROUND:
                        _backgroundChange = tagParts[1];
                        break;
                    case TAG_VIEW:
                        _viewName = tagParts[1];
                        break;
                    case TAG_MUSIC_SWITCH:
                        _musicSwitch = tagParts[1];
                        break;
                }
            }
        }

        /// <summary>
        /// Removes function-call lines from the text, invokes the callback for each in order, and
        /// returns the other lines rejoined with newlines. "$give:sword,2" gives callback("$give",
        /// ["sword", "2"]); without a ':' the arguments are null. Lines "Hi", "$give:sword,2",
        /// "Bye" come back as "Hi" and "Bye" on two lines.
        /// </summary>
        public static string ParseCustomFunctions(string _text, Action<string, string[]> _functionCallback)
        {
            string[] lines = _text.Split('\n');
            string remainingText = string.Empty;
            for (int i = 0; i < lines.Length; i++)
            {
                // This test runs before the plain "$" test because result lines also start with
                // "$". These lines are dropped: they are neither called nor kept.
                if (lines[i].StartsWith(CUSTOMFUNCTIONSRESULT_TAG))
                {
                    continue;
                }
                if (lines[i].StartsWith(CUSTOMFUNCTIONS_TAG))
                {
                    string[] call = lines[i].Split(':');
                    string[] arguments = null;
                    if (call.Length > 1)
                    {
                        arguments = call[1].Split(',');
                    }
                    _functionCallback(call[0], arguments);
                }
                else
                {
                    remainingText = remainingText + (i > 0 ? "\n" : string.Empty) + lines[i];
                }
            }
            return remainingText;
        }

        /// <summary>
        /// The line is trimmed, here and in ParseMapAction, so the marker may be padded with
        /// whitespace but must otherwise stand alone.
        /// </summary>
        public static bool ParseDealStart(string _text)
        {
            return _text.Trim() == DEAL_START;
        }

        public static bool ParseMapAction(string _text)
        {
            return _text.Trim() == MAPACTION_START;
        }

        /// <summary>
        /// The line must begin with the prefix, with no leading whitespace. "&lt;FEEDBACK:
        /// gold&gt;" yields "gold": every trailing '&gt;' is trimmed, then the spaces.
        /// </summary>
        public static bool ParseFeedback(string _text, out string _variable)
        {
            if (_text.StartsWith(FEEDBACK))
            {
                _variable = _text.Substring(FEEDBACK.Length).TrimEnd('>').Trim();
                return true;
            }
            _variable = null;
            return false;
        }

        /// <summary>
        /// Cuts out the span from the first '&lt;' through the first '&gt;' and keeps the text on
        /// both sides, so "Hi &lt;Ana&gt; there" becomes "Hi  there". Text with no '&lt;' or no
        /// '&gt;' comes back unchanged.
        /// </summary>
        public static string RemoveCharacterTag(string text)
        {
            int start = text.IndexOf(CHARACTER_DIALOG_BEGIN_TAG);
            if (start >= 0)
            {
                int end = text.IndexOf(CHARACTER_DIALOG_END_TAG) + 1;
                if (end > 0)
                {
                    return text.Remove(start, end - start);
                }
            }
            return text;
        }

        /// <summary>
        /// Unlike RemoveCharacterTag, this needs the '&lt;' as the very first character. The alias
        /// is everything up to the first '&gt;', so "&lt;Ana=!&gt;Hello" gives "Ana=!".
        /// </summary>
        public static bool ParseCharacterDialog(string _text, out string _alias)
        {
            if (_text.Length > 0
                && _text[0] == CHARACTER_DIALOG_BEGIN_TAG)
            {
                var endIndex = _text.IndexOf(CHARACTER_DIALOG_END_TAG, 1);
                _alias = _text.Substring(1, endIndex - 1);
                return true;
            }
            else
            {
                _alias = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever the text opens with a character tag, even if no character results;
        /// _character and _skipLine carry the outcome. An alias containing '=' is split into a name
        /// to register and a request for ExtractCharacter; a plain alias is looked up directly.
        /// </summary>
        public static bool ParseAndExtractCharacter(string _text, CharacterAliases _characterAliases, EnumerableDatabase _characterPool, out Character _character, out bool _skipLine)
        {
            _skipLine = false;
            if (ParseCharacterDialog(_text, out string alias))
            {
                // "guard=!" gives ["guard", "!"]. An empty left side, as in "=!", picks a
                // character without registering it. If more '=' follow, only parts[1] is used as
                // the request.
                string[] parts = alias.Split('=');
                if (parts.Length > 1)
                {
                    _character = ExtractCharacter(parts[1], _characterAliases, _characterPool, out _skipLine);
                    if (parts[0].Length > 0)
                    {
                        _characterAliases.AddCharacter(parts[0], _character, true);
                    }
                }
                else
                {
                    _character = _characterAliases.GetCharacter(alias);
                    // If the looked-up character's attributes.available is false, the character is
                    // still returned, but the caller is told to skip the line. The attribute must
                    // hold a bool for the cast.
                    if (_character != null && !(bool)_character.GetValueFromPath("attributes.available"))
                    {
                        _skipLine = true;
                    }
                }
                return true;
            }
            _character = null;
            return false;
        }

        /// <summary>
        /// The request's comma-separated filters apply in order to the available characters.
        /// "not:X" removes alias X. "!" or "!:n" removes the first n last speakers, 1 by default.
        /// "nochoice" or "nochoice:n" removes the first n choice speakers, 100 by default. "?"
        /// allows a null result. Any other entry, such as "Ana/Bo", keeps only the first listed
        /// alias still among the candidates, or none.
        /// </summary>
        private static Character ExtractCharacter(string _request, CharacterAliases _characterAliases, EnumerableDatabase _characterPool, out bool _skipLine)
        {
            string[] parameters = _request.Split(',');
            // An empty request splits to one empty entry, so the default is used instead: exclude
            // recent choice speakers and the last speaker.
            if (_request.Length == 0) parameters = new string[] { "nochoice", "!" };
            bool canBeNull = false;
            _skipLine = false;

            List<DataElement> baseList = _characterPool.GetContent();
            List<Character> preforkCharacters = new List<Character>();
            List<Character> postforkCharacters = new List<Character>();

            //Checking every character before we apply forks
            if (baseList != null)
            {
                for (int i = 0; i < baseList.Count; i++)
                {
                    Character character = baseList[i] as Character;
                    if ((bool)character.GetValueFromPath("attributes.available"))
                    {
                        preforkCharacters.Add(character);
                    }
                }
            }

            //Going backwards in the parameter list until a valid character comes out
            int p = parameters.Length;
            // Each pass reapplies the first p filters to a fresh copy of the candidates. If
            // nothing survives and no '?' was seen, the last filter is dropped and the pass
            // repeats, ending after a one-filter pass. For "Ana/Bo,!" with Ana last to speak, the
            // full pass empties the list, and the retry with "Ana/Bo" alone yields Ana.
            do
            {
                postforkCharacters = new List<Character>(preforkCharacters);
                for (int k = 0; k < p; k++)
                {
                    string[] subparams = parameters[k].Split(':');
                    switch (subparams[0])
                    {
                        case "not":
                            Character excluded = _characterAliases.GetCharacter(subparams[1].Trim());
                            postforkCharacters.Remove(excluded);
                            break;
                        case "!":
                            int lastSpeakerScope = 1;
                            if (subparams.Length >= 2) lastSpeakerScope = int.Parse(subparams[1].Trim());
                            for (int a = 0; a < lastSpeakerScope && a < _characterAliases.LastSpeakers.Count; a++)
                            {
                                postforkCharacters.Remove(_characterAliases.LastSpeakers[a]);
                            }
                            break;
                        case "?":
                            // Once set, this ends the retry loop after the current pass, so a
                            // request containing '?' is tried only in full.
                            canBeNull = true;
                            break;
                        case "nochoice":
                            int choicescope = subparams.Length >= 2 ? int.Parse(subparams[1].Trim()) : 100;
                            for (int a = 0; a < choicescope && a < _characterAliases.ChoiceSpeakers.Count; a++)
                            {
                                postforkCharacters.Remove(_characterAliases.ChoiceSpeakers[a]);
                            }
                            break;
                        default:
                            string[] namesToCheck = subparams[0].Split('/');
                            Character found = null;
                            foreach (string nameToCheck in namesToCheck)
                            {
                                Character candidate = _characterAliases.GetCharacter(nameToCheck);
                                if (candidate != null && postforkCharacters.Contains(candidate))
                                {
                                    found = candidate;
                                    break;
                                }
                            }
                            // A naming filter replaces the whole candidate list, so any later
                            // filter can only remove that single character.
                            postforkCharacters.Clear();
                            if (found != null)
                            {
                                postforkCharacters.Add(found);
                            }
                            break;
                    }
                }
                p--;
            }
            while (p > 0 && postforkCharacters.Count == 0 && !canBeNull);

            // If no prefix of filters leaves anyone, the pick falls back to any available
            // character. If '?' was given, the line is skipped instead and null is returned.
            if (postforkCharacters.Count > 0)
            {
                return postforkCharacters.ToArray().GetRandom(Toolkit.GetRandomIterator());
            }
            else
            {
                if (!canBeNull)
                {
                    return preforkCharacters.ToArray().GetRandom(Toolkit.GetRandomIterator());
                }
                _skipLine = true;
                return null;
            }
        }

        public static bool ParseTimeInfo(string _text, out float _timeSpan, out string _visibleText)
        {
            // Only text starting with "(" and containing "')" is timed. "(1.5')" gives 1.5
            // seconds. The visible text is what follows the timing prefix.
            if (_text.StartsWith("("))
            {
                int endIndex = _text.IndexOf("')");
                // The "')" must come after the '(' and the text between must parse. "(1.5')" has
                // endIndex 4, and Substring(1, 3) is "1.5".
                if (endIndex > 0 && float.TryParse(_text.Substring(1, endIndex - 1), out _timeSpan))
                {
                    // Skips the two characters "')" and any leading spaces, so "(2')  Hi" leaves
                    // "Hi".
                    _visibleText = _text.Substring(endIndex + 2).TrimStart();
                    return true;
                }
            }
            _timeSpan = 0f;
            _visibleText = _text;
            return false;
        }

        public static bool ParseInlineChoice(Ink.Runtime.Choice _choice, out string _visibleText)
        {
            _visibleText = string.Empty;

            // The choice text must be non-empty. TrimStart drops every leading '@', so "@@Go"
            // gives "Go".
            if (_choice.text[0] == INLINE_CHOICE_TAG)
            {
                _visibleText = _choice.text.TrimStart(INLINE_CHOICE_TAG);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the begin tag anywhere in the choice and the next end tag after it, then splits
        /// the content between them on ','. An entry starting exactly with "FROM" sets the database
        /// number, which stays -1 if none is given. Any other entry becomes the request, and the
        /// last such entry wins. The tag, content and end tag are removed from the visible text
        /// without trimming.
        /// </summary>
        private static bool ParseDatabaseChoice(Ink.Runtime.Choice _choice, string _beginTag, string _endTag, out string _visibleText, out string _request, out int _specifyDatabase)
        {
            try
            {
                _specifyDatabase = -1;

                _visibleText = string.Empty;
                _request = string.Empty;

                int tagIndex = _choice.text.IndexOf(_beginTag);
                if (tagIndex >= 0)
                {
                    // "Give OBJ:sword,FROM 2: away" gives tagLength 16 and content "sword,FROM 2".
                    // The request is "sword", the database is 2, and the visible text is "Give
                    // away".
                    int tagLength = _choice.text.IndexOf(_endTag, tagIndex + _beginTag.Length) - tagIndex;
                    string[] reqs = _choice.text.Substring(tagIndex + _beginTag.Length, tagLength - _beginTag.Length).Split(',');

                    for (int i = 0; i < reqs.Length; i++)
                    {
                        if (reqs[i].StartsWith(DATABASEID_TAG))
                        {
                            _specifyDatabase = int.Parse(reqs[i].Remove(0, DATABASEID_TAG.Length).Trim());

                        }
                        else
                        {
                            _request = reqs[i];
                        }
                    }
                    _visibleText = _choice.text.Remove(tagIndex, tagLength + _endTag.Length);
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                // Any failure above surfaces here, quoting the tag and the choice text. Examples
                // are a missing end tag, which makes the length negative, and a non-numeric FROM
                // value.
                throw new Exception("Couldn't parse choice of type :" + _beginTag + " with content : " + _choice.text);
            }
        }

        public static bool ParseItemChoice(Ink.Runtime.Choice _choice, out string _visibleText, out string _request, out int _specifyDatabase)
        {
            return ParseDatabaseChoice(_choice, ITEM_CHOICE_BEGIN_TAG, ITEM_CHOICE_END_TAG, out _visibleText, out _request, out _specifyDatabase);
        }

        public static bool ParseCompanionChoice(Ink.Runtime.Choice _choice, out string _visibleText, out string _request, out int _specifyDatabase)
        {
            return ParseDatabaseChoice(_choice, COMPANION_CHOICE_TAG, ":", out _visibleText, out _request, out _specifyDatabase);
        }

        public static bool ParseTestChoice(Ink.Runtime.Choice _choice, out string _visibleText, out string _request)
        {
            int unusedInt;
            return ParseDatabaseChoice(_choice, TEST_CHOICE_TAG, ":", out _visibleText, out _request, out unusedInt);
        }

        public static bool ParseCharacterChoice(Ink.Runtime.Choice _choice, CharacterAliases _characterAliases, EnumerableDatabase _characterPool, out string _visibleText, out Character _character, out bool _skipLine)
        {
            // Parsing uses the trimmed text, so spaces before the '<' are allowed. The tag is
            // removed from the untrimmed text, in the same way whether or not a tag was found.
            if (ParseAndExtractCharacter(_choice.text.Trim(), _characterAliases, _characterPool, out _character, out _skipLine))
            {
                _visibleText = RemoveCharacterTag(_choice.text);
                return true;
            }

            _visibleText = RemoveCharacterTag(_choice.text);
            return false;
        }

        /// <summary>
        /// Reads "CONDITIONAL:MIN=a,MAX=b:" from anywhere in the choice; min defaults to 0 and max
        /// to 1000. Keys must match exactly, so " MAX=3" and unknown keys are ignored.
        /// "CONDITIONAL:MIN=2:Ask" gives min 2, max 1000 and visible text "Ask".
        /// </summary>
        public static bool ParseChoiceDependentChoice(Ink.Runtime.Choice _choice, out string _visibleText, out int _minChoiceCount, out int _maxChoiceCount)
        {
            try
            {
                _visibleText = string.Empty;
                _minChoiceCount = 0;
                _maxChoiceCount = 1000;
                int tagIndex = _choice.text.IndexOf(OBJECT_DEPENDENT_CHOICE_TAG);
                if (tagIndex >= 0)
                {
                    int tagLength = _choice.text.IndexOf(OBJECT_DEPENDENT_CHOICE_END_TAG, tagIndex + OBJECT_DEPENDENT_CHOICE_TAG.Length) - tagIndex;
                    string[] reqs = _choice.text.Substring(tagIndex + OBJECT_DEPENDENT_CHOICE_TAG.Length, tagLength - OBJECT_DEPENDENT_CHOICE_TAG.Length).Split(',');

                    foreach (string s in reqs)
                    {
                        string[] subparams = s.Split('=');
                        switch (subparams[0])
                        {
                            case "MIN":
                                _minChoiceCount = int.Parse(subparams[1]);
                                break;
                            case "MAX":
                                _maxChoiceCount = int.Parse(subparams[1]);
                                break;
                        }
                    }

                    _visibleText = _choice.text.Remove(tagIndex, tagLength + OBJECT_DEPENDENT_CHOICE_END_TAG.Length);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                throw new Exception("Couldn't parse object-dependent choice : " + _choice.text);
            }
        }

        public static bool ParseFallbackChoice(Ink.Runtime.Choice _choice, out string _visibleText)
        {
            // The remainder is taken from the trimmed text and is not trimmed again, so "
            // FALLBACK Leave" gives " Leave". A non-fallback choice returns its untrimmed text.
            if (_choice.text.Trim().StartsWith(FALLBACK_CHOICE_TAG))
            {
                _visibleText = _choice.text.Trim().Substring(FALLBACK_CHOICE_TAG.Length);
                return true;
            }
            _visibleText = _choice.text;
            return false;
        }

        /// <summary>
        /// The choice must start exactly with "OWL ". "OWL DROP fire" gives rune "fire" and a null
        /// word. "OWL GRAB fire=flame" gives rune "fire" and word "flame". Any other action after
        /// the prefix still returns true, with an empty rune name.
        /// </summary>
        public static bool ParseRuneChoice(Ink.Runtime.Choice _choice, out string _runeName, out string _grabbedWord)
        {
            try
            {
                _runeName = string.Empty;
                _grabbedWord = null;
                if (_choice.text.StartsWith(RUNE_CHOICE_TAG))
                {
                    string runeAction = _choice.text.Substring(RUNE_CHOICE_TAG.Length);
                    if (runeAction.StartsWith(RUNE_DROP_TAG))
                    {
                        _runeName = runeAction.Substring(RUNE_DROP_TAG.Length).Trim();
                        return true;
                    }
                    if (runeAction.StartsWith(RUNE_GRAB_TAG))
                    {
                        string[] grabParts = runeAction.Substring(RUNE_GRAB_TAG.Length).Split('=');
                        _runeName = grabParts[0].Trim();
                        // A grab without '=' has no second part, and the resulting error is
                        // rethrown below as a wrong rune choice.
                        _grabbedWord = grabParts[1].Trim();
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Wrong rune choice : " + _choice.text);
            }
            return false;
        }
    }
}
