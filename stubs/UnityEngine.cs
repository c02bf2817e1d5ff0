// Stand-in for the Unity engine, which cannot run here: only what the plug-in uses. GUIStyle.Draw
// stands in for the renderer and prints what it draws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static readonly List<Object> live = new List<Object>();

        public Object()
        {
            live.Add(this);
        }

        /// <summary>
        /// This returns every instance of T ever constructed, because the list is never emptied.
        /// Unity returns only loaded, active objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();
    }

    public class MonoBehaviour : Object
    {
        /// <summary>
        /// Each started routine, kept after its first yield for the host to resume.
        /// </summary>
        public readonly List<IEnumerator> Coroutines = new List<IEnumerator>();

        public void StartCoroutine(IEnumerator routine)
        {
            // This runs the routine to its first yield, as Unity does. Unity then resumes it every
            // frame, but this stub never resumes it and leaves that to whoever reads Coroutines.
            if (routine.MoveNext()) Coroutines.Add(routine);
        }
    }

    public class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; }
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font();
    }

    public class GUISkin
    {
        public Font font;
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text;
    }

    public struct Rect
    {
    }

    public class GUIStyle
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            Console.WriteLine("[GUI] " + content.text);
        }
    }

    public static class GUI
    {
        public static readonly GUISkin skin = new GUISkin();
        internal static readonly GUIStyle style = new GUIStyle();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Label(Rect position, string text) => Label(position, new GUIContent(text));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Label(Rect position, GUIContent content) => style.Draw(position, content, false, false, false, false);

        /// <summary>Returns the field's content, as edited by the user.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string TextField(Rect position, string text) => text;
    }

    public static class GUILayout
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Button(string text)
        {
            GUI.style.Draw(new Rect(), new GUIContent(text), false, false, false, false);
            // A click never happens in this stub. Unity returns true on the frame the button is
            // clicked.
            return false;
        }
    }
}
