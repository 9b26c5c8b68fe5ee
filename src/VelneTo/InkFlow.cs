/*
 * Connects the game to an ink story. It loads the compiled story from a JSON asset and copies game
 * state (player, crew, leader, recruit, location) into ink variables. On game and UI events it
 * jumps to chapters, then feeds each block of text and its choices to the displayers as chained
 * tasks. Start runs the story's opening content silently. After that, each Continue call reads one
 * block, reading one line ahead to learn whether it is the last. Choices are sorted into object,
 * test, character, conditional and regular kinds whose callbacks pick the ink choice and resume.
 * When a chapter runs out, a one-shot callback or the game's next-player step takes over.
 */
using VelneTo;
using System;
using System.Collections.Generic;
using UnityEngine;
using Swing;


namespace VelneTo
{
    /// <summary>
    /// Main class of the link between the game and the ink engine.
    /// </summary>
    public class InkFlow : MonoBehaviour
    {
        /// <summary>
        /// Scene references set in the inspector. Awake already uses ui, game, textDisplayer and
        /// taskManager, so these must be assigned before it runs.
        /// </summary>
        [Header("References")]
        public TextAsset inkJSONAsset;
        /// <summary>
        /// Init replaces this with a newly built library, so the inspector value is not the one
        /// used once the story has started.
        /// </summary>
        public TGQInkFunctionLibrary inkFunctionLibrary;
        public ReferenceLibrary referenceLibrary;
        public TaskManager taskManager;
        public GenericDebugger debugger;
        public TextDisplayer textDisplayer;
        public CharDisplayer charDisplayer;
        public SceneDisplayer sceneDisplayer;
        public MusicPlayer musicPlayer;
        public GameSystem game;
        public GameUI ui;
        /// <summary>
        /// Given to the function library and the choice parser. ProcessInkChoices registers each
        /// character tied to a choice here and empties the list once all choices of a block are
        /// parsed.
        /// </summary>
        [ReadOnly] public CharacterAliases characterAliases;
        /// <summary>
        /// Raised at the end of a display step that reached the reading stage, with true when a
        /// read-ahead line is held or the chapter's end is pending.
        /// </summary>
        public Action<bool> inkContinueEvent;
        /// <summary>
        /// Crew database that character choices draw from. SetStoryPlayerVariables swaps in the
        /// current player's crew each time it writes a player's variables.
        /// </summary>
        public EnumerableDatabase companions = new EnumerableDatabase("companions", null);
        /// <summary>
        /// Default database searched by object choices when the choice names no database id.
        /// </summary>
        public EnumerableDatabase inventory = new EnumerableDatabase("inventory", null);

        [Header("Gameplay")]
        public float timeMultiplier;
        /// <summary>
        /// Ordered interlude probes. StartInterlude tries them in this order and plays only the
        /// first whose condition holds.
        /// </summary>
        public List<Interlude> interludes = new List<Interlude>();

        [Header("Debug")]
        public bool debugInput = false;


        /// <summary>
        /// One character's positive score on one test choice. ComputeTestChoices sorts these best
        /// first to hand out characters.
        /// </summary>
        public struct ChoiceTestResult
        {
            public float score;
            public ELRIVIOTestChoice choice;
            public Character character;

            public ChoiceTestResult(float score, ELRIVIOTestChoice choice, Character character)
            {
                this.score = score;
                this.choice = choice;
                this.character = character;
            }
        }

        /// <summary>
        /// One entry of the intro sequence. The player is null for the general chapters played
        /// before and after the players' own intros.
        /// </summary>
        public struct PlayerChapter
        {
            public Player player;
            public string chapter;

            public PlayerChapter(Player player, string chapter)
            {
                this.player = player;
                this.chapter = chapter;
            }
        }

        /// <summary>
        /// functionPath is run silently to set the ink variable INTERLUDE_CONDITION. targetPath is
        /// the chapter played when that value converts to true.
        /// </summary>
        public struct Interlude
        {
            public string functionPath;
            public string targetPath;

            public Interlude(string functionPath, string targetPath)
            {
                this.functionPath = functionPath;
                this.targetPath = targetPath;
            }
        }

