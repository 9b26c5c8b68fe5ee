// VelneTo: the story the game ships with (compiled to velneto.json during the build).
// Conventions the C# side (InkFlow, InkParser, TGQInkFunctionLibrary) expects:
// - A line starting with $ is a custom function call "$Name:arg1,arg2" run by C#, never shown.
//   No spaces after the commas, no ':' or ',' inside an argument.
// - Choices are sticky (+) and have no [brackets]: C# swallows the echoed choice text after a pick.
// - Choice tags: OBJ:request,FROM id:  TEST:expression:  COMPANION:request:  <alias>  FALLBACK  CONDITIONAL:MIN=n,MAX=n:
// - After a $ call whose OUTPUT_0 a choice condition reads, a visible line comes before the choices.

// ---------------------------------------------------------------------------------------------
// Variables C# writes (InkFlow, InkFunctionLibrary, TGQInkFunctionLibrary) or reads.
// ---------------------------------------------------------------------------------------------
// Leader (InkFlow.SetStoryLeaderVariables)
VAR LEADER_ID = -1
VAR INVENTORY = -1
VAR NAME = "Nobody"
VAR SURNAME = ""
VAR GENDER = "U"
VAR AGE = 0
VAR XP = 0
VAR STRE = 0
VAR MIND = 0
VAR REPU = 0
VAR LUCK = 0
VAR MORA = 0
VAR ALIG = 0
VAR his = "their"
VAR him = "them"
VAR himself = "themselves"
VAR he = "they"
VAR His = "Their"
VAR Him = "Them"
VAR Himself = "Themselves"
VAR He = "They"
VAR OTHER_NAMES = ""
// Player (InkFlow.SetStoryPlayerVariables)
VAR VEHICLE = "ship"
VAR RESO = 0
VAR INIT = 0
VAR CREW = 0
VAR CREW_ID = -1
VAR PLAYER_ID = -1
VAR PLAYER_COUNT = 0
VAR TURNS_ELAPSED = 0
VAR THIS_ISLAND = ""
// Location and team (InkFlow.SetStoryLocationVariables, JumpTo...)
VAR TEAM_ID = -1
VAR NPCS_ID = -1
VAR TEAM = 0
VAR TEAM_NAMES = ""
VAR THIS_LOCATION = ""
VAR BLUR = 0
VAR BATTLE_ATTRIBUTE = ""
// Recruit (InkFlow.SetStoryRecruitVariables)
VAR RECRUIT_ID = -1
VAR RECRUIT_NAME = ""
VAR RECRUIT_SURNAME = ""
VAR RECRUIT_GENDER = "U"
VAR RECRUIT_AGE = 0
VAR RECRUIT_his = "their"
VAR RECRUIT_him = "them"
VAR RECRUIT_himself = "themselves"
VAR RECRUIT_he = "they"
VAR RECRUIT_His = "Their"
VAR RECRUIT_Him = "Them"
VAR RECRUIT_Himself = "Themselves"
VAR RECRUIT_He = "They"
VAR RECRUIT_LUCK = 0
VAR RECRUIT_STRE = 0
VAR RECRUIT_MIND = 0
VAR RECRUIT_MORA = 0
VAR RECRUIT_ALIG = 0
// Generation modifiers (InkFlow.ApplyCharacterModifier)
VAR modifierTemplate = -1
// Test choices (InkFlow.ComputeTestChoices, $ChoiceTestStart/$ChoiceTestCompute)
VAR A = "No one"
VAR B = "No one"
VAR C = "No one"
VAR D = "No one"
VAR E = "No one"
VAR F = "No one"
VAR G = "No one"
VAR H = "No one"
VAR CHOICE_A = false
VAR CHOICE_B = false
VAR CHOICE_C = false
VAR CHOICE_D = false
VAR CHOICE_E = false
VAR CHOICE_F = false
VAR CHOICE_G = false
VAR CHOICE_H = false
VAR A_ID = -1
VAR B_ID = -1
VAR C_ID = -1
VAR D_ID = -1
VAR E_ID = -1
VAR F_ID = -1
VAR G_ID = -1
VAR H_ID = -1
// Object choices (InkFlow.ChooseObjectCallback)
VAR CHOICE_OBJECT = -1
VAR CHOICE_NAME = ""
VAR CHOICE_INAPPROPRIATE = 0
// Interludes (InkFlow.StartInterlude reads it as an int)
VAR INTERLUDE_CONDITION = 0
// Function library outputs ($ functions return through OUTPUT_n; queries set QUERY_COUNT)
VAR OUTPUT_0 = 0
VAR OUTPUT_1 = 0
VAR OUTPUT_2 = 0
VAR OUTPUT_3 = 0
VAR QUERY_COUNT = 0
VAR ALLCREWS_ID = -1
VAR OWNER_ID = -1
// GenericDebugger time bar
VAR G_TIME_ELAPSED = 0

