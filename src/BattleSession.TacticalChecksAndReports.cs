/*
 * Runs scripted QA checks against a live battle as coroutines. TacticalChecks moves real units to
 * fixed terrain spots, waits in game time and writes pass flags into a QaResult, then hands off to
 * CommandInputChecks, which queues synthetic keyboard and mouse state so the normal order, camera
 * and HUD handlers react. Keys and Click are the frame-stepping helpers those input checks use.
 * The steps share the session's units, camera, credits and victory flag and run strictly in
 * sequence, each one starting from the positions and orders the previous one left.
 * WriteBattleDiagnostics and the serializable report classes define the JSON shapes written to the
 * QA folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;

namespace SovereignStorm
{
public sealed partial class BattleSession : MonoBehaviour
{
    /// <summary>
    /// Starting balance; the queue-cancel check later expects a cancelled recruit to add back
    /// exactly 600 of it.
    /// </summary>
    public int Credits { get; private set; } = 1200;
    public Vector3 rally = new Vector3(24f, 0f, 24f);
    public int initialEnemyCount = 6;
    string status = "Secure the ridge. Eliminate the red force.";
    readonly Queue<bool> recruitment = new Queue<bool>();
    readonly Vector2[] tacticalViewCorners = new Vector2[4];
    /// <summary>
    /// Rectangles in a 1600-pixel-wide reference layout with a top-left origin; the input checks
    /// multiply by Screen.width / 1600 and flip y to get real screen points.
    /// </summary>
    static readonly Rect TacticalPanel = new Rect(1380, 82, 195, 223);
    /// <summary>
    /// Its centre is (1477.5, 205.5); on a 1920x1080 screen the scale is 1.2, so the tactical-map
    /// click lands at about (1773, 833) in input coordinates.
    /// </summary>
    static readonly Rect TacticalField = new Rect(1390, 118, 175, 175);

    /// <summary>
    /// Checks unit art, camera bounds, navigation lanes, hold and attack-move behaviour, terrain
    /// contact and production cancel, moving the given unit and enemy around and restoring them
    /// between sections; chains into the input checks at the end.
    /// </summary>
    IEnumerator TacticalChecks(QaResult result, RtsUnit unit, RtsUnit enemy)
    {
        // Both flags start true and are ANDed per unit, so a single failing unit fails the whole
        // check; with no active units they stay true.
        result.materialsRestored = true;
        result.muzzleAnchorsValid = true;
        foreach (RtsUnit model in RtsUnit.Active)
        {
            SkinnedMeshRenderer mesh = model.GetComponentInChildren<SkinnedMeshRenderer>();
            // Needs a skinned mesh with at least two material slots holding at least two different
            // materials; a mesh whose slots all share one material fails.
            result.materialsRestored &= mesh && mesh.sharedMaterials.Length > 1
                && mesh.sharedMaterials.Distinct().Count() > 1;
            // The muzzle must exist, sit within 5 m of the unit origin and be more than 0.4 m
            // above it.
            result.muzzleAnchorsValid &= model.muzzle
                && Vector3.Distance(model.muzzle.position, model.transform.position) < 5f
                && model.muzzle.position.y > model.transform.position.y + 0.4f;
        }

        // Focus and distance are saved so the sweep below can move the camera freely and then put
        // it back.
        RtsCamera view = Camera.main.GetComponent<RtsCamera>();
        Vector3 focus = view.focus;
        float zoom = view.distance;
        result.cameraEdgesContained = true;
        // The four corners and the centre of the 0 to 96 square, each tried at a close (24) and a
        // far (68) distance, giving ten views that must all keep the camera footprint inside the
        // map.
        Vector3[] corners = {
            new Vector3(0, 0, 0), new Vector3(96, 0, 0),
            new Vector3(0, 0, 96), new Vector3(96, 0, 96),
            new Vector3(48, 0, 48)
        };
        foreach (Vector3 corner in corners)
            foreach (float distance in new[] { 24f, 68f })
            {
                view.SetView(corner, distance);
                result.cameraEdgesContained &= view.FootprintInsideMap();
            }
        view.SetView(focus, zoom);

        // Saved here and restored after the terrain-contact section, so later checks start from
        // the layout the caller set up.
        Vector3 original = unit.transform.position, enemyOriginal = enemy.transform.position;
        float enemyHealth = enemy.health;
        result.flankRoutesComplete = true;
        // Three lanes at x 18, 48 and 80, each from z 26 to z 70; a lane passes only if the start
        // placement works, the goal is found on the NavMesh within 3 m, and the path is complete
        // rather than partial.
        foreach (float x in new[] { 18f, 48f, 80f })
        {
            bool placed = PlaceForTest(unit, new Vector3(x, BattlefieldHeight(x, 26f), 26f));
            NavMeshPath path = new NavMeshPath();
            Vector3 end = new Vector3(x, BattlefieldHeight(x, 70f), 70f);
            NavMeshHit goal;
            result.flankRoutesComplete &= placed && unit.TrySample(end, 3f, out goal)
                && unit.Agent.CalculatePath(goal.position, path)
                && path.status == NavMeshPathStatus.PathComplete;
        }

        // Enemy goes 7 m straight ahead of the unit (z 26 to z 33) for the hold-fire test.
        PlaceForTest(unit, new Vector3(18, BattlefieldHeight(18, 26f), 26f));
        PlaceForTest(enemy, new Vector3(18, BattlefieldHeight(18, 33f), 33f));
        unit.AutoEngage = true;
        // The hold checks below expect Stop to leave the unit in Hold with auto-engage still on,
        // so it may shoot from where it stands.
        unit.Stop();
        Vector3 held = unit.transform.position;
        int shots = unit.ShotsFired;
        yield return new WaitForSeconds(1.2f);
        result.holdFiresInRange = unit.ShotsFired > shots;
        // Enemy pulled back to 14 m; a unit that chased it would leave the spot recorded as held.
        PlaceForTest(enemy, new Vector3(18, BattlefieldHeight(18, 40f), 40f));
        yield return new WaitForSeconds(1.2f);
        result.holdStart = held;
        result.holdEnd = unit.transform.position;
        result.holdOrder = unit.CurrentOrder.ToString();
        // Only horizontal drift counts, so terrain settling in y cannot fail the check; more than
        // 0.15 m of ground movement, or any order other than Hold, fails it.
        result.holdDoesNotChase = Vector3.ProjectOnPlane(held - unit.transform.position, Vector3.up).magnitude <0.15f
            && unit.CurrentOrder == RtsUnit.OrderMode.Hold;

        // Enemy back at 7 m ahead, then an attack-move toward z 65 through it; the unit must fire
        // within 1.2 s while keeping AttackMove and its destination.
        PlaceForTest(enemy, new Vector3(18, BattlefieldHeight(18, 33), 33));
        shots = unit.ShotsFired;
        bool route = unit.MoveTo(new Vector3(18, BattlefieldHeight(18, 65), 65), true);
        yield return new WaitForSeconds(1.2f);
        result.attackMoveEngages = route && unit.ShotsFired > shots
            && unit.CurrentOrder == RtsUnit.OrderMode.AttackMove && unit.HasDestination;
        // Sampled right after the engagement, while the combat track is expected to be playing.
        result.combatMusicChanged = AudioDirector.IsPlaying(combatMusic);
        // Moving the enemy away ends the engagement; within 2.5 s the unit must resume and gain
        // more than 3 m in z.
        PlaceForTest(enemy, enemyOriginal);
        Vector3 resume = unit.transform.position;
        yield return new WaitForSeconds(2.5f);
        result.attackMoveResumes = unit.CurrentOrder == RtsUnit.OrderMode.AttackMove && unit.transform.position.z > resume.z + 3f;

        // Auto-engage is off while both are repositioned so no shot lands mid-setup, then turned
        // back on before the order.
        unit.AutoEngage = false;
        PlaceForTest(unit, new Vector3(18, BattlefieldHeight(18, 26f), 26f));
        PlaceForTest(enemy, new Vector3(18, BattlefieldHeight(18, 32f), 32f));
        unit.AutoEngage = true;
        unit.MoveTo(new Vector3(18, BattlefieldHeight(18, 65), 65), true);
        // After 0.6 s the unit is expected to be engaging; the target is then deactivated instead
        // of moved, and the unit must keep AttackMove and advance more than 2 m.
        yield return new WaitForSeconds(.6f);
        Vector3 beforeGone = unit.transform.position;
        enemy.gameObject.SetActive(false);
        yield return new WaitForSeconds(2f);
        result.attackMoveResumesAfterTargetGone = unit.HasDestination && unit.CurrentOrder == RtsUnit.OrderMode.AttackMove && unit.transform.position.z > beforeGone.z + 2f;
        enemy.gameObject.SetActive(true);
        // The enemy stays passive from here on so it cannot disturb the remaining checks.
        enemy.AutoEngage = false;
        PlaceForTest(enemy, enemyOriginal);

        result.visualTerrainContact = true;
        // Four points along x 48; after two frames the visual root must sit within 0.04 m of the
        // sampled terrain height at each one.
        foreach (float z in new[] { 38f, 48f, 58f, 68f })
        {
            PlaceForTest(unit, new Vector3(48, BattlefieldHeight(48, z), z));
            yield return null; yield return null;
            result.visualTerrainContact &= Mathf.Abs(unit.visualRoot.position.y - BattlefieldHeight(48, z)) <.04f;
        }
        // Restores positions, disables auto-engage and resets enemy health changed by the earlier
        // firing.
        unit.AutoEngage = false; PlaceForTest(unit, original); PlaceForTest(enemy, enemyOriginal);
        enemy.health = enemyHealth;

        int beforeCount = RtsUnit.Active.Count;
        bool queued = Recruit(true);
        yield return new WaitForSeconds(.3f);
        // The screenshot is written at the end of the frame, hence the frame wait before
        // cancelling.
        ScreenCapture.CaptureScreenshot(Application.dataPath + "/../QA/production-queue.png");
        yield return null;
        int beforeRefund = Credits;
        CancelProduction();
        // Passes only if the recruit was accepted, cancelling returned exactly 600, and the queue
        // and progress are both back to zero.
        result.queueCancelRefunded = queued && Credits == beforeRefund + 600
            && QueuedCount == 0 && Progress == 0f;
        // After a 6.2 s wait the active unit count must still equal the count taken before
        // recruiting, showing no unit spawned from the cancelled order.
        yield return new WaitForSeconds(6.2f);
        result.queueCancelPreventsSpawn = RtsUnit.Active.Count == beforeCount;
        // Runs the input checks inside this coroutine so a caller awaiting TacticalChecks also
        // waits for them.
        yield return CommandInputChecks(result);
    }

    /// <summary>
    /// Drives the real keyboard and mouse handlers through a QA-owned pair of devices. Events are
    /// processed manually by QaInputPump, and the update mode is restored at the end.
    /// </summary>
    IEnumerator CommandInputChecks(QaResult result)
    {
        // Saved so the manual processing mode set next can be undone at the end.
        InputSettings.UpdateMode mode = InputSystem.settings.updateMode;
        InputSystem.settings.updateMode = InputSettings.UpdateMode.ProcessEventsManually;
        QaInputPump pump = gameObject.AddComponent<QaInputPump>();
        // Fresh devices carry only the states queued here.
        pump.keyboard = InputSystem.AddDevice<Keyboard>();
        pump.mouse = InputSystem.AddDevice<Mouse>();
        Vector2 centre = new Vector2(Screen.width * .5f, Screen.height * .5f);
        // The pointer starts at screen centre with no buttons held.
        InputSystem.QueueStateEvent(pump.mouse, new MouseState { position = centre });
        RtsCamera view = Camera.main.GetComponent<RtsCamera>();
        // All units stop and stop auto-engaging, so any order seen later can only come from the
        // simulated input.
        foreach (RtsUnit u in RtsUnit.Active) { u.AutoEngage = false; u.Stop(); }
        List<RtsUnit> team = new List<RtsUnit>();
        foreach (RtsUnit u in RtsUnit.Active) if (u.playerControlled) team.Add(u);
        yield return null;

        orders.InspectStructure(null);
        // Ctrl+A is held for one frame, then every key is released so the next press registers as
        // new.
        yield return Keys(pump, Key.LeftCtrl, Key.A);
        // The team count guard keeps an empty team from passing with zero selected.
        result.keyboardSelectAll = team.Count > 0 && orders.selected.Count == team.Count;
        yield return Keys(pump);

        // A move order is given first so the H key has a destination to clear.
        orders.MoveFormation(team[0].transform.position + Vector3.forward * 6f);
        yield return Keys(pump, Key.H);
        // TrueForAll is true for an empty list, so the count guard is needed for a real pass.
        result.keyboardHold = orders.selected.Count > 0 && orders.selected.TrueForAll(u => u.CurrentOrder == RtsUnit.OrderMode.Hold && !u.HasDestination);
        yield return Keys(pump);

        // The camera is centred on open ground ahead of the team, so the click at the screen
        // centre lands on the terrain.
        Vector3 ground = team[0].transform.position + Vector3.forward * 8f;
        view.SetView(ground, 30f);
        yield return Keys(pump, Key.F);
        // Armed state is read after F alone; the following click must both consume it and leave
        // every selected unit in AttackMove.
        bool armed = orders.AttackMoveArmed;
        yield return Keys(pump);
        yield return Click(pump, centre, false);
        result.attackMoveClick = armed && !orders.AttackMoveArmed && orders.selected.Count > 0
            && orders.selected.TrueForAll(u => u.CurrentOrder == RtsUnit.OrderMode.AttackMove);
        foreach (RtsUnit u in team) u.Stop();

        // A plain click picks one unit, a shift-click on a second adds it, and a shift-click on
        // the first removes it again. Both units must be in the open view, clear of the HUD, so
        // the view is centred on a unit that has another of the team within 6 m.
        RtsUnit framed = team.Find(u => team.Exists(o => o != u && Vector3.Distance(o.transform.position, u.transform.position) < 6f)) ?? team[0];
        view.SetView(framed.transform.position, 24f);
        yield return null;
        // A unit counts as shown only if its collider centre is in front of the camera (z > 0) and
        // inside 100 to 1600 by 200 to 950 pixels; the first and last of these become the click
        // targets.
        List<RtsUnit> shown = team.FindAll(u => { Vector3 s = Camera.main.WorldToScreenPoint(u.GetComponentInChildren<Collider>().bounds.center); return s.z > 0 && s.x > 100 && s.x < 1600 && s.y > 200 && s.y < 950; });
        // With fewer than two units shown both shift-click flags stay false.
        if (shown.Count > 1)
        {
            RtsUnit first = shown[0], second = shown[shown.Count - 1];
            Vector2 firstPoint = Camera.main.WorldToScreenPoint(first.GetComponentInChildren<Collider>().bounds.center);
            Vector2 secondPoint = Camera.main.WorldToScreenPoint(second.GetComponentInChildren<Collider>().bounds.center);
            yield return Click(pump, firstPoint, false);
            bool single = orders.selected.Count == 1 && orders.selected.Contains(first);
            yield return Click(pump, secondPoint, true);
            result.shiftClickAddsUnit = single && orders.selected.Count == 2 && orders.selected.Contains(second);
            yield return Click(pump, firstPoint, true);
            // The removal result depends on the add result, so a failed add also fails removal.
            result.shiftClickRemovesUnit = result.shiftClickAddsUnit && orders.selected.Count == 1 && orders.selected.Contains(second);
        }

        // A press on the ground released over the top bar must keep the selection.
        int kept = orders.selected.Count;
        // Left button held at the centre, then the pointer moves to 20 px below the top edge with
        // the button released there; the selection count must not change.
        InputSystem.QueueStateEvent(pump.mouse, new MouseState { position = centre }.WithButton(MouseButton.Left));
        yield return null;
        InputSystem.QueueStateEvent(pump.mouse, new MouseState { position = new Vector2(Screen.width * .2f, Screen.height - 20f) });
        yield return null;
        result.hudReleasePreservesSelection = kept > 0 && orders.selected.Count == kept;

        // Each M press is followed by a release so the second press toggles mute back; the pair
        // must go muted then unmuted.
        yield return Keys(pump, Key.M);
        bool muted = Muted;
        yield return Keys(pump);
        yield return Keys(pump, Key.M);
        result.muteKeyboard = muted && !Muted;
        yield return Keys(pump);

        yield return Keys(pump, Key.B);
        // Reads false when there is no base, so a missing base fails the toggle check.
        bool opened = Base && Base.PanelOpen;
        yield return Keys(pump);
        yield return Keys(pump, Key.B);
        result.buildUiToggle = opened && !Base.PanelOpen;
        yield return Keys(pump);

        // Pan with a key for half a second, then click the centre of the tactical field. The
        // focus must move toward the map centre, as far as the map bounds allow, and hold there.
        view.SetView(new Vector3(30, 0, 30), 40f);
        Vector3 panStart = view.focus;
        // Right arrow held for half a real-time second, so time scale cannot shorten the pan; the
        // focus must move more than 1 m.
        InputSystem.QueueStateEvent(pump.keyboard, new KeyboardState(Key.RightArrow));
        yield return new WaitForSecondsRealtime(.5f);
        bool panned = (view.focus - panStart).magnitude > 1f;
        yield return Keys(pump);
        // Focus just after the key is released, used as the reference distance for the recentre.
        Vector3 released = view.focus;
        float scale = Screen.width / 1600f;
        Vector2 mapCentre = new Vector2(TacticalField.center.x * scale, Screen.height - TacticalField.center.y * scale);
        yield return Click(pump, mapCentre, false);
        Vector3 landed = view.focus;
        yield return new WaitForSecondsRealtime(.3f);
        // The terrain centre includes half its height, but both distances below drop y, so only
        // the ground-plane position counts.
        Vector3 terrainCentre = Terrain.activeTerrain.transform.position + Terrain.activeTerrain.terrainData.size * .5f;
        // The clicked focus must be no farther from the map centre than the released focus (0.01
        // tolerance) and must move less than 0.01 over the next 0.3 s, so no pan momentum carries
        // on.
        result.cameraRecenterStopsInertia = panned && Vector3.ProjectOnPlane(landed - terrainCentre, Vector3.up).magnitude
            <= Vector3.ProjectOnPlane(released - terrainCentre, Vector3.up).magnitude + .01f && Vector3.Distance(landed, view.focus) < .01f;

        // With the battle marked finished, a right-click on open ground must leave every order
        // as it was.
        orders.SelectAll();
        view.SetView(ground, 30f);
        yield return null;
        // Setting victory directly is expected to make Finished true; it is cleared again right
        // after the right-click.
        victory = true;
        yield return Click(pump, centre, false, true);
        // Units still hold the stopped state from the earlier checks, so any accepted right-click
        // order would replace Hold or add a destination.
        result.finishedMissionRejectsOrders = Finished && orders.selected.Count > 0 && orders.selected.TrueForAll(u => u.CurrentOrder == RtsUnit.OrderMode.Hold && !u.HasDestination);
        victory = false;

        // Devices are removed and the pump destroyed before the update mode goes back, so no QA
        // state remains queued under normal processing.
        InputSystem.RemoveDevice(pump.keyboard);
        InputSystem.RemoveDevice(pump.mouse);
        Destroy(pump);
        InputSystem.settings.updateMode = mode;
        yield return null;
    }

    /// <summary>
    /// Holds exactly these keys for one frame. With no keys it releases everything.
    /// </summary>
    IEnumerator Keys(QaInputPump pump, params Key[] keys)
    {
        // A KeyboardState built from this list replaces the whole keyboard state, so any key not
        // listed is released in the same event.
        InputSystem.QueueStateEvent(pump.keyboard, new KeyboardState(keys));
        yield return null;
    }

    /// <summary>
    /// Presses and releases one mouse button at a screen point, optionally with shift held.
    /// </summary>
    IEnumerator Click(QaInputPump pump, Vector2 point, bool shift, bool right = false)
    {
        // Shift state is queued before the button press so the handler sees it on the press frame;
        // the three frames are press, release, then shift cleared.
        InputSystem.QueueStateEvent(pump.keyboard, shift ? new KeyboardState(Key.LeftShift) : new KeyboardState());
        InputSystem.QueueStateEvent(pump.mouse, new MouseState { position = point }.WithButton(right ? MouseButton.Right : MouseButton.Left));
        yield return null;
        InputSystem.QueueStateEvent(pump.mouse, new MouseState { position = point });
        yield return null;
        InputSystem.QueueStateEvent(pump.keyboard, new KeyboardState());
        yield return null;
    }

    /// <summary>
    /// Writes a snapshot of every active unit's order, target, position, health and agent path
    /// state, plus the outcome and effect counts, to the QA folder.
    /// </summary>
    void WriteBattleDiagnostics()
    {
        List<UnitState> units = new List<UnitState>();
        foreach (RtsUnit unit in RtsUnit.Active)
        {
            float remaining = unit.Agent.remainingDistance;
            // An infinite or NaN distance is stored as -1, so the JSON keeps a plain number and -1
            // marks an unknown distance.
            if (float.IsInfinity(remaining) || float.IsNaN(remaining)) remaining = -1;
            units.Add(new UnitState { name = unit.name, order = unit.CurrentOrder.ToString(),
                target = unit.Target ? unit.Target.name : "None", position = unit.transform.position, health = unit.health,
                remainingDistance = remaining, hasPath = unit.Agent.hasPath, stopped = unit.Agent.isStopped });
        }
        // Victory wins if both flags are set; with neither set the outcome is Unresolved.
        BattleState state = new BattleState { outcome = victory ? "Victory" : defeat ? "Defeat" : "Unresolved",
            presentedShots = Presentation.ShotsPresented, effectInstances = Presentation.Allocated,
            units = units.ToArray() };
        // Overwrites the previous file each call.
        System.IO.File.WriteAllText(Application.dataPath + "/../QA/battle-diagnostics.json", JsonUtility.ToJson(state, true));
    }

    /// <summary>
    /// Terrain height at a ground point, or 0 when no terrain is active; the probe's y is ignored
    /// by SampleHeight.
    /// </summary>
    static float BattlefieldHeight(float x, float z)
    {
        return Terrain.activeTerrain
            ? Terrain.activeTerrain.SampleHeight(new Vector3(x, 0, z))
            : 0f;
    }

    /// <summary>
    /// Serializable so JsonUtility can write its public fields; the flags start false and the note
    /// is a fixed description written alongside the results.
    /// </summary>
    [Serializable] sealed class StructureReport
    {
        public bool rifleDamagesEnemyStructure, cannonDamagesFriendlyStructure;
        public bool friendlyFireRejected, protectedArchiveRejected, enemyRepairRejected;
        public bool repairChargedOnce, repairHealsOverTime;
        public bool pauseFreezesRepair, repairCompletes, damageDuringRepairPersists;
        public bool insufficientCreditsRejectRepair;
        public bool destroyedRepairStops, lostPowerStopsEconomy;
        public bool constructionDestructionNoRefund;
        public bool constructionJobCleared;
        public bool dynamicFootprintBlocks, destroyedFootprintReopens,
            unitsCrossFormerFootprint;
        public bool selectionClearsOnDestruction;
        public bool wreckPoolBounded;
        public float repairPauseDrift, repairedHealth, postDamageRepairHealth;
        public float finalWalkDistance;
        public int repairCost, structureShots, destructionCount;
        public string note = "Isolated live-fire and economy/navigation fixtures on "
            + "the authored ridge mission. Repair/death inputs include controlled "
            + "fixture damage; not a full manual mission or final building-art "
            + "approval.";
    }

    /// <summary>
    /// Flags initialised to true are meant to be cleared by any failing case, unlike the others,
    /// which must be set true by a passing check.
    /// </summary>
    [Serializable] class LocomotionReport
    {
        public float worstMisalignedTravel;
        public bool antialiasingConfigured;
        public bool resumePreservesAnimationState, musicLoopCrossfades,
            musicPauseFreezesFade;
        public bool runClipsAssigned, bothFactionsJog, bothFactionsTravel,
            calibratedGait, plantedFeetStable, pauseFreezesPose;
        public bool allViewCaptures;
        public float firstPausedFrameSettlement, pauseLocalPoseDrift, pausePoseDrift,
            pauseRootDrift, plantedMedianSpeed, travelUSA, travelRussia;
        public int plantedSamples;
        public bool reversalFixturesValid = true;
        public bool infantryTurnBeforeTravel = true, tankTurnBeforeTravel = true,
            reversalRoutesFinish = true;
        public string note = "Two existing infantry rigs, actual navigation and "
            + "animation. Eight fixed RTS-angle views. Pause compares both local "
            + "bones and world position after the first paused frame renders. "
            + "Numeric checks do not certify AAA model quality.";
    }

    /// <summary>
    /// All fields default to false, so a check that never runs reports as failed.
    /// </summary>
    [Serializable] sealed class MusicReport
    {
        public bool realSunoTracksAssigned, twoVoicesOnly,
            tacticalCrossfadesAtEnd, combatEnters, combatReturnsToTactical,
            pauseFreezesPlayback, mutePreservesTransport, victoryEnters,
            victorySettlesOnce,
            duplicateOutcomeDoesNotRestart, disableStopsVoices,
            reenableResumes, reconfigureReusesVoices;
        public string note = "Real imported Suno clips and AudioSources; end-of-clip "
            + "seeks exercise boundaries without replaying entire songs. Not "
            + "subjective listening acceptance.";
    }
    /// <summary>
    /// PlaysMusic and PlaysTacticalMusic apply the same test to the tactical clip; each helper
    /// requires both the given clip and active playback.
    /// </summary>
    bool PlaysMusic(AudioSource source) { return source.clip == music && source.isPlaying; }
    bool PlaysTacticalMusic(AudioSource x) => x.clip == music && x.isPlaying;
    bool PlaysCombatMusic(AudioSource x) => x.clip == combatMusic && x.isPlaying;
    bool PlaysVictoryMusic(AudioSource x) => x.clip == victoryMusic && x.isPlaying;

    /// <summary>
    /// Mixes pass flags with the measured values behind them, such as yaw drift and slope error, so
    /// a failure can be read from the numbers.
    /// </summary>
    [Serializable] sealed class ArmourReport
    {
        public bool parkedYawStable;
        public float parkedYawDrift;
        public bool slopeFixtureValid, parkedHullFitsSlope, slopeSettlementBounded,
            parkedSlopeHoldsPosition, pauseFreezesHull;
        public float parkedSlopeError, warpSettlement, parkedDrift;
        public Vector3 warpAdjustment, parkedDisplacement;
        public bool turretAssigned, hullStaysStill, turretTracksSide, sideTargetDamaged,
            turretReturnsForward, rearTargetDamaged, pauseFreezesTurret, muzzleTracksTurret;
        public float sideYaw, rearYaw, hullRotation, muzzleBearing;
        public string note = "Stationary side/rear target fixtures using the existing "
            + "rig, not a model fidelity or moving-fire approval.";
    }

    /// <summary>
    /// Filled in by the QA coroutines; every flag starts false, so a skipped step, such as the
    /// shift-click checks when fewer than two units are on screen, reports as a failure.
    /// </summary>
    [Serializable] class QaResult
    {
        public bool placementRejectsEdgeDepression, placementRestoresAfterTerrainProbe,
            cameraRecenterStopsInertia, shiftClickRemovesUnit, shiftClickAddsUnit,
            hudReleasePreservesSelection, finishedMissionRejectsOrders;
        public bool completeRoute, rampTraversed, stopHeld, recruitmentCharged,
            recruitmentCompleted, combatDamage, opposingTeams, tankTurnRecovered,
            animationsAssigned, audioAssigned, modelsHaveExpectedScale, formationRoutes,
            pauseHeld, battleResolved;
        public bool materialsRestored, muzzleAnchorsValid, cameraEdgesContained,
            flankRoutesComplete, holdDoesNotChase, holdFiresInRange, attackMoveEngages,
            attackMoveResumes, combatMusicChanged, victoryMusicChanged, effectPoolBounded,
            queueCancelRefunded, queueCancelPreventsSpawn;
        public bool keyboardSelectAll, keyboardHold, attackMoveClick, muteKeyboard,
            battleAttackMoveOrders, attackMoveResumesAfterTargetGone, visualTerrainContact,
            outcomeStopsUnits;
        public bool constructionCharged, constructionRefunded, constructionCompleted,
            constructionBlocksRoute, placementRejectsOverlap, pauseFreezesConstruction,
            powerGatesProduction, incomeRequiresDepot, buildUiToggle;
        /// <summary>
        /// Start and end positions and the order name are kept so a failed hold check shows how far
        /// the unit moved and what it was doing.
        /// </summary>
        public Vector3 holdStart, holdEnd;
        public string holdOrder;
        public float travel, peakHeight, minFps, averageFps;
        public int unitCount;
        public string note;
    }

    /// <summary>
    /// Alongside its pass flags it keeps the sampled listener level figures, the burst sizes that
    /// were accepted and dropped, and a note on the limits of that sampling.
    /// </summary>
    [Serializable] sealed class CombatAudioReport
    {
        public bool engineMixMeasured, engineSampledHeadroom, gunfireHeadroomBounded,
            fixedPool, riflePlaysAtSource, cannonPlaysAtSource, spatialConfiguration,
            uiSourceSeparate, poolBounded, overflowDropsWithoutSteal, pauseFreezesVoice,
            pauseRejectsNewShots, muteKeepsSilentTransport, tailsFinish,
            disableStopsAndRejects, reenableWorks, reconfigureReusesPool,
            missingClipsSilent;
        public float engineSampledPeak;
        public double engineSampledRms;
        public long engineSampledValues, engineNearFullScale;
        public int engineMeterFrames, acceptedBurst, droppedBurst;
        public string note = "Real imported rifle/cannon clips, actual AudioSource "
            + "playback and synthetic200-request burst. Includes sampled Unity "
            + "listener output windows; they overlap and may miss peaks. Not "
            + "continuous true-peak/LUFS metering, physical speaker listening or "
            + "large-army certification.";
    }

    /// <summary>
    /// The burst size defaults to 80 and is recorded with the peak counts it produced.
    /// </summary>
    [Serializable] sealed class EffectsReport
    {
        public bool assetsAssigned, realDeathCreatesWreck, deathNotDuplicated,
            infantryHasNoVehicleBlast, wreckHasGeometry, wreckMatchesSourceScale,
            wreckRetainsOriginalRig, pauseFreezesEffects, pauseStopsAudio,
            effectAndWreckCaps, voiceAndLightCaps, visualStressPreservesUnit,
            transientsExpire, wrecksExpire;
        public int peakEffects, peakWrecks, voices, lights;
        public int burst = 80;
        public string note = "Synthetic effects stress plus actual vehicle death; "
            + "visual-only wrecks have no collision or navigation footprint. Not a "
            + "large-army benchmark.";
    }

    /// <summary>
    /// Besides pass flags it records the opponent's spawn, raid and credit totals, so failures can
    /// be traced to its economy.
    /// </summary>
    [Serializable] sealed class EnemyReport
    {
        public bool structureMaterialsValid, logisticsConfigured, separateEnemyBases,
            enemyTeamReadable, pauseFreezesAI, productionUsesOwnCredits,
            powerOutageHoldsProduction, powerRestoresTraining, deployedEnemyRig,
            armyCapRespected, factoryLossRefundsQueue, factoryLossStopsIncomeAndTraining,
            raidsUseAttackMove, defendersRemain, playerOrdersUntouched, alertAssigned,
            alertPlayed, outcomeStopsAI;
        public string materialDiagnostics;
        public int spawned, raiders, retainedDefenders, enemyCredits, earned, spent,
            refunded;
        public float pauseClockDrift;
        public string note = "Dedicated runtime opponent fixture uses normal mission0 "
            + "pacing and resource rules. Other controlled fixtures disable the "
            + "director. Does not certify all difficulty balance or a full manual "
            + "campaign.";
    }

    /// <summary>
    /// One row per faction; its booleans rest on the drift, peak and difference figures in the same
    /// row.
    /// </summary>
    [Serializable] sealed class GripRow
    {
        public string faction;
        public bool actualShots, handsStayAttached, wristsStayOriented,
            shoulderResponds, neutralLayerPreservesJog;
        public float maximumGripDrift, maximumWristRotationDrift, shoulderPeak,
            neutralPositionDifference, neutralRotationDifference;
        public int shots, samples;
    }

    /// <summary>
    /// Aggregates the per-faction rows into overall flags.
    /// </summary>
    [Serializable] sealed class GripReport
    {
        public bool bothFactions, allGripsFollow, allWristsFollow, shouldersRespond,
            locomotionUnaffected;
        public List<GripRow> units = new List<GripRow>();
        public string note = "Existing hand-bone anchors preserved relative to rifle "
            + "during actual firing. Does not certify fingers, source grip geometry, "
            + "all-pose clipping or full model realism.";
    }

    /// <summary>
    /// Counts of boot and tread marks are stored next to the flags they back.
    /// </summary>
    [Serializable] sealed class GroundMarksReport
    {
        public bool cachedProjectionReused;
        public int additionalVertexSamples;
        public bool rendererReady, ordersAccepted, bootsRegistered, treadsRegistered,
            noMarksWhileStopped;
        public int boots, treads;
    }

    /// <summary>
    /// One row per unit model; shots and kicks are counted separately so extra or missing recoil
    /// shows as a mismatch.
    /// </summary>
    [Serializable] sealed class RecoilUnitReport
    {
        public string unit;
        public bool layerAssigned, actualShotsDamage, eachShotRecoil, noExtraRecoil,
            returnsToRest, pauseFreezesRecoil;
        public int shots, kicks;
        public float peakMetres, maximumOnsetDelay, quietDrift;
    }

    /// <summary>
    /// Aggregates the per-model recoil rows into the overall flags.
    /// </summary>
    [Serializable] sealed class RecoilReport
    {
        public bool allFourModels, allShotEventsAligned, allReturnToRest,
            allFreezePaused, noUncommandedKicks;
        public List<RecoilUnitReport> units = new List<RecoilUnitReport>();
        public string note = "Actual stationary fire at original rifle/tank intervals, "
            + "four current faction/model combinations. Does not certify model "
            + "fidelity or moving-fire animation.";
    }

    /// <summary>
    /// Per-unit row of the diagnostics file; target holds "None" when the unit has no target.
    /// </summary>
    [Serializable] sealed class UnitState
    {
        public string name, order, target;
        public Vector3 position;
        public float health, remainingDistance;
        public bool hasPath, stopped;
    }

    /// <summary>
    /// Root object of the diagnostics JSON, with units as an array because JsonUtility writes
    /// arrays of serializable classes.
    /// </summary>
    [Serializable] sealed class BattleState
    {
        public string outcome;
        public int presentedShots, effectInstances;
        public UnitState[] units;
    }
}
}