        protected Ink.Runtime.Story story;
        /// <summary>
        /// Names of ink global variables this class reads or writes. Each one must be declared in
        /// the ink script for variablesState to accept it.
        /// </summary>
        const string inkTimeVariable = "G_TIME_ELAPSED";
        const string INKVAR_CHOICE_OBJECT = "CHOICE_OBJECT";
        const string INKVAR_CHOICE_NAME = "CHOICE_NAME";
        const string INKVAR_CHOICE_INAPPROPRIATE = "CHOICE_INAPPROPRIATE";
        const string INKVAR_INVENTORY = "INVENTORY";
        public const string INKVAR_LEADERNAME = "NAME";
        public const string INKVAR_LEADERSURNAME = "SURNAME";
        public const string INKVAR_RESOURCES = "RESO";
        public const string INKVAR_INITIATIVE = "INIT";
        public const string INKVAR_CREW_COUNT = "CREW";
        public const string INKVAR_TEAM = "TEAM";
        public const string INKVAR_TEAM_NAMES = "TEAM_NAMES";
        public const string INKVAR_TEAM_OTHERNAMES = "OTHER_NAMES";
        public const string INKVAR_LEADER = "LEADER_ID";
        public const string INKVAR_CHARACTERS = "TEAM_ID";
        public const string INKVAR_NPCS = "NPCS_ID";
        public const string INKVAR_CREW = "CREW_ID";
        public const string INKVAR_SHIPNAME = "VEHICLE";
        public const string INKVAR_STRENGTH = "STRE";
        public const string INKVAR_MIND = "MIND";
        public const string INKVAR_REPUTATION = "REPU";
        public const string INKVAR_LUCK = "LUCK";
        public const string INKVAR_MORALE = "MORA";
        public const string INKVAR_ALIGNMENT = "ALIG";
        public const string INKVAR_GENDER = "GENDER";
        public const string INKVAR_AGE = "AGE";
        public const string INKVAR_XP = "XP";
        public const string INKVAR_his = "his";
        public const string INKVAR_him = "him";
        public const string INKVAR_himself = "himself";
        public const string INKVAR_he = "he";
        public const string INKVAR_His = "His";
        public const string INKVAR_Him = "Him";
        public const string INKVAR_Himself = "Himself";
        public const string INKVAR_He = "He";
        public const string INKVAR_BLUR = "BLUR";
        public const string INKVAR_BATTLEATTRIBUTE = "BATTLE_ATTRIBUTE";
        public const string INKVAR_RECRUIT_ID = "RECRUIT_ID";
        public const string INKVAR_RECRUIT_NAME = "RECRUIT_NAME";
        public const string INKVAR_RECRUIT_SURNAME = "RECRUIT_SURNAME";
        public const string INKVAR_RECRUIT_GENDER = "RECRUIT_GENDER";
        public const string INKVAR_RECRUIT_AGE = "RECRUIT_AGE";
        public const string INKVAR_RECRUIT_his = "RECRUIT_his";
        public const string INKVAR_RECRUIT_him = "RECRUIT_him";
        public const string INKVAR_RECRUIT_himself = "RECRUIT_himself";
        public const string INKVAR_RECRUIT_he = "RECRUIT_he";
        public const string INKVAR_RECRUIT_His = "RECRUIT_His";
        public const string INKVAR_RECRUIT_Him = "RECRUIT_Him";
        public const string INKVAR_RECRUIT_Himself = "RECRUIT_Himself";
        public const string INKVAR_RECRUIT_He = "RECRUIT_He";
        public const string INKVAR_RECRUIT_LUCK = "RECRUIT_LUCK";
        public const string INKVAR_RECRUIT_STRE = "RECRUIT_STRE";
        public const string INKVAR_RECRUIT_MIND = "RECRUIT_MIND";
        public const string INKVAR_RECRUIT_MORA = "RECRUIT_MORA";
        public const string INKVAR_RECRUIT_ALIG = "RECRUIT_ALIG";
        public const string INKVAR_MODIFIER_TEMPLATE = "modifierTemplate";
        /// <summary>
        /// The three arrays are parallel by slot: slot 0 uses A, CHOICE_A and A_ID, and so on up to
        /// slot 7 with H. Test choice slot indexes must therefore stay between 0 and 7.
        /// </summary>
        public static string[] INKVAR_CHOICE_CHAR = new string[] { "A", "B", "C", "D", "E", "F", "G", "H" };
        public static string[] INKVAR_CHOICE_ISVALID = new string[] { "CHOICE_A", "CHOICE_B", "CHOICE_C", "CHOICE_D", "CHOICE_E", "CHOICE_F", "CHOICE_G", "CHOICE_H" };
        public static string[] INKVAR_CHOICE_CHAR_ID = new string[] { "A_ID", "B_ID", "C_ID", "D_ID", "E_ID", "F_ID", "G_ID", "H_ID" };
        /// <summary>
        /// Ink path that the archipelago phase jumps to for every player.
        /// </summary>
        public const string INKVAR_CHAPTER_ENDING = "Uncharted";
        /// <summary>
        /// General chapter played first in the intro sequence, without a player.
        /// </summary>
        public const string INKVAR_CHAPTER_PREINTRO = "intros.general";
        /// <summary>
        /// General chapter played last in the intro sequence when the game settings enable it.
        /// </summary>
        public const string INKVAR_CHAPTER_POSTINTRO = "intros.post_intro";
        public const string INKVAR_PLAYERCOUNT = "PLAYER_COUNT";
        public const string INKVAR_PLAYERID = "PLAYER_ID";
        public const string INKVAR_TURNSELAPSED = "TURNS_ELAPSED";
        public const string INKVAR_THISISLAND = "THIS_ISLAND";
        public const string INKVAR_THISLOCATION = "THIS_LOCATION";
        /// <summary>
        /// Marker the ink text uses instead of a line break. ReplaceNewlines turns each one into
        /// '\n'.
        /// </summary>
        public const char INKVAR_NEWLINE = '@';
        public const string INKVAR_INTERLUDECONDITION = "INTERLUDE_CONDITION";
        /// <summary>
        /// Each displayed block becomes a gamestep task that waits for the one before. Blocks
        /// therefore show in the order Continue read them, even when steps come quickly.
        /// </summary>
        Task gamestep;
        Task lastGamestep;
        Task txtDisplayMasterTask;
        /// <summary>
        /// Text and choice tasks of the block being built, newest first. ClearTasks gives each
        /// block a fresh list.
        /// </summary>
        List<Task> txtDisplayTasks = new List<Task>();
        bool debugStoryState = true;
        /// <summary>
        /// Last choice picked through a choose callback.
        /// </summary>
        ELRIVIOChoice chosenChoice;
        Character holdedCharacter;
        /// <summary>
        /// True until the first interlude of a round starts. The game's end-of-interludes event
        /// sets it back, so each round opens with a NarrativeEvent.
        /// </summary>
        bool isFirstInterlude = true;
        /// <summary>
        /// Only the first StartArchipelago call skips the UI transition. Nothing here sets this
        /// back to true.
        /// </summary>
        bool isFirstArchipelago = true;
        /// <summary>
        /// Set after showing a block that is the last before the story stops with no choices. The
        /// next display step then clears the text and ends the chapter instead of reading.
        /// </summary>
        [SerializeField, ReadOnly] bool endOfContent;
        /// <summary>
        /// True when the read-ahead in GetInkBlock has taken a non-empty line that still sits in
        /// story.currentText. The next GetInkBlock shows that line instead of advancing the story.
        /// </summary>
        [SerializeField, ReadOnly] bool holding;
        /// <summary>
        /// One-shot action run when a chapter ends, in place of the game's next-player step.
        /// Continue clears it before invoking it.
        /// </summary>
        Action onEndOfContent;

        /// <summary>
        /// Has the Start function been called?
        /// </summary>
        bool initialized = false;

        public bool Initialized { get { return initialized; } }

        /// <summary>
        /// Called before the first frame update
        /// </summary>
        void Awake()
        {
            // Routes each game and UI event to its handler. setLeaderEvent and setRecruitEvent
            // keep the ink leader and recruit variables in step with the game's choice.
            ui.resolveChapterEvent += JumpToInkChapter;
            // Ending the interlude round lets the next round's first interlude start with a
            // NarrativeEvent again.
            game.endOfInterludesEvent += () => isFirstInterlude = true;
            game.playerInterludeEvent += StartInterlude;
            game.applyModifiersEvent += ApplyCharacterModifiers;
            game.setLeaderEvent += SetStoryLeaderVariables;
            game.setRecruitEvent += SetStoryRecruitVariables;
            game.archipelagoEvent += StartArchipelago;
            game.introEvent += StartIntro;
            // Tasks raised by the text displayer are queued on the task manager alongside the
            // gamesteps.
            textDisplayer.onUITaskCallback += taskManager.AddPendingTask;
            ui.beforeNarrationAppearEvent += () =>
            {
                // Queues a clear of the displayed text before new narration appears; the out
                // duration is not used.
                taskManager.AddPendingTask(textDisplayer.Clear(out float f));
            };

            // Seeds the hashed random used for BLUR with a Unity random integer from 0 to 999999.
            Toolkit.InitXXHash(UnityEngine.Random.Range(0, 1000000));
        }

        void Start()
        {
            Init();
        }

        /// <summary>
        /// Initiate and parse ink script.
        /// </summary>
        protected virtual void Init()
        {
            // Registers the reference library as the shared instance and builds its finders before
            // the story is created.
            ReferenceLibrary.SetInstance(referenceLibrary);
            referenceLibrary.BuildFinders();
            // The story has to exist before the function library, whose Init receives it.
            StartStory();
            var functionLibrary = new TGQInkFunctionLibrary();
            functionLibrary.Init(story, characterAliases, companions, inventory);
            functionLibrary.game = game;
            functionLibrary.inkFlow = this;
            // The library has to be in place before any content is read, because GetInkBlock hands
            // every custom function it finds in the text to it.
            inkFunctionLibrary = functionLibrary;
            while (story.canContinue) Continue(true);
            Debug.Log("initialized");
            // Only set once the opening content has run to a stop.
            initialized = true;
        }

