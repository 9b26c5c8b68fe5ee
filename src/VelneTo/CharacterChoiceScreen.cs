/*
 * Lets players pick starting characters: each button toggles its matching starter and the labels
 * show the pick order. Validating with at least one pick writes the count and the picks into the
 * game settings, starts the game and destroys this screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VelneTo
{
    public class CharacterChoiceScreen : MonoBehaviour
    {
        public GameSystem game;
        public Button[] buttons;
        public Button validateButton;
        public StarterCharacter[] starters;
        public List<StarterCharacter> selectedStarters = new List<StarterCharacter>();

        void Start()
        {
            GetComponent<CanvasGroup>().alpha = 1;

            for (int i = 0; i < buttons.Length; i++)
            {
                // Each lambda must capture its own copy; capturing i would give every listener the
                // final value, buttons.Length.
                var index = i;
                // Buttons and starters pair by index, so starters needs at least as many entries
                // as buttons.
                buttons[i].onClick.AddListener(() => Select(starters[index]));
            }

            validateButton.onClick.AddListener(() =>
            {
                if (selectedStarters.Count > 0)
                {
                    game.settings.playerCount = selectedStarters.Count;
                    game.settings.playerSetup = selectedStarters.ToArray();
                    game.BeginGame();
                    Destroy(gameObject);
                }
            });

            RefreshSelectionUI();
        }

        void Select(StarterCharacter starter)
        {
            if (selectedStarters.Contains(starter))
            {
                selectedStarters.Remove(starter);
            }
            else
            {
                selectedStarters.Add(starter);
            }
            RefreshSelectionUI();
        }

        void RefreshSelectionUI()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (selectedStarters.Contains(starters[i]))
                {
                    // The label follows selection order: the second pick reads "P2", and removing
                    // an earlier pick renumbers the later ones.
                    buttons[i].GetComponentInChildren<Text>().text = "P" + (selectedStarters.IndexOf(starters[i]) + 1);
                }
                else
                {
                    buttons[i].GetComponentInChildren<Text>().text = "< Select >";
                }
            }
        }

    }
}
