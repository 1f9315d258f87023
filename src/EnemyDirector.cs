/*
 * Runs the computer opponent's economy, production and raids on a clock that advances only while
 * the session is live, unpaused and free of a briefing. Income is read from the opponent's
 * finished, living structures every five clock seconds. Units are paid for up front, trained,
 * spawned beside a depot and queued until their agent can walk to a fixed defensive rally point. A
 * separate timer sends idle guards on raids, with a timed banner and an optional alert sound.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace SovereignStorm
{
    public sealed class EnemyDirector : MonoBehaviour
    {
        public int initialCredits = 240, maximumArmy = 16;
        public GameObject[] prefabs;
        public AudioClip raidAlert;
        public float productionWarmup = 15, raidWarmup = 60, raidInterval = 45;
        public readonly List<RtsUnit> LastRaid = new();
        BattleSession session;
        AudioSource voice;
        /// <summary>
        /// Times are measured on Clock, not Time.time, so they freeze with it; the first income
        /// arrives once Clock reaches 5.
        /// </summary>
        float nextIncome = 5, nextTraining, nextRaid, trainingSeconds, alertUntil;
        /// <summary>
        /// Credits held by the unit now training; nonzero means training is under way, and this is
        /// the amount CancelTraining refunds.
        /// </summary>
        int paid;
        bool tank;
        readonly List<RtsUnit> pendingRally = new();
        public int Credits { get; private set; }
        public int Spawned { get; private set; }
        public int IncomeEarned { get; private set; }
        public int Spent { get; private set; }
        public int Refunded { get; private set; }
        public bool AlertPlaying => voice && voice.isPlaying;
        public int RaidsIssued { get; private set; }
        public float Clock { get; private set; }
        public float TrainingProgress { get; private set; }
        public bool Training => paid > 0;
        public bool ActiveForRun { get; private set; }
        public bool Halted => !ActiveForRun || !session || session.Finished;
        public int ArmyCount => RtsUnit.Active.Count(u => !u.playerControlled);
        /// <summary>
        /// Online needs at least one qualifying depot and enough reactor supply for demand; for
        /// example one reactor, one depot and one relay give supply 100 against demand 55 and an
        /// income of 60 per tick.
        /// </summary>
        public bool Online { get { ReadEconomy(out int s, out int d, out _, out bool depot); return depot && s >= d; } }
        public int IncomePerTick { get { ReadEconomy(out int s, out int d, out int i, out bool depot); return depot && s >= d ? i : 0; } }
        void Awake() => session = GetComponent<BattleSession>();

        void Start()
        {
            ActiveForRun = !session.QaMode || System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-enemy-qa") >= 0;
            Credits = initialCredits;
            nextTraining = productionWarmup; nextRaid = raidWarmup;
            if (raidAlert)
            {
                voice = gameObject.AddComponent<AudioSource>();
                voice.playOnAwake = false;
                voice.spatialBlend = 0;
                voice.volume = 0.3f;
            }
        }

        void ReadEconomy(out int supply, out int demand, out int income, out bool depot)
        {
            income = demand = supply = 0; depot = false;
            foreach (var s in MissionStructure.Active)
            {
                // Only structures that are not player-owned, not objective-protected, complete and
                // alive count; a role string may match several branches.
                if (!(!s.PlayerOwned && !s.ObjectiveProtected && s.Complete && s.Alive)) continue;
                if (s.role.Contains("reactor")) supply += 100;
                if (s.role.Contains("depot")) { depot = true; demand += 35; income += 40; }
                if (s.role.Contains("relay")) { demand += 20; income += 20; }
            }
        }

        void Update()
        {
            if (!ActiveForRun || !session) return;
            if (session.Finished) { CancelTraining(); return; }
            if (session.Paused || (session.campaign && session.campaign.BriefingOpen)) return;
            Clock += Time.deltaTime;
            // Walks backwards so RemoveAt does not skip entries; units stay queued until their
            // agent is enabled and on the NavMesh, which may not hold on the frame they spawn, and
            // destroyed ones are dropped.
            for (int i = pendingRally.Count - 1; i >= 0; i--)
            {
                RtsUnit deferred = pendingRally[i];
                if (!deferred) pendingRally.RemoveAt(i);
                else if (deferred.Agent && deferred.Agent.enabled && deferred.Agent.isOnNavMesh)
                {
                    deferred.MoveTo(DefensiveRally(), true);
                    pendingRally.RemoveAt(i);
                }
            }
            if (Clock >= nextIncome)
            {
                nextIncome = Clock + 5f;
                int gain = IncomePerTick;
                Credits += gain;
                IncomeEarned += gain;
            }
            // Losing every depot refunds the current payment, while falling short on supply only
            // pauses progress with the credits still held.
            bool depot = MissionStructure.Active.Any(s => !s.PlayerOwned && !s.ObjectiveProtected && s.Complete && s.Alive && s.role.Contains("depot"));
            if (!depot) CancelTraining();
            else if (Training)
            {
                // Heavy units take 6 seconds, others 3; if deployment fails at full progress, the
                // unit stays paid and retries every frame.
                if (Online) { trainingSeconds += Time.deltaTime; TrainingProgress = Mathf.Clamp01(trainingSeconds / (tank ? 6f : 3f)); if (TrainingProgress >= 1 && TryDeploy()) { paid = 0; trainingSeconds = 0; TrainingProgress = 0; Spawned++; nextTraining = Clock + 7f; } }
            }
            else if (Clock >= nextTraining && Online && ArmyCount < maximumArmy && prefabs != null && prefabs.Length == 2)
            {
                // Every third unit is heavy: with Spawned at 2 the check is 3 % 3 == 0, so it
                // costs 600 instead of 180. Spawned only rises on deployment, so refunded attempts
                // do not shift the pattern.
                bool heavy = (Spawned + 1) % 3 == 0;
                int cost = heavy ? 600 : 180;
                if (Credits >= cost) { Credits -= cost; Spent += cost; paid = cost; tank = heavy; trainingSeconds = 0; TrainingProgress = 0; }
            }
            if (Clock >= nextRaid) { SendRaid(); nextRaid = Clock + raidInterval; }
        }

        Vector3 DefensiveRally()
        {
            Vector3 p = new(48, 0, 74);
            if (Terrain.activeTerrain) p.y = Terrain.activeTerrain.SampleHeight(p) + Terrain.activeTerrain.transform.position.y;
            return p;
        }

        bool TryDeploy()
        {
            if (ArmyCount >= maximumArmy) return false;
            var s = MissionStructure.Active.FirstOrDefault(v => !v.PlayerOwned && !v.ObjectiveProtected && v.Complete && v.Alive && v.role.Contains("depot"));
            if (!s || !prefabs[tank ? 1 : 0]) return false;
            // Cycles spawn slots 2.8 units left, centre and right of the depot's approach point
            // toward a spot 20 units behind it, using Spawned % 3.
            Vector3 p = s.ApproachPoint(s.transform.position + Vector3.back * 20) + Vector3.right * ((Spawned % 3 - 1) * 2.8f);
            if (!NavMesh.SamplePosition(p, out NavMeshHit h, 3, NavMesh.AllAreas)) return false;
            // Refuses to spawn if anything on layer 8 overlaps a sphere sized for the unit type
            // just above the sampled point.
            if (Physics.OverlapSphere(h.position + Vector3.up, tank ? 1.3f : 0.6f, 1 << 8).Length > 0) return false;
            var unit = Instantiate(prefabs[tank ? 1 : 0], h.position, Quaternion.LookRotation(Vector3.back)).GetComponent<RtsUnit>();
            unit.AutoEngage = true;
            pendingRally.Add(unit);
            return true;
        }

        void CancelTraining() { if (paid > 0) { Credits += paid; Refunded += paid; } paid = 0; trainingSeconds = 0; TrainingProgress = 0; }

        void SendRaid()
        {
            var units = RtsUnit.Active.Where(u => !u.playerControlled && !u.HasCombatTarget && (u.CurrentOrder == RtsUnit.OrderMode.Guard || u.CurrentOrder == RtsUnit.OrderMode.Hold) && u.Agent && u.Agent.enabled && u.Agent.isOnNavMesh).OrderByDescending(u => u.vehicle).ThenBy(u => (u.transform.position - session.rally).sqrMagnitude).ToArray();
            // Always leaves at least two candidates home and sends at most three: four candidates
            // give two raiders, six or more give three.
            int count = Mathf.Min(3, Mathf.Max(0, units.Length - 2));
            if (count == 0) return;
            Vector3 center = session.rally;
            // Targets cycle on RaidsIssued: the session rally point, then a player reactor, then a
            // player depot, falling back to the rally point when no such structure exists.
            if (RaidsIssued % 3 != 0)
            {
                string role = RaidsIssued % 3 == 1 ? "reactor" : "depot";
                var structure = MissionStructure.Active.FirstOrDefault(s => s.PlayerOwned && s.Complete && s.Alive && s.role.Contains(role));
                if (structure) center = structure.ApproachPoint(units[0].transform.position);
            }
            LastRaid.Clear();
            for (int i = 0; i < count; i++)
            {
                Vector3 p = center + Vector3.right * ((i - (count - 1) * .5f) * 2.8f);
                if (Terrain.activeTerrain) p.y = Terrain.activeTerrain.SampleHeight(p) + Terrain.activeTerrain.transform.position.y;
                if (units[i].MoveTo(p, true)) { units[i].AutoEngage = true; LastRaid.Add(units[i]); }
            }
            if (LastRaid.Count == 0) return;
            // Only raids with at least one accepted move advance the target cycle and trigger the
            // banner and sound.
            RaidsIssued++;
            alertUntil = Clock + 8;
            if (voice) voice.PlayOneShot(raidAlert);
        }

        void OnGUI()
        {
            if (!ActiveForRun || !session || session.Finished || Clock >= alertUntil || (session.campaign && session.campaign.BriefingOpen)) return;
            float scale = Screen.width / 1600f;
            Matrix4x4 old = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(Vector3.one * scale);
            GUI.color = new Color(.18f, .035f, .025f, .96f);
            GUI.DrawTexture(new Rect(425, 74, 750, 38), Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.skin.font = session.titleFont ? session.titleFont : session.bodyFont;
            GUI.skin.label.fontSize = 22;
            GUI.Label(new Rect(445, 78, 710, 32), "ENEMY RAID INBOUND / DEFEND YOUR POWER AND DEPOT");
            GUI.matrix = old;
        }
    }
}