// ---------------------------------------------------------------------------------------------
// External functions bound by InkFunctionLibrary.BindInkFunctions and TGQInkFunctionLibrary.
// ---------------------------------------------------------------------------------------------
EXTERNAL ext_InitializationCallback()
EXTERNAL ext_SetValue(objId, path, value)
EXTERNAL ext_IncrementValue(objId, path, value)
EXTERNAL ext_GetValue(objId, path)
EXTERNAL ext_NewObj(templateId)
EXTERNAL ext_NewChar(alias, templateId, temp)
EXTERNAL ext_UseChar(alias, id)
EXTERNAL ext_PurgeChar()
EXTERNAL ext_GetCharInventory(alias)
EXTERNAL ext_GetCharInventoryById(charId)
EXTERNAL ext_CountObj(ownerId, name)
EXTERNAL ext_GetObj(ownerId, name, number)
EXTERNAL ext_HasObj(ownerId, objId)
EXTERNAL ext_AddObj(ownerId, objId)
EXTERNAL ext_RemoveObj(ownerId, objId)
EXTERNAL ext_Query(inventoryId, request)
EXTERNAL ext_QueryCount(queryId)
EXTERNAL ext_QueryGet(queryId, number)
EXTERNAL ext_CombineQueries(queryA, queryB)
EXTERNAL ext_SubtractQueries(queryA, queryB)
EXTERNAL ext_Random(x)
EXTERNAL ext_Floor(f)
EXTERNAL ext_Length(s)
EXTERNAL CAP(s)
EXTERNAL CAPALL(s)
EXTERNAL LOW(s)
EXTERNAL ext_StatTest(expression)
EXTERNAL ext_UnityDebug(s)

// ---------------------------------------------------------------------------------------------
// Header: played silently once by InkFlow.Init. Registers the event cards of every deck,
// the pending and wait-for cards, and the interludes.
// ---------------------------------------------------------------------------------------------
~ temp initialized = ext_InitializationCallback()

// Work deck
$RegisterCard:Harbor Docks,work_docks
$SetDescription:Crates to unload and coin to earn
$SetBenefit:resource
$AddCardToDeck:Work,2

$RegisterCard:Salt Mine,work_saltmine
$SetDescription:Heavy salt blocks for strong arms
$SetBenefit:resource
$SetChallenge:strength,3
$AddCardToDeck:Work,1

// Recruit deck
$RegisterCard:Rusty Tavern,recruit_tavern
$SetDescription:A sailor without a ship drinks by the fire
$SetBenefit:luck
$AddRandomRecruit
$AddCardToDeck:Recruit,2

$RegisterCard:Hermit Hut,recruit_hermit
$SetDescription:An old hermit who reads the stars
$SetBenefit:mind
$AddRecruitTemplate:hermit
$AddCardToDeck:Recruit,1

$RegisterCard:Smugglers Den,recruit_smugglers
$SetDescription:Smugglers who sell routes and hide their friends
$SetBenefit:luck
$AddRecruitTemplate:smuggler
$AddRecruitModifier:veteran
$AddRandomRecruit
$HideRecruit
$AddCardToDeck:Recruit,1

// Explore deck
$RegisterCard:Old Lighthouse,explore_lighthouse
$SetDescription:A dark lighthouse with its lens still in place
$SetBenefit:mind
$SetLocationTemplate:observatory
$AddCardToDeck:Explore,2

$RegisterCard:Jungle Ruins,explore_ruins
$SetDescription:A forgotten fort under the vines
$SetBenefit:luck
$SetChallenge:mind,3
$AddCardToDeck:Explore,1

// Enters the Explore deck one turn after Jungle Ruins has been visited.
$RegisterCard:Sunken Shrine,explore_shrine
$SetDescription:A shrine that rises at low tide
$SetBenefit:mind
$SetUnique
$AddWaitForConstraint:explore_ruins,1,Explore

// Enters the Explore deck from turn 2 on.
$RegisterCard:Drifting Wreck,explore_wreck
$SetDescription:A wreck with its hold still sealed
$SetBenefit:strength
$SetUnique
$AddPendingCard:explore_wreck,2,Explore

// Ship deck (one ship per player and turn)
$RegisterCard:Ship,ship_deck
$SetDescription:Your own ship at anchor
$SetLocationTemplate:ship
$AddCardToDeck:Ship,8

// Danger deck
$RegisterCard:Reef Serpent,danger_serpent
$SetDescription:A serpent guards the reef
$SetBenefit:strength
$SetChallenge:strength,4
$AddCardToDeck:Danger,1

