using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Input commands that reach the game the way the engine delivers it: the mouse is moved onto an
    /// object's screen position (Input.mousePosition), the button is pressed and released (Input, read by
    /// the EventSystem and the game's own Update), IMGUI buttons are clicked by label, a pad's axes and
    /// virtual buttons are set (kept until changed). Each press, release, move, axis or button runs one
    /// frame so the engine sees the change. Objects are named by GameObject name, by the
    /// text they show (Text/TMP label), or for island locations by the location's name; "name#2" picks
    /// the second match.
    /// </summary>
    public static class HostCommands
    {
        public const string Help =
            "seed N | event <inkPath> <deckName> (before the scene: DeckSystem's debug event) | debug ink|tasks | inspect <ComponentType> | mouse <name> | press | release | axis <name> <value> | button <name> press|release | drag <name> <name> | click <name or label> | key <KeyCode> | screen | sounds | frames N | wait <seconds> | quit";

        /// <summary>Carries out one of these commands; false when the command is not one of them.</summary>
        public static bool Execute(string line)
        {
            string[] parts = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "mouse":
                    MoveTo(arg);
                    return true;
                case "press":
                    Input.SetMouseButton(0, true);
                    Frame();
                    return true;
                case "release":
                    Input.SetMouseButton(0, false);
                    Frame();
                    return true;
                case "axis":
                    // A stick axis ("Horizontal", "Vertical"), kept at the value until changed.
                    string[] axis = arg.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (axis.Length != 2 || !float.TryParse(axis[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value)) { Console.WriteLine("usage: axis <name> <value>"); return true; }
                    Input.SetAxis(axis[0], value);
                    Frame();
                    return true;
                case "button":
                    // A virtual button ("Submit", the pad's validate), held until released.
                    string[] button = arg.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (button.Length != 2 || (button[1] != "press" && button[1] != "release")) { Console.WriteLine("usage: button <name> press|release"); return true; }
                    Input.SetButton(button[0], button[1] == "press");
                    Frame();
                    return true;
                case "drag":
                    Drag(arg);
                    return true;
                case "click":
                    Click(arg);
                    return true;
                case "wait":
                    float seconds = float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
                    for (float t = 0; t < seconds; t += Engine.DeltaTime) { Frame(); }
                    return true;
                case "screen":
                    Console.WriteLine(Screen());
                    return true;
                case "sounds":
                    // The audio sources playing now (music tracks loop; sound effects are short blank clips).
                    foreach (AudioSource a in Engine.FindObjectsOfType<AudioSource>())
                    {
                        if (a.isPlaying && a.clip != null) { Console.WriteLine("  playing " + a.clip.name + " on " + a.gameObject.name + (a.loop ? " (loop)" : string.Empty)); }
                    }
                    return true;
                case "help":
                    Console.WriteLine(Help + " | " + PlayCommands.Help);
                    return true;
            }
            return PlayCommands.Execute(parts[0], arg);
        }

        static void Frame()
        {
            Engine.Frame();
        }

        // ------------------------------------------------------------------ finding objects

        static bool Visible(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) { return false; }
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && g.alpha <= 0f) { return false; }
                }
            }
            return true;
        }

        static string Shown(Component c)
        {
            if (c is Text t && t.enabled && t.color.a > 0) { return t.text; }
            if (c is TMP_Text m && m.enabled && m.color.a > 0) { return Revealed(m); }
            return null;
        }

        static readonly Color32 Clear = Color.clear;

        /// <summary>A TextMeshPro text as far as its letters are revealed (vertex colours not clear), "..." marking the hidden rest.</summary>
        static string Revealed(TMP_Text m)
        {
            string parsed = m.GetParsedText();
            TMP_TextInfo info = m.textInfo;
            Color32[] colors = info.meshInfo != null && info.meshInfo.Length > 0 ? info.meshInfo[0].colors32 : null;
            if (colors == null || colors.Length == 0 || info.characterInfo.Length < parsed.Length) { return m.text; }
            int last = -1;
            bool hidden = false;
            for (int i = 0; i < parsed.Length; i++)
            {
                TMP_CharacterInfo ci = info.characterInfo[i];
                if (!ci.isVisible || ci.vertexIndex >= colors.Length) { continue; }
                if (!colors[ci.vertexIndex].Equals(Clear)) { last = i; } else { hidden = true; }
            }
            return hidden ? parsed.Substring(0, last + 1) + "..." : m.text;
        }

        /// <summary>Objects answering to the name: GameObject name (without "(Clone)"), shown text, or island location name.</summary>
        public static List<GameObject> Find(string name)
        {
            string key = name;
            int index = 1;
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n)) { key = name.Substring(0, hash); index = n; }
            var all = Engine.FindObjectsOfType<GameObject>().Where(Visible).ToList();
            // Only objects something is drawn for (a UI graphic or a renderer on or under them) count by name.
            var found = all.Where(g => (g.name == key || g.name.Replace("(Clone)", string.Empty) == key)
                && (g.GetComponentInChildren<Graphic>() != null || g.GetComponentInChildren<Renderer>() != null)).ToList();
            if (found.Count == 0)
            {
                found = Engine.FindObjectsOfType<Component>().Where(c => (c is Text || c is TMP_Text) && Visible(c.gameObject)
                    && string.Equals(Shown(c)?.Trim(), key, StringComparison.OrdinalIgnoreCase)).Select(c => c.gameObject).ToList();
            }
            if (found.Count == 0)
            {
                found = Engine.FindObjectsOfType<VelneTo.LocationUI>().Where(l => l.location != null && Visible(l.gameObject)
                    && string.Equals(l.location.name, key, StringComparison.OrdinalIgnoreCase)).Select(l => l.gameObject).ToList();
            }
            return found.Count >= index ? new List<GameObject> { found[index - 1] } : new List<GameObject>();
        }

        /// <summary>Screen position of an object: the centre of a UI rectangle, or a world object seen by the main camera.</summary>
        static Vector3 ScreenPoint(GameObject go)
        {
            if (go.transform is RectTransform rt && go.GetComponentInParent<Canvas>() != null)
            {
                var corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                return (corners[0] + corners[2]) / 2f;
            }
            Vector3 s = Camera.main.WorldToScreenPoint(go.transform.position);
            return new Vector3(s.x, s.y, 0);
        }

        static GameObject Hit(Vector3 point)
        {
            var es = EventSystem.current;
            if (es == null) { return null; }
            var data = new PointerEventData(es) { position = new Vector2(point.x, point.y) };
            var hits = new List<RaycastResult>();
            es.RaycastAll(data, hits);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        /// <summary>The hit is the target, inside it, or the graphic that holds it (a card under its name label).</summary>
        static bool Under(GameObject hit, GameObject target)
        {
            for (Transform t = target.transform; hit != null && t != null; t = t.parent)
            {
                if (t.gameObject == hit) { return true; }
            }
            for (Transform t = hit != null ? hit.transform : null; t != null; t = t.parent)
            {
                if (t.gameObject == target) { return true; }
            }
            return false;
        }

        /// <summary>A point of the object that the UI raycast reaches first (its centre when free; else a free spot of its rectangle).</summary>
        static Vector3 ReachablePoint(GameObject go, out bool reached)
        {
            Vector3 centre = ScreenPoint(go);
            reached = true;
            if (!(go.transform is RectTransform rt) || go.GetComponentInParent<Canvas>() == null) { return centre; }
            if (Under(Hit(centre), go)) { return centre; }
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            for (int i = 1; i < 10; i++)
            {
                for (int j = 1; j < 10; j++)
                {
                    var p = new Vector3(Mathf.Lerp(corners[0].x, corners[2].x, i / 10f), Mathf.Lerp(corners[0].y, corners[2].y, j / 10f), 0);
                    if (Under(Hit(p), go)) { return p; }
                }
            }
            reached = false;
            return centre;
        }

        static GameObject MoveTo(string name)
        {
            var found = Find(name);
            if (found.Count == 0) { Console.WriteLine("no object: " + name); return null; }
            Vector3 p = ReachablePoint(found[0], out bool reached);
            if (!reached) { Console.WriteLine("(" + name + " is covered; the pointer is over " + Hit(p)?.name + ")"); }
            Input.SetMouse(p);
            Frame();
            return found[0];
        }

        static void Drag(string arg)
        {
            string[] names = SplitTwo(arg);
            if (names == null) { Console.WriteLine("usage: drag <name> <name>"); return; }
            if (MoveTo(names[0]) == null) { return; }
            Input.SetMouseButton(0, true);
            Frame();
            // Held past the game's drag threshold, then carried over the target in a few steps.
            for (int i = 0; i < 8; i++) { Frame(); }
            var target = Find(names[1]);
            if (target.Count == 0) { Console.WriteLine("no object: " + names[1]); }
            else
            {
                // Straight onto the target, as a quick hand would.
                Input.SetMouse(ScreenPoint(target[0]));
                Frame();
                Frame();
            }
            Input.SetMouseButton(0, false);
            Frame();
        }

        /// <summary>"a b", or with quotes "a name" "b": the two names of a drag.</summary>
        static string[] SplitTwo(string arg)
        {
            if (arg.StartsWith("\""))
            {
                int end = arg.IndexOf('"', 1);
                if (end < 0) { return null; }
                string rest = arg.Substring(end + 1).Trim().Trim('"');
                return new[] { arg.Substring(1, end - 1), rest };
            }
            string[] p = arg.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            return p.Length == 2 ? new[] { p[0], p[1].Trim().Trim('"') } : null;
        }

        static void Click(string name)
        {
            var found = Find(name);
            // A UI Button (the object itself, or the button whose label this is).
            Button button = null;
            if (found.Count > 0) { button = found[0].GetComponentInParent<Button>(); }
            if (button != null)
            {
                Vector3 p = ReachablePoint(button.gameObject, out bool reached);
                if (reached) { PressAt(p); return; }
            }
            // An IMGUI button of that label, drawn in the last GUI pass (a label's trailing spaces need not be typed).
            string imgui = Engine.GuiButtons.FirstOrDefault(b => b == name) ?? Engine.GuiButtons.FirstOrDefault(b => b.Trim() == name);
            if (imgui != null)
            {
                Engine.ClickGuiButton(imgui);
                Frame();
                if (!Engine.LastClickHit) { Console.WriteLine("not clicked: " + name); }
                return;
            }
            if (found.Count > 0)
            {
                // Anything else by name: a press and release on it.
                Vector3 p = ReachablePoint(found[0], out bool reached);
                if (!reached) { Console.WriteLine("(" + name + " is covered; pressing on " + Hit(p)?.name + ")"); }
                PressAt(p);
                return;
            }
            Console.WriteLine("no button: " + name);
        }

        /// <summary>The mouse onto a screen point, then a left press and release there, a frame each.</summary>
        static void PressAt(Vector3 p)
        {
            Input.SetMouse(p);
            Frame();
            Input.SetMouseButton(0, true);
            Frame();
            Input.SetMouseButton(0, false);
            Frame();
        }

        // ------------------------------------------------------------------ what the screen shows

        /// <summary>The visible texts (UI Text, TextMeshPro) with their object names, and the last IMGUI pass's labels and buttons.</summary>
        public static string Screen()
        {
            var lines = new List<string>();
            foreach (Component c in Engine.FindObjectsOfType<Component>())
            {
                if (!(c is Text || c is TMP_Text) || !Visible(c.gameObject)) { continue; }
                string s = Shown(c);
                if (string.IsNullOrWhiteSpace(s)) { continue; }
                string owner = c.GetComponentInParent<Button>() != null ? "button " : string.Empty;
                lines.Add("  " + owner + c.gameObject.name.Replace("(Clone)", string.Empty) + ": " + s.Replace("\n", " / "));
            }
            // Gauges drawn as cells (resources, map pieces), outside the character cards: their value.
            foreach (VelneTo.StatGauge g in Engine.FindObjectsOfType<VelneTo.StatGauge>())
            {
                if (!Visible(g.gameObject) || g.GetComponentInParent<VelneTo.CharacterCard>() != null) { continue; }
                var info = g.transform.parent != null ? g.transform.parent.GetComponent<VelneTo.PlayerInfoUI>() : null;
                if (info != null && string.IsNullOrEmpty(info.playerName.text)) { continue; }
                string who = info != null ? info.playerName.text + " " : string.Empty;
                lines.Add("  gauge " + who + g.gameObject.name + ": " + g.value);
            }
            // The island's locations (their names are drawn only on hover): name, benefit and who stands there.
            foreach (VelneTo.LocationUI l in Engine.FindObjectsOfType<VelneTo.LocationUI>())
            {
                if (l.location == null || !Visible(l.gameObject)) { continue; }
                var team = l.location.GetTeam();
                string names = team == null ? string.Empty : string.Join(", ", team.Select(ch => VelneTo.AttributeDatabase.GetAttributeValueFromPath(ch.id, "label")));
                lines.Add("  location " + l.location.name + " (" + (l.location.benefit ?? "no benefit") + ")" + (l.bombed ? " [bombed]" : string.Empty) + ": " + names);
                // Its challenge icons as they are lit (all at rest, the lottery's pick while it spins).
                var lit = l.challengeGroup ? l.challengeGroup.icons.Where(i => i && i.statNum.enabled).Select(i => i.statName + " " + i.statNum.text).ToList() : new List<string>();
                if (lit.Count > 0) { lines.Add("  challenge " + l.location.name + ": " + string.Join(", ", lit)); }
                // The recruit cards set in its slots (a hidden recruit gets none).
                var recruits = (l.characterSlotGroup ? l.characterSlotGroup.GetComponentsInChildren<VelneTo.CharacterCard>() : new VelneTo.CharacterCard[0]).Where(cc => cc.character != null && l.location.recruitCandidates.Contains(cc.character))
                    .Select(cc => VelneTo.AttributeDatabase.GetAttributeValueFromPath(cc.character.id, "label")).ToList();
                if (recruits.Count > 0) { lines.Add("  recruits " + l.location.name + ": " + string.Join(", ", recruits)); }
            }
            // The players' power charges (a power card is dealt in the hand while its charges last).
            var game = Engine.FindObjectOfType<VelneTo.GameSystem>();
            foreach (VelneTo.Player p in game != null && game.players != null ? game.players : new VelneTo.Player[0])
            {
                if (p.powers != null) { lines.Add("  powers " + p.name + ": " + string.Join(", ", p.powers.Select(w => w.type + " " + w.amount))); }
            }
            lines.AddRange(PlayCommands.Screen());
            // The TGQ story reader's scene: background, figures, transition cover, latest speakers.
            lines.AddRange(TgqScene.ScreenLines());
            foreach (string g in Engine.GuiLog)
            {
                if (!string.IsNullOrWhiteSpace(g)) { lines.Add("  gui " + g.Trim().Replace("\n", " / ")); }
            }
            return "--- screen (t=" + Time.time.ToString("0.0") + ")\n" + string.Join("\n", lines);
        }
    }
}
