/*
 * Runs a whole match as a turn loop driven by callbacks. It sets up players and crews, then each
 * turn either reveals an island and goes through placement, combat and challenges, replacement,
 * benefit, resolution and interludes, or, once enough map pieces are collected, plays an
 * archipelago round that ends the game. Each phase raises an Action event and then waits for a
 * listener to call back a public step method such as NextPlayerPlacement,
 * ResolveCombatWithAttribute, NextCombat, BeginResolutionPhase, NextPlayerResolution,
 * NextPlayerInterlude, NextPlayerArchipelago or NextPlayerIntro. All phases share the same state:
 * currentPlayerIndex points into alivePlayers, activePlayers says who still has to act, and
 * currentResolvingLocationIndex walks resolutionOrder. BeginGame has to run after Awake, because
 * Awake supplies settings, and InitGame supplies refLib and the player lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VelneTo
{
    public class GameSystem : MonoBehaviour
    {
        //###################################
        // ATTRIBUTES

        // VARIABLES
        [SerializeField]
        // Character teams
        [ReadOnly]
        public Player[] players;

        Player initiativePlayer;

        // Game attributes
        public GamePhase currentPhase;

        /// <summary>
        /// Replaced by NewIsland at the start of every non-archipelago turn. Its ships array is
        /// indexed like players, and EndOfTurn uses that index to send leftover characters home.
        /// </summary>
        public Island currentIsland;

        /// <summary>
        /// NewGameTurn compares the value of turn before incrementing it, so with 100 the turns
        /// numbered 1 to 101 are played and the 102nd call ends the game.
        /// </summary>
        public int turnLimit = 100;

        /// <summary>
        /// Overwritten in Awake with Settings.instance, so a value assigned in the inspector does
        /// not survive.
        /// </summary>
        public Settings settings;

        public DeckSystem deckSystem;

        /// <summary>
        /// Used both for the random crew mates each player starts with and for random recruits.
        /// Every copy is passed through CharacterRandomizer.Randomize after it is instantiated.
        /// </summary>
        public CharacterTemplate randomBaseCharacterTemplate;

        /// <summary>
        /// Instantiated anew each time the archipelago phase starts.
        /// </summary>
        public LocationTemplate archipelagoTemplate;

        Location archipelagoLocation;

        /// <summary>
        ///  Database of all Crews.
        /// </summary>
        public static EnumerableDatabase allCrews;

        // State attributes :
        [System.NonSerialized]
        public List<Player> activePlayers;

        /// <summary>
        /// Order matters here. AssignInitiative sorts this list each turn, currentPlayerIndex
        /// indexes into it, and a player is removed at the start of a turn if it has no characters
        /// left after recalling its board.
        /// </summary>
        [System.NonSerialized]
        public List<Player> alivePlayers;

        /// <summary>
        /// Locations in the order they were first occupied during the current island. The combat
        /// pass and the resolution pass both walk this list. A failed challenge removes its
        /// location from the list.
        /// </summary>
        public List<Location> resolutionOrder;

        /// <summary>
        /// Index into alivePlayers, not into players.
        /// </summary>
        public int currentPlayerIndex;

        /// <summary>
        /// Shared by the combat pass and the resolution pass. Each pass resets it to 0 when it
        /// starts.
        /// </summary>
        private int currentResolvingLocationIndex;

        /// <summary>
        /// Characters the current narrative step works with. During resolution it is a copy of the
        /// location's team. During interlude, archipelago and intro it is the player's whole crew.
        /// </summary>
        [System.NonSerialized]
        public List<Character> currentCharacters;

        [System.NonSerialized]
        public Character currentLeader;

        /// <summary>
        /// Set to true when the interlude phase begins. If it is still true when the last player
        /// finishes, NextPlayerInterlude raises no endOfInterludesEvent.
        /// </summary>
        public bool noInterludeHasPlayed;

        /// <summary>
        /// Built by ResolveCombat only for contested locations. It holds one Team per owning player
        /// and is read by ResolveCombatWithAttribute.
        /// </summary>
        Dictionary<Player, Team> combatTeams;

        /// <summary>
        /// Holds the same list object that the location's GetTeam returned when the combat or
        /// challenge began.
        /// </summary>
        List<Character> allCombatCharacters;

        /// <summary>
        /// The challenge drawn at random in ResolveCombat. ResolveChallengeWithAttribute compares
        /// against its amount.
        /// </summary>
        Challenge currentChallenge;

        public int turn;

        private string gameStory = string.Empty;

        // EVENTS
        public Action gameEndEvent;

        /// <summary>
        /// StartResolvingLocation always passes null as the string argument.
        /// </summary>
        public Action<Player, Location, string> resolveLocationEvent;

        public Action startResolutionPhaseEvent;

        public Action<Island> newIslandEvent;

        public Action<Player> playerPlacementTurnEvent;

        public Action<Character> setLeaderEvent;

        public Action<Character> setRecruitEvent;

        public Action<Character, List<string>> applyModifiersEvent;

        public Action<Player, int> updateInitiativeEvent;

        public Action<Player, int> updateResourcesEvent;

        public Action<Player, int> updateMapEvent;

        public Action<int, string, string> updateTraitsEvent;

        public Action<int, string, int> objValueChangedEvent;

        /// <summary>
        /// The arguments are the location, the attribute, the winners and the losers. In the
        /// challenge case one of the two lists is null: losers are null on success, winners are
        /// null on failure.
        /// </summary>
        public Action<Location, string, List<Character>, List<Character>> combatResolutionEvent;

        /// <summary>
        /// Raised before a contested combat. The outcome is only computed when
        /// ResolveCombatWithAttribute is called, and NextCombat has to be called after that to move
        /// on.
        /// </summary>
        public Action<Location> combatLotteryEvent;

        /// <summary>
        /// Raised before a challenge. The outcome is computed by ResolveChallengeWithAttribute.
        /// </summary>
        public Action<Location> challengeLotteryEvent;

        public Action<Location> challengeEvent;

        /// <summary>
        /// Raised before the characters actually move and before the action is spent, so listeners
        /// still see the previous state.
        /// </summary>
        public Action<PlacementMoveResult> placeCharacterEvent;

        public Action<Player> playerInterludeEvent;

        public Action endOfInterludesEvent;

        public Action endOfResolutionEvent;

        public Action endOfIntroEvent;

        /// <summary>
        /// Last value returned by introEvent. Once it is true, the next NextPlayerIntro call closes
        /// the intro.
        /// </summary>
        public bool playedLastIntro;

        /// <summary>
        /// The narrative system for archipelago phase.
        /// Uses active player to select card from its pool.
        /// </summary>
        public Action<Player> archipelagoEvent;

        /// <summary>
        /// Start the optional archipelago phase.
        /// Sets active and current players.
        /// </summary>
        public Action<Player> archipelagoStartEvent;

        /// <summary>
        /// The narrative system for introduction.
        /// Picks up story phrases to tell.
        /// Uses active player to select card from its pool.
        /// </summary>
        public narrationEvent introEvent;
        /// <summary>
        /// Returns true when the intro step it just played was the last one. It also outputs the
        /// player whose crew that step featured, or null.
        /// </summary>
        public delegate bool narrationEvent(out Player activePlayer);

        /// <summary>
        /// Start the introduction phase.
        /// Sets active and current players
        /// </summary>
        public Action introStartEvent;

        public Action<Player> narrativeEvent;

        /// <summary>
        /// Raised after an action has already been subtracted, and before EndOfTurn is triggered
        /// when actions run out.
        /// </summary>
        public Action<Player> spendActionEvent;

        /// <summary>
        /// Assigned in InitGame. Location and character creation depends on it, so those paths fail
        /// before BeginGame or RestartGame has run.
        /// </summary>
        private ReferenceLibrary refLib;

        //###################################
        // OPERATIONS

        // EVENT REACTIONS
        private void Awake()
        {
            // A new crew database is created on every Awake. It is static, so it is shared by
            // every GameSystem instance.
            allCrews = new EnumerableDatabase("allCrews");
            settings = Settings.instance;
        }

        void Start()
        {
            // new game
            Toolkit.InitXXHash(Random.Range(0, 100000));

        }

        public void BeginGame()
        {
            InitGame();

            if (settings.skipIntro)
            {
                // Without an intro the turn starts straight away, with the order of alive players
                // randomised.
                alivePlayers.Shuffle();
                NewGameTurn();
            }
            else
            {
                // The intro path does not start a turn here. It finishes with endOfIntroEvent, and
                // some listener has to start the first turn after that.
                PlayIntro();
            }
        }

        private void InitGame()
        {
            refLib = ReferenceLibrary.Instance();

            turn = 0;

            //CREATE ALL PLAYERS
            players = new Player[settings.playerCount];

            // A copy of the setup list is consumed from the front, so player i receives
            // playerSetup[i] in order.
            List<StarterCharacter> startingCharacters = new List<StarterCharacter>(settings.playerSetup);

            // Stops at whichever is smaller of playerCount and the number of setup entries.
            for (int i = 0; i < settings.playerCount && i < settings.playerSetup.Length; i++)
            {
                StarterCharacter starter = startingCharacters[0];
                startingCharacters.Remove(starter);

                players[i] = new Player();
                players[i].Init(i, starter);

                // Each player gets its own Clone of every base power, so regaining or spending a
                // power only affects that player.
                players[i].powers = new List<Power>();
                foreach (Power power in settings.basePowers)
                {
                    players[i].powers.Add(power.Clone());
                }

                // Each crew is the starter's character plus characterCountAtStart-1 randomised
                // ones. For example, a value of 3 gives the starter plus 2 random characters.
                players[i].AddCrewMate(refLib.InstantiateTemplate(starter.template) as Character);

                for (int j = 0; j < settings.characterCountAtStart-1; j++)
                {
                    Character aCharacter = refLib.InstantiateTemplate(randomBaseCharacterTemplate) as Character;
                    CharacterRandomizer.Randomize(aCharacter);

                    players[i].AddCrewMate(aCharacter);
                }
            }

            // Starts in players order. It is reordered later by shuffling and by AssignInitiative.
            alivePlayers = new List<Player>(players);

            foreach (Player p in players)
            {
                // Starting resources are applied after Init and replace whatever Init set.
                p.resources = settings.startResources;

                foreach (Character c in p.charactersInHand)
                {
                    // Links every starting character to its owner. Placement, combat and
                    // challenges all move characters through c.player.
                    c.player = p;
                }
            }
                       
            activePlayers = new List<Player>();
            resolutionOrder = new List<Location>();
        }

        public void NewGameTurn()
        {
            currentPhase = GamePhase.PLACEMENT;

            // Post-increment: the limit is checked against the previous turn number, and the new
            // value is what the rest of this turn sees.
            if (turn++ > turnLimit)
            {
                EndGame();
                return;
            }

            // RESET ISLAND      
            deckSystem.OnNewTurn();

            //INIT PLAYERS
            for (int i = 0; i < players.Length; i++)
            {
                players[i].usedTelescope = false;
                players[i].RegainPowers();

                players[i].actions = settings.actionMaxCount;
                // Characters left on the board from the previous island return to the hand before
                // anything else checks hand sizes.
                players[i].charactersInHand.AddRange(players[i].charactersOnBoard);
                players[i].charactersOnBoard.Clear();
                // Skipped on the first turn, because turn is already 1 at this point.
                if (turn > 1) { NavigationFee(i); }
                if (players[i].charactersInHand.Count == 0)
                {
                    // A player whose hand and board are both empty after the recall is eliminated.
                    // Calling Remove again for a player who is already gone changes nothing.
                    alivePlayers.Remove(players[i]);
                }

                foreach (Character c in players[i].charactersInHand)
                {
                    // Since the board was just recalled, this gives +1 experience to every
                    // character a player still owns.
                    c.experience++;
                }
            }

            // *** END GAME CHECK ***
            if (alivePlayers.Count == 1 && players.Length > 1)
            {
                // Reached only when more than one player started and exactly one is left alive.
                gameStory += "WINNER : " + alivePlayers[0].name + "\n";
                Debug.Log(gameStory);
                EndGame();
                return; // avoid erasing the player_won mode
            }
            else if (alivePlayers.Count == 0)
            {
                gameStory += "NO WINNER\n";
                Debug.Log(gameStory);
                EndGame();
                return;
            }

            //  *** CHECK MAPPIECES ***
            AssignInitiative();
            // Compares the map pieces of all players combined against the target. Reaching it
            // replaces the island with the final archipelago round.
            if (GetMapPiecesCount() < settings.mapPiecesTarget)
            {
                NewIsland();
                InitPlacementPhase();
            }
            else
            {
                InitArchipelagoPhase();
            }
        }

        /// <summary>
        /// Returns the amount of map pieces collected by all players.
        /// </summary>
        public int GetMapPiecesCount()
        {
            // Sums over players, so pieces held by eliminated players still count.
            int collected = 0;
            foreach (Player p in players)
            {
                collected += p.mapPieces;
            }
            return collected;
        }

        private void EndGame()
        {
            currentPhase = GamePhase.ENDGAME;
            // The phase is set before the event fires, so listeners already see ENDGAME.
            if (gameEndEvent != null)
            {
                gameEndEvent();
            }
        }

        public void RestartGame()
        {
            // Starts a turn directly and never plays the intro.
            InitGame();
            NewGameTurn();
        }

        public void PrintGameStory()
        {
            Debug.Log(gameStory);
        }

        private void NavigationFee(int playerId)
        {
            // The fee is all-or-nothing. For example, with a fee of 2 and resources of 1, the
            // player keeps 1 and pays nothing.
            if (players[playerId].resources >= settings.navigationFeeAmount)
            {
                players[playerId].resources -= settings.navigationFeeAmount;
            }
        }

        private void AssignInitiative()
        {
            // The shuffle randomises the order of tied players before sorting by initiative,
            // highest first. For example, A=3, B=5, C=3 gives B first, then A and C in random
            // order.
            alivePlayers.Shuffle();
            alivePlayers.Sort(delegate (Player a, Player b)
            {
                return b.initiative - a.initiative;
            });
            // Initiative is cleared after sorting, so what players earn during a turn decides the
            // order of the next turn.
            foreach (Player p in players)
            {
                p.initiative = 0;
            }
        }

        public void SetInitiative(Player p, int value)
        {
            int oldValue = p.initiative;
            p.initiative = value;
            if (updateInitiativeEvent != null)
            {
                // Listeners receive the change, not the new value. For example, going from 2 to 5
                // sends 3.
                updateInitiativeEvent(p, p.initiative-oldValue);
            }
        }

        public void SetResources(Player p, int value)
        {
            var oldValue = p.resources;
            p.resources = value;
            if (updateResourcesEvent != null)
            {
                // Like SetInitiative, the event carries the difference between the new and old
                // resources.
                updateResourcesEvent(p, p.resources-oldValue);
            }
        }

        public void AddMap(Player p, int value)
        {
            // Adds value rather than replacing, and the event carries that same value.
            p.mapPieces += value;
            if (updateMapEvent != null)
            {
                updateMapEvent(p, value);
            }
        }

        public void ValueChanged(int id, string path, int value)
        {
            if (objValueChangedEvent != null)
            {
                objValueChangedEvent(id, path, value);
            }
        }

        public void TraitAdded(int id, string path, string description)
        {

            // The event is only relayed when the id resolves to a Character. Other ids are dropped
            // without any event.
            Character target = UniqueObject<DataElement>.FindById<Character>(id);
            if (target == null) return;

            if (updateTraitsEvent != null)
            {
                updateTraitsEvent(id, path, description);
            }
        }

        // ******** PHASES ********
        // First : Revelation of a new Island of Locations
        private void NewIsland()
        {
            MusicManager.PlayRandomMusic();
            currentIsland = RandomIsland(players.Length);

            if (newIslandEvent != null)
            {
                newIslandEvent(currentIsland);
            }            
        }

        private Island RandomIsland(int playerCount)
        {
            // ** generate number of locations **
            Island result = new Island();

            // The integer Random.Range excludes its maximum. With 3 players this gives 2 (ceil of
            // 1.5) up to 8, which the next line caps at 7.
            int locationsNum = Random.Range(Mathf.CeilToInt(playerCount / 2f), playerCount * 2 + 3);
            if (locationsNum > 7) { locationsNum = 7; }

            // CUSTOM SETUP
            if (turn <= 2)
            {
                locationsNum = 5;
            }

            result.locations = new Location[locationsNum];

            // generate locations
            for (int i = 0; i < result.locations.Length; i++)
            {
                result.locations[i] = RandomLocation(result);
            }

            // One ship per entry in players, including eliminated players, so ships[i] always
            // belongs to players[i].
            result.ships = new Location[players.Length];

            // generate ships
            for(int i = 0; i < result.ships.Length; i++)
            {
                result.ships[i] = ShipLocation(players[i]);
            }

            result.name = IslandRandomizer.RandomizeName(result);

            return result;
        }

        private Location RandomLocation(Island island)
        {
            // The deck is picked by weight, with each deck weighted by Weight(island, turn). The
            // island passed in is still being filled, so earlier slots hold locations and later
            // slots are still null.
            EventDeck deck = Toolkit.WeightedRandom(deckSystem.decks, (EventDeck a) => { return a.Weight(island, turn); }, Toolkit.GetRandomIterator());
            EventCard card = deck.Pick();

            return PrepareLocation(card);
        }

        private Location ShipLocation(Player _player)
        {
            EventDeck deck = deckSystem.GetShipDeck();
            EventCard card = deck.Pick();

            Location ship = PrepareLocation(card);
            // Only this player can place on its ship, whatever the phase. TryPlaceCharacters
            // checks this before anything else.
            ship.exclusivePlayer = _player;
            return ship;
        }

        private Location PrepareLocation(EventCard card)
        {
            Location location = refLib.InstantiateTemplate(card.template.locationTemplate) as Location;
            location.inkPath = card.template.inkPath;
            location.description = card.template.description;
            location.benefit = card.template.benefit;
            location.challenges = Challenge.FromChallengeTemplateList(card.template.challenges);
            location.card = card;

            // The label is also written to the attribute database under the location's id, so
            // attribute lookups by path can find it.
            AttributeDatabase.SetAttributeValueFromPath(location.id, "label", card.template.name);
            location.name = card.template.name;

            // recruits if any
            if (card.template.recruitInfoList.Count > 0)
            {
                // put recruits on location
                for(int i = 0; i < card.template.recruitInfoList.Count; i++)
                {
                    AddRecruitFromRecruitInfo(location,card.template.recruitInfoList[i]);
                }
            }

            return location;
        }

        public int AddRecruitFromRecruitInfo(Location location,EventCardTemplate.RecruitInfo info)
        {
            Character recruit;
            var ri = info;
            // A random recruit comes from the shared base template and is randomised. Otherwise
            // the recruit is created from the template given in the info.
            if (ri.randomRecruit)
            {
                recruit = refLib.InstantiateTemplate(randomBaseCharacterTemplate) as Character;
                CharacterRandomizer.Randomize(recruit);
            }
            else
            {
                recruit = refLib.InstantiateTemplate(ri.recruitTemplate) as Character;
            }

            // Modifiers are handed to listeners only when there are some. With no listener they
            // are silently not applied.
            if (ri.recruitModifiers.Count > 0)
            {
                if (applyModifiersEvent != null)
                {
                    applyModifiersEvent(recruit, ri.recruitModifiers);
                }
            }

            location.AddRecruit(recruit);

            // The hidden flag is set after AddRecruit has placed the recruit at the location.
            if (info.hidden)
            {
                recruit.hidden = true;
            }

            // Returns the new recruit's id so callers can look it up later.
            return recruit.id;
        }

        // Second : Placement phase
        private void InitPlacementPhase()
        {
            // A fresh order list for each island. Locations are appended as they are first
            // occupied.
            resolutionOrder = new List<Location>();
            activePlayers = new List<Player>(alivePlayers);

            // start placement
            currentPhase = GamePhase.PLACEMENT;
            // Index 0 is the player with the highest initiative, because AssignInitiative has just
            // sorted alivePlayers.
            currentPlayerIndex = 0;

            if (playerPlacementTurnEvent != null)
            {
                playerPlacementTurnEvent(GetCurrentPlayer());
            }
        }

        public PlacementMoveResult TryPlaceCharacters(Character character, Location location)
        {
            List<Character> characters = new List<Character>();
            characters.Add(character);
            return TryPlaceCharacters(characters,location);
        }

        public PlacementMoveResult TryPlaceCharacters(List<Character> characters, Location location)
        {
            // The team is read before anything is placed, so it reflects who was already at the
            // location.
            var locationTeam = location.GetTeam();

            // is the location exclusive ?
            if (location.exclusivePlayer != null && location.exclusivePlayer != GetCurrentPlayer())
            {
                if (placeCharacterEvent != null)
                {
                    placeCharacterEvent(PlacementMoveResult.FAIL);
                }
                return PlacementMoveResult.FAIL;
            }
            if (currentPhase == GamePhase.PLACEMENT)
            {
                // During placement, an occupied location still accepts characters, which leads to
                // a fight later. Only an empty location is appended to resolutionOrder, so each
                // location is listed once.
                if (locationTeam != null && locationTeam.Count > 0)
                {
                    // struggle !
                    if (placeCharacterEvent != null)
                    {
                        placeCharacterEvent(PlacementMoveResult.SUCCESS);
                    }
                    PlaceCharacters(GetCurrentPlayer().id, characters, location);
                    return PlacementMoveResult.SUCCESS;
                }
                else
                {
                    resolutionOrder.Add(location);
                    if (placeCharacterEvent != null)
                    {
                        placeCharacterEvent(PlacementMoveResult.SUCCESS);
                    }
                    PlaceCharacters(GetCurrentPlayer().id, characters, location);
                    return PlacementMoveResult.SUCCESS;
                }
            }
            else if (currentPhase == GamePhase.COMBAT)
            {
                // Replacement after combat uses the COMBAT rules. A location held by another
                // player is refused, and its owner is taken from the first character there.
                if (locationTeam != null && locationTeam.Count > 0 && locationTeam[0].player != GetCurrentPlayer())
                {
                    if (placeCharacterEvent != null)
                    {
                        placeCharacterEvent(PlacementMoveResult.FAIL);
                    }
                    return PlacementMoveResult.FAIL;
                }
                // Any location with challenges is closed during replacement, including one the
                // player already holds.
                if (location.challenges.Count > 0)
                {
                    if (placeCharacterEvent != null)
                    {
                        placeCharacterEvent(PlacementMoveResult.FAIL);
                    }
                    return PlacementMoveResult.FAIL;
                }
                else
                {
                    // Joining one's own location does not list it again. An empty location is
                    // appended so it gets resolved later.
                    if (locationTeam == null || locationTeam.Count == 0)
                    {
                        resolutionOrder.Add(location);
                    }
                    if (placeCharacterEvent != null)
                    {
                        placeCharacterEvent(PlacementMoveResult.SUCCESS);
                    }
                    PlaceCharacters(GetCurrentPlayer().id, characters, location);
                    return PlacementMoveResult.SUCCESS;
                }
            }
            // Any other phase, such as BENEFIT or RESOLUTION, returns ERROR without raising
            // placeCharacterEvent.
            return PlacementMoveResult.ERROR;
        }

        private void PlaceCharacters(int playerId, List<Character> characters, Location location)
        {
            for (int i = 0; i < characters.Count; i++)
            {
                location.GetCharacters().AddInstance(characters[i]);
            }
            foreach (Character c in characters)
            {
                // Characters are moved through their owner, c.player, while the empty-hand check
                // and the spent action both concern the current player.
                c.player.charactersInHand.Remove(c);
                c.player.charactersOnBoard.Add(c);
            }
            if (players[playerId].charactersInHand.Count == 0)
            {
                // A player with an empty hand stops being active. The turn only passes to someone
                // else through EndOfTurn, when actions run out, or through an outside call to
                // NextPlayerPlacement.
                activePlayers.Remove(players[playerId]);
            }

            // One action is spent per call, whatever the number of characters moved.
            SpendAction(GetCurrentPlayer());
        }

        private void RemoveCharacters(Location location)
        {
            List<Character> team = location.GetTeam();
            if (team == null) { return; }

            foreach (Character c in team)
            {
                c.player.charactersOnBoard.Remove(c);
                c.player.charactersInHand.Add(c);
            }

            if (!activePlayers.Contains(team[0].player))
            {
                activePlayers.Add(team[0].player);
            }

            location.GetCharacters().ClearAllInstances();
        }

        private void SpendAction(Player p)
        {
            p.actions--;
            if (spendActionEvent != null)
            {
                spendActionEvent(p);
            }
            // Running out of actions triggers EndOfTurn, which sends any characters still in hand
            // to the player's ship.
            if (p.actions <= 0)
            {
                EndOfTurn(p.id);
            }
        }

        public void OnUsedPower()
        {
             // Using a power costs one action of the current player, just like a placement.
             SpendAction(GetCurrentPlayer());
        }

        public void NextPlayerPlacement()
        {
            // When nobody is left to act, the game moves on. After placement it goes to combat; in
            // COMBAT, where replacement is running, it goes to benefit.
            if (activePlayers.Count == 0)
            {
                if (currentPhase == GamePhase.PLACEMENT)
                {
                    InitCombatPhase();
                }
                else if (currentPhase == GamePhase.COMBAT)
                {
                    InitBenefitPhase();
                }
                return;
            }

            // The index is advanced before the first check, so with alive players [A,B,C], index 0
            // and active players {A,C}, it moves to B, skips B, and stops at C.
            do
            {
                 Toolkit.OverflowControl("unspecified");
                currentPlayerIndex = (currentPlayerIndex + 1) % alivePlayers.Count;

            } while (!activePlayers.Contains(GetCurrentPlayer()));

            if (playerPlacementTurnEvent != null)
            {
                playerPlacementTurnEvent(GetCurrentPlayer());
            }
        }

        /// <summary>
        ///  The active player decides not to place all his characters in this batch.
        /// </summary>
        public void EndOfTurn(int playerId)
        {
            // Calls from any other phase are ignored.
            if (currentPhase != GamePhase.PLACEMENT && currentPhase != GamePhase.COMBAT)
            {
                return;
            }

            // With cards left, actions are set to 0 and the whole hand is sent to the ship. That
            // placement empties the hand and spends an action, which calls EndOfTurn again. On
            // that second call the hand is empty, so the player is deactivated and
            // NextPlayerPlacement runs.
            if (GetCurrentPlayer().charactersInHand.Count > 0)
            {
                GetCurrentPlayer().actions = 0;
                TryPlaceCharacters(new List<Character>(GetCurrentPlayer().charactersInHand), currentIsland.ships[playerId]);
            }
            else
            {
                GetCurrentPlayer().actions = 0;
                activePlayers.Remove(GetCurrentPlayer());
                NextPlayerPlacement();
            }

        }

        // Third : Combat resolution phase
        private void InitCombatPhase()
        {
            currentPhase = GamePhase.COMBAT;

            // Actions are cleared so that, during replacement, a player can act only with the one
            // action each losing character gives back.
            foreach (Player p in alivePlayers)
            {
                p.actions = 0;
            }

            currentResolvingLocationIndex = 0;
            // When resolutionOrder is empty, nothing is started from here.
            if (resolutionOrder.Count > 0)
            { ResolveCombat(currentResolvingLocationIndex); }
            
        }

        private void ResolveCombat(int locationIndex)
        {
            Debug.Log("ResolveCombat");
            Location location = resolutionOrder[locationIndex];

            // Gather the teams
            Dictionary<Player, Team> teams = new Dictionary<Player, Team>();

            List<Character> crews = location.GetTeam();

            string battleAttribute;

            // if location has challenge, resolve that first
            if (location.challenges.Count > 0)
            {
                // A location with challenges always runs a challenge instead of a fight. The
                // attribute is decided when ResolveChallengeWithAttribute is called.
                currentChallenge = location.challenges.GetRandom(Toolkit.GetRandomIterator());
                battleAttribute = currentChallenge.stat;
                allCombatCharacters = crews;

                if (challengeLotteryEvent != null)
                {
                    challengeLotteryEvent(location);
                }
            }
            else
            { 
                string[] battleAttributes = new string[] { "strength","mind","luck" };
                battleAttribute = battleAttributes.GetRandom(Toolkit.GetRandomIterator());

                // Characters are grouped by owner. A Team is created the first time each player
                // appears, in the order of the location's team.
                for (int i = 0; i < crews.Count; i++)
                {
                    if (teams.TryGetValue(crews[i].player, out Team val))
                    {
                        // Yay ! the team exists
                        val.characters.Add(crews[i]);
                    }
                    else
                    {
                        Team aTeam = new Team();
                        aTeam.characters.Add(crews[i]);
                        teams.Add(crews[i].player, aTeam);
                    }
                }
                // Only a location shared by two or more players is fought over. A location with
                // one owner passes straight to NextCombat, which can chain several uncontested
                // locations through recursion.
                if (teams.Count > 1)
                {
                    allCombatCharacters = crews;
                    combatTeams = teams;

                    if (combatLotteryEvent != null)
                    {
                        combatLotteryEvent(location);
                    }
                }
                else
                {
                    battleAttribute = null;
                    NextCombat();
                }
            }

        }

        public void ResolveCombatWithAttribute(string battleAttribute)
        {
            Location location = GetCurrentLocation();
            Debug.Log("BATTLE");

            Team winnerTeam = null;

            // Each team's score is the integer sum of the chosen attribute over its characters. A
            // later team wins only with a strictly higher score. For example, if A has 4+2=6 and B
            // has 6, the team enumerated first keeps the win.
            foreach (KeyValuePair<Player, Team> entry in combatTeams)
            {

                foreach (Character c in entry.Value.characters)
                {
                    int modifier = (int)AttributeDatabase.GetAttributeValueFromPath(c.id, battleAttribute);
                    entry.Value.score += modifier;
                }

                if (winnerTeam == null)
                {
                    winnerTeam = entry.Value;
                }
                else if (entry.Value.score > winnerTeam.score)
                {
                    winnerTeam = entry.Value;
                }
            }
            Debug.Log(winnerTeam.characters[0].player.name+string.Format(" wins with {0} !", battleAttribute));
            List<Character> losers = new List<Character>();
            // empty location
            foreach (Character c in allCombatCharacters)
            {
                if (!winnerTeam.characters.Contains(c))
                {
                    losers.Add(c);
                    location.GetCharacters().RemoveInstance(c);
                    c.player.charactersOnBoard.Remove(c);
                    c.player.charactersInHand.Add(c);
                    c.player.actions++;
                    if (!activePlayers.Contains(c.player))
                    {
                        activePlayers.Add(c.player);
                    }
                }
            }

            // Nothing here advances to the next location. A listener has to call NextCombat.
            if (combatResolutionEvent != null)
            {
                combatResolutionEvent(location, battleAttribute, winnerTeam.characters, losers);
            }
        }

        public void ResolveChallengeWithAttribute(string battleAttribute)
        {
            Location location = GetCurrentLocation();

            int score = 0;

            // The attribute is summed over every character at the location. For example, 3+2=5
            // against an amount of 5 succeeds, because the test is >=.
            foreach (Character c in allCombatCharacters)
            {
                int modifier = (int)AttributeDatabase.GetAttributeValueFromPath(c.id, battleAttribute);
                score += modifier;
            }

            if (score >= currentChallenge.amount)
            {
                // success
                if (combatResolutionEvent != null)
                {
                    combatResolutionEvent(location, battleAttribute, allCombatCharacters, null);
                }
            }
            else
            {
                // On failure every participant returns to hand and gives back one action. Because
                // the location still has its challenges, it cannot be re-entered during
                // replacement.
                foreach (Character c in allCombatCharacters)
                {
                    location.GetCharacters().RemoveInstance(c);
                    c.player.charactersOnBoard.Remove(c);
                    c.player.charactersInHand.Add(c);
                    c.player.actions++;
                    if (!activePlayers.Contains(c.player))
                    {
                        activePlayers.Add(c.player);
                    }
                }
                // The location is removed and the index stepped back, so the increment in
                // NextCombat lands on the location that moved into this slot. For example, in
                // [L0,L1,L2], L1 fails at index 1, the list becomes [L0,L2] with index 0, and
                // NextCombat resolves L2.
                resolutionOrder.Remove(location);
                currentResolvingLocationIndex--;

                if (combatResolutionEvent != null)
                {
                    combatResolutionEvent(location, battleAttribute, null, allCombatCharacters);
                }
            }


        }

        public void NextCombat()
        {
            currentResolvingLocationIndex++;
            // After the last location, players who lost characters get to place them again.
            if (currentResolvingLocationIndex < resolutionOrder.Count)
            { ResolveCombat(currentResolvingLocationIndex); }
            else
            { InitReplacement(); }
        }

        private void InitReplacement()
        {
            Debug.Log("Init replacement");
            if (activePlayers.Count > 0)
            {
                // The phase stays COMBAT, so TryPlaceCharacters applies the replacement rules. The
                // first player is whoever was first added back to activePlayers.
                currentPlayerIndex = alivePlayers.IndexOf(activePlayers[0]);
                if (playerPlacementTurnEvent != null)
                {
                    playerPlacementTurnEvent(GetCurrentPlayer());
                }
            }
            else
            {
                InitBenefitPhase();
            }
        }

        // Fourth : Revelations phase
        private void InitBenefitPhase()
        {
            // Waits for BeginResolutionPhase to be called.
            currentPhase = GamePhase.BENEFIT;

            Debug.Log("resolutionphase");

            if (startResolutionPhaseEvent != null)
            {
                startResolutionPhaseEvent();
            }
        }

        /// <summary>
        ///  Called when player click "Resolve discoveries".
        /// </summary>
        public void BeginResolutionPhase()
        {
            currentPhase = GamePhase.RESOLUTION;
            currentResolvingLocationIndex = 0;
            if (resolutionOrder.Count > 0)
            { StartResolvingLocation(currentResolvingLocationIndex); }
            else { NextPlayerResolution(); }
        }

        private void StartResolvingLocation(int locationIndex)
        {

            // Reads the location through GetCurrentLocation, that is
            // currentResolvingLocationIndex, which is the value both callers pass in as
            // locationIndex.
            var eventCard = GetCurrentLocation().card;
            deckSystem.OnCardVisit(eventCard);

            // The acting player is the owner of the first character at the location.
            currentPlayerIndex = alivePlayers.IndexOf(GetCurrentLocation().GetTeam()[0].player);

            currentCharacters = new List<Character>(GetCurrentLocation().GetTeam());

            // Call resolution callback

            if (resolveLocationEvent != null)
            {
                resolveLocationEvent(GetCurrentPlayer(), GetCurrentLocation(),null);
            }

        }

        public void SetLeader(Character leader)
        {
            Debug.Log("Set leader : " + leader);
            // Only stored and relayed. Nothing in this class reads currentLeader.
            currentLeader = leader;
            if (setLeaderEvent != null)
            {
                setLeaderEvent(leader);
            }
        }

        public void SetRecruit(Character recruit)
        {
            if (setRecruitEvent != null)
            {
                setRecruitEvent(recruit);
            }
        }

        public void NextPlayerResolution()
        {
            currentResolvingLocationIndex++;
            // After the last location, the interludes begin.
            if (currentResolvingLocationIndex < resolutionOrder.Count)
            { StartResolvingLocation(currentResolvingLocationIndex); }
            else { InitInterludePhase(); }
        }

        // Optional : phase interludes
        private void InitInterludePhase()
        {
            noInterludeHasPlayed = true;
            MusicManager.Command(MusicCommand.FadeOutCommand());
            if (endOfResolutionEvent != null)
            {
                endOfResolutionEvent();
            }

            activePlayers.Clear();
            // Every alive player gets an interlude, starting from the first entry of alivePlayers.
            activePlayers.AddRange(alivePlayers);

            currentPhase = GamePhase.INTERLUDE;
            currentPlayerIndex = alivePlayers.IndexOf(activePlayers[0]);
            // Uses the whole crew through the 'as' cast, so any crew entry that is not a Character
            // becomes null.
            currentCharacters = GetCurrentPlayer().GetCrew().GetContent().ConvertAll(a => a as Character);

            if (playerInterludeEvent != null)
            {
                playerInterludeEvent(GetCurrentPlayer());
            }
        }

        public void NextPlayerInterlude()
        {
            // Removes the player who just finished. When nobody is left, this method does not
            // start the next turn.
            activePlayers.Remove(GetCurrentPlayer());
            if (activePlayers.Count == 0)
            {
                if (noInterludeHasPlayed)
                {
                }
                else
                {
                    if (endOfInterludesEvent != null)
                    {
                        endOfInterludesEvent();
                    }
                }
                return;
            }
            // Same rotation as in NextPlayerPlacement: step through alivePlayers until an active
            // player is found.
            do
            {
                Toolkit.OverflowControl("unspecified");
                currentPlayerIndex = (currentPlayerIndex + 1) % alivePlayers.Count;

            } while (!activePlayers.Contains(GetCurrentPlayer()));


            currentCharacters = GetCurrentPlayer().GetCrew().GetContent().ConvertAll(a => a as Character);

            if (playerInterludeEvent != null)
            {
                playerInterludeEvent(GetCurrentPlayer());
            }
        }

        public void NarrativeEvent(Player p)
        {
            if (narrativeEvent != null)
            {
                narrativeEvent(p);
            }
        }

        // Optional : archipelago
        private void InitArchipelagoPhase()
        {
            MusicManager.PlayMusic("revelation_01");

            Debug.Log("Init Archipelago Phase");

            // The archipelago round reuses the RESOLUTION phase value.
            currentPhase = GamePhase.RESOLUTION;
            activePlayers.Clear();
            activePlayers.AddRange(alivePlayers);

            archipelagoLocation = refLib.InstantiateTemplate(archipelagoTemplate) as Location;

            // resolutionOrder and currentResolvingLocationIndex are not reset. GetCurrentLocation
            // returns this location only when the index equals the position it was appended at.
            resolutionOrder.Add(archipelagoLocation);

            currentPlayerIndex = alivePlayers.IndexOf(activePlayers[0]); 
            
            // The hand holds every character the player owns, because NewGameTurn recalled the
            // board.
            foreach(Character c in GetCurrentPlayer().charactersInHand)
            {
                archipelagoLocation.GetCharacters().AddInstance(c);
            }

            currentCharacters = GetCurrentPlayer().GetCrew().GetContent().ConvertAll(a => a as Character);

            if (archipelagoStartEvent != null)
            {
                archipelagoStartEvent(GetCurrentPlayer());
            }

            if(archipelagoEvent != null)
            {
                archipelagoEvent(GetCurrentPlayer());
            }
        }

        public void NextPlayerArchipelago()
        {
            // The finishing player's characters are taken off the shared location before the next
            // player's characters are added.
            foreach (Character c in GetCurrentPlayer().charactersInHand)
            {
                archipelagoLocation.GetCharacters().RemoveInstance(c);
            }

            activePlayers.Remove(GetCurrentPlayer());

            if (activePlayers.Count == 0)
            {
                // The game ends as soon as every alive player has had an archipelago turn.
                EndGame();
                return;
            }

            do
            {
                 Toolkit.OverflowControl("unspecified");
                currentPlayerIndex = (currentPlayerIndex + 1) % alivePlayers.Count;

            } while (!activePlayers.Contains(GetCurrentPlayer()));


            foreach (Character c in GetCurrentPlayer().charactersInHand)
            {
                archipelagoLocation.GetCharacters().AddInstance(c);
            }

            currentCharacters = GetCurrentPlayer().GetCrew().GetContent().ConvertAll(a => a as Character);

            if (archipelagoEvent != null)
            {
                archipelagoEvent(GetCurrentPlayer());
            }
        }

        // Intro
        private void PlayIntro()
        {
            Debug.Log("Intro Phase");

            // The intro also runs under the RESOLUTION phase value.
            currentPhase = GamePhase.RESOLUTION;

            MusicManager.PlayMusic("intro_loop_01");

            if(introStartEvent != null)
            {
                introStartEvent();
            }

            if (introEvent != null)
            {
                // The returned flag decides whether the next NextPlayerIntro ends the intro. A
                // null player leaves currentCharacters and currentPlayerIndex unchanged.
                playedLastIntro = introEvent(out Player p);
                if (p != null)
                {
                    currentCharacters = p.GetCrew().GetContent().ConvertAll(a => a as Character);
                    currentPlayerIndex = alivePlayers.IndexOf(p);
                }
            }
        }

        /// <summary>
        /// Test story and picks another character for next.
        /// </summary>
        public void NextPlayerIntro()
        {
            // The intro ends either after the last story step, or right away when both postIntro
            // and starterIntros are off.
            if (playedLastIntro || (!settings.postIntro && !settings.starterIntros))
            {
                // The order of alive players is randomised before the first turn, just as on the
                // skipIntro path.
                alivePlayers.Shuffle();

               
                MusicManager.StopMusic(2f);

                if (endOfIntroEvent != null)
                {
                    endOfIntroEvent();
                }
                // As in PlayIntro, the next turn is not started here. Listeners of endOfIntroEvent
                // have to start it.
                return;
            }

            if (introEvent != null)
            {
                playedLastIntro = introEvent(out Player p);
                if (p != null)
                {
                    currentCharacters = p.GetCrew().GetContent().ConvertAll(a => a as Character);
                    currentPlayerIndex = alivePlayers.IndexOf(p);
                }
            }
        }
          
        // ** GETTERS ***
        public int GetWinnerIndex()
        {
            // A winner exists only when exactly one player is alive. The result is an index into
            // players, not alivePlayers.
            if (alivePlayers.Count != 1)
            {
                return -1;
            }

            return GetPlayerIndex(alivePlayers[0]);
        }
            
        public Player GetCurrentPlayer()
        {
            // No bounds check. The caller relies on currentPlayerIndex being valid for the current
            // alivePlayers.
            return alivePlayers[currentPlayerIndex];
        }

        public Player GetWinnerPlayer()
        {
            int id = GetWinnerIndex();
            if (id >= 0)
            {
                return players[GetWinnerIndex()];
            }
            return null;
        }

        public Location GetCurrentLocation()
        {
            // Returns null once the index has passed the end of resolutionOrder, for example after
            // the last location has been resolved.
            return (resolutionOrder.Count > currentResolvingLocationIndex ? resolutionOrder[currentResolvingLocationIndex] : null);
        }

        private int GetPlayerIndex(Player player)
        {
            // Returns -1 when the player is not in players.
            return players.ToList().IndexOf(player);
        }

        // INNER TYPES

        public enum GamePhase
        {
            /// <summary>
            /// Declaration order is not the order of play. During a turn BENEFIT comes between
            /// COMBAT and RESOLUTION, and INTERLUDE comes last.
            /// </summary>
            PLACEMENT, COMBAT, RESOLUTION, INTERLUDE, BENEFIT, ENDGAME
        }

        public enum PlacementMoveResult
        {
            /// <summary>
            /// Only SUCCESS, FAIL and ERROR are returned by TryPlaceCharacters. A move into an
            /// occupied location during placement counts as SUCCESS.
            /// </summary>
            SUCCESS, STRUGGLE, FAIL, ERROR
        }

    }
}
