/*
 * Runs one battle as a scene-wide singleton. Awake builds the audio, effects and ground-mark
 * helpers. Start may launch one scripted QA coroutine, chosen by command-line flags. Each Update
 * pays income on a five-second timer and counts units to decide victory or defeat. Recruit charges
 * credits and pushes orders into the recruitment queue, and a single Produce coroutine builds them
 * one at a time. Pause and OnDestroy change process-wide time and audio state. Fire routes shots
 * from units to animation, music, visuals and sound.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SovereignStorm
{
    public sealed partial class BattleSession : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, but only while it still refers to this instance.
        /// </summary>
        public static BattleSession Instance;
        public Material selectionMaterial, tracerMaterial;
        /// <summary>
        /// Produce spawns index 1 for a tank order and index 0 otherwise, so both entries must
        /// exist before recruiting.
        /// </summary>
        public GameObject[] prefabs;
        public AudioClip rifle, cannon, command, music, combatMusic, victoryMusic, selectionSound, deniedSound, deployedSound,
            defeatSound;
        public Material muzzleMaterial, impactMaterial, destructionMaterial;
        public AudioClip destructionSound;
        /// <summary>
        /// Handle of the running Produce coroutine, or null when no production is active;
        /// CancelProduction stops it through this handle.
        /// </summary>
        Coroutine production;
        public BaseManager Base;
        public Font bodyFont, titleFont;
        Font font;
        public RtsOrders orders;
        public CampaignFlow campaign;
        AudioSource sfx;
        /// <summary>
        /// Scaled-time moment when the next income tick is due. It starts at 0, so the first
        /// unpaused Update pays at once.
        /// </summary>
        float nextIncome;
        /// <summary>
        /// Set in Awake when any of eleven QA flags is on the command line. It also stops SetMuted
        /// from writing player preferences.
        /// </summary>
        public bool QaMode;
        /// <summary>
        /// Number of paid orders not yet finished. Recruit caps it at 4, and it rises and falls
        /// together with the recruitment queue.
        /// </summary>
        int queued;
        LineRenderer structureOutline;
        MaterialPropertyBlock structureOutlineColor;
        Texture2D tacticalRelief;
        Terrain tacticalTerrain;
        /// <summary>
        /// Once either flag is set, Update stops paying income and stops checking the outcome.
        /// Nothing here clears them.
        /// </summary>
        bool victory, defeat;

        public BattleAudio AudioDirector { get; private set; }

        public CombatAudio CombatSound { get; private set; }

        public CombatPresentation Presentation { get; private set; }
        public bool Finished => victory || defeat;
        public bool Muted { get; private set; }
        public int QueuedCount => queued;
        public bool Paused { get; private set; }
        public int Kills { get; private set; }
        public float Progress { get; private set; }

        void Awake()
        {
            Instance = this;
            var markObject = new GameObject("Ground contact marks");
            markObject.transform.SetParent(transform, false);
            markObject.AddComponent<GroundMarks>();
            // Any single flag is enough. Start then decides which check, if any, actually runs.
            QaMode = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-combat-audio-qa") >= 0
                || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-music-qa") >= 0
                || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-enemy-qa") >= 0
                || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-structure-qa") >= 0
                || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-grip-qa") >= 0
                || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-recoil-qa") >= 0
                || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-locomotion-qa") >= 0
                || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-armour-qa") >= 0
                || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-effects-qa") >= 0
                || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-sovereign-qa") >= 0
                || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-campaign-qa") >= 0;
            // Unity ignores targetFrameRate while vSync is on, so vSync is turned off to make the
            // 60 fps cap apply.
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 0;
            // Passing persist false applies the saved mute setting without writing it straight
            // back.
            SetMuted(PlayerPrefs.GetInt("SovereignStorm.Muted", 0) == 1, false);
            sfx = gameObject.AddComponent<AudioSource>(); sfx.spatialBlend = 0; sfx.volume = 0.4f;
            AudioDirector = gameObject.AddComponent<BattleAudio>(); AudioDirector.Configure(music, combatMusic, victoryMusic);
            CombatSound = gameObject.AddComponent<CombatAudio>(); CombatSound.Configure(rifle, cannon);
            Presentation = gameObject.AddComponent<CombatPresentation>();
            Presentation.Configure(muzzleMaterial, impactMaterial, tracerMaterial);
            Presentation.ConfigureDestruction(destructionMaterial, destructionSound);
            // Falls back to the engine's built-in runtime font when no body font is assigned.
            font = bodyFont ? bodyFont : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }
        void Start()
        {
            // Only the first matching branch runs. The ground-marks review needs QaMode as well as
            // its own flag. -sovereign-qa matches no branch, so it reaches the general Qa.
            // -campaign-qa alone starts nothing here.
            if (QaMode && System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-ground-marks-review") >= 0) StartCoroutine(ReviewGroundMarks());
            else if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-combat-audio-qa") >= 0) StartCoroutine(CombatAudioChecks());
            else if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-music-qa") >= 0) StartCoroutine(MusicChecks());
            else if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-enemy-qa") >= 0) StartCoroutine(EnemyChecks());
            else if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-structure-qa") >= 0) StartCoroutine(StructureChecks());
            else if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-grip-qa") >= 0) StartCoroutine(GripChecks());
            else if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-recoil-qa") >= 0) StartCoroutine(RecoilChecks());
            else if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-locomotion-qa") >= 0) StartCoroutine(LocomotionChecks());
            else if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-armour-qa") >= 0) StartCoroutine(ArmourChecks());
            else if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-effects-qa") >= 0) StartCoroutine(EffectsChecks());
            else if (QaMode && System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-campaign-qa") < 0) StartCoroutine(Qa());
        }

        /// <summary>
        /// Scripted turret and hull test. It checks aiming at a side target and a rear target,
        /// turret return, freezing under pause, and settling on a slope. It saves screenshots and
        /// results.json, then quits the application.
        /// </summary>
        IEnumerator ArmourChecks()
        {
            yield return new WaitForSeconds(2);
            // Auto-engage is turned off and every unit is stopped so that only the scripted Attack
            // calls move the turret.
            foreach (RtsUnit u in RtsUnit.Active) { u.AutoEngage = false; u.Stop(); }
            var tank = RtsUnit.Active.First(u => u.vehicle); var enemy = RtsUnit.Active.First(u => !u.playerControlled);
            enemy.health = 1000;
            // The && short-circuits, so the enemy is not placed if the tank placement fails.
            bool placed = PlaceForTest(tank, new Vector3(40, 0, 20)) && PlaceForTest(enemy, new Vector3(47, 0, 20));
            tank.visualRoot.rotation = Quaternion.identity; yield return null;
            var start = tank.transform.position; var heading = tank.visualRoot.rotation; float before = enemy.health; int shots = tank.ShotsFired;
            tank.Attack(enemy); yield return new WaitForSeconds(2.2f);
            var r = new ArmourReport { turretAssigned = tank.Turret, sideYaw = tank.TurretYaw, hullRotation = Quaternion.Angle(heading, tank.visualRoot.rotation) };
            r.hullStaysStill = placed && r.hullRotation < 1 && Vector3.ProjectOnPlane(tank.transform.position - start, Vector3.up).magnitude < 0.1f;
            // The enemy sits 7 units along +x from a tank with identity rotation, so the expected
            // turret yaw is 90 degrees, within 3.
            r.turretTracksSide = Mathf.Abs(Mathf.DeltaAngle(tank.TurretYaw, 90)) < 3;
            r.sideTargetDamaged = tank.ShotsFired > shots && enemy.health < before;
            var bearing = Vector3.ProjectOnPlane(tank.muzzle.position - tank.Turret.position, Vector3.up);
            // The bearing is measured from +x because that is where the side target lies.
            r.muzzleBearing = Vector3.Angle(bearing, Vector3.right);
            r.muzzleTracksTurret = bearing.magnitude > .1f && r.muzzleBearing < 20;
            var camera = Camera.main; camera.GetComponent<RtsCamera>().enabled = false; var rotation = Quaternion.Euler(42, 25, 0);
            camera.transform.SetPositionAndRotation(tank.transform.position - rotation * Vector3.forward * 14, rotation);
            string dir = Application.dataPath + "/../QA/armour-v7"; Directory.CreateDirectory(dir); ScreenCapture.CaptureScreenshot(dir + "/side-aim.png");
            yield return new WaitForSeconds(.2f); tank.Stop(); yield return new WaitForSeconds(1.3f);
            r.turretReturnsForward = Mathf.Abs(Mathf.DeltaAngle(tank.TurretYaw, 0)) < 2;
            // The enemy moves to 7 units along -z, directly behind the tank, so rearTargetDamaged
            // later expects a yaw of 180 degrees.
            placed = PlaceForTest(enemy, new Vector3(40, 0, 13)); before = enemy.health; tank.Attack(enemy); yield return new WaitForSeconds(.4f);
            // Pause toggles. The first call freezes scaled time, so the wait must be realtime. The
            // second call resumes.
            float yaw = tank.TurretYaw; var pose = tank.Turret.rotation; Pause(); yield return new WaitForSecondsRealtime(.4f);
            r.pauseFreezesTurret = Paused && Mathf.Abs(Mathf.DeltaAngle(yaw, tank.TurretYaw)) < .01f && Quaternion.Angle(pose, tank.Turret.rotation) < .01f;
            Pause(); yield return new WaitForSeconds(2.3f); r.rearYaw = tank.TurretYaw;
            r.rearTargetDamaged = placed && enemy.health < before && Mathf.Abs(Mathf.DeltaAngle(r.rearYaw, 180)) < 3;
            ScreenCapture.CaptureScreenshot(dir + "/rear-aim.png");
            yield return new WaitForSeconds(.3f); tank.Stop();
            // The y coordinate is taken from the terrain height so the fixture starts on the
            // ground.
            var slope = new Vector3(48,0,52); slope.y = Terrain.activeTerrain.SampleHeight(slope);
            r.slopeFixtureValid = PlaceForTest(tank, slope);
            var warpedPosition = tank.transform.position;
            // One frame plus end-of-frame lets the placement settle before the shift is measured.
            yield return null; yield return new WaitForEndOfFrame();
            r.warpAdjustment = tank.transform.position - warpedPosition;
            r.warpSettlement = r.warpAdjustment.magnitude;
            tank.visualRoot.rotation = Quaternion.Euler(0, 35, 0); var slopeStart = tank.transform.position;
            r.slopeSettlementBounded = true; var previous = tank.visualRoot.rotation;
            float settle = Time.time + 1f;
            while (Time.time < settle)
            {
                yield return new WaitForEndOfFrame();
                // Per-frame turn must stay within 85 degrees per second plus 0.2. At 60 fps this
                // is about 1.42 + 0.2 = 1.62 degrees.
                r.slopeSettlementBounded &= Quaternion.Angle(previous, tank.visualRoot.rotation) <= 85f * Time.deltaTime + .2f;
                previous = tank.visualRoot.rotation;
            }
            var terrain = Terrain.activeTerrain;
            var uv = tank.transform.position - terrain.transform.position;
            // GetInterpolatedNormal takes coordinates normalised to 0..1, so the local offset is
            // divided by the terrain size.
            var normal = terrain.terrainData.GetInterpolatedNormal(uv.x / terrain.terrainData.size.x, uv.z / terrain.terrainData.size.z);
            r.parkedYawDrift = Vector3.Angle(Vector3.ProjectOnPlane(Quaternion.Euler(0, 35, 0) * Vector3.forward, Vector3.up),
                Vector3.ProjectOnPlane(tank.visualRoot.forward, Vector3.up));
            r.parkedYawStable = r.parkedYawDrift < .1f;
            r.parkedSlopeError = Vector3.Angle(normal, tank.visualRoot.up);
            // Slopes of 3 degrees or less fail this check, so the fixture must be on tilted ground
            // to pass.
            r.parkedHullFitsSlope = r.slopeFixtureValid && Vector3.Angle(normal, Vector3.up) > 3 && r.parkedSlopeError < 3;
            r.parkedDisplacement = tank.transform.position - slopeStart; r.parkedDrift = r.parkedDisplacement.magnitude;
            r.parkedSlopeHoldsPosition = r.parkedDrift < .05f;
            var parked = tank.visualRoot.rotation; Pause(); yield return new WaitForSecondsRealtime(.3f);
            r.pauseFreezesHull = Quaternion.Angle(parked, tank.visualRoot.rotation) < .01f; Pause();
            camera.transform.SetPositionAndRotation(tank.transform.position - rotation * Vector3.forward * 10, rotation);
            yield return new WaitForEndOfFrame(); ScreenCapture.CaptureScreenshot(dir + "/health-v36-close.png"); yield return new WaitForSeconds(.3f);
            camera.transform.SetPositionAndRotation(tank.transform.position - rotation * Vector3.forward * 42, rotation);
            yield return new WaitForEndOfFrame(); ScreenCapture.CaptureScreenshot(dir + "/health-v36-tactical.png"); yield return new WaitForSeconds(.3f);
            var enemyTank = RtsUnit.Active.First(u => !u.playerControlled);
            camera.transform.SetPositionAndRotation(enemyTank.transform.position - rotation * Vector3.forward * 12, rotation);
            yield return new WaitForEndOfFrame(); ScreenCapture.CaptureScreenshot(dir + "/health-v36-enemy.png"); yield return new WaitForSeconds(.3f);
            // JsonUtility writes the public serializable fields of ArmourReport.
            File.WriteAllText(dir + "/results.json", JsonUtility.ToJson(r, true));
            Application.Quit();
        }

        /// <summary>QA-only proof that base placement, construction, income and production are wired together.</summary>
        IEnumerator BaseQualityChecks(QaResult result, RtsUnit walker)
        {
            var depot = MissionStructure.Active.First(s => s.role.Contains("depot"));
            int before = Credits;
            // Building on top of the depot must fail and leave credits unchanged.
            result.placementRejectsOverlap = !Base.Construct(1, depot.transform.position) && Credits == before;
            var terrain = Terrain.activeTerrain; var data = terrain.terrainData;
            var probe = new Vector3(15, 0, 17);
            // World x and z become heightmap indices as a fraction of the terrain size times
            // (resolution - 1). With the terrain at the origin, size 100 and resolution 513: (15 +
            // 3.5) / 100 × 512 = 94.72, which rounds to 95.
            int px = Mathf.RoundToInt((probe.x + 3.5f - terrain.transform.position.x) / data.size.x * (data.heightmapResolution - 1));
            int pz = Mathf.RoundToInt((probe.z - terrain.transform.position.z) / data.size.z * (data.heightmapResolution - 1));
            var original = data.GetHeights(px, pz, 1, 1);
            Vector3 adjusted;
            bool clearBefore = Base.CanConstruct(1, probe, out adjusted);
            try
            {
                // Heights are normalised to 0..1. If the original is under .18, the dip would
                // clamp at 0, so a raise of .18 is written instead.
                data.SetHeights(px, pz, new[, ] { { Mathf.Clamp01(original[0, 0] - .18f) } });
                if (original[0, 0] < .18f) data.SetHeights(px, pz, new[, ] { { Mathf.Clamp01(original[0, 0] + .18f) } });
                result.placementRejectsEdgeDepression = clearBefore && !Base.CanConstruct(1, probe, out adjusted);
            }
            finally { data.SetHeights(px, pz, original); }
            result.placementRestoresAfterTerrainProbe = clearBefore && Base.CanConstruct(1, probe, out adjusted);
            var site = new Vector3(15, 0, 17);
            before = Credits;
            bool started = Base.Construct(1, site);
            result.constructionCharged = started && Credits == before - BaseManager.Costs[1] && Base.Building &&
                !Base.Building.Complete && Vector3.ProjectOnPlane(Base.Building.transform.position - site, Vector3.up).sqrMagnitude < .0001f;
            yield return new WaitForSeconds(.2f);
            float progress = Base.ConstructionProgress;
            // The two Pause calls bracket a realtime wait. Construction progress must not move
            // while scaled time is stopped.
            Pause(); yield return new WaitForSecondsRealtime(.3f);
            result.pauseFreezesConstruction = Paused && Mathf.Abs(Base.ConstructionProgress - progress) < .001f;
            Pause();
            before = Credits; Base.CancelConstruction();
            result.constructionRefunded = Credits == before + BaseManager.Costs[1] && !Base.Building;
            yield return new WaitForSeconds(.6f);
            started = Base.Construct(1, site);
            var building = Base.Building;
            // Waits until the build finishes and Base.Building clears, or until the nominal
            // duration plus 2 seconds has passed.
            float until = Time.time + BaseManager.Durations[1] + 2f;
            while (Time.time < until && Base.Building) yield return null;
            yield return new WaitForSeconds(.7f); // let NavMesh carving commit before the route probe
            result.constructionCompleted = started && building && building.Complete && !Base.Building &&
                building.GetComponent<NavMeshObstacle>().carving;
            // MoveTo returning false for the building's position counts as the route being
            // blocked.
            result.constructionBlocksRoute = building && !walker.MoveTo(building.transform.position, false);
            var reactors = MissionStructure.Active.Where(s => s.role.Contains("reactor")).ToArray();
            // Marking every reactor incomplete cuts power. Recruit must then refuse and spend
            // nothing.
            foreach (var reactor in reactors) reactor.Complete = false;
            before = Credits;
            result.powerGatesProduction = !Base.Online && !Recruit(false) && Credits == before;
            foreach (var reactor in reactors) reactor.Complete = true;
            bool queued = Recruit(false);
            yield return new WaitForSeconds(.3f);
            progress = Progress;
            // Power is cut after an order is queued. Progress must then hold still, because
            // Produce only advances while Base.Online.
            foreach (var reactor in reactors) reactor.Complete = false;
            yield return new WaitForSeconds(.8f);
            result.powerGatesProduction &= queued && Mathf.Abs(Progress - progress) < .001f;
            foreach (var reactor in reactors) reactor.Complete = true;
            // Cancelling refunds the order queued above, so credits end as they were.
            CancelProduction();
            int income = Base.IncomePerTick;
            // Income must fall to zero while the depot is not player-owned. Ownership is restored
            // on the next line.
            depot.PlayerOwned = false; result.incomeRequiresDepot = income > 0 && Base.IncomePerTick == 0;
            depot.PlayerOwned = true;
            Base.TogglePanel(); ScreenCapture.CaptureScreenshot(Application.dataPath + "/../QA/base-construction.png");
            yield return new WaitForSeconds(.3f); Base.TogglePanel();
        }

        /// <summary>
        /// Paused overlay. The 440-tall panel is centred vertically but never above y = 76. At
        /// height 1080, y = (1080 - 440) × .5 = 320. At 500, the formula gives 30, so 76 is used.
        /// </summary>
        void DrawFieldGuide(float height)
        {
            var rect = new Rect(420, Mathf.Max(76, (height - 440) * .5f), 760, 440);
            GUI.color = new Color(.025f, .045f, .065f, .98f); GUI.DrawTexture(rect, Texture2D.whiteTexture); GUI.color = Color.white;
            var heading = new GUIStyle(GUI.skin.label) { font = titleFont ? titleFont : font, fontSize = 25 };
            var body = new GUIStyle(GUI.skin.label) { fontSize = 18, wordWrap = true };
            float left = rect.x + 24, width = rect.width - 48;
            GUI.Label(new Rect(left, rect.y + 17, width, 38), "FIELD GUIDE  /  PAUSED", heading);
            // Without a campaign, a fixed elimination objective is shown.
            GUI.Label(new Rect(left, rect.y + 62, width, 71), campaign ? campaign.CurrentOrders : "Eliminate the opposing force.", body);
            float column = (width - 20) * .5f;
            GUI.Label(new Rect(left, rect.y + 147, column, 165), "COMMAND YOUR FORCE\nDrag to select. Shift adds or removes.\nRight-click to move or attack.\nF, then left-click to attack-move.\nH to hold ground. X to stop.", body);
            GUI.Label(new Rect(left + column + 20, rect.y + 147, column, 165), "KEEP THE BASE RUNNING\nB opens construction. Place on clear, flat ground near your base.\nA powered depot enables income and reinforcements.", body);
            GUI.Label(new Rect(left, rect.y + 310, width, 45), "Arrows, WASD, screen edges or middle-drag to pan. Scroll to zoom. Click the map to jump.", body);
            // The button calls the same toggle as the P key, so it unpauses.
            if (GUI.Button(new Rect(rect.xMax - 214, rect.yMax - 62, 190, 42), "Resume [P]")) Pause();
        }

        void Update()
        {
            // While a briefing is open, even the mute and pause keys are ignored.
            if (campaign && campaign.BriefingOpen) return;
            if (Keyboard.current != null && Keyboard.current.mKey.wasPressedThisFrame) SetMuted(!Muted);
            if (Keyboard.current != null && Keyboard.current.pKey.wasPressedThisFrame) Pause();
            if (Paused || victory || defeat) return;
            if (Time.time >= nextIncome) 
            { 
                nextIncome = Time.time + 5; 
                // Without a Base, a flat 40 credits is paid every 5 seconds of scaled time.
                Credits += Base ? Base.IncomePerTick : 40; 
            }
            int enemy = 0, player = 0;
            foreach (var u in RtsUnit.Active) { if (u.playerControlled) player++; else enemy++; }
            // Victory is checked first, so if both sides have no units, the player wins.
            if (campaign ? campaign.Won(enemy) : enemy == 0) { victory = true; campaign?.RecordVictory(); CancelProduction(); AudioDirector.SetOutcome(true); status = campaign ? campaign.VictoryStatus : "RIDGE SECURED  /  Victory"; }
            else if (player == 0 && queued == 0) { defeat = true; CancelProduction(); AudioDirector.SetOutcome(false); if (defeatSound) sfx.PlayOneShot(defeatSound, .5f); status = "Task force lost  /  Restart to try again"; }
        }
        /// <summary>
        /// One method both pauses and resumes. Scaled time and every AudioSource stop together.
        /// </summary>
        public void Pause() { Paused = !Paused; Time.timeScale = Paused ? 0 : 1; AudioListener.pause = Paused; }
        public void SetMuted(bool value, bool persist = true)
        {
            Muted = value; AudioListener.volume = value ? 0 : 1;
            // QA runs never overwrite the player's saved mute choice.
            if (persist && !QaMode) { PlayerPrefs.SetInt("SovereignStorm.Muted", value ? 1 : 0); PlayerPrefs.Save(); }
        }
        public void CommandSound(bool valid) { var clip = valid ? command : deniedSound; if (clip) sfx.PlayOneShot(clip, .4f); }
        public void SelectionSound() { if (selectionSound) sfx.PlayOneShot(selectionSound, .3f); }
        public void Fire(RtsUnit from, RtsUnit to)
        {
            // The aim point is raised 1.1 above a vehicle's pivot and 1.3 above other units.
            if (from && to) FireAt(from, to.transform.position + Vector3.up * (to.vehicle ? 1.1f : 1.3f));
        }
        public void Fire(RtsUnit from, MissionStructure to)
        {
            // The structure chooses its impact point relative to the shooter's muzzle, or to a
            // point 1 unit above its pivot when it has no muzzle.
            if (from && to) FireAt(from, to.ImpactPoint(from.muzzle ? from.muzzle.position : from.transform.position + Vector3.up));
        }
        void FireAt(RtsUnit from, Vector3 point)
        {
            if (from.animator)
            {
                // Resetting before setting leaves exactly one pending Shot trigger, even when
                // shots come in quick succession.
                from.animator.ResetTrigger("Shot");
                from.animator.SetTrigger("Shot");
            }
            // Each shot notifies BattleAudio of combat, so music reacts to fire from either side.
            AudioDirector.NotifyCombat();
            Presentation.Shot(from, point);
            CombatSound.Play(from.vehicle, from.muzzle ? from.muzzle.position : from.transform.position + Vector3.up);
        }
        /// <summary>
        /// Only enemy losses count as kills and pay 80 credits.
        /// </summary>
        public void UnitLost(RtsUnit u) { if (!u.playerControlled) { Kills++; Credits += 80; } }
        public bool TrySpend(int amount)
        {
            // Negative amounts are refused, so TrySpend can never add credits.
            if (amount < 0 || Credits < amount) return false;
            Credits -= amount; return true;
        }
        /// <summary>
        /// Negative amounts are clamped to zero, so this can only add.
        /// </summary>
        public void AddCredits(int amount) => Credits += Mathf.Max(0, amount);
        public bool Recruit(bool tank)
        {
            int cost = tank ? 600 : 180;
            // A tank costs 600 and other units 180. The power check applies only when a Base
            // exists. A refusal plays the denied sound.
            if ((Base && !Base.Online) || Credits < cost || queued >= 4 || victory || defeat)
            { if (deniedSound) sfx.PlayOneShot(deniedSound, .4f); return false; }
            // Credits are charged when the order is queued, not when the unit deploys.
            Credits -= cost; recruitment.Enqueue(tank); queued++;
            // The coroutine starts only when the queue goes from empty to one order. A running
            // Produce picks up later orders itself.
            if (queued == 1) production = StartCoroutine(Produce());
            return true;
        }
        public void CancelProduction()
        {
            if (production != null) { StopCoroutine(production); production = null; }
            // Every queued order is refunded at full cost, including the one partly built.
            foreach (var tank in recruitment) Credits += tank ? 600 : 180;
            recruitment.Clear(); queued = 0; Progress = 0;
        }
        /// <summary>
        /// Each order is peeked and only dequeued after it deploys, so CancelProduction still
        /// refunds it mid-build.
        /// </summary>
        IEnumerator Produce()
        {
            while (recruitment.Count > 0)
            {
                bool tank = recruitment.Peek();
                float duration = tank ? 6 : 3;
                float elapsed = 0;
                // Elapsed scaled time only counts while there is no Base or the Base is online. An
                // infantry order at 1.5 s of its 3 s shows Progress 0.5.
                while (elapsed < duration) { if (!Base || Base.Online) elapsed += Time.deltaTime; Progress = elapsed / duration; yield return null; }
                NavMeshHit hit;
                // The spawn point is the rally point shifted up to 2 units along x, snapped to the
                // NavMesh within 5 units. If no point is found, the order's cost is refunded.
                if (!NavMesh.SamplePosition(rally + Vector3.right * Random.Range(-2f, 2f), out hit, 5, NavMesh.AllAreas))
                { status = "Deployment blocked  /  credits refunded"; Credits += tank ? 600 : 180; }
                else
                {
                    Instantiate(prefabs[tank ? 1 : 0],
                        hit.position, Quaternion.identity);
                    if (deployedSound) sfx.PlayOneShot(deployedSound, .4f);
                }
                // The queue and the counter drop together, keeping queued equal to the queue
                // length.
                recruitment.Dequeue(); queued--; Progress = 0;
            }
            production = null;
        }
        /// <summary>
        /// timeScale and AudioListener.pause are global, so they are restored here in case the
        /// session ends while paused.
        /// </summary>
        void OnDestroy() { if (tacticalRelief) Destroy(tacticalRelief); Time.timeScale = 1; AudioListener.pause = false; if (Instance == this) Instance = null; }
    }
}