        /// <summary>
        /// Parse the ink script.
        /// </summary>
        protected void StartStory()
        {
            // Parses the compiled ink JSON held by the TextAsset and hands the story to the
            // debugger.
            story = new Ink.Runtime.Story(inkJSONAsset.text);
            debugger.Init(story);
        }

        /// <summary>
        /// Jump to the ink chapter of a location and start playing it.
        /// </summary>
        private void JumpToInkChapter(Player player, Location location, string battleAttribute)
        {
            // The team is the location's team; its first member becomes leader below, so it must
            // not be empty.
            var team = location.GetTeam();
            // With a battle attribute the chapter is played twice. When the first pass ends, the
            // one-shot callback re-enters location.inkPath with BATTLE_ATTRIBUTE still set.
            // Continue has cleared the callback by then, so the second pass ends with the normal
            // next-player step. Without an attribute, any callback already pending is kept.
            if (battleAttribute != null)
            {
                story.variablesState[INKVAR_BATTLEATTRIBUTE] = battleAttribute;
                onEndOfContent = () =>
                {
                    ContinueToInkChapter(location.inkPath);
                };
            }
            game.SetLeader(team[0]);
            // TEAM_ID here becomes the id of the location's characters database, not a player's
            // crew.
            SetStoryLocationVariables(location);
            SetStoryPlayerVariables(game.GetCurrentPlayer());
            // Only the first candidate becomes the recruit. With no candidates, the RECRUIT
            // variables keep their previous values.
            if (location.recruitCandidates.Count > 0)
            {
                game.SetRecruit(location.recruitCandidates[0]);
            }
            // BLUR gets a fresh value from the hashed random each time a chapter is entered, drawn
            // with the bounds -1 and 2.
            int rand = Toolkit.xxHashRandom.Range(-1, 2, Toolkit.GetRandomIterator());
            Debug.Log("blur = " + rand);
            story.variablesState[INKVAR_BLUR] = rand;

            Debug.Log("jump to " + location.inkPath);
            // The jump only moves the story's position. Continue then reads and shows the
            // chapter's first block.
            story.ChoosePathString(location.inkPath);

            Continue();
        }

        /// <summary>
        /// Jump to an interlude ink path for a player and start playing it.
        /// </summary>
        private void JumpToInterlude(Player p, string inkPath)
        {
            // Writes the same crew variables as StartInterlude, because the jump is deferred and
            // other chapters may have changed them in between.
            SetStoryPlayerVariables(p);
            var team = p.GetCrew().GetContent().ConvertAll<Character>(a => a as Character);
            story.variablesState[INKVAR_CHARACTERS] = p.GetCrew().id;
            story.variablesState[INKVAR_TEAM] = team.Count;
            story.variablesState[INKVAR_TEAM_NAMES] = Character.MakeTeamNames(team);
            // The current leader is kept while still in the crew. Otherwise the first crew member
            // takes over.
            if (!team.Contains(game.currentLeader)) game.SetLeader(team[0]);
            int rand = Toolkit.xxHashRandom.Range(-1, 2, Toolkit.GetRandomIterator());
            Debug.Log("blur = " + rand);
            story.variablesState[INKVAR_BLUR] = rand;
            Debug.Log("jump to " + inkPath);
            story.ChoosePathString(inkPath);
            Continue();
        }

        /// <summary>
        /// Probes added later are tried after all earlier ones, so the order of calls sets
        /// interlude priority.
        /// </summary>
        public void AddInterlude(string funcPath, string targetPath)
        {
            interludes.Add(new Interlude(funcPath, targetPath));
        }

        /// <summary>
        /// Plays the Uncharted chapter for one player, with that player's crew as the team.
        /// </summary>
        private void JumpToArchipelago(Player p)
        {
            SetStoryPlayerVariables(p);

            var team = p.GetCrew().GetContent().ConvertAll<Character>(a => a as Character);

            story.variablesState[INKVAR_CHARACTERS] = p.GetCrew().id;
            story.variablesState[INKVAR_TEAM] = team.Count;
            story.variablesState[INKVAR_TEAM_NAMES] = Character.MakeTeamNames(team);
            // The leader is always reset to the first crew member here, unlike interludes, which
            // keep a leader who is still present.
            game.SetLeader(team[0]);
            int rand = Toolkit.xxHashRandom.Range(-1, 2, Toolkit.GetRandomIterator());
            Debug.Log("blur = " + rand);
            story.variablesState[INKVAR_BLUR] = rand;
            Debug.Log("jump to " + INKVAR_CHAPTER_ENDING);
            story.ChoosePathString(INKVAR_CHAPTER_ENDING);
            // When the Uncharted chapter ends, the turn passes to the next player's archipelago.
            onEndOfContent = () => game.NextPlayerArchipelago();
            Continue();
        }

        private void JumpToIntro(Player p)
        {
            // Plays the player's own intro chapter and moves to the next player's intro when it
            // ends.
            JumpTo(p, p.introChapter, () => game.NextPlayerIntro());
        }

        /// <summary>
        /// Shared entry for narration. p may be null for general chapters, in which case the
        /// player, crew and leader variables stay as they were. _onEndOfContent replaces any
        /// pending end callback.
        /// </summary>
        private void JumpTo(Player p, string inkPath, Action _onEndOfContent)
        {
            if (p != null)
            {
                SetStoryPlayerVariables(p);
                var team = p.GetCrew().GetContent().ConvertAll<Character>(a => a as Character);
                story.variablesState[INKVAR_CHARACTERS] = p.GetCrew().id;
                story.variablesState[INKVAR_TEAM] = team.Count;
                story.variablesState[INKVAR_TEAM_NAMES] = Character.MakeTeamNames(team);
                game.SetLeader(team[0]);
            }
            int rand = Toolkit.xxHashRandom.Range(-1, 2, Toolkit.GetRandomIterator());
            Debug.Log("blur = " + rand);
            story.variablesState[INKVAR_BLUR] = rand;
            Debug.Log("jump to " + inkPath);
            story.ChoosePathString(inkPath);
            onEndOfContent = _onEndOfContent;
            Continue();
        }

        /// <summary>
        /// Jumps without writing any game-side variables, so the values set for the first pass
        /// remain.
        /// </summary>
        void ContinueToInkChapter(string inkPath)
        {
            Debug.Log("continue to " + inkPath);
            story.ChoosePathString(inkPath);
            Continue();
        }

