/*
 * Two scripted QA coroutines stop every unit's auto-engagement, place units at fixed spots, issue
 * commands, sample results over timed waits, then write pass flags as JSON under a QA folder
 * beside the data path and quit the application. RecoilChecks runs four passes (friendly and
 * enemy, rifle and tank) and measures the weapon transform's world-space displacement from its
 * idle local position. It compares the kicks it sees with the shots fired. StructureChecks runs
 * one fixed sequence covering structure damage, rejected attacks, repair charging and pausing,
 * destruction, construction and navmesh footprints. The steps share units, credits and structure
 * health, so each one depends on the state the earlier steps leave behind.
 */
using System.Linq;
using System.IO;
using UnityEngine;
namespace SovereignStorm
{
    public sealed partial class BattleSession : MonoBehaviour
    {
        System.Collections.IEnumerator RecoilChecks()
        {
            yield return new WaitForSeconds(1f);
            // Without this, idle units could fire on their own and add shots or kicks to the
            // counts.
            foreach (var stray in RtsUnit.Active) { stray.AutoEngage = false; stray.Stop(); }
            var report = new RecoilReport();
            var directory = Application.dataPath + "/../QA/recoil-v9"; Directory.CreateDirectory(directory);
            foreach (var friendly in new[] { true, false })
                foreach (var tank in new[] { false, true })
                {
                    // First throws if the scene lacks a unit with this side and type.
                    var u = RtsUnit.Active.First(unit => unit.playerControlled == friendly && unit.vehicle == tank);
                    var target = RtsUnit.Active.First(unit => unit.playerControlled != friendly);
                    // Bystanders fill a six-column grid 4 m apart, and file % 6 reads the value
                    // before ++file. For example, the first bystander lands at (10, 0, 8), while
                    // the sixth has file 5, so x = 30, and file becomes 6, so z = 13.
                    int file = 0; foreach (var bystander in RtsUnit.Active.Where(unit => unit != u && unit != target)) PlaceForTest(bystander, new Vector3(10 + file % 6 * 4, 0, 8 + (++file) / 6 * 5));
                    // The large health keeps the target alive for the full 4.3 s firing window.
                    target.health = 10000f;
                    // The shooter stands 7 m south of the target with its visual facing reset.
                    PlaceForTest(u, new Vector3(40, 0, 25)); PlaceForTest(target, new Vector3(40, 0, 32)); u.visualRoot.rotation = Quaternion.identity; u.Stop(); target.Stop();
                    yield return new WaitForSeconds(1f);
                    var weapon = u.visualRoot.GetComponentsInChildren<Transform>().First(t => t.name == (tank ? "Turret" : "WeaponMount"));
                    // The idle local position is the baseline for every drift sample below.
                    var rest = weapon.localPosition;
                    // layerAssigned is true only when the animator has a layer named "Weapon".
                    var row = new RecoilUnitReport { unit = u.name, layerAssigned = u.animator.GetLayerIndex("Weapon") >= 0 };
                    // lastShot starts at -100, so a kick before any shot gives a huge onset delay
                    // and fails eachShotRecoil.
                    float health = target.health; int before = u.ShotsFired, expected = before; bool previous = false; float lastShot = -100f; int expectedShots = 0;
                    // The block only scopes the camera variables. RtsCamera is
                    // disabled so it does not move the camera back.
                    { var camera = Camera.main; camera.GetComponent<RtsCamera>().enabled = false; var rotation = Quaternion.Euler(30, 55, 0); camera.transform.SetPositionAndRotation(u.transform.position + Vector3.up * (tank ? 1f : 1.2f) - rotation * Vector3.forward * (tank ? 6f : 3.5f), rotation); }
                    // The image flag limits the kick screenshot to one per unit.
                    bool image = false; u.Attack(target);
                    for (float end = Time.time + 4.3f; Time.time < end; )
                    {
                        yield return new WaitForEndOfFrame();
                        // More than one shot can appear in a single frame, so the whole difference
                        // is added; lastShot records when the newest shot was seen.
                        if (u.ShotsFired != expected) { expectedShots += u.ShotsFired - expected; expected = u.ShotsFired; lastShot = Time.time; }
                        // TransformVector turns the local offset into world metres and includes
                        // the parent's scale.
                        float drift = weapon.parent.TransformVector(rest - weapon.localPosition).magnitude;
                        row.peakMetres = Mathf.Max(row.peakMetres, drift);
                        // A kick is moving above 12 mm for a tank or 1.2 mm for a rifle.
                        bool moving = drift > (tank ? .012f : .0012f);
                        // Only the rising edge counts as a kick, and its delay is measured from
                        // the latest seen shot.
                        if (moving && !previous) { row.kicks++; row.maximumOnsetDelay = Mathf.Max(row.maximumOnsetDelay, Time.time - lastShot); }
                        // The screenshot fires on the second kick once drift passes a larger
                        // threshold, so it catches the weapon visibly displaced.
                        if (!image && row.kicks == 2 && drift > (tank ? .065f : .01f)) { ScreenCapture.CaptureScreenshot(directory + "/" + (friendly ? "usa" : "russia") + "-" + (tank ? "tank" : "rifle") + "-kick.png"); image = true; }
                        previous = moving;
                    }
                    row.shots = u.ShotsFired - before; row.actualShotsDamage = row.shots >= 2 && target.health < health;
                    // This passes only when the kicks match the observed shots one for one and
                    // every kick began within 0.12 s of a shot.
                    row.eachShotRecoil = row.kicks == expectedShots && row.maximumOnsetDelay < .12f;
                    row.noExtraRecoil = row.kicks <= row.shots;
                    // The 0.6 s wait lets the recoil settle before the quiet window is sampled.
                    u.Stop(); yield return new WaitForSeconds(.6f);
                    for (float end = Time.time + 1f; Time.time < end; ) { yield return new WaitForEndOfFrame(); row.quietDrift = Mathf.Max(row.quietDrift, weapon.parent.TransformVector(rest - weapon.localPosition).magnitude); }
                    // After settling, any drift of 0.1 mm or more fails the rest check.
                    row.returnsToRest = row.quietDrift < .0001f;
                    // The coroutine waits for a fresh shot, then 0.06 s so the weapon is mid-kick,
                    // and then calls Pause.
                    u.Attack(target); int stoppedAt = u.ShotsFired; while (u.ShotsFired == stoppedAt) yield return null; yield return new WaitForSeconds(.06f); Pause(); yield return new WaitForEndOfFrame();
                    // A realtime wait keeps counting even if pausing stops scaled time. The second
                    // Pause call closes the paused interval.
                    Vector3 paused = weapon.localPosition; yield return new WaitForSecondsRealtime(.25f); row.pauseFreezesRecoil = weapon.parent.TransformVector(paused - weapon.localPosition).magnitude < .0001f; Pause(); u.Stop();
                    yield return new WaitForSeconds(.5f);
                    { var camera = Camera.main; camera.GetComponent<RtsCamera>().enabled = false; var rotation = Quaternion.Euler(30, 55, 0); camera.transform.SetPositionAndRotation(u.transform.position + Vector3.up * (tank ? 1f : 1.2f) - rotation * Vector3.forward * (tank ? 6f : 3.5f), rotation); }
                    ScreenCapture.CaptureScreenshot(directory + "/" + (friendly ? "usa" : "russia") + "-" + (tank ? "tank" : "rifle") + ".png"); yield return new WaitForSeconds(.15f);
                    report.units.Add(row);
                }
            // allFourModels needs exactly four rows, all with the Weapon layer.
            report.allFourModels = report.units.Count == 4 && report.units.All(row => row.layerAssigned);
            report.allShotEventsAligned = report.units.All(row => row.eachShotRecoil);
            report.allReturnToRest = report.units.All(row => row.returnsToRest);
            report.allFreezePaused = report.units.All(row => row.pauseFreezesRecoil);
            report.noUncommandedKicks = report.units.All(row => row.noExtraRecoil);
            File.WriteAllText(directory + "/results.json", JsonUtility.ToJson(report, true));
            // The short delay gives the last screenshot time before the application quits.
            yield return new WaitForSeconds(.3f); Application.Quit();
        }
        System.Collections.IEnumerator StructureChecks()
        {
            yield return new WaitForSeconds(1.5f);
            foreach (var stray in RtsUnit.Active) { stray.AutoEngage = false; stray.Stop(); }
            var report = new StructureReport();
            var directory = Application.dataPath + "/../QA/structures-v11"; Directory.CreateDirectory(directory);
            var rifle = RtsUnit.Active.First(unit => unit.playerControlled && !unit.vehicle);
            var enemyTank = RtsUnit.Active.First(unit => !unit.playerControlled && unit.vehicle);
            // Structures are matched by substring of role, and First throws if none match.
            var friendlyArchive = MissionStructure.Active.First(structure => structure.role.Contains("relay") && structure.PlayerOwned);
            var powerPlant = MissionStructure.Active.First(structure => structure.role.Contains("reactor"));
            var enemyArchive = MissionStructure.Active.First(structure => structure.role.Contains("relay") && !structure.PlayerOwned);
            // This uses the same grid idea as the recoil layout, with rows 4 m apart starting at z
            // = 7.
            int index = 0; foreach (var unit in RtsUnit.Active.Where(unit => unit != rifle && unit != enemyTank)) PlaceForTest(unit, new Vector3(10 + index % 6 * 4, 0, 7 + (++index) / 6 * 4));
            // The rifle stands 8.5 m east of the enemy archive and faces west toward it.
            PlaceForTest(rifle, enemyArchive.transform.position + Vector3.right * 8.5f); rifle.visualRoot.rotation = Quaternion.LookRotation(Vector3.left);
            int beforeShots = rifle.ShotsFired; float health = enemyArchive.health; rifle.Attack(enemyArchive);
            yield return new WaitForSeconds(2.4f);
            // A pass needs at least two shots in 2.4 s and a drop in health.
            report.structureShots = rifle.ShotsFired - beforeShots; report.rifleDamagesEnemyStructure = report.structureShots >= 2 && enemyArchive.health < health; rifle.Stop();
            // An attack on an own structure must leave no structure target and no damage.
            health = friendlyArchive.health; rifle.Attack(friendlyArchive); yield return new WaitForSeconds(.3f); report.friendlyFireRejected = !rifle.StructureTarget && friendlyArchive.health == health;
            // Protection is set only for this step. Even 100000 direct damage must leave health
            // unchanged.
            enemyArchive.ObjectiveProtected = true; health = enemyArchive.health; rifle.Attack(enemyArchive); enemyArchive.ReceiveDamage(100000); report.protectedArchiveRejected = !rifle.StructureTarget && enemyArchive.health == health; enemyArchive.ObjectiveProtected = false;
            // Repairing an enemy structure must fail and leave credits untouched.
            int credits = Credits; report.enemyRepairRejected = !enemyArchive.TryRepair() && Credits == credits;
            // The tank stands 8 m west of the power plant, facing east.
            PlaceForTest(enemyTank, powerPlant.transform.position + Vector3.left * 8f); enemyTank.visualRoot.rotation = Quaternion.LookRotation(Vector3.right);
            health = powerPlant.health; beforeShots = enemyTank.ShotsFired; enemyTank.Attack(powerPlant); yield return new WaitForSeconds(2.8f); report.cannonDamagesFriendlyStructure = enemyTank.ShotsFired > beforeShots && powerPlant.health < health; enemyTank.Stop();
            // After 150 damage, the first repair must succeed and the second be refused, so
            // credits fall by RepairCost exactly once. One second later, health must be rising but
            // not yet full.
            friendlyArchive.gameObject.SetActive(false); powerPlant.ReceiveDamage(150); health = powerPlant.health; report.repairCost = powerPlant.RepairCost; credits = Credits; bool firstRepair = powerPlant.TryRepair(); bool secondRejected = powerPlant.TryRepair(); report.repairChargedOnce = firstRepair && !secondRejected && Credits == credits - report.repairCost; yield return new WaitForSeconds(1f); report.repairHealsOverTime = powerPlant.health > health && powerPlant.health < powerPlant.maxHealth && powerPlant.Repairing;
            // The inspected selection is checked again after the reactor is destroyed.
            orders.InspectStructure(powerPlant); { var camera = Camera.main; camera.GetComponent<RtsCamera>().enabled = false; var rotation = Quaternion.Euler(42, 35, 0); camera.transform.SetPositionAndRotation(powerPlant.transform.position + Vector3.up * 1.5f - rotation * Vector3.forward * 19f, rotation); } ScreenCapture.CaptureScreenshot(directory + "/repair-in-game.png"); yield return null;
            // While paused, health and repair progress must each move less than 0.001 over 0.35 s
            // of real time.
            Pause(); yield return new WaitForEndOfFrame(); health = powerPlant.health; float progress = powerPlant.RepairProgress; yield return new WaitForSecondsRealtime(.35f); report.repairPauseDrift = Mathf.Abs(health - powerPlant.health); report.pauseFreezesRepair = report.repairPauseDrift < .001f && Mathf.Abs(progress - powerPlant.RepairProgress) < .001f;
            // Pause is called a second time, then 5.4 s is allowed for the repair to finish within
            // 0.01 of max health.
            Pause(); yield return new WaitForSeconds(5.4f); report.repairedHealth = powerPlant.health; report.repairCompletes = !powerPlant.Repairing && Mathf.Abs(powerPlant.health - powerPlant.maxHealth) < .01f;
            powerPlant.ReceiveDamage(120); powerPlant.TryRepair(); yield return new WaitForSeconds(.8f);
            // This expects 50 below max, meaning the repair restores the earlier 120 but not the
            // 50 dealt mid-repair.
            powerPlant.ReceiveDamage(50); yield return new WaitForSeconds(5.5f); report.postDamageRepairHealth = powerPlant.health; report.damageDuringRepairPersists = !powerPlant.Repairing && Mathf.Abs(powerPlant.health - (powerPlant.maxHealth - 50)) < .1f;
            // The step spends every credit so the repair must fail at zero, then refunds them and
            // starts a repair that the next step destroys.
            credits = Credits; TrySpend(credits); report.insufficientCreditsRejectRepair = !powerPlant.TryRepair() && Credits == 0; AddCredits(credits); powerPlant.TryRepair(); yield return new WaitForSeconds(.2f);
            // The reactivated archive is not powered, so the base must report offline with zero
            // income.
            powerPlant.ReceiveDamage(100000); report.destroyedRepairStops = !powerPlant.Repairing && !powerPlant.gameObject.activeSelf; friendlyArchive.gameObject.SetActive(true); yield return new WaitForSeconds(.7f); report.lostPowerStopsEconomy = !Base.Online && Base.IncomePerTick == 0; report.selectionClearsOnDestruction = !orders.SelectedStructure;
            ScreenCapture.CaptureScreenshot(directory + "/destroyed-reactor.png"); yield return new WaitForSeconds(.2f);
            // Construction option 1 is started and its building destroyed at once; credits must
            // stay down by the full cost.
            var footprint = new Vector3(15, 0, 17); credits = Credits; bool started = Base.Construct(1, footprint); var building = Base.Building; int cost = BaseManager.Costs[1]; if (started && building) building.ReceiveDamage(100000); report.constructionDestructionNoRefund = started && Credits == credits - cost;
            // After the build duration plus 0.4 s, the job and progress must be cleared without a
            // refund.
            yield return new WaitForSeconds(BaseManager.Durations[1] + .4f); report.constructionJobCleared = started && !Base.Building && Base.ConstructionProgress == 0 && Credits == credits - cost;
            // No navmesh point within 0.2 m of the live archive's centre means its footprint
            // blocks navigation; -1 searches all areas.
            var center = friendlyArchive.transform.position; report.dynamicFootprintBlocks = !UnityEngine.AI.NavMesh.SamplePosition(center, out _, .2f, -1);
            // Destroying the inspected archive must reopen that navmesh spot.
            orders.InspectStructure(friendlyArchive); friendlyArchive.ReceiveDamage(100000); yield return new WaitForSeconds(.8f); report.destroyedFootprintReopens = UnityEngine.AI.NavMesh.SamplePosition(center, out _, .2f, -1);
            // The rifle starts 9 m east and must end within 1.3 m horizontally of the former
            // centre.
            PlaceForTest(rifle, center + Vector3.right * 9f); rifle.Stop(); bool reached = rifle.MoveTo(center, false); yield return new WaitForSeconds(4f); report.finalWalkDistance = Vector3.ProjectOnPlane(rifle.transform.position - center, Vector3.up).magnitude; report.unitsCrossFormerFootprint = reached && report.finalWalkDistance < 1.3f;
            // The &= makes this pass only if both destroyed structures cleared the selection.
            report.selectionClearsOnDestruction &= !orders.SelectedStructure;
            report.destructionCount = Presentation.DestructionsPresented;
            // This needs at least three presented destructions, with wreck and allocation counts
            // within their capacities.
            report.wreckPoolBounded = Presentation.DestructionsPresented >= 3 && Presentation.WreckCount <= Presentation.WreckCapacity && Presentation.Allocated <= Presentation.Capacity;
            { var camera = Camera.main; var rotation = Quaternion.Euler(42, 35, 0); camera.transform.SetPositionAndRotation(center + Vector3.up - rotation * Vector3.forward * 19f, rotation); } ScreenCapture.CaptureScreenshot(directory + "/former-footprint-walkable.png");
            File.WriteAllText(directory + "/results.json", JsonUtility.ToJson(report, true));
            yield return new WaitForSeconds(.4f); Application.Quit();
        }
    }
}
