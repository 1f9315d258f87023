/*
 * Runs an automated check pass over the loaded mission and writes the findings to a QA folder as
 * results.json, alongside screenshots. It first honours a "-mission" argument by switching scenes.
 * It then checks the briefing pause, deploy, structure setup, opponent setup and a real unit
 * route. For missions 1 and 2 it also places units directly to test the objective logic. It reads
 * and drives the CampaignFlow and BattleSession on the same object, and it must run as a coroutine
 * because each step waits on game or real time.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace SovereignStorm {
    public sealed class CampaignChecks : MonoBehaviour {
        /// <summary>
        /// Every result the pass records; JsonUtility serialises these public fields as they stand.
        /// Flags that a mission does not exercise are set to true rather than left false.
        /// </summary>
        [System.Serializable] public sealed class Report {
            public int mission;
            public bool structureIntegrityReady, protectedArchiveSafe, opponentConfigured;
            public bool structuresAreMeshes, sceneMatches, briefingPauses, deployResumes, routeComplete,
                routeTraversed, objectiveBlocksPrematureVictory, contestedBlocksProgress, objectiveWins,
                progressionMonotonic;
            public float distance, elapsed; public string note;
            /// <summary>
            /// Starts true so that each Place result can be AND-ed in; a single failed placement
            /// clears it.
            /// </summary>
            public bool fixturePlacementsValid = true;
        }

        public IEnumerator Run() {
            BattleSession session = GetComponent<BattleSession>(); CampaignFlow flow = GetComponent<CampaignFlow>();
            // The loop stops one short of the end because the flag needs a following value. A
            // failed int.TryParse sets wanted to 0, so "-mission abc" selects mission 0.
            string[] args = System.Environment.GetCommandLineArgs(); int wanted = flow.mission;
            for (int i = 0; i < args.Length - 1; i++) if (args[i] == "-mission") int.TryParse(args[i + 1], out wanted);
            // Switching scenes ends this run, and CampaignFlow.Start in the new scene starts Run
            // again while "-campaign-qa" is still on the command line.
            if (wanted != flow.mission) { flow.LoadMission(wanted); yield break; }
            yield return new WaitForSeconds(1f);
            Report report = new Report { mission = flow.mission,
                sceneMatches = SceneManager.GetActiveScene().name == CampaignFlow.Scenes[flow.mission],
                note = "Real unit route traversal plus assisted objective-state fixtures; not a full manual campaign playthrough." };
            string dir = Application.dataPath + "/../QA/campaign-" + flow.mission;
            Directory.CreateDirectory(dir);
            flow.OpenBriefing(); ScreenCapture.CaptureScreenshot(dir + "/briefing.png");
            float at = Time.time; yield return new WaitForSecondsRealtime(0.2f);
            // A working pause freezes scaled time, so Time.time must barely move across 0.2 s of
            // real time.
            report.briefingPauses = session.Paused && Mathf.Abs(Time.time - at) < 0.01f;
            flow.Deploy(); report.deployResumes = !session.Paused && Time.timeScale == 1f;
            ScreenCapture.CaptureScreenshot(dir + "/terrain-overview.png");
            yield return new WaitForSecondsRealtime(0.25f);
            session.Pause(); yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(dir + "/field-guide.png");
            yield return new WaitForEndOfFrame(); session.Pause();
            MissionStructure[] structures = Object.FindObjectsByType<MissionStructure>(FindObjectsSortMode.None);
            // Needs at least three structures. Each must have a mesh of more than 100 vertices,
            // renderer bounds taller than 1 and a footprint wider than 6 on x or z.
            report.structuresAreMeshes = structures.Length >= 3 && structures.All(x => x.GetComponentInChildren<MeshFilter>() && x.GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount > 100 && x.GetComponentInChildren<Renderer>().bounds.size.y > 1f && Mathf.Max(x.GetComponentInChildren<Renderer>().bounds.size.x, x.GetComponentInChildren<Renderer>().bounds.size.z) > 6f);
            // Needs at least five structures, each with health in (0, maxHealth] and a carving
            // NavMeshObstacle.
            report.structureIntegrityReady = structures.Length >= 5 && structures.All(s => s.health > 0 && s.health <= s.maxHealth && s.GetComponent<NavMeshObstacle>() && s.GetComponent<NavMeshObstacle>().carving);
            // Only mission 1 is tested here. Some relay must be marked protected and attackable by
            // neither side.
            report.protectedArchiveSafe = flow.mission != 1 || structures.Any(s => s.role.Contains("relay") && s.ObjectiveProtected && !s.CanBeAttackedBy(true) && !s.CanBeAttackedBy(false));
            EnemyDirector opposition = GetComponent<EnemyDirector>();
            // The director must exist, must not be active for this run and must have exactly two
            // prefabs, and the enemy side must own both a depot and a reactor.
            report.opponentConfigured = opposition && !opposition.ActiveForRun && opposition.prefabs.Length == 2 &&
                structures.Any(s => !s.PlayerOwned && s.role.Contains("depot")) &&
                structures.Any(s => !s.PlayerOwned && s.role.Contains("reactor"));
            // Stops all combat so the route test measures movement only.
            foreach (RtsUnit unit in RtsUnit.Active) { unit.AutoEngage = false; unit.Stop(); }
            if (System.Array.IndexOf(args, "-landmark-review") >= 0) yield return EnvironmentReviewV27.Run();
            if (flow.mission == 2 && System.Array.IndexOf(args, "-surface-review") >= 0) yield return SurfaceReviewV13.Run();
            if (flow.mission == 2 && System.Array.IndexOf(args, "-shoreline-review") >= 0) yield return ShorelineReviewV14.Run();
            if (flow.mission == 2 && System.Array.IndexOf(args, "-water-review") >= 0) yield return WaterReviewV15.Run();
            // First throws if there is no player-controlled non-vehicle unit, so each tested scene
            // needs one.
            RtsUnit walker = RtsUnit.Active.First(x => x.playerControlled && !x.vehicle);
            Vector3 start = walker.transform.position;
            Vector3 destination = flow.mission == 0 ? new Vector3(48, 4, 68) : flow.Objective;
            // Any fixed y is replaced by the terrain height at that point.
            destination.y = Terrain.activeTerrain.SampleHeight(destination);
            report.routeComplete = walker.MoveTo(destination, false);
            // Waits up to 32 s of game time, or until the walker has no destination left.
            float until = Time.time + 32f; while (Time.time < until && walker.HasDestination) yield return null;
            report.distance = Vector3.Distance(start, walker.transform.position);
            // Success means ending within 2 units of the target on the horizontal plane; height
            // differences are ignored.
            report.routeTraversed = Vector3.ProjectOnPlane(walker.transform.position - destination, Vector3.up).magnitude < 2f;
            if (flow.mission > 0) {
                report.objectiveBlocksPrematureVictory = !session.Finished;
                RtsUnit[] enemies = RtsUnit.Active.Where(u => !u.playerControlled).ToArray();
                RtsUnit[] allies = RtsUnit.Active.Where(u => u.playerControlled).ToArray();
                // Allies go on a 3-wide grid with 3-unit spacing centred on the objective. For
                // example, i=0 lands at (-3,0,-3), i=4 at the centre and i=5 at (3,0,0). The
                // non-short-circuit &= still places every unit after a failure.
                for (int i = 0; i < allies.Length; i++) report.fixturePlacementsValid &= Place(allies[i], flow.Objective + new Vector3((i % 3 - 1) * 3, 0, (i / 3 - 1) * 3));
                // One enemy placed in the zone makes it contested, and indexing [0] requires at
                // least one enemy.
                report.fixturePlacementsValid &= Place(enemies[0], flow.Objective);
                float progress = flow.ObjectiveSeconds; yield return new WaitForSeconds(1f);
                // While contested, progress may grow by at most 0.1 s across the one-second wait.
                report.contestedBlocksProgress = !session.Finished && flow.Contested && flow.ObjectiveSeconds <= progress + 0.1f;
                // Enemies move to a 2-wide grid that starts at (80,0,18), which clears the zone.
                // For example, i=3 goes to (83,0,21).
                for (int i = 0; i < enemies.Length; i++) report.fixturePlacementsValid &= Place(enemies[i], new Vector3(80 + (i % 2) * 3, 0, 18 + (i / 2) * 3));
                // Allows the required hold time plus a 2 s margin of game time.
                float end = Time.time + flow.RequiredSeconds + 2f;
                while (Time.time < end && !session.Finished) yield return null;
                report.objectiveWins = session.Finished && flow.Won(enemies.Length);
            } else {
                // Mission 0 has no objective zone, so only the "not finished yet" check applies.
                report.objectiveBlocksPrematureVictory = !session.Finished; report.contestedBlocksProgress = true; report.objectiveWins = true;
            }
            // Checks that unlocking rises by one per completion, never falls and stops at mission
            // 2.
            report.progressionMonotonic = CampaignFlow.NextUnlocked(0, 0) == 1 && CampaignFlow.NextUnlocked(1, 0) == 1 && CampaignFlow.NextUnlocked(1, 1) == 2 && CampaignFlow.NextUnlocked(2, 2) == 2;
            Camera.main.GetComponent<RtsCamera>().SetView(flow.mission == 0 ? new Vector3(48, 0, 68) : flow.Objective, 24f);
            // Records the real time since application start, not the length of this pass.
            yield return new WaitForSecondsRealtime(0.3f); report.elapsed = Time.realtimeSinceStartup;
            File.WriteAllText(dir + "/results.json", JsonUtility.ToJson(report, true));
            ScreenCapture.CaptureScreenshot(dir + "/objective-result.png"); yield return new WaitForSeconds(1f);
            // Mission 0 also captures every structure from two sides. The built-in RtsCamera is
            // disabled so it cannot override the manual placement.
            if (flow.mission == 0) {
                Camera camera = Camera.main; camera.GetComponent<RtsCamera>().enabled = false;
                foreach (MissionStructure structure in structures) {
                    for (int angle = 0; angle < 2; angle++) {
                        // Angle 0 sits 8 to the right and angle 1 sits 8 to the left, both 7 up
                        // and 9 back, looking at a point 1.5 above the base.
                        camera.transform.position = structure.transform.position + new Vector3(angle == 0 ? 8 : -8, 7, -9);
                        camera.transform.LookAt(structure.transform.position + Vector3.up * 1.5f);
                        yield return new WaitForSecondsRealtime(0.2f);
                        ScreenCapture.CaptureScreenshot(dir + "/structure-" + (structure.PlayerOwned ? "friendly" : "enemy") + "-" + structure.role + "-" + angle + ".png");
                        yield return new WaitForSecondsRealtime(0.2f);
                    }
                }
            }
            Application.Quit();
        }
        /// <summary>
        /// Drops the unit at the terrain height of the point and snaps it to the NavMesh within 5
        /// units. The &amp;&amp; skips Warp when no NavMesh point is found, and false is returned
        /// if either step fails.
        /// </summary>
        private bool Place(RtsUnit unit, Vector3 point) {
            unit.Stop();
            point.y = Terrain.activeTerrain.SampleHeight(point);
            return unit.TrySample(point, 5f, out NavMeshHit hit) && unit.Agent.Warp(hit.position);
        }
    }
}