$RegisterCard:Navy Patrol,danger_patrol
$SetDescription:Soldiers who ask for papers nobody has
$SetBenefit:strength
$AddCardToDeck:Danger,2

// Map deck
$RegisterCard:Cartographer Cave,map_cave
$SetDescription:Old charts painted on the cave walls
$SetBenefit:map
$AddCardToDeck:Map,2

$RegisterCard:Buried Chest,map_chest
$SetDescription:A chest buried under a crooked palm
$SetBenefit:map
$SetChallenge:luck,3
$SetUnique
$AddCardToDeck:Map,1

// Interludes, tried in this order after each resolution phase
$AddInterlude:interludes.cond_first_night,interludes.first_night
$AddInterlude:interludes.cond_lean,interludes.lean_times

// --- i5d: queries (issue 5 job 7); template only, reached with the host's `event query_armory Work` ---
$RegisterCard:Old Armory,query_armory
$SetDescription:Racks of old blades behind a broken door
$SetBenefit:resource

// --- i5a: powers and challenges (issue 5 jobs 1 and 2); in no deck, reached with the host's `event <path> <deck>` ---
$RegisterCard:Powder Store,power_powder
$SetDescription:Kegs of black powder in a dry cave
$SetBenefit:strength

$RegisterCard:Storm Cliff,challenge_cliff
$SetDescription:A sheer cliff lashed by the storm
$SetBenefit:mind
$SetChallenge:strength,9
$SetChallenge:luck,9

// --- i5b: recruits and characters by alias (issue 5 jobs 3 and 6); in no deck, reached with the host's `event <path> <deck>` ---
// Pirate Brig: a random recruit changed by greenhorn, the smuggler template changed by veteran, a hidden random recruit.
$RegisterCard:Pirate Brig,recruit_brig
$SetDescription:A pirate brig at anchor with more hands than it needs
$SetBenefit:resource
$AddRandomRecruit
$AddRecruitModifier:greenhorn
$AddRecruitTemplate:smuggler
$AddRecruitModifier:veteran
$AddRandomRecruit
$HideRecruit

$RegisterCard:Haunted Cove,alias_cove
$SetDescription:A foggy cove where a drowned hermit still keeps watch
$SetBenefit:resource

// --- i5c: test choices and items (issue 5 jobs 4 and 5); in no deck, reached with the host's `event <path> <deck>` ---
$RegisterCard:Proving Grounds,trial_grounds
$SetDescription:Where the old pirates tested their recruits
$SetBenefit:resource

$RegisterCard:Pawn Shop,item_pawnshop
$SetDescription:A pawnbroker who buys anything not nailed down
$SetBenefit:resource
-> DONE

// ---------------------------------------------------------------------------------------------
// Introduction: intros.general (no player), one intro per starter, intros.post_intro.
// ---------------------------------------------------------------------------------------------
=== intros ===
= general
Far beyond the charted seas lies a ring of islands that shows itself only when the fog thins.
{PLAYER_COUNT} crews have heard that the pieces of a great map lie scattered on those islands.
Whoever gathers them first will find the Uncharted archipelago.
-> DONE

= anna
Captain {NAME} {SURNAME} stands at the wheel of the {VEHICLE}.
"We sail for glory and for gold," {he} tells {TEAM_NAMES}.
+ Raise the red flag and leave at dawn
    $IncrementInitiative:1
    The {VEHICLE} is the first ship out of the harbor.
+ Sell the spare sails for coin
    $IncrementResources:1
    The chest of the {VEHICLE} grows a little heavier.
- -> DONE

= bruno
{NAME} {SURNAME} unrolls a chart on the deck of the {VEHICLE}.
"Every island is a riddle," {he} says. "And I like riddles."
+ Study the stars before sailing
    ~ ext_IncrementValue(LEADER_ID, "mind", 1)
    {NAME} marks three new stars on the chart.
+ Buy a spyglass from the harbor
    $IncrementResources:-1
    $NewObj:spyglass
    $AddObj:{LEADER_ID},{OUTPUT_0}
    A brass spyglass now hangs from {his} belt.
- -> DONE

= chidi
The {VEHICLE} rocks gently while {NAME} {SURNAME} tosses a coin.
{BLUR >= 0: Heads. A good sign.|Tails. {He} laughs anyway.}
+ Trust the coin and sail east
    $AddTrait:{LEADER_ID},lucky_charm,Carries a coin that never lies
    {NAME} keeps the coin in {his} pocket for luck.
+ Trust the crew and wait for the tide
    $IncrementInitiative:1
    The crew cheers for their careful captain.
- -> DONE

= post_intro
The harbor bells ring. {PLAYER_COUNT} ships raise their anchors.
The race for the map begins.
-> DONE

