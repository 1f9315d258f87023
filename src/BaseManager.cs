/*
 * Runs the player's base construction: it totals power, demand and income from completed player
 * structures, checks a placement point, spends credits, spawns a copy of a template structure and
 * times its completion with a coroutine. Start must run first, because it clones one inactive
 * template per kind that Construct copies later. Update turns mouse raycasts into a footprint
 * preview and calls Construct on left click, and OnGUI draws the panel whose buttons set the
 * chosen kind. Only one build runs at a time: Construct sets Building, job and paid together, and
 * BuildTimer, NotifyStructureLost or CancelConstruction clear them together.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;

namespace SovereignStorm
{
    /// <summary>Small strategy layer: one active expansion with visible cost and construction time.</summary>
    [DefaultExecutionOrder(-500)]
    public sealed class BaseManager : MonoBehaviour
    {
        public bool PanelOpen { get; private set; }
        public bool Placing => chosen >= 0;
        /// <summary>
        /// True while a kind is chosen, or during the exact frame in which a placement click or
        /// right-click was handled here.
        /// </summary>
        public bool PointerBlocked => Placing || pointerFrame == Time.frameCount;
        public float ConstructionProgress { get; private set; }
        public MissionStructure Building { get; private set; }
        public string Feedback { get; private set; } = "Choose a structure to expand your forward base.";
        /// <summary>
        /// Indexed by kind: 0 depot, 1 reactor, 2 relay, in the same order as Names and the kinds
        /// array in Start.
        /// </summary>
        public static readonly int[] Costs = { 500, 450, 800 };
        public static readonly float[] Durations = { 7f, 8f, 10f };
        static readonly string[] Names = { "Vehicle depot", "Reactor", "Command relay" };
        BattleSession session;
        GameObject[] templates;
        /// <summary>
        /// chosen is -1 when no kind is being placed, and pointerFrame is the frame number of the
        /// last click handled here.
        /// </summary>
        int chosen = -1, pointerFrame = -1;
        Coroutine job;
        /// <summary>
        /// Credits spent on the current build, so a cancellation refunds exactly that amount.
        /// </summary>
        int paid;
        LineRenderer footprint;

        /// <summary>
        /// Rescans the list on every call and counts only complete, player-owned structures. Roles
        /// match by substring, so one role can add several contributions. For example, one reactor
        /// and one depot give supply 100, demand 35 and income 40.
        /// </summary>
        void ReadEconomy(out int supply, out int demand, out int income, out bool depot)
        {
            supply = demand = income = 0; depot = false;
            foreach (var candidate in MissionStructure.Active)
            {
                if (!candidate.PlayerOwned || !candidate.Complete) continue;
                if (candidate.role.Contains("reactor")) supply += 100;
                if (candidate.role.Contains("depot")) { depot = true; demand += 35; income += 40; }
                if (candidate.role.Contains("relay")) { demand += 20; income += 20; }
            }
        }
        public int Supply { get { ReadEconomy(out var supply, out _, out _, out _); return supply; } }
        public int Demand { get { ReadEconomy(out _, out var demand, out _, out _); return demand; } }
        /// <summary>
        /// A depot and a relay with no reactor give demand 55 against supply 0, so the base is
        /// offline.
        /// </summary>
        public bool Online { get { ReadEconomy(out var supply, out var demand, out _, out var depot); return depot && supply >= demand; } }
        /// <summary>
        /// Checks power first. If power is enough it reports a missing depot, even when Online is
        /// true.
        /// </summary>
        public string OfflineReason => Supply < Demand ? "Need power" : "Need depot";
        /// <summary>
        /// Zero unless online. This getter walks the structure list twice, once directly and once
        /// through Online.
        /// </summary>
        public int IncomePerTick { get { ReadEconomy(out _, out _, out var income, out var depot); return depot && Online ? income : 0; } }

        void Awake() { session = GetComponent<BattleSession>(); }
        void Start()
        {
            // Runtime templates are inactive copies of existing structures, keeping their full component sets and materials.
            templates = new GameObject[3];
            // Prefers a player-owned source and falls back to any structure with a matching role.
            // First throws if no structure has that role.
            var original = FindObjectsByType<MissionStructure>(FindObjectsSortMode.None);
            string[] kinds = { "depot", "reactor", "relay" };
            for (int i = 0; i < 3; i++)
            {
                int index = i;
                var source = original.FirstOrDefault(x => x.PlayerOwned && x.role.Contains(kinds[index]))
                    ?? original.First(x => x.role.Contains(kinds[index]));
                // Deactivated right away so the copy stays out of play until Construct clones it.
                templates[i] = Object.Instantiate(source.gameObject);
                templates[i].name = "Construction template / " + kinds[i]; templates[i].SetActive(false);
            }
            var go = new GameObject("Construction footprint / tactical UI"); footprint = go.AddComponent<LineRenderer>();
            // Hidden until Update finds a placement hit.
            footprint.loop = true; footprint.positionCount = 4; footprint.widthMultiplier = 0.08f; footprint.sharedMaterial = session.selectionMaterial; footprint.enabled = false;
        }
        /// <summary>
        /// Closing the panel also drops any pending placement.
        /// </summary>
        public void TogglePanel() { PanelOpen = !PanelOpen; if (!PanelOpen) chosen = -1; }
        public bool CanConstruct(int kind, Vector3 point, out Vector3 snapped)
        {
            snapped = point;
            // The kind range is checked before Costs[kind], so the index is always valid here.
            if (kind < 0 || kind > 2 || Building || session.Finished || session.Paused || session.Credits < Costs[kind]) return false;
            // Horizontal distance is compared squared: within 34 units of the rally point, or
            // within 24 of a completed player relay.
            bool inMainBase = Vector3.ProjectOnPlane(point - session.rally, Vector3.up).sqrMagnitude <= 34f * 34f;
            foreach (var relay in MissionStructure.Active)
                if (relay.PlayerOwned && relay.Complete && relay.role.Contains("relay") && Vector3.ProjectOnPlane(point - relay.transform.position, Vector3.up).sqrMagnitude <= 24f * 24f)
                    inMainBase = true;
            // Keeps the centre inside 5..91 on both x and z.
            if (point.x < 5f || point.x > 91f || point.z < 5f || point.z > 91f || !inMainBase)
                return false;
            var terrain = Terrain.activeTerrain; if (!terrain) return false;
            // Snaps the height to the terrain surface in world space.
            point.y = terrain.SampleHeight(point) + terrain.transform.position.y;
            // Require a genuinely flat NavMesh footprint.
            float min = point.y, max = point.y;
            // Samples a 3x3 grid at offsets of -3.5, 0 and 3.5, covering a 7x7 square. Samples at
            // heights 10.0 and 10.7 give a spread of 0.7 and are rejected. Each sample also needs
            // NavMesh within 0.35, no more than 0.3 off vertically and 0.1 off horizontally.
            for (int x = -1; x <= 1; x++)
                for (int z = -1; z <= 1; z++)
                {
                    Vector3 corner = point + new Vector3(x * 3.5f, 0f, z * 3.5f);
                    corner.y = terrain.SampleHeight(corner) + terrain.transform.position.y;
                    min = Mathf.Min(min, corner.y);
                    max = Mathf.Max(max, corner.y);
                    if (max - min > .65f) return false;   // mild patio grade, not a hillside
                    if (!NavMesh.SamplePosition(corner, out var nav, .35f, NavMesh.AllAreas) || Mathf.Abs(nav.position.y - corner.y) > .3f
                        || Vector3.ProjectOnPlane(nav.position - corner, Vector3.up).sqrMagnitude > .01f) return false;
                }
            // The box has half extents 3.7 by 2 by 3.7 and is lifted 2 units. Any structure, unit
            // or landmark inside it blocks placement.
            foreach (var collider in Physics.OverlapBox(point + Vector3.up * 2f, new Vector3(3.7f, 2f, 3.7f)))
                if (collider.GetComponentInParent<MissionStructure>() || collider.GetComponentInParent<RtsUnit>() || collider.GetComponentInParent<EnvironmentLandmark>()) return false;
            // Returns the point at terrain height, not the raw input.
            snapped = point; return true;
        }
        public bool Construct(int kind, Vector3 point)
        {
            // CanConstruct only compares credits, and TrySpend deducts them, so a failed check
            // spends nothing.
            if (!CanConstruct(kind, point, out var p) || !session.TrySpend(Costs[kind]))
            {
                Feedback = "Cannot build here: check credits, slope, clearance and base range."; return false;
            }
            paid = Costs[kind];
            var go = Object.Instantiate(templates[kind], p, Quaternion.identity); go.name = Names[kind];
            // The clone carries the source structure's state, so integrity and flags are reset.
            // With Complete false, ReadEconomy ignores it until the timer finishes.
            Building = go.GetComponent<MissionStructure>(); Building.ResetIntegrity(); Building.Complete = false; Building.PlayerOwned = true; Building.ObjectiveProtected = false;
            go.SetActive(true);
            // A carving NavMesh obstacle sized to the collider lets pathfinding route units around the foundation.
            var col = go.GetComponent<BoxCollider>(); var obstacle = go.GetComponent<NavMeshObstacle>(); if (!obstacle) obstacle = go.AddComponent<NavMeshObstacle>();
            obstacle.shape = NavMeshObstacleShape.Box; obstacle.center = col.center; obstacle.size = col.size; obstacle.carving = true; obstacle.carveOnlyStationary = true;
            ConstructionProgress = 0;
            Feedback = "Constructing " + Names[kind];
            // The coroutine handle is kept so a cancellation or a loss can stop it.
            job = StartCoroutine(BuildTimer(Durations[kind]));
            // Clears the choice, so one click places one structure.
            chosen = -1; return true;
        }
        IEnumerator BuildTimer(float seconds)
        {
            float elapsed = 0f;
            while (elapsed < seconds)
            {
                // Progress is elapsed time over duration. With a 7 second build at 3.5 seconds
                // elapsed, progress is 0.5.
                elapsed += Time.deltaTime; ConstructionProgress = Mathf.Clamp01(elapsed / seconds); yield return null;
            }
            // Setting Complete lets the economy count the structure, then all build state is
            // cleared.
            Building.Complete = true; Building = null; paid = 0; job = null; ConstructionProgress = 0;
            Feedback = "Structure online."; session.CommandSound(true);
        }
        public void NotifyStructureLost(MissionStructure structure)
        {
            // Losing the structure under construction stops the timer without a refund, because
            // paid is zeroed.
            if (Building == structure)
            {
                if (job != null) StopCoroutine(job);
                job = null; Building = null; paid = 0; ConstructionProgress = 0;
            }
            // Feedback changes only for player-owned losses.
            if (structure.PlayerOwned) Feedback = structure.DisplayName + " destroyed / rebuild to restore its services.";
        }
        public void CancelConstruction()
        {
            chosen = -1;
            if (job != null) { StopCoroutine(job); job = null; }
            if (Building)
            {
                // Destroy takes effect at the end of the frame, so deactivation hides the
                // structure at once. The stored payment is then refunded.
                Building.gameObject.SetActive(false); Object.Destroy(Building.gameObject); Building = null;
                session.AddCredits(paid); Feedback = "Construction cancelled / credits refunded.";
            }
            paid = 0; ConstructionProgress = 0;
        }

        void Update()
        {
            // When the session ends, any build is cancelled with a refund and the preview is
            // hidden, and this repeats every frame.
            if (session.Finished) { CancelConstruction(); if (footprint) footprint.enabled = false; return; }
            // Input is ignored while paused, during a briefing, or without application focus
            // unless QaMode is set.
            if (session.Paused || session.campaign && session.campaign.BriefingOpen || !Application.isFocused && !session.QaMode) return;
            var kb = Keyboard.current; var mouse = Mouse.current;
            if (kb != null) { if (kb.bKey.wasPressedThisFrame) TogglePanel(); if (kb.escapeKey.wasPressedThisFrame) chosen = -1; }
            // Hidden every frame and shown again only when a placement raycast hits.
            if (footprint) footprint.enabled = false;
            if (!Placing || mouse == null || RtsOrders.OverHud(mouse.position.ReadValue())) return;
            // The layer mask 1 limits hits to the Default layer, within 300 units.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(mouse.position.ReadValue()), out var hit, 300f, 1))
            {
                // A valid spot previews at the snapped point in the selection material, an invalid
                // one at the raw hit in the tracer material.
                bool ok = CanConstruct(chosen, hit.point, out var p); var center = ok ? p : hit.point;
                footprint.enabled = true;
                footprint.sharedMaterial = ok ? session.selectionMaterial : session.tracerMaterial;
                var corners = new[] { new Vector3(-3.5f,0,-3.5f), new Vector3(-3.5f,0,3.5f), new Vector3(3.5f,0,3.5f), new Vector3(3.5f,0,-3.5f) };
                for (int i=0;i<4;i++) { var c=center+corners[i]; c.y=Terrain.activeTerrain.SampleHeight(c)+Terrain.activeTerrain.transform.position.y+.13f; footprint.SetPosition(i,c); }
                // Construct runs the full validation again from the raw hit point.
                if (mouse.leftButton.wasPressedThisFrame) { pointerFrame = Time.frameCount; Construct(chosen, hit.point); }
            }
            // Reached only while placing with the pointer off the HUD.
            if (mouse.rightButton.wasPressedThisFrame) { pointerFrame = Time.frameCount; chosen = -1; }
        }

        void OnGUI()
        {
            if (session.campaign && session.campaign.BriefingOpen) return;
            // Scales the GUI from a 1600 pixel reference width, so an 800 pixel screen gives 0.5.
            // The matrix is restored at the end.
            float s = Screen.width / 1600f; var old = GUI.matrix; GUI.matrix = Matrix4x4.Scale(Vector3.one * s);
            GUI.skin.font = session.bodyFont; GUI.skin.label.fontSize = 16; GUI.skin.label.wordWrap = true; GUI.skin.button.fontSize = 17;
            // The background is 385 tall when the panel is open and 90 when closed.
            GUI.color = new Color(.025f,.045f,.065f,.95f); GUI.DrawTexture(new Rect(20,82,302,PanelOpen?385:90), Texture2D.whiteTexture);
            GUI.color = Color.white; GUI.enabled = !session.Paused && !session.Finished;
            if (GUI.Button(new Rect(30,90,282,38), PanelOpen?"Close construction [B]":"Base construction [B]")) TogglePanel();
            GUI.Label(new Rect(30,135,282,38), $"Power {Supply} / {Demand}   /   Income +{IncomePerTick}/5s");
            if (PanelOpen)
            {
                for (int i=0;i<3;i++)
                {
                    // Build buttons stay disabled while a build runs.
                    GUI.enabled = !session.Paused && !session.Finished && Building == null;
                    if (GUI.Button(new Rect(30,184+i*48,282,40), $"{Names[i]} / {Costs[i]} / {Durations[i]}s")) chosen = i;
                }
                // The label shows build progress first, then the placement hint, then feedback.
                GUI.enabled = true; GUI.Label(new Rect(30,334,282,78), Building?$"Building {ConstructionProgress:P0}":Placing?"Click clear, flat terrain near your base. Esc/right-click cancels placement.":Feedback);
                // Only pausing disables the cancel button, so it still works after the session
                // finishes.
                GUI.enabled = !session.Paused;
                if (Building && GUI.Button(new Rect(30,416,282,36), "Cancel build / full refund")) CancelConstruction();
            }
            GUI.enabled = true; GUI.matrix = old;
        }
        void OnDestroy()
        {
            // The footprint and templates are separate root objects, so they are destroyed
            // explicitly.
            if (footprint) Object.Destroy(footprint.gameObject);
            if (templates != null) foreach (var t in templates) if (t) Object.Destroy(t);
        }
    }
}
