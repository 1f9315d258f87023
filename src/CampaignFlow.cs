/*
 * Runs the three-mission campaign: each mission's text, scene name and objective rules, with
 * parallel arrays indexed by mission (0 to 2). On start it either redirects to the demo mission,
 * launches the QA checks, or opens the briefing. Each frame it counts units inside a 10-unit
 * objective circle and accumulates hold time, which Won and LiveObjective read. It pauses and
 * resumes the shared BattleSession around the briefing and scene loads. It also stores the highest
 * unlocked mission in PlayerPrefs and draws the briefing and debrief screens with IMGUI.
 */
using UnityEngine; using UnityEngine.SceneManagement;
namespace SovereignStorm {
    public sealed class CampaignFlow : MonoBehaviour {
        public int mission;
        public static readonly string[] Titles = {"01 / BROKEN HORIZON", "02 / GLASS FRONT", "03 / LAST LIGHT"};
        public static readonly string[] Scenes = {"RidgeAssault", "GlassFront", "LastLight"};
        private static readonly string[] Regions = {"Kars frontier / temperate ridge", "Aras basin / desert escarpment", "Blackwater corridor / wetland uplands"};
        private static readonly string[] Briefs = {
            "2049: zero-point reactors overturned the energy order. By 2075, the old alliances were gone. A missing civilian reactor ledger has brought two armies to the Kars frontier. General Sarah Cross must open the ridge before Marshal Volkov seals the passes.\n\nCROSS: We are here for the ledger, not another border on a map. Take the ridge. Keep a route open for the teams behind us.",
            "The ledger points to a dormant relay in the Aras basin. Its last transmission predates the Fracture. Volkov claims the installation is a weapons site; Cross has orders to recover its records intact. The desert gives armour room to manoeuvre, but the basin has only two reliable climbs.\n\nCROSS: Occupy the uplink. If either side starts shelling the archive, nobody learns what happened here.",
            "The relay identifies an evacuation column trapped at Blackwater. Its engineers carry the reactor's original safety keys. A marshland causeway is the only route to the northern extraction shelf. The column cannot wait for the entire enemy force to be destroyed.\n\nCROSS: Bring at least three units through. We do not spend people to make the map look tidy."};
        private static readonly string[] Orders = {
            "Eliminate the opposing force. Use the three ridge approaches to split its defence.",
            "Hold the relay with at least one friendly unit for 30 uncontested seconds. Enemies inside the zone pause progress.",
            "Move at least three friendly units into the extraction zone and keep it uncontested for eight seconds. Enemy destruction is optional."};
        private static readonly string[] Reports = {
            "The ridge is open. The ledger's checksum points east to the Aras relay. Cross orders the archive recovered intact.",
            "The recovered signal identifies living engineers at Blackwater. Their safety keys may explain why the Fracture began.",
            "The engineers are through. Their testimony contradicts the official account of 2049. Cross sends a sealed report before the next theatre opens.\n\nOpening arc complete. Later acts, additional factions and strategic branches remain in development."};
        /// <summary>
        /// PlayerPrefs key holding the highest unlocked mission index.
        /// </summary>
        private const string ProgressKey = "SovereignStorm.Campaign.Unlocked.v1";
        private BattleSession session;
        public bool BriefingOpen { get; private set; }
        public float ObjectiveSeconds { get; private set; }
        public int Occupants { get; private set; }
        public bool Contested { get; private set; }
        public bool DemoMode { get; private set; }

        public bool CampaignQa => System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-campaign-qa") >= 0;
        /// <summary>
        /// The y stays 0; callers take the height from the terrain.
        /// </summary>
        public Vector3 Objective => new Vector3(48, 0, mission == 1 ? 72 : 79);
        public float RequiredSeconds => mission == 1 ? 30 : 8;
        /// <summary>
        /// Keeps the higher of the current unlock and the mission after the one completed, clamped
        /// to 0 to 2. For example, (1,1) gives 2, (2,2) gives min(3,2)=2, and (1,0) stays 1, so an
        /// unlock never drops.
        /// </summary>
        public static int NextUnlocked(int unlocked, int completed) => Mathf.Clamp(Mathf.Max(unlocked, completed + 1), 0, 2);

