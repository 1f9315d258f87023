/*
 * Two coroutines drive scripted checks of a running battle, then write JSON results and
 * screenshots to a QA folder one level above the data path and quit the application. EnemyChecks
 * halts every unit and parks the player's units in a grid. It then steps the EnemyDirector through
 * a pause, production, a power outage and its restoration, an army cap, loss of the depot, a raid
 * and the end of the battle, and records each outcome in an EnemyReport. GripChecks makes one unit
 * per side fire at a stationary target and samples its hand and wrist offsets from the weapon each
 * frame. It then makes the unit run and compares twist bones with the "Weapon" animator layer at
 * full and at zero weight. Each check depends on the waits before it, so the order of steps and
 * their durations matter.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace SovereignStorm
{
    public sealed partial class BattleSession : MonoBehaviour
    {
        // Verifies the enemy front: economy, power, production, army cap and raids.
        IEnumerator EnemyChecks()
        {
            // Waits 1.5 s of scaled time before changing the scene, so the measurements start from
            // a battle that is already running.
            yield return new WaitForSeconds(1.5f);
            var director = GetComponent<EnemyDirector>();
            var report = new EnemyReport();
            // The "/../" segment places the QA folder beside the data folder;
            // Directory.CreateDirectory does nothing when the folder already exists.
            var qa = Application.dataPath + "/../QA/enemy-v11";
            Directory.CreateDirectory(qa);
            // Turning off AutoEngage and stopping every unit keeps combat from changing health,
            // credits or orders during the checks.
            foreach (var u in RtsUnit.Active) { u.AutoEngage = false; u.Stop(); }
            var slot = 0;
            // The x term increments slot before z reads it: the first unit goes to (10,0,8), the
            // sixth to (30,0,12) and the seventh to (10,0,12).
            foreach (var u in RtsUnit.Active.Where(u => u.playerControlled))
                PlaceForTest(u, new Vector3(10 + slot++ % 6 * 4, 0, 8 + slot / 6 * 4));
            // First throws if no enemy structure has "depot" in its role; right is then any other
            // enemy structure, and later steps cut power through its Complete flag.
            var left = MissionStructure.Active.First(s => !s.PlayerOwned && s.role.Contains("depot"));
            var right = MissionStructure.Active.First(s => !s.PlayerOwned && s != left);
            // Stored so the camera can frame the depot's site after the depot is destroyed.
            var beforePosition = left.transform.position;
            // Requires exactly two enemy structures, with both of the chosen bases alive.
            report.separateEnemyBases = MissionStructure.Active.Count(s => !s.PlayerOwned) == 2 && left.Alive && right.Alive;
            // Unity's bool conversion makes a missing director fail the check, and All(p => p)
            // rejects null or destroyed prefab entries.
            report.logisticsConfigured = director && director.ActiveForRun && director.Online && director.prefabs.Length == 2 && director.prefabs.All(p => p);
            report.structureMaterialsValid = MissionStructure.Active.All(s => s.material && s.material.GetColor("_EmissionColor").maxColorComponent > 0 && s.material.renderQueue == (int)RenderQueue.AlphaTest);
            var block = new MaterialPropertyBlock();
            foreach (var renderer in right.GetComponentsInChildren<Renderer>())
                for (var index = 0; index < renderer.sharedMaterials.Length; index++)
                {
                    // Reads the per-slot property block, so the colours checked are the
                    // per-renderer overrides and not only the shared material values.
                    renderer.GetPropertyBlock(block, index);
                    var emission = block.GetColor("_EmissionColor");
                    report.materialDiagnostics += renderer.sharedMaterials[index].name + ":" +
                        string.Join(",", renderer.sharedMaterials[index].shaderKeywords) + " baseEmission=" +
                        renderer.sharedMaterials[index].GetColor("_EmissionColor") + " block=" + emission + "; ";
                    var color = block.GetColor("_BaseColor");
                    // The result is OR-accumulated, so one matching slot is enough: base colour
                    // (0.8, 0.1, 0.2) passes because 0.8 > 0.6 and 0.8 > 0.5.
                    report.enemyTeamReadable |= color.r > color.b * 3f && color.r > 0.5f;
                }
            var clock = director.Clock;
            var credits = director.Credits;
            Pause();
            // A realtime wait lasts 0.35 s whatever Time.timeScale is, so the director's clock and
            // credits can be compared across the paused interval.
            yield return new WaitForSecondsRealtime(0.35f);
            report.pauseClockDrift = Mathf.Abs(director.Clock - clock);
            // Requires unchanged enemy credits and a clock drift below 0.0001 s.
            report.pauseFreezesAI = director.Credits == credits && report.pauseClockDrift < 0.0001f;
            Pause();
            var startingCredits = Credits;
            var originals = new System.Collections.Generic.HashSet<RtsUnit>(RtsUnit.Active);
            var deadline = Time.time + 23;
            while (Time.time < deadline && !director.Training) yield return null;
            // Checks the enemy ledger: with 300 initial credits, 40 income, 180 spent and 0
            // refunded, Credits must be 160. The player's credits must not have dropped.
            report.productionUsesOwnCredits = director.Training && director.Spent == 180 &&
                director.Credits == director.initialCredits + director.IncomeEarned - director.Spent + director.Refunded &&
                Credits >= startingCredits;
            // Clearing Complete on the second structure must take the director offline.
            right.Complete = false;
            credits = director.Credits;
            var progress = director.TrainingProgress;
            var spawnedBeforeOutage = director.Spawned;
            yield return new WaitForSeconds(6.1f);
            // After 6.1 s offline, credits and spawn count must be unchanged and training progress
            // within 0.001 of its earlier value.
            report.powerOutageHoldsProduction = !director.Online && director.Credits == credits && director.Spawned == spawnedBeforeOutage &&
                Mathf.Abs(director.TrainingProgress - progress) < 0.001f;
            right.Complete = true;
            deadline = Time.time + 5;
            while (Time.time < deadline && director.Spawned == spawnedBeforeOutage) yield return null;
            report.powerRestoresTraining = director.Spawned == spawnedBeforeOutage + 1;
            yield return new WaitForSeconds(0.3f);

            var rigUnit = RtsUnit.Active.FirstOrDefault(u => !u.playerControlled);
            // A null rigUnit fails through the bool conversion; the unit also needs an animator
            // controller and a skinned mesh with a mesh assigned.
            report.deployedEnemyRig = rigUnit && !rigUnit.playerControlled && rigUnit.animator &&
                rigUnit.animator.runtimeAnimatorController && rigUnit.GetComponentsInChildren<SkinnedMeshRenderer>().Any(r => r.sharedMesh);
            var capacity = director.maximumArmy;
            // Setting the cap to the current army count should block any new training.
            director.maximumArmy = director.ArmyCount;
            var count = director.Spawned;
            var spent = director.Spent;
            yield return new WaitForSeconds(9);
            // Over 9 s, spawn count and spending must stay unchanged and no training may start.
            report.armyCapRespected = director.Spawned == count && director.Spent == spent && !director.Training;
            // Restores the original cap so training can resume for the depot-loss check.
            director.maximumArmy = capacity;
            deadline = Time.time + 4;
            while (Time.time < deadline && !director.Training) yield return null;
            // Holds the refund total, not the credit balance, and serves as the baseline for the
            // refund comparison.
            var creditsBeforeLoss = director.Refunded;
            var wasTraining = director.Training;
            // Destroys the enemy depot while a unit is in training. The refund must grow by at
            // least 180.
            left.ReceiveDamage(100000);
            yield return new WaitForSeconds(0.3f);
            report.factoryLossRefundsQueue = wasTraining && !director.Training && director.Refunded >= creditsBeforeLoss + 180;
            count = director.Spawned;
            credits = director.Credits;
            yield return new WaitForSeconds(6);
            // Six seconds after the depot falls, the director must be offline, earn zero per tick,
            // stay idle and keep credits and spawn count unchanged.
            report.factoryLossStopsIncomeAndTraining = !director.Online && director.IncomePerTick == 0 && !director.Training &&
                director.Spawned == count && director.Credits == credits;
            var camera = Camera.main;
            // RtsCamera is disabled before the camera is placed by hand for the screenshots.
            camera.GetComponent<RtsCamera>().enabled = false;
            var battlefieldView = Quaternion.Euler(42, 35, 0);
            // Places the camera 22 units back along a view pitched 42° down, aimed 1 unit above
            // the depot's old position.
            camera.transform.SetPositionAndRotation(beforePosition + Vector3.up * 1f - battlefieldView * Vector3.forward * 22f, battlefieldView);
            ScreenCapture.CaptureScreenshot(qa + "/factory-destroyed.png");
            // CaptureScreenshot writes the image at the end of the frame, so this yield lets the
            // capture finish before the camera moves again.
            yield return null;
            deadline = Time.time + 45;
            while (Time.time < deadline && director.RaidsIssued == 0) yield return null;
            yield return new WaitForSeconds(0.03f);
            report.raiders = director.LastRaid.Count;
            // Every unit in the last raid must be in attack-move; an empty raid fails through the
            // raiders > 0 check.
            report.raidsUseAttackMove = director.RaidsIssued > 0 && report.raiders > 0 && director.LastRaid.All(u => u.CurrentOrder == RtsUnit.OrderMode.AttackMove);
            // Counts enemy units that are not part of the last raid.
            report.retainedDefenders = RtsUnit.Active.Count(u => !u.playerControlled && !director.LastRaid.Contains(u));
            // At least two enemy units that the raid left behind must still be standing to
            // defend.
            report.defendersRemain = report.retainedDefenders >= 2;
            // Raids must not have put any player unit into attack-move.
            report.playerOrdersUntouched = RtsUnit.Active.Where(u => u.playerControlled).All(u => u.CurrentOrder != RtsUnit.OrderMode.AttackMove);
            // The alert clip must exist and last between 0.1 and 4 seconds.
            report.alertAssigned = director.raidAlert && director.raidAlert.length > 0.1f && director.raidAlert.length < 4;
            report.alertPlayed = director.AlertPlaying;
            if (director.LastRaid.Count > 0)
            {
                var center = Vector3.zero;
                foreach (var attacker in director.LastRaid) center += attacker.transform.position;
                // The count guard above keeps this average from dividing by zero; the camera then
                // frames the raid's centre from 24 units away.
                center /= director.LastRaid.Count;
                camera.transform.SetPositionAndRotation(center + Vector3.up - battlefieldView * Vector3.forward * 24f, battlefieldView);
            }
            ScreenCapture.CaptureScreenshot(qa + "/raid-in-game.png");
            yield return new WaitForSeconds(0.2f);
            // Iterates over a ToArray snapshot, so changes to RtsUnit.Active while units die
            // cannot affect the loop.
            foreach (var unit in RtsUnit.Active.Where(u => u.playerControlled).ToArray()) unit.ReceiveDamage(100000);
            yield return new WaitForSeconds(0.2f);
            var issued = director.RaidsIssued;
            var counted = director.Spawned;
            yield return new WaitForSeconds(0.5f);
            // Once the player's side is wiped out, the session must be Finished and the director
            // Halted, with no new raids or spawns over the next 0.5 s.
            report.outcomeStopsAI = Finished && director.Halted && !director.Training && director.RaidsIssued == issued && director.Spawned == counted;
            report.spawned = director.Spawned;
            report.enemyCredits = director.Credits;
            report.earned = director.IncomeEarned;
            report.spent = director.Spent;
            report.refunded = director.Refunded;
            // Pretty-printed JsonUtility output of the report's serialised fields.
            File.WriteAllText(qa + "/results.json", JsonUtility.ToJson(report, true));
            yield return new WaitForSeconds(0.4f);
            // Application.Quit has no effect in the Editor, so there the session keeps running.
            Application.Quit();
        }

        // Confirms that the visible hands remain on the visible weapon while firing, and that the
        // weapon layer leaves the running pose untouched.
        IEnumerator GripChecks()
        {
            yield return new WaitForSeconds(1);
            foreach (var u in RtsUnit.Active) { u.AutoEngage = false; u.Stop(); }
            var report = new GripReport();
            var qa = Application.dataPath + "/../QA/grip-v10";
            Directory.CreateDirectory(qa);
            // Runs the whole grip sequence twice, first for a player-controlled unit and then for
            // an enemy unit, adding one GripRow each time.
            foreach (var friendly in new[] { true, false })
            {
                var unit = RtsUnit.Active.First(u => u.playerControlled == friendly);
                // Both First calls throw if either side has no units.
                var target = RtsUnit.Active.First(t => t.playerControlled != unit.playerControlled);
                var nearby = 0;
                foreach (var u in RtsUnit.Active.Where(x => x != unit && x != target))
                    PlaceForTest(u, new Vector3(10 + nearby++ % 6 * 4, 0, 8 + nearby / 6 * 5));
                // The shooter stands 7 units south of its target, away from the parked grid.
                PlaceForTest(unit, new Vector3(40, 0, 25));
                PlaceForTest(target, new Vector3(40, 0, 32));
                // The large health pool keeps the target alive through the 3.5 s firing window.
                target.health = 10000;
                unit.visualRoot.rotation = Quaternion.identity;
                var transforms = unit.visualRoot.GetComponentsInChildren<Transform>();
                // The weapon is the first transform whose name starts with "Launcher" and contains
                // no space.
                var weapon = transforms.First(t => !t.name.Contains(" ") && t.name.StartsWith("Launcher"));
                var arm = transforms.First(t => t.name == "Shoulder_Arm_R");
                var gripHands = new[]
                {
                    transforms.First(t => t.name.StartsWith("Def_Hand")),
                    transforms.First(t => t.name.StartsWith("Def_Palm"))
                };
                unit.Attack(target);
                yield return new WaitForSeconds(0.5f);
                // Waiting for the end of the frame means the bone transforms already include that
                // frame's animation before the reference offsets are taken.
                yield return new WaitForEndOfFrame();
                // Reference offsets: each hand's position in the weapon's local space and its
                // rotation relative to the weapon.
                var localGrip = gripHands.Select(hand => weapon.InverseTransformPoint(hand.position)).ToArray();
                var relativeWrists = gripHands.Select(hand => Quaternion.Inverse(weapon.rotation) * hand.rotation).ToArray();
                var shoulder = arm.localRotation;
                var shotsAtMeasurement = unit.ShotsFired;
                var row = new GripRow { faction = friendly ? "usa" : "russia" };
                var view = Camera.main;
                view.GetComponent<RtsCamera>().enabled = false;
                // A low view close to the weapon shows the wrist-to-launcher connections without
                // disturbing the pose being measured.
                var weaponView = Quaternion.Euler(20, 145, 0);
                view.transform.SetPositionAndRotation(unit.transform.position + Vector3.up * 1.25f - weaponView * Vector3.forward * 2.8f, weaponView);
                // Starting at -1 lets the first qualifying frame count as a new shot, and the
                // first angle, 145°, matches the starting view.
                var registeredShot = -1;
                var screenshotView = 0;
                var screenshotAngles = new[] { 145f, 80f, -80f, -35f };
                var deadline = Time.time + 3.5f;
                while (Time.time < deadline)
                {
                    yield return new WaitForEndOfFrame();
                    row.samples++;
                    for (var hand = 0; hand < 2; hand++)
                    {
                        // Drift is the distance between the hand and where its recorded local
                        // offset lies on the weapon now, kept as the maximum over both hands and
                        // all frames.
                        row.maximumGripDrift = Mathf.Max(row.maximumGripDrift, Vector3.Distance(gripHands[hand].position, weapon.TransformPoint(localGrip[hand])));
                        row.maximumWristRotationDrift = Mathf.Max(row.maximumWristRotationDrift, Quaternion.Angle(Quaternion.Inverse(weapon.rotation) * gripHands[hand].rotation, relativeWrists[hand]));
                    }
                    var movement = Quaternion.Angle(shoulder, arm.localRotation);
                    row.shoulderPeak = Mathf.Max(row.shoulderPeak, movement);
                    // Captures at most four screenshots, each needing shoulder movement over 0.4°
                    // and a different shot count from the last capture; the camera then yaws to
                    // 80°, -80° and -35° in turn.
                    if (movement > 0.4f && unit.ShotsFired != registeredShot && screenshotView < screenshotAngles.Length)
                    {
                        ScreenCapture.CaptureScreenshot(qa + "/" + row.faction + "-recoil-view-" + screenshotView + ".png");
                        registeredShot = unit.ShotsFired;
                        if (++screenshotView < screenshotAngles.Length)
                        {
                            weaponView = Quaternion.Euler(20, screenshotAngles[screenshotView], 0);
                            view.transform.SetPositionAndRotation(unit.transform.position + Vector3.up * 1.25f - weaponView * Vector3.forward * 2.8f, weaponView);
                        }
                    }
                }
                row.shots = unit.ShotsFired - shotsAtMeasurement;
                row.actualShots = row.shots >= 3;
                // More than 100 samples over 3.5 s needs an average above roughly 28.6 frames per
                // second; grip drift must stay under 0.0015 units.
                row.handsStayAttached = row.samples > 100 && row.maximumGripDrift < 0.0015f;
                row.wristsStayOriented = row.maximumWristRotationDrift < 0.25f;
                // The shoulder must move between 0.2° and 1° at its peak: enough to show recoil
                // without pulling the arm away.
                row.shoulderResponds = row.shoulderPeak > 0.2f && row.shoulderPeak < 1f;
                unit.Stop();
                yield return new WaitForSeconds(0.6f);
                // Sends the unit 21 units north so that, after 2.5 s, its base layer should be in
                // the "Run" state.
                unit.MoveTo(new Vector3(40, 0, 46), false);
                yield return new WaitForSeconds(2.5f);
                yield return new WaitForEndOfFrame();
                var running = unit.animator.GetCurrentAnimatorStateInfo(0).IsName("Run");
                var channelled = transforms.Where(transform => (transform.name.StartsWith("Calf_") && transform.name.Contains("Twist")) ||
                    transform.name == "Arm_Twist_R").ToArray();
                var weaponLayer = unit.animator.GetLayerIndex("Weapon");
                // Update(0) re-evaluates the pose without advancing time, so both poses come from
                // the same moment of the run.
                unit.animator.Update(0);
                var jogPositions = channelled.Select(transform => transform.localPosition).ToArray();
                var jogRotations = channelled.Select(transform => transform.localRotation).ToArray();
                unit.animator.SetLayerWeight(weaponLayer, 0);
                unit.animator.Update(0);
                for (var index = 0; index < channelled.Length; index++)
                {
                    // The local offset is converted to world units through the parent, so the
                    // 0.0002 threshold below is in scene units.
                    row.neutralPositionDifference = Mathf.Max(row.neutralPositionDifference, channelled[index].parent.TransformVector(channelled[index].localPosition - jogPositions[index]).magnitude);
                    row.neutralRotationDifference = Mathf.Max(row.neutralRotationDifference, Quaternion.Angle(channelled[index].localRotation, jogRotations[index]));
                }
                // Weight 1 is restored and the pose re-evaluated before the screenshot and the
                // next side.
                unit.animator.SetLayerWeight(weaponLayer, 1);
                unit.animator.Update(0);
                row.neutralLayerPreservesJog = running && row.neutralPositionDifference < 0.0002f && row.neutralRotationDifference < 0.08f;
                ScreenCapture.CaptureScreenshot(qa + "/" + row.faction + "-resume-jog.png");
                yield return null;
                unit.Stop();
                report.units.Add(row);
            }
            // Only this check requires exactly two rows; All returns true for an empty list, so
            // the other flags rely on both loops having run.
            report.bothFactions = report.units.Count == 2 && report.units.All(u => u.actualShots);
            report.allGripsFollow = report.units.All(u => u.handsStayAttached);
            report.allWristsFollow = report.units.All(u => u.wristsStayOriented);
            report.shouldersRespond = report.units.All(u => u.shoulderResponds);
            report.locomotionUnaffected = report.units.All(u => u.neutralLayerPreservesJog);
            File.WriteAllText(qa + "/results.json", JsonUtility.ToJson(report, true));
            yield return new WaitForSeconds(0.3f);
            Application.Quit();
        }
    }
}
