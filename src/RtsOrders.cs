/*
 * Turns mouse and keyboard input into selection and orders for player units. Left-drag box-selects
 * units, and a left click picks a unit or inspects a structure. Right-click attacks an enemy unit
 * or building or moves the selection, and F arms an attack-move that the next left release spends.
 * Each frame, Update first drops a destroyed structure and any destroyed or disabled units, then
 * stops, disarming drag and attack-move, while input is blocked. OverHud gates clicks so HUD
 * regions swallow them, and MoveFormation spreads the selection over a grid around the goal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SovereignStorm
{
    public sealed class RtsOrders : MonoBehaviour
    {
        public Camera view;
        public LayerMask groundMask = 1;
        public float formationSpacing = 2.8f;
        public string Feedback { get; private set; } = "Drag to select  /  right-click to move or attack";
        public MissionStructure SelectedStructure { get; private set; }
        public readonly List<RtsUnit> selected = new List<RtsUnit>();
        public bool AttackMoveArmed => attackMoveArmed;
        Vector2 dragStart; bool dragging; bool attackMoveArmed;
        /// <summary>
        /// Reports whether a bottom-up screen position lies over a HUD region: the structure panel
        /// while a structure is inspected, the base panel on the left (taller when open), a strip
        /// along the top and bottom, or the tactical panel.
        /// </summary>
        public static bool OverHud(Vector2 position)
        {
            if (BattleSession.Instance && BattleSession.Instance.orders && BattleSession.Instance.orders.SelectedStructure)
            {
                // This check uses raw bottom-up pixels scaled from the reference width; on a
                // 3200-pixel-wide screen hudScale is 2, so the panel starts at x 1880 and spans y
                // 220 to 520.
                float hudScale = Screen.width / 1600f; if (position.x >= 940f * hudScale && position.y >= 110f * hudScale && position.y <= 260f * hudScale) return true;
            }
            // Layout is scaled from a 1600-pixel-wide reference. Mouse y counts from the bottom,
            // so y flips it to count from the top, as the panels do.
            float scale = Screen.width / 1600f; float x = position.x / scale, y = (Screen.height - position.y) / scale;
            BaseManager b = BattleSession.Instance ? BattleSession.Instance.Base : null;
            // Base panel bounds are in top-down reference units and reach 475 when the panel is
            // open, otherwise 174.
            if (b && x < 330f && y > 80f && y < (b.PanelOpen ? 475f : 174f)) return true;
            // The top strip is 64 and the bottom strip 110 reference pixels, both tested in raw
            // pixels, while the tactical panel gets the converted top-down reference point.
            return position.y > Screen.height - 64f * scale || position.y < 110f * scale || BattleSession.OverTacticalPanel(new Vector2(x, y));
        }

        void Awake() { if (!view) view = Camera.main; }
        void Update()
        {
            if (SelectedStructure && !SelectedStructure.Alive) { Feedback = SelectedStructure.DisplayName + " destroyed"; SelectedStructure = null; }
            // The negated check also catches destroyed Unity objects still held in the list, since
            // their null test reports them as missing.
            int removed = selected.RemoveAll(x => !x || !x.isActiveAndEnabled);
            if (removed > 0) Feedback = string.Format("{0} units selected", selected.Count);
            // Because && binds tighter than ||, losing window focus only blocks input when QA mode
            // is off.
            var m = Mouse.current; if (m == null || !view || !Application.isFocused && !BattleSession.Instance.QaMode || BattleSession.Instance.Paused || BattleSession.Instance.Finished || BattleSession.Instance.Base && BattleSession.Instance.Base.PointerBlocked) { dragging = false; attackMoveArmed = false; return; }
            if (Keyboard.current != null)
            {
                // Attack-move only arms with a non-empty selection.
                if (Keyboard.current.fKey.wasPressedThisFrame) { attackMoveArmed = selected.Count > 0; Feedback = attackMoveArmed ? "Attack-move: click a destination" : "Select units first"; }
                if (Keyboard.current.escapeKey.wasPressedThisFrame) attackMoveArmed = false;
                if (Keyboard.current.hKey.wasPressedThisFrame) { attackMoveArmed = false; foreach (var u in selected) u.Stop(); Feedback = "Holding ground - engage enemies in range"; }
                if (Keyboard.current.xKey.wasPressedThisFrame) { attackMoveArmed = false; foreach (var u in selected) u.Stop(); Feedback = "Squad holding position"; }
                if (Keyboard.current.aKey.wasPressedThisFrame && Keyboard.current.ctrlKey.isPressed) SelectAll();
            }
            Vector2 p = m.position.ReadValue();
            // A drag only starts off the HUD, and a release with no matching press leaves dragging
            // false and is ignored.
            if (m.leftButton.wasPressedThisFrame && !OverHud(p)) { dragStart = p; dragging = true; }
            if (m.leftButton.wasReleasedThisFrame && dragging)
            {
                dragging = false;
                // Releasing over the HUD cancels an armed attack-move and leaves the selection
                // untouched.
                if (OverHud(p)) { attackMoveArmed = false; return; }
                // An armed attack-move consumes the release without changing selection; a missed
                // ground raycast still disarms it, with no order given.
                if (attackMoveArmed)
                {
                    attackMoveArmed = false;
                    if (!OverHud(p) && Physics.Raycast(view.ScreenPointToRay(p), out RaycastHit destinationHit, 300, groundMask))
                    {
                        int moving = MoveFormation(destinationHit.point, true);
                        Feedback = $"Attack-move ordered: {moving}/{selected.Count}";
                        BattleSession.Instance.CommandSound(moving > 0);
                    }
                    return;
                }
                // Without Shift the old selection is cleared first; with Shift, a box adds units
                // and a click toggles one.
                bool add = Keyboard.current != null && Keyboard.current.shiftKey.isPressed; if (!add) Clear();
                // A release more than 10 pixels from the press is a box selection, anything
                // shorter a click.
                if (Vector2.Distance(p, dragStart) > 10f)
                {
                    Rect box = Rect.MinMaxRect(Mathf.Min(p.x, dragStart.x), Mathf.Min(p.y, dragStart.y), Mathf.Max(p.x, dragStart.x), Mathf.Max(p.y, dragStart.y));
                    // s.z > 0 skips units behind the camera, and the projected point shares the
                    // mouse's bottom-up pixel space, so it is tested against the box directly.
                    foreach (RtsUnit u in RtsUnit.Active) { Vector3 s = view.WorldToScreenPoint(u.transform.position); if (s.z > 0 && box.Contains(s)) Pick(u, false); }
                }
                else if (Physics.Raycast(view.ScreenPointToRay(p), out RaycastHit hit, 300))
                {
                    // A live structure wins over a unit under the same hit, and a later Pick
                    // clears SelectedStructure again.
                    MissionStructure ms = hit.collider.GetComponentInParent<MissionStructure>();
                    if (ms && ms.Alive) SelectedStructure = ms;
                    else Pick(hit.collider.GetComponentInParent<RtsUnit>(), add);
                }
                Feedback = SelectedStructure ? "Inspecting " + SelectedStructure.DisplayName : $"{selected.Count} units selected";
                if (selected.Count > 0 || SelectedStructure) BattleSession.Instance.SelectionSound();
            }
            if (m.rightButton.wasPressedThisFrame && !OverHud(p) && selected.Count > 0)
            {
                attackMoveArmed = false;
                Ray ray = view.ScreenPointToRay(p);
                // Both raycasts hit all layers, so the nearest collider decides both targets, and
                // an enemy unit is preferred to a building.
                RtsUnit enemyUnit = Physics.Raycast(ray, out RaycastHit unitHit, 300) ? unitHit.collider.GetComponentInParent<RtsUnit>() : null;
                MissionStructure enemyBuilding = Physics.Raycast(ray, out RaycastHit structureHit, 300) ? structureHit.collider.GetComponentInParent<MissionStructure>() : null;
                if (enemyUnit && !enemyUnit.playerControlled) { foreach (RtsUnit u in selected) u.Attack(enemyUnit); Feedback = "Engaging marked target"; }
                else if (enemyBuilding && !enemyBuilding.PlayerOwned) { if (enemyBuilding.CanBeAttackedBy(true)) { foreach (RtsUnit u in selected) u.Attack(enemyBuilding); Feedback = "Attacking enemy " + enemyBuilding.DisplayName; BattleSession.Instance.CommandSound(true); } else { Feedback = "Protected archive / occupy the objective zone"; BattleSession.Instance.CommandSound(false); } }
                else if (Physics.Raycast(ray, out RaycastHit hit, 300, groundMask)) { int moving = MoveFormation(hit.point); Feedback = moving > 0 ? $"Moving {moving} units in formation" : "No complete route to that location"; BattleSession.Instance.CommandSound(moving > 0); }
            }
        }
        /// <summary>
        /// Returns how many units accepted their MoveTo. With 5 units, columns is ceil(sqrt 5) = 3
        /// and rows is 2; slot 4 lands in column 1 with sideways offset 0 and in row 1, half a
        /// spacing further along dir.
        /// </summary>
        public int MoveFormation(Vector3 goal, bool attackMove = false)
        {
            var pool = new List<RtsUnit>(selected); int moving = 0;
            int columns = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(pool.Count))); float rows = Mathf.CeilToInt(pool.Count / (float)columns);
            float spacing = formationSpacing; Vector3 centroid = Vector3.zero;
            // Spacing grows so that slots are at least one agent diameter plus 0.5 apart.
            foreach (RtsUnit u in pool) { centroid += u.transform.position; spacing = Mathf.Max(spacing, u.Agent.radius * 2f + .5f); }
            if (pool.Count > 0) centroid /= pool.Count;
            // When the goal is almost at the group centre, world forward is used so a near-zero
            // vector is not normalized.
            Vector3 dir = goal - centroid; dir.y = 0; if (dir.sqrMagnitude < .1f) dir = Vector3.forward; dir.Normalize();
            Vector3 right = Vector3.Cross(Vector3.up, dir);
            for (int i = 0; i < selected.Count; i++)
            {
                Vector3 p = goal + right * ((i % columns - (columns - 1) * .5f) * spacing) + dir * ((i / columns - (rows - 1) * .5f) * spacing);
                // Slot height is snapped to the active terrain, including the terrain's own
                // offset.
                if (Terrain.activeTerrain) p.y = Terrain.activeTerrain.SampleHeight(p) + Terrain.activeTerrain.transform.position.y;
                int best = 0; float bestDistance = float.PositiveInfinity;
                // Greedy nearest match: each slot takes the closest unit still in the pool, and
                // removal keeps any unit from being used twice.
                for (int j = 0; j < pool.Count; j++) { float distance = (pool[j].transform.position - p).sqrMagnitude; if (distance < bestDistance) { best = j; bestDistance = distance; } }
                RtsUnit unit = pool[best]; pool.RemoveAt(best);
                if (unit.MoveTo(p, attackMove)) moving++;
            }
            return moving;
        }
        /// <summary>
        /// Ignores null and non-player units; with toggle, a selected unit is removed, and
        /// otherwise a unit is added only if not already present.
        /// </summary>
        void Pick(RtsUnit u, bool toggle = false)
        {
            if (!u || !u.playerControlled) return;
            SelectedStructure = null;
            if (toggle && selected.Remove(u)) u.Select(false);
            else if (!selected.Contains(u)) { selected.Add(u); u.Select(true); }
        }
        /// <summary>
        /// The unit selection is always cleared, and a dead or null structure leaves nothing
        /// selected and Feedback unchanged.
        /// </summary>
        public void InspectStructure(MissionStructure structure) { Clear(); if (structure && structure.Alive) { SelectedStructure = structure; Feedback = "Inspecting " + structure.DisplayName; } }
        public void SelectAll() { Clear(); foreach (RtsUnit u in RtsUnit.Active) Pick(u); Feedback = SelectedStructure ? "Inspecting " + SelectedStructure.DisplayName : $"{selected.Count} units selected"; if (selected.Count > 0 || SelectedStructure) BattleSession.Instance.SelectionSound(); }
        /// <summary>
        /// Each unit that still exists is told it is deselected before the list is emptied.
        /// </summary>
        void Clear() { SelectedStructure = null; foreach (RtsUnit u in selected) if (u) u.Select(false); selected.Clear(); }
        void OnDisable() { Clear(); }
        void OnGUI()
        {
            if (!dragging || Mouse.current == null) return;
            // GUI coordinates run top-down, so the drag box's y values are flipped against
            // Screen.height.
            Vector2 p = Mouse.current.position.ReadValue(); Rect r = Rect.MinMaxRect(Mathf.Min(p.x, dragStart.x), Screen.height - Mathf.Max(p.y, dragStart.y), Mathf.Max(p.x, dragStart.x), Screen.height - Mathf.Min(p.y, dragStart.y));
            GUI.color = new Color(.2f, .7f, 1, .2f); GUI.DrawTexture(r, Texture2D.whiteTexture); GUI.color = Color.white;
        }
    }
}
