/*
 * Draws the product name over a banner image by building a throwaway scene. An orthographic camera
 * views a plane textured with the source image, with a TextMesh showing the name. The camera
 * renders into a render texture, whose pixels are read back and written as a PNG the same size as
 * the source. NewSceneMode.Single replaces whatever scenes are open in the editor.
 */
using System.IO;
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

            var bytes = File.ReadAllBytes(srcPath);
            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the decoded
            // image.
            var tex = new Texture2D(2, 2);
            tex.LoadImage(bytes);
            var width = tex.width;
            var height = tex.height;
            // The render target and readback texture match the source size, so the output PNG has
            // the same dimensions.
            var rt = new RenderTexture(width, height, 32, RenderTextureFormat.ARGB32);
            var output = new Texture2D(width, height, TextureFormat.ARGB32, false);

            var goCam = new GameObject("Camera", typeof(Camera));
            var goText = new GameObject("Text", typeof(TextMesh));
            var goBg = GameObject.CreatePrimitive(PrimitiveType.Plane);
            goBg.name = "Background";

            var gos = new[] { goCam, goText, goBg };
            foreach (var go in gos) SceneManager.MoveGameObjectToScene(go, scene);

            var cam = goCam.GetComponent<Camera>();
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Color.green;
            cam.renderingPath = RenderingPath.Forward;
            cam.scene = scene;
            cam.targetTexture = rt;

            cam.orthographic = true;
            // Orthographic size is half the view height, so the camera sees 11.2 units vertically.
            cam.orthographicSize = (float)(11.2 * 0.5);

            goText.transform.position = new Vector3(-9f, -1f, 6f);
            var textMesh = goText.GetComponent<TextMesh>();
            textMesh.text = productName;
            textMesh.characterSize = 0.1f;
            textMesh.fontSize = 100;
            textMesh.fontStyle = FontStyle.Bold;

            var mat = new Material(Shader.Find("Unlit/Texture"));
            mat.mainTexture = tex;

            // The background plane sits 0.01 units past the near clip plane, directly in front of
            // the camera.
            var fac = cam.nearClipPlane + 0.01f;
            goBg.transform.position = cam.transform.position + cam.transform.forward * fac;
            goBg.transform.LookAt(cam.transform);
            // After LookAt, turning 90 degrees about x brings the plane's visible face toward the
            // camera.
            goBg.transform.Rotate(90f, 0f, 0f);
            // The built-in plane is 10 by 10 units, so this gives 20 by 11.5 units, enough to fill
            // the 11.2-unit-tall view.
            goBg.transform.localScale = new Vector3(2f, 0f, 1.15f);
            goBg.GetComponent<Renderer>().material = mat;

            cam.Render();

            // ReadPixels reads from the active render texture, so rt is made active for the read
            // and then cleared.
            RenderTexture.active = rt;
            output.ReadPixels(new Rect(0f, 0f, width, height), 0, 0, false);
            output.Apply();
            RenderTexture.active = null;

            File.WriteAllBytes(dstPath, output.EncodeToPNG());

            cam.targetTexture = null;
            foreach (var go in gos) UnityEngine.Object.DestroyImmediate(go);
            UnityEngine.Object.DestroyImmediate(mat);
            rt.Release();
            UnityEngine.Object.DestroyImmediate(rt);
            UnityEngine.Object.DestroyImmediate(output);
            UnityEngine.Object.DestroyImmediate(tex);
        }
    }
}
