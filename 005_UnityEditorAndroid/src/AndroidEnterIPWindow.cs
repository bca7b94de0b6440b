/*
 * Shows a small popup where the user types a device address, then hands it to the build window
 * extension that opened it. Show stores that extension in a static field and places a 300 by 50
 * window just below the button's screen rectangle. OnEnable prefills the field from editor
 * preferences. On Add or Enter, OnGUI closes the window, saves the text under that same key and
 * passes it to AddIPToTargetList.
 */
using UnityEngine;
using UnityEditor;

namespace UnityEditor.Android
{
    internal class AndroidEnterIPWindow : EditorWindow
    {
        string m_IPString = "";
        /// <summary>
        /// Set on the first OnGUI pass, so focus is moved into the text field once instead of on
        /// every repaint.
        /// </summary>
        bool m_DidFocus = false;
        const string k_TextFieldControlId = "AndroidEnterIPWindow";
        const string k_LastAndroidIPAddressEditorPrefKey = "AndroidLastIP";

        /// <summary>
        /// Static because the window instance comes from GetWindowWithRect; Show must set it before
        /// Add is pressed, and each later Show replaces it.
        /// </summary>
        static AndroidBuildWindowExtension s_AndroidBuildWindowExtension;

        private static class Content
        {
            public static readonly GUIContent kAddButtonContent = EditorGUIUtility.TrTextContent("Add");
            public static readonly string kEnterPlayerIPWindowName = L10n.Tr("Enter IP");
        }

        public static void Show(AndroidBuildWindowExtension androidBuildWindowExtension, Rect buttonScreenRect)
        {
            s_AndroidBuildWindowExtension = androidBuildWindowExtension;
            var windowRect = new Rect(buttonScreenRect.x, buttonScreenRect.yMax, 300, 50);
            var window = GetWindowWithRect<AndroidEnterIPWindow>(windowRect, true, Content.kEnterPlayerIPWindowName);
            window.position = windowRect;
            window.m_Parent.window.m_DontSaveToLayout = true;
        }

        void OnEnable()
        {
            m_IPString = GetLastIPString();
        }

        // This function can be called from anywhere, to get the last value used in this dialog.
        // This allows other dialogs to default to the previously edited value.
        public static string GetLastIPString()
        {
            return EditorPrefs.GetString(k_LastAndroidIPAddressEditorPrefKey, "");
        }

        void OnGUI()
        {
            // Let the ENTER key act as a shortcut for the Add IP button.
            var evt = Event.current;
            bool enterKeyPressed = (evt.type == EventType.KeyDown && (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter));

            EditorGUILayout.BeginVertical();
            GUILayout.Space(5);

            GUI.SetNextControlName(k_TextFieldControlId);
            m_IPString = EditorGUILayout.TextField(m_IPString);
            if (!m_DidFocus)
            {
                m_DidFocus = true;
                EditorGUI.FocusTextInControl(k_TextFieldControlId);
            }

            GUI.enabled = m_IPString.Length != 0;
            if (GUILayout.Button(Content.kAddButtonContent) || (enterKeyPressed && m_IPString.Length != 0))
            {
                Close();
                // Stored under the key GetLastIPString reads, so OnEnable prefills this address
                // the next time the popup opens.
                EditorPrefs.SetString(k_LastAndroidIPAddressEditorPrefKey, m_IPString);
                s_AndroidBuildWindowExtension.AddIPToTargetList(m_IPString);
                GUIUtility.ExitGUI(); // ensure we don't start on "GUI Errors" while the window is closing.
            }
            EditorGUILayout.EndVertical();
        }
    }
}
