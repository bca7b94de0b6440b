/*
 * Adds Android-only controls to texture import settings: a warning for certain compressed formats
 * and a popup that sets the ETC2 fallback override for all edited textures. The default settings
 * are drawn first, and the extra controls go below them.
 */
using UnityEditor.Modules;
using UnityEngine;
using UnityEditor;

namespace UnityEditor.Android
{
    internal class AndroidTextureImportSettingsExtension : DefaultTextureImportSettingsExtension
    {
        private readonly GUIContent overrideETC2Fallback = EditorGUIUtility.TrTextContent("Override ETC2 fallback");
        private readonly GUIContent[] overrideETC2FallbackOptions = new GUIContent[] { EditorGUIUtility.TrTextContent("Use build settings"), EditorGUIUtility.TrTextContent("32-bit"), EditorGUIUtility.TrTextContent("16-bit"), EditorGUIUtility.TrTextContent("32-bit (half resolution)") };

        readonly string astchdrWarning = L10n.Tr("ASTC HDR formats are supported only on GPUs with GL_KHR_texture_compression_astc_hdr.\n" +
            "At runtime on unsupported devices, depending on the presence of an alpha channel, Unity decompresses the texture to RGB9E5 or half precision floating-point RGBA.");

        public override void ShowImportSettings(BaseTextureImportPlatformSettings baseEditor)
        {
            base.ShowImportSettings(baseEditor);

            // The format enum is compared as an integer; the ASTC HDR formats from 4x4 through 12x12
            // show the HDR warning.
            var format = (int)baseEditor.model.platformTextureSettings.format;
            if ((int)TextureImporterFormat.ASTC_HDR_4x4 <= format && format <= (int)TextureImporterFormat.ASTC_HDR_12x12)
                EditorGUILayout.HelpBox(astchdrWarning, MessageType.Warning);

            // ETC2 fallback override.
            {
                Rect fallbackRect = EditorGUILayout.GetControlRect(true, 18f, EditorStyles.popup);

                GUIContent label = overrideETC2Fallback;
                // Begin and EndProperty wrap the popup only when a serialized property exists, so
                // the label reflects its override and multi-edit state.
                if (baseEditor.model.androidETC2FallbackOverrideProperty != null)
                {
                    label = EditorGUI.BeginProperty(fallbackRect, label, baseEditor.model.androidETC2FallbackOverrideProperty);
                }

                EditorGUI.BeginChangeCheck();
                // A stored value missing from kAndroidETC2FallbackOverrideValues gives -1, which
                // is shown as index 0.
                int currentValue = System.Array.IndexOf(TextureImportPlatformSettings.kAndroidETC2FallbackOverrideValues, (int)baseEditor.model.platformTextureSettings.androidETC2FallbackOverride);
                int index = currentValue < 0 ? 0 : currentValue; // If -1 is returned, use build settings.
                index = EditorGUI.IntPopup(fallbackRect, label, index, overrideETC2FallbackOptions, TextureImportPlatformSettings.kAndroidETC2FallbackOverrideValues);
                // Also writes when the shown index differs from the stored one. Example: an
                // unknown stored value gives -1, index 0 differs, and the first option is written.
                if (EditorGUI.EndChangeCheck() || index != currentValue)
                {
                    var value = (AndroidETC2FallbackOverride)TextureImportPlatformSettings.kAndroidETC2FallbackOverrideValues[index];
                    baseEditor.model.SetAndroidETC2FallbackOverrideForAll(value);
                }

                if (baseEditor.model.androidETC2FallbackOverrideProperty != null)
                {
                    EditorGUI.EndProperty();
                }
            }
        }
    }
}
