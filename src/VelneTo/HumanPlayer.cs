/*
 * IMGUI controls for the placement phase. They show the turn, the current player and their
 * resources, and let the player pick a character from hand and then a location where it is placed
 * alone. A successful placement clears the selection, and End of turn passes the current player's
 * id to the game. Space reloads the scene at build index 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VelneTo
{
	public class HumanPlayer: MonoBehaviour
	{
		public GameSystem game;

		[NonSerialized] public Character selectedCharacter;

		private void OnGUI()
		{
            if (game.currentPhase == GameSystem.GamePhase.PLACEMENT)
			{

                GUILayout.Label("\n\n\nTURN:" + game.turn);

				// The content color is set to the player's color for the name label, then reset to
				// white so later controls are not tinted.
				GUI.contentColor = game.GetCurrentPlayer().color;

				GUILayout.Label("CURRENT PLAYER : " + game.GetCurrentPlayer().name);

				GUI.contentColor = Color.white;

				GUILayout.Label("RESOURCES : " + game.GetCurrentPlayer().resources);

				GUILayout.BeginHorizontal();

				GUILayout.BeginVertical();

				for (int i = 0; i < game.GetCurrentPlayer().charactersInHand.Count; i++)
				{
					if (GUILayout.Button("Select " + AttributeDatabase.GetAttributeValueFromPath(game.GetCurrentPlayer().charactersInHand[i].id,"label")))
					{
                        selectedCharacter = game.GetCurrentPlayer().charactersInHand[i];
                       
					}

				}
                           
                if (selectedCharacter != null)
                {
                    GUILayout.BeginVertical();
                    GUILayout.Label(LogStats(selectedCharacter));
                    GUILayout.EndVertical();
                }

				GUILayout.EndVertical();

				GUILayout.BeginVertical();

				for (int l = 0; l < game.currentIsland.locations.Length; l++)
				{
					// The button is evaluated first, so every location button is drawn each frame
					// even with no selection. A click with no selection does nothing.
					if (GUILayout.Button("Drop in " + ButtonLabel(game.currentIsland.locations[l])) && selectedCharacter != null)
					{
						List<Character> chlist = new List<Character>();
						chlist.Add(selectedCharacter);

						// A failed placement keeps the selection, so the same character can be
						// tried at another location.
						if (game.TryPlaceCharacters(chlist, game.currentIsland.locations[l]) == GameSystem.PlacementMoveResult.SUCCESS)
						{
							selectedCharacter = null;
						}
					}
				}

				if (GUILayout.Button("End of turn"))
				{
					game.EndOfTurn(game.GetCurrentPlayer().id);
				}

				GUILayout.EndVertical();

				GUILayout.EndHorizontal();


			}

		}



        /// <summary>
        /// Builds multi-line text from the character's label and six stat attributes, one per line.
        /// </summary>
        string LogStats(Character c)
        {
           
            string logstats = string.Empty;
            logstats += "NAME : " + AttributeDatabase.GetAttributeValueFromPath(c.id, "label");
            logstats += "\nSTRENGTH : " + AttributeDatabase.GetAttributeValueFromPath(c.id, "strength");
            logstats += "\nMIND : " + AttributeDatabase.GetAttributeValueFromPath(c.id, "mind");
            logstats += "\nLUCK : " + AttributeDatabase.GetAttributeValueFromPath(c.id, "luck");
            logstats += "\nREPUTATION : " + AttributeDatabase.GetAttributeValueFromPath(c.id, "reputation");
            logstats += "\nMORALE : " + AttributeDatabase.GetAttributeValueFromPath(c.id, "morale");
            logstats += "\nALIGNMENT : " + AttributeDatabase.GetAttributeValueFromPath(c.id, "alignment");

            return logstats;
          
           

        }

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Space))
			{
				SceneManager.LoadScene(0);
			}
		}

        /// <summary>
        /// Joins the location label with its team's labels, for example "Camp with X, Y". A null
        /// team gives the label alone.
        /// </summary>
        string ButtonLabel (Location l)
        {
			string label = AttributeDatabase.GetAttributeValueFromPath(l.id, "label").ToString();

			List<Character> chars = l.GetTeam();

			if (chars == null)
            {
				return label;
            }

			label += " with ";

			for (int i = 0; i < chars.Count; i++)
			{

				if (i != 0)
				{
					label += ", ";
				}

				label += AttributeDatabase.GetAttributeValueFromPath(chars[i].id, "label");

				
			}

			return label;
		}
	}
}