        /// <summary>
        /// Decides whether the player gets an interlude this turn and queues the first one whose
        /// condition holds. Otherwise it passes the turn.
        /// </summary>
        void StartInterlude(Player player)
        {
            Debug.Log("interlude for " + player.name);
            SetStoryPlayerVariables(player);
            taskManager.AddPendingTask(textDisplayer.Clear(out float f));
            var team = player.GetCrew().GetContent().ConvertAll<Character>(a => a as Character);
            // A crew lost whole this turn has no interlude: the turn passes to the next player.
            if (team.Count == 0) { game.NextPlayerInterlude(); return; }
            story.variablesState[INKVAR_CHARACTERS] = player.GetCrew().id;
            story.variablesState[INKVAR_TEAM] = team.Count;
            story.variablesState[INKVAR_TEAM_NAMES] = Character.MakeTeamNames(team);
            if (!team.Contains(game.currentLeader)) game.SetLeader(team[0]);
            // Each probe runs its function path silently to completion. onEndOfContent is left
            // null afterwards, so any end callback set before the interlude is dropped.
            for (int i = 0; i < interludes.Count; i++)
            {
                story.ChoosePathString(interludes[i].functionPath);
                onEndOfContent = () => { };
                while (story.canContinue) Continue(true);
                onEndOfContent = null;

                // The condition variable is unboxed as an int before conversion, so the ink script
                // must store an int there.
                bool condition = ((int)story.variablesState[INKVAR_INTERLUDECONDITION]).ToBool();
                if (condition)
                {
                    // Only the first interlude of a round starts with the game's NarrativeEvent.
                    // Later ones use the UI's interlude transition.
                    if (isFirstInterlude)
                    {
                        Debug.Log("interlude happens : " + interludes[i].targetPath);
                        game.noInterludeHasPlayed = false;
                        game.NarrativeEvent(player);
                        // The lambda captures i. The return below stops the loop, so i still holds
                        // the matched index when the delayed jump runs.
                        ui.delayedNarrativeEvent += () => JumpToInterlude(player, interludes[i].targetPath);
                        this.isFirstInterlude = false;
                    }
                    else
                    {
                        Debug.Log("interlude happens : " + interludes[i].targetPath);
                        game.noInterludeHasPlayed = false;
                        ui.delayedNarrativeEvent += () => JumpToInterlude(player, interludes[i].targetPath);
                        ui.InterludeTransition(player, interludes[i].targetPath);
                    }
                    // Only one interlude plays per player per turn.
                    return;
                }
            }
            // No probe matched, so the turn passes without an interlude.
            game.NextPlayerInterlude();
        }

        void StartArchipelago(Player player)
        {
            taskManager.AddPendingTask(textDisplayer.Clear(out float f));
            Debug.Log("Archipelago");
            SetStoryPlayerVariables(player);
            var team = player.GetCrew().GetContent().ConvertAll<Character>(a => a as Character);
            story.variablesState[INKVAR_CHARACTERS] = player.GetCrew().id;
            story.variablesState[INKVAR_TEAM] = team.Count;
            story.variablesState[INKVAR_TEAM_NAMES] = Character.MakeTeamNames(team);
            // Assignment replaces any handler already queued on delayedNarrativeEvent, unlike the
            // += used for interludes.
            ui.delayedNarrativeEvent = () => JumpToArchipelago(player);
            // The first call triggers no transition; every later call runs the UI's archipelago
            // transition.
            if (!isFirstArchipelago)
                ui.ArchipelagoTransition(player);
            this.isFirstArchipelago = false;
        }

        /// <summary>
        /// Built once, on the first StartIntro call, and walked by introIterator. Neither is reset
        /// in this class.
        /// </summary>
        List<PlayerChapter> introChapters = new List<PlayerChapter>();
        int introIterator;

        /// <summary>
        /// Queues the next intro chapter and returns true when it is the last one. E.g. with two
        /// alive players and both settings on, the list is [general, P1, P2, post], and four calls
        /// return false, false, false, true. With both settings off, the list holds only the
        /// general chapter and the first call returns true. activePlayer is null for the general
        /// chapters.
        /// </summary>
        bool StartIntro(out Player activePlayer)
        {
            Action nextPlayerIntro = game.NextPlayerIntro;
            if (introIterator == 0)
            {
                // PLAYER_COUNT counts all players, while the per-player chapters below use only
                // alive players.
                story.variablesState[INKVAR_PLAYERCOUNT] = game.players.Length;
                introChapters.Add(new PlayerChapter(null, INKVAR_CHAPTER_PREINTRO));
                for (int i = 0; i < game.alivePlayers.Count; i++)
                {
                    if (game.settings.starterIntros)
                        introChapters.Add(new PlayerChapter(game.alivePlayers[i], game.alivePlayers[i].introChapter));
                }
                if (game.settings.postIntro)
                    introChapters.Add(new PlayerChapter(null, INKVAR_CHAPTER_POSTINTRO));
            }
            // Every entry after the first starts with a narrative transition. When each chapter
            // ends, the game's NextPlayerIntro runs.
            StartNarration(introChapters[introIterator].player, introChapters[introIterator].chapter, introIterator != 0, nextPlayerIntro);
            activePlayer = introChapters[introIterator].player;
            introIterator++;
            if (introIterator == introChapters.Count) return true;
            return false;
        }

        /// <summary>
        /// Writes the player's variables now and defers the jump until the UI raises
        /// delayedNarrativeEvent. JumpTo writes the same variables again at that point.
        /// </summary>
        void StartNarration(Player player, string inkPath, bool triggerTransition, Action onEndOfContent)
        {
            Debug.Log("Intro");
            if (player != null)
            {
                SetStoryPlayerVariables(player);
                var team = player.GetCrew().GetContent().ConvertAll<Character>(a => a as Character);
                story.variablesState[INKVAR_CHARACTERS] = player.GetCrew().id;
                story.variablesState[INKVAR_TEAM] = team.Count;
                story.variablesState[INKVAR_TEAM_NAMES] = Character.MakeTeamNames(team);
            }

            // Assignment replaces any handler queued before. The jump uses the chapter's own end
            // action as its one-shot callback.
            ui.delayedNarrativeEvent = () => JumpTo(player, inkPath, () => onEndOfContent());
            if (triggerTransition)
                ui.NarrativeTransition(player);
        }

        /// <summary>
        /// Modifiers run in list order, each as its own silent ink pass that finishes before the
        /// next starts.
        /// </summary>
        public void ApplyCharacterModifiers(Character character, List<string> modifiers)
        {
            for (int i = 0; i < modifiers.Count; i++)
            {
                ApplyCharacterModifier(character, modifiers[i]);
            }
        }

        /// <summary>
        /// Run a generation modifier of the ink script on a character.
        /// </summary>
        private void ApplyCharacterModifier(Character character, string modifier)
        {
            // modifierTemplate is set to the character's id before the jump, so the knot's content
            // runs with it.
            story.variablesState[INKVAR_MODIFIER_TEMPLATE] = character.id;
            // The path is 'generationModifiers.' followed by the modifier name, e.g.
            // 'generationModifiers.strong' for the modifier 'strong'.
            story.ChoosePathString("generationModifiers." + modifier);
            while (story.canContinue)
                Continue(true);
        }