// ---------------------------------------------------------------------------------------------
// Chapters: one knot per event card (the card's ink path).
// ---------------------------------------------------------------------------------------------
=== work_docks ===
{NAME} leads {TEAM_NAMES} down to the docks of {THIS_ISLAND}.
Merchants shout over crates of salted fish.
+ Unload cargo for coin
    The crew sweats until sunset.
    $IncrementResources:2
    $FeedbackIncrementResources:2
    Two purses of coin change hands.
+ Trade gossip with the harbor master
    $IncrementInitiative:1
    The harbor master whispers which way the wind will turn.
- -> DONE

=== work_saltmine ===
The salt mine of {THIS_ISLAND} glitters under a cruel sun.
+ TEST:strength-3:%LABEL% hauls the heaviest blocks
    {NAME} carries block after block without a word.
    ~ ext_IncrementValue(LEADER_ID, "strength", 1)
    $IncrementResources:3
    Three sacks of salt are sold on the spot.
+ Work the salt pans
    $IncrementResources:1
    The pans give a little salt and a lot of blisters.
- -> DONE

=== recruit_tavern ===
The Rusty Tavern smells of tar and cheap rum.
{RECRUIT_NAME} sits alone by the fire and looks {NAME} up and down.
+ {RESO >= 2} Buy {RECRUIT_NAME} a drink and offer a berth
    $IncrementResources:-2
    $Enroll
    {RECRUIT_NAME} raises the mug. "To the {VEHICLE}!"
+ Challenge {RECRUIT_NAME} to arm wrestling
    {STRE >= RECRUIT_STRE:
        $Enroll
        {NAME} wins and {RECRUIT_NAME} keeps {RECRUIT_his} word and joins the crew.
    - else:
        {RECRUIT_NAME} slams {NAME}'s arm on the table and laughs.
    }
+ CONDITIONAL:MAX=1:Drink alone and listen
    $IncrementInitiative:1
    Rumors about the next island fill the evening.
- -> DONE

=== recruit_hermit ===
$UseChar:stranger,{RECRUIT_ID}
$UseChar:mate,{LEADER_ID}
A crooked hut leans against the cliff. {RECRUIT_NAME} {RECRUIT_SURNAME} peers out of the doorway.
+ <stranger>Let the hermit speak
    "The stars lie to sailors who do not listen," {RECRUIT_he} mutters.
    $EnrollCharacter:{RECRUIT_ID}
    {RECRUIT_NAME} grabs a walking stick and follows {NAME} to the {VEHICLE}.
+ <mate>{NAME} asks for a chart instead
    $NewObj:spyglass
    $AddObj:{LEADER_ID},{OUTPUT_0}
    The hermit trades an old spyglass for a promise to leave.
+ COMPANION:all:Ask the crew what they think
    The crew argues until the candle burns out.
    $GroupIncrement:{TEAM_ID},mind,1
    Everyone leaves a little wiser.
-
$PurgeChar
-> DONE

=== recruit_smugglers ===
Lanterns flicker in the Smugglers Den. {RECRUIT_NAME} counts coins that are not {RECRUIT_his}.
"Show me steel and I will show you a route," {RECRUIT_he} says.
+ OBJ:weapon&inappropriate=1,FROM {INVENTORY}:Lay a weapon on the table
    {CHOICE_INAPPROPRIATE:
        {RECRUIT_NAME} laughs. "That is no weapon."
    - else:
        $Enroll
        $IncrementInitiative:1
        {RECRUIT_NAME} nods, pockets nothing and walks aboard the {VEHICLE}.
    }
+ {RESO >= 3} Pay for a secret route
    $IncrementResources:-3
    $IncrementInitiative:2
    The smugglers draw a route through the reefs.
+ Leave before the knives come out
    Nobody follows. Nobody ever does.
- -> DONE

=== explore_lighthouse ===
The old lighthouse of {THIS_ISLAND} still keeps its lens at the top.
$ChoiceTestStart
$ChoiceTest:mind-2
$ChoiceTest:luck-2
$ChoiceTestCompute
Who climbs the stairs?
+ {CHOICE_A} Send {A} up to study the great lens
    $SetLeader:{A_ID}
    {NAME} polishes the lens and sees far across the sea.
    $AddTelescope:1
    The crew gains a telescope charge.
+ {CHOICE_B} Send {B} to search the keeper's room
    $SetLeader:{B_ID}
    $IncrementResources:1
    {NAME} finds a coin in an old boot.
+ FALLBACK Nobody trusts the stairs
    The crew watches the sea from the rocks instead.
- -> DONE

=== explore_ruins ===
Vines swallow the ruins of a forgotten fort.
+ TEST:mind-3:%LABEL% reads the carvings on the gate
    The carvings point to a hidden cellar.
    $NewObj:gold_idol
    $AddObj:{LEADER_ID},{OUTPUT_0}
    {NAME} pockets a small golden idol.
