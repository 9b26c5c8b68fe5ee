/*
 * On a pointer press over this object, plays the held card's UI transition, then also expands the
 * card when it is a CharacterCard.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace VelneTo
{
    public class CardHolder : MonoBehaviour, IPointerDownHandler
    {
        public DroppableCard holdedCard;

        public void OnPointerDown(PointerEventData e)
        {
			holdedCard.ui.TriggerTransition();

            CharacterCard charCard = holdedCard as CharacterCard;
            if (charCard != null)
            {
                charCard.ui.ExpandCard(charCard);
            }
        }
    }
}