        private void Start() {
            session = GetComponent<BattleSession>();
            // Demo mode is ignored during QA runs.
            DemoMode = !session.QaMode && System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-last-light-demo") >= 0;
            // Returns before any setup; the mission 2 scene's own Start runs it instead.
            if (DemoMode && mission != 2) { LoadMission(2); return; }
            CreateObjectiveMarker();
            if (CampaignQa) StartCoroutine(GetComponent<CampaignChecks>().Run());
            else if (!session.QaMode) OpenBriefing();
        }
        /// <summary>
        /// Draws a 64-point ring whose radius of 10 matches the occupancy test in Update. Mission 0
        /// has no zone.
        /// </summary>
        private void CreateObjectiveMarker() {
            if (mission == 0) return;
            GameObject marker = new GameObject("Tactical objective boundary");
            LineRenderer line = marker.AddComponent<LineRenderer>();
            line.sharedMaterial = session.selectionMaterial; line.widthMultiplier = 0.07f; line.loop = true;
            line.positionCount = 64;
            for (int i = 0; i < 64; i++) {
                float angle = i * Mathf.PI * 2 / 64;
                Vector3 point = Objective + new Vector3(Mathf.Cos(angle) * 10, 0, Mathf.Sin(angle) * 10);
                // SampleHeight is measured from the terrain's origin, so the terrain's world y is
                // added. The extra 0.08 lifts the line just off the ground.
                point.y = Terrain.activeTerrain.SampleHeight(point) + Terrain.activeTerrain.transform.position.y + 0.08f;
                line.SetPosition(i, point);
            }
        }
        private void Update() {
            // Zone state is frozen while the briefing is open, while paused and after the battle
            // ends.
            if (!session || BriefingOpen || session.Paused || session.Finished || mission == 0) return;
            Occupants = 0; Contested = false;
            foreach (RtsUnit unit in RtsUnit.Active) {
                Vector3 delta = unit.transform.position - Objective; delta.y = 0;
                // A squared horizontal distance over 100 means the unit is outside the 10-unit
                // radius.
                if (delta.sqrMagnitude > 100f) continue;
                if (unit.playerControlled) Occupants++; else Contested = true;
            }
            // Mission 1 needs one ally and mission 2 needs three, and any enemy in the zone blocks
            // progress. When not met, mission 1 keeps the time already gained, while mission 2
            // drops back to zero. For example, two units at 7 s in mission 2 reset to 0.
            if (Occupants >= (mission == 1 ? 1 : 3) && !Contested) ObjectiveSeconds += Time.deltaTime;
            else if (mission == 2) ObjectiveSeconds = 0;
        }

