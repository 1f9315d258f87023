/*
 * Holds health, ownership and repair state for a mission building, and keeps every enabled
 * instance in the static Active set. Damage lowers health until the building notifies the battle
 * session and removes itself. A paid repair instead heals it over six seconds in a coroutine.
 * Ownership drives tinting: ConfigureTeam recolors blue or emissive material slots through
 * per-renderer property blocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SovereignStorm
{
    public sealed class MissionStructure : MonoBehaviour
    {
        public static readonly HashSet<MissionStructure> Active=new HashSet<MissionStructure>();
        public bool PlayerOwned=true,Complete=true,ObjectiveProtected;
        public string role;
        /// <summary>
        /// A health below zero means unset, and Awake then starts the structure at full health.
        /// </summary>
        public float maxHealth=800,health=-1;
        private Coroutine repairs;
        public bool Repairing{get;private set;}
        public float RepairProgress{get;private set;}
        public bool Alive=>isActiveAndEnabled&&health>0;
        public Material material{get{var own=GetComponentInChildren<Renderer>();return own?own.sharedMaterial:null;}}
        public string DisplayName=>role!=null&&role.Contains("reactor")?"Reactor":
            role!=null&&role.Contains("depot")?"Vehicle depot":"Command relay";
        public int ConstructionKind=>role!=null&&role.Contains("depot")?0:
            role!=null&&role.Contains("reactor")?1:2;
        /// <summary>
        /// This is the missing fraction of health times 35% of the kind's build cost, rounded up:
        /// at 200 of 800 health and a cost of 400 it gives ceil(0.75*400*0.35)=105.
        /// </summary>
        public int RepairCost=>Mathf.CeilToInt(Mathf.Clamp01((maxHealth-health)/Mathf.Max(1,maxHealth))*
            BaseManager.Costs[ConstructionKind]*.35f);
        public Vector3 AimPoint
        {
            get
            {
                return TryGetComponent<Collider>(out var collider)?collider.bounds.center:
                    transform.position+Vector3.up*2;
            }
        }
        private void Awake()
        {
            maxHealth=Mathf.Max(1,maxHealth);
            if(health<0)health=maxHealth;
        }
        private void OnEnable(){Active.Add(this);ConfigureTeam();}
        /// <summary>
        /// Runs again at Start so that ownership set after enabling is reflected before the first
        /// Update.
        /// </summary>
        private void Start(){ConfigureTeam();}
        private void OnDisable()
        {
            Active.Remove(this);
            if(repairs!=null)StopCoroutine(repairs);
            repairs=null;Repairing=false;RepairProgress=0;
        }
        public void ConfigureTeam()
        {
            foreach(var renderer in GetComponentsInChildren<Renderer>())
            {
                var materials=renderer.sharedMaterials;
                for(int slot=0;slot<materials.Length;slot++)
                {
                    if(!materials[slot])continue;
                    var color=materials[slot].GetColor("_BaseColor");
                    // Only slots that are emissive or clearly blue (blue above twice red and above
                    // 0.4) carry team color; all other slots are left alone.
                    if(!materials[slot].IsKeywordEnabled("_EMISSION")&&
                        (color.b<=color.r*2||color.b<=.4f))continue;
                    if(PlayerOwned){renderer.SetPropertyBlock(null,slot);continue;}
                    var block=new MaterialPropertyBlock();
                    var enemy=ObjectiveProtected?new Color(1,.65f,.13f):new Color(1,.12f,.04f);
                    block.SetColor("_BaseColor",enemy);
                    block.SetColor("_EmissionColor",enemy*1.8f);
                    renderer.SetPropertyBlock(block,slot);
                }
            }
        }
        public bool CanBeAttackedBy(bool friendly)=>Alive&&!ObjectiveProtected&&PlayerOwned!=friendly;
        public void ResetIntegrity()
        {
            health=maxHealth;
            Repairing=false;RepairProgress=0;
        }
        public Vector3 ApproachPoint(Vector3 from)
        {
            var outward=from-transform.position;outward.y=0;
            // When there is no horizontal direction from the pivot, world back (-z) is used
            // instead.
            if(outward.sqrMagnitude<.01f)outward=Vector3.back;outward.Normalize();
            float standoff=4.8f;
            // Stands 1.7 units beyond the collider's larger horizontal half-extent, or 4.8 units
            // when there is no collider.
            if(TryGetComponent<Collider>(out var collider))standoff=Mathf.Max(collider.bounds.extents.x,collider.bounds.extents.z)+1.7f;
            var point=transform.position+outward*standoff;
            if(Terrain.activeTerrain)point.y=Terrain.activeTerrain.SampleHeight(point)+Terrain.activeTerrain.transform.position.y;
            return point;
        }
        // A structure hit is resolved to its actual collider surface so
        // impact feedback does not float in mid-air from the shooter's
        // side of the model.
        public Vector3 ImpactPoint(Vector3 from)
        {
            if(TryGetComponent<Collider>(out var collider)&&
                collider.Raycast(new Ray(from,(AimPoint-from).normalized),out var hit,300f))
                return hit.point+(from-AimPoint).normalized*.08f;
            return AimPoint;
        }
        public void ReceiveDamage(float damage)
        {
            if(!Alive||ObjectiveProtected||damage<=0)return;
            // Health clamps at zero, and only the hit that reaches zero runs the loss handling
            // below, because later hits fail the Alive check.
            health=Mathf.Max(0,health-damage);if(health>0)return;
            var session=BattleSession.Instance;
            if(session)
            {
                session.Base?.NotifyStructureLost(this);
                session.Presentation.StructureDestroyed(this);
            }
            // Deactivation triggers OnDisable, which leaves Active and stops any repair at once,
            // while the object itself is destroyed a second later.
            gameObject.SetActive(false);Destroy(gameObject,1);
        }
        public bool TryRepair()
        {
            var session=BattleSession.Instance;
            if(!session||!Alive||!PlayerOwned||!Complete||ObjectiveProtected||Repairing||
                health>=maxHealth-.001f||session.Paused||session.Finished)return false;
            int cost=RepairCost;
            if(cost<=0||!session.TrySpend(cost))return false;
            Repairing=true;repairs=StartCoroutine(RepairTimer(maxHealth-health));
            session.CommandSound(true);
            return true;
        }
        /// <summary>
        /// Heals amount, the damage measured when the repair began, evenly over six seconds: from
        /// 500 of 800 health it adds 50 per second. Damage taken meanwhile is not made up, and the
        /// loop ends early on full health, death or a finished session.
        /// </summary>
        private IEnumerator RepairTimer(float amount)
        {
            float elapsed=0;
            while(elapsed<6&&Alive&&health<maxHealth&&BattleSession.Instance&&!BattleSession.Instance.Finished)
            {
                float step=Mathf.Min(Time.deltaTime,6-elapsed);elapsed+=step;
                health=Mathf.Min(maxHealth,health+amount*step/6);
                RepairProgress=elapsed/6;yield return null;
            }
            if(Mathf.Abs(maxHealth-health)<.05f)health=maxHealth;
            Repairing=false;RepairProgress=0;repairs=null;
        }
    }
}
