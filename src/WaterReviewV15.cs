/*
 * Checks the wetland water object and the mud layer beside it, then writes the results to a JSON
 * report. It verifies the shader, the texture sizes and the mud texture on terrain layer 2. It
 * also checks the exact mesh counts and that the object has no collider and sits on the Ignore
 * Raycast layer. For every vertex it compares the baked depth in uv2.x with the depth taken from
 * the terrain, and checks that vertex alpha fades from transparent edges to opaque depths. It then
 * captures two drifting frames and two paused frames, averages the frame rate over 240 frames and
 * restores the camera and timeScale.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace SovereignStorm
{
    public static class WaterReviewV15
    {
        [System.Serializable] public sealed class Report
        {
            public bool shaderSupported, nativeWater, nativeMud, dampBankAssigned, meshBounded, noWaterCollider, edgeTransparent, hasShallows, deepOpaque, geometryMatchesDepth, textureDriftConfigured, stateRestored, frameBudget;
            public int vertexCount, shallowVertices;
            public float averageFps;
            public string note = "Art-driven water and static baked depth fade. Matching drift/pause captures need pixel and visual review. No simulation or new wave geometry.";
        }
        public static IEnumerator Run()
        {
            var terrain = Terrain.activeTerrain;
            // The lookup uses the exact object name. If the object is absent, the next line
            // throws.
            var water = GameObject.Find("Wetland water / depth-faded artwork V15");
            var renderer = water.GetComponent<MeshRenderer>(); var material = renderer.sharedMaterial;
            var mesh = water.GetComponent<MeshFilter>().sharedMesh;
            var report = new Report();
            var texture = material.GetTexture("_BaseMap");
            // The damp-bank texture is read from the third terrain layer.
            var mud = terrain.terrainData.terrainLayers[2].diffuseTexture;
            report.shaderSupported = material.shader && material.shader.isSupported && material.shader.name == "SovereignStorm/Art Water V15";
            report.nativeWater = texture && texture.width == 1254 && texture.height == 1254;
            report.nativeMud = mud && mud.width == 1254 && mud.height == 1254;
            report.dampBankAssigned = mud && mud.name == "Mud_v15";
            report.vertexCount = mesh.vertexCount;
            report.meshBounded = mesh.vertexCount == 37249 && mesh.triangles.Length == 221184;
            // Layer 2 is Unity's built-in Ignore Raycast layer.
            report.noWaterCollider = !water.GetComponent<Collider>() && water.layer == 2;
            // These flags start true and are ANDed per vertex, so a single failing vertex clears
            // them.
            report.edgeTransparent = true; report.deepOpaque = true; report.geometryMatchesDepth = true;
            var depths = mesh.uv2; var colours = mesh.colors; var vertices = mesh.vertices;
            int edgeVertices = 0;
            for (int i = 0; i < vertices.Length; i++)
            {
                // Depth is 0.55 minus the terrain height under the vertex. Terrain at 0.6 gives
                // −0.05, which counts as an edge and must be fully transparent; terrain at 0.1
                // gives 0.45, which must be opaque.
                float depth = .55f - terrain.SampleHeight(vertices[i]);
                // The baked depth in uv2.x must agree with this value to within 0.01.
                report.geometryMatchesDepth &= Mathf.Abs(depth - depths[i].x) < .01f;
                if (depth <= 0) { edgeVertices++; report.edgeTransparent &= colours[i].a < .001f; }
                if (depth > .4f) { report.deepOpaque &= colours[i].a > .99f; }
                // Alpha strictly between 0.05 and 0.95 counts as a shallow, partly transparent
                // vertex.
                if (colours[i].a > .05f && colours[i].a < .95f) report.shallowVertices++;
            }
            // More than 100 edge and 100 shallow vertices are required, so a mesh with no edge
            // vertices cannot pass the edge check by default.
            report.edgeTransparent &= edgeVertices > 100; report.hasShallows = report.shallowVertices > 100;
            // Drift needs the motion component, a _WaterTime property and a non-zero _Flow vector.
            report.textureDriftConfigured = water.GetComponent<ArtWaterMotion>() && material.HasProperty("_WaterTime") && material.GetVector("_Flow").sqrMagnitude > 0;
            var camera = Camera.main; var control = camera.GetComponent<RtsCamera>();
            bool enabled = control.enabled; var position = camera.transform.position; var rotation = camera.transform.rotation; float scale = Time.timeScale;
            string dir = Application.dataPath + "/../QA/water-v15"; Directory.CreateDirectory(dir);
            try
            {
                control.enabled = false;
                var centre = new Vector3(65f, 0, 35f); centre.y = terrain.SampleHeight(centre) + 0.1f;
                var view = Quaternion.Euler(48, 35, 0);
                // The camera is set 18 units back along the view direction, twice the surface
                // review's distance, so more of the water fits in the frame.
                camera.transform.SetPositionAndRotation(centre - view * Vector3.forward * 18f, view);
                yield return new WaitForSecondsRealtime(.5f); yield return new WaitForEndOfFrame();
                // The two flow frames are 2 real seconds apart, so texture drift can be compared
                // between them.
                ScreenCapture.CaptureScreenshot(dir + "/flow-a.png"); yield return new WaitForSecondsRealtime(2f); yield return new WaitForEndOfFrame();
                ScreenCapture.CaptureScreenshot(dir + "/flow-b.png");
                // Real-time waits still advance when timeScale is 0, so the paused pair is
                // captured 0.6 s apart with game time stopped.
                Time.timeScale = 0; yield return new WaitForSecondsRealtime(.2f); yield return new WaitForEndOfFrame();
                ScreenCapture.CaptureScreenshot(dir + "/paused-a.png"); yield return new WaitForSecondsRealtime(.6f); yield return new WaitForEndOfFrame();
                // timeScale is restored before the frame count, so the measurement runs at normal
                // speed.
                ScreenCapture.CaptureScreenshot(dir + "/paused-b.png"); Time.timeScale = scale;
                float start = Time.realtimeSinceStartup; for (int i = 0; i < 240; i++) yield return null;
                // FPS is 240 frames divided by the elapsed real seconds; 45 or more passes.
                report.averageFps = 240 / (Time.realtimeSinceStartup - start); report.frameBudget = report.averageFps >= 45;
            }
            finally
            {
                // This restores timeScale and the camera even if the body throws.
                Time.timeScale = scale;
                camera.transform.SetPositionAndRotation(position, rotation); control.enabled = enabled;
            }
            report.stateRestored = Mathf.Abs(Time.timeScale - scale) < .001f && control.enabled == enabled && Vector3.Distance(camera.transform.position, position) < .001f && Quaternion.Angle(camera.transform.rotation, rotation) < .001f;
            // Each run overwrites the previous results.json.
            File.WriteAllText(dir + "/results.json", JsonUtility.ToJson(report, true));
        }
    }
}
