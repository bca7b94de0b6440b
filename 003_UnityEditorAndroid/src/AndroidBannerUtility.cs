/*
 * Produces a banner by rendering the source image onto a plane in a fresh empty scene, which
 * replaces the open scenes because the mode is Single. A bold TextMesh with the product name is
 * drawn over it. An orthographic camera renders into an ARGB32 render texture, whose pixels are
 * read back and saved as a PNG the same size as the source image.
 */
using System.IO;

using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEditor.Android
{
    internal class AndroidBannerUtility
    {
        internal static void ImprintProductName(string srcPath, string dstPath, string productName)
        {
            var scene = EditorSceneManager.NewScene(NewSceneSetup.EmptyScene, NewSceneMode.Single);

            var data = File.ReadAllBytes(srcPath);
            // The 2x2 size is temporary; LoadImage resizes the texture to the decoded image, so w
            // and h come from the file.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(data);

            var w = texture.width;
            var h = texture.height;

            const RenderTextureFormat kFormat = RenderTextureFormat.ARGB32;
            const TextureFormat kTextureFmt = TextureFormat.ARGB32;
            const int kDepthBufferBits = 32;

            var rt = new RenderTexture(w, h, kDepthBufferBits, kFormat);
            var renderedTexture = new Texture2D(w, h, kTextureFmt, false);

            var c = new GameObject("Camera", typeof(Camera));
            var t = new GameObject("Text", typeof(TextMesh));
            var bg = GameObject.CreatePrimitive(PrimitiveType.Plane);
            bg.name = "Background";

            // move all objects to the temporary scene
            foreach (var go in new[] { c, t, bg })
                SceneManager.MoveGameObjectToScene(go, scene);

            // setup camera
            var cam = c.GetComponent<Camera>();
            cam.clearFlags = CameraClearFlags.Color;
            // The green clear colour shows only where the background plane does not cover the
            // view.
            cam.backgroundColor = Color.green;
            cam.renderingPath = RenderingPath.Forward;
            cam.scene = scene;
            cam.targetTexture = rt;
            cam.orthographic = true;
            // An orthographic size of 5.6 gives a view 11.2 units tall.
            cam.orthographicSize = 5.6f;

            // setup text
            t.transform.position = new Vector3(-9f, -1f, 6f);
            var text = t.GetComponent<TextMesh>();
            text.text = productName;
            text.characterSize = 0.1f;  // constant, determines pixels per text
            text.fontSize = 100;        // constant, same as above but don't touch
            text.fontStyle = FontStyle.Bold;

            // setup background
            var mat = new Material(Shader.Find("Unlit/Texture"));
            mat.mainTexture = texture;
            var nearClip = cam.nearClipPlane + 0.01f;
            // The plane sits just past the near clip plane, so it is drawn behind the text yet not
            // clipped.
            bg.transform.position = cam.transform.position + cam.transform.forward * nearClip;
            bg.transform.LookAt(cam.transform);
            // A Unity plane's face points along its local up axis, so it is tilted 90 degrees
            // after LookAt to face the camera.
            bg.transform.Rotate(90, 0, 0);
            // A plane is 10 units across, so this scale makes it 20 by 11.5 units, which covers
            // the 11.2-unit view height.
            bg.transform.localScale = new Vector3(2, 0, 1.15f);
            bg.GetComponent<Renderer>().material = mat;

            // render to texture and save it
            cam.Render();
            // ReadPixels copies from the active render texture, so rt is made active for the read
            // and reset afterwards.
            RenderTexture.active = rt;
            renderedTexture.ReadPixels(new Rect(0, 0, w, h), 0, 0, false);
            renderedTexture.Apply();
            RenderTexture.active = null;

            File.WriteAllBytes(dstPath, renderedTexture.EncodeToPNG());

            cam.targetTexture = null;
            rt.Release();
            Object.DestroyImmediate(rt);
            Object.DestroyImmediate(renderedTexture);
            Object.DestroyImmediate(texture);
            Object.DestroyImmediate(mat);
        }
    }
}