        public string CurrentOrders => Orders[mission];
        public string VictoryStatus => Titles[mission] + " / COMPLETE";
        /// <summary>
        /// Only mission 0 uses the enemy count; the others depend on hold time alone.
        /// </summary>
        public bool Won(int enemies) => mission == 0 ? enemies == 0 : ObjectiveSeconds >= RequiredSeconds;
        public string LiveObjective => mission == 0 ? "Open the ridge / eliminate the opposing force" :
            mission == 1 ? $"Relay: {ObjectiveSeconds:0}/30s / {(Contested ? (Occupants > 0 ? "CONTESTED" : "ENEMY HELD") : (Occupants > 0 ? "UPLINK ACTIVE" : "MOVE TO ZONE"))}" :
            $"Extract: {Occupants}/3 units / {ObjectiveSeconds:0}/8s{(Contested ? (Occupants > 0 ? " / CONTESTED" : " / ENEMY HELD") : "")}";
        /// <summary>
        /// QA and demo runs never change saved progress.
        /// </summary>
        public void RecordVictory() {
            if (session.QaMode || DemoMode) return;
            PlayerPrefs.SetInt(ProgressKey, NextUnlocked(PlayerPrefs.GetInt(ProgressKey, 0), mission));
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Pause toggles, so both calls check Paused first to reach a definite state.
        /// </summary>
        public void OpenBriefing() { BriefingOpen = true; if (!session.Paused) session.Pause(); }
        public void Deploy() { BriefingOpen = false; if (session.Paused) session.Pause(); }
        public void LoadMission(int index) {
            // Unpauses before loading so the next scene does not begin in the paused state.
            if (session.Paused) session.Pause();
            // Demo mode always loads the last scene, and other indexes are clamped into range.
            SceneManager.LoadScene(Scenes[DemoMode ? 2 : Mathf.Clamp(index, 0, 2)]);
        }
        public void Debrief(Rect area, bool won) {
            GUI.Box(area, "");
            GUI.skin.label.fontSize = 21; GUI.Label(new Rect(area.x + 24, area.y + 16, area.width - 48, 40), won ? "OPERATION COMPLETE" : "TASK FORCE LOST");
            GUI.skin.label.fontSize = 18; GUI.Label(new Rect(area.x + 24, area.y + 66, area.width - 48, 150), won ? Reports[mission] : "The operation can be retried. Completed missions remain available from the briefing.");
            if (GUI.Button(new Rect(area.x + 24, area.yMax - 64, 220, 42), "Retry operation")) LoadMission(mission);
            // After a win with a further mission, the second button advances. After a loss, or on
            // the final mission, it returns to the briefing instead.
            if (won && mission < 2 && GUI.Button(new Rect(area.xMax - 300, area.yMax - 64, 276, 42), "Next operation / briefing")) LoadMission(mission + 1);
            else if ((!won || mission == 2) && GUI.Button(new Rect(area.xMax - 300, area.yMax - 64, 276, 42), "Campaign briefing")) OpenBriefing();
        }
        private void OnGUI() {
            if (!BriefingOpen || !session) return;
            // Lays out against a 1600-wide reference and scales to the screen. For example, at
            // 1920x1080 the scale is 1.2, the height is 900 and the top y is max(18, (900-760)/2)
            // = 70.
            GUI.depth = -100; float scale = Screen.width / 1600f; Matrix4x4 oldMatrix = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(Vector3.one * scale); float height = Screen.height / scale;
            GUI.skin.font = session.bodyFont; GUI.skin.label.wordWrap = true;
            GUI.color = new Color(0.025f, 0.045f, 0.065f, 0.99f);
            GUI.DrawTexture(new Rect(0, 0, 1600, height), Texture2D.whiteTexture); GUI.color = Color.white;
            float y = Mathf.Max(18, (height - 760) * .5f);
            GUI.skin.label.font = session.titleFont; GUI.skin.label.fontSize = 38; GUI.Label(new Rect(140, y, 1300, 60), "SOVEREIGN STORM / ACT I: FLASHPOINT");
            GUI.skin.label.font = session.bodyFont; GUI.skin.label.fontSize = 22; GUI.Label(new Rect(140, y + 70, 1300, 40), $"{Titles[mission]}  /  {Regions[mission]}");
            GUI.skin.label.fontSize = 21; GUI.Label(new Rect(140, y + 126, 1280, 250), Briefs[mission]);
            GUI.color = new Color(.35f, .85f, 1f); GUI.Label(new Rect(140, y + 390, 1280, 86), $"MISSION ORDERS\n{Orders[mission]}"); GUI.color = Color.white;
            // QA runs treat every mission as unlocked.
            GUI.skin.button.fontSize = 21; int unlocked = session.QaMode ? 2 : Mathf.Clamp(PlayerPrefs.GetInt(ProgressKey, 0), 0, 2);
            if (DemoMode) GUI.Label(new Rect(140, y + 520, 1280, 58), "LAST LIGHT / PLAYTEST");
            else for (int i = 0; i < 3; i++) { GUI.enabled = i <= unlocked; if (GUI.Button(new Rect(140 + i * 440, y + 520, 420, 58), Titles[i] + (i > unlocked ? " / LOCKED" : "")) && i != mission) LoadMission(i); }
            GUI.enabled = true;
            GUI.Label(new Rect(140, y + 596, 1050, 80), "Drag to select. Right-click to move or attack.\nPress P during play to pause and open the field guide.");
            if (GUI.Button(new Rect(1110, y + 650, 310, 60), "DEPLOY TASK FORCE")) {
                // Once the battle has ended, deploying reloads the scene instead of resuming it.
                if (session.Finished) LoadMission(mission); else Deploy();
            }
            // Restores the matrix so later GUI drawing is not scaled.
            GUI.matrix = oldMatrix;
        }
    }
}
