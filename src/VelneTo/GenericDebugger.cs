/*
 * Debug overlay for the Ink story. Once Init supplies the story, OnGUI lists the selected Ink
 * variables and draws a bar for a time variable. Pressing D arms a one-shot hook that calls the
 * empty Pause method on the next mouse press or release, so a breakpoint there stops at that
 * click.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Ink.Runtime;

namespace VelneTo
{
    public class GenericDebugger : MonoBehaviour
    {
        public bool debugInkVariables = false;
        public bool debugNextClick = false;
        public string[] displayInkVariables;
        public string inkTimeVariable;
        public float inkTimeVariableMax = 720.0f;

        public GUIStyle debugGUIStyle;

        Story story;
        bool initialized = false;

        public StackTraceLogType logStackTrace = StackTraceLogType.ScriptOnly;

        private void Awake()
        {
            // Applies the chosen stack trace detail to Log-type messages before other code logs.
            Application.SetStackTraceLogType(LogType.Log, logStackTrace);
        }

        public void Init(Story _story)
        {
            story = _story;
            initialized = true;
        }

        private void Update()
        {
            // The click check runs before the D check, so a click in the same frame as pressing D
            // does not fire the hook.
            if (debugNextClick)
            {
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
                {
                    debugNextClick = false;
                    Pause();
                }
            }

            if (Input.GetKeyDown(KeyCode.D))
            {
                debugNextClick = true;
            }
        }

        private void OnGUI()
        {
            // Nothing is drawn until Init has provided a story.
            if (!initialized)
            {
                return;
            }

            GUILayout.BeginArea(new Rect(20, 20, Screen.width - 20, Screen.height - 20));
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();

            if (debugInkVariables)
            {
                string info = string.Empty;

                for (int i = 0; i < displayInkVariables.Length; i++)
                {
                    info = info + displayInkVariables[i] + " = " + story.variablesState[displayInkVariables[i]] + "\n";
                }

                GUILayout.Label(info, debugGUIStyle);

                DebugGUISpacing();
            }

            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            GUILayout.EndArea();


            if (debugInkVariables)
            {
                // Bar width is the variable's share of inkTimeVariableMax: with the default 720, a
                // value of 360 gives half the screen width.
                float t = Toolkit.TryCoerce<float>(story.variablesState[inkTimeVariable]) / inkTimeVariableMax;
                GUI.DrawTexture(new Rect(0, 0, Screen.width * t, 30), Texture2D.whiteTexture);

            }


        }


        public static void Pause()
        {
            // We can put a breakpoint here during debug
        }

        private void DebugGUISpacing()
        {
            GUILayout.Space(20);
        }

    }

}
