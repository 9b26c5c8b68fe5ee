/*
 * Runs an Ink story one player step at a time. Each PlayerAction reads story lines until a hold
 * condition stops it, then turns their tags into background, view and music tasks, their lines
 * into character reaction and text display tasks, and their choices into a choice UI task. WaitFor
 * links these tasks so scene work runs before dialogue, and dialogue runs before choices. They are
 * grouped into a scene MasterTask and a per-step MasterTask, and each step waits on the previous
 * one in the TaskManager. Picking a choice goes back through ChooseCallback, which advances the
 * story and calls PlayerAction again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Ink.Runtime;
using TMPro;
using Swing;

namespace VelneTo
{
    public class GameflowManager : MonoBehaviour
    {
        #region DECLARATIONS
        [Header("References")]
        public TextAsset inkJSONAsset = null;
        public InkFunctionLibrary inkFunctionLibrary = null;
        public ReferenceLibrary referenceLibrary = null;
        public TaskManager taskManager = null;

        public GenericDebugger debugger = null;

        public TextDisplayer textDisplayer = null;
        public CharDisplayer charDisplayer = null;
        public SceneDisplayer sceneDisplayer = null;
        public MusicPlayer musicPlayer = null;

        /// <summary>
        /// companions is passed to character tag parsing and to background changes. inventory is
        /// the default database searched by object choices.
        /// </summary>
        public EnumerableDatabase companions = new EnumerableDatabase("companions", null);
        public EnumerableDatabase inventory = new EnumerableDatabase("inventory", null);

        private const string inkTimeVariable = "G_TIME_ELAPSED";
        /// <summary>
        /// Ink variable names that ChooseObjectCallback writes when an object is picked: the
        /// object's id, its label, and 1 or 0 for whether it came from the inappropriate list.
        /// </summary>
        private const string INKVAR_CHOICE_OBJECT =   "CHOICE_OBJECT";
        private const string INKVAR_CHOICE_NAME =     "CHOICE_NAME";
        private const string INKVAR_CHOICE_INAPPROPRIATE =    "CHOICE_INAPPROPRIATE";

        [ReadOnly]
        public CharacterAliases characterAliases = null;

        [Header("Gameplay")]
        public float timeMultiplier = 0.0f;

        [Header("Debug")]
        public bool debugInput = false;

        protected Story story = null;

        /// <summary>
        /// TRUE WHILE ANY CONTENT HAS NOT BEEN DISPLAYED YET
        /// </summary>
        protected bool m_hasContentLeft = true;

        /// <summary>
        /// TRUE WHILE CHOICES/QUESTIONS CAN BE ADDRESSED
        /// </summary>
        protected bool m_hasChoicesLeft = false;

        /// <summary>
        /// Ends the current content block when set. It is reset at the start of each block and
        /// checked after every hold evaluation.
        /// </summary>
        private bool m_hold = false;
        /// <summary>
        /// Becomes true once a non-blank line has been collected in the current block. The pause,
        /// speaker-change and action-tag holds only apply after this, so they close a block that
        /// already has content instead of leaving it empty.
        /// </summary>
        private bool m_displayedSomething = false;
        private bool debugStoryState = true;

        /// <summary>
        /// Master task of the most recent step. PlayerAction drops input while it is unfinished,
        /// and each new step's master task waits on it.
        /// </summary>
        private Task m_lastGamestepTask = null;
        private Task m_lastTextDisplayTask = null;
        private Task m_lastUITask = null;

        /// <summary>
        /// Choice picked most recently. The next block compares its first line against this
        /// choice's text to find the choice consequence. It is cleared on a match or when a new
        /// ordinary text entry starts.
        /// </summary>
        private ELRIVIOChoice m_chosenChoice = null;
        /// <summary>
        /// Speaker whose tagged line ended the previous block. That line is read again at the start
        /// of the next block, which takes this speaker and clears the field.
        /// </summary>
        private Character m_holdedCharacter = null;

        /// <summary>
        /// Tasks that make up the current step's master task. m_newSceneDisplaySubtasks gathers the
        /// background, transition, view and music tasks that are later wrapped into one scene
        /// MasterTask.
        /// </summary>
        private List<Task> m_newTurnTasks = new List<Task>();
        private List<Task> m_newSceneDisplaySubtasks = new List<Task>();

        /// <summary>
        /// Set in ProcessBackgroundTag when a background change is created. The post-transition
        /// gates character reactions and view changes.
        /// </summary>
        private TransitionTask m_transitionPreTask = null;
        private TransitionTask m_transitionPostTask = null;
        
        private Task               m_newCharReactTask;
        private Task               m_newTextDisplayTask;
        private Task               m_newChoiceConsequenceTask;
        private Task               m_newSceneDisplayTask;
        private Task               m_newBackgroundChangeTask;
        

        /// <summary>
        /// Handed to the music player. When it is invoked with a duration, it sets that duration on
        /// the pre-transition task and unlocks it.
        /// </summary>
        private Action<float> m_onGetMusicSwitchDuration;

        #endregion

        #region INITIALIZATION
        private void Awake()
        {
            Toolkit.InitXXHash(0);
        }

        /// <summary>
        /// Publishes the reference library as the shared instance and builds its finders before
        /// anything looks up backgrounds. It then routes choice UI tasks raised by the text
        /// displayer to the task manager through ChoiceUICallback.
        /// </summary>
        protected virtual void Init()
        {
            ReferenceLibrary.SetInstance(referenceLibrary);
            referenceLibrary.BuildFinders();
            
            textDisplayer.onUITaskCallback += ChoiceUICallback;
        }

        /// <summary>
        /// Builds the runtime story from the compiled Ink JSON and gives it to the debugger, whose
        /// overlay draws only after this. PlayerAction needs story to be set by this call.
        /// </summary>
        protected void StartStory()
        {
            // Create the story instance
            story = new Story (inkJSONAsset.text);
            debugger.Init(story);
        }

        #endregion

        #region PLAYER INPUT

        public virtual void PlayerAction()
        {
            // Steps are serialized: input that arrives while the previous step's master task is
            // still running is dropped, not queued.
            if (m_lastGamestepTask != null && !m_lastGamestepTask.Finished)
            {
                return;
            }

            // The per-step task lists and task slots start empty, so no dependency built for the
            // previous step is wired into this one.
            m_newTurnTasks = new List<Task>();
            m_newSceneDisplaySubtasks = new List<Task>();

            m_newCharReactTask = null;
            m_newTextDisplayTask = null;
            m_newChoiceConsequenceTask = null;
            m_newSceneDisplayTask = null;
            m_newBackgroundChangeTask = null;

            List<ELRIVIOChoice> choices;
            List<ELRIVIOTextContent> textContents;
            ELRIVIOTextContent choiceConsequence = null;
            ELRIVIOTagSet tags;

            // Filled by ProcessBackgroundTag and used to size the music switch. Both stay 0 when
            // there is no background change.
            float textClearDuration = 0.0f;
            float charClearDuration = 0.0f;

            ProcessContentBlock(out textContents, out choiceConsequence, out choices, out tags);

            // Tags are acted on only when ExtractTags produced a TGQTagSet. The background goes
            // first because the view and music handlers wire their dependencies against
            // m_newBackgroundChangeTask and use its clear durations.
            var tgTags = tags as TGQTagSet;
            if (tgTags != null)
            {
                if (tgTags.m_backgroundTag != null)
                {
                    ProcessBackgroundTag(tgTags.m_backgroundTag, out charClearDuration, out textClearDuration);
                }

                if (tgTags.m_viewTag != null)
                {
                    ProcessViewTag(tgTags.m_viewTag);
                }

                if (tgTags.m_musicSwitchTag != null)
                {
                    ProcessMusicSwitchTag(tgTags.m_musicSwitchTag, textClearDuration, charClearDuration);
                }
            }

            // Text is processed before choices, so ProcessChoices can make the choice UI wait on
            // the text, reaction and consequence tasks created here.
            if (textContents.Count > 0 || choiceConsequence != null)
            {
                ProcessTextContent(textContents, choiceConsequence);
            }

            if (choices != null && choices.Count > 0)
            {
                ProcessChoices(choices);
            }

            // Scene grouping runs after the text tasks exist so they can be made to wait on it.
            // The step master task is built last, from everything collected.
            ManageNewSceneTask();
            ManageMasterTask();
        }

        /// <summary>
        /// Collects one display block from the story. Each pass takes the current line and its
        /// tags, applies the hold checks, runs custom functions in the text, stores the text, reads
        /// tags and choices, and then advances. An untagged line whose speaker matches the last
        /// entry is appended to it. For example, a line tagged with speaker A followed by two
        /// untagged lines yields one entry for A holding all three texts, while a later tagged line
        /// ends the block. The loop stops on a hold or when the story cannot continue.
        /// </summary>
        private void ProcessContentBlock(out List<ELRIVIOTextContent> _textContents, out ELRIVIOTextContent _choiceConsequence, out List<ELRIVIOChoice> _choices, out ELRIVIOTagSet _tagSet)
        {
            _textContents = new List<ELRIVIOTextContent>();
            _choiceConsequence = null;
            _choices = null;
            _tagSet = null;

            m_hold = false;
            m_displayedSomething = false;
            bool isChoiceConsequence = false;
            Character holdedCharacter = null;

            while (!this.m_hold && (m_hasContentLeft || m_hasChoicesLeft))
            {
                // When only choices remain, the line's text is treated as empty.
                string text = m_hasContentLeft ? story.currentText : string.Empty;
                if (debugInput)
                    Debug.Log(text);
                
                List<string> tags = story.currentTags;
                List<Ink.Runtime.Choice> choices = story.currentChoices;

                // Breaking here skips TryContinue, so the story stays on this line and it is read
                // again at the start of the next block.
                EvaluateManualPauseHold(ref text);
                if (m_hold) break;

                EvaluateCharacterTagsHold(ref text, ref holdedCharacter, out isChoiceConsequence);
                if (m_hold) break;

                EvaluateActionTagsHold(tags);
                if (m_hold) break;

                // Custom function calls embedded in the line run through the function library as
                // the line is read, and the returned text is what gets stored.
                text = InkParser.ParseCustomFunctions(text, (funcName, args) =>
                {
                    inkFunctionLibrary.RunCustomFunction(funcName, args);
                });


                // Whitespace-only lines are neither stored nor counted as displayed content.
                if (m_hasContentLeft && text != null && text.Trim().Length > 0)
                {
                    m_displayedSomething = true;

                    if (isChoiceConsequence)
                    {
                        _choiceConsequence = new ELRIVIOTextContent(text, holdedCharacter);
                    }
                    else
                    {
                        // A different speaker starts a new entry. m_chosenChoice is cleared here
                        // so later lines are not matched as the choice's consequence.
                        if (_textContents.Count == 0 || _textContents[_textContents.Count - 1].character != holdedCharacter)
                        {
                            _textContents.Add(new ELRIVIOTextContent(text, holdedCharacter));
                            m_chosenChoice = null;
                        }
                        else
                        {
                            _textContents[_textContents.Count - 1].text += text;
                        }
                    }
                }

                // Each tagged line replaces _tagSet, so the block returns the set from its latest
                // tagged line.
                if (tags.Count > 0)
                {
                    _tagSet = ExtractTags(tags);
                }

                if (choices.Count > 0)
                {
                    Ink.Runtime.Choice _fallback;

                    // When the choices contain a fallback and none is visible, the fallback is
                    // chosen right away, so the following TryContinue follows that branch.
                    _choices = ExtractInkChoices(choices, out _fallback);

                    if (_fallback != null)
                    {
                        story.ChooseChoiceIndex (_fallback.index);
                    }

                    m_hasChoicesLeft = false;
                }
                else
                {
                    m_hasChoicesLeft = false;
                }

                // Advancing consumes the line just processed. When the story cannot continue, the
                // check below ends the block.
                if (TryContinue())
                {
                    m_hasContentLeft = true;
                }
                else
                {                    
                    m_hasContentLeft = false;
                }
                
                m_hold = m_hold || !m_hasContentLeft;
            }
        }

        /// <summary>
        /// A manual pause marker never shows any text. Before anything is displayed it is simply
        /// passed over. After that, the story is advanced past the marker and the block ends, so
        /// the next step starts after the pause.
        /// </summary>
        private void EvaluateManualPauseHold(ref string _text)
        {
            if (InkParser.ParseManualPause(_text))
            {
                _text = string.Empty;
                if (m_displayedSomething)
                {
                    TryContinue();
                    m_hold = true;
                    return;
                }
            }
        }
        /// <summary>
        /// Decides who speaks the line. If a choice was just picked, the line without its character
        /// tag is compared with up to the first three characters of the choice text. For the choice
        /// "Hello there", a line starting with "Hel" becomes the consequence, spoken by the
        /// choice's character. Otherwise a speaker tag sets the speaker; once content is displayed,
        /// the speaker is parked in m_holdedCharacter and the block holds. A tag marking a choice
        /// character blanks the line.
        /// </summary>
        private void EvaluateCharacterTagsHold(ref string _text, ref Character _speakingCharacter, out bool _isChoiceConsequence)
        {
            _isChoiceConsequence = false;
            if (m_chosenChoice != null)
            {
                string cleanText = InkParser.RemoveCharacterTag(_text).Trim();
                // Math.Min keeps Substring within range for choice texts shorter than three
                // characters.
                if (cleanText.StartsWith(m_chosenChoice.text.Substring(0, Math.Min(3, m_chosenChoice.text.Length))))
                {
                    _text = cleanText;

                    _speakingCharacter = m_chosenChoice.character;

                    m_chosenChoice = null;
                    _isChoiceConsequence = true;
                }
            }

            Character character;
            bool choiceCharacter;

            // Tag parsing is skipped while a parked speaker is waiting or when the line was
            // already taken as a consequence.
            if (m_holdedCharacter == null 
                && !_isChoiceConsequence 
                && InkParser.ParseAndExtractCharacter(_text, characterAliases, companions, out character, out choiceCharacter))
            {
                if (!choiceCharacter)
                {
                    _text = InkParser.RemoveCharacterTag(_text);
                    _speakingCharacter = character;
                    if (m_displayedSomething)
                    {
                        m_holdedCharacter = _speakingCharacter;
                        m_hold = true;
                    }
                    else
                    {
                        // The speaker is registered here only when accepted within this block. A
                        // parked speaker is registered when its line is read again.
                        characterAliases.RegisterCharacterDialog(character);
                    }
                }
                else
                {
                    _text = string.Empty;
                }
                return;
            }
            else if (m_holdedCharacter != null)
            {
                // This is the second read of the line that caused a speaker hold: reuse the stored
                // speaker, strip the tag and free the slot.
                _speakingCharacter = m_holdedCharacter;
                m_holdedCharacter = null;
                _text = InkParser.RemoveCharacterTag(_text);
                characterAliases.RegisterCharacterDialog(_speakingCharacter);
            }           
        }

        /// <summary>
        /// Any tag on a line after displayed content ends the block without consuming the line, so
        /// those tags are handled at the start of the next step.
        /// </summary>
        private void EvaluateActionTagsHold(List<string> _tags)
        {
            if (_tags.Count > 0 && m_displayedSomething)
            {
                m_hold = true;
                return;
            }
        }

        /// <summary>
        /// Parses the tags into a background asset, a view and a music switch. The background asset
        /// name is resolved through the reference library. A music switch ends the block after the
        /// current line.
        /// </summary>
        protected virtual ELRIVIOTagSet ExtractTags(List<string> _tags)
        {
            TGQTagSet tagSet = new TGQTagSet();

            string _bgAsset;
            InkParser.ParseAllTagsTGQ(_tags, out _bgAsset, out tagSet.m_viewTag, out tagSet.m_musicSwitchTag);

            if (_bgAsset != null)
            {
                tagSet.m_backgroundTag = referenceLibrary.GetBackground(_bgAsset);    
            }

            if (tagSet.m_musicSwitchTag != null)
            {
                m_hold = true;
            }

            return tagSet;
        }
        
        /// <summary>
        /// Builds a background change and the tasks around it. The change waits for the character
        /// clear, the text clear and the pre-transition, and the post-transition waits for the
        /// change. When ChangeBackground returns null, nothing is built and both durations stay 0.
        /// </summary>
        private void ProcessBackgroundTag(Background _backgroundTag, out float charClearDuration, out float textClearDuration)
        {
            charClearDuration = 0.0f;
            textClearDuration = 0.0f;

            m_newBackgroundChangeTask = sceneDisplayer.ChangeBackground(_backgroundTag, companions);

            if (m_newBackgroundChangeTask != null)
            {

                Task _charClearTask = null;
                Task _textClearTask = null;
                
                Transition newTransition = null;

                _charClearTask = charDisplayer.CharClear(out charClearDuration);
                if (_charClearTask != null)
                {
                    m_newBackgroundChangeTask.WaitFor(_charClearTask);
                }

                _textClearTask = textDisplayer.Clear(out textClearDuration);
                if (_textClearTask != null)
                {
                    m_newBackgroundChangeTask.WaitFor(_textClearTask);
                }

                // A background without its own transition falls back to Transition.Default().
                newTransition = _backgroundTag.GetDefaultTransition();

                if (newTransition == null)
                {
                    Debug.Log("use default transition");
                    newTransition = Transition.Default();
                }

                m_transitionPreTask = sceneDisplayer.PreTransitionTask(newTransition, _backgroundTag);
                m_transitionPostTask = sceneDisplayer.PostTransitionTask(newTransition, _backgroundTag);
                
                if (m_transitionPreTask != null)
                {
                    m_newBackgroundChangeTask.WaitFor(m_transitionPreTask);

                    m_newSceneDisplaySubtasks.Add(m_transitionPreTask);
                    
                    // Stored for ProcessMusicSwitchTag, which passes it on to the music player.
                    m_onGetMusicSwitchDuration =
                        (_duration) =>
                        {
                            m_transitionPreTask.SetDuration(_duration);
                            m_transitionPreTask.locked = false;
                        };

                }
                    
                if (m_transitionPostTask != null)
                {
                    m_transitionPostTask.WaitFor(m_newBackgroundChangeTask);
                    m_newSceneDisplaySubtasks.Add(m_transitionPostTask);
                }

                /* background change task : AFTEr pre transition task
                 * ALSO waits for :
                 * - clear text et char
                 */

                m_newSceneDisplaySubtasks.Add(m_newBackgroundChangeTask);
                m_newSceneDisplaySubtasks.Add(_charClearTask);
                m_newSceneDisplaySubtasks.Add(_textClearTask);
            }
        }

        /// <summary>
        /// The view change waits for any background change and post-transition of this step, so it
        /// runs after them.
        /// </summary>
        private void ProcessViewTag(string _viewTag)
        {
            Task _newViewChangeTask = sceneDisplayer.ChangeView(_viewTag);
            if (_newViewChangeTask != null)
            {
                if (m_newBackgroundChangeTask != null)
                {
                    _newViewChangeTask.WaitFor(m_newBackgroundChangeTask);
                }

                if (m_transitionPostTask != null)
                {
                    _newViewChangeTask.WaitFor(m_transitionPostTask);
                }

                m_newSceneDisplaySubtasks.Add(_newViewChangeTask);
            }
        }

        /// <summary>
        /// The switch lasts as long as the longer clear, with 0 as the floor: a 0.5 s text clear
        /// and a 0.8 s character clear give 0.8 s. With barEndLock, the music waits for the
        /// background change. Without it, the background waits for the music, and the
        /// pre-transition stays locked until the music player reports a duration through
        /// m_onGetMusicSwitchDuration.
        /// </summary>
        private void ProcessMusicSwitchTag(string _musicSwitchTag, float _textClearDuration, float _charClearDuration)
        {
            bool barEndLock;
            float switchDuration = Mathf.Max(_textClearDuration, _charClearDuration, 0.0f);

            Task _newMusicSwitchTask = musicPlayer.SwitchMusic(_musicSwitchTag, switchDuration, 2.0f, m_onGetMusicSwitchDuration, out barEndLock);

            if (_newMusicSwitchTask != null)
            {
                m_newSceneDisplaySubtasks.Add(_newMusicSwitchTask);

                if (barEndLock == true)
                {
                    if (m_newBackgroundChangeTask != null)
                    {
                        _newMusicSwitchTask.WaitFor(m_newBackgroundChangeTask);
                    }
                }
                else
                {
                    if (m_newBackgroundChangeTask != null)
                    {
                        m_newBackgroundChangeTask.WaitFor(_newMusicSwitchTask);
                    }
                    if (m_transitionPreTask != null)
                    {
                        m_transitionPreTask.locked = true;
                    }
                }
            }
        }

        /// <summary>
        /// The consequence is put at index 0 only while CharReact runs, so the reaction includes
        /// its speaker. It is then removed so DisplayText does not repeat it, since
        /// DisplayChoiceConsequence shows it. Text display waits for both the reaction and the
        /// consequence, and the reaction waits on the post-transition.
        /// </summary>
        private void ProcessTextContent(List<ELRIVIOTextContent> textContents, ELRIVIOTextContent choiceConsequence)
        {
            m_newChoiceConsequenceTask = null;
            m_newCharReactTask = null;
            m_newTextDisplayTask = null;

            if (choiceConsequence != null)
            {
                textContents.Insert(0,choiceConsequence); // plugg in text and character
                m_newCharReactTask = charDisplayer.CharReact(textContents);
                textContents.Remove(choiceConsequence); // retire  text and character
            }
            else
            {
                m_newCharReactTask = charDisplayer.CharReact(textContents);
            }
            

            if (m_newCharReactTask != null)
            {
                m_newTurnTasks.Add(m_newCharReactTask);

                if (m_transitionPostTask != null)
                {
                    m_newCharReactTask.WaitFor(m_transitionPostTask);
                }
				m_newCharReactTask.name = "CharReact";
            }

            if (choiceConsequence != null)
            {
                m_newChoiceConsequenceTask = textDisplayer.DisplayChoiceConsequence(choiceConsequence);
                if (m_newChoiceConsequenceTask != null)
                {
                    m_newTurnTasks.Add(m_newChoiceConsequenceTask);
                }
            }

            if (textContents.Count > 0)
            {
                m_newTextDisplayTask = textDisplayer.DisplayText(textContents);
                if (m_newTextDisplayTask != null)
                {
                    m_lastTextDisplayTask = m_newTextDisplayTask;

                    m_newTurnTasks.Add(m_newTextDisplayTask);
					m_newTextDisplayTask.name = "TextDisplay";
					if (m_newCharReactTask != null)
					{
						m_newTextDisplayTask.WaitFor(m_newCharReactTask);

					}

					if(m_newChoiceConsequenceTask!=null)
					{
                        m_newTextDisplayTask.WaitFor(m_newChoiceConsequenceTask);
					}
                }
            }
        }

        /// <summary>
        /// The choice UI appears only after this step's text, reaction and consequence tasks.
        /// </summary>
        private void ProcessChoices(List<ELRIVIOChoice> choices)
        {
            Task _choiceUITask = textDisplayer.DisplayChoices(choices);

            if (_choiceUITask != null)
            {
                m_newTurnTasks.Add(_choiceUITask);

                if (m_newTextDisplayTask != null)
                {
                    _choiceUITask.WaitFor(m_newTextDisplayTask);
                }
                if (m_newCharReactTask != null)
                {
                    _choiceUITask.WaitFor(m_newCharReactTask);
                }
                if (m_newChoiceConsequenceTask != null)
                {
                    _choiceUITask.WaitFor(m_newChoiceConsequenceTask);
                }
            }
        }

        /// <summary>
        /// Wraps the scene subtasks into one MasterTask and makes this step's dialogue tasks wait
        /// on it, so they start after the scene work.
        /// </summary>
        private void ManageNewSceneTask()
        {
            if (m_newSceneDisplaySubtasks.Count > 0)
            {
                m_newSceneDisplayTask = new MasterTask(m_newSceneDisplaySubtasks, "sceneDisplayTask");

                if (m_newTextDisplayTask != null)
                {
                    m_newTextDisplayTask.WaitFor(m_newSceneDisplayTask);
                }

                if (m_newCharReactTask != null)
                {
                    m_newCharReactTask.WaitFor(m_newSceneDisplayTask);
                }

                if (m_newChoiceConsequenceTask != null)
                {
                    m_newChoiceConsequenceTask.WaitFor(m_newSceneDisplayTask);
                }

                m_newTurnTasks.Add(m_newSceneDisplayTask);

            }
        }

        /// <summary>
        /// Wraps every step task into one OneStep task that waits on the previous step, records it
        /// for the busy check in PlayerAction, and queues it. With no tasks, nothing is queued and
        /// the previous step stays recorded.
        /// </summary>
        private void ManageMasterTask()
        {
            if (m_newTurnTasks.Count > 0)
            {
                MasterTask m = new MasterTask(m_newTurnTasks, "onestep");
                m.name = "OneStep";

                if (m_lastGamestepTask != null)
                {
                    m.WaitFor(m_lastGamestepTask);
                }
                m_lastGamestepTask = m;

                taskManager.AddPendingTask(m);
            }
        }

        /// <summary>
        /// Sorts each Ink choice by the first parser that accepts it: item, companion, character,
        /// fallback, choice-dependent, or else regular. Item choices appear only when the object
        /// query finds matches, and choices tagged with a choice character are left out.
        /// visibleChoices counts the choices added so far. A fallback is returned only when no
        /// choice is visible.
        /// </summary>
        private List<ELRIVIOChoice> ExtractInkChoices(List<Ink.Runtime.Choice> _inkChoices, out Ink.Runtime.Choice _fallback)
        {
            List<ELRIVIOChoice> _choices = new List<ELRIVIOChoice>();
            List<ELRIVIOTestChoice> _testChoices = new List<ELRIVIOTestChoice>();

            _fallback = null;

            int visibleChoices = 0;
            int objectChoices = 0;

            for (int i = 0; i < _inkChoices.Count; i++)
            {
                string choiceText;
                string request;
                int specifyDatabase;
                Character character;
                bool choiceCharacter;


                if (InkParser.ParseItemChoice(_inkChoices[i], out choiceText, out request, out specifyDatabase))
                {
                    string returnText;

                    InkParser.ParseCharacterChoice(_inkChoices[i], characterAliases, companions, out returnText, out character, out choiceCharacter);

                    if (!choiceCharacter)
                    {
                        List<AttributeDatabase> results;
                        List<AttributeDatabase> inappropriates;

                        if (ObjectChoiceRequest(request, specifyDatabase, out results, out inappropriates))
                        {
                            ELRIVIOChoice objectChoice = ObjectChoice(InkParser.RemoveCharacterTag(choiceText), request, _inkChoices[i].index, character, specifyDatabase, results, inappropriates);
                            _choices.Add(objectChoice);

                            if (character != null)
                            {
                                characterAliases.RegisterCharacterChoice(character);
                            }
                            objectChoices++;
                            visibleChoices++;
                        }
                    }
                }
                else if (InkParser.ParseCompanionChoice (_inkChoices [i], out choiceText, out request, out specifyDatabase)) 
                {
                    _choices.Add(CharacterChoice (choiceText, _inkChoices [i].index, null));
                    visibleChoices++;
                }
                else if (InkParser.ParseCharacterChoice(_inkChoices[i], characterAliases, companions, out choiceText, out character, out choiceCharacter))
                {
                    if (!choiceCharacter)
                    {
                        _inkChoices[i].text = choiceText;
                        _choices.Add(CharacterChoice(choiceText, _inkChoices[i].index, character));
                        characterAliases.RegisterCharacterChoice(character);
                        visibleChoices++;
                    }
                }
                else if (InkParser.ParseFallbackChoice(_inkChoices[i], out choiceText))
                {
                    _fallback = _inkChoices[i];
                    _inkChoices[i].text = choiceText;
                }
                else if (InkParser.ParseChoiceDependentChoice(_inkChoices[i], out choiceText, out int min, out int max))
                {
                    // Only visible choices earlier in the list count: with min 0 and max 1, this
                    // choice shows when at most one choice precedes it.
                    if (visibleChoices >= min && visibleChoices <= max)
                    {
                        ELRIVIOChoice _choice = RegularChoice(choiceText, _inkChoices[i].index);
                        _choices.Add(_choice);
                        visibleChoices++;
                    }
                }
                else
                {
                    ELRIVIOChoice _choice = RegularChoice(_inkChoices[i].text, _inkChoices[i].index);
                    _choices.Add(_choice);
                    visibleChoices++;
                }
            }

            // Clears the choice characters registered during this pass.
            characterAliases.EmptyChoiceCharacters();

            if (visibleChoices > 0)
            {
                _fallback = null;
            }

            return _choices;
        }

        /// <summary>
        /// Returns the time span parsed from the text, or 0 if none is found. The text left for
        /// display goes out through _visibleText.
        /// </summary>
        private float GetTimeInfo(string _text, out string _visibleText)
        {
            if (InkParser.ParseTimeInfo(_text.Trim(), out float _timeSpan, out _visibleText))
            {
                return _timeSpan;
            }
            return 0.0f;
        }

        /// <summary>
        /// Time info is stripped from the displayed text. The object callback writes the picked
        /// object into Ink variables, and the choose callback selects this choice's Ink index.
        /// </summary>
        private ELRIVIOObjectChoice ObjectChoice(string text, string request, int index, Character character, int specifyDatabase, List<AttributeDatabase> options, List<AttributeDatabase> inappropriateOptions)
        {
            ELRIVIOObjectChoice choice = new ELRIVIOObjectChoice();
            choice.text = text;
            choice.request = request;
            choice.character = character;
            choice.objectOptions = options;
            choice.inappropriateOptions = inappropriateOptions;
            choice.timeSpan = GetTimeInfo(choice.text, out choice.text);

            choice.uiCallback = ChoiceUICallback;
            choice.objectChooseCallback = ChooseObjectCallback();

            choice.chooseCallback = ChooseCallback(choice);
            choice.inkIndex = index;

            return choice;
        }

        /// <summary>
        /// Searches inventory unless _specifyDatabase is 0 or more, in which case the database with
        /// that id is used. Inappropriate matches come back separately, and the result is true only
        /// when the query has at least one regular match.
        /// </summary>
        private bool ObjectChoiceRequest(string _request, int _specifyDatabase, out List<AttributeDatabase> results, out List<AttributeDatabase> inappropriates)
        {
            EnumerableDatabase databaseSubject = inventory;
            if (_specifyDatabase >= 0)
            {
                databaseSubject = UniqueObject<DataElement>.FindById<EnumerableDatabase>(_specifyDatabase);
            }

            Queries.NewQuery_Advanced(databaseSubject, _request, out results, out inappropriates);

            return results.Count > 0;
        }

        

        /// <summary>
        /// Same as RegularChoice, except that it also records the speaking character, which may be
        /// null for companion choices.
        /// </summary>
        private ELRIVIOChoice CharacterChoice(string text, int index, Character character)
        {
            ELRIVIOChoice choice = new ELRIVIOChoice();
            choice.text = text;
            choice.uiCallback = ChoiceUICallback;
            choice.character = character;
            choice.timeSpan = GetTimeInfo(choice.text, out choice.text);
            choice.chooseCallback = ChooseCallback(choice);
            choice.inkIndex = index;

            return choice;
        }

        private ELRIVIOChoice RegularChoice(string text, int index)
        {
            ELRIVIOChoice choice = new ELRIVIOChoice();
            choice.text = text;
            choice.uiCallback = ChoiceUICallback;
            choice.timeSpan = GetTimeInfo(choice.text, out choice.text);
            choice.chooseCallback = ChooseCallback(choice);
            choice.inkIndex = index;
            return choice;
        }

        /// <summary>
        /// Advances one line when possible and logs any story errors. Callers treat false as the
        /// end of content.
        /// </summary>
        protected bool TryContinue()
        {
            if (story.canContinue)
            {
                story.Continue(); 

                if (story.currentErrors != null)
                {
                    LogErrors(story.currentErrors);
                }
                return true;
            }
            return false;
        }
        #endregion

        #region LOGS
        private void Log(string s)
        {
            Debug.Log("READER LOG : " + s);
        }

        private void LogStoryState()
        {
            Log(story.currentText);
            for (int i = 0; i < story.currentChoices.Count; i++)
            {
                Log("->>" + story.currentChoices[i].text);
            }
        }
        private void LogErrors(List<string> _errors)
        {
            // Errors are logged only while debugStoryState is true.
            if (debugStoryState)
            {
                foreach (var error in _errors)
                {
                    Debug.LogError(error);
                }
            }
        }
