/*
 * Drives one real-time-strategy unit on a NavMesh. Orders set route and target state, and each
 * Update drops invalid targets, scans for new ones, fights or follows the current order, then
 * steers by rotating Heading and scaling agent speed by how well the unit faces its path. The
 * agent moves the transform but never rotates it. LateUpdate then tilts vehicles to the slope,
 * yaws any turret toward the combat target and snaps the visual root to terrain height. Enabled
 * units live in the static Active set that target scans read, and Ready gates every agent call
 * until Start has placed the unit on the NavMesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;

namespace SovereignStorm
{
    [RequireComponent(typeof(NavMeshAgent))]
    public sealed class RtsUnit : MonoBehaviour
    {
        /// <summary>
        /// Move ignores enemies entirely, AttackMove engages what it meets on the way, Attack
        /// pursues one assigned target, Hold fires only within plain range and never pathfinds, and
        /// Guard is the idle state reached after arrival or a lost target.
        /// </summary>
        public enum OrderMode
        {
            Guard = 0,
            Move = 1,
            AttackMove = 2,
            Attack = 3,
            Hold = 4,
        }

        /// <summary>
        /// Filled in OnEnable and emptied in OnDisable, so a unit deactivated on death drops out of
        /// every later scan.
        /// </summary>
        public static readonly HashSet<RtsUnit> Active = new();
        public bool playerControlled = true; public bool vehicle; public Transform visualRoot, muzzle;
        public Transform Turret { get; private set; }
        public float TurretYaw { get; private set; }
        /// <summary>
        /// Turret rotation relative to Heading, captured once in Start, so LateUpdate can reapply
        /// yaw on top of whatever orientation the hull has now.
        /// </summary>
        Quaternion turretRestInHeading;
        /// <summary>
        /// Cycle speeds are the ground speeds at which each animation plays at rate 1; Update
        /// divides measured speed by them to set Gait and RunGait.
        /// </summary>
        public Animator animator; public float walkCycleSpeed=1.09f, runCycleSpeed=3.33f, driveCycleSpeed=.95f;
        public float gaitLoopSeconds=1f;
        /// <summary>
        /// turnDegreesPerSecond caps every heading rotation, range also scales the scan and leash
        /// radii, and fireInterval is seconds between shots.
        /// </summary>
        public float turnDegreesPerSecond=240f, maxHealth=100f, health=100f, damage=9f, range=11f, fireInterval=.8f;
        Renderer[] healthRenderers; Transform healthHead;
        public bool Selected { get; private set; }
        public bool AutoEngage=true;
        public OrderMode CurrentOrder { get; private set; }=OrderMode.Guard;
        public RtsUnit Target { get; private set; }
        public MissionStructure StructureTarget { get; private set; }
        public bool HasCombatTarget => Target || StructureTarget;
        Vector3 CombatTargetPosition => Target ? Target.transform.position : StructureTarget ? StructureTarget.AimPoint : transform.position;
        public int ShotsFired { get; private set; }
        public NavMeshAgent Agent { get; private set; }
        public bool HasDestination { get; private set; }
        /// <summary>
        /// path is reused by every CalculatePath; destination is kept so FollowOrder can re-route
        /// after combat; lastPosition feeds the measured speed.
        /// </summary>
        NavMeshPath path; LineRenderer ring; Vector3 destination, lastPosition;
        /// <summary>
        /// nextScan, nextRepath and nextShot are Time.time deadlines; maximumSpeed is the agent
        /// speed captured in Awake and is the base that steering scales.
        /// </summary>
        float nextScan, nextRepath, nextShot, maximumSpeed;
        /// <summary>
        /// Set whenever combat stopped or re-routed the agent, so FollowOrder knows it must restore
        /// the route to destination, or halt, once the target is gone.
        /// </summary>
        bool chasingTarget;

        /// <summary>
        /// Rotation is left to the script so Heading can turn at turnDegreesPerSecond and tilt to
        /// terrain; speed is captured before Update starts rescaling Agent.speed.
        /// </summary>
        void Awake()
        {
            InstallGroundContact();
            path = new NavMeshPath();
            Agent = GetComponent<NavMeshAgent>();
            Agent.updateRotation = false;
            Agent.autoBraking = true;
            maximumSpeed = Agent.speed;
        }
        void Start()
        {
            // Snaps the spawn onto the nearest NavMesh point within 3 units; if none exists the
            // unit is never Ready and stays idle.
            if (TrySample(transform.position, 3f, out var nav))
            {
                transform.position = nav.position;
                // Offsets the agent so the transform sits on the terrain surface, not the baked
                // mesh: mesh point at y 2.0 and terrain at 2.3 give baseOffset 0.3.
                if (Terrain.activeTerrain) Agent.baseOffset = Terrain.activeTerrain.SampleHeight(nav.position)
                                                             + Terrain.activeTerrain.transform.position.y - nav.position.y;
                Agent.enabled = true;
            }
            else Debug.LogError("Unit has no navigable spawn: " + name);
            lastPosition = transform.position;
            if (animator) animator.speed = 1f / gaitLoopSeconds;
            if (vehicle && visualRoot)
            {
                // The turret is matched by exact, case-sensitive name, while the head match below
                // ignores case.
                foreach (var t in visualRoot.GetComponentsInChildren<Transform>())
                    if (t.name == "turret") { Turret = t; break; }
                if (Turret) turretRestInHeading = Quaternion.Inverse(Heading.rotation) * Turret.rotation;
            }
            if (!vehicle && visualRoot)
            {
                foreach (var candidate in visualRoot.GetComponentsInChildren<Transform>())
                    if (candidate.name.Equals("head", System.StringComparison.OrdinalIgnoreCase))
                    {
                        healthHead = candidate; break;
                    }
            }
            // Renderers are cached once, so ones added later never affect the health anchor.
            healthRenderers = visualRoot ? visualRoot.GetComponentsInChildren<Renderer>() : System.Array.Empty<Renderer>();
            CreateRing();
        }

        /// <summary>
        /// Returns the health-bar screen point, preferring head, then turret, then the top of the
        /// combined renderer bounds; false when the point is behind the near plane or nothing is
        /// visible.
        /// </summary>
        public bool TryHealthAnchor(Camera view, out Vector3 screen)
        {
            screen = default; if (!view || healthRenderers == null) return false;
            if (healthHead)
            {
                screen = view.WorldToScreenPoint(healthHead.position + Vector3.up * .24f);
                return screen.z > view.nearClipPlane;
            }
            if (vehicle && Turret)
            {
                screen = view.WorldToScreenPoint(Turret.position + Heading.up * .55f);
                return screen.z > view.nearClipPlane;
            }
            // Merges bounds of enabled, active renderers, then projects all eight corners and
            // keeps the highest screen y, so the bar clears the whole box on screen while x stays
            // at its centre.
            bool valid=false; Bounds bounds=default;
            foreach(var r in healthRenderers){
                if(!r||!r.enabled||!r.gameObject.activeInHierarchy)continue;
                if(!valid){bounds=r.bounds;valid=true;}else bounds.Encapsulate(r.bounds);
            }
            if(!valid)return false;
            screen=view.WorldToScreenPoint(bounds.center); if(screen.z<=view.nearClipPlane)return false;
            float top=float.NegativeInfinity; for(int i=0;i<8;i++){
                // Each bit of i picks a sign per axis: i = 5 (binary 101) gives the corner at (+x,
                // −y, +z).
                var corner=bounds.center+Vector3.Scale(bounds.extents,new Vector3((i&1)==0?-1:1,(i&2)==0?-1:1,(i&4)==0?-1:1));
                var p=view.WorldToScreenPoint(corner); if(p.z<=view.nearClipPlane)return false;
                top=Mathf.Max(top,p.y);
            }
            screen.y=top; return true;
        }
        void OnEnable(){Active.Add(this);} void OnDisable(){Active.Remove(this);Selected=false;}

        /// <summary>
        /// Filtered by this agent's type and area mask, so only points this agent could stand on
        /// count.
        /// </summary>
        public bool TrySample(Vector3 point, float radius, out NavMeshHit hit)
        {
            var filter = new NavMeshQueryFilter {
                agentTypeID = Agent.agentTypeID, areaMask = Agent.areaMask
            };
            return NavMesh.SamplePosition(point, out hit, radius, filter);
        }
        bool Ready => Agent && Agent.enabled && Agent.isOnNavMesh && health > 0f;
        Transform Heading => visualRoot ? visualRoot : transform;
        /// <summary>
        /// Builds a 48-point closed loop in local space, radius 1.55 for vehicles and 0.7
        /// otherwise, 0.08 above the pivot, visible only while Selected.
        /// </summary>
        void CreateRing()
        {
            var child = new GameObject("Selection"); child.transform.SetParent(transform, false);
            ring = child.AddComponent<LineRenderer>(); ring.useWorldSpace = false; ring.loop = true;
            ring.positionCount = 48; ring.widthMultiplier = .045f; ring.material = BattleSession.Instance.selectionMaterial;
            for (int i = 0; i < 48; i++)
            {
                float a = i * Mathf.PI * 2f / 48f; ring.SetPosition(i, new Vector3(Mathf.Cos(a) * (vehicle?1.55f:.7f), .08f, Mathf.Sin(a) * (vehicle?1.55f:.7f)));
            } ring.enabled = Selected;
        }
        /// <summary>
        /// Only player units can be selected; Select(true) on an enemy leaves it unselected.
        /// </summary>
        public void Select(bool value) { Selected = value && playerControlled; if (ring) ring.enabled = Selected; }
        /// <summary>
        /// The goal is sampled within 2 units and partial paths are rejected; on failure the agent
        /// keeps its previous path.
        /// </summary>
        bool SetRoute(Vector3 goal)
        {
            if (!Ready || !TrySample(goal, 2f, out var nav)) return false;
            if (!Agent.CalculatePath(nav.position, path) || path.status != NavMeshPathStatus.PathComplete) return false;
            if (!Agent.SetPath(path)) return false;
            Agent.isStopped = false; return true;
        }
        /// <summary>
        /// A failed route changes no order state; nextScan is zeroed so an attack-move scans on the
        /// very next Update.
        /// </summary>
        public bool MoveTo(Vector3 goal, bool engageOnRoute = false)
        {
            if (!SetRoute(goal)) return false;
            destination = goal; HasDestination = true;
            CurrentOrder = engageOnRoute ? OrderMode.AttackMove : OrderMode.Move;
            Target = null; StructureTarget = null; chasingTarget = false; nextScan = 0f; return true;
        }
        public void Attack(RtsUnit target)
        {
            // Rejects missing, disabled and same-side targets; HasDestination is cleared so losing
            // the target returns the unit to Guard.
            if (!target || !target.isActiveAndEnabled || target.playerControlled == playerControlled) return;
            Target = target; StructureTarget = null; CurrentOrder = OrderMode.Attack; HasDestination = false; nextRepath = 0f;
        }
        public void Attack(MissionStructure target)
        {
            if (!target || !target.CanBeAttackedBy(playerControlled)) return;
            StructureTarget = target; Target = null; CurrentOrder = OrderMode.Attack;
            HasDestination = false; nextRepath = 0f;
        }
        void HaltPath() { if (!Ready) return; Agent.ResetPath(); Agent.isStopped = true; Agent.velocity = Vector3.zero; }
        public void Stop() { HaltPath(); Target = null; StructureTarget = null; HasDestination = chasingTarget = false; CurrentOrder = OrderMode.Hold; nextScan = 0f; }
        /// <summary>
        /// Negative amounts are clamped to zero, and the early return makes death run once;
        /// deactivation removes the unit from Active immediately, destruction follows a second
        /// later.
        /// </summary>
        public void ReceiveDamage(float amount)
        {
            if (health <= 0f) return;
            health = Mathf.Max(0f, health - Mathf.Max(0f, amount)); if (health > 0f) return;
            BattleSession.Instance.Presentation.Destroyed(this);
            BattleSession.Instance.UnitLost(this);
            gameObject.SetActive(false); Destroy(gameObject, 1f);
        }
        bool ValidEnemy(RtsUnit u) => u && u.isActiveAndEnabled && u.health > 0f && u.playerControlled != playerControlled;
        /// <summary>
        /// Scans at most every 0.25 s; the radius is range under Hold and 1.4 × range otherwise
        /// (range 11 gives 15.4, compared squared as 237.16). The nearest enemy unit wins, and
        /// structures are considered only when no unit was found.
        /// </summary>
        void AcquireTarget()
        {
            if (!AutoEngage || Time.time < nextScan || CurrentOrder == OrderMode.Move) return;
            nextScan = Time.time + .25f;
            float search = CurrentOrder == OrderMode.Hold ? range : range * 1.4f, best = search * search;
            foreach (var candidate in Active)
            {
                if (!ValidEnemy(candidate)) continue;
                float distance = (candidate.transform.position - transform.position).sqrMagnitude;
                if (distance < best) { 
                    best = distance; Target = candidate; 
                }
            }
            if (Target) return;
            foreach (var structure in MissionStructure.Active)
            {
                if (!structure.CanBeAttackedBy(playerControlled)) continue;
                float distance = (structure.AimPoint-transform.position).sqrMagnitude;
                if(distance<best) {
                    best=distance;StructureTarget=structure;
                }
            }
        }
        /// <summary>
        /// Samples terrain 1.2 units ahead and behind and 0.7 to each side; the cross product of
        /// the two spans approximates the ground normal. Normals with y at or below 0.65, slopes
        /// steeper than about 49°, fall back to straight up.
        /// </summary>
        Vector3 VehicleSupportNormal()
        {
            var terrain=Terrain.activeTerrain; if(!terrain)return Vector3.up;
            var flatForward=Vector3.ProjectOnPlane(Heading.forward,Vector3.up).normalized;
            var flatRight=Vector3.Cross(Vector3.up,flatForward);
            var c=transform.position;
            var front=c+flatForward*1.20f; var rear=c-flatForward*1.20f;
            var left=c-flatRight*.70f; var right=c+flatRight*.70f;
            front.y=terrain.SampleHeight(front); rear.y=terrain.SampleHeight(rear);
            left.y=terrain.SampleHeight(left); right.y=terrain.SampleHeight(right);
            var normal=Vector3.Cross(front-rear,right-left).normalized;
            return normal.y>.65f?normal:Vector3.up;
        }
        /// <summary>
        /// Keeps the direction's x and z and solves y so the tangent lies in the plane normal to
        /// the surface: normal (0, 0.8, 0.6) and direction (0, 0, 1) give (0, −0.75, 1). A
        /// near-zero direction keeps the current heading.
        /// </summary>
        Quaternion Facing(Vector3 direction)
        {
            var normal=vehicle?VehicleSupportNormal():Vector3.up;
            var tangent=new Vector3(direction.x,
                (-(normal.x*direction.x+normal.z*direction.z))/Mathf.Max(.01f,normal.y),direction.z);
            return tangent.sqrMagnitude>.001f?Quaternion.LookRotation(tangent,normal):Heading.rotation;
        }
        /// <summary>
        /// Returns true only when the target is within range and in line of sight, which Update
        /// treats as fighting. The sight line runs on the Default layer from 1.5 units up, and a
        /// hit on the targeted structure's own collider still counts as visible.
        /// </summary>
        bool FightTarget()
        {
            Vector3 end = CombatTargetPosition, delta = end - transform.position;
            float distance = Vector3.Distance(transform.position, end);
            Vector3 aim = Target ? Target.transform.position + Vector3.up * 1.5f : end;
            bool visible = !Physics.Linecast(transform.position + Vector3.up * 1.5f, aim, out var blocked, 1)
                || (StructureTarget && blocked.collider.GetComponentInParent<MissionStructure>() == StructureTarget);
            if (distance <= range && visible)
            {
                Agent.isStopped = true;
                // Marks the route as disturbed so FollowOrder re-routes to destination once the
                // target is gone.
                if (CurrentOrder != OrderMode.Hold) chasingTarget = true;
                delta.y = 0f;
                if (delta.sqrMagnitude > .01f)
                {
                    // A turreted vehicle keeps its hull still and aims only through TurretYaw,
                    // which LateUpdate turns.
                    if (!vehicle || !Turret) Heading.rotation = Quaternion.RotateTowards(Heading.rotation,
                        Facing(delta), turnDegreesPerSecond * Time.deltaTime);
                    Vector3 firingDirection=vehicle&&Turret
                        ?Quaternion.AngleAxis(TurretYaw,Heading.up)*Heading.forward:Heading.forward;
                    float error=Vector3.Angle(Vector3.ProjectOnPlane(firingDirection,Vector3.up),delta);
                    // Fires only when the firing direction is within 12° (vehicles) or 22°
                    // (infantry) of the target horizontally, and only once per fireInterval.
                    if (error < (vehicle?12:22) && Time.time >= nextShot) {
                        nextShot = Time.time + fireInterval; ShotsFired++;
                        if (Target) { BattleSession.Instance.Fire(this, Target); Target.ReceiveDamage(damage); }
                        else if (StructureTarget) { BattleSession.Instance.Fire(this, StructureTarget); StructureTarget.ReceiveDamage(damage); }
                    }
                }
                return true;
            }
            // Out of range or hidden: Hold drops the target instead of moving, other orders
            // re-path toward it at most every 0.35 s.
            if (CurrentOrder == OrderMode.Hold) { Target = null; StructureTarget = null; return false; }
            if (Time.time >= nextRepath)
            {
                nextRepath = Time.time + .35f;
                Vector3 pursuit = StructureTarget ? StructureTarget.ApproachPoint(transform.position) : Target.transform.position;
                if (SetRoute(pursuit)) chasingTarget = true;
            }
            return false;
        }
        /// <summary>
        /// Runs only without a combat target. With a destination, a disturbed or missing route is
        /// rebuilt at most every 0.35 s, and arrival within stoppingDistance + 0.2 ends in Guard.
        /// Without one, a finished chase or a lost Attack order also ends in Guard.
        /// </summary>
        void FollowOrder()
        {
            if (HasDestination)
            {
                if (chasingTarget || !Agent.hasPath)
                {
                    if (Time.time >= nextRepath)
                    {
                        nextRepath = Time.time + .35f; if (SetRoute(destination)) chasingTarget = false;
                    }
                }
                else if (!Agent.pathPending && Agent.remainingDistance <= Agent.stoppingDistance + .2f)
                {
                    HasDestination = false; CurrentOrder = OrderMode.Guard; HaltPath();
                }
            }
            else if (chasingTarget || CurrentOrder == OrderMode.Attack) { chasingTarget = false; CurrentOrder = OrderMode.Guard; HaltPath(); }
        }

        void InstallGroundContact()
        {
            if(!GetComponent<UnitGroundContact>())gameObject.AddComponent<UnitGroundContact>();
        }
        /// <summary>
        /// Vehicle tilt first rotates toward the slope-fitted orientation at up to 80°/s, then
        /// corrects yaw back to the previous horizontal bearing, so the hull tilts without turning.
        /// </summary>
        void LateUpdate()
        {
            if(vehicle&&visualRoot&&health>0f&&!BattleSession.Instance.Paused){
                var flatForward=Vector3.ProjectOnPlane(Heading.forward,Vector3.up);
                if(flatForward.sqrMagnitude>.001f){
                    var target=Facing(flatForward);
                    var rotation=Quaternion.RotateTowards(Heading.rotation,target,80f*Time.deltaTime);
                    var currentForward=Vector3.ProjectOnPlane(rotation*Vector3.forward,Vector3.up);
                    Heading.rotation=Quaternion.AngleAxis(
                        Vector3.SignedAngle(currentForward,flatForward,Vector3.up),Vector3.up)*rotation;
                }
            }
            if(Turret&&health>0f&& !BattleSession.Instance.Finished){
                // Zero yaw points the turret straight ahead; it returns there when the target is
                // invalid or the order is Move, turning at 90°/s and frozen while paused.
                float desired=0f;
                if((ValidEnemy(Target)||(StructureTarget&&StructureTarget.CanBeAttackedBy(playerControlled)))
                   &&CurrentOrder!=OrderMode.Move){
                    var local=Vector3.ProjectOnPlane(CombatTargetPosition - transform.position,Heading.up);
                    if(local.sqrMagnitude>.001f)desired=Vector3.SignedAngle(Heading.forward,local,Heading.up);
                }
                TurretYaw=Mathf.MoveTowardsAngle(TurretYaw,desired,
                    BattleSession.Instance.Paused?0f:90f*Time.deltaTime);
                Turret.rotation=Quaternion.AngleAxis(TurretYaw,Heading.up)*Heading.rotation*turretRestInHeading;
            }
            if(!visualRoot||!Terrain.activeTerrain)return;
            var terrain=Terrain.activeTerrain;
            // Keeps the visible model on the terrain under the transform and shifts the selection
            // ring by the same amount so it sits on the ground.
            var p=visualRoot.position;p.y=terrain.SampleHeight(transform.position)+terrain.transform.position.y;
            visualRoot.position=p;
            if(ring){
                var rp=ring.transform.localPosition; rp.y=p.y-transform.position.y;
                ring.transform.localPosition=rp;
            }
        }
        void Update()
        {
            // Resetting lastPosition while paused keeps the measured speed from spiking on resume.
            if (!Ready || BattleSession.Instance.Paused) { lastPosition = transform.position; return; }
            if (BattleSession.Instance.Finished) { HaltPath(); return; }
            if (!ValidEnemy(Target)) Target = null;
            if(StructureTarget&&!StructureTarget.CanBeAttackedBy(playerControlled))StructureTarget=null;
            // The attack-move leash is 1.6 × range (2.56 is 1.6 squared): range 11 drops targets
            // beyond 17.6.
            if (CurrentOrder == OrderMode.AttackMove && HasCombatTarget && (CombatTargetPosition - transform.position).sqrMagnitude > range*range*2.56f) {
                Target = null; StructureTarget = null;
            }
            if (!HasCombatTarget) AcquireTarget();
            bool fighting = HasCombatTarget && CurrentOrder != OrderMode.Move && FightTarget();
            // Checked again after FightTarget, because a Hold unit may have just dropped its
            // target.
            if (!HasCombatTarget) FollowOrder();
            if (!fighting && Agent.hasPath && CurrentOrder != OrderMode.Hold)
            {
                var steer = Agent.desiredVelocity;
                // Vehicles always steer toward the next path corner; infantry use desired velocity
                // unless it is nearly zero.
                if (steer.sqrMagnitude < .01f || vehicle) steer = Agent.steeringTarget - transform.position;
                steer.y = 0f;
                if (steer.sqrMagnitude > .01f)
                {
                    float error = Vector3.Angle(Vector3.ProjectOnPlane(Heading.forward, Vector3.up), steer);
                    Heading.rotation = Quaternion.RotateTowards(Heading.rotation,
                        Facing(steer), turnDegreesPerSecond * Time.deltaTime);
                    // Errors up to 20° give full speed, 55° gives 0.5 (0.25 for vehicles after
                    // squaring), and 90° or more gives zero; past 85° or 75° the agent stops so
                    // the unit turns in place.
                    float alignment = Mathf.Clamp01((90f - error) / 70f);
                    Agent.speed = maximumSpeed * (vehicle ? alignment * alignment : alignment);
                    Agent.isStopped = error > (vehicle ? 85 : 75);
                }
            }
            float measured = Vector3.ProjectOnPlane(transform.position - lastPosition, Vector3.up).magnitude
                             / Mathf.Max(.0001f, Time.deltaTime);
            // Horizontal speed from displacement, capped at 1.25 × maximum so a position snap
            // cannot drive the animations wildly.
            measured = Mathf.Min(measured, maximumSpeed * 1.25f); lastPosition = transform.position;
            if (animator)
            {
                animator.SetFloat("Speed", measured / Mathf.Max(.01f, maximumSpeed), .12f, Time.deltaTime);
                animator.SetFloat("Gait", Mathf.Clamp(measured / Mathf.Max(.01f, vehicle ? driveCycleSpeed : walkCycleSpeed), .1f, 4f),
                    .12f, Time.deltaTime);
                animator.SetFloat("RunGait", Mathf.Clamp(measured / Mathf.Max(.01f, runCycleSpeed), .1f, 2f), .12f, Time.deltaTime);
                animator.SetBool("Firing", fighting);
            }
        }
    }
}
