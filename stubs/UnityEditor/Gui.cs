// Stands in for the editor's windows and GUI helpers (UnityEditor: EditorWindow, EditorGUI,
// EditorGUILayout, EditorGUIUtility, EditorStyles). A window is an object with its root element;
// the host's messages (OnEnable, OnGUI) are sent to it by name. Nothing is drawn: popups give back
// the value passed in, and a text field gives the text the host typed, else the value passed in.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public enum MessageType { None, Info, Warning, Error }

    public class GUIStyle { }

    public static class EditorStyles
    {
        public static GUIStyle popup { get; } = new GUIStyle();
    }

    public class HostView
    {
        public ContainerWindow window = new ContainerWindow();
    }

    public class ContainerWindow
    {
        public bool m_DontSaveToLayout;
    }

    public class EditorWindow : ScriptableObject
    {
        public HostView m_Parent = new HostView();

        public GUIContent titleContent { get; set; } = new GUIContent();
        public Vector2 minSize { get; set; }
        public Vector2 maxSize { get; set; }
        public Rect position { get; set; }
        public VisualElement rootVisualElement { get; } = new VisualElement();
        public bool IsOpen { get; private set; }

        /// <summary>The open window of type T, else a new one that gets its OnEnable message.</summary>
        public static T GetWindow<T>(bool utility = false) where T : EditorWindow, new()
        {
            if (s_Open is T open && open.IsOpen)
                return open;
            var window = new T { IsOpen = true };
            s_Open = window;
            window.SendMessage("OnEnable");
            return window;
        }

        static EditorWindow s_Open;

        public static T GetWindowWithRect<T>(Rect rect, bool utility, string title) where T : EditorWindow, new()
        {
            var window = GetWindow<T>(utility);
            window.position = rect;
            window.titleContent = new GUIContent(title);
            return window;
        }

        /// <summary>Calls the window's parameterless method of that name, as the host sends its messages.</summary>
        public void SendMessage(string name) =>
            GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);

        public void Close()
        {
            IsOpen = false;
            SendMessage("OnDisable");
        }
    }

    public static class EditorGUIUtility
    {
        public static float singleLineHeight => 18f;
        public static GUIContent TrTextContent(string text) => new GUIContent(text);

        /// <summary>Loads an editor resource file from the editor's resources (EditorResources beside the host program): a .uxml file gives a VisualTreeAsset.</summary>
        public static UnityEngine.Object Load(string path)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "EditorResources", path);
            return File.Exists(file) && path.EndsWith(".uxml", StringComparison.OrdinalIgnoreCase) ? new VisualTreeAsset(File.ReadAllText(file)) { name = path } : null;
        }
    }

    public static class EditorGUI
    {
        static bool s_Changed;

        public static GUIContent BeginProperty(Rect totalPosition, GUIContent label, SerializedProperty property) => label;
        public static void EndProperty() { }
        public static void BeginChangeCheck() => s_Changed = false;
        public static bool EndChangeCheck() => s_Changed;
        public static void FocusTextInControl(string name) { }
        public static int IntPopup(Rect position, GUIContent label, int selectedValue, GUIContent[] displayedOptions, int[] optionValues) => selectedValue;
    }

    public static class EditorGUILayout
    {
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>The text the person types into the next text field; set by the host.</summary>
        public static string typedText { get; set; }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            var typed = typedText ?? text;
            typedText = null;
            return typed;
        }
        public static void HelpBox(string message, MessageType type) => Debug.Log($"{type}: {message}");
        public static Rect GetControlRect(bool hasLabel, float height, GUIStyle style, params GUILayoutOption[] options) => new Rect(0, 0, 0, height);
    }

    public class SerializedProperty
    {
        public string propertyPath;
        public int intValue;
    }
}
