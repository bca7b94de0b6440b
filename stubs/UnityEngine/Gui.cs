// Stands in for the engine's immediate-mode GUI (UnityEngine: Event, GUI, GUILayout, GUIUtility).
// Nothing is drawn and no key event arrives; a button is pressed only when the host clicks it.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, KeyDown = 4, Repaint = 7, Layout = 8 }

    public enum KeyCode { None = 0, Return = 13, KeypadEnter = 271 }

    public class Event
    {
        public EventType type = EventType.Layout;
        public KeyCode keyCode;
        public static Event current { get; set; } = new Event();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static bool enabled { get; set; } = true;
        public static string NextControlName { get; private set; }
        public static void SetNextControlName(string name) => NextControlName = name;
    }

    public static class GUILayout
    {
        /// <summary>The label of the button the person clicks in the next GUI pass; set by the host.</summary>
        public static string clickedButton { get; set; }

        /// <summary>True once for the clicked button, while the GUI is enabled.</summary>
        public static bool Button(GUIContent content, params GUILayoutOption[] options)
        {
            if (!GUI.enabled || content.text != clickedButton)
                return false;
            clickedButton = null;
            return true;
        }
        public static void Space(float pixels) { }
    }

    public class ExitGUIException : System.Exception { }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
        public static void ExitGUI() => throw new ExitGUIException();
    }
}
