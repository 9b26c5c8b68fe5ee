using System.Collections.Generic;
using UnityEngine;

namespace VelneTo
{
    /// <summary>
    /// Shows a location's challenges, one icon per challenge in the order of
    /// location.challenges, and runs the challenge lottery on them.
    /// </summary>
    public class LocationChallengeGroup : MonoBehaviour
    {
        public LocationUI locationUI;
        public GameUI ui;
        public RectTransform rectTransform;
        public Vector2 spawnOffset;
        public LocationChallengeIcon iconPrefab;
        /// <summary>
        /// Distance between two neighbouring icons; the row is centred on the group.
        /// </summary>
        public Vector2 iconSpacing;
        /// <summary>
        /// Shift handed to the character slots so they leave room for the challenges.
        /// </summary>
        public Vector2 slotOffset;

        public List<LocationChallengeIcon> icons = new List<LocationChallengeIcon>();

        public void Init(LocationUI _locationUI, Vector2 correctScreenPos, out Vector2 blankSpace)
        {
            locationUI = _locationUI;
            ui = _locationUI.ui;
            rectTransform.anchoredPosition = ui.MousePosToAnchoredPos(correctScreenPos) + spawnOffset;

            List<Challenge> challenges = locationUI.location.challenges;
            for (int i = 0; i < challenges.Count; i++)
            {
                LocationChallengeIcon icon = Instantiate(iconPrefab, rectTransform);
                // Centred row: with three icons the offsets are -1, 0 and 1 times iconSpacing.
                icon.rectTransform.anchoredPosition = icon.spawnOffset + iconSpacing * (i - (challenges.Count - 1) / 2f);
                icon.statName = challenges[i].stat;
                Material statMaterial;
                ui.GetStatIcon(challenges[i].stat, out statMaterial);
                icon.statIcon.sprite = GetChallengeIcon(challenges[i].stat);
                icon.statFrame.color = statMaterial.GetColor("_LightColor");
                icon.Init(challenges[i]);
                icons.Add(icon);
            }

            blankSpace = slotOffset;
        }

        Sprite GetChallengeIcon(string stat)
        {
            switch (stat)
            {
                case "strength":
                    return ui.strengthChalIcon;
                case "mind":
                    return ui.mindChalIcon;
                case "luck":
                    return ui.luckChalIcon;
                case "resource":
                    return ui.resourceChalIcon;
            }
            return null;
        }

        /// <summary>
        /// Splits f into one equal band per challenge. Example: with three challenges, 0.2 gives
        /// 0, 0.5 gives 1 and 0.9 gives 2; with one challenge every f gives 0.
        /// </summary>
        public int GetLotteryResult(float f)
        {
            return Mathf.Clamp(Mathf.FloorToInt(f * icons.Count), 0, icons.Count - 1);
        }

        /// <summary>
        /// Lights only the icon of the challenge that f points at and returns its index.
        /// </summary>
        public int LotteryFeedback(float f)
        {
            int v = GetLotteryResult(f);
            for (int i = 0; i < icons.Count; i++)
            {
                icons[i].Activate(i == v);
            }
            return v;
        }

        /// <summary>
        /// Shows (true) or hides (false) every challenge icon.
        /// </summary>
        public void LotteryFeedbackOff(bool show)
        {
            for (int i = 0; i < icons.Count; i++)
            {
                icons[i].Activate(show);
            }
        }
    }
}
