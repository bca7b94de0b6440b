/*
 * Lists a project's customised Android templates as checked toggles and turns the checked ones
 * into one generated C# callback script. UpdateWindow builds the UI once through InitWindow,
 * merges the given templates by label and picks a warning. The button runs ConvertTemplates, which
 * on a later delayCall converts each checked file, moves any older script to a backup, writes and
 * imports the new one, and backs up the converted templates. m_TemplateFiles and m_Converted are
 * serialized, and OnEnable rebuilds the UI references from them. Message boxes sit just below the
 * list, and each one grows the window by 36 units.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Toggle = UnityEngine.UIElements.Toggle;

namespace UnityEditor.Android
{
    internal class AndroidTemplatesUpgraderWindow : EditorWindow
    {
        // @formatter:off
        static readonly GUIContent k_WindowTitle            = EditorGUIUtility.TrTextContent("Android Templates Upgrader");
        static readonly GUIContent k_NoTemplatesMessage     = EditorGUIUtility.TrTextContent("There are no templates available to be upgraded.");
        static readonly GUIContent k_FileExistsMessage      = EditorGUIUtility.TrTextContent("Upgraded file already exists and will be overriden.");
        static readonly GUIContent k_ConvertFailedMessage   = EditorGUIUtility.TrTextContent("Failed to convert file:");
        /// <summary>
        /// Shown with a newline and the script path in the window, and with a space and the path in
        /// the console log.
        /// </summary>
        static readonly GUIContent k_ScriptLocationMessage  = EditorGUIUtility.TrTextContent("Android templates were upgraded to C# script:");
        // @formatter:on

        const string k_ToggleLabelQuery = "unity-toggle__label";
        /// <summary>
        /// Both queries are USS class names, matched through Q(null, className) inside each new
        /// Toggle.
        /// </summary>
        const string k_ToggleCheckmarkQuery = "unity-checkmark";

        /// <summary>
        /// These become the name of the Label inside a message box, which is the only thing that
        /// sets an info, warning or error box apart.
        /// </summary>
        const string k_MessageLabel = "messageLabel";
        const string k_WarningLabel = "warningLabel";
        const string k_ErrorLabel = "errorLabel";

        const float k_WindowWidth = 350;
        /// <summary>
        /// Used only by ShowWindow; every later SetWindowSize call replaces the height with one
        /// computed from the content.
        /// </summary>
        const float k_BaseWindowHeight = 200;

        /// <summary>
        /// Together with s_CallbacksFileName this gives the one path used for the existence check,
        /// the backup, the write, the import and the messages.
        /// </summary>
        static readonly string s_CallbacksFileDir = Path.Combine("Assets", "Editor", "Android");
        static readonly string s_CallbacksFileName = "ModifyProjectScript.cs";

        /// <summary>
        /// Loaded by EditorGUIUtility.Load and AddStyleSheetPath, once per UI build in InitWindow.
        /// </summary>
        static readonly string s_UxmlResource = Path.Combine("UXML", "PlayerSettings", "Android", "TemplatesConverter.uxml");
        static readonly string s_StyleSheetResource = Path.Combine("StyleSheets", "PlayerSettings", "Android", "TemplatesConverter.uss");

        VisualTreeAsset m_TemplateAsset = null;
        VisualElement m_Root = null;
        Button m_Button = null;
        /// <summary>
        /// While null, the UI has not been built, so InitWindow builds it. It also anchors where
        /// message boxes are inserted.
        /// </summary>
        VisualElement m_TemplatesList = null;

        /// <summary>
        /// At most one error box is shown, because ShowError removes the previous one first.
        /// </summary>
        VisualElement m_ErrorBox;

        /// <summary>
        /// Boxes currently on screen. Their count feeds the window height in SetWindowSize.
        /// </summary>
        List<VisualElement> m_MessageBoxes = new List<VisualElement>();

        /// <summary>
        /// These references can outlive their boxes after removal, so the Show methods also check
        /// m_MessageBoxes before deciding to add a new box.
        /// </summary>
        VisualElement m_NoTemplatesWarning;
        VisualElement m_FileExistsWarning;
        VisualElement m_ConversionSuccessfulMessage;

        /// <summary>
        /// Not serialized. It is filled during a conversion and logged once by ShowConversionLogs.
        /// </summary>
        List<string> m_Warnings = new List<string>();

        /// <summary>
        /// Serialized so the list survives a reload. OnEnable hands a copy of it back to
        /// UpdateWindow.
        /// </summary>
        [SerializeField]
        List<TemplateData> m_TemplateFiles = new List<TemplateData>();

        /// <summary>
        /// Once true, UpdateWindow only repeats the success message and UpdateButtonStatus does
        /// nothing. Only Reset sets it back to false.
        /// </summary>
        [SerializeField]
        bool m_Converted = false;

        [Serializable]
        internal class TemplateData
        {
            [SerializeField]
            public string Label;
            [SerializeField]
            public string UserPath;
            [SerializeField]
            public string OriginalPath;

            /// <summary>
            /// Reads the live toggle, so it has a value only after InitToggle has assigned Toggle.
            /// </summary>
            public bool Convert => Toggle.value;

            public Toggle Toggle;

            public TemplateData(string label, string userPath, string originalPath)
            {
                Label = label;
                UserPath = userPath;
                OriginalPath = originalPath;
            }
        }

        /// <summary>
        /// Opens a utility window with min and max size equal, so it cannot be resized by hand. It
        /// shows no templates until UpdateWindow supplies them.
        /// </summary>
        internal static void ShowWindow()
        {
            var windowSize = new Vector2(k_WindowWidth, k_BaseWindowHeight);

            var window = GetWindow<AndroidTemplatesUpgraderWindow>(true);
            window.titleContent = k_WindowTitle;
            window.minSize = window.maxSize = windowSize;

            // GetWindow can return an already open window, so Reset clears its earlier result and
            // list.
            window.Reset();
        }

        /// <summary>
        /// The null-conditional calls cover a window whose lists or UI have not been built yet.
        /// </summary>
        void Reset()
        {
            m_Converted = false;
            RemoveConversionSuccessfulMessage();
            m_TemplateFiles?.Clear();
            m_TemplatesList?.Clear();
        }

        /// <summary>
        /// Merges by label. For example, with [A,B] shown and [A,C] passed in, A is skipped and C
        /// is inserted at index 1 in both lists, giving [A,C,B]. The cleanup then drops B, leaving
        /// [A,C].
        /// </summary>
        internal void UpdateWindow(List<TemplateData> enabledTemplates)
        {
            InitWindow(enabledTemplates);

            // After a conversion the list is not rebuilt; the collected warnings are logged once
            // and then cleared.
            if (m_Converted)
            {
                ShowConversionLogs(m_Warnings);
                m_Warnings.Clear();
                return;
            }

            EnableButton();

            RemoveMessageBox(m_ErrorBox);
            for (int i = 0; i < enabledTemplates.Count; i++)
            {
                // If label is already present in the templates list, don't add it
                if (m_TemplateFiles.Any(t => t.Label.Equals(enabledTemplates[i].Label)))
                    continue;

                InitToggle(enabledTemplates[i]);

                // Inserting at i in both lists keeps the data entries and their toggles at
                // matching positions, in the order given by enabledTemplates.
                m_TemplateFiles.Insert(i, enabledTemplates[i]);
                m_TemplatesList.Insert(i, enabledTemplates[i].Toggle);
            }

            // Cleanup
            foreach (var template in m_TemplateFiles)
            {
                // Check if template passed from PSE is no longer in the template list and remove it
                if (enabledTemplates.All(t => t.Label != template.Label))
                {
                    if (template.Toggle == null)
                        continue;

                    template.Toggle.parent.Remove(template.Toggle);
                    // Removal from m_TemplateFiles cannot happen inside this foreach, so a null
                    // Toggle marks the entry for the filter below.
                    template.Toggle = null;
                }
            }

            m_TemplateFiles = m_TemplateFiles.Where(t => t.Toggle != null).ToList();

            // The two warnings exclude each other. With no templates the button is also disabled;
            // otherwise an existing script triggers the overwrite warning.
            if (m_TemplateFiles.Count == 0)
                ShowNoTemplatesWarning();
            else if (AssetDatabase.AssetPathExists(Path.Combine(s_CallbacksFileDir, s_CallbacksFileName)))
                ShowFileExistsWarning();

            SetWindowSize();
        }

        /// <summary>
        /// Builds the UI only while m_TemplatesList is null, which is the case on first open and
        /// after a reload. It always clears both warnings so that UpdateWindow can add back
        /// whichever one applies.
        /// </summary>
        void InitWindow(List<TemplateData> enabledTemplates)
        {
            m_Root = rootVisualElement;

            if (m_TemplatesList == null)
            {
                m_Root.Clear();
                m_Root.AddStyleSheetPath(s_StyleSheetResource);

                // Takes the argument list itself. UpdateWindow's merge loop then finds every label
                // already present and skips them all.
                m_TemplateFiles = enabledTemplates;

                m_TemplateAsset = (VisualTreeAsset)EditorGUIUtility.Load(s_UxmlResource);
                m_TemplateAsset.CloneTree(m_Root);

                m_Button = m_Root.Q<Button>("upgradeButton");
                // Subscribed once, because this block runs only while the list is null.
                m_Button.clicked += ConvertTemplates;
                m_TemplatesList = m_Root.Q<VisualElement>("templatesList");

                for (var i = 0; i < m_TemplateFiles.Count; i++)
                {
                    InitToggle(m_TemplateFiles[i]);
                    m_TemplatesList.Add(m_TemplateFiles[i].Toggle);
                }
            }

            RemoveNoTemplatesWarning();
            RemoveFileExistsWarning();
            SetWindowSize();
        }

        void InitToggle(TemplateData templateData)
        {
            // Every template starts checked, so a fresh window converts all of them unless the
            // user unchecks some.
            templateData.Toggle = new Toggle(templateData.Label) { value = true };

            var label = templateData.Toggle.Q(null, k_ToggleLabelQuery);
            var checkmark = templateData.Toggle.Q(null, k_ToggleCheckmarkQuery);
            label.style.minWidth = new StyleLength(230);
            
            // Each check or uncheck re-evaluates whether the button may be used.
            templateData.Toggle.RegisterValueChangedCallback(_ => UpdateButtonStatus());
        }

        /// <summary>
        /// Runs on open and after a reload. The copy keeps the argument separate from the list that
        /// UpdateWindow later edits and reassigns.
        /// </summary>
        void OnEnable()
        {
            UpdateWindow(new List<TemplateData>(m_TemplateFiles));
        }

        void SetWindowSize()
        {
            // Height is one line per template, plus 80, plus 36 per box. For 3 templates and 1 box
            // this is 3 × singleLineHeight + 116.
            var windowSize = new Vector2(k_WindowWidth, m_TemplateFiles.Count * EditorGUIUtility.singleLineHeight + 80 + (m_MessageBoxes.Count * 36));
            minSize = maxSize = windowSize;
        }

        void UpdateButtonStatus()
        {
            if (m_Converted)
                return;

            // The button is enabled when at least one template is checked, and disabled when none
            // are.
            if (m_TemplateFiles.Any(t => t.Convert))
                EnableButton();
            else
                DisableButton();
        }

        void ShowError(string message)
        {
            RemoveMessageBox(m_ErrorBox);

            m_ErrorBox = AddMessageBox(k_ErrorLabel, message);
        }

        void ShowNoTemplatesWarning()
        {
            RemoveFileExistsWarning();

            // Adds a box only when no such box is currently shown, so repeated updates never stack
            // duplicates.
            if (m_NoTemplatesWarning == null || !m_MessageBoxes.Contains(m_NoTemplatesWarning))
                m_NoTemplatesWarning = AddMessageBox(k_WarningLabel, k_NoTemplatesMessage.text);

            DisableButton();
        }

        void ShowFileExistsWarning()
        {
            if (m_FileExistsWarning == null || !m_MessageBoxes.Contains(m_FileExistsWarning))
                m_FileExistsWarning = AddMessageBox(k_WarningLabel, k_FileExistsMessage.text);
        }

        /// <summary>
        /// Empties both lists and disables the button, so nothing more can be converted until
        /// Reset.
        /// </summary>
        void ShowConversionSuccessfulMessage()
        {
            m_Converted = true;
            m_TemplateFiles.Clear();
            m_TemplatesList.Clear();
            RemoveFileExistsWarning();
            RemoveNoTemplatesWarning();
            if (m_ConversionSuccessfulMessage == null || !m_MessageBoxes.Contains(m_ConversionSuccessfulMessage))
            {
                var fileLocation = Path.Combine(s_CallbacksFileDir, s_CallbacksFileName);
                m_ConversionSuccessfulMessage = AddMessageBox(k_MessageLabel, k_ScriptLocationMessage.text + "\n" + fileLocation);
            }
            DisableButton();
        }

        /// <summary>
        /// Warnings go only to the console, not into the window.
        /// </summary>
        void ShowConversionLogs(List<string> warnings)
        {
            ShowConversionSuccessfulMessage();
            foreach (var warning in warnings)
            {
                Debug.LogWarning(warning);
            }
        }

        void RemoveNoTemplatesWarning()
        {
            RemoveMessageBox(m_NoTemplatesWarning);
        }

        void RemoveFileExistsWarning()
        {
            RemoveMessageBox(m_FileExistsWarning);
        }

        void RemoveConversionSuccessfulMessage()
        {
            RemoveMessageBox(m_ConversionSuccessfulMessage);
        }

        /// <summary>
        /// Must run after InitWindow, since it needs m_Root and m_TemplatesList. Each new box goes
        /// directly after the list, so the newest box appears first.
        /// </summary>
        VisualElement AddMessageBox(string label, string message)
        {
            var messageBox = CreateMessageBox();
            var labelElement = AddLabel(label, messageBox);

            m_MessageBoxes.Add(messageBox);
            m_Root.Insert(m_Root.IndexOf(m_TemplatesList) + 1, messageBox);

            labelElement.text = message;
            messageBox.visible = true;
            SetWindowSize();

            return messageBox;
        }

        /// <summary>
        /// Accepts null boxes and boxes already removed, which lets callers clear a box without
        /// checking whether it is shown.
        /// </summary>
        void RemoveMessageBox(VisualElement messageBox)
        {
            if (messageBox == null || m_Root == null)
                return;

            if (m_Root.Contains(messageBox))
                m_Root.Remove(messageBox);

            if (m_MessageBoxes.Contains(messageBox))
                m_MessageBoxes.Remove(messageBox);

            messageBox.SetEnabled(false);
            SetWindowSize();
        }

        void DisableButton()
        {
            m_Button.SetEnabled(false);
            // Half opacity is the visual cue that the button is off.
            m_Button.style.opacity = 0.5f;
        }

        void EnableButton()
        {
            if (m_Button == null)
                return;
            m_Button.SetEnabled(true);
            m_Button.style.opacity = 1;
        }

        VisualElement CreateMessageBox()
        {
            var messageBox = new VisualElement();
            messageBox.name = "messageBox";

            return messageBox;
        }

        Label AddLabel(string name, VisualElement parent)
        {
            var messageLabel = new Label();
            messageLabel.name = name;

            parent.Add(messageLabel);

            return messageLabel;
        }

        /// <summary>
        /// Disables the button at once, so a second click cannot queue another conversion. If no
        /// template is checked, nothing else happens. The work runs later in a delayCall, outside
        /// the click handler.
        /// </summary>
        void ConvertTemplates()
        {
            RemoveMessageBox(m_ErrorBox);
            DisableButton();

            if (m_TemplateFiles.Any(t => t.Convert))
            {
                EditorApplication.delayCall += () =>
                {
                    // The class name avoids clashing with any existing AndroidProjectFilesModifier
                    // subclass.
                    var callbackFile = new Unity.Android.Gradle.AndroidCallbackFile(FindClassName());

                    m_Warnings = new List<string>();
                    var warnSublist = new List<string>();
                    foreach (var templateData in m_TemplateFiles)
                    {
                        if (templateData.Convert == false)
                            continue;

                        var templateBasename = Path.GetFileName(templateData.UserPath);

                        try
                        {
                            // The template's file name picks both the converter and the
                            // projectFiles target it writes to. Manifests use ConvertManifest,
                            // while the Gradle files also pass the file-model type and return
                            // warnings.
                            switch (templateBasename)
                            {
                                case "AndroidManifest.xml":
                                    callbackFile.AddContent(Unity.Android.Gradle.TemplateConverter.ConvertManifest("projectFiles.UnityLibraryManifest", templateData.OriginalPath, templateData.UserPath));
                                    break;

                                case "LauncherManifest.xml":
                                    callbackFile.AddContent(Unity.Android.Gradle.TemplateConverter.ConvertManifest("projectFiles.LauncherManifest", templateData.OriginalPath, templateData.UserPath));
                                    break;

                                case "mainTemplate.gradle":
                                    callbackFile.AddContent(Unity.Android.Gradle.TemplateConverter.ConvertGradleFile("projectFiles.UnityLibraryBuildGradle", templateData.OriginalPath, templateData.UserPath, typeof(Unity.Android.Gradle.ModuleBuildGradleFile), out warnSublist));
                                    break;

                                case "launcherTemplate.gradle":
                                    callbackFile.AddContent(Unity.Android.Gradle.TemplateConverter.ConvertGradleFile("projectFiles.LauncherBuildGradle", templateData.OriginalPath, templateData.UserPath, typeof(Unity.Android.Gradle.ModuleBuildGradleFile), out warnSublist));
                                    break;

                                case "baseProjectTemplate.gradle":
                                    callbackFile.AddContent(Unity.Android.Gradle.TemplateConverter.ConvertGradleFile("projectFiles.ProjectLevelBuildGradle", templateData.OriginalPath, templateData.UserPath, typeof(Unity.Android.Gradle.ProjectLevelBuildGradleFile), out warnSublist));
                                    break;

                                case "gradleTemplate.properties":
                                    callbackFile.AddContent(Unity.Android.Gradle.TemplateConverter.ConvertGradleFile("projectFiles.GradleProperties", templateData.OriginalPath, templateData.UserPath, typeof(Unity.Android.Gradle.GradlePropertiesFile), out warnSublist));
                                    break;

                                case "settingsTemplate.gradle":
                                    callbackFile.AddContent(Unity.Android.Gradle.TemplateConverter.ConvertGradleFile("projectFiles.GradleSettings", templateData.OriginalPath, templateData.UserPath, typeof(Unity.Android.Gradle.GradleSettingsFile), out warnSublist));
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            // The first failure aborts the whole run before anything is written,
                            // so no script is created and no template is backed up. The button
                            // comes back on for a retry.
                            EnableButton();
                            var errorMessage = (k_ConvertFailedMessage.text + " " + templateBasename);
                            ShowError(errorMessage);
                            Debug.Log(errorMessage);
                            Debug.LogException(e);
                            return;
                        }

                        m_Warnings.AddRange(warnSublist);
                        warnSublist = new List<string>();
                    }

                    var file = callbackFile.GetFile();
                    var filepath = Path.Combine(s_CallbacksFileDir, s_CallbacksFileName);

                    // The older script is kept beside the new one under a ".BACKUP" suffix instead
                    // of being overwritten in place.
                    if (AssetDatabase.AssetPathExists(filepath))
                        AssetDatabase.MoveAsset(filepath, AssetDatabase.GenerateUniqueAssetPath(filepath + ".BACKUP"));

                    // Creates the folder if needed, writes the file through its full disk path,
                    // and then imports it so the asset database registers it.
                    Directory.CreateDirectory(s_CallbacksFileDir);
                    File.WriteAllText(Path.GetFullPath(filepath), file);
                    AssetDatabase.ImportAsset(filepath);

                    foreach (var template in m_TemplateFiles)
                    {
                        if (template.Convert == false)
                            continue;

                        // Runs only after the script is written, and only for the templates that
                        // were checked.
                        PlayerSettingsEditorExtension.DisableAssetByRenamingToBackup(template.UserPath);
                    }

                    Debug.Log(k_ScriptLocationMessage.text + " " + filepath);
                    ShowConversionLogs(m_Warnings);
                };
            }
        }

        string FindClassName()
        {
            // Compares simple type names only, so namespaces do not matter.
            var sourceNames = TypeCache.GetTypesDerivedFrom<AndroidProjectFilesModifier>().Select(t => t.Name);

            string name;
            int count = 0;
            // Tries the bare name first, then appends 1, 2 and so on. If ModifyProjectScript and
            // ModifyProjectScript1 already exist, the result is ModifyProjectScript2.
            do
            {
                name = "ModifyProjectScript" + (count == 0 ? string.Empty : count.ToString());

                count++;
            }
            while (sourceNames.Contains(name));

            return name;
        }
    }
}
