/*
 * Audits the first terrain layer of the active terrain and writes the findings to a JSON report.
 * It checks the layer's colour and normal textures for size, mip levels and combined memory, and
 * checks its smoothness. From three fixed viewpoints it captures a pair of screenshots, one with
 * the normal map switched off and one at the layer's own strength. It then averages the frame rate
 * over 240 idle frames. The camera, its controller and the normal scale are put back, and the
 * heightmap is compared with a snapshot taken before the captures. Run is a coroutine, so it must
 * be started with StartCoroutine.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;

namespace SovereignStorm
{
    public static class SurfaceReviewV13
    {
        /// <summary>
        /// Results are serialized by JsonUtility, which writes each public field, including the
        /// fixed note.
        /// </summary>
        [System.Serializable] public sealed class Report
        {
            public bool scanAssigned, nativeColour, nativeNormal, mipChains, boundedTextureMemory, matteRoughness, heightPreserved, settingsRestored, steadyFrameBudget;
            public long colourBytes, normalBytes;
            public float averageFps, normalScale;
            public string note = "Controlled wetland material review, three matching normal-on/off views and240 idle frames. Not displacement, terrain redesign, large-army benchmark or final environment approval.";
        }

        public static IEnumerator Run()
        {
            // Output goes to a QA folder beside the Assets folder; CreateDirectory does nothing if
            // the folder already exists.
            string dir = Application.dataPath + "/../QA/surface-v13"; Directory.CreateDirectory(dir);
            var report = new Report();
            var terrain = Terrain.activeTerrain; var layer = terrain.terrainData.terrainLayers[0];
            var colour = layer.diffuseTexture; var normal = layer.normalMapTexture;
            // Unity's object bool conversion treats a missing or destroyed texture as false, so
            // any absent map fails the check instead of throwing.
            report.scanAssigned = colour && normal && colour.name == "Color" && normal.name == "NormalGL";
            report.nativeColour = colour && colour.width == 4096 && colour.height == 4096; report.nativeNormal = normal && normal.width == 4096 && normal.height == 4096;
            report.mipChains = colour && normal && colour.mipmapCount >= 12 && normal.mipmapCount >= 12;
            // A missing texture adds 0 bytes.
            report.colourBytes = colour ? Profiler.GetRuntimeMemorySizeLong(colour) : 0; report.normalBytes = normal ? Profiler.GetRuntimeMemorySizeLong(normal) : 0;
            // The combined size must be above zero and under 64 MiB (67,108,864 bytes), so an
            // unmeasured pair of textures cannot pass.
            report.boundedTextureMemory = report.colourBytes + report.normalBytes > 0 && report.colourBytes + report.normalBytes < 64L * 1024 * 1024;
            report.matteRoughness = layer.smoothnessSource == TerrainLayerSmoothnessSource.Constant && Mathf.Abs(layer.smoothness - 0.18f) < 0.001f;
            // The whole heightmap is snapshotted before any change, so heightPreserved can later
            // compare every sample.
            var heights = terrain.terrainData.GetHeights(0, 0, terrain.terrainData.heightmapResolution, terrain.terrainData.heightmapResolution);
            var camera = Camera.main; var control = camera.GetComponent<RtsCamera>();
            // Controller state, camera pose and normal scale are saved here so the finally block
            // can put them back.
            bool enabled = control.enabled; var oldPosition = camera.transform.position; var oldRotation = camera.transform.rotation; float strength = layer.normalScale;
            report.normalScale = strength;
            try
            {
                // Disabling RtsCamera keeps it from moving the camera between the scripted
                // placements.
                control.enabled = false;
                Vector3[] centres = { new Vector3(31f, 0, 24f), new Vector3(65f, 0, 35f), new Vector3(35f, 0, 79f) };
                for (int i = 0; i < centres.Length; i++)
                {
                    var point = centres[i]; point.y = terrain.SampleHeight(point) + 0.1f;
                    var rotation = Quaternion.Euler(48, 35, 0);
                    // The camera sits 9 units back along a 48° pitch, 35° yaw view direction, so
                    // each centre, raised 0.1 above the ground, lands in the middle of the frame.
                    camera.transform.SetPositionAndRotation(point - rotation * Vector3.forward * 9f, rotation);
                    // Flush pushes the layer change to the terrain renderer. The real-time wait
                    // works regardless of timeScale, and the end-of-frame wait lets the flat
                    // shading render before the capture.
                    layer.normalScale = 0; terrain.Flush(); yield return new WaitForSecondsRealtime(0.2f); yield return new WaitForEndOfFrame();
                    // The extra end-of-frame wait lets the capture finish before the normal scale
                    // is changed again.
                    ScreenCapture.CaptureScreenshot(dir + "/view-" + i + "-flat.png"); yield return new WaitForEndOfFrame();
                    layer.normalScale = strength; terrain.Flush(); yield return new WaitForSecondsRealtime(0.2f); yield return new WaitForEndOfFrame();
                    ScreenCapture.CaptureScreenshot(dir + "/view-" + i + "-normal.png"); yield return new WaitForEndOfFrame();
                }
                float start = Time.realtimeSinceStartup;
                for (int i = 0; i < 240; i++) yield return null;
                // Average FPS is 240 frames divided by the elapsed real seconds, so 4 s gives 60.
                // The 0.001 floor prevents a division by zero.
                report.averageFps = 240 / Mathf.Max(.001f, Time.realtimeSinceStartup - start);
                report.steadyFrameBudget = report.averageFps >= 45;
            }
            finally
            {
                // This runs even if the body throws, so the terrain and camera never stay in their
                // test state.
                layer.normalScale = strength; terrain.Flush();
                camera.transform.SetPositionAndRotation(oldPosition, oldRotation); control.enabled = enabled;
            }
            report.settingsRestored = Mathf.Abs(layer.normalScale - strength) < 0.0001f && control.enabled == enabled && Vector3.Distance(camera.transform.position, oldPosition) < .001f && Quaternion.Angle(camera.transform.rotation, oldRotation) < .001f;
            var after = terrain.terrainData.GetHeights(0, 0, terrain.terrainData.heightmapResolution, terrain.terrainData.heightmapResolution);
            report.heightPreserved = true;
            // Every sample must match exactly; any single change makes heightPreserved false.
            for (int z = 0; z < heights.GetLength(0); z++) for (int x = 0; x < heights.GetLength(1); x++) report.heightPreserved &= heights[z, x] == after[z, x];
            // Each run overwrites the previous results.json.
            File.WriteAllText(dir + "/results.json", JsonUtility.ToJson(report, true));
        }
    }
}
