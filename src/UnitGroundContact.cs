/*
 * Leaves ground marks under a unit once per frame, after default-order scripts have moved it.
 * Vehicles lay two continuous tread tracks with a fixed mark spacing. Infantry leave one footprint
 * at each foot touchdown, and touchdowns are worked out from the Walk/Run animation phase. The
 * last position and heading are carried between frames. This state is reset whenever marking is
 * inactive or the unit jumps, so no track is drawn across a gap.
 */
using UnityEngine;

namespace SovereignStorm
{
    [DefaultExecutionOrder(50), RequireComponent(typeof(RtsUnit))]
    public sealed class UnitGroundContact : MonoBehaviour
    {
        /// <summary>
        /// Per-foot state across frames: whether the foot was planted last frame, and where its
        /// last print was placed.
        /// </summary>
        private struct FootContact
        {
            public bool planted, hasPrint;
            public Vector3 lastPrint;
        }
        /// <summary>
        /// Distance between consecutive tread marks, in world units.
        /// </summary>
        private const float TreadPitch = .205f;
        private RtsUnit unit; private Transform leftFoot, rightFoot; private Vector3 lastPosition, lastForward; private float leftCarry, rightCarry; private FootContact left, right; private bool initialized;
        private void Start()
        {
            // Foot bones are looked up only for infantry with a visual root. If a bone is not
            // found it stays null, and Foot then places no print for it.
            unit = GetComponent<RtsUnit>(); if (unit.vehicle || !unit.visualRoot) return;
            foreach (var t in unit.visualRoot.GetComponentsInChildren<Transform>())
            {
                if (t.name == "foot.L") leftFoot = t;
                if (t.name == "foot.R") rightFoot = t;
            }
        }
        private void LateUpdate()
        {
            if (!unit || !unit.visualRoot) return;
            var marks = GroundMarks.Active; var session = BattleSession.Instance;
            var position = transform.position;
            var forward = Vector3.ProjectOnPlane(unit.visualRoot.forward, Vector3.up).normalized;
            float travel = Vector3.ProjectOnPlane(position - lastPosition, Vector3.up).magnitude;
            // A jump counts as travel above max(0.75, 6·dt): at dt 0.02 the limit is 0.75, at dt
            // 0.2 it is 1.2. The first frame also counts as a jump, since no previous position
            // exists.
            bool discontinuity = !initialized || travel > Mathf.Max(.75f, 6f * Time.deltaTime);
            bool active = marks && marks.Ready && session && !session.Paused && !session.Finished && unit.health > 0;
            if (!active || discontinuity)
            {
                // The current pose becomes the new start point and partial tread distances are
                // cleared, so marking resumes cleanly on the next frame.
                initialized = true; lastPosition = position; lastForward = forward; leftCarry = rightCarry = 0; left = right = default; return;
            }
            if (unit.vehicle)
            {
                // Cross(up, forward) points to the unit's right, so −0.82 and 0.82 place the two
                // treads 0.82 to the left and right of the centre.
                Tread(marks, position, forward, -.82f, ref leftCarry);
                Tread(marks, position, forward, .82f, ref rightCarry);
            }
            else SampleInfantry(marks, forward, travel);
            lastPosition = position; lastForward = forward;
        }
        private void Tread(GroundMarks marks, Vector3 position, Vector3 forward, float side, ref float carry)
        {
            // Each tread spans from last frame's offset point to this frame's, so turning in place
            // still lays marks along the arc.
            var start = lastPosition + Vector3.Cross(Vector3.up, lastForward) * side;
            var end = position + Vector3.Cross(Vector3.up, forward) * side;
            var span = Vector3.ProjectOnPlane(end - start, Vector3.up); float length = span.magnitude;
            if (length < .001f) return;
            // carry is the distance already covered since the last mark, so the first new mark
            // falls at pitch minus carry. With carry 0.1 and length 0.5, marks land at 0.105 and
            // 0.31, and carry becomes Repeat(0.6, 0.205) = 0.19.
            for (float distance = TreadPitch - carry; distance <= length; distance += TreadPitch)
            {
                float t = distance / length;
                marks.Place(Vector3.Lerp(start, end, t), Vector3.Lerp(lastForward, forward, t), false);
            }
            carry = Mathf.Repeat(carry + length, TreadPitch);
        }
        private void SampleInfantry(GroundMarks marks, Vector3 forward, float travel)
        {
            // Footprints need an animator outside a transition, and movement above 0.12 units per
            // second. Clearing planted here makes the next plant count as a touchdown.
            if (!unit.animator || unit.animator.IsInTransition(0) || Time.deltaTime <= 0 || travel <= .12f * Time.deltaTime) { left.planted = right.planted = false; return; }
            var state = unit.animator.GetCurrentAnimatorStateInfo(0);
            // Any state other than Run or Walk returns without touching the planted flags.
            bool run = state.IsName("Run"); if (!run && !state.IsName("Walk")) return;
            // The state time is scaled to 10 steps per loop for Run or 6 for Walk, offset by 0.18
            // and wrapped to [0,1). For example, run time 0.05 gives 0.68.
            float cycle = Mathf.Repeat(state.normalizedTime * (run ? 10 : 6) + .18f, 1f);
            float duty = run ? .36f : .55f;
            Foot(marks, leftFoot, forward, cycle < duty, ref left);
            // The right foot uses the same cycle shifted by half, so the feet alternate. A foot
            // counts as planted while its phase is below the duty fraction.
            Foot(marks, rightFoot, forward, Mathf.Repeat(cycle + .5f, 1f) < duty, ref right);
        }
        private static void Foot(GroundMarks marks, Transform foot, Vector3 forward, bool planted, ref FootContact state)
        {
            // A print is made only on the frame a foot goes from lifted to planted. The flag is
            // updated even when the bone is missing.
            bool touchdown = planted && !state.planted; state.planted = planted;
            if (!foot || !touchdown) return;
            var estimated = foot.position + forward * .055f;
            var separation = Vector3.ProjectOnPlane(estimated - state.lastPrint, Vector3.up);
            // A touchdown within about 0.19 units of the same foot's last print (squared distance
            // under 0.036) is skipped.
            if (state.hasPrint && separation.sqrMagnitude < .036f) return;
            // true marks a footprint, while Tread passes false.
            marks.Place(estimated, forward, true); state.hasPrint = true; state.lastPrint = estimated;
        }
    }
}