+ FALLBACK The crew pokes around the rubble
    $IncrementResources:1
    A few old coins turn up among the stones.
- -> DONE

=== explore_shrine ===
$PlayMusic:shrine_theme,true
A shrine rises from the shallows at low tide.
+ {RESO >= 1} Leave an offering
    $IncrementResources:-1
    $AddTrait:{LEADER_ID},lucky_charm,Blessed by the sunken shrine
    ~ ext_IncrementValue(LEADER_ID, "luck", 1)
    {NAME} feels the sea grow calm.
+ Take the shrine bell
    $AddBomb:1
    The powder in the bell will make a fine bomb.
- -> DONE

=== explore_wreck ===
A wreck drifts onto the beach with its hold still sealed.
~ temp bottle = ext_NewObj("rum")
~ ext_AddObj(LEADER_ID, bottle)
{NAME} finds a bottle of rum in the hold.{ext_HasObj(LEADER_ID, bottle): It goes straight into {his} bag.}
+ Strip the wreck for planks
    $IncrementResources:2
    Good timber sells well in any port.
+ Search the captain's cabin
    $QueryInGroup:{TEAM_ID},weapon,inventory
    {QUERY_COUNT > 0: The crew already carries {QUERY_COUNT} weapon{QUERY_COUNT > 1:s}.|Nobody in the crew carries a weapon.}
    $NewObj:cutlass
    $AddObj:{LEADER_ID},{OUTPUT_0}
    An old cutlass hangs above the bunk. {NAME} takes it.
- -> DONE

=== ship_deck ===
Aboard the {VEHICLE}, {TEAM_NAMES} mend sails and nets.
{BLUR > 0: The wind is kind today.|The sea is grey and restless.}
+ Mend the sails
    $IncrementInitiative:1
    The {VEHICLE} will be quick out of the harbor.
+ Count the coins
    {NAME} counts {RESO} coins in the chest.
- -> DONE

=== danger_serpent ===
A reef serpent coils around the rocks where the crew landed.
$StatTest:strength-3
{OUTPUT_0:
    $SetLeader:{OUTPUT_0}
    {NAME} strikes the serpent across the snout and it flees.
    $IncrementResources:1
- else:
    The serpent lashes out before anyone can react.
    $AddTrait:{LEADER_ID},seasick,Turns green at the sight of the reef
}
+ Hurry back to the boat
    Nobody looks back.
+ {TEAM >= CREW} Follow the serpent down into the reef
    -> into_the_reef
- -> DONE

// Offered only when the team is the whole crew: each pass loses one character still at the location ($ExpressionTest reads
// the live team TEAM_ID; ext_StatTest reads the chapter's copy), and the crew drops out at the next turn's start.
= into_the_reef
$ExpressionTest:1,{TEAM_ID}
{OUTPUT_0:
    $LooseChar:{OUTPUT_0}
    -> into_the_reef
}
The reef closes over the whole crew of the {VEHICLE}. Nobody comes back up.
-> DONE

=== danger_patrol ===
A navy patrol blocks the beach and demands papers nobody has.
+ TEST:strength+luck-6:%LABEL% bluffs past the officer
    {NAME} waves a fake letter of marque with great confidence.
    $IncrementInitiative:1
    The patrol salutes and marches on.
+ {RESO >= 2} Pay the fine
    $IncrementResources:-2
    The officer pockets the coins and looks away.
+ {CREW > 2 && TEAM > 1} Hand over a sailor
    ~ temp pressed = ext_StatTest("10-strength")
    {pressed:$LooseChar:{pressed}}
    The navy marches one of the crew away in chains.
+ FALLBACK Run for the boats
    $IncrementInitiative:-1
    The crew scrambles over the dunes and rows away.
- -> DONE

=== map_cave ===
A cartographer once lived in this cave. Charts cover every wall.
+ Copy the charts
    $AddMap:1
    {NAME} rolls up a piece of the great map.
+ TEST:mind-2:%LABEL% deciphers the margins
    $AddMap:1
    $IncrementInitiative:1
    {NAME} copies the chart and notes a faster route.
- -> DONE

=== map_chest ===
Under a crooked palm, the sand gives way to an iron chest.
$AddMap:1
Inside lies a piece of the great map, wrapped in oilcloth.
+ Take the spyglass lying beside it
    $AddTelescope:1
    {NAME} takes the spyglass too.
+ Dig deeper
    $IncrementResources:2
    Two gold coins glitter in the sand.
- -> DONE

