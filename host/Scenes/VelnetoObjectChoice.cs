using UnityEngine;
using UnityEngine.UI;
using Swing.TGQ;
using VelneTo;
using static Host.VelnetoParts;

namespace Host
{
    /// <summary>
    /// The velneto scene's prefabs for an object choice (an OBJ: choice of the story): the boxed choice button
    /// (TGQChoiceButton), the inventory insert it opens under its box (TGQInventoryInsert: arrows and a row of
    /// object buttons) and the object button (ObjectButton) the insert makes for each offered object.
    /// </summary>
    public static class VelnetoObjectChoice
    {
        static GameObject UiPrefab(string name, float w, float h)
        {
            var go = Engine.NewPrefab(name);
            go.AddComponent<RectTransform>().sizeDelta = new Vector2(w, h);
            return go;
        }

        /// <summary>The choice button: its box (image and label), a head image, a spacing element, stacked top to bottom.</summary>
        public static TGQChoiceButton Prefab()
        {
            var go = UiPrefab("ObjectChoiceButton", 520, 130);
            var b = go.AddComponent<TGQChoiceButton>();
            b.rectTransform = (RectTransform)go.transform;
            b.canvasGroup = go.AddComponent<CanvasGroup>();
            b.layoutElement = Narrows(go, 520);
            var stack = go.AddComponent<VerticalLayoutGroup>();
            // The box follows the choice's width when the choice row narrows it.
            stack.childControlWidth = true;
            stack.childControlHeight = false;
            stack.spacing = 10;
            stack.childAlignment = TextAnchor.UpperCenter;
            b.hvLayoutGroup = stack;

            b.boxImage = Img("Box", go.transform, 0, 0, 520, 70, true);
            b.button = b.boxImage.gameObject.AddComponent<Button>();
            Narrows(b.boxImage.gameObject, 520);
            var row = b.boxImage.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.childControlWidth = false;
            row.childControlHeight = false;
            row.childAlignment = TextAnchor.MiddleCenter;
            b.boxLayoutGroup = row;
            b.text = Txt("Label", b.boxImage.transform, string.Empty, 0, 0, 500, 60);
            b.headImage = Img("Head", go.transform, 0, 0, 40, 40);
            b.spacingRectTransform = Rect("Spacing", go.transform, 0, 0, 0, 0);
            b.spacing = b.spacingRectTransform.gameObject.AddComponent<LayoutElement>();
            b.foldingCurve = Linear();
            b.inventoryInsertPrefab = Insert();
            FillTree(go);
            return b;
        }

        /// <summary>The inventory insert: a left and a right arrow around the scrolled row (grid) of object buttons.</summary>
        static TGQInventoryInsert Insert()
        {
            var go = UiPrefab("InventoryInsert", 520, 110);
            var insert = go.AddComponent<TGQInventoryInsert>();
            insert.rectTransform = (RectTransform)go.transform;
            insert.scroll = go.AddComponent<ScrollRect>();
            insert.leftArrow = Btn("LeftArrow", go.transform, "<", -240, 0, 30, 90);
            insert.rightArrow = Btn("RightArrow", go.transform, ">", 240, 0, 30, 90);
            insert.grid = Rect("Grid", go.transform, 0, 0, 440, 100);
            var row = insert.grid.gameObject.AddComponent<HorizontalLayoutGroup>();
            row.childControlWidth = false;
            row.childControlHeight = false;
            row.spacing = 10;
            row.childAlignment = TextAnchor.MiddleCenter;
            insert.objectButtonPrefab = ObjectButton();
            FillTree(go);
            return insert;
        }

        /// <summary>One object: a raycast image with a Button, its name as a Text label.</summary>
        static ObjectButton ObjectButton()
        {
            var go = UiPrefab("ObjectButton", 130, 60);
            var o = go.AddComponent<ObjectButton>();
            o.image = go.AddComponent<Image>();
            o.button = go.AddComponent<Button>();
            o.text = Txt("Label", go.transform, string.Empty, 0, 0, 126, 56);
            o.minAlpha = 0.6f;
            o.maxAlpha = 1f;
            o.selectColor = new Color(1f, 0.85f, 0.4f, 1f);
            FillTree(go);
            return o;
        }
    }
}