#endregion

#region CALLBACK
        private void ChoiceUICallback(Task _task)
        {
            // Choice UI tasks are queued immediately, outside the per-step master tasks.
            m_lastUITask = _task;
            taskManager.AddPendingTask(_task);
        }

        // this should put o back in the track of the story
        private Action ChooseCallback(ELRIVIOChoice _choice)
        {
            // On selection: mark content as available, record the choice for consequence matching,
            // choose it in Ink, and continue once so currentText holds the first line after the
            // choice before PlayerAction reads it.
            return   () =>
                    {
                        m_hasContentLeft = true;
                        m_chosenChoice = _choice;
                        story.ChooseChoiceIndex(_choice.inkIndex);
                        TryContinue();
                        PlayerAction();

                    };
        }

        private Action<AttributeDatabase, bool> ChooseObjectCallback()
        {
            // Writes the picked object's id, its attributes.label value and the inappropriate flag
            // as 1 or 0 into Ink variables for the story to read.
            return   (_object, _inappropriate) =>
                    {
                        story.variablesState[INKVAR_CHOICE_OBJECT] = _object.id;
                        story.variablesState[INKVAR_CHOICE_NAME] = _object.GetValueFromPath("attributes.label");
                        story.variablesState[INKVAR_CHOICE_INAPPROPRIATE] = _inappropriate ? 1 : 0;
                    };
        }

        

        #endregion
    }
}
