using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Small building blocks for scenes built in code: objects, UI rectangles, blank art, and the one
    /// generic routine that gives a component what a saved scene would hold where nothing was set.
    /// </summary>
    public static class VelnetoParts
    {
        /// <summary>A child object (a root when parent is null) with the given components.</summary>
        public static GameObject Go(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            if (parent != null) { go.transform.SetParent(parent, false); }
            foreach (Type t in components) { go.AddComponent(t); }
            return go;
        }

        public static T Add<T>(string name, Transform parent) where T : Component
        {
            return Go(name, parent).AddComponent<T>();
        }

        /// <summary>A UI rectangle under parent: anchored at its centre, at pos (canvas units from the parent's centre), of the given size.</summary>
        public static RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
        {
            var go = Go(name, parent);
            var rt = go.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, y);
            return rt;
        }

        /// <summary>A UI rectangle stretched over its parent.</summary>
        public static RectTransform Full(string name, Transform parent)
        {
            var rt = Rect(name, parent, 0, 0, 0, 0);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            return rt;
        }

        public static Image Img(string name, Transform parent, float x, float y, float w, float h, bool raycast = false)
        {
            var img = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
            img.raycastTarget = raycast;
            return img;
        }

        public static Text Txt(string name, Transform parent, string text, float x = 0, float y = 0, float w = 200, float h = 40)
        {
            var t = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Text>();
            t.text = text;
            t.raycastTarget = false;
            return t;
        }

        public static TextMeshProUGUI Tmp(string name, Transform parent, float x = 0, float y = 0, float w = 400, float h = 60)
        {
            var t = Rect(name, parent, x, y, w, h).gameObject.AddComponent<TextMeshProUGUI>();
            t.text = string.Empty;
            t.raycastTarget = false;
            return t;
        }

        /// <summary>A button (raycast image + Button) with a Text label child.</summary>
        public static Button Btn(string name, Transform parent, string label, float x, float y, float w = 200, float h = 60)
        {
            var img = Img(name, parent, x, y, w, h, true);
            var b = img.gameObject.AddComponent<Button>();
            if (label != null) { Txt("Label", img.transform, label, 0, 0, w, h); }
            return b;
        }

        public static Sprite BlankSprite(string name, float w = 256, float h = 256)
        {
            var tex = new Texture2D((int)w, (int)h) { name = name };
            var s = Sprite.Create(tex, new UnityEngine.Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f);
            s.name = name;
            return s;
        }

        public static AudioClip BlankClip(string name)
        {
            return AudioClip.Create(name, 2205, 1, 44100, false);
        }

        /// <summary>An AudioManager with a blank clip for every sound effect the game plays.</summary>
        public static VelneTo.AudioManager Audio(Transform parent, int sourceCount)
        {
            var audio = Add<VelneTo.AudioManager>("AudioManager", parent);
            audio.sourceCount = sourceCount;
            audio.sfxList = new System.Collections.Generic.List<VelneTo.AudioManager.SFX>();
            foreach (string s in VelnetoScene.SfxNames)
            {
                var sfx = new VelneTo.AudioManager.SFX { name = s };
                sfx.clips.Add(BlankClip(s));
                audio.sfxList.Add(sfx);
            }
            audio.ambList = new System.Collections.Generic.List<VelneTo.AudioManager.SFX>();
            return audio;
        }

        public static AnimationCurve Linear() { return new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)); }

        public const float ChoiceMinWidth = 150;

        /// <summary>A choice's layout element: its width in the story's choice row, down to <see cref="ChoiceMinWidth"/> when the row is full.</summary>
        public static LayoutElement Narrows(GameObject go, float width)
        {
            var e = go.AddComponent<LayoutElement>();
            e.minWidth = ChoiceMinWidth;
            e.preferredWidth = width;
            return e;
        }

        /// <summary>A gauge of count cells, for statName; with rowLength, in rows of that many, the rows past the first drawn only where filled.</summary>
        public static T Gauge<T>(string name, Transform parent, string statName, int count, float x, float y, int rowLength = 0) where T : Component
        {
            int row = rowLength > 0 ? rowLength : count;
            var rt = Rect(name, parent, x, y, row * 12, 12);
            var g = rt.gameObject.AddComponent(typeof(T)) as T;
            if (g is VelneTo.StatGauge sg)
            {
                sg.statName = statName;
                sg.color = Color.white;
                sg.emptyColor = new Color(1, 1, 1, 0.2f);
                sg.overlayColor = Color.clear;
                sg.feedbackDuration = 0.3f;
                sg.overlayThreshold = row;
                sg.data = new Image[count];
                for (int i = 0; i < count; i++) { sg.data[i] = Img("Cell" + i, rt, -row * 6 + 6 + i % row * 12, -(i / row) * 12, 10, 10); }
            }
            return g;
        }

        // ------------------------------------------------------------------ defaults of a saved scene

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) { return false; }
            return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) { yield return f; }
                }
            }
        }

        /// <summary>
        /// What Unity's serializer leaves in a saved object where the inspector set nothing: empty strings,
        /// lists and arrays, default serializable objects (for ScriptableObjects' own data), and for engine
        /// references a blank child object carrying that component (or a blank sprite, material, clip).
        /// Fields of the game's own component types are left alone: those are wired explicitly.
        /// </summary>
        public static void FillDefaults(object target, GameObject owner)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(target);
                if (v is UnityEngine.Object uo ? uo != null : v != null) { continue; }
                object blank = null;
                if (ft == typeof(string)) { blank = string.Empty; }
                else if (ft.IsArray) { blank = Array.CreateInstance(ft.GetElementType(), 0); }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { blank = Activator.CreateInstance(ft); }
                else if (ft == typeof(AnimationCurve)) { blank = Linear(); }
                else if (ft == typeof(Sprite)) { blank = BlankSprite(f.Name); }
                else if (ft == typeof(Material)) { blank = new Material(Shader.Find("Standard")) { name = f.Name }; }
                else if (ft == typeof(AudioClip)) { blank = BlankClip(f.Name); }
                else if (owner != null && ft == typeof(GameObject)) { blank = Go(f.Name, owner.transform); AsUi((GameObject)blank, owner); }
                else if (owner != null && typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(GameObject).Assembly && !ft.IsAbstract)
                {
                    var go = Go(f.Name, owner.transform);
                    AsUi(go, owner);
                    Component c = ft == typeof(Transform) ? go.transform : (go.GetComponent(ft) ?? go.AddComponent(ft));
                    if (c is Graphic g) { g.raycastTarget = false; }
                    blank = c;
                }
                else if (owner == null && !ft.IsValueType && !ft.IsAbstract && !typeof(UnityEngine.Object).IsAssignableFrom(ft)
                    && ft.IsSerializable && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    blank = Activator.CreateInstance(ft, true);
                    FillDefaults(blank, null);
                }
                if (blank != null) { f.SetValue(target, blank); }
            }
        }

        static void AsUi(GameObject go, GameObject owner)
        {
            if (owner.transform is RectTransform && !(go.transform is RectTransform)) { go.AddComponent<RectTransform>(); }
        }

        /// <summary>FillDefaults on every component of the object and its children (components added by the filling included).</summary>
        public static void FillTree(GameObject root)
        {
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb.GetType().Assembly == typeof(GameObject).Assembly) { continue; }
                FillDefaults(mb, mb.gameObject);
            }
        }
    }
}
