/*
 * An editor window lists enabled Android template files as checkboxes and turns the checked ones
 * into one generated C# script under Assets/Editor/Android. ShowWindow opens the window and clears
 * the previous run. UpdateWindow, called from OnEnable and from outside, builds the UI once, syncs
 * the checkboxes with the templates passed in, and shows warnings. ConvertTemplates defers the
 * work to a delayed call: each checked template goes through TemplateConverter into an
 * AndroidCallbackFile, the script is written and imported, and the source templates are renamed to
 * backups. Message boxes are tracked in m_MessageBoxes, which also sets the window height.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Android.Gradle;
using UnityEditor;

using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor.Android
{
    internal class AndroidTemplatesUpgraderWindow : EditorWindow
    {
        /// <summary>
        /// Localized texts for the title and the message boxes; their .text is shown in labels or
        /// written to the console.
        /// </summary>
        private static readonly GUIContent k_WindowTitle = EditorGUIUtility.TrTextContent("Android Templates Upgrader");
        private static readonly GUIContent k_NoTemplatesMessage = EditorGUIUtility.TrTextContent("There are no templates available to be upgraded.");
        private static readonly GUIContent k_FileExistsMessage = EditorGUIUtility.TrTextContent("Upgraded file already exists and will be overriden.");
        private static readonly GUIContent k_ConvertFailedMessage = EditorGUIUtility.TrTextContent("Failed to convert file:");
        private static readonly GUIContent k_ScriptLocationMessage = EditorGUIUtility.TrTextContent("Android templates were upgraded to C# script:");
        private static readonly GUIContent k_QuotesWarning = EditorGUIUtility.TrTextContent("Strings in Gradle files will use double quotes.\nMore info in the console.");

        /// <summary>
        /// The generated script's location; the same combined path is checked for an existing file,
        /// moved to a backup and then written.
        /// </summary>
        private static readonly string s_CallbacksFileDir = Path.Combine("Assets", "Editor", "Android");
        private static readonly string s_CallbacksFileName = "ModifyProjectScript.cs";
        /// <summary>
        /// Loaded in InitWindow; the UXML must contain elements named upgradeButton and
        /// templatesList.
        /// </summary>
        private static readonly string s_UxmlResource = Path.Combine("UXML", "PlayerSettings", "Android", "TemplatesConverter.uxml");
        private static readonly string s_StyleSheetResource = Path.Combine("StyleSheets", "PlayerSettings", "Android", "TemplatesConverter.uss");

        /// <summary>
        /// USS class names used to find the label and checkmark inside each Toggle.
        /// </summary>
        private const string k_ToggleLabelQuery = "unity-toggle__label";
        private const string k_ToggleCheckmarkQuery = "unity-checkmark";
        /// <summary>
        /// Names given to the Label inside a message box to mark it as a plain message, a warning
        /// or an error.
        /// </summary>
        private const string k_MessageLabel = "messageLabel";
        private const string k_WarningLabel = "warningLabel";
        private const string k_ErrorLabel = "errorLabel";
        /// <summary>
        /// The width is fixed, but SetWindowSize recomputes the height, so the base height only
        /// applies when ShowWindow opens the window.
        /// </summary>
        private const float k_WindowWidth = 350f;
        private const float k_BaseWindowHeight = 200f;

        private VisualTreeAsset m_TemplateAsset = null;
        private VisualElement m_Root = null;
        private Button m_Button = null;

        private VisualElement m_ErrorBox;
        private VisualElement m_NoTemplatesWarning;
        private VisualElement m_FileExistsWarning;
        private VisualElement m_ConvertedQuotesWarning;
        private VisualElement m_ConversionSuccessfulMessage;

        /// <summary>
        /// The container for the toggles; it stays null until InitWindow builds the UI, and that
        /// null check keeps the UI from being built twice.
        /// </summary>
        private VisualElement m_TemplatesList = null;
        /// <summary>
        /// Boxes currently in the root; SetWindowSize adds 36 pixels of height for each one.
        /// </summary>
        private List<VisualElement> m_MessageBoxes = new List<VisualElement>();
        /// <summary>
        /// Warnings from the last conversion; ShowConversionLogs prints them to the console, and
        /// UpdateWindow clears them after showing them again.
        /// </summary>
        private List<string> m_Warnings = new List<string>();

        /// <summary>
        /// The templates currently shown, each owning its Toggle; entries whose Toggle is null are
        /// dropped in UpdateWindow.
        /// </summary>
        [SerializeField]
        private List<TemplateData> m_TemplateFiles = new List<TemplateData>();
        /// <summary>
        /// Set when a Gradle script template was converted, which adds the quotes warning;
        /// gradleTemplate.properties does not set it.
        /// </summary>
        [SerializeField]
        private bool m_ConvertedGradleFiles = false;
        /// <summary>
        /// Once true, UpdateWindow only re-shows the result, and UpdateButtonStatus leaves the
        /// button disabled; Reset sets it back to false.
        /// </summary>
        [SerializeField]
        private bool m_Converted = false;

        /// <summary>
        /// Labels are used to match entries between updates; UserPath is converted and later
        /// renamed to a backup; OriginalPath is passed to the converter with it.
        /// </summary>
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
            /// Not serialized; InitToggle recreates it, and Convert cannot be read until it exists.
            /// </summary>
            public Toggle Toggle;

            public bool Convert { get => Toggle.value; }

            public TemplateData(string label, string userPath, string originalPath)
            {
                Label = label;
                UserPath = userPath;
                OriginalPath = originalPath;
            }
        }

        /// <summary>
        /// GetWindow with true opens or focuses a utility window; min and max are set equal so the
        /// size is fixed until SetWindowSize changes both.
        /// </summary>
        internal static void ShowWindow()
        {
            var windowSize = new Vector2(k_WindowWidth, k_BaseWindowHeight);
            var win = GetWindow<AndroidTemplatesUpgraderWindow>(true);
            win.titleContent = k_WindowTitle;
            win.minSize = windowSize;
            win.maxSize = windowSize;
            win.Reset();
        }

        /// <summary>
        /// The null-conditional calls matter because this can run before InitWindow has created the
        /// list.
        /// </summary>
        private void Reset()
        {
            m_Converted = false;
            RemoveConversionSuccessfulMessage();

            m_TemplateFiles?.Clear();
            m_TemplatesList?.Clear();
        }

        /// <summary>
        /// Builds the UI only while m_TemplatesList is null. That happens on the first use after
        /// the window object is created or its fields are reset, and each entry then gets a fresh
        /// Toggle. Later calls only clear the three warnings and resize, leaving the syncing to
        /// UpdateWindow.
        /// </summary>
        private void InitWindow(List<TemplateData> enabledTemplates)
        {
            m_Root = rootVisualElement;
            if (m_TemplatesList == null)
            {
                m_Root.Clear();
                m_Root.AddStyleSheetPath(s_StyleSheetResource);

                // The passed list is kept by reference, so on this first build UpdateWindow
                // compares the list with itself and adds or removes nothing.
                m_TemplateFiles = enabledTemplates;
                m_TemplateAsset = (VisualTreeAsset)EditorGUIUtility.Load(s_UxmlResource);
                m_TemplateAsset.CloneTree(m_Root);
                m_Button = m_Root.Q<Button>("upgradeButton");
                // Subscribed once only, because this block does not run again while the list
                // exists.
                m_Button.clicked += ConvertTemplates;

                m_TemplatesList = m_Root.Q<VisualElement>("templatesList");
                for (int i = 0; i < m_TemplateFiles.Count; i++)
                {
                    InitToggle(m_TemplateFiles[i]);
                    m_TemplatesList.Add(m_TemplateFiles[i].Toggle);
                }
            }
            // Warnings are cleared here so that UpdateWindow re-adds only those that still apply.
            RemoveNoTemplatesWarning();
            RemoveFileExistsWarning();
            RemoveQuotesWarning();
            SetWindowSize();
        }

        /// <summary>
        /// A copy of the serialized list is passed, so the entries it already shows count as
        /// enabled and the sync keeps them.
        /// </summary>
        void OnEnable()
        {
            UpdateWindow(new List<TemplateData>(m_TemplateFiles));
        }

        /// <summary>
        /// After a conversion it re-shows the result and prints the stored warnings. Otherwise it
        /// clears the old error and merges enabledTemplates into the shown list by Label. It then
        /// drops entries that are no longer enabled and warns if none remain or if the output
        /// script already exists.
        /// </summary>
        internal void UpdateWindow(List<TemplateData> enabledTemplates)
        {
            InitWindow(enabledTemplates);

            if (m_Converted)
            {
                ShowConversionLogs(m_Warnings);
                m_Warnings.Clear();
            }
            else
            {
                EnableButton();
                // Clear error from previous conversion
                RemoveMessageBox(m_ErrorBox);

                // Is there a new template that hasn't been shown?
                for (int i = 0; i < enabledTemplates.Count; i++)
                {
                    // Matched by Label, so a template already shown keeps its Toggle and checked
                    // state. Example: shown [A, C] and enabled [A, B, C] gives B at i = 1,
                    // inserted at index 1 in the data and UI lists, giving [A, B, C].
                    if (m_TemplateFiles.Any(t => t.Label.Equals(enabledTemplates[i].Label)))
                        continue;

                    InitToggle(enabledTemplates[i]);

                    m_TemplateFiles.Insert(i, enabledTemplates[i]);
                    m_TemplatesList.Insert(i, enabledTemplates[i].Toggle);
                }

                // Remove templates that are no longer enabled
                foreach (var template in m_TemplateFiles)
                {
                    // Detaching and nulling the Toggle marks the entry; the list is filtered
                    // afterwards because it cannot change while being enumerated.
                    if (enabledTemplates.All(t => t.Label != template.Label))
                    {
                        if (template.Toggle == null)
                            continue;

                        template.Toggle.parent.Remove(template.Toggle);
                        template.Toggle = null;
                    }
                }
                m_TemplateFiles = m_TemplateFiles.Where(t => t.Toggle != null).ToList();

                // Show warnings about empty or already existing template upgrade script
                if (m_TemplateFiles.Count == 0)
                    ShowNoTemplatesWarning();
                else if (AssetDatabase.AssetPathExists(Path.Combine(s_CallbacksFileDir, s_CallbacksFileName)))
                    ShowFileExistsWarning();

                SetWindowSize();
            }
        }

        /// <summary>
        /// New toggles start checked, their label is widened so long names fit, and every change
        /// re-evaluates the upgrade button.
        /// </summary>
        private void InitToggle(TemplateData templateData)
        {
            // Templates initialized with all templates set to on
            templateData.Toggle = new Toggle(templateData.Label) { value = true };

            var label = templateData.Toggle.Q(null, k_ToggleLabelQuery);
            var check = templateData.Toggle.Q(null, k_ToggleCheckmarkQuery);

            // The style value is copied, changed and assigned back because style properties are
            // set as whole values.
            var labelMinWidth = label.style.minWidth;
            labelMinWidth.value = new Length(230f, LengthUnit.Pixel);
            label.style.minWidth = labelMinWidth;

            templateData.Toggle.RegisterValueChangedCallback((a) => UpdateButtonStatus());
        }

        /// <summary>
        /// Height is one line per template, plus 80 pixels, plus 36 per message box. Example: 3
        /// templates, one warning and an 18-pixel line give 3 × 18 + 80 + 36 = 170.
        /// </summary>
        private void SetWindowSize()
        {
            var minWindowSize = new Vector2(k_WindowWidth, m_TemplateFiles.Count * EditorGUIUtility.singleLineHeight + 80f + m_MessageBoxes.Count * 36);
            minSize = minWindowSize;
            maxSize = minWindowSize;
        }

        /// <summary>
        /// The button stays enabled while at least one toggle is checked, unless conversion has
        /// finished.
        /// </summary>
        private void UpdateButtonStatus()
        {
            if (m_Converted)
                return;

            if (m_TemplateFiles.Any(t => t.Convert))
                EnableButton();
            else
                DisableButton();
        }

        /// <summary>
        /// Replaces an earlier error, so only one error box is shown.
        /// </summary>
        private void ShowError(string message)
        {
            RemoveMessageBox(m_ErrorBox);
            m_ErrorBox = AddMessageBox(k_ErrorLabel, message);
        }

        /// <summary>
        /// The two warnings exclude each other; the button is disabled because there is nothing to
        /// convert.
        /// </summary>
        private void ShowNoTemplatesWarning()
        {
            RemoveFileExistsWarning();
            // A stored box is added again only after it was removed from m_MessageBoxes, which
            // prevents duplicates on repeated updates.
            if (m_NoTemplatesWarning == null || !m_MessageBoxes.Contains(m_NoTemplatesWarning))
                m_NoTemplatesWarning = AddMessageBox(k_WarningLabel, k_NoTemplatesMessage.text);
            DisableButton();
        }

        private void ShowFileExistsWarning()
        {
            if (m_FileExistsWarning == null || !m_MessageBoxes.Contains(m_FileExistsWarning))
                m_FileExistsWarning = AddMessageBox(k_WarningLabel, k_FileExistsMessage.text);
        }

        /// <summary>
        /// Empties the template data and toggles, swaps the warnings for the script path message,
        /// adds the quotes warning if Gradle scripts were converted, and disables the button.
        /// </summary>
        private void ShowConversionSuccessfulMessage()
        {
            m_Converted = true;
            m_TemplateFiles.Clear();
            m_TemplatesList.Clear();
            RemoveFileExistsWarning();
            RemoveNoTemplatesWarning();
            RemoveQuotesWarning();

            if (m_ConversionSuccessfulMessage == null || !m_MessageBoxes.Contains(m_ConversionSuccessfulMessage))
            {
                var callbackFileFullPath = Path.Combine(s_CallbacksFileDir, s_CallbacksFileName);
                m_ConversionSuccessfulMessage = AddMessageBox(k_MessageLabel, k_ScriptLocationMessage.text + "\n" + callbackFileFullPath);
            }
            if (m_ConvertedGradleFiles && (m_ConvertedQuotesWarning == null || !m_MessageBoxes.Contains(m_ConvertedQuotesWarning)))
                m_ConvertedQuotesWarning = AddMessageBox(k_WarningLabel, k_QuotesWarning.text ?? "");
            DisableButton();
        }

        /// <summary>
        /// Reached from ConvertTemplates and from UpdateWindow after a conversion; the console
        /// output comes from the list passed in.
        /// </summary>
        private void ShowConversionLogs(List<string> warnings)
        {
            ShowConversionSuccessfulMessage();

            foreach (var warning in warnings)
            {
                Debug.LogWarning(warning);
            }
        }

        private void RemoveNoTemplatesWarning() => RemoveMessageBox(m_NoTemplatesWarning);

        private void RemoveQuotesWarning() => RemoveMessageBox(m_ConvertedQuotesWarning);

        private void RemoveFileExistsWarning() => RemoveMessageBox(m_FileExistsWarning);

        private void RemoveConversionSuccessfulMessage() => RemoveMessageBox(m_ConversionSuccessfulMessage);

        /// <summary>
        /// Each new box is inserted directly after the templates list, so a newer box appears above
        /// older ones; m_Root must already be built.
        /// </summary>
        private VisualElement AddMessageBox(string label, string message)
        {
            var messageBox = CreateMessageBox();
            var messageLabel = AddLabel(label, messageBox);

            m_MessageBoxes.Add(messageBox);

            // Add it to the root since it needs to be located at the bottom
            m_Root.Insert(m_Root.IndexOf(m_TemplatesList) + 1, messageBox);
            messageLabel.text = message;
            messageBox.visible = true;
            SetWindowSize();

            return messageBox;
        }

        /// <summary>
        /// Does nothing for a box never created, or before the UI exists; after removal the Show
        /// methods create a fresh box.
        /// </summary>
        private void RemoveMessageBox(VisualElement messageBox)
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

        /// <summary>
        /// Needs m_Button found by InitWindow; halving the opacity makes the disabled state
        /// visible.
        /// </summary>
        private void DisableButton()
        {
            m_Button.SetEnabled(false);
            m_Button.style.opacity = 0.5f;
        }

        /// <summary>
        /// Returns quietly when called before the UI is built.
        /// </summary>
        private void EnableButton()
        {
            if (m_Button == null)
                return;
            m_Button.SetEnabled(true);
            m_Button.style.opacity = 1f;
        }

        private VisualElement CreateMessageBox()
        {
            var messageBox = new VisualElement();
            messageBox.name = "messageBox";
            return messageBox;
        }

        private Label AddLabel(string name, VisualElement parent)
        {
            var messageLabel = new Label();
            messageLabel.name = name;
            parent.Add(messageLabel);
            return messageLabel;
        }

        /// <summary>
        /// Disables the button at once and stops if nothing is checked. The conversion runs in
        /// EditorApplication.delayCall, after the current UI event.
        /// </summary>
        private void ConvertTemplates()
        {
            // Clear error from previous conversion
            RemoveMessageBox(m_ErrorBox);
            DisableButton();
            if (!m_TemplateFiles.Any(t => t.Convert))
                return;

            EditorApplication.delayCall += () =>
            {
                // The class name is chosen so it doesn't clash with existing
                // AndroidProjectFilesModifier types.
                var callbackFile = new AndroidCallbackFile(FindClassName());
                m_ConvertedGradleFiles = false;
                m_Warnings = new List<string>();
                // Set by each Gradle conversion to the warnings it gives.
                var warnings = new List<string>();

                foreach (var template in m_TemplateFiles)
                {
                    if (!template.Convert)
                        continue;

                    // The converter is chosen by the file name of UserPath; a checked template
                    // with any other name adds nothing.
                    var fileName = Path.GetFileName(template.UserPath);
                    try
                    {
                        switch (fileName)
                        {
                            case "AndroidManifest.xml":
                                callbackFile.AddContent(TemplateConverter.ConvertManifest("projectFiles.UnityLibraryManifest", template.OriginalPath, template.UserPath));
                                break;
                            case "LauncherManifest.xml":
                                callbackFile.AddContent(TemplateConverter.ConvertManifest("projectFiles.LauncherManifest", template.OriginalPath, template.UserPath));
                                break;
                            case "mainTemplate.gradle":
                                m_ConvertedGradleFiles = true;
                                callbackFile.AddContent(TemplateConverter.ConvertGradleFile("projectFiles.UnityLibraryBuildGradle", template.OriginalPath, template.UserPath, typeof(ModuleBuildGradleFile), out warnings));
                                break;
                            case "launcherTemplate.gradle":
                                m_ConvertedGradleFiles = true;
                                callbackFile.AddContent(TemplateConverter.ConvertGradleFile("projectFiles.LauncherBuildGradle", template.OriginalPath, template.UserPath, typeof(ModuleBuildGradleFile), out warnings));
                                break;
                            case "baseProjectTemplate.gradle":
                                m_ConvertedGradleFiles = true;
                                callbackFile.AddContent(TemplateConverter.ConvertGradleFile("projectFiles.ProjectLevelBuildGradle", template.OriginalPath, template.UserPath, typeof(ProjectLevelBuildGradleFile), out warnings));
                                break;
                            // The properties file does not set m_ConvertedGradleFiles, so
                            // converting it alone adds no quotes warning.
                            case "gradleTemplate.properties":
                                callbackFile.AddContent(TemplateConverter.ConvertGradleFile("projectFiles.GradleProperties", template.OriginalPath, template.UserPath, typeof(GradlePropertiesFile), out warnings));
                                break;
                            case "settingsTemplate.gradle":
                                m_ConvertedGradleFiles = true;
                                callbackFile.AddContent(TemplateConverter.ConvertGradleFile("projectFiles.GradleSettings", template.OriginalPath, template.UserPath, typeof(GradleSettingsFile), out warnings));
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure ends the run before the script is written or a template
                        // renamed; the button is re-enabled for a retry, and the error names the
                        // file.
                        EnableButton();
                        m_ConvertedGradleFiles = false;
                        var message = k_ConvertFailedMessage.text + " " + fileName;
                        ShowError(message);
                        Debug.Log(message);
                        Debug.LogException(e);
                        return;
                    }
                    m_Warnings.AddRange(warnings);
                    warnings = new List<string>();
                }

                // Built only after every checked template converted without an exception.
                var file = callbackFile.GetFile();
                var filePath = Path.Combine(s_CallbacksFileDir, s_CallbacksFileName);
                // An existing script is moved to a .BACKUP path before the new one is written.
                if (AssetDatabase.AssetPathExists(filePath))
                    AssetDatabase.MoveAsset(filePath, AssetDatabase.GenerateUniqueAssetPath(filePath + ".BACKUP"));
                // Creates the folder if it is missing; the file is written through the file system
                // and then imported so the asset database picks it up.
                Directory.CreateDirectory(s_CallbacksFileDir);
                File.WriteAllText(Path.GetFullPath(filePath), file);
                AssetDatabase.ImportAsset(filePath);

                // Only after the script is imported are the checked source templates passed to
                // DisableAssetByRenamingToBackup; unchecked ones are left as they are.
                foreach (var template in m_TemplateFiles)
                {
                    if (!template.Convert)
                        continue;

                    PlayerSettingsEditorExtension.DisableAssetByRenamingToBackup(template.UserPath);
                }

                if (m_ConvertedGradleFiles)
                    m_Warnings.Add("The upgrade process replaces single quotes with double quotes. Any string property in your Gradle template files that used single quotes to define values will use double quotes when exported to the Gradle project.");
                Debug.Log(k_ScriptLocationMessage.text + " " + filePath);

                ShowConversionLogs(m_Warnings);
            };
        }

        /// <summary>
        /// Tries ModifyProjectScript, then ModifyProjectScript1, 2 and so on, until no
        /// AndroidProjectFilesModifier subclass has that short name. Example: if the first two
        /// exist, the third try returns ModifyProjectScript2.
        /// </summary>
        private string FindClassName()
        {
            var takenNames = TypeCache.GetTypesDerivedFrom<AndroidProjectFilesModifier>().Select(t => t.Name);
            string className;
            int index = 0;
            do
            {
                className = "ModifyProjectScript" + (index == 0 ? string.Empty : index.ToString());
                index++;
            }
            while (takenNames.Contains(className));

            return className;
        }
    }
}
