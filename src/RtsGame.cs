/*
 * Presents combat visually and audibly on top of simulation events. CombatPresentation keeps
 * bounded pools of camera-facing quads, tracer lines, wreck copies, blast voices and point lights,
 * all parented under its own transform. Shot, Destroyed and StructureDestroyed claim pooled
 * objects, and Update and LateUpdate age and expire them. The materials must be set through
 * Configure and ConfigureDestruction, and Destroyed and StructureDestroyed do nothing until a
 * destruction material exists. BattleAudio swaps two AudioSources to crossfade between tactical,
 * combat and victory loops, driven by NotifyCombat and SetOutcome.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace SovereignStorm
{
    public sealed class CombatPresentation : MonoBehaviour
    {
        /// <summary>
        /// Grows up to Capacity (64). An inactive GameObject marks a free slot, and LateUpdate
        /// deactivates each effect once its age reaches its life.
        /// </summary>
        private readonly List<Effect> effects = new List<Effect>();
        /// <summary>
        /// Kept oldest-first, so CreateWreck evicts index 0 when WreckCapacity (12) is reached.
        /// </summary>
        private readonly List<Wreck> wrecks=new List<Wreck>();
        /// <summary>
        /// Holds at most 8 voices. Any voice that is not playing is reused.
        /// </summary>
        private readonly List<AudioSource> blastVoices=new List<AudioSource>();
        /// <summary>
        /// Holds at most 4 lights. A disabled light is free.
        /// </summary>
        private readonly List<Light> blastLights=new List<Light>();
        private Material destruction;
        private AudioClip destructionSound;
        private Material muzzle, impact, tracer;
        public int WreckCapacity=>12; public int WreckCount=>wrecks.Count;
        public int VoiceCount=>blastVoices.Count; public int LightCount=>blastLights.Count;
        /// <summary>
        /// The newest wreck is last in the list. Each access searches its children again, and the
        /// result is null when there are no wrecks.
        /// </summary>
        public Renderer LastWreckRenderer=>wrecks.Count>0?wrecks[wrecks.Count-1].root.GetComponentInChildren<Renderer>():null;
        public int DestructionsPresented { get; private set; }
        public int ActiveEffects { get { int n=0; foreach(Effect one in effects) if(one.gameObject.activeSelf) n++; return n; } }
        public float EffectClock { get; private set; }
        public void ConfigureDestruction(Material material,AudioClip sound) { destruction=material; destructionSound=sound; }
        /// <summary>
        /// Only vehicles are presented. The card is kind 3: it is drawn by RenderDestruction, lasts
        /// 4.2 s and sits 1.3 units above the unit.
        /// </summary>
        public void Destroyed(RtsUnit unit)
        {
            if(!unit||!unit.vehicle||!destruction) return;
            Effect e=Slot(); e.kind=3; e.life=4.2f; e.size=5.2f; e.position=unit.transform.position+Vector3.up*1.3f;
            e.card.enabled=true; e.card.sharedMaterial=destruction; DestructionsPresented++;
            CreateWreck(unit); PlayBlast(unit.transform.position); FlashLight(unit.transform.position);
        }
        private void RenderDestruction(Effect e,Camera view)
        {
            // The first 0.55 s plays frames 0-6, and the rest of the life spreads frames 7-15.
            // With life 4.2: age 0.3 gives 0.3/0.55*7=3.8, so frame 3. Age 2.375 gives
            // 1.825/3.65*9=4.5, so frame 7+4=11.
            float t=e.age/e.life; int frame=e.age<.55f?Mathf.Min(6,(int)(e.age/.55f*7f)):Mathf.Min(15,7+(int)((e.age-.55f)/(e.life-.55f)*9f));
            // The card rises 0.6 units over its life and always faces the camera.
            e.gameObject.transform.SetPositionAndRotation(e.position+Vector3.up*(t*.6f),view.transform.rotation);
            e.gameObject.transform.localScale=Vector3.one*e.size;
            // Tiles a 4x4 atlas. The column is frame%4 and the row counts down from the top. Frame
            // 11 gives offset (0.75, 0.25).
            e.properties.SetVector("_BaseMap_ST",new Vector4(.25f,.25f,(frame%4)*.25f,(3-frame/4)*.25f));
            // Alpha stays 1 until t=0.8 and then falls linearly to 0. For life 4.2 the fade starts
            // at 3.36 s.
            e.properties.SetColor("_BaseColor",new Color(1,1,1,Mathf.Clamp01((1f-t)*5f)));
            e.card.SetPropertyBlock(e.properties);
        }
        private void CreateWreck(RtsUnit unit)
        {
            // Eviction happens before the add, so the count never exceeds 12.
            if(wrecks.Count>=WreckCapacity) { ReleaseWreck(wrecks[0]); wrecks.RemoveAt(0); }
            // Preserve the exact already-loaded visual while its simulation is destroyed.
            GameObject root=unit.health<=0?unit.visualRoot.gameObject:UnityEngine.Object.Instantiate(unit.visualRoot.gameObject,unit.visualRoot.position,unit.visualRoot.rotation,transform);
            // A unit with health left is cloned so its own visual stays. Either way the root is
            // reparented with its world pose kept.
            root.transform.SetParent(transform,true); root.name="Vehicle wreck / visual only";
            // Animators are stopped to freeze the pose and colliders are removed. Layer 2 is
            // Unity's Ignore Raycast layer, so the wreck is excluded from raycasts that use the
            // default layer mask.
            foreach(Animator animator in root.GetComponentsInChildren<Animator>()) animator.enabled=false;
            foreach(Collider collider in root.GetComponentsInChildren<Collider>()) UnityEngine.Object.Destroy(collider);
            foreach(Transform child in root.GetComponentsInChildren<Transform>()) child.gameObject.layer=2;
            MaterialPropertyBlock properties=new MaterialPropertyBlock();
            // One shared block darkens the base colour and clears emission on every renderer.
            properties.SetColor("_BaseColor",new Color(.14f,.12f,.1f,1)); properties.SetColor("_EmissionColor",Color.black);
            foreach(Renderer renderer in root.GetComponentsInChildren<Renderer>()) { renderer.SetPropertyBlock(properties); var skinned=renderer as SkinnedMeshRenderer; if(skinned!=null) skinned.updateWhenOffscreen=true; }
            wrecks.Add(new Wreck{root=root});
        }
        /// <summary>
        /// The Unity null check skips roots that were already destroyed elsewhere.
        /// </summary>
        private void ReleaseWreck(Wreck wreck) { if(wreck.root) UnityEngine.Object.Destroy(wreck.root); }
        private void PlayBlast(Vector3 point)
        {
            if(!destructionSound) return;
            // When all 8 voices are busy, the new blast is dropped instead of cutting off a sound
            // in progress.
            AudioSource voice=blastVoices.Find(x=>!x.isPlaying);
            if(!voice)
            {
                if(blastVoices.Count>=8) return;
                GameObject go=new GameObject("Pooled destruction voice"); go.transform.SetParent(transform,false);
                // Mostly 3D (0.85 spatial blend), with linear rolloff between 12 and 80 units.
                voice=go.AddComponent<AudioSource>(); voice.playOnAwake=false; voice.spatialBlend=.85f;
                voice.rolloffMode=AudioRolloffMode.Linear; voice.minDistance=12; voice.maxDistance=80; voice.volume=.42f; blastVoices.Add(voice);
            }
            voice.transform.position=point; voice.clip=destructionSound; voice.Play();
        }
        private void FlashLight(Vector3 point)
        {
            // Same pooling as the voices with a cap of 4: a flash is skipped while all four lights
            // are lit.
            Light light=blastLights.Find(x=>!x.enabled);
            if(!light)
            {
                if(blastLights.Count>=4) return;
                GameObject go=new GameObject("Pooled explosion light"); go.transform.SetParent(transform,false);
                light=go.AddComponent<Light>(); light.type=LightType.Point; light.color=new Color(1,.42f,.1f); light.range=8; light.shadows=LightShadows.None; blastLights.Add(light);
            }
            // Starts at intensity 2. Update removes 12 per second, so each flash lasts about 1/6
            // s.
            light.transform.position=point+Vector3.up*2; light.intensity=2; light.enabled=true;
        }
        private void Update()
        {
            // Accumulates scaled time and is not read within this class.
            EffectClock+=Time.deltaTime;
            foreach(Light light in blastLights) if(light.enabled){ light.intensity=Mathf.Max(0,light.intensity-Time.deltaTime*12); if(light.intensity<=0) light.enabled=false; }
            // Iterates backwards so RemoveAt does not skip entries. Each wreck is destroyed 60 s
            // after creation.
            for(int i=wrecks.Count-1;i>=0;i--) { wrecks[i].age+=Time.deltaTime; if(wrecks[i].age>=60f) { ReleaseWreck(wrecks[i]); wrecks.RemoveAt(i); } }
        }
        /// <summary>
        /// Only the lists are cleared. The pooled objects and wrecks are children of this
        /// transform, so they are destroyed along with it.
        /// </summary>
        private void OnDestroy() { wrecks.Clear(); blastVoices.Clear(); blastLights.Clear(); }

        // Temporary flash, tracer and impact presentation over existing simulation events.
        public int Capacity=>64; public int Allocated=>effects.Count; public int ShotsPresented { get; private set; }
        public void Configure(Material flash,Material hit,Material trace){ muzzle=flash; impact=hit; tracer=trace; }
        /// <summary>
        /// Returns an active slot that has been reset, with both renderers off. The caller sets the
        /// kind, the life and which renderer to enable. When the pool is full, the slot with the
        /// greatest age is taken, and the earlier one wins ties.
        /// </summary>
        private Effect Slot()
        {
            Effect e=effects.Find(x=>!x.gameObject.activeSelf);
            if(e==null)
            {
                if(effects.Count>=Capacity)
                {
                    e=effects[0]; foreach(Effect one in effects) if(one.age>e.age) e=one; // Explicit bounded recycling.
                }
                else
                {
                    // A slot is a quad with its collider removed and shadows off. It also carries
                    // a LineRenderer, so the same slot can serve as either a card or a tracer.
                    GameObject go=GameObject.CreatePrimitive(PrimitiveType.Quad); go.name="Pooled combat artwork"; go.layer=2; go.transform.SetParent(transform,false); UnityEngine.Object.Destroy(go.GetComponent<Collider>());
                    e=new Effect{gameObject=go,card=go.GetComponent<MeshRenderer>(),line=go.AddComponent<LineRenderer>()};
                    e.line.positionCount=2; e.line.useWorldSpace=true; e.card.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off; e.card.receiveShadows=false; effects.Add(e);
                }
            }
            // Clears the previous anchor, colour, atlas offset and scale, so no state leaks from a
            // recycled slot.
            e.age=0;e.anchor=null;e.properties.Clear();e.gameObject.transform.localScale=Vector3.one;e.card.SetPropertyBlock(null);e.card.enabled=false;e.line.enabled=false;e.gameObject.SetActive(true);return e;
        }
        /// <summary>
        /// Aims 1.1 units above vehicles and 1.3 units above other targets. The target is
        /// dereferenced, so it must not be null.
        /// </summary>
        public void Shot(RtsUnit source, RtsUnit target) { Shot(source,target.transform.position+Vector3.up*(target.vehicle?1.1f:1.3f)); }
        public void Shot(RtsUnit source, Vector3 end)
        {
            Vector3 start=source.muzzle?source.muzzle.position:source.transform.position+Vector3.up*1.4f;
            Vector3 direction=(end-start).normalized;
            // Each shot uses three slots: a tracer (kind 2, 0.065 s), a flash (kind 0, 0.055 s)
            // and an impact (kind 1, 0.24 s). About 21 overlapping shots fill the 64 slots, after
            // which the oldest slots are recycled.
            Effect t=Slot(); t.kind=2; t.life=.065f; t.line.enabled=true; t.line.sharedMaterial=tracer; t.line.widthMultiplier=source.vehicle?.045f:.018f; t.line.SetPosition(0,start); t.line.SetPosition(1,end);
            // The flash follows the muzzle transform while the gun moves. Without a muzzle, the
            // anchor is null and the stored start position is used instead.
            Effect m=Slot(); m.kind=0; m.life=.055f; m.size=source.vehicle?1.1f:.4f; m.anchor=source.muzzle; m.position=start; m.direction=direction; m.card.enabled=true; m.card.sharedMaterial=muzzle;
            Effect h=Slot(); h.kind=1; h.life=.24f; h.size=source.vehicle?1.2f:.45f; h.position=end; h.card.enabled=true; h.card.sharedMaterial=impact;
            ShotsPresented++;
        }
        private void LateUpdate()
        {
            // Without a main camera, no effect ages or expires until one exists.
            Camera view=Camera.main; if(!view)return;
            foreach(Effect e in effects)
            {
                // Tracers are already drawn in world space, so they only need aging.
                if(!e.gameObject.activeSelf)continue; e.age+=Time.deltaTime; if(e.age>=e.life){e.gameObject.SetActive(false); continue;} if(e.kind==2)continue; // lines are world-space
                Vector3 anchor=e.anchor?e.anchor.position:e.position;
                if(e.kind==0) // camera-facing orientation along the shot
                {
                    // Pushes the flash forward by 0.35 of its size, then rolls it by the on-screen
                    // angle of the shot direction so the 2:1 quad points along the shot. A
                    // direction that projects straight right gives an angle of 0.
                    anchor+=e.direction*e.size*.35f; Vector3 s=view.WorldToScreenPoint(anchor), d=view.WorldToScreenPoint(anchor+e.direction); float a=Mathf.Atan2(d.y-s.y,d.x-s.x)*Mathf.Rad2Deg;
                    e.gameObject.transform.rotation=view.transform.rotation*Quaternion.Euler(0,0,a); e.gameObject.transform.localScale=new Vector3(e.size*2,e.size,1);
                }
                else
                {
                    // Destruction cards handle their own position and colour, so they skip the
                    // shared tail of the loop.
                    if(e.kind==3){ RenderDestruction(e,view); continue; }
                    e.gameObject.transform.rotation=view.transform.rotation; e.gameObject.transform.localScale=new Vector3(e.size*1.5f,e.size,1);
                    // The impact frame is age/life*16. For example, age 0.12 of 0.24 gives frame
                    // 8, which is column 0, second row from the top.
                    int frame=Mathf.Min(15,(int)(e.age/e.life*16)); // 4x4 impact atlas
                    e.properties.SetVector("_BaseMap_ST",new Vector4(.25f,.25f,(frame%4)*.25f,(3-frame/4)*.25f));
                }
                // Flashes and impacts share a warm tint whose alpha falls linearly to 0 over their
                // life.
                e.gameObject.transform.position=anchor; e.properties.SetColor("_BaseColor",new Color(1,.78f,.4f,1-e.age/e.life)); e.card.SetPropertyBlock(e.properties);
            }
        }

        /// <summary>
        /// Uses a larger card (size 8) placed higher (1.8 units) and leaves no wreck.
        /// </summary>
        public void StructureDestroyed(MissionStructure structure)
        {
            if(!structure||!destruction) return;
            Effect e=Slot(); e.kind=3; e.life=4.2f; e.size=8f; e.position=structure.transform.position+Vector3.up*1.8f;
            e.card.enabled=true; e.card.sharedMaterial=destruction; DestructionsPresented++; PlayBlast(structure.transform.position); FlashLight(structure.transform.position);
        }
        private sealed class Wreck { public GameObject root; public float age; }
        /// <summary>
        /// Kind values are 0 for flash, 1 for impact, 2 for tracer and 3 for destruction. Each slot
        /// keeps and reuses its own property block.
        /// </summary>
        private sealed class Effect
        {
            public GameObject gameObject; public MeshRenderer card; public LineRenderer line; public int kind; public float age,life,size;
            public Vector3 position,direction; public Transform anchor; public MaterialPropertyBlock properties=new MaterialPropertyBlock();
        }
    }

    // Sustained mood music.  Transition uses overlapping voices with cosine/sine gain so loops
    // start/end at equal power without silent gaps.
    public sealed class BattleAudio : MonoBehaviour
    {
        /// <summary>
        /// first is the audible voice and second is the incoming one. blend is 0 when idle and in
        /// (0,1] during a fade. When the fade completes, the two voices swap roles.
        /// </summary>
        AudioSource first, second; AudioClip tactical, combat, victory, current; float combatUntil, blend; bool won, over, victoryFinished; const float Level=.18f, FadeSeconds=.8f;
        public string Mood { get; private set; } = "Tactical"; public int LoopTransitions { get; private set; } public bool Crossfading => blend>0;
        public void Configure(AudioClip calm, AudioClip battle, AudioClip win)
        {
            // A reused object could still contain a live faded-out voice from the previous battle.
            // Reset both voices before assigning the new mission's clips.
            if(!first) first=gameObject.AddComponent<AudioSource>(); if(!second) second=gameObject.AddComponent<AudioSource>();
            // Looping is off because Update restarts each loop itself, crossfading into a fresh
            // voice.
            first.Stop(); second.Stop(); first.playOnAwake=second.playOnAwake=false; first.loop=second.loop=false; first.spatialBlend=second.spatialBlend=0; first.volume=Level; second.volume=0; second.clip=null;
            // Setting combatUntil in the past makes the mood start as tactical.
            tactical=calm; combat=battle; victory=win; current=tactical; first.clip=tactical; combatUntil=Time.time-1; blend=0; won=over=victoryFinished=false; LoopTransitions=0; Mood="Tactical";
            // When disabled, nothing plays here. The first Update then sees a stopped voice and
            // fades the clip in.
            if(tactical&&isActiveAndEnabled) first.Play();
        }
        public bool IsPlaying(AudioClip clip) => clip && ((first&&first.clip==clip&&first.isPlaying)||(second&&second.clip==clip&&second.isPlaying));
        /// <summary>
        /// Each call keeps combat music going for 8 s from now. Calls are ignored once an outcome
        /// is set.
        /// </summary>
        public void NotifyCombat() { if(!over) combatUntil=Time.time+8; }
        /// <summary>
        /// The first outcome sticks and later calls are ignored.
        /// </summary>
        public void SetOutcome(bool victoryState) { if(over) return; over=true; won=victoryState; }
        void Update()
        {
            if(!first||AudioListener.pause||Time.timeScale<=0) return;
            // Victory counts as finished when its voice stops or enters the last FadeSeconds. The
            // target then falls back to tactical, which defeat also uses.
            if(over&&won&&!victoryFinished&&current==victory&&blend<=0&&first.clip==victory&&victory) victoryFinished=!first.isPlaying||first.time>=Mathf.Max(0,victory.length-FadeSeconds);
            var target=over?(won&&victory&&!victoryFinished?victory:tactical):Time.time<combatUntil&&combat?combat:tactical;
            Mood = over ? (won?"Victory":"Defeat") : target==combat?"Combat":"Tactical";
            // Fade early enough for both voices to overlap rather than waiting for the loop end.
            bool wrapped=target && target==current && blend<=0 && (!first.isPlaying || (target.length>1.6f && first.time>=target.length-FadeSeconds));
            // A fade begins on a mood change or a loop wrap. For a 30 s clip, the wrap triggers at
            // 29.2 s, giving a 0.8 s overlap. Clips of 1.6 s or less restart only after they stop.
            if(blend<=0 && (target!=current || wrapped))
            {
                if(wrapped)LoopTransitions++; // one seamless restart of the previous mood, not a different track
                // A tiny positive blend marks the fade as started, so no new transition begins
                // until it ends.
                current=target; second.clip=target; second.volume=0; if(target)second.Play(); blend=.0001f;
            }
            if(blend>0)
            {
                blend=Mathf.Min(1,blend+Time.deltaTime/FadeSeconds);
                // Since cos²+sin²=1, total power stays constant. At blend 0.5, each voice plays at
                // about 0.18*0.707≈0.127.
                first.volume=Level*Mathf.Cos(blend*Mathf.PI*.5f); second.volume=Level*Mathf.Sin(blend*Mathf.PI*.5f);
                if(blend>=1){ first.Stop(); first.clip=null; var swap=first; first=second; second=swap; blend=0; }
            }
        }
        /// <summary>
        /// Clearing current makes the next Update after re-enabling see a mood change and fade the
        /// music back in.
        /// </summary>
        void OnDisable() { if(first){ first.Stop(); first.clip=null; } if(second){ second.Stop(); second.clip=null; } current=null; blend=0; }
    }
}
