/*
 * Lays out the character cards placed on one location in a row of slots, one slot per player, with
 * a player's further cards stacked in that player's slot. charCount is the number of used slots
 * and so the index of the next free one; slottedCards and presentPlayers track what each slot
 * holds. Init must run first, since it records slot positions and creates the card lists. AddCard
 * and RemoveCard keep the layout in step, and RefreshSlots, also rerun from OnDragToken, shows
 * which slot a dragged token may go to.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VelneTo
{
    public class CharacterSlotGroup : MonoBehaviour
    {
        public int charCount;

        public UnityEngine.UI.Image[] slots;
        Vector2[] basePositions;

        public LocationUI locationUI;
        public GameUI ui;
        public RectTransform rectTransform;
        public Vector2 spawnOffset;
        public Vector2 stackOffset;

        /// <summary>
        /// One card list per slot, created in Init; charCount indexes this array and slots alike.
        /// </summary>
        [ReadOnly] public List<CharacterCard>[] slottedCards = new List<CharacterCard>[7];
        List<Player> presentPlayers = new List<Player>();

        bool dragging;
        Player draggingPlayer;
        bool occupied;
        bool combatPhase;

        /// <summary>
        /// basePositions are read from the slots here, so later shifts in AddCard are measured from
        /// the layout at Init time.
        /// </summary>
        public void Init(LocationUI _locationUI, Vector2 correctScreenPos, Vector2 slotOffset)
        {
            basePositions = new Vector2[slots.Length];
            for (var i = 0; i < slots.Length; i++) basePositions[i] = slots[i].rectTransform.anchoredPosition;
            for (var i = 0; i < slottedCards.Length; i++) slottedCards[i] = new List<CharacterCard>();

            locationUI = _locationUI;
            ui = _locationUI.ui;
            rectTransform.anchoredPosition = ui.MousePosToAnchoredPos(correctScreenPos) + spawnOffset + slotOffset;
            RefreshSlots();
        }

        public void AddCard(CharacterCard card)
        {
            Character ch = card.character;

            int foundSimilar = 0;
            int similarSlotIndex = charCount;
            // Each slot is matched by the player of its first card; two cards whose player is null
            // also compare equal here and so stack.
            for (int i = 0; i < slottedCards.Length; i++)
            {
                if (slottedCards[i].Count > 0)
                {
                    if (ch.player == slottedCards[i][0].character.player)
                    {
                        slottedCards[i][0].stackedCharacters.Add(ch);
                        slottedCards[i][0].UpdateStats();
                        // foundSimilar becomes the size of the first card's stackedCharacters
                        // list, so it is nonzero once any slot matched.
                        foundSimilar = slottedCards[i][0].stackedCharacters.Count;
                        slottedCards[i].Add(card);
                        card.rectTransform.SetParent(slots[i].transform);
                        similarSlotIndex = i;
                    }
                }
            }
            // No slot of this player exists yet, so a new slot is opened at similarSlotIndex
            // (charCount) and the player is recorded as present.
            if (foundSimilar == 0)
            {
                card.rectTransform.SetParent(slots[charCount].rectTransform);
                slottedCards[charCount].Add(card);
                charCount++;
                presentPlayers.Add(card.character.player);
                // With one card, the slot moves to its base plus stackOffset and the card sits at
                // -stackOffset inside it, so the card lands on the slot's base position.
                card.rectTransform.anchoredPosition = Vector2.zero - stackOffset;
            }
            else
            {
                for (int i = 0; i < slottedCards[similarSlotIndex].Count; i++)
                {
                    // Older cards sit further back: in a stack of three, entry 0 goes to
                    // -3×stackOffset, entry 1 to -2× and the newest to -1×.
                    slottedCards[similarSlotIndex][i].rectTransform.anchoredPosition = -stackOffset * (slottedCards[similarSlotIndex].Count - i);
                }
            }

            // The slot that received the card is shifted by stackOffset times the stack size plus
            // one, using the position saved in Init.
            slots[similarSlotIndex].rectTransform.anchoredPosition = basePositions[similarSlotIndex] + stackOffset * (foundSimilar + 1);

            // Upright, with centered pivot and anchors, so offsets count from the slot's center.
            card.rectTransform.eulerAngles = Vector3.zero;
            card.rectTransform.SetPivot(Vector2.one * 0.5f);
            card.rectTransform.anchorMin = Vector2.one * 0.5f;
            card.rectTransform.anchorMax = Vector2.one * 0.5f;
            card.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, slots[charCount].rectTransform.rect.width);
            card.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, slots[charCount].rectTransform.rect.height);

            // Short stats are shown only for a card that opened a new slot, not for one joining a
            // stack.
            card.ShowShortStats(foundSimilar == 0);
            RefreshSlots();

            if (card.character.player != null)
            {
                occupied = true;
            }
        }

        public void RemoveCard(CharacterCard card)
        {
            if (card == null) return;

            var removePlayer = false;
            for (var i = 0; i < slottedCards.Length; i++)
            {
                if (slottedCards[i].Contains(card))
                {
                    slottedCards[i].Remove(card);
                    Destroy(card.gameObject);
                    // A slot counts as freed only when its last card goes; its player is then
                    // dropped from presentPlayers.
                    if (slottedCards[i].Count == 0)
                    {
                        presentPlayers.Remove(card.character.player);
                        removePlayer = true;
                    }
                }
                // After an emptied slot, each following list is copied down from the next index,
                // keeping the cards' on-screen positions while reparenting; the last list is left
                // empty.
                if (removePlayer)
                {
                    // The shift starts at the freed index itself in the same pass: with slots 0–2
                    // filled and slot 1 emptied, slot 1 takes slot 2's cards and slot 2 takes slot
                    // 3's empty list.
                    slottedCards[i] = i < slottedCards.Length - 1 ? new List<CharacterCard>(slottedCards[i + 1]) : new List<CharacterCard>();
                    if (slottedCards[i].Count > 0)
                    {
                        foreach (CharacterCard c in slottedCards[i])
                        {
                            Vector2 prevPos = c.rectTransform.anchoredPosition;
                            // Reparenting keeps the world position, but restoring prevPos
                            // afterwards gives each card the same anchored offset inside slots[i]
                            // that it had in its old slot.
                            c.transform.SetParent(slots[i].rectTransform, true);
                            c.rectTransform.anchoredPosition = prevPos;
                        }
                    }
                }
            }

            // charCount shrinks only when a whole slot was freed, not when one card of a stack
            // leaves. The location stays occupied only while a card with an owning player is left.
            if (removePlayer) charCount--;
            occupied = presentPlayers.Exists(p => p != null);

            RefreshSlots();
        }

        void RefreshSlots()
        {
            for (int i = 0; i < slots.Length; i++)
            {
                // Nothing is shown unless a token is being dragged, and nothing during combat at a
                // location with challenges.
                bool showSlots = dragging && !(combatPhase && locationUI.location.challenges.Count > 0);
                if (!showSlots)
                {
                    slots[i].enabled = false;
                }
                else if (draggingPlayer != null && presentPlayers.Contains(draggingPlayer))
                {
                    // A player already present may only add to their own stack, so just that
                    // player's slot lights up, in blue.
                    if (slottedCards[i].Count > 0 && slottedCards[i][0].player == draggingPlayer)
                    {
                        slots[i].enabled = true;
                        slots[i].color = Color.blue;
                    }
                    else
                    {
                        slots[i].enabled = false;
                    }
                }
                else if (combatPhase && occupied)
                {
                    slots[i].enabled = false;
                }
                else if (charCount == i)
                {
                    // Otherwise only the next free slot shows: white on an empty location, blue if
                    // occupied with challenges, red if occupied without. For example, with two
                    // other players present, no challenges and charCount 2, slot 2 alone shows, in
                    // red.
                    slots[i].enabled = true;
                    if (occupied)
                    {
                        if (locationUI.location.challenges.Count > 0)
                        {
                            slots[i].color = Color.blue;
                        }
                        else
                        {
                            slots[i].color = Color.red;
                        }
                    }
                    else
                    {
                        slots[i].color = Color.white;
                    }
                }
                else
                {
                    slots[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Stores the drag state and recomputes slot visibility; passing dragging as false hides
        /// every slot.
        /// </summary>
        public void OnDragToken(Player player, bool dragging, bool combatPhase)
        {
            this.dragging = dragging;
            this.combatPhase = combatPhase;
            draggingPlayer = player;

            RefreshSlots();
        }

    }
}
