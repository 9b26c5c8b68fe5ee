/*
 * Drives the game's on-screen presentation by turning GameSystem and InkFlow events into UI
 * changes, camera moves and sounds. Awake wires every handler, and most handlers start coroutines
 * that fade canvas groups, move the camera, rebuild cards or wait for a click. The shared flag
 * doingTransition makes card drags, end of turn and ink continuation ignore input while an
 * animation runs. Any click sets triggerTransition, and the waiting coroutines clear it first and
 * then spin until it is set again. A round runs GenerateIsland, then placement turns and drag and
 * drop, then BenefitFeedbacks, then resolution focus per location, then IslandLeave, which leads
 * to an interlude or the next game turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VelneTo
{
    /// <summary>
    /// Single scene component that owns all UI state for every phase; the other classes call back
    /// into it through the public methods such as CardMouseDown, LocationUIEnter and ClickOnCanvas.
    /// </summary>
    public class GameUI : MonoBehaviour
    {
        public enum PLACEMENT_PHASE{APPROACH,GAME}

        /// <summary>
        /// Source of every event subscribed in Awake, and the target of the player's moves
        /// (placement, end of turn, power use, lottery results).
        /// </summary>
        public GameSystem game;
        /// <summary>
        /// Chooses both the pointer that dragged cards follow and which input LeftClickUp reads:
        /// the named button when true, the left mouse button when false.
        /// </summary>
        public bool usePad = true;

        // Narrative Phase
        public InkFlow inkFlow;

        // Placement Phase
        //Mousepad
        public Vector3 padPosition;

        /// <summary>
        /// Input axis or button name that LeftClickUp polls to end a drag when the pad is in use.
        /// </summary>
        public string validateButton;
        /// <summary>
        /// Nothing in this class writes padPosition, so in pad mode the dragged card follows
        /// whatever other code stores there.
        /// </summary>
        public Vector3 pointerPosition { get {return (usePad ? padPosition : Input.mousePosition); } }

        //UI Elements
        public BoatsCamera boatsCamera;
        /// <summary>
        /// Set to true by any click through TriggerTransition; coroutines reset it to false and
        /// then wait until it turns true again, so only a click made after the wait began counts.
        /// </summary>
        [Header("Approach UI")]
        public bool triggerTransition = false;
        /// <summary>
        /// Shared duration for the white screen fades and the placement UI fades, and the fade part
        /// of the leave animation.
        /// </summary>
        public float fadeDuration;
        public float approachDuration;
        public AnimationCurve fadeCurve;
        public AnimationCurve approachCurve;
        /// <summary>
        /// Full-screen white overlay: alpha 1 hides the scene, and while raycastTarget is on it
        /// swallows clicks during approach and leave.
        /// </summary>
        public Image fadeScreen;

        [Header("Placement UI")]
        public Image playerCardsContainer;
        public RectTransform freeCardsContainer;
        /// <summary>
        /// Rebuilt for each island in GenerateIsland, with one entry per island location in the
        /// same order as island.locations.
        /// </summary>
        public LocationUI[] islandLocations;
        /// <summary>
        /// One card per character in the active player's hand, rebuilt on each placement turn;
        /// ExpandCard collapses every entry except the clicked one.
        /// </summary>
        public CharacterCard[] characterCards;
        /// <summary>
        /// Indexed like player.powers; entries for powers with no remaining amount stay null.
        /// </summary>
        public PowerCard[] powerCards;
        public GameObject islandObject;
        public GameObject islandGeom;
        public IslandMaker islandMaker;
        public RectTransform playerInfoLeftBlock;
        public RectTransform playerInfoRightBlock;
        /// <summary>
        /// Holds one block per alive player, filled in game.alivePlayers order; PaymentProcess
        /// walks it back to front.
        /// </summary>
        public List<PlayerInfoUI> playerInfoBlocks = new List<PlayerInfoUI>();
        public Image shipImage;
        public Text playerName;
        public StatGauge resourceContainer;
        public CanvasGroup placementUI;
        public CanvasGroup narrativeGroup;
        /// <summary>
        /// Starts true so input is ignored until the intro finishes; Start clears it at once when
        /// the intro is skipped.
        /// </summary>
        public bool doingTransition = true;
        public CanvasScaler canvasScaler;
        public Material strengthMat;
        public Material mindMat;
        public Material luckMat;
        public Material resourceMat;
        public Material mapMat;
        public Sprite strengthIcon;
        public Sprite mindIcon;
        public Sprite luckIcon;
        public Sprite resourceIcon;
        public Sprite mapIcon;
        public Sprite strengthChalIcon;
        public Sprite mindChalIcon;
        public Sprite luckChalIcon;
        public Sprite resourceChalIcon;
        public Image endOfTurnButton;
        public Text endOfTurnText;
        /// <summary>
        /// Seconds a card must be held before a release counts as a drag; a shorter press on a
        /// character card toggles its expanded view instead.
        /// </summary>
        public float dragMinTime;
        public StatGauge mapPiecesUI;

        [Header("Placement to Resolution Transition")]
        public AnimationCurve reso_fadeCurve;
        public float reso_fadeDuration;

        //Resolution Phase
        bool resolutionMode = false;
        /// <summary>
        /// Raised by FocusLocation once the narrative panel has faded in for a location, always
        /// with null as the third argument.
        /// </summary>
        public System.Action<Player, Location, string> resolveChapterEvent;

        [Header("Resolution UI")]
        public TextMeshProUGUI reso_PlayerName;
        public TextMeshProUGUI reso_PlaceName;
        public TextMeshProUGUI reso_Description;
        public RectTransform reso_playerCardsContainer;
        public RectTransform reso_recruitCardsContainer;
        public CharacterCard[] reso_CharacterCards;
        /// <summary>
        /// Maps a character id to its card in the resolution panel, covering both the team cards
        /// and the visible recruit cards; it is cleared and refilled with Dictionary.Add, which
        /// throws if two entries share an id.
        /// </summary>
        Dictionary<int, CharacterCard> reso_CharacterCardFinder = new Dictionary<int, CharacterCard>();
        public CanvasGroup narrationContinueButton;
        public Image narrationBackground;
        public Text leftCharText;
        public Text rightCharText;
        public RectTransform leftCharBox;
        public RectTransform rightCharBox;
        public StatGauge leftCharResourceGauge;
        public Text leftCharInitiative;
        public Image leftCharFull;
        public Image rightCharFull;

        /// <summary>
        /// Handle returned by AudioManager.PlaySFX for the looping location ambience;
        /// StopLocationAmbience stops it only when it is zero or more and then sets it to -1.
        /// </summary>
        public int currentAmbienceSource;
        public StatGauge reso_mapPiecesUI;

        /// <summary>
        /// Maps the exact lowercase stat keys to an icon and its material; an unknown or null key
        /// matches no case and returns null for both.
        /// </summary>
        public Sprite GetStatIcon(string stat, out Material mat)
        {
            switch (stat)
            {
                case "strength":
                    mat = strengthMat;
                    return strengthIcon;
                case "mind":
                    mat = mindMat;
                    return mindIcon;
                case "luck":
                    mat = luckMat;
                    return luckIcon;
                case "resource":
                    mat = resourceMat;
                    return resourceIcon;
                case "map":
                    mat = mapMat;
                    return mapIcon;
            }
            mat = null;
            return null;
        }

        /// <summary>
        /// The three fog materials start fully transparent in Start, and FocusLocation animates
        /// their alpha.
        /// </summary>
        public Material resolutionFog;
        public Material resolutionFog_1;
        public Material resolutionFog_2;
        /// <summary>
        /// Flipped on each FocusLocation so that the pair of fog layers that faded in last time
        /// becomes the from pair that fades out next time.
        /// </summary>
        public bool fogAlt = false;
        /// <summary>
        /// With fogAlt false the from pair is layer 2 with fog 2 and the to pair is layer 1 with
        /// fog 1; with fogAlt true the pairs swap.
        /// </summary>
        public MeshRendererSortingLayer fogFrom
        {
            get
            {
                return (fogAlt ? resolutionFogSortingLayer_1 : resolutionFogSortingLayer_2);
            }
        }
        public MeshRendererSortingLayer fogTo
        {
            get { return (fogAlt ? resolutionFogSortingLayer_2 : resolutionFogSortingLayer_1); }
        }
        public Material fogMatFrom
        {
            get { return (fogAlt ? resolutionFog_1 : resolutionFog_2); }
        }
        public Material fogMatTo
        {
            get { return (fogAlt ? resolutionFog_2 : resolutionFog_1); }
        }
        public MeshRendererSortingLayer resolutionFogSortingLayer_1;
        public MeshRendererSortingLayer resolutionFogSortingLayer_2;
        /// <summary>
        /// Ease-in-out from 0 to 1, used for the camera zoom and the fog cross-fade in
        /// FocusLocation.
        /// </summary>
        public AnimationCurve smoothCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        //UI Placement/Narration
        [Header("Leave UI")]
        public float leaveDuration;
        public AnimationCurve leaveCurve;
        /// <summary>
        /// One-shot callback: each narrative transition invokes it after the narrative panel is
        /// visible and then sets it to null, so it has to be set again before every transition.
        /// </summary>
        public System.Action delayedNarrativeEvent;
        /// <summary>
        /// Raised when the narrative panel is asked to appear and at the start of each resolution
        /// turn.
        /// </summary>
        public System.Action beforeNarrationAppearEvent;

        public float interludePauseDuration;
        public float interludeFadeDuration;

        [Header("Annoucements")]
        public bool announcing = false;
        public RectTransform annoucementBoard;
        public Text annoucementTxt;
        public float annoucementDuration;
        public AnimationCurve annoucementCurve;
        [Header("Popups")]
        public bool popuping = false;
        public RectTransform popupGroup;
        public Text popupTxt;
        public Text popupTitle;

        [Header("Winner UI")]
        public TextMeshProUGUI winnerName;

        [Header("Prefabs")]
        public GameObject characterCardPrefab;
        public GameObject telescopeCardPrefab;
        public GameObject bombCardPrefab;
        public GameObject locationUIPrefab;
        public GameObject resourceTokenPrefab;
        public PlayerInfoUI playerInfoUIPrefab;
        public RectTransform emptyPlayerInfoPrefab;
        public GameObject otherPlayerInfoPrefab;

        [Header("CharacterDisplay")]
        public float characterFadeSpeed;
        public AnimationCurve characterFadeCurve;
        public float characterScale = 0.2f;

        [Header("Realtime")]
        [ReadOnly]
        public DroppableCard clickedCard;
        [ReadOnly]
        public LocationUI hoveredLocationUI;
        [ReadOnly]
        [SerializeField]
        float timeSinceBeginDrag;
        /// <summary>
        /// Makes the grab sound play only once per drag.
        /// </summary>
        bool aboveMinDrag;

        /// <summary>
        /// Left portrait slot: current is the character shown, pending is the one asked for, and
        /// characterFade (0 to 1) is its visibility; UpdateNarrationCharacter swaps current to
        /// pending only once the fade reaches 0.
        /// </summary>
        Character currentCharacter;
        Character pendingCharacter;
        Vector2 baseCharacterPos;
        [ReadOnly]
        [SerializeField]
        float characterFade;

        /// <summary>
        /// Right portrait slot, working like the left one but mirrored and fed by OnSetRecruit.
        /// </summary>
        Character currentNPC;
        Character pendingNPC;
        Vector2 baseNPCPos;
        [ReadOnly]
        [SerializeField]
        float NPCFade;
        /// <summary>
        /// Maps the portrait fade value to how far the portrait has slid in from its 500 unit
        /// offset.
        /// </summary>
        public AnimationCurve characterMoveCurve;

        /// <summary>
        /// Wires each game event this class reacts to; the map handler ignores its arguments, reads
        /// the total map piece count from the game again and plays the gain sound.
        /// </summary>
        private void Awake()
        {
            game.newIslandEvent += GenerateIsland;
            game.playerPlacementTurnEvent += PlayerPlacementTurn;
            game.resolveLocationEvent += PlayerResolutionTurn;
            game.startResolutionPhaseEvent += BeginBenefitPhase;
            game.gameEndEvent += Winner;
            game.setLeaderEvent += OnSetLeader;
            game.setRecruitEvent += OnSetRecruit;
            game.updateInitiativeEvent += OnUpdateInitiative;
            game.updateResourcesEvent += OnUpdateResources;
            game.updateMapEvent += (Player p, int value) => { OnUpdateMapPieces(game.GetMapPiecesCount(), true); };
            game.objValueChangedEvent += OnCharValueChanged;
            game.updateTraitsEvent += OnCharTraitAdded;

            game.combatResolutionEvent += OnCombatResolution;
            game.combatLotteryEvent += StartCombatLottery;
            game.challengeLotteryEvent += StartChallengeLottery;

            game.placeCharacterEvent += OnPlaceCharacters;
            game.archipelagoStartEvent += ArchipelagoArrival;
            game.narrativeEvent += PlayerNarrativeTurn;
            game.endOfResolutionEvent += EndOfResolution;
            game.endOfInterludesEvent += EndOfInterludes;
            game.introStartEvent += IntroBegin;
            game.endOfIntroEvent += EndOfIntro;
            game.spendActionEvent += OnSpendAction;

            // The ink story reports whether it can continue, and the continue button is shown or
            // hidden to match.
            inkFlow.inkContinueEvent += (b) => { ActivateContinueButton(b); };
        }

        /// <summary>
        /// Sets up the starting visual state before the first frame; the white screen and its fades
        /// are driven later by the intro coroutines.
        /// </summary>
        private void Start()
        {
            // All three fog materials take the RGB of resolutionFog with alpha 0, so every fog
            // layer starts invisible with the same tint.
            Color a = resolutionFog.color;
            a.a = 0;
            resolutionFog.color = a;
            resolutionFog_1.color = a;
            resolutionFog_2.color = a;

            if (game.settings.skipIntro)
                doingTransition = false;
            winnerName.text = string.Empty;
            // Base positions are stored before any slide offset is applied, because
            // UpdateNarrationCharacter computes each frame's position from them.
            baseNPCPos = rightCharFull.rectTransform.anchoredPosition;
            baseCharacterPos = leftCharFull.rectTransform.anchoredPosition;
            // Clears placeholder children from the scene so the first island and hand start empty.
            RemoveAllChildren(freeCardsContainer);
            RemoveAllChildren(islandObject.transform);
            RemoveAllChildren(playerCardsContainer.transform);
            leftCharBox.gameObject.SetActive(false);
            rightCharBox.gameObject.SetActive(false);
            OnUpdateMapPieces(0);
        }

        private void Update()
        {
            // Dragging and the portrait animations advance each frame, independent of the
            // coroutines.
            UpdateClickedCard();
            UpdateNarrationCharacters();
        }

        void UpdateNarrationCharacters()
        {
            // The player's leader goes on the left without mirroring, and the recruit NPC goes on
            // the right with mirroring.
            UpdateNarrationCharacter(leftCharFull, baseCharacterPos, false, ref pendingCharacter, ref currentCharacter, ref characterFade);
            UpdateNarrationCharacter(rightCharFull, baseNPCPos, true, ref pendingNPC, ref currentNPC, ref NPCFade);
        }

        /// <summary>
        /// Per-frame state machine: when pending equals current it fades in; when they differ it
        /// fades out, then swaps the sprite at 0 and fades in on later frames; when pending becomes
        /// null the portrait fades to 0 and stays hidden. With characterFadeSpeed 2 at 60 fps each
        /// frame moves the fade by about 0.033, so a full fade-out takes about 30 frames.
        /// </summary>
        void UpdateNarrationCharacter(Image image, Vector2 basePos, bool mirror, ref Character pending, ref Character current, ref float fadeVariable)
        {
            if (pending == current && fadeVariable < 1 && current != null) fadeVariable += Time.deltaTime * characterFadeSpeed;
            else if (pending != current && fadeVariable > 0) fadeVariable -= Time.deltaTime * characterFadeSpeed;
            else if (fadeVariable <= 0 && pending != current && pending != null)
            {
                current = pending;
                image.sprite = pending.headSprite;
                // The image size follows the sprite's pixel size times characterScale, for example
                // a 1000 by 2000 pixel head at 0.2 becomes 200 by 400.
                image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, image.sprite.textureRect.width * characterScale);
                image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, image.sprite.textureRect.height * characterScale);
                // The shader flag is 1 when exactly one of facesLeft and mirror is true, so the
                // same head art can sit in either slot.
                image.materialForRendering.SetInt("_Mirror", pending.template.facesLeft ^ mirror ? 1 : 0);
            }
            else if(pending == null && current == null && fadeVariable > 0)
            {
                fadeVariable = 0;
            }
            // The offset is 500 times one minus the move curve, to the left for the left slot and
            // to the right for the mirrored slot; at fade 0 with a curve value of 0 the portrait
            // sits 500 units outside its base position.
            image.rectTransform.anchoredPosition = basePos + ((mirror ? 1f : -1f) * 500f * Vector2.right * (1f-characterMoveCurve.Evaluate(fadeVariable)));
            image.color = new Color(1, 1, 1, characterFadeCurve.Evaluate(fadeVariable));
        }

        /// <summary>
        /// A canvas click first sets triggerTransition for any waiting coroutine, then either
        /// closes an open popup and consumes the click, or advances the ink story when no
        /// transition is running.
        /// </summary>
        public void ClickOnCanvas()
        {
            TriggerTransition();
            if (popuping)
            {
                ValidatePopup();
                return;
            }

            if (!doingTransition && !popuping)
                inkFlow.Continue();
        }

        #region Island Approach
        /// <summary>
        /// Builds the scene for a new island: resets the placement UI, recentres the camera,
        /// creates the geometry, one LocationUI per location and cards for the visible recruit
        /// candidates, then starts the approach animation without waiting for it.
        /// </summary>
        void GenerateIsland(Island island)
        {
            BeginPlacementPhase();

            FocusBack();

            // Génération de l'ile
            Bounds islandBound;
            // The returned transforms are read by index with island.locations, so MakeIsland has
            // to return at least one model per location, in the same order.
            Transform[] models = islandMaker.MakeIsland(island, out islandBound).ToArray();

            // Création des cartes Characteres qui se trouve libre dans l'ile
            islandGeom.SetActive(true);
            islandObject.SetActive(true);
            RemoveAllChildren(freeCardsContainer);
            RemoveAllChildren(islandObject.transform);

            islandLocations = new LocationUI[island.locations.Length];
            for (int i = 0; i < island.locations.Length; i++)
            {
                Vector3 pos = models[i].position;
                GameObject g = Instantiate(locationUIPrefab, pos, Quaternion.identity, islandObject.transform);
                islandLocations[i] = g.GetComponentInChildren<LocationUI>();

                // Work locations always give resources and map locations always give map pieces, whatever
                // benefit they carried before.
                if (island.locations[i].card.type == EventCard.LocationType.WORK)
                    island.locations[i].benefit = "resource";
                else if (island.locations[i].card.type == EventCard.LocationType.MAP)
                    island.locations[i].benefit = "map";
            }

            Bounds combinedBounds = new Bounds(Camera.main.transform.position, Vector3.one);
            Renderer[] renderers = islandObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                combinedBounds.Encapsulate(renderer.bounds);
            }

            // The recentred camera position from FocusBack becomes the close game shot.
            Vector3 gameShot = Camera.main.transform.position;
            boatsCamera.gameShot = gameShot;
            // Pulls back along the camera axis by twice the larger XY extent, then caps z at -20.
            // For example, a centre of (0,0,0) with extents 8 and 5 gives z -16, which is capped
            // to -20; extents of 15 give -30.
            Vector3 wideShot = islandBound.center - (Mathf.Max(islandBound.extents.x,islandBound.extents.y))*Vector3.forward*2;
            wideShot.z = Mathf.Min(wideShot.z, -20);
            boatsCamera.wideShot = wideShot;
            boatsCamera.SetGameShot();

            // La carte prend la place de chaque point symbolisant chaque chapitre
            for (int i = 0; i < islandLocations.Length; i++)
            {
                // Each LocationUI is anchored to its model so the recruit cards handed to it
                // appear at that spot.
                islandLocations[i].Init(this, island.locations[i], models[i]);

                foreach (var character in island.locations[i].recruitCandidates)
                {
                    // Hidden candidates get no card here or in the resolution panel.
                    if (character.hidden) continue;
                    // Cards are created under the free container and then handed to the location
                    // through RecruitCard.
                    CharacterCard characterCard = Instantiate(characterCardPrefab, freeCardsContainer, false).GetComponentInChildren<CharacterCard>();
                    characterCard.Init(this, character);
                    islandLocations[i].RecruitCard(characterCard);
                }
            }

            boatsCamera.SetWideShot();

            // L'ile se rapproche
            StartCoroutine(IslandApproach());
        }
        
        /// <summary>
        /// Rebuilds the player info column: one block per alive player on the left, then both
        /// columns padded with empty placeholders up to four children. With three alive players,
        /// the left column gets one placeholder and the right column gets four.
        /// </summary>
        void BeginPlacementPhase()
        {
            OnUpdateMapPieces(game.GetMapPiecesCount());
            narrationBackground.enabled = false;
            RemoveAllChildren(playerInfoLeftBlock);
            RemoveAllChildren(playerInfoRightBlock);
            playerInfoBlocks.Clear();
            for (int i = 0; i < game.alivePlayers.Count; i++)
            {
                PlayerInfoUI g = Instantiate(playerInfoUIPrefab, playerInfoLeftBlock, false);
                g.Init(game.alivePlayers[i]);
                playerInfoBlocks.Add(g);
            }
            while(playerInfoLeftBlock.childCount < 4)
            {
                Instantiate(emptyPlayerInfoPrefab, playerInfoLeftBlock, false);
                Toolkit.OverflowControl();
            }
            while (playerInfoRightBlock.childCount < 4)
            {
                Instantiate(emptyPlayerInfoPrefab, playerInfoRightBlock, false);
                Toolkit.OverflowControl();
            }
        }

        /// <summary>
        /// Runs in this order: fade the white screen away, slide in the island name, then wait at
        /// least one second and until a click. The announcement slides out while the camera
        /// approaches, and then the placement UI fades in. Each loop works out t from Time.time,
        /// and the last frame can overshoot 1, so the final value is set after each loop. A
        /// duration of 0 makes t infinite or NaN, which ends the loop after its first frame.
        /// </summary>
        IEnumerator IslandApproach()
        {
            boatsCamera.Approach(0);


            fadeScreen.color = Color.white;
            fadeScreen.raycastTarget = true;
            placementUI.alpha = 0;
            float timeAtStart = Time.time;
            float t = 0;
            while (t < 1)
            {

                t = (Time.time - timeAtStart) / fadeDuration;

                fadeScreen.color = new Color(1, 1, 1, fadeCurve.Evaluate(1 - t));

                yield return null;
            }

            fadeScreen.color = new Color(1, 1, 1, 0);

            triggerTransition = false;
            var announce = StartCoroutine(ShowAnnoucement("" + game.currentIsland.name + ""));
            yield return announce;
            yield return new WaitForSeconds(1f);
            // triggerTransition was cleared before the announcement, so clicks made during the
            // fade or the one-second wait do not count.
            while (!triggerTransition)
            {
                yield return null;
            }
            announce = StartCoroutine(ShowAnnoucement());
            timeAtStart = Time.time;
            t = 0;
            while (t < 1)
            {

                t = (Time.time - timeAtStart) / approachDuration;
                boatsCamera.Approach(approachCurve.Evaluate((t)));

                yield return null;
            }
            boatsCamera.Approach(1);
            // The placement UI becomes interactable only after the approach ends; the fade screen
            // stops blocking clicks at the same moment.
            placementUI.interactable = true;
            fadeScreen.raycastTarget = false;

            timeAtStart = Time.time;
            t = 0;
            while (t < 1)
            {
                t = (Time.time - timeAtStart) / fadeDuration;
                placementUI.alpha = fadeCurve.Evaluate(t);

                yield return null;
            }

            placementUI.alpha = 1;
            yield return announce;
        }
        #endregion

        #region Island Leave
        /// <summary>
        /// Starts the same narrative transition as NarrativeTransition and ArchipelagoTransition.
        /// </summary>
        public void InterludeTransition(Player player, string path)
        {
            StartCoroutine(NarrativeTransition_Process(player));
        }

        /// <summary>
        /// Fades the narrative panel out with input blocked, rebuilds it for the player while
        /// hidden, pauses, and fades it back in. Only after that does it fire the queued
        /// delayedNarrativeEvent once, logging an error if none was queued.
        /// </summary>
        IEnumerator NarrativeTransition_Process(Player player)
        {
            doingTransition = true;
            narrativeGroup.blocksRaycasts = false;
            narrativeGroup.interactable = false;
            var fade = StartCoroutine(ShowNarrativeUI(false, interludeFadeDuration));
            yield return fade;
            Debug.Log("<color=#0000FF>Transition</color>" + Time.time);
            PlayerNarrativeTurn(player);
            yield return new WaitForSeconds(interludePauseDuration);
            fade = StartCoroutine(ShowNarrativeUI(true, interludeFadeDuration));
            yield return fade;
            narrativeGroup.alpha = 1;

            narrativeGroup.interactable = true;
            narrativeGroup.blocksRaycasts = true;
            if (delayedNarrativeEvent != null)
                delayedNarrativeEvent();
            else
                Debug.LogError("nothing is triggered by transition");
            delayedNarrativeEvent = null;
            doingTransition = false;
        }

        /// <summary>
        /// Starts the same narrative transition as InterludeTransition and NarrativeTransition.
        /// </summary>
        public void ArchipelagoTransition(Player player)
        {
            StartCoroutine(NarrativeTransition_Process(player));
        }

        /// <summary>
        /// Fades out the last interlude and hands control back to the game.
        /// </summary>
        private void EndOfInterludes()
        {
            StartCoroutine(EndOfInterludes_Process());
        }

        /// <summary>
        /// Fades the narrative out and then the screen to white, leaves the narration hidden behind
        /// its background, and only then calls game.NewGameTurn, so the next island is built behind
        /// the white screen.
        /// </summary>
        IEnumerator EndOfInterludes_Process()
        {
            doingTransition = true;
            Debug.Log("<color=#0000FF>EndOfInterludes</color>" + Time.time);
            var fade = StartCoroutine(ShowNarrativeUI(false, interludeFadeDuration));
            yield return fade;
            var fadeToWhite = Extensions.Process<bool>(this, fadeDuration, 0, (t,args) => { this.fadeScreen.color = new Color(1, 1, 1, t); }, fadeCurve);
            yield return fadeToWhite;
            narrativeGroup.alpha = 0;
            narrationBackground.enabled = true;
            narrativeGroup.interactable = false;

            game.NewGameTurn();
            doingTransition = false;
        }

        /// <summary>
        /// Starts the arrival sequence for a player reaching the archipelago.
        /// </summary>
        private void ArchipelagoArrival(Player p)
        {
            StartCoroutine(ArchipelagoArrival_Process(p));
        }

        /// <summary>
        /// Starts from a white screen: fades it away, fills the narrative panel for the player
        /// while it is at alpha 0, pauses, fades the panel in, and then fires the queued narrative
        /// event once.
        /// </summary>
        IEnumerator ArchipelagoArrival_Process(Player player)
        {
            doingTransition = true;
            narrativeGroup.alpha = 0;
            narrativeGroup.interactable = false;

            Debug.Log("<color=#0000FF>ArchipelagoArrival</color>" + Time.time);
            var fade = Extensions.Process<bool>(this, fadeDuration, 0, (t,args) => { this.fadeScreen.color = new Color(1, 1, 1, 1 - t); }, fadeCurve);
            yield return fade;
            PlayerNarrativeTurn(player);
            yield return new WaitForSeconds(interludePauseDuration);
            fade = StartCoroutine(ShowNarrativeUI(true, interludeFadeDuration));
            yield return fade;
            narrativeGroup.interactable = true;
            narrativeGroup.blocksRaycasts = true;
            if (delayedNarrativeEvent != null)
                delayedNarrativeEvent();
            delayedNarrativeEvent = null;
            doingTransition = false;
        }

        /// <summary>
        /// Starts the opening narrative sequence.
        /// </summary>
        private void IntroBegin()
        {
            StartCoroutine(IntroBegin_Process());
        }

        /// <summary>
        /// Fades from white, fills the narrative panel with no player (so no crew cards and a
        /// hidden left box), and then turns off the fade screen's raycast so clicks reach the
        /// canvas. The narrative fades in before the queued event fires.
        /// </summary>
        IEnumerator IntroBegin_Process()
        {
            doingTransition = true;
            narrativeGroup.alpha = 0;
            narrationBackground.enabled = true;
            narrativeGroup.interactable = false;
            Debug.Log("<color=#0000FF>IntroBegin</color>" + Time.time);
            var fadeFromWhite = Extensions.Process<bool>(this, fadeDuration, 0, (t,args) => { this.fadeScreen.color = new Color(1, 1, 1, 1 - t); }, fadeCurve);
            yield return fadeFromWhite;
            PlayerNarrativeTurn(null);
            this.fadeScreen.raycastTarget = false;

            var fade = StartCoroutine(ShowNarrativeUI(true, interludeFadeDuration));
            yield return fade;
            narrativeGroup.interactable = true;

            if (delayedNarrativeEvent != null)
                delayedNarrativeEvent();
            delayedNarrativeEvent = null;
            doingTransition = false;
        }

        /// <summary>
        /// Starts the same narrative transition as InterludeTransition and ArchipelagoTransition.
        /// </summary>
        public void NarrativeTransition(Player player)
        {
            StartCoroutine(NarrativeTransition_Process(player));
        }

        /// <summary>
        /// The end of the intro reuses the end-of-interlude sequence.
        /// </summary>
        private void EndOfIntro()
        {
            StartCoroutine(EndOfInterludes_Process());
        }

        /// <summary>
        /// Called by any click on a card, the canvas or the end-turn button, and lets coroutines
        /// waiting on triggerTransition move on.
        /// </summary>
        public void TriggerTransition()
        {
            triggerTransition = true;
        }

        /// <summary>
        /// Rebuilds the hand panel for the active player. A null player means no one is placing:
        /// the ship, end-turn button and text turn clear and the hand stays empty.
        /// BeginBenefitPhase, IslandLeave and StartCombatLottery rely on this to clear the hand.
        /// </summary>
        void PlayerPlacementTurn(Player player)
        {
            RefreshPlayerInfo(player);
            shipImage.sprite = player != null ? player.ship : null;
            shipImage.color = player != null ? Color.white : Color.clear;
            narrativeGroup.alpha = 0;
            narrativeGroup.blocksRaycasts = false;
            RemoveAllChildren(playerCardsContainer.transform);
            endOfTurnButton.color = player != null ? player.color : Color.clear;
            endOfTurnText.color = player != null ? Color.white : Color.clear;

            if (player != null)
            {
                characterCards = new CharacterCard[player.charactersInHand.Count];
                for (int i = 0; i < player.charactersInHand.Count; i++)
                {
                    var characterCard = Instantiate(characterCardPrefab, playerCardsContainer.transform, false);
                    CharacterCard characterScript = characterCard.GetComponentInChildren<CharacterCard>();
                    characterCards[i] = characterScript;
                    characterScript.Init(this, player.charactersInHand[i]);

                    // Small random tilts of up to 2 degrees on the card and 1.3 degrees on its
                    // holder give the hand an uneven look.
                    characterScript.rectTransform.eulerAngles = Vector3.forward * Random.Range(-2f, 2f);
                    characterScript.cardHolder.rectTransform.eulerAngles = Vector3.forward * Random.Range(-1.3f, 1.3f);
                }

                // Only GOGGLE and BOMB have a prefab here, and a power whose amount is zero or
                // less gets no card.
                powerCards = new PowerCard[player.powers.Count];
                for (int i = 0; i < player.powers.Count; i++)
                {
                    if (player.powers[i].amount <= 0) continue;
                    GameObject prefab = null;
                    switch (player.powers[i].type)
                    {
                        case PowerType.GOGGLE:
                            prefab = telescopeCardPrefab;
                            break;
                        case PowerType.BOMB:
                            prefab = bombCardPrefab;
                            break;
                    }
                    var powerCard = Instantiate(prefab, playerCardsContainer.transform, false);
                    PowerCard powerScript = powerCard.GetComponentInChildren<PowerCard>();
                    powerScript.Init(this, player);
                    powerCards[i] = powerScript;
                }
            }
        }

        /// <summary>
        /// The first child of the left column is the block of the player who went before; if it
        /// belongs to another player it moves to the top of the right column. The left column is
        /// then padded back to four and the right column trimmed to four. With four players: left
        /// A,B,C,D and right four empties; on B's turn A moves right, giving left B,C,D plus a new
        /// empty, and right A plus four empties, trimmed to A plus three.
        /// </summary>
        void RefreshPlayerInfo(Player player)
        {
            var toSwitchChild = (playerInfoLeftBlock.GetChild(0));
            var toSwitch = toSwitchChild.GetComponent<PlayerInfoUI>();
            if (toSwitch.player != player && toSwitch.player != null)
            {
                toSwitchChild.SetParent(playerInfoRightBlock);
                toSwitchChild.SetAsFirstSibling();
            }

            foreach (var item in playerInfoBlocks)
            {
                // The active-turn highlight shows only during the PLACEMENT phase, even when a
                // player is passed in another phase.
                item.ActivePlayerTurn(item.player == player && game.currentPhase == GameSystem.GamePhase.PLACEMENT);
            }

            while (playerInfoLeftBlock.childCount < 4)
            {
                Instantiate(emptyPlayerInfoPrefab, playerInfoLeftBlock, false);
                Toolkit.OverflowControl();
            }
            while (playerInfoRightBlock.childCount > 4)
            {
                var child = playerInfoRightBlock.GetChild(4);
                child.SetParent(null);
                Destroy(child.gameObject);
                Toolkit.OverflowControl();
            }
        }

        /// <summary>
        /// Refreshes every player block, not only the one for the player who spent the action.
        /// </summary>
        void OnSpendAction(Player player)
        {
            foreach (var item in playerInfoBlocks)
            {
                item.RefreshValues();
            }
        }
        #endregion

        #region Mouse Controls
        /// <summary>
        /// While a card is held: counts the hold time, plays the grab sound once the hold passes
        /// dragMinTime on an unlocked card, moves the card to the pointer, and hands the release to
        /// CardMouseUp.
        /// </summary>
        void UpdateClickedCard()
        {
            if (clickedCard != null)
            {
                timeSinceBeginDrag += Time.deltaTime;
                if(!aboveMinDrag && timeSinceBeginDrag > dragMinTime && !clickedCard.locked)
                {
                    aboveMinDrag = true;
                    AudioManager.PlaySFX("grab_char");
                }
                // Drag is called for locked cards too; locking only stops the grab sound and the
                // drop handling.
                clickedCard.Drag(pointerPosition);

                if (LeftClickUp())
                {
                    CardMouseUp(clickedCard);
                }
            }
        }

        /// <summary>
        /// Pad mode ends a drag on release of the configured button, mouse mode on release of the
        /// left mouse button.
        /// </summary>
        bool LeftClickUp()
        {
            return usePad ? Input.GetButtonUp(validateButton) : Input.GetMouseButtonUp(0);
        }

        /// <summary>
        /// Starts a press: the click also advances waiting coroutines, and no card is picked up
        /// during a transition. An unlocked card tells every location's slot group that a drag
        /// began, passing whether the game is in combat, and then frees itself.
        /// </summary>
        public void CardMouseDown(DroppableCard card)
        {
            TriggerTransition();
            if (doingTransition)
                return;
            aboveMinDrag = false;
            timeSinceBeginDrag = 0;
            clickedCard = card;
            if (!clickedCard.locked)
            {
                for (int i = 0; i < islandLocations.Length; i++)
                {
                    var characterSlotGroup = islandLocations[i].characterSlotGroup;
                    if (!characterSlotGroup) continue;
                    characterSlotGroup.OnDragToken(card.player, true, game.currentPhase == GameSystem.GamePhase.COMBAT);
                }
                clickedCard.Free();
            }
        }

        /// <summary>
        /// Toggles the clicked card and collapses every other card in both the hand and the
        /// resolution panel, so at most one card stays expanded.
        /// </summary>
        public void ExpandCard(CharacterCard card)
        {
            card.ToggleExpand();

            foreach (var item in characterCards)
            {
                if (item != card)
                    item.Expand(false);
            }

            foreach (var item in reso_CharacterCards)
            {
                if (item != card)
                    item.Expand(false);
            }
        }

        /// <summary>
        /// Handles a release. A press shorter than dragMinTime on a character card expands it, and
        /// a locked card stops there. Otherwise the slot groups are told the drag ended, and the
        /// drop goes to the game, uses a power, or sends the card back to where it came from.
        /// </summary>
        public void CardMouseUp(DroppableCard card)
        {
            if(card is CharacterCard && timeSinceBeginDrag < dragMinTime)
            {
                ExpandCard(card as CharacterCard);
                
            }
            if (card.locked)
                return;
            for (int i = 0; i < islandLocations.Length; i++)
            {
                var characterSlotGroup = islandLocations[i].characterSlotGroup;
                if (!characterSlotGroup) continue;
                characterSlotGroup.OnDragToken(card.player, false, game.currentPhase == GameSystem.GamePhase.COMBAT);
            }

            if (card is CharacterCard && hoveredLocationUI)
            {
                AudioManager.PlaySFX("drop_char");
                // The dropped character is sent with the characters already struggling at that
                // location, and the outcome returns through placeCharacterEvent to
                // OnPlaceCharacters, so clickedCard stays set until then.
                List<Character> characterList = new List<Character>();
                characterList.Add((card as CharacterCard).character);
                foreach (var item in hoveredLocationUI.struggleCards)
                {
                    characterList.Add(item.character);
                }
                game.TryPlaceCharacters(characterList, hoveredLocationUI.location);
            }
            else if (card is PowerCard && hoveredLocationUI)
            {
                PowerCard powerCard = card as PowerCard;
                switch (powerCard.powerType)
                {
                    case PowerType.GOGGLE:
                        // A power is spent and its card destroyed only when the location accepts
                        // it; otherwise the card goes back to the hand.
                        if (hoveredLocationUI.Reveal())
                        {
                            game.GetCurrentPlayer().UsePower(PowerType.GOGGLE);
                            Destroy(powerCard.gameObject);
                        }
                        else
                        {
                            powerCard.Unfree();
                            clickedCard = null;
                        }
                        break;
                    case PowerType.BOMB:
                        if (hoveredLocationUI.Bomb())
                        {
                            game.GetCurrentPlayer().UsePower(PowerType.BOMB);

                            AudioManager.PlaySFX("bomb_use");
                            // The bomb reports its use to the game here, while the goggle's report
                            // comes from RevealPopup once the reveal popup is closed.
                            game.OnUsedPower();
                            Destroy(powerCard.gameObject);
                        }
                        else
                        {
                            powerCard.Unfree();
                            clickedCard = null;
                        }
                        break;
                }
            }
            else
            {
                clickedCard.Unfree();
                clickedCard = null;
            }
        }

        /// <summary>
        /// Finishes a character drop from the game's verdict: success locks the card and stacks it
        /// on the hovered location, failure sends it back, and a struggle puts it among the
        /// location's contested cards.
        /// </summary>
        void OnPlaceCharacters(GameSystem.PlacementMoveResult placementResult)
        {
            if (placementResult == GameSystem.PlacementMoveResult.SUCCESS)
            {
                if ((clickedCard as CharacterCard) != null)
                {
                    clickedCard.Lock();
                    if (hoveredLocationUI)
                        hoveredLocationUI.StackCard(clickedCard as CharacterCard);
                    clickedCard = null;
                }
            }
            else if (placementResult == GameSystem.PlacementMoveResult.FAIL)
            {
                clickedCard.Unfree();
                clickedCard = null;
            }
            else if (placementResult == GameSystem.PlacementMoveResult.STRUGGLE)
            {
                hoveredLocationUI.StruggleCard(clickedCard as CharacterCard);
                clickedCard = null;
            }
        }
        #endregion

        #region Locations
        /// <summary>
        /// Called by a LocationUI when the pointer enters it, so CardMouseUp knows the drop target.
        /// </summary>
        public void LocationUIEnter(LocationUI locationUI)
        {
            hoveredLocationUI = locationUI;
        }

        /// <summary>
        /// Clears the drop target whichever location the pointer leaves.
        /// </summary>
        public void LocationUIExit(LocationUI locationUI)
        {
            hoveredLocationUI = null;
        }

        /// <summary>
        /// Opens the telescope popup with the location's description and its name set between
        /// dashes; RevealPopup reports the power as used once the popup is closed.
        /// </summary>
        public void RevealedLocation(LocationUI locationUI)
        {
            AudioManager.PlaySFX("telescope");

            StartCoroutine(RevealPopup(locationUI.location.description.FirstUppercase(), "- " + locationUI.location.name.FirstUppercase() + " -"));
        }
        #endregion

        #region Location Resolution
        /// <summary>
        /// Leaves placement: clears the hand, resets resolutionMode so the first resolution turn
        /// fades the placement UI out, refreshes the map count and plays the benefits.
        /// </summary>
        void BeginBenefitPhase()
        {
            PlayerPlacementTurn(null);
            resolutionMode = false;
            OnUpdateMapPieces(game.GetMapPiecesCount());
            StartCoroutine(BenefitFeedbacks());
        }

        /// <summary>
        /// For each location in resolution order that has a UI: map benefits are skipped here. A
        /// stat benefit raises that attribute by 1 for every team member, for example 3 and 5
        /// become 4 and 6 with two sounds and feedbacks. A resource benefit gives the first team
        /// member's player 2 resources with a single feedback. A null benefit is skipped. The
        /// resolution phase begins only after all feedback coroutines finish.
        /// </summary>
        IEnumerator BenefitFeedbacks()
        {
            for (int i = 0; i < game.resolutionOrder.Count; i++)
            {
                if(game.resolutionOrder[i].locationUI)
                {
                    Location location = game.resolutionOrder[i];
                    if (location.benefit == "map")
                        continue;
                    var team = location.GetTeam();
                    if (location.benefit != "resource" && location.benefit != null)
                    {
                        for (int j = 0; j < team.Count; j++)
                        {
                            int value = (int)AttributeDatabase.GetAttributeValueFromPath(team[j].id, location.benefit);
                            AttributeDatabase.SetAttributeValueFromPath(team[j].id, location.benefit, value + 1);
                            game.ValueChanged(team[j].id, location.benefit, value + 1);
                        }
                    }
                    else if (location.benefit == "resource") {
                        game.SetResources(team[0].player, 2 + team[0].player.resources);
                    }
                    else
                    {
                        continue;
                    }
                        

                    // One feedback for resources, which go to one player, and one per team member
                    // for a stat.
                    for (int j = 0; j < (location.benefit == "resource" ? 1 : team.Count); j++)
                    {
                        switch (location.benefit)
                        {
                            case "strength":
                                AudioManager.PlaySFX("increase_stre"); break;
                            case "luck":
                                AudioManager.PlaySFX("increase_luck"); break;
                            case "mind":
                                AudioManager.PlaySFX("increase_mind"); break;
                            case "resource":
                                AudioManager.PlaySFX("increase_reso"); break;
                            default:
                                AudioManager.PlaySFX("increase_generic"); break;
                        }
                        var c = location.locationUI.BenefitFeedback();
                        yield return c;
                    }
                }
            }
            game.BeginResolutionPhase();
        }

        /// <summary>
        /// Starts a resolution turn: clears both portraits so they fade out and stops the ambience.
        /// The first turn of the phase fades placement out through StartResolutionPhase and fills
        /// the panel at once; later turns go through FocusLocation, which fills the panel while the
        /// view is hidden.
        /// </summary>
        void PlayerResolutionTurn(Player player, Location location, string battleAttribute)
        {
            if (beforeNarrationAppearEvent != null) beforeNarrationAppearEvent.Invoke();
            StopLocationAmbience();
            pendingCharacter = null;
            pendingNPC = null;
            if (resolutionMode)
            {
                StartCoroutine(FocusLocation(player, location));
            }
            else
            {
                StartCoroutine(StartResolutionPhase(player, location));

                UpdateResolutionUI(player, location);
            }

            resolutionMode = true;
        }

        /// <summary>
        /// Switches the UI to a location's resolution: starts its ambience, locks placement, hides
        /// the location labels, and builds locked cards for the team and for the visible recruit
        /// candidates, each registered in the id finder for later stat updates.
        /// </summary>
        void UpdateResolutionUI(Player player, Location location)
        {
            PlayLocationAmbience(location);
            placementUI.interactable = false;
            for (int i = 0; i < islandLocations.Length; i++)
            {
                islandLocations[i].HideText();
            }
            narrativeGroup.blocksRaycasts = true;
            clickedCard = null;
            RemoveAllChildren(reso_playerCardsContainer.transform);
            RemoveAllChildren(reso_recruitCardsContainer.transform);
            leftCharBox.gameObject.SetActive(player != null);
            reso_PlayerName.text = player.name;
            // Passing a difference of 0 refreshes the initiative and resource displays without
            // playing a sound.
            OnUpdateInitiative(player, 0);
            OnUpdateResources(player, 0);
            // The place title comes from the attribute database label of the location id.
            reso_PlaceName.text = ((string)AttributeDatabase.GetAttributeValueFromPath(location.id, "label")).FirstUppercase();
            reso_Description.text = location.description;
            var group = location.GetTeam();
            reso_CharacterCards = new CharacterCard[group.Count];
            reso_CharacterCardFinder.Clear();
            for (int i = 0; i < group.Count; i++)
            {
                var characterCard = Instantiate(characterCardPrefab, reso_playerCardsContainer.transform, false);
                reso_CharacterCards[i] = characterCard.GetComponentInChildren<CharacterCard>();
                reso_CharacterCards[i].Init(this, group[i]);
                reso_CharacterCards[i].Lock();
                reso_CharacterCardFinder.Add(group[i].id, reso_CharacterCards[i]);
            }

            for (int i = 0; i < location.recruitCandidates.Count; i++)
            {
                if (location.recruitCandidates[i].hidden) continue;
                var characterCard = Instantiate(characterCardPrefab, reso_recruitCardsContainer.transform, false);
                var script = characterCard.GetComponentInChildren<CharacterCard>();
                script.Init(this, location.recruitCandidates[i]);
                script.Lock();
                script.Expand(true);
                script.SetAsNarrationRecruitCard();
                reso_CharacterCardFinder.Add(location.recruitCandidates[i].id, script);
            }

            // The count includes hidden candidates, so the right box appears whenever the location
            // has any candidate at all.
            if (location.recruitCandidates.Count > 0)
            {
                rightCharBox.gameObject.SetActive(true);
                rightCharText.text = Character.MakeTeamNames(location.recruitCandidates, true);
            }
            else
                rightCharBox.gameObject.SetActive(false);
        }

        /// <summary>
        /// Fills the narrative panel outside a location: clears the portraits and cards and hides
        /// the continue button. With a player it shows that player's crew as locked cards and
        /// leaves the place and description empty; with null it hides the left box.
        /// </summary>
        void PlayerNarrativeTurn(Player player)
        {
            placementUI.interactable = false;
            placementUI.alpha = 0;
            Debug.Log("Player narrative turn");
            pendingCharacter = null;
            currentCharacter = null;
            pendingNPC = null;
            pendingCharacter = null;
            clickedCard = null;
            InitContinueButton(player, false);
         
            RemoveAllChildren(reso_playerCardsContainer.transform);
            RemoveAllChildren(reso_recruitCardsContainer.transform);
            leftCharBox.gameObject.SetActive(player != null);
            leftCharText.text = string.Empty;
            rightCharText.text = string.Empty;
            if (player != null)
            {
                reso_PlayerName.text = player.name;
                OnUpdateInitiative(player, 0);
                OnUpdateResources(player, 0);
                reso_PlaceName.text = string.Empty;
                reso_Description.text = string.Empty;
                var group = player.GetCrew().GetContent().ConvertAll((a) => a as Character);
                reso_CharacterCards = new CharacterCard[group.Count];
                reso_CharacterCardFinder.Clear();
                for (int i = 0; i < group.Count; i++)
                {
                    var characterCard = Instantiate(characterCardPrefab, reso_playerCardsContainer.transform, false);
                    reso_CharacterCards[i] = characterCard.GetComponentInChildren<CharacterCard>();
                    reso_CharacterCards[i].Init(this, group[i]);
                    reso_CharacterCards[i].Lock();
                    reso_CharacterCardFinder.Add(group[i].id, reso_CharacterCards[i]);
                }
            }
        }

        /// <summary>
        /// Tints the continue button with the player's colour, or white when there is no player,
        /// and sets its visibility.
        /// </summary>
        void InitContinueButton(Player p, bool activate)
        {
            narrationContinueButton.GetComponent<Image>().color = p != null ? p.color : Color.white;
            narrationContinueButton.interactable = activate;
            narrationContinueButton.alpha = activate ? 1 : 0;
        }

        /// <summary>
        /// Shows or hides the continue button without changing its colour.
        /// </summary>
        void ActivateContinueButton(bool activate)
        {
            narrationContinueButton.interactable = activate;
            narrationContinueButton.alpha = activate ? 1 : 0;
        }

        /// <summary>
        /// Any earlier loop is stopped first, so only one location ambience plays at a time; a
        /// location with no ambience clip leaves silence.
        /// </summary>
        void PlayLocationAmbience(Location location)
        {
            StopLocationAmbience();
            if (location.template.ambiance != null)
            {
                currentAmbienceSource = AudioManager.PlaySFX(location.template.ambiance, true, 6f);
                Debug.Log("play " + currentAmbienceSource);
            }
        }

        /// <summary>
        /// The same 6f argument is passed to StopSFX here and to PlaySFX when the loop starts.
        /// </summary>
        void StopLocationAmbience()
        {
            if (currentAmbienceSource >= 0)
            {
                AudioManager.StopSFX(currentAmbienceSource, 6f);
                Debug.Log("stop " + currentAmbienceSource);
                currentAmbienceSource = -1;
            }
        }

        /// <summary>
        /// Moves the view to a location, or back out with a null location. It hides the continue
        /// button, slides the announcement away and fades the narrative out, then zooms and
        /// cross-fades the fog while the resolution UI is filled out of sight. For a location it
        /// then announces the name, fades the narrative in and raises resolveChapterEvent. With a
        /// null location the camera returns to x and y 0 with field of view 60 and no fog.
        /// </summary>
        IEnumerator FocusLocation(Player player, Location location)
        {
            Debug.Log("<color=#0000FF>FocusLocation</color>" + Time.time);
            doingTransition = true;
            narrativeGroup.interactable = false;
            narrativeGroup.blocksRaycasts = true;
            InitContinueButton(player, false);
            var announce = StartCoroutine(ShowAnnoucement());
            LocationUI locationUI = location == null ? null : location.locationUI;
            var fade = StartCoroutine(ShowNarrativeUI(false));
            yield return fade;
            yield return announce;

            AudioManager.PlaySFX("zoom");

            Vector3 targetZoom = Camera.main.transform.position;
            float targetFov = 20;
            float targetFogAlpha = 1;
            Color fogColor = resolutionFog.color;
            if (locationUI != null)
            {
                targetZoom.x = locationUI.transform.position.x;
                targetZoom.y = locationUI.transform.position.y;

                Vector2 offset = new Vector2();
                // The pivot is measured from the middle of the sprite in pixels, only its vertical
                // part is kept, converted to world units and scaled by 10. For example a 200 by
                // 300 pixel sprite with pivot (100,0) at 100 pixels per unit gives -1.5, scaled to
                // -15, so the aim moves 15 units up before the further 50 pixel screen shift.
                Vector2 uiOffset = locationUI.sprite.sprite.pivot - new Vector2(locationUI.sprite.sprite.textureRect.width / 2f, locationUI.sprite.sprite.textureRect.height / 2f);
                offset.x = 0;
                offset.y = uiOffset.y / locationUI.sprite.sprite.pixelsPerUnit;
                offset *= 10;
                Vector3 offsetPos = Camera.main.WorldToScreenPoint(locationUI.transform.position - (Vector3)offset) + Vector3.up * -50;

                targetZoom = Camera.main.ScreenToWorldPoint(offsetPos);

                // The camera keeps its depth and moves only in x and y.
                targetZoom.z = Camera.main.transform.position.z;
            }
            else
            {
                targetFov = 60;
                targetFogAlpha = 0;
                targetZoom.x = 0;
                targetZoom.y = 0;
            }
            // Flipping before reading the from and to properties makes the layer faded in by the
            // previous focus the one that now fades out.
            fogAlt = !fogAlt;
            Vector3 start = Camera.main.transform.position;
            float currentFov = Camera.main.fieldOfView;

            // The outgoing fog starts from its current alpha, so a focus that interrupts another
            // does not jump.
            float currentFogAlpha = fogMatFrom.color.a;

            // Zoom and fog start at once and run side by side, but they are awaited only when the
            // camera target differs from its current position.
            var zoomCoroutine = Extensions.Process<bool>(this, 1, 0, (t, args) => { Camera.main.transform.position = Vector3.Lerp(start, targetZoom, t); }, smoothCurve);

            if (locationUI != null)
            {
                // The incoming fog is drawn one sorting step below the location sprite, so it sits
                // just behind the focused location.
                fogTo.sortingLayer = locationUI.sprite.sortingLayerName;
                fogTo.sortingOrder = locationUI.sprite.sortingOrder - 1;
                fogTo.Refresh();
            }

            var fogCoroutine = Extensions.Process<bool>(this, 1, 0, (t, args) =>
            {
                Camera.main.fieldOfView = Mathf.Lerp(currentFov, targetFov, t);
                // The outgoing fog fades from its start alpha to 0 along t squared, slowly at
                // first and faster near the end.
                fogColor.a = Mathf.Lerp(currentFogAlpha, 0, Mathf.Pow(t, 2));
                fogMatFrom.color = fogColor;
                // The middle fog uses the seventh power of the target blend minus a tent that
                // peaks at 1 at t 0.5, then scales by 0.6 and clamps. From 0 to 1 it is 0 at t
                // 0.5, about 0.00006 at t 0.75, and 0.6 at t 1, so it shows only at the end.
                fogColor.a = Mathf.Pow(Mathf.Lerp(currentFogAlpha, targetFogAlpha, t) - (1 - Mathf.Abs(t - 0.5f) / 0.5f), 7);
                fogColor.a *= 0.6f;
                fogColor.a = Mathf.Clamp01(fogColor.a);
                resolutionFog.color = fogColor;
                // The incoming fog follows the square root of t and rises early, reaching half its
                // target at t 0.25.
                fogColor.a = Mathf.Lerp(0, targetFogAlpha, Mathf.Pow(t, 0.5f));
                fogMatTo.color = fogColor;
            }, smoothCurve);

            // The resolution UI is filled while the narrative panel is faded out, so the change is
            // not seen.
            if(player != null && location != null)
                UpdateResolutionUI(player, location);
            if (targetZoom != start)
            {
                yield return zoomCoroutine;
                yield return fogCoroutine;
            }

            if (location != null)
            {
                announce = StartCoroutine(ShowAnnoucement(location.name.FirstUppercase()));

                fade = StartCoroutine(ShowNarrativeUI(true));
                yield return fade;
                narrativeGroup.interactable = true;
                narrativeGroup.blocksRaycasts = true;
                if (resolveChapterEvent != null)
                    resolveChapterEvent(player, location, null);
            }
            // With a null location this awaits the announcement slide-out started at the top, so
            // the method never ends while the board is still moving.
            yield return announce;
            doingTransition = false;
            Debug.Log("focus location over");


        }

        /// <summary>
        /// Fades the placement UI out over reso_fadeDuration and then runs the first focus;
        /// FocusLocation clears doingTransition itself, so it is cleared again here after the wait.
        /// </summary>
        IEnumerator StartResolutionPhase(Player player, Location location)
        {
            doingTransition = true;
            float timeAtStart = Time.time;
            float t = 0;
            while (t < 1)
            {
                t = (Time.time - timeAtStart) / reso_fadeDuration;
                placementUI.alpha = reso_fadeCurve.Evaluate(1 - t);
                yield return null;
            }
            placementUI.alpha = 0;

            var focus = StartCoroutine(FocusLocation(player, location));

            yield return focus;

            doingTransition = false;
        }

        /// <summary>
        /// Fades the narrative panel in or out over the given duration or reso_fadeDuration. The
        /// appear event fires before the check for a panel already at its target, so it fires even
        /// when there is no fade.
        /// </summary>
        IEnumerator ShowNarrativeUI(bool show, float? duration = null)
        {
            if (show && beforeNarrationAppearEvent != null)
                beforeNarrationAppearEvent();
            float timeAtStart = Time.time;
            float t = 0;
            float alphaTarget = show ? 1 : 0;
            if (alphaTarget == narrativeGroup.alpha)
                yield break;
            while (t < 1)
            {
                t = (Time.time - timeAtStart) / (duration.HasValue ? duration.Value : reso_fadeDuration);
                narrativeGroup.alpha = reso_fadeCurve.Evaluate(show ? t : 1 - t);
                yield return null;
            }
            narrativeGroup.alpha = alphaTarget;
        }

        /// <summary>
        /// Works like ShowNarrativeUI for the placement panel, using fadeCurve and fadeDuration by
        /// default.
        /// </summary>
        IEnumerator ShowPlacementUI(bool show, float? duration = null)
        {
            float timeAtStart = Time.time;
            float t = 0;
            float alphaTarget = show ? 1 : 0;
            if (alphaTarget == placementUI.alpha)
                yield break;
            while (t < 1)
            {
                t = (Time.time - timeAtStart) / (duration.HasValue?duration.Value:fadeDuration);
                placementUI.alpha = fadeCurve.Evaluate(show ? t : 1 - t);
                yield return null;
            }
            placementUI.alpha = alphaTarget;
        }


        #endregion

        #region Announcements
        /// <summary>
        /// With text, sets the board's text and slides it to anchored zero; without text, slides it
        /// 100 units up and clears announcing, but only if it was announcing. Each slide starts
        /// from the board's current position, so a slide that interrupts another continues from
        /// where the board is.
        /// </summary>
        IEnumerator ShowAnnoucement(string txt = null)
        {
            if (txt != null)
            {
                annoucementTxt.text = txt;
                announcing = true;
            }
            else if (!announcing)
                yield break;

            Vector2 posTarget = txt != null ? Vector2.zero : Vector2.up * 100;
            Vector2 posAtStart = annoucementBoard.anchoredPosition;
            Coroutine transition = Extensions.Process<bool>(this, annoucementDuration, 0, (t, args) =>
            {
                annoucementBoard.anchoredPosition = Vector2.Lerp(posAtStart, posTarget, t);
            }, annoucementCurve);
            yield return transition;
            if (txt == null)
            {
                announcing = false;
            }
        }

        /// <summary>
        /// Only opens the popup and does not wait; RevealPopup and CombatAnnoucement wait on
        /// popuping. A call with no text while a popup is open shows it again with its current
        /// text.
        /// </summary>
        IEnumerator ShowPopup(string txt = null, string title = null)
        {
            if (txt != null)
            {
                popupTxt.text = txt;
                popupTitle.text = title == null ? string.Empty : title;
                popuping = true;
            }
            else if (!popuping)
                yield break;

            popupGroup.gameObject.SetActive(true);
        }

        /// <summary>
        /// Closes an open popup and clears its texts, which releases any coroutine waiting on
        /// popuping.
        /// </summary>
        void ValidatePopup()
        {
            if(popuping)
            {
                popuping = false;
                popupTxt.text = string.Empty;
                popupTitle.text = string.Empty;
                popupGroup.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows an announcement for at least two seconds and until a click after that, then slides
        /// it away, with input blocked throughout.
        /// </summary>
        IEnumerator RevealAnnoucement(string txt)
        {
            triggerTransition = false;
            doingTransition = true;
            var show = StartCoroutine(ShowAnnoucement(txt));
            yield return new WaitForSeconds(2f);
            while (!triggerTransition)
            {

                yield return null;
            }
            yield return show;
            show = StartCoroutine(ShowAnnoucement());
            yield return show;
            doingTransition = false;
        }

        /// <summary>
        /// After the popup is closed the power's use is reported to the game.
        /// </summary>
        IEnumerator RevealPopup(string txt,string title)
        {
            var show = StartCoroutine(ShowPopup(txt, title));
            yield return show;
            while (popuping)
            {

                yield return null;
            }

            game.OnUsedPower();
        }
        #endregion

        /// <summary>
        /// Starts leaving the island and stops the location ambience.
        /// </summary>
        void EndOfResolution()
        {
            StartCoroutine(IslandLeave());
            StopLocationAmbience();
        }

        /// <summary>
        /// Leaves the island: zooms out with a null focus, clears the hand and free cards,
        /// refreshes the player blocks, fades the placement UI in for the payment feedback and out
        /// again, and runs the camera leave while fading to white. It then clears the island and
        /// either starts the next game turn or plays an interlude.
        /// </summary>
        IEnumerator IslandLeave()
        {
            Debug.Log("<color=#0000FF>IslandLeave</color>" + Time.time);
            doingTransition = true;
            fadeScreen.raycastTarget = true;
            var focus = StartCoroutine(FocusLocation(null, null));

            yield return focus;
            // Set again because the null focus clears doingTransition when it ends.
            doingTransition = true;
            PlayerPlacementTurn(null);
            foreach (var item in playerInfoBlocks)
            {
                item.RefreshValues();
            }
            RemoveAllChildren(freeCardsContainer.transform);
            yield return new WaitForSeconds(0.3f);

            var fadeBack = StartCoroutine(ShowPlacementUI(true));
            yield return fadeBack;

            // Wait for the payment process for player
            var payment = StartCoroutine(PaymentProcess());
            yield return payment;
            yield return new WaitForSeconds(0.3f);

            fadeBack = StartCoroutine(ShowPlacementUI(false));
            yield return fadeBack;

            triggerTransition = false;

            // Effect zoom
            float timeAtStart = Time.time;
            // Both animations share a window as long as the longer one and each fills the end of
            // it; InverseLerp clamps to 0 to 1. With a leave of 3 and a fade of 1 the window is 3
            // seconds, the leave runs across all of it and the white fade runs over the last
            // second.
            float totalLeaveDuration = Mathf.Max(leaveDuration, fadeDuration);
            float t = 0;

            AudioManager.PlaySFX("to_next_island");

            while (t < 1)
            {
                t = (Time.time - timeAtStart) / totalLeaveDuration;
                float leaveT = Mathf.InverseLerp(1 - leaveDuration / totalLeaveDuration, 1, t);
                boatsCamera.Leave(leaveCurve.Evaluate(leaveT));
                float fadeT = Mathf.InverseLerp(1 - fadeDuration / totalLeaveDuration, 1, t);
                fadeScreen.color = new Color(1, 1, 1, fadeCurve.Evaluate(fadeT));

                yield return null;
            }
            boatsCamera.Leave(1);
            fadeScreen.color = new Color(1, 1, 1, 0);
            islandGeom.SetActive(false);
            islandObject.SetActive(true);
            RemoveAllChildren(freeCardsContainer);
            RemoveAllChildren(islandObject.transform);

            fadeScreen.raycastTarget = false;

            // With no interlude played the next turn starts at once; otherwise the interlude
            // coroutine runs and this method waits for it.
            if (game.noInterludeHasPlayed)
            {
                game.NewGameTurn();
            }
            else
            {
                yield return StartCoroutine(ShowInterlude());
            }
            doingTransition = false;
        }

        /// <summary>
        /// Plays each player's payment feedback in turn, last block first, waiting for each before
        /// the next.
        /// </summary>
        IEnumerator PaymentProcess()
        {
            for (int i = playerInfoBlocks.Count-1;i>=0;i--)
            {
                var c = playerInfoBlocks[i].PaymentFeedback();
                yield return c;
            }
        }

        /// <summary>
        /// Starts on the white screen, fades it away, pauses, fades the narrative panel in, and
        /// only then fires the queued narrative event once.
        /// </summary>
        IEnumerator ShowInterlude()
        {
            doingTransition = true;
            narrativeGroup.alpha = 0;
            narrationBackground.enabled = true;
            narrativeGroup.interactable = false;
            narrativeGroup.blocksRaycasts = false;
            Debug.Log("<color=#0000FF>InterludeStart</color>" + Time.time);
            var fadeFromWhite = Extensions.Process<bool>(this, fadeDuration, 0, (t, args) => { this.fadeScreen.color = new Color(1, 1, 1, 1 - t); }, fadeCurve);
            yield return fadeFromWhite;
            yield return new WaitForSeconds(interludePauseDuration);
            var fade = StartCoroutine(ShowNarrativeUI(true, interludeFadeDuration));
            yield return fade;
            narrativeGroup.interactable = true;
            narrativeGroup.blocksRaycasts = true;
            if (delayedNarrativeEvent != null)
                delayedNarrativeEvent();
            delayedNarrativeEvent = null;
            doingTransition = false;
        }

        /// <summary>
        /// Puts the camera straight back to x and y 0 with field of view 60, the same view a null
        /// FocusLocation ends on.
        /// </summary>
        void FocusBack()
        {
            // Recentre
            Vector3 target = Camera.main.transform.position;
            target.x = 0;
            target.y = 0;

            Camera.main.transform.position = target;
            Camera.main.fieldOfView = 60;
        }

        /// <summary>
        /// Marks only the leader's card among the resolution cards, labels the left box with the
        /// player's name and the leader's short name, and queues the leader's portrait for the left
        /// slot.
        /// </summary>
        void OnSetLeader(Character leader)
        {
            for (int i = 0; i < reso_CharacterCards.Length; i++)
            {
                if (reso_CharacterCards[i].character == leader)
                {
                    reso_CharacterCards[i].SetAsLeaderCard();
                }
                else
                {
                    reso_CharacterCards[i].UnsetAsLeaderCard();
                }
            }
            leftCharText.text = leader.player.name + " / " + leader.ShortName();
            pendingCharacter = leader;
        }

        /// <summary>
        /// Queues the recruit's portrait for the right slot; null makes it fade out.
        /// </summary>
        void OnSetRecruit(Character recruit)
        {
            pendingNPC = recruit;
        }

        /// <summary>
        /// Each child is detached before Destroy because Destroy takes effect only at the end of
        /// the frame; without SetParent(null) childCount would not drop, this loop would never end,
        /// and callers that count children right after would see stale ones.
        /// </summary>
        void RemoveAllChildren(Transform t)
        {
            while (t.childCount > 0)
            {
                var g = t.GetChild(0).gameObject;
                g.transform.SetParent(null);
                Destroy(g);
            }
        }

        /// <summary>
        /// Ends the current player's turn unless a transition is running; the click also advances
        /// any waiting coroutine.
        /// </summary>
        public void EndOfTurn()
        {
            TriggerTransition();
            if (doingTransition)
                return;

            AudioManager.PlaySFX("end_turn");

            game.EndOfTurn(game.GetCurrentPlayer().id);
        }

        /// <summary>
        /// Shows the winner's name in their colour, or an ending line when the game reports no
        /// winner.
        /// </summary>
        public void Winner()
        {
            Player p = game.GetWinnerPlayer();
            if (p != null)
            {
                winnerName.color = p.color;
                winnerName.text = p.name + " WINS !";
            }
            else
                winnerName.text = "THE END";
        }

        #region Lottery
        /// <summary>
        /// Converts screen pixels to canvas units centred on the screen. With a 1920 by 1080 screen
        /// and a reference width of 1280, the point (1920,1080) becomes (960,540) and then, divided
        /// by 1.5, (640,360).
        /// </summary>
        public Vector2 MousePosToAnchoredPos(Vector2 mousePos)
        {
            mousePos -= new Vector2(Screen.width / 2, Screen.height / 2);
            mousePos /= (Screen.width / canvasScaler.referenceResolution.x);
            return mousePos;
        }

        /// <summary>
        /// Clears the hand and spins a lottery whose final value in 0 to 1 picks the combat stat in
        /// equal thirds: below one third strength, below two thirds mind, otherwise luck, so 0.5
        /// gives mind.
        /// </summary>
        void StartCombatLottery(Location location)
        {
            PlayerPlacementTurn(null);
            StartCoroutine(Lottery_Process(location, CombatLotteryAction, CombatLotteryOff, (f) =>
            {
                string attribute;
                if (f < 1f / 3f)
                {
                    attribute = "strength";
                }
                else if (f < 2f / 3f)
                {
                    attribute = "mind";
                }
                else
                {
                    attribute = "luck";
                }

                game.ResolveCombatWithAttribute(attribute);
            },
            "lottery_char"));
        }

        /// <summary>
        /// The location's challenge group turns the final lottery value into a challenge index, and
        /// that challenge's stat resolves the challenge.
        /// </summary>
        void StartChallengeLottery(Location location)
        {
            StartCoroutine(Lottery_Process(location, ChallengeLotteryAction, ChallengeLotteryOff, (f) =>
            {
                var challenge = location.challenges[location.locationUI.challengeGroup.GetLotteryResult(f)];
                string attribute = challenge.stat;
                game.ResolveChallengeWithAttribute(attribute);
            },
            "lottery_challenge"));
        }

        /// <summary>
        /// Highlights the challenge the value points to and makes the first card of each non-empty
        /// slot show that challenge's stat.
        /// </summary>
        int ChallengeLotteryAction(Location location, float lottery)
        {
            int challengeId = location.locationUI.challengeGroup.LotteryFeedback(lottery);
            foreach (var item in location.locationUI.characterSlotGroup.slottedCards)
            {
                if (item.Count > 0)
                {
                    item[0].LotteryFeedbackForced(location.challenges[challengeId].stat);
                }
            }
            return challengeId;
        }

        /// <summary>
        /// Each non-empty slot's first card reacts to the value; the returned id comes from the
        /// last of them, or 0 if all slots are empty.
        /// </summary>
        int CombatLotteryAction(Location location, float lottery)
        {
            int challengeId = 0;
            foreach (var item in location.locationUI.characterSlotGroup.slottedCards)
            {
                if (item.Count > 0)
                {
                    challengeId = item[0].LotteryFeedback(lottery);
                }
            }
            return challengeId;
        }

        void ChallengeLotteryOff(Location location, bool show)
        {
            foreach (var item in location.locationUI.characterSlotGroup.slottedCards)
            {
                if (item.Count > 0)
                {
                    item[0].LotteryFeedbackOff(show);
                }
            }
            location.locationUI.challengeGroup.LotteryFeedbackOff(show);
        }

        void CombatLotteryOff(Location location, bool show)
        {
            foreach (var item in location.locationUI.characterSlotGroup.slottedCards)
            {
                if (item.Count > 0)
                {
                    item[0].LotteryFeedbackOff(show);
                }
            }
        }

        /// <summary>
        /// Spins from a random start for 1 to 4 seconds, or 0.5 seconds when there is a single
        /// challenge. Each step adds deltaTime times (1 - t) times 5 and wraps into 0 to 1, so it
        /// slows to a stop: about 0.083 per frame at t 0 and 0.008 at t 0.9 at 60 fps. A tick sound
        /// plays whenever the shown result changes. It then blinks three times, reports the value,
        /// and waits for a click before clearing the highlight.
        /// </summary>
        IEnumerator Lottery_Process(Location location, System.Func<Location, float, int> lotteryFeedback, System.Action<Location, bool> lotteryFeedbackOff, System.Action<float> lotteryEnd, string sfxName)
        {
            doingTransition = true;
            float lottery = Random.value;
            int attribId = 0;
            int previousAttribId = -1;

            float duration = Random.value * 3 + 1;
            if(location.challenges.Count == 1)
            {
                duration = 0.5f;
            }

            var iteration = Extensions.Process<bool>(this, duration, 0,
                (t,args) =>
                {

                    lottery += Time.deltaTime * (1f-t) * 5f;
                    lottery = Mathf.Repeat(lottery, 1);

                    attribId = lotteryFeedback(location, lottery);
                    if(previousAttribId != attribId)
                    {
                        previousAttribId = attribId;
                        AudioManager.PlaySFX(sfxName);
                    }
                }, null);

            yield return iteration;

            AudioManager.PlaySFX("combat_stat_confirmation");

            for (int i = 0; i < 3; i++)
            {
                lotteryFeedbackOff(location,false);
                yield return new WaitForSeconds(0.1f);
                lotteryFeedback(location, lottery);
                yield return new WaitForSeconds(0.1f);
            }
            lotteryFeedback(location,lottery);

            lotteryEnd(lottery);

            triggerTransition = false;
            while (!triggerTransition)
                yield return null;

            lotteryFeedbackOff(location, true);
        }

        /// <summary>
        /// Removes from the location's stack every card whose character is no longer on the
        /// location's team, then shows the outcome text.
        /// </summary>
        void OnCombatResolution(Location location, string attribute, List<Character> winners, List<Character> losers)
        {
            AudioManager.PlaySFX("attack");

            var team = location.GetTeam();
            List<CharacterCard> removingCards = new List<CharacterCard>();
            foreach (var item in location.locationUI.stackedCards)
            {
                if (!team.Contains(item.character))
                    removingCards.Add(item);
            }
            foreach (var item in removingCards)
            {
                location.locationUI.Unstack(item);
            }
            StartCoroutine(CombatAnnoucement(attribute, winners, losers, location));
        }

        /// <summary>
        /// Builds the outcome text: winners and losers both set means a showdown between teams, no
        /// winners means the team failed the observatory challenge, and no losers means it passed.
        /// An unknown attribute leaves the text empty. The popup stays for at least two seconds and
        /// until it is closed, and only then does the game move to the next combat.
        /// </summary>
        IEnumerator CombatAnnoucement(string attribute, List<Character> winners, List<Character> losers, Location location)
        {
            Debug.Log("Combat Annoucement");
            string txt = string.Empty;
            bool challenge = true;
            
            if(winners != null && losers != null)
            {
                challenge = false;
                switch (attribute)
                {
                    case "strength":
                        string reflexivePronoun = "themselves";
                        if (winners.Count == 1)
                        {
                            // A single winner's reflexive pronoun is read from the attribute
                            // database for that character.
                            reflexivePronoun = (string)AttributeDatabase.GetAttributeValueFromPath(winners[0].id, "himself");
                        }
                        txt = string.Format("{0} imposed {1} by <color=#F54D31FF>force.</color>", Character.MakeTeamNames(winners,false), reflexivePronoun);
                        break;
                    case "mind":
                        txt = string.Format("{0} <color=#4BA3ADFF>outsmarted</color> {1} and got to the {2} first.", Character.MakeTeamNames(winners,false), Character.MakeTeamNames(losers,false), location.name);
                        break;
                    case "luck":
                        txt = string.Format("{0} got <color=#4B964DFF>lucky</color> and found a shortcut to the {1}.", Character.MakeTeamNames(winners, false), location.name);
                        break;
                }
            }
            else if (winners == null)
            {
                switch (attribute)
                {
                    case "strength":
                        txt = string.Format("{0} <color=#F54D31FF>couldn't climb</color> to the observatory and had to give up.", Character.MakeTeamNames(losers, false));
                        break;
                    case "mind":
                        txt = string.Format("{0} couldn't <color=#4BA3ADFF>figure a path</color> to the observatory.", Character.MakeTeamNames(losers, false));
                        break;
                    case "luck":
                        txt = string.Format("Series of <color=#4B964DFF>misfortunes</color> prevented {0} from reaching the observatory.", Character.MakeTeamNames(losers, false));
                        break;
                }
            }
            else if(losers == null)
            {
                switch (attribute)
                {
                    case "strength":
                        txt = string.Format("{0} managed to <color=#F54D31FF>climb</color> to the observatory.", Character.MakeTeamNames(winners, false));
                        break;
                    case "mind":
                        txt = string.Format("{0} <color=#4BA3ADFF>figured the path</color> to the observatory.", Character.MakeTeamNames(winners, false));
                        break;
                    case "luck":
                        txt = string.Format("{0} got <color=#4B964DFF>lucky</color> and finally stumbled upon the observatory.", Character.MakeTeamNames(winners, false));
                        break;
                }
            }

            triggerTransition = false;
            doingTransition = true;
            var show = StartCoroutine(ShowPopup(txt, challenge ? "- Observatory's challenge -" : "- Showdown -"));
            yield return new WaitForSeconds(2f);
            while (popuping)
                yield return null;

            yield return show;
            game.NextCombat();
            doingTransition = false;
        }

        /// <summary>
        /// The initiative label changes only for the current player, and sounds play only during
        /// resolution or interlude, by the sign of the change; a difference of 0 is silent.
        /// </summary>
        void OnUpdateInitiative(Player player, int valueDiff)
        {
            if (game.GetCurrentPlayer() == player)
            {
                leftCharInitiative.text = "Initiative: " + player.initiative;
            }

            if (game.currentPhase == GameSystem.GamePhase.RESOLUTION || game.currentPhase == GameSystem.GamePhase.INTERLUDE)
            {
                if(valueDiff > 0)
                {
                    AudioManager.PlaySFX("increase_init");
                }
                else if(valueDiff < 0)
                {
                    AudioManager.PlaySFX("decrease_generic");
                }
            }
        }

        /// <summary>
        /// Works like the initiative handler, for the resource gauge.
        /// </summary>
        void OnUpdateResources(Player player, int valueDiff)
        {
            if (game.GetCurrentPlayer() == player)
            {
                leftCharResourceGauge.SetValue(player.resources);
            }

            if (game.currentPhase == GameSystem.GamePhase.RESOLUTION || game.currentPhase == GameSystem.GamePhase.INTERLUDE)
            {
                if (valueDiff > 0)
                {
                    AudioManager.PlaySFX("increase_reso");
                }
                else if (valueDiff < 0)
                {
                    AudioManager.PlaySFX("decrease_generic");
                }
            }
        }

        /// <summary>
        /// Both the placement and resolution map gauges always show the same count; the sound plays
        /// only when asked for.
        /// </summary>
        void OnUpdateMapPieces(int value, bool audio = false)
        {
            mapPiecesUI.SetValue(value);
            reso_mapPiecesUI.SetValue(value);
            if (audio)
                AudioManager.PlaySFX("gain_map");
        }

        /// <summary>
        /// Refreshes every card that shows the changed character, both in the resolution panel and
        /// in any location slot, then plays a stat-specific rise sound or a generic fall sound
        /// during resolution or interlude.
        /// </summary>
        void OnCharValueChanged(int id, string path, int valueDiff)
        {
            CharacterCard charCard;
            if (reso_CharacterCardFinder.TryGetValue(id, out charCard))
            {
                Debug.Log("update card");
                charCard.UpdateStats();
            }
            foreach(LocationUI locationUI in islandLocations)
            {
                if (locationUI == null || locationUI.characterSlotGroup == null) continue;
                foreach (var slotCards in locationUI.characterSlotGroup.slottedCards)
                {
                    foreach (var card in slotCards)
                    {
                        if (card.character.id == id)
                            card.UpdateStats();
                    }
                }
            }

            if (game.currentPhase == GameSystem.GamePhase.RESOLUTION || game.currentPhase == GameSystem.GamePhase.INTERLUDE)
            {
                if(valueDiff > 0)
                {
                    switch (path)
                    {
                        case "strength":
                            AudioManager.PlaySFX("increase_stre");break;
                        case "luck":
                            AudioManager.PlaySFX("increase_luck");break;
                        case "mind":
                            AudioManager.PlaySFX("increase_mind");break;
                        default:
                            AudioManager.PlaySFX("increase_generic"); break;
                    }
                }
                else if(valueDiff < 0)
                {
                    AudioManager.PlaySFX("decrease_generic");
                }
            }
        }

        /// <summary>
        /// Refreshes only the resolution panel card for the character and plays the ability sound
        /// for a non-empty trait description during resolution or interlude.
        /// </summary>
        void OnCharTraitAdded(int id, string path, string description)
        {
            CharacterCard charCard;
            if (reso_CharacterCardFinder.TryGetValue(id, out charCard))
            {
                Debug.Log("update card");
                charCard.UpdateStats();

                if (game.currentPhase == GameSystem.GamePhase.RESOLUTION || game.currentPhase == GameSystem.GamePhase.INTERLUDE)
                {
                    if(description.Length > 0)
                        AudioManager.PlaySFX("gain_ability_card");
                }
            }
        }
        #endregion
    }
}
