/*
 * Extends the default Android texture import panel with two additions after the base settings. It
 * shows a warning when the chosen format lies in the ASTC HDR range. It also draws a popup for the
 * ETC2 fallback override, bound to the serialized property, and writes the chosen value through
 * the model to every platform setting it manages.
 */
using System;
using UnityEditor.Modules;
using UnityEngine;

namespace UnityEditor.Android
{
    internal class AndroidTextureImportSettingsExtension : DefaultTextureImportSettingsExtension
    {
        private readonly GUIContent overrideETC2Fallback = EditorGUIUtility.TrTextContent("Override ETC2 fallback");
        /// <summary>
        /// The labels pair by position with kAndroidETC2FallbackOverrideValues in the popup, so
        /// both must keep the same order and length.
        /// </summary>
        private readonly GUIContent[] overrideETC2FallbackOptions =
        {
            EditorGUIUtility.TrTextContent("Use build settings"),
            EditorGUIUtility.TrTextContent("32-bit"),
            EditorGUIUtility.TrTextContent("16-bit"),
            EditorGUIUtility.TrTextContent("32-bit (half resolution)")
        };

        // ASTC / RGB9E5

        private readonly string astchdrWarning = L10n.Tr("ASTC HDR formats are supported only on GPUs with GL_KHR_texture_compression_astc_hdr.\n" +
            "At runtime on unsupported devices, depending on the presence of an alpha channel, Unity decompresses the texture to RGB9E5 or half precision floating-point RGBA.");

        public override void ShowImportSettings(BaseTextureImportPlatformSettings baseEditor)
        {
            base.ShowImportSettings(baseEditor);

            // Relies on the ASTC HDR formats having contiguous enum values from 4x4 to 12x12, so
            // every block size in between also triggers the warning.
            if ((int)baseEditor.model.platformTextureSettings.format >= (int)TextureImporterFormat.ASTC_HDR_4x4 &&
                (int)baseEditor.model.platformTextureSettings.format <= (int)TextureImporterFormat.ASTC_HDR_12x12)
                EditorGUILayout.HelpBox(astchdrWarning, MessageType.Warning);

            Rect rect = EditorGUILayout.GetControlRect(true, 18f, EditorStyles.popup);
            // Wraps the control so the label reflects the property's override or mixed-value
            // state; it is closed by EndProperty at the end of the method.
            GUIContent content = EditorGUI.BeginProperty(rect, overrideETC2Fallback, baseEditor.model.androidETC2FallbackOverrideProperty);
            EditorGUI.BeginChangeCheck();
            // Finds the stored override in the value table; a value that is not in the table gives
            // -1.
            int setIndex = Array.IndexOf(TextureImportPlatformSettings.kAndroidETC2FallbackOverrideValues, (int)baseEditor.model.platformTextureSettings.androidETC2FallbackOverride);
            int index = setIndex;
            // An unknown stored value falls back to the first option so the popup always has a
            // valid selection.
            if (index < 0)
                index = 0;

            index = EditorGUI.IntPopup(rect, content, index, overrideETC2FallbackOptions, TextureImportPlatformSettings.kAndroidETC2FallbackOverrideValues);
            // Also writes when the stored value was not found, because setIndex -1 never equals an
            // index of 0 or more; an unrecognised stored value is therefore replaced with a table
            // entry.
            if (EditorGUI.EndChangeCheck() || index != setIndex)
            {
                baseEditor.model.SetAndroidETC2FallbackOverrideForAll((AndroidETC2FallbackOverride)TextureImportPlatformSettings.kAndroidETC2FallbackOverrideValues[index]);
            }
            EditorGUI.EndProperty();
        }
    }
}
