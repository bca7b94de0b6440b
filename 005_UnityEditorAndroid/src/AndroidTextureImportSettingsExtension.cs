/*
 * Adds two Android items to the default texture import platform settings: a warning when an ASTC
 * HDR format is chosen, and a popup that overrides the ETC2 fallback for every selected texture.
 */
using System;
using UnityEditor.Modules;

namespace UnityEditor.Android
{
    using UnityEngine;

    internal class AndroidTextureImportSettingsExtension : DefaultTextureImportSettingsExtension
    {
        private readonly GUIContent overrideETC2Fallback = EditorGUIUtility.TrTextContent("Override ETC2 fallback");
        private readonly GUIContent[] overrideETC2FallbackOptions = new GUIContent[]
        {
            EditorGUIUtility.TrTextContent("Use build settings"),
            EditorGUIUtility.TrTextContent("32-bit"),
            EditorGUIUtility.TrTextContent("16-bit"),
            EditorGUIUtility.TrTextContent("32-bit (half resolution)"),
        };

        private readonly string astchdrWarning = L10n.Tr("ASTC HDR formats are supported only on GPUs with GL_KHR_texture_compression_astc_hdr." +
            "\nAt runtime on unsupported devices, depending on the presence of an alpha channel, Unity decompresses the texture to RGB9E5 or half precision floating-point RGBA.");

        public AndroidTextureImportSettingsExtension()
        {
        }

        public override void ShowImportSettings(BaseTextureImportPlatformSettings baseEditor)
        {
            base.ShowImportSettings(baseEditor);

            var format = (int)baseEditor.model.platformTextureSettings.format;
            // The check compares the format's integer value against both ends of a range, so it
            // works only because the ASTC HDR formats are contiguous in the enum.
            if ((int)TextureImporterFormat.ASTC_HDR_4x4 <= format && format <= (int)TextureImporterFormat.ASTC_HDR_12x12)
                EditorGUILayout.HelpBox(astchdrWarning, MessageType.Warning);

            Rect controlRect = EditorGUILayout.GetControlRect(true, 18f, EditorStyles.popup, new GUILayoutOption[0]);
            // BeginProperty and EndProperty must stay paired, so the property's override and
            // multi-edit state is drawn on this control.
            GUIContent content = EditorGUI.BeginProperty(controlRect, overrideETC2Fallback, baseEditor.model.androidETC2FallbackOverrideProperty);

            EditorGUI.BeginChangeCheck();

            // If the stored value is not one of the allowed values, index is -1 and the popup
            // shows the first option.
            int index = Array.IndexOf(TextureImportPlatformSettings.kAndroidETC2FallbackOverrideValues, (int)baseEditor.model.platformTextureSettings.androidETC2FallbackOverride);
            var selected = index;
            if (selected < 0)
            {
                selected = 0;
            }

            selected = EditorGUI.IntPopup(controlRect, content, selected, overrideETC2FallbackOptions, TextureImportPlatformSettings.kAndroidETC2FallbackOverrideValues);

            // When index was -1, selected differs from it, so the first allowed value is written
            // back even without any user change.
            if (EditorGUI.EndChangeCheck() || selected != index)
            {
                baseEditor.model.SetAndroidETC2FallbackOverrideForAll(
                    (AndroidETC2FallbackOverride)TextureImportPlatformSettings.kAndroidETC2FallbackOverrideValues[selected]);
            }

            EditorGUI.EndProperty();
        }
    }
}