// ---------------------------------------------------------------------------------------------
// Interludes: condition stitches are played silently and set INTERLUDE_CONDITION (int 1 or 0).
// ---------------------------------------------------------------------------------------------
=== interludes ===
= cond_first_night
{TURNS_ELAPSED == 1:
    ~ INTERLUDE_CONDITION = 1
- else:
    ~ INTERLUDE_CONDITION = 0
}
-> DONE

= first_night
Night falls on the {VEHICLE}. {TEAM_NAMES} share the first watch.
+ Tell stories by the lantern
    $GroupIncrement:{CREW_ID},morale,1
    Spirits rise on board.
+ Keep a sharp lookout
    $IncrementInitiative:1
    {NAME} spots the next island before dawn.
- -> DONE

= cond_lean
{RESO <= 1:
    ~ INTERLUDE_CONDITION = 1
- else:
    ~ INTERLUDE_CONDITION = 0
}
-> DONE

= lean_times
The chest of the {VEHICLE} is nearly empty.
$IncrementResources:2
The crew sells spare rope in the next port and scrapes two coins together.
-> DONE

// ---------------------------------------------------------------------------------------------
// Generation modifiers: run silently on a new recruit whose id is in modifierTemplate.
// ---------------------------------------------------------------------------------------------
=== generationModifiers ===
= veteran
~ ext_SetValue(modifierTemplate, "strength", ext_GetValue(modifierTemplate, "strength") + 1)
$AddTrait:{modifierTemplate},veteran,Has seen many storms
-> DONE

= greenhorn
~ ext_SetValue(modifierTemplate, "luck", ext_GetValue(modifierTemplate, "luck") + 1)
-> DONE

// ---------------------------------------------------------------------------------------------
// Archipelago finale (InkFlow.JumpToArchipelago), once per player.
// ---------------------------------------------------------------------------------------------
=== Uncharted ===
The fog lifts. Beyond the last island lies the archipelago that no chart has ever shown.
The {VEHICLE} sails in with {TEAM_NAMES} on deck and {RESO} coins in the chest.
+ Claim the first island
    $IncrementResources:1
    {NAME} plants the flag of the {VEHICLE} on a white beach.
+ Sail deeper into the mist
    ~ ext_UnityDebug("Uncharted: {VEHICLE} sails deeper")
    The {VEHICLE} vanishes into legend.
- -> DONE

// --- i5d: queries (issue 5 job 7) and the debugger's time bar (job 9) ---
// The expression language ($Query, $CombineQueries, $SubtractQueries, $QueryCount, $QueryGet, $QueryInGroup)
// on the leader's inventory, then object choices whose requests use every operator of the request language
// (a choice is offered only when its request matches something).
=== query_armory ===
~ G_TIME_ELAPSED += 360
Racks of old weapons line the walls of the armory of {THIS_ISLAND}.
$NewObj:cutlass
$AddObj:{LEADER_ID},{OUTPUT_0}
$NewObj:spyglass
$AddObj:{LEADER_ID},{OUTPUT_0}
$NewObj:rum
$AddObj:{LEADER_ID},{OUTPUT_0}
{NAME} takes a cutlass, a spyglass and a bottle of rum from the racks.
$Query:{INVENTORY},price>=5
~ temp valuable = OUTPUT_0
Worth five coins or more: {QUERY_COUNT}.
$Query:{INVENTORY},weapon
~ temp weapons = OUTPUT_0
Weapons: {QUERY_COUNT}.
$CombineQueries:{valuable},{weapons}
Valuable or weapon: {QUERY_COUNT}.
$SubtractQueries:{valuable},{weapons}
Valuable but no weapon: {QUERY_COUNT}.
$QueryCount:{weapons}
~ temp weaponCount = OUTPUT_0
$QueryGet:{weapons},0
~ temp blade = OUTPUT_0
$GetValue:{blade},label
The first of the {weaponCount} weapons is a {OUTPUT_0}.
$QueryInGroup:{TEAM_ID},price<5,inventory
Cheap things the whole team carries: {QUERY_COUNT}.
+ OBJ:weapon&price>=5,FROM {INVENTORY}:Show a fine blade (weapon, price 5 or more)
    {NAME} shows the {CHOICE_NAME} to the crew.
+ OBJ:price<1,FROM {INVENTORY}:Throw away something worthless (price below 1)
    {NAME} throws the {CHOICE_NAME} away.
+ OBJ:weapon&price>6,FROM {INVENTORY}:Sell a costly weapon (weapon, price above 6)
    {NAME} sells the {CHOICE_NAME}.
+ OBJ:alcoholic&price<=3,FROM {INVENTORY}:Share a cheap drink (alcoholic, price 3 or less)
    {NAME} shares the {CHOICE_NAME}.
+ OBJ:price!=6&price>5,FROM {INVENTORY}:Sell a treasure (price above 5 but not 6)
    {NAME} sells the {CHOICE_NAME}.
