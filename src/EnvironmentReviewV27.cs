/*
 * Runs as a coroutine that checks every EnvironmentLandmark in the scene and writes a JSON report
 * and screenshots to a per-mission folder beside the Assets directory. Most flags start true and
 * are cleared by any landmark failing a collider, LOD, material, NavMesh or construction check. It
 * then tests a detour around one landmark with a player infantry unit, frames each landmark with
 * the camera, samples frame rate, and restores unit and camera before writing.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace SovereignStorm
{
    public static class EnvironmentReviewV27
    {
        [System.Serializable] class Report
        {
            public bool twelveAuthoredLandmarks, twoDistinctSources, native4kMaterials;
            public bool collidersPresent, lodLevelsBounded, geometryBounded, navExcludesCentres, placementRejectsScenery;
            public bool detourComplete, unitTraversesDetour, settingsRestored, frameBudget;
            public int landmarks;
            public long allLodTriangles;
            public float averageFps;
            public string note = "Twelve fixed scan landmarks; actual collider/nav/placement and assisted unit detour checks. Not full biome dressing, every approach/LOD transition, speaker or large-army acceptance.";
        }

        public static IEnumerator Run()
        {
            var markers = Object.FindObjectsByType<EnvironmentLandmark>(FindObjectsSortMode.None).OrderBy(x => x.name).ToArray();
            var r = new Report
            {
                landmarks = markers.Length,
                twelveAuthoredLandmarks = markers.Length == 12,
                twoDistinctSources = markers.Select(x => x.sourceAsset).Distinct().Count() == 2,
                native4kMaterials = true, collidersPresent = true, lodLevelsBounded = true, navExcludesCentres = true, placementRejectsScenery = true
            };
            string dir = Application.dataPath + "/../QA/landmarks-v27-" + BattleSession.Instance.campaign.mission;
            Directory.CreateDirectory(dir);
            foreach (EnvironmentLandmark marker in markers)
            {
                r.collidersPresent &= marker.body && marker.body.enabled && !marker.body.isTrigger && marker.body.sharedMesh;
                var levels = marker.detail.GetLODs();
                r.lodLevelsBounded &= levels.Length >= 1 && levels.Length <= 3;
                foreach (LOD level in levels)
                foreach (Renderer renderer in level.renderers)
                {
                    Mesh mesh = renderer.GetComponent<MeshFilter>().sharedMesh;
                    // Counts triangles as index count divided by three per submesh, added for
                    // every renderer in every LOD level.
                    for (int i = 0; i < mesh.subMeshCount; i++) r.allLodTriangles += mesh.GetIndexCount(i) / 3;
                    // Every material must use a supported shader with both _BaseMap and _BumpMap
                    // textures 4096 pixels wide; a missing texture fails the pattern match.
                    foreach (Material material in renderer.sharedMaterials)
                        r.native4kMaterials &= material.shader.isSupported && material.GetTexture("_BaseMap") is { width: 4096 } && material.GetTexture("_BumpMap") is { width: 4096 };
                }
                Vector3 point = marker.body.bounds.center;
                point.y = Terrain.activeTerrain.SampleHeight(point);
                // A landmark passes only if no NavMesh lies within 0.25 of its collider centre at
                // terrain height, and the base refuses a construction at that point.
                r.navExcludesCentres &= !NavMesh.SamplePosition(point, out _, .25f, NavMesh.AllAreas);
                r.placementRejectsScenery &= !BattleSession.Instance.Base.CanConstruct(1, point, out _);
            }
            r.geometryBounded = r.allLodTriangles > 10000 && r.allLodTriangles < 1600000;
            var hero = markers.First(x => x.sourceAsset == "boulder_01");
            // Endpoints sit 3 units beyond the boulder_01 landmark's collider on each side along
            // x, so a straight line between them would cross it.
            Vector3 center = hero.body.bounds.center, span = Vector3.right * (hero.body.bounds.extents.x + 3);
            Vector3 a = center - span, b = center + span;
            a.y = Terrain.activeTerrain.SampleHeight(a);
            b.y = Terrain.activeTerrain.SampleHeight(b);
            NavMeshPath path = new();
            bool ends = NavMesh.SamplePosition(a, out NavMeshHit left, 2, NavMesh.AllAreas) && NavMesh.SamplePosition(b, out _, 2, NavMesh.AllAreas);
            NavMesh.SamplePosition(b, out NavMeshHit right, 2, NavMesh.AllAreas);
            // At least three corners means the path bends at least once instead of running
            // straight through.
            r.detourComplete = ends && NavMesh.CalculatePath(left.position, right.position, NavMesh.AllAreas, path) && path.status == NavMeshPathStatus.PathComplete && path.corners.Length >= 3;
            RtsUnit unit = RtsUnit.Active.First(x => x.playerControlled && !x.vehicle);
            Vector3 oldPosition = unit.transform.position;
            bool warped = ends && unit.Agent.Warp(left.position);
            bool move = warped && unit.MoveTo(right.position, false);
            // Waits up to 12 real seconds for the unit to lose its destination, then passes if it
            // ended within 1 unit of the far end horizontally.
            float until = Time.realtimeSinceStartup + 12;
            while (Time.realtimeSinceStartup < until && unit.HasDestination) yield return null;
            r.unitTraversesDetour = move && Vector3.ProjectOnPlane(unit.transform.position - right.position, Vector3.up).magnitude < 1;
            unit.Stop();
            unit.Agent.Warp(oldPosition);

            Camera camera = Camera.main;
            RtsCamera control = camera.GetComponent<RtsCamera>();
            Vector3 focus = control.focus; float distance = control.distance; bool enabled = control.enabled;
            for (int i = 0; i < markers.Length; i++)
            {
                // The controller is disabled so it does not override the placed view; distance is
                // 2.8 times the bounds diagonal clamped to 4–16, so a diagonal of 3 gives 8.4.
                control.enabled = false;
                Bounds landmark = markers[i].body.bounds;
                Quaternion look = Quaternion.Euler(42, i == 1 ? 125 : 35, 0);
                camera.transform.SetPositionAndRotation(landmark.center - look * Vector3.forward * Mathf.Clamp(landmark.size.magnitude * 2.8f, 4, 16), look);
                yield return new WaitForSecondsRealtime(.25f);
                ScreenCapture.CaptureScreenshot(dir + "/landmark-" + i + ".png");
                yield return new WaitForSecondsRealtime(.15f);
            }
            control.enabled = true;
            control.SetView(new Vector3(48, 0, 38), 32);
            yield return new WaitForSecondsRealtime(.3f);
            ScreenCapture.CaptureScreenshot(dir + "/overview.png");
            float start = Time.realtimeSinceStartup;
            for (int i = 0; i < 120; i++) yield return null;
            // Average frame rate over 120 frames, with elapsed time floored at 1 ms to avoid
            // dividing by zero; 35 or more passes.
            r.averageFps = 120 / Mathf.Max(.001f, Time.realtimeSinceStartup - start);
            r.frameBudget = r.averageFps >= 35;
            control.SetView(focus, distance);
            control.enabled = enabled;
            // Passes when the unit is back within 0.1 units horizontally and the controller's
            // enabled state matches what it was.
            r.settingsRestored = Vector3.ProjectOnPlane(unit.transform.position - oldPosition, Vector3.up).magnitude < .1f && control.enabled == enabled;
            File.WriteAllText(dir + "/results.json", JsonUtility.ToJson(r, true));
        }
    }
}