        /// <summary>
        /// Copy the leader's attributes into the ink variables.
        /// </summary>
        private void SetStoryLeaderVariables(Character leader)
        {
            // Subscribed to game.setLeaderEvent in Awake. It copies the leader's label, pronouns,
            // gender, age, experience and stats from the attribute database into the ink
            // variables.
            int leaderId = leader.id;
            Debug.Log("set leader variables to " + AttributeDatabase.GetAttributeValueFromPath(leaderId, "label"));
            story.variablesState[INKVAR_LEADER] = leaderId;
            // Only in the resolution phase does OTHER_NAMES become the location team without the
            // leader. In other phases it keeps its earlier value.
            if (this.game.currentPhase == GameSystem.GamePhase.RESOLUTION)
            {
                var location = this.game.GetCurrentLocation();
                if (location != null)
                {
                    var team = location.GetTeam();
                    if (team != null)
                    {
                        team.Remove(leader);
                        story.variablesState[INKVAR_TEAM_OTHERNAMES] = Character.MakeTeamNames(team);
                    }
                }
            }
            // INVENTORY holds the id of the leader's inventory database, found by looking the
            // character up by id.
            story.variablesState[INKVAR_INVENTORY] = UniqueObject<DataElement>.FindById<Character>(leaderId).GetInventory().id;
            story.variablesState[INKVAR_LEADERNAME] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "label");
            story.variablesState[INKVAR_LEADERSURNAME] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "surname");
            story.variablesState[INKVAR_him] = AttributeDatabase.GetAttributeValueFromPath(leaderId, INKVAR_him);
            story.variablesState[INKVAR_his] = AttributeDatabase.GetAttributeValueFromPath(leaderId, INKVAR_his);
            story.variablesState[INKVAR_himself] = AttributeDatabase.GetAttributeValueFromPath(leaderId, INKVAR_himself);
            story.variablesState[INKVAR_he] = AttributeDatabase.GetAttributeValueFromPath(leaderId, INKVAR_he);
            story.variablesState[INKVAR_GENDER] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "gender");
            // Capitalised pronouns are read back from the lower-case ink variables set just above,
            // so those lines must come first; e.g. 'his' becomes 'His'.
            story.variablesState[INKVAR_Him] = Caps((string)story.variablesState[INKVAR_him]);
            story.variablesState[INKVAR_His] = Caps((string)story.variablesState[INKVAR_his]);
            story.variablesState[INKVAR_Himself] = Caps((string)story.variablesState[INKVAR_himself]);
            story.variablesState[INKVAR_He] = Caps((string)story.variablesState[INKVAR_he]);
            story.variablesState[INKVAR_AGE] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "age");
            story.variablesState[INKVAR_XP] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "internal_experience");
            story.variablesState[INKVAR_LUCK] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "luck");
            story.variablesState[INKVAR_STRENGTH] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "strength");
            story.variablesState[INKVAR_MIND] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "mind");
            story.variablesState[INKVAR_REPUTATION] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "reputation");
            story.variablesState[INKVAR_MORALE] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "morale");
            story.variablesState[INKVAR_ALIGNMENT] = AttributeDatabase.GetAttributeValueFromPath(leaderId, "alignment");
        }


        /// <summary>
        /// Copy the recruit's attributes into the ink variables.
        /// </summary>
        private void SetStoryRecruitVariables(Character recruit)
        {
            // Subscribed to game.setRecruitEvent. Fills the RECRUIT_ ink variables from the
            // attribute database the same way the leader's are filled.
            int recruitId = recruit.id;
            story.variablesState[INKVAR_RECRUIT_ID] = recruitId;
            story.variablesState[INKVAR_RECRUIT_his] = AttributeDatabase.GetAttributeValueFromPath(recruitId, INKVAR_his);
            story.variablesState[INKVAR_RECRUIT_him] = AttributeDatabase.GetAttributeValueFromPath(recruitId, INKVAR_him);
            story.variablesState[INKVAR_RECRUIT_himself] = AttributeDatabase.GetAttributeValueFromPath(recruitId, INKVAR_himself);
            story.variablesState[INKVAR_RECRUIT_he] = AttributeDatabase.GetAttributeValueFromPath(recruitId, INKVAR_he);
            // As for the leader, the capitalised forms are read back from the lower-case variables
            // written just above.
            story.variablesState[INKVAR_RECRUIT_Him] = Caps((string)story.variablesState[INKVAR_RECRUIT_him]);
            story.variablesState[INKVAR_RECRUIT_His] = Caps((string)story.variablesState[INKVAR_RECRUIT_his]);
            story.variablesState[INKVAR_RECRUIT_Himself] = Caps((string)story.variablesState[INKVAR_RECRUIT_himself]);
            story.variablesState[INKVAR_RECRUIT_He] = Caps((string)story.variablesState[INKVAR_RECRUIT_he]);
            story.variablesState[INKVAR_RECRUIT_STRE] = AttributeDatabase.GetAttributeValueFromPath(recruitId, "strength");
            story.variablesState[INKVAR_RECRUIT_MIND] = AttributeDatabase.GetAttributeValueFromPath(recruitId, "mind");
            story.variablesState[INKVAR_RECRUIT_LUCK] = AttributeDatabase.GetAttributeValueFromPath(recruitId, "luck");
            story.variablesState[INKVAR_RECRUIT_MORA] = AttributeDatabase.GetAttributeValueFromPath(recruitId, "morale");
            story.variablesState[INKVAR_RECRUIT_ALIG] = AttributeDatabase.GetAttributeValueFromPath(recruitId, "alignment");
            story.variablesState[INKVAR_RECRUIT_NAME] = AttributeDatabase.GetAttributeValueFromPath(recruitId, "label");
            story.variablesState[INKVAR_RECRUIT_SURNAME] = AttributeDatabase.GetAttributeValueFromPath(recruitId, "surname");
            story.variablesState[INKVAR_RECRUIT_AGE] = AttributeDatabase.GetAttributeValueFromPath(recruitId, "age");
            story.variablesState[INKVAR_RECRUIT_GENDER] = AttributeDatabase.GetAttributeValueFromPath(recruitId, "gender");
        }

        /// <summary>
        /// Copy the player's state into the ink variables.
        /// </summary>
        private void SetStoryPlayerVariables(Player player)
        {
            // Writes ship, resources, initiative, crew, player id and turn count for the given
            // player.
            story.variablesState[INKVAR_SHIPNAME] = player.shipName;
            story.variablesState[INKVAR_RESOURCES] = player.resources;
            story.variablesState[INKVAR_INITIATIVE] = player.initiative;
            // Crew count is characters in hand plus characters on board, e.g. 2 in hand and 3 on
            // board give 5.
            story.variablesState[INKVAR_CREW_COUNT] = player.charactersInHand.Count + player.charactersOnBoard.Count;
            story.variablesState[INKVAR_CREW] = player.GetCrew().id;
            // Character selectors in choices (<alias=request>) draw from the same crew.
            companions = player.GetCrew();
            story.variablesState[INKVAR_PLAYERID] = player.id;
            story.variablesState[INKVAR_TURNSELAPSED] = this.game.turn;
            // With no current island, THIS_ISLAND keeps the value written last.
            if (this.game.currentIsland != null)
                story.variablesState[INKVAR_THISISLAND] = this.game.currentIsland.name;
        }

        /// <summary>
        /// Copy the location's state into the ink variables.
        /// </summary>
        private void SetStoryLocationVariables(Location location)
        {
            // TEAM counts the location team, while TEAM_ID holds the location's characters
            // database id and NPCS_ID its NPC database id.
            var team = location.GetTeam();
            story.variablesState[INKVAR_CHARACTERS] = location.GetCharacters().id;
            story.variablesState[INKVAR_NPCS] = location.GetNPCs().id;
            story.variablesState[INKVAR_TEAM] = team.Count;
            story.variablesState[INKVAR_TEAM_NAMES] = Character.MakeTeamNames(team);
            story.variablesState[INKVAR_THISLOCATION] = location.name;
        }

        /// <summary>
        /// Upper-cases only the first character and keeps the rest, e.g. 'himself' becomes
        /// 'Himself'. s must hold at least one character.
        /// </summary>
        string Caps(string s)
        {
            return char.ToUpper(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// Same as Continue(false): a display step that shows the next block or ends the chapter.
        /// </summary>
        public void Continue()
        {
            Continue(false);
        }

        /// <summary>
        /// Proceed to the next text in the stack. Stops if the script is a choice.
        /// </summary>
        public void Continue(bool headerStep = false)
        {
            // Display steps run only in the RESOLUTION and INTERLUDE phases. Header steps run in
            // any phase.
            if (game.currentPhase != GameSystem.GamePhase.RESOLUTION && game.currentPhase != GameSystem.GamePhase.INTERLUDE && !headerStep)
            { return; }

            Debug.Log("continue");
            // The previous step showed the last block, so this step clears the text and ends the
            // chapter without reading.
            if (endOfContent && !headerStep)
            {
                taskManager.AddPendingTask(textDisplayer.Clear(out float f));
                endOfContent = false;
                // The callback is copied and cleared before it runs, so it fires once, and
                // anything it starts can set a new callback without it being wiped.
                if (onEndOfContent != null) { var temp = onEndOfContent; onEndOfContent = null; temp?.Invoke(); return; }
                // Without a callback, the game's next-player step for the current phase ends the
                // chapter.
                if (game.currentPhase == GameSystem.GamePhase.RESOLUTION) game.NextPlayerResolution();
                else if (game.currentPhase == GameSystem.GamePhase.INTERLUDE) game.NextPlayerInterlude();
                else throw new Exception("WRONG PHASE NOPE NOPE");
                return;
            }

            // While choices wait and no read-ahead line is held, a display step does nothing. Only
            // a choose callback, which picks an ink choice first, moves the story on.
            if (story.currentChoices.Count > 0 && !holding) return;

            ClearTasks();
            if (GetInkBlock(out ELRIVIOTextContent txtContent, out List<ELRIVIOChoice> choices, out ELRIVIOTextContent choiceConsequence))
            {
                // Header steps stop here: the line's custom functions have run, but nothing is
                // displayed or queued.
                if (headerStep) return;
                AudioManager.PlaySFX("click_next_text");
                if (txtContent != null)
                    AddTextTask(textDisplayer.DisplayText(txtContent));
                if (choices != null)
                    AddTextTask(textDisplayer.DisplayChoices(choices));
                BuildMasterTask();
                // Nothing more to read, no choices and no held line: the next display step ends
                // the chapter.
                if (!story.canContinue && story.currentChoices.Count == 0 && !holding)
                    endOfContent = true;
            }
            else
            {
                // Nothing left to show, so the text is cleared and, for a display step, the
                // chapter ends now.
                taskManager.AddPendingTask(textDisplayer.Clear(out float f));

                if (headerStep) return;
                if (onEndOfContent != null) { var temp = onEndOfContent; onEndOfContent = null; temp?.Invoke(); return; }
                if (game.currentPhase == GameSystem.GamePhase.RESOLUTION) game.NextPlayerResolution();
                else if (game.currentPhase == GameSystem.GamePhase.INTERLUDE) game.NextPlayerInterlude();
                else throw new Exception("WRONG PHASE NOPE NOPE");
            }
            // Not reached on the early returns above, nor after a chapter ends through its
            // callback.
            inkContinueEvent?.Invoke(holding || endOfContent);
        }

        void ClearTasks()
        {
            // A new list is made instead of clearing the old one, so the list handed to the
            // previous MasterTask is left as it was.
            txtDisplayTasks = new List<Task>();
        }

        /// <summary>
        /// Wraps this block's text tasks in a master task, nests that in a gamestep, and chains the
        /// gamestep after the previous one; e.g. block 2's gamestep waits for block 1's.
        /// </summary>
        void BuildMasterTask()
        {
            var taskList = new List<Task>();
            txtDisplayMasterTask = new MasterTask(txtDisplayTasks, "txtDisplayMasterTask");
            taskList.Add(txtDisplayMasterTask);
            gamestep = new MasterTask(taskList, "gamestep");
            if (lastGamestep != null) gamestep.WaitFor(lastGamestep);
            lastGamestep = gamestep;
            taskManager.AddPendingTask(gamestep);
        }

        void AddTextTask(Task txtTask)
        {
            // Each new task is put at the front, and it waits for the task that was at the front
            // before. Tasks therefore run in the order they were added: text first, then choices.
            if (txtDisplayTasks.Count > 0)
                txtTask.WaitFor(txtDisplayTasks[0]);
            txtDisplayTasks.Insert(0, txtTask);
        }

        void DebugInkErrors()
        {
            // Logs each error the ink runtime reported while reading the last line.
            if (story.currentErrors != null && story.currentErrors.Count > 0)
            {
                foreach (string error in story.currentErrors)
                {
                    Debug.LogError(error);
                }
            }
        }

        /// <summary>
        /// Get the next piece of content from the ink script
        /// </summary>
        protected bool GetInkBlock(out ELRIVIOTextContent txtContent, out List<ELRIVIOChoice> choices, out ELRIVIOTextContent choiceConsequence)
        {
            txtContent = null;
            choices = null;
            choiceConsequence = null;

            // Nothing to read and no held line: no block.
            if (!story.canContinue && !holding)
            { return false; }

            Ink.Runtime.Choice fallback;

            string storyLine = string.Empty;
            // Reads lines until one is non-empty once its custom functions are run and removed and
            // it is trimmed, or until the story stops.
            do
            {
                // A held line was already read by the previous read-ahead and sits in
                // story.currentText, so the story is not advanced.
                if (holding)
                {
                    storyLine = ReplaceNewlines(story.currentText);
                }
                else
                {
                    storyLine = story.Continue();
                    storyLine = ReplaceNewlines(storyLine);
                    DebugInkErrors();
                }
                holding = false;

                Debug.Log("<color=#CCCCCC>read " + storyLine + "</color>");

                // Custom function calls found in the line are handed to the function library, and
                // the returned text is what remains to show.
                storyLine = InkParser.ParseCustomFunctions(storyLine, (funcName, args)
                => { inkFunctionLibrary.RunCustomFunction(funcName, args); });

                storyLine = storyLine.Trim();
            }
            while (story.canContinue && storyLine.Length == 0);


            string storyLinePost = string.Empty;
            // Read-ahead: consumes lines until a non-empty one is found and held for the next
            // call, or the story stops or offers choices. Empty lines read here still run their
            // custom functions. E.g. with 'A', an empty line and 'B' before choices, this call
            // shows 'A' and holds 'B'. The next call shows 'B' together with the choices.
            while (story.canContinue && !holding && story.currentChoices.Count == 0)
            {
                storyLinePost = story.Continue();
                storyLinePost = ReplaceNewlines(storyLinePost);
                Debug.Log("<color=#CCCCCC>readpost " + storyLinePost + "</color>");

                storyLinePost = InkParser.ParseCustomFunctions(storyLinePost, (funcName, args)
                => { inkFunctionLibrary.RunCustomFunction(funcName, args); });
                storyLinePost = storyLinePost.Trim();
                if (storyLinePost.Length > 0)
                    holding = true;
            }

            // An empty line after all the reading means nothing to show. Continue treats that as
            // the end of the chapter.
            if (storyLine.Trim().Length > 0)
            {
                txtContent = new ELRIVIOTextContent(storyLine);

                // Choices are built only when no line is held, so they come with the last text
                // before them.
                if (story.currentChoices.Count > 0 && !holding)
                {
                    foreach (var i in story.currentChoices)
                    {
                        Debug.Log(i);
                    }
                    choices = ProcessInkChoices(story.currentChoices, out fallback);
                    // A fallback that survives is chosen at once, and the line it outputs is read
                    // and dropped.
                    if (fallback != null)
                    {
                        story.ChooseChoiceIndex(fallback.index);
                        story.Continue();
                    }
                    AudioManager.PlaySFX("ask_question");
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns ink choices into game choices. Tagged choices that find no character or object are
        /// dropped. A fallback is returned only when no choice other than a test choice was
        /// counted.
        /// </summary>
        List<ELRIVIOChoice> ProcessInkChoices(List<Ink.Runtime.Choice> _inkChoices, out Ink.Runtime.Choice _fallback)
        {

            var choices = new List<ELRIVIOChoice>();  // List of ELRIVIOChoices
            var testChoices = new List<ELRIVIOTestChoice>(); // List of ELRIVIOTestChoices
            _fallback = null;                   // Fallback chosen when all other choices request a specific character
            int choiceCount = 0;                // Number of choices
            int objectChoiceCount = 0;          // Number of object choices

            // Each ink choice is checked against the tag parsers in a fixed order: object, test,
            // companion, character, fallback, choice-dependent, and otherwise regular. The first
            // match decides its kind.
            for (int i = 0; i < _inkChoices.Count; i++)
            {

                _inkChoices[i].text = ReplaceNewlines(_inkChoices[i].text);

                // Object choices
                if (InkParser.ParseItemChoice(_inkChoices[i], out string text, out string objectRequest, out int specifyDatabase))
                {
                    // An object choice is dropped when its character tag finds no character or its
                    // request matches no object. Inappropriate matches alone do not keep it.
                    InkParser.ParseCharacterChoice(_inkChoices[i], characterAliases, companions, out string notUsed, out Character character, out bool noCharacter);
                    if (!noCharacter && ObjectChoiceRequest(objectRequest, specifyDatabase, out var objectOptions, out var inappropriateOptions))
                    {
                        var choice = ObjectChoice(InkParser.RemoveCharacterTag(text), objectRequest, _inkChoices[i].index, character, specifyDatabase, objectOptions, inappropriateOptions);
                        choices.Add(choice);
                        if (character != null) characterAliases.RegisterCharacterChoice(character);
                        objectChoiceCount++; choiceCount++;
                    }
                    continue;

                }

                // Test choices
                if (InkParser.ParseTestChoice(_inkChoices[i], out text, out string request))
                {
                    var choice = TestChoice(text, _inkChoices[i].index, request);

                    choiceCount++;
                    choices.Add(choice);
                    testChoices.Add(choice);
                    continue;
                }

                // Companions chocies
                if (InkParser.ParseCompanionChoice(_inkChoices[i], out text, out objectRequest, out specifyDatabase))
                {
                    // Companion choices carry no character of their own.
                    choices.Add(CharacterChoice(text, _inkChoices[i].index, null));
                    choiceCount++;
                    continue;
                }

                // Character choices
                if (InkParser.ParseCharacterChoice(_inkChoices[i], characterAliases, companions, out text, out Character foundCharacter, out bool noChar))
                {
                    // A character tag that finds no character drops the choice, and its text is
                    // left unchanged.
                    if (!noChar)
                    {
                        _inkChoices[i].text = text;
                        choices.Add(CharacterChoice(text, _inkChoices[i].index, foundCharacter));
                        characterAliases.RegisterCharacterChoice(foundCharacter);
                        choiceCount++;
                    }
                    continue;
                }

                // Fallback chocies
                if (InkParser.ParseFallbackChoice(_inkChoices[i], out text))
                {
                    // A fallback is neither shown nor counted. If several are present, the last
                    // one found is kept.
                    _fallback = _inkChoices[i];
                    _inkChoices[i].text = text;
                    continue;
                }

                // Choice dependant choice
                if (InkParser.ParseChoiceDependentChoice(_inkChoices[i], out text, out int min, out int max))
                {
                    // Shown only when the number of choices counted so far lies between min and
                    // max inclusive. E.g. with min 0 and max 0 it appears only if no earlier
                    // choice was counted. Test choices count here even if they are dropped later.
                    if (choiceCount >= min && choiceCount <= max)
                    {
                        var choice = RegularChoice(text, _inkChoices[i].index);
                        choices.Add(choice);
                        choiceCount++;
                    }
                    continue;
                }

                // Normal choice
                var _choice = RegularChoice(_inkChoices[i].text, _inkChoices[i].index);
                choices.Add(_choice);
                choiceCount++;
            }

            // Assigns characters to test choices and removes unassigned ones from the list.
            if (testChoices.Count > 0) ComputeTestChoices(testChoices, ref choices);
            characterAliases.EmptyChoiceCharacters();
            // Test choices are taken out of the count, so the fallback survives only when every
            // counted choice was a test choice or none was counted.
            choiceCount -= testChoices.Count;

            if (choiceCount > 0)
            {
                _fallback = null;
            }

            return choices;
        }

        /// <summary>
        /// Hands each current character to at most one test choice, best scores first, and writes
        /// the matching CHOICE_ slot variables.
        /// </summary>
        void ComputeTestChoices(List<ELRIVIOTestChoice> testChoices, ref List<ELRIVIOChoice> output)
        {
            var results = new List<ChoiceTestResult>(); // Result of each character in all choices
            var chars = new List<Character>();
            chars.AddRange(game.currentCharacters);
            // Copied before testChoices starts shrinking, so each choice keeps its original slot.
            var slots = new List<ELRIVIOTestChoice>(testChoices); // Slot of each choice: its place among all the test choices


            // Every character in game.currentCharacters is scored on every test choice, and only
            // scores above zero become candidates.
            for (int c = 0; c < testChoices.Count; c++)  //  Go throug each TestChoice
            {
                for (int i = 0; i < chars.Count; i++)  // Go throug each character
                {
                    inkFunctionLibrary.evaluatedObjectId = chars[i].id;  // Allows for object properties
                    // As in : test(S[stre] - cav[strength].weight)
                    float score = QueryHelper.Evaluate<float>(chars[i], testChoices[c].request); // Evaluate character score
                    if (score > 0)
                    {
                        var res = new ChoiceTestResult(score, testChoices[c], chars[i]); // Store result
                        results.Add(res);
                    }
                }
            }

            // Best score first. List.Sort is not stable, so candidates with equal scores may come
            // in either order.
            results.Sort((ChoiceTestResult a, ChoiceTestResult b) => { return b.score.CompareTo(a.score); }); // Order results best to worst
            // Greedy pass: a candidate is used only if both its character and its choice are still
            // free. E.g. with Ann 5 and Bo 3 on T0 and Ann 4 on T1, Ann takes T0. Ann/T1 is
            // skipped because Ann is taken, and Bo/T0 because T0 is taken, so T1 stays unassigned.
            while (results.Count > 0 && chars.Count > 0 && testChoices.Count > 0)
            {
                Toolkit.OverflowControl("unspecified");
                if (chars.Contains(results[0].character))
                {
                    if (testChoices.Contains(results[0].choice))
                    {
                        int index = slots.IndexOf(results[0].choice);
                        // The ink slot is the choice's position among all the test choices, as in
                        // $ChoiceTestCompute: with tests T0, T1, T2, T1 uses slot B whatever was
                        // taken before it.
                        story.variablesState[INKVAR_CHOICE_ISVALID[index]] = true;
                        story.variablesState[INKVAR_CHOICE_CHAR_ID[index]] = results[0].character.id;
                        story.variablesState[INKVAR_CHOICE_CHAR[index]] = AttributeDatabase.GetAttributeValueFromPath(results[0].character.id, "label");
                        chars.Remove(results[0].character);
                        testChoices.Remove(results[0].choice);
                        // The assigned character becomes the choice's character, and %LABEL% in
                        // its text is replaced by that character's label.
                        results[0].choice.character = results[0].character;
                        results[0].choice.text = results[0].choice.text.Replace("%LABEL%", (string)AttributeDatabase.GetAttributeValueFromPath(results[0].character.id, "label"));
                    }
                }
                results.RemoveAt(0);
            }

            // Test choices left without a character are removed from the shown choices, and their
            // slot variables are not written.
            foreach (ELRIVIOTestChoice t in testChoices)
            {
                output.Remove(t);
            }
        }

        /// <summary>
        /// Object choices get two callbacks: objectChooseCallback writes the picked object into ink
        /// variables, and chooseCallback picks the ink choice and resumes.
        /// </summary>
        ELRIVIOObjectChoice ObjectChoice(string text, string request, int index, Character character, int specifyDatabase, List<AttributeDatabase> options, List<AttributeDatabase> inappropriateOptions)
        {
            var choice = new ELRIVIOObjectChoice();
            choice.text = text;
            choice.request = request;
            choice.character = character;
            choice.objectOptions = options;
            choice.inappropriateOptions = inappropriateOptions;
            choice.objectChooseCallback = ChooseObjectCallback();
            choice.chooseCallback = ChooseCallback(choice);
            choice.inkIndex = index;
            return choice;
        }

        /// <summary>
        /// Searches the inventory, or the database with the given id when _specifyDatabase is zero
        /// or more. Returns true when at least one suitable object is found; inappropriate matches
        /// are returned separately and do not count.
        /// </summary>
        bool ObjectChoiceRequest(string _request, int _specifyDatabase, out List<AttributeDatabase> results, out List<AttributeDatabase> inappropriates)
        {
            EnumerableDatabase database = inventory;
            if (_specifyDatabase >= 0) database = UniqueObject<DataElement>.FindById<EnumerableDatabase>(_specifyDatabase);
            Queries.NewQuery_Advanced(database, _request, out results, out inappropriates);
            return results.Count > 0;
        }

        /// <summary>
        /// character may be null, as it is for companion choices.
        /// </summary>
        ELRIVIOChoice CharacterChoice(string text, int index, Character character)
        {
            var choice = new ELRIVIOChoice();
            choice.text = text;
            choice.character = character;
            choice.chooseCallback = ChooseCallback(choice);
            choice.inkIndex = index;
            return choice;
        }

        /// <summary>
        /// The character is filled in later by ComputeTestChoices, and TestChooseCallback makes it
        /// the leader.
        /// </summary>
        ELRIVIOTestChoice TestChoice(string text, int index, string request)
        {
            var choice = new ELRIVIOTestChoice();
            choice.text = text;
            choice.request = request;
            choice.chooseCallback = TestChooseCallback(choice);
            choice.inkIndex = index;
            return choice;
        }

        ELRIVIOChoice RegularChoice(string text, int index)
        {
            var choice = new ELRIVIOChoice();
            choice.text = text;
            choice.chooseCallback = ChooseCallback(choice);
            choice.inkIndex = index;
            return choice;
        }

        /// <summary>
        /// Picks the ink choice, reads and drops the line that follows it, then shows the next
        /// block with a display step.
        /// </summary>
        Action ChooseCallback(ELRIVIOChoice _choice)
        {
            return () =>
            {
                Debug.Log("choose " + _choice.inkIndex);
                Debug.Log(story.currentChoices.Count);
                AudioManager.PlaySFX("click_choice");
                chosenChoice = _choice;
                story.ChooseChoiceIndex(_choice.inkIndex);
                story.Continue();
                Continue();
            };
        }

        /// <summary>
        /// Same as ChooseCallback, but first makes the character assigned to the test choice the
        /// leader.
        /// </summary>
        Action TestChooseCallback(ELRIVIOTestChoice _choice)
        {
            return () =>
            {
                AudioManager.PlaySFX("click_choice");
                chosenChoice = _choice;
                game.SetLeader(_choice.character);
                story.ChooseChoiceIndex(_choice.inkIndex);
                story.Continue();
                Continue();
            };
        }

        /// <summary>
        /// Writes the object's id, its 'attributes.label' value and the inappropriate flag as 1 or
        /// 0 into the CHOICE_ variables. It does not pick an ink choice itself.
        /// </summary>
        Action<AttributeDatabase, bool> ChooseObjectCallback()
        {
            return (_object, _inappropriate) =>
            {
                story.variablesState[INKVAR_CHOICE_OBJECT] = _object.id;
                story.variablesState[INKVAR_CHOICE_NAME] = _object.GetValueFromPath("attributes.label");
                story.variablesState[INKVAR_CHOICE_INAPPROPRIATE] = _inappropriate ? 1 : 0;
            };
        }

        /// <summary>
        /// Turns each '@' into a line break and trims the result; e.g. 'Hi@there ' becomes 'Hi', a
        /// line break, then 'there'.
        /// </summary>
        string ReplaceNewlines(string txt)
        {
            return txt.Replace(InkFlow.INKVAR_NEWLINE, '\n').Trim();
        }
    }
}