+ OBJ:request={valuable}&weapon=false,FROM {INVENTORY}:Trade something valuable that is no weapon (request, weapon=false)
    {NAME} trades the {CHOICE_NAME}.
+ OBJ:weapon&id!={blade},FROM {INVENTORY}:Give the second blade to the crew (weapon, not the first)
    {NAME} gives the {CHOICE_NAME} away.
+ OBJ:id={blade}&inappropriate=1,FROM {INVENTORY}:Lay the first blade on the table (id, one distractor)
    {NAME} lays the {CHOICE_NAME} on the table.
+ Leave the armory
    The crew leaves the racks as they found them.
- -> DONE

// --- i5a: powers and challenges chapters (issue 5 jobs 1 and 2) ---
=== power_powder ===
{NAME} finds kegs of black powder in a dry cave of {THIS_ISLAND}.
$AddBomb:1
$AddTelescope:1
The crew rolls a keg and a spare telescope aboard the {VEHICLE}.
-> DONE

=== challenge_cliff ===
{TEAM_NAMES} stand on top of the storm cliff.
$IncrementResources:1
A gull's nest holds a single old coin.
-> DONE

// --- i5b: recruits and characters by alias chapters (issue 5 jobs 3 and 6) ---
=== recruit_brig ===
~ temp took = false
Pirates lounge on the deck of the brig. {RECRUIT_NAME} {RECRUIT_SURNAME} steps up to the rail first.
+ Hire {RECRUIT_NAME}
    $Enroll
    {RECRUIT_NAME} shakes hands with {NAME} and joins the crew of the {VEHICLE}.
+ Hire every pirate aboard
    $Enroll
    $Enroll
    $Enroll
    Three pirates join the crew of the {VEHICLE}, one of them straight out of the hold.
-
$AddRandomRecruit
$SetRecruit:{OUTPUT_0}
A castaway clings to a barrel beside the brig: {RECRUIT_NAME} {RECRUIT_SURNAME} begs to come aboard.
+ Pull {RECRUIT_NAME} aboard
    $EnrollCharacter:{RECRUIT_ID}
    ~ took = true
    {RECRUIT_NAME} coughs up sea water and thanks {NAME}.
+ Row past the barrel
    {RECRUIT_NAME} drifts away with the tide.
-
$AddRecruitTemplate:hermit
~ temp hermit = OUTPUT_0
The pirate captain offers an old hermit in trade for one of the crew.
+ {took} Trade {RECRUIT_NAME} for the hermit
    $LooseChar:{RECRUIT_ID}
    $GainChar:{hermit}
    $SetLeader:{hermit}
    {NAME} {SURNAME} climbs aboard and takes the lead while {RECRUIT_NAME} stays with the pirates.
+ Refuse the trade
    The pirate captain shrugs and keeps the hermit.
- -> DONE

=== alias_cove ===
$NewChar:ghost,hermit,true
~ temp ghost = OUTPUT_0
$UseChar:mate,{LEADER_ID}
$SetSpecialValue:{ghost},haunting,3
$AddTrait:{ghost},restless,Cannot leave the cove
$NewObj:gold_idol
$AddObj:{ghost},{OUTPUT_0}
$GetCharInventory:ghost
$Query:{OUTPUT_0},price>=5
$GetSpecialValue:{ghost},haunting
The ghost of {ext_GetValue(ghost, "label")} {ext_GetValue(ghost, "surname")} sits on a rock, guarding {QUERY_COUNT} treasure. Haunting: {OUTPUT_0}.
+ <ghost>The ghost points at a hidden grotto
    $HasTrait:{ghost},restless
    {OUTPUT_0:The ghost is restless and cannot leave the rock.|The ghost is calm.}
+ <mate>{NAME} draws a blade at the ghost
    ~ ext_SetValue(ghost, "available", false)
    The ghost fades into the fog.
+ COMPANION:all:The crew sings a shanty to the ghost
    $GroupSet:{TEAM_ID},morale,5
    $GroupIncrement:{TEAM_ID},luck,1
    The whole team feels braver and luckier.
-
$GetValue:{LEADER_ID},morale
The tide turns. {NAME} has morale {OUTPUT_0} and luck {ext_GetValue(LEADER_ID, "luck")}.
+ <ghost>Ask the ghost for a blessing
    $RemTrait:{ghost},restless
    $HasTrait:{ghost},restless
    {OUTPUT_0:The ghost is still restless.|The ghost is at peace and drifts out to sea.}
+ <mate>{NAME} rows the crew back to the {VEHICLE}
    The cove falls silent behind them.
+ <cook=mate,?>{NAME} cooks a fish stew for the ghost
    The ghost sniffs the pot and smiles for the first time in a hundred years.
