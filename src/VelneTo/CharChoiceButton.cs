/*
 * Fills a choice button with the choice text, the owning player's color on the mask, and the
 * character's head sprite fitted to the image.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace VelneTo
{
    public class CharChoiceButton : MonoBehaviour
    {
        public TextMeshProUGUI choiceText;
        public Image charImage;
        public Button button;
		public Image charMask;

        public void Init(ELRIVIOChoice c)
        {
            choiceText.text = c.text;

			charMask.color = c.character.player.color;

            SetHeadSprite(charImage, c.character.headSprite);
        }

        void SetHeadSprite(Image image, Sprite sprite)
        {
            image.sprite = sprite;

            // sprite.pivot is in pixels; dividing by the rect size normalizes it, e.g. pivot (150,
            // 60) in a 300×120 rect gives (0.5, 0.5), and the zero anchored position then puts
            // that point on the anchor.
            Vector2 pivotRatio = sprite.pivot;
			pivotRatio.x /= sprite.textureRect.width;
			pivotRatio.y /= sprite.textureRect.height;
            image.rectTransform.SetPivot(pivotRatio);
            image.rectTransform.anchoredPosition = Vector2.zero;

            if (sprite.textureRect.width > 300)
            {
                float scaleX = sprite.textureRect.width / 280 ;
				float scaleY = sprite.textureRect.height / 280 ;
                image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, image.rectTransform.rect.width * scaleX * 0.4f);
				image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, image.rectTransform.rect.height * scaleY * 0.4f);
            }
        }
    }
}