-
$PurgeChar
-> DONE

// --- i5c: test choices and expressions (issue 5 job 4) ---
// TEST: choices scored per character and assigned greedily (slots A, B), one nobody passes;
// $StatSum/$StatMax/$StatMin, ext_StatTest, $ExpressionTest; then $ChoiceTestStart/$ChoiceTest/$ChoiceTestCompute.
=== trial_grounds ===
The old pirates of {THIS_ISLAND} tested their recruits on these grounds.
$StatSum:strength,{TEAM_ID}
Together {TEAM_NAMES} lift stones worth {OUTPUT_0} strength.
$StatMax:mind,{TEAM_ID}
The sharpest mind among them scores {OUTPUT_0}.
$StatMin:luck,{TEAM_ID}
The unluckiest of them throws {OUTPUT_0} at dice.
~ temp strongest = ext_StatTest("strength-1")
{strongest: {ext_GetValue(strongest, "Label")} is the strongest of the team.|Nobody is strong enough to lift the anchor stone.}
$ExpressionTest:price,{INVENTORY}
{OUTPUT_0: The finest thing {NAME} carries is the {ext_GetValue(OUTPUT_0, "label")}.|{NAME} carries nothing of value.}
Three trials wait on the grounds.
+ TEST:strength-1:%LABEL% lifts the anchor stone
    {NAME} lifts the anchor stone above {his} head.
+ TEST:luck-1:%LABEL% wins the dice game
    {NAME} rolls three sixes in a row.
+ TEST:mind-9:%LABEL% answers the riddle of the gate
    {NAME} answers the riddle nobody could answer.
+ FALLBACK Nobody dares a trial
    The crew watches the trials from afar.
-
The anchor stone went to {A}, the dice to {B}.
$ChoiceTestStart
$ChoiceTest:luck-1
$ChoiceTest:mind-20
$ChoiceTestCompute
Who finds the way back to the {VEHICLE}?
+ {CHOICE_A} Follow {A} down the lucky path
    $SetLeader:{A_ID}
    {NAME} finds a shortcut through the palms.
+ {CHOICE_B} Let {B} read the stars
    $SetLeader:{B_ID}
    {NAME} steers by the stars.
+ FALLBACK Everyone walks back
    The crew walks back along the beach.
- -> DONE

// --- i5c: items and object choices (issue 5 job 5) ---
// Items from templates ($NewObj, ext_NewObj; the starters' inventoryAtStart), $AddObj, $CountObj, $GetObj,
// $HasObj, $RemObj and their ext_ twins; OBJ: choices whose object the player picks in the inventory insert.
=== item_pawnshop ===
A pawnbroker on {THIS_ISLAND} buys anything that is not nailed down.
$NewObj:rum
$AddObj:{LEADER_ID},{OUTPUT_0}
~ temp idol = ext_NewObj("gold_idol")
~ ext_AddObj(LEADER_ID, idol)
$CountObj:{LEADER_ID},itm_rum
{NAME} empties {his} bag on the counter: {OUTPUT_0} bottle of rum, {ext_CountObj(LEADER_ID, "itm_cutlass")} cutlass and {ext_CountObj(LEADER_ID, "itm_gold_idol")} gold idol.
$GetObj:{LEADER_ID},itm_gold_idol,0
$HasObj:{LEADER_ID},{OUTPUT_0}
{OUTPUT_0:The pawnbroker stares at the gold idol.|The pawnbroker yawns.}
+ OBJ:weapon&inappropriate=1,FROM {INVENTORY}:Pawn a weapon
    {CHOICE_INAPPROPRIATE:
        The pawnbroker turns the {CHOICE_NAME} over. "That is no weapon."
    - else:
        $RemObj:{LEADER_ID},{CHOICE_OBJECT}
        $IncrementResources:2
        The pawnbroker pays two coins for the {CHOICE_NAME}.
    }
+ OBJ:price>=20,FROM {INVENTORY}:Sell a treasure
    ~ ext_RemoveObj(LEADER_ID, CHOICE_OBJECT)
    $IncrementResources:5
    The {CHOICE_NAME} fetches five coins.
+ OBJ:magic,FROM {INVENTORY}:Sell a magic charm
    The charm glows on the counter.
+ Leave the shop
    {NAME} keeps everything.
-
~ temp blade = ext_GetObj(LEADER_ID, "itm_cutlass", 0)
{NAME} leaves with {ext_CountObj(LEADER_ID, "itm_cutlass")} cutlass, {ext_CountObj(LEADER_ID, "itm_rum")} bottle of rum and {ext_CountObj(LEADER_ID, "itm_gold_idol")} gold idol{blade: and {his} cutlass still at {his} belt|}.
-> DONE
