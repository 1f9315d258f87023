/*
 * Scripted in-game checks, each run as a coroutine that waits one second, stops every active unit
 * and turns off its auto-engage, then drives one subsystem: vehicle destruction effects, ground
 * marks, locomotion and animation, music, or pooled gunfire audio. Each check records pass/fail
 * flags and measurements into its own report object, writes it with JsonUtility to a results.json
 * folder beside the data path, sometimes with screenshots, and then quits the application. Scaled
 * waits let game time run, while realtime waits cover spans where the game is paused. Most checks
 * pick units with First, so a scene lacking the needed unit kind throws. PlaceForTest is shared by
 * the ground-marks and locomotion checks to move units onto sampled points.
 */
namespace SovereignStorm{
 using UnityEngine; using UnityEngine.AI; using UnityEngine.InputSystem.UI; using UnityEngine.EventSystems; using UnityEngine.SceneManagement;
 using System.Collections; using System.Collections.Generic; using UnityEngine.UI; using System.IO; using System.Linq;
 public sealed partial class BattleSession:MonoBehaviour{
  IEnumerator EffectsChecks(){
   yield return new WaitForSeconds(1);
   foreach(var u in RtsUnit.Active){u.AutoEngage=false;u.Stop();}
   string dir=Application.dataPath+"/../QA/effects-v6";Directory.CreateDirectory(dir);
   // Asset readiness needs all three of a destruction material, its main texture and a destruction
   // sound.
   var r=new EffectsReport{assetsAssigned=destructionMaterial&&destructionMaterial.mainTexture&&destructionSound};
   var victim=RtsUnit.Active.First(u=>!u.playerControlled&&u.vehicle);
   var survivor=RtsUnit.Active.First(u=>u.playerControlled&&u.vehicle);
   var infantry=RtsUnit.Active.First(u=>u.playerControlled&&!u.vehicle);
   // The RTS camera controller is disabled so the scripted camera pose is not overwritten; the
   // camera sits 17 units back along a 44° pitch, 35° yaw view of the victim.
   Camera camera=Camera.main;camera.GetComponent<RtsCamera>().enabled=false;
   var center=victim.visualRoot.position;var rotation=Quaternion.Euler(44,35,0);
   camera.transform.SetPositionAndRotation(center-rotation*Vector3.forward*17,rotation);
   // The death counter and the source mesh bounds are captured before the kill, because the victim
   // object is deactivated once it dies.
   int deaths=Presentation.DestructionsPresented;var sourceBounds=victim.GetComponentInChildren<SkinnedMeshRenderer>().bounds;
   // Damage of one more than max health guarantees a lethal hit whatever the current health is.
   victim.ReceiveDamage(victim.maxHealth+1);
   yield return null;
   r.wreckRetainsOriginalRig=victim.visualRoot.GetComponentInParent<CombatPresentation>()==Presentation;
   // A real death must raise the counter by exactly one, leave exactly one wreck and deactivate
   // the victim.
   r.realDeathCreatesWreck=Presentation.DestructionsPresented==deaths+1&&Presentation.WreckCount==1&&!victim.gameObject.activeSelf;
   // Damaging the already dead victim must not present a second destruction, so the counter stays
   // at deaths+1.
   victim.ReceiveDamage(10);r.deathNotDuplicated=Presentation.DestructionsPresented==deaths+1;
   // Destroyed on an infantry unit must not count as a vehicle destruction either.
   Presentation.Destroyed(infantry);
   r.infantryHasNoVehicleBlast=Presentation.DestructionsPresented==deaths+1;
   var wreck=Presentation.LastWreckRenderer as SkinnedMeshRenderer;
   // The wreck passes only if it is a skinned renderer whose shared mesh has more than 100
   // vertices.
   r.wreckHasGeometry=wreck is object&&wreck.sharedMesh&&wreck.sharedMesh.vertexCount>100;
   var renderer=Presentation.LastWreckRenderer;
   // Center and diagonal length of the wreck bounds must each stay within 0.15 of the source; for
   // example a source diagonal of 4.0 allows a wreck diagonal between 3.85 and 4.15.
   r.wreckMatchesSourceScale=Vector3.Distance(renderer.bounds.center,sourceBounds.center)<0.15f
    &&Mathf.Abs(renderer.bounds.size.magnitude-sourceBounds.size.magnitude)<0.15f;
   File.WriteAllText(dir+"/bounds.json",JsonUtility.ToJson(renderer.bounds,true));
   yield return new WaitForSeconds(.27f);
   ScreenCapture.CaptureScreenshot(dir+"/vehicle-destruction.png");
   yield return new WaitForSeconds(.3f);
   float clock=Presentation.EffectClock;int active=Presentation.ActiveEffects;
   // Pause is called in pairs, and the realtime wait lets 0.4 s pass while scaled time is frozen;
   // both the effect clock and the active effect count must be unchanged.
   Pause();yield return new WaitForSecondsRealtime(.4f);
   r.pauseFreezesEffects=Mathf.Abs(Presentation.EffectClock-clock)<.001f&&Presentation.ActiveEffects==active;
   r.pauseStopsAudio=AudioListener.pause;
   Pause();
   yield return new WaitForSeconds(1);
   ScreenCapture.CaptureScreenshot(dir+"/smoke-and-wreck.png");
   yield return new WaitForSeconds(3);
   ScreenCapture.CaptureScreenshot(dir+"/wreck-after-smoke.png");
   yield return new WaitForSeconds(.2f);
   // All transient effects must be gone after about 5 s of further game time.
   r.transientsExpire=Presentation.ActiveEffects==0;
   float hp=survivor.health;Vector3 at=survivor.transform.position;
   // The live survivor is fed r.burst destruction presentations to stress the effect, wreck, voice
   // and light pools without killing it.
   for(int i=0;i<r.burst;i++)Presentation.Destroyed(survivor);
   r.peakEffects=Presentation.Allocated;r.peakWrecks=Presentation.WreckCount;
   r.voices=Presentation.VoiceCount;r.lights=Presentation.LightCount;
   // The wreck count must land exactly on the wreck capacity, so the burst has to be at least that
   // large, while effects may only stay at or under capacity.
   r.effectAndWreckCaps=r.peakEffects<=Presentation.Capacity&&r.peakWrecks==Presentation.WreckCapacity;
   // At least one voice and one light must be in use, with no more than 8 voices and 4 lights.
   r.voiceAndLightCaps=r.voices>0&&r.voices<=8&&r.lights>0&&r.lights<=4;
   r.visualStressPreservesUnit=survivor.health==hp&&survivor.transform.position==at
    &&survivor.Agent.enabled&&survivor.gameObject.activeSelf;
   // A 61 s wait lets every wreck time out; the transient flag is then narrowed with &= so it must
   // hold at both checkpoints.
   yield return new WaitForSeconds(61f);
   r.wrecksExpire=Presentation.WreckCount==0;
   r.transientsExpire&=Presentation.ActiveEffects==0;
   File.WriteAllText(dir+"/results.json",JsonUtility.ToJson(r,true));
   Application.Quit();
  }
  IEnumerator ReviewGroundMarks(){
   yield return new WaitForSeconds(1);
   foreach(var unit in RtsUnit.Active){unit.AutoEngage=false;unit.Stop();}
   var infantry=RtsUnit.Active.First(u=>u.playerControlled&&!u.vehicle);
   var tank=RtsUnit.Active.First(u=>u.playerControlled&&u.vehicle);
   // A non-short-circuit & makes both units be placed even when the first placement fails.
   bool placed=PlaceForTest(infantry,new Vector3(46,0,29))&PlaceForTest(tank,new Vector3(50,0,29));
   yield return null;
   Camera camera=Camera.main;camera.GetComponent<RtsCamera>().enabled=false;
   var angles=Quaternion.Euler(55,22,0);
   camera.transform.SetPositionAndRotation(new Vector3(48,0,36)-angles*Vector3.forward*15,angles);
   GroundMarks marks=GroundMarks.Active;
   var report=new GroundMarksReport{rendererReady=marks&&marks.Ready};
   // Both units are sent 12 units forward along z, from z 29 to z 41.
   report.ordersAccepted=placed&&infantry.MoveTo(new Vector3(46,0,41),false)&&tank.MoveTo(new Vector3(50,0,41),false);
   yield return new WaitForSeconds(7);
   infantry.Stop();tank.Stop();yield return new WaitForSeconds(.5f);
   report.boots=marks?marks.BootCount:0;report.treads=marks?marks.TreadCount:0;
   // After 7 s of travel at least 6 boot marks and 35 tread marks must exist.
   report.bootsRegistered=report.boots>=6;report.treadsRegistered=report.treads>=35;
   yield return new WaitForSeconds(1);
   // Counts taken after stopping must not grow during the next second, so standing units leave no
   // marks.
   report.noMarksWhileStopped=marks&&report.boots==marks.BootCount&&report.treads==marks.TreadCount;
   int beforeSamples=marks?marks.TerrainVertexSamples:0;
   if(marks)marks.Place(new Vector3(48,0,35),Vector3.forward,true);yield return new WaitForSeconds(.2f);
   report.additionalVertexSamples=marks?marks.TerrainVertexSamples-beforeSamples:0;
   // A single Place call must add exactly 28 terrain vertex samples.
   report.cachedProjectionReused=report.additionalVertexSamples==28;
   string directory=Application.dataPath+"/../QA/ground-marks-v30";Directory.CreateDirectory(directory);
   File.WriteAllText(directory+"/results.json",JsonUtility.ToJson(report,true));
   ScreenCapture.CaptureScreenshot(directory+"/terrain-contact.png");
   yield return new WaitForSeconds(.7f);Application.Quit();
  }
  IEnumerator LocomotionChecks(){
   yield return new WaitForSeconds(1);
   foreach(var u in RtsUnit.Active){u.AutoEngage=false;u.Stop();}
   string dir=Application.dataPath+"/../QA/locomotion-v8";Directory.CreateDirectory(dir);
   var r=new LocomotionReport();
   var pipeline=UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline as
    UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;
   // The render pipeline must be URP with 4× MSAA and the main camera must allow MSAA.
   r.antialiasingConfigured=pipeline!=null&&pipeline.msaaSampleCount==4&&Camera.main.allowMSAA;
   var units=new[]{RtsUnit.Active.First(u=>u.playerControlled&&!u.vehicle),
    RtsUnit.Active.First(u=>!u.playerControlled&&!u.vehicle)};
   for(int i=0;i<2;i++){
    // One player and one enemy infantry unit start 5 units apart at z 25, face identity and run 22
    // units toward z 47.
    units[i].Agent.Warp(new Vector3(40+i*5,0,25));
    units[i].visualRoot.rotation=Quaternion.identity;
    units[i].MoveTo(new Vector3(40+i*5,0,47),false);
   }
   r.runClipsAssigned=units.All(u=>u.animator.runtimeAnimatorController!=null
    &&u.animator.runtimeAnimatorController.animationClips.Any(c=>c.name.StartsWith("QMv run")));
   // Animator speed must be the inverse of the gait loop length, e.g. a 0.8 s loop requires speed
   // 1.25, within 0.001.
   r.calibratedGait=units.All(u=>Mathf.Abs(u.animator.speed-1/u.gaitLoopSeconds)<.001f);
   var camera=Camera.main;camera.GetComponent<RtsCamera>().enabled=false;
   var angles=Quaternion.Euler(42,35,0);
   var speed=new List<float>();
   // The tracked foot is the first child transform of the first unit whose name ends with the
   // "_L_4" suffix.
   var foot=units[0].visualRoot.GetComponentsInChildren<Transform>().First(t=>t.name.EndsWith("_L_4"));
   var prior=foot.position;float priorPhase=-1;
   float end=Time.time+4;bool[] jog=new bool[2];
   while(Time.time<end){
    yield return new WaitForEndOfFrame();
    // Each unit's jog flag is ORed per frame, so one frame in the Run state is enough.
    for(int i=0;i<2;i++)jog[i]|=units[i].animator.GetCurrentAnimatorStateInfo(0).IsName("Run");
    var state=units[0].animator.GetCurrentAnimatorStateInfo(0);
    // The phase runs ten cycles per normalized unit and is offset by 0.18; normalizedTime 0.005
    // gives 0.05+0.18=0.23, inside the planted window.
    float phase=(state.normalizedTime*10+0.18f)%1;
    var at=foot.position;
    // Foot speed is sampled only when both this frame and the previous frame fall in the 0.07–0.28
    // window, so a sample never straddles its edge.
    if(state.IsName("Run")&&phase>.07f&&phase<.28f&&priorPhase>.07f&&priorPhase<.28f
     &&Time.deltaTime>0)speed.Add((at-prior).magnitude/Time.deltaTime);
    prior=at;priorPhase=phase;
    // The camera follows 5.4 units back and one unit up from the first unit's visual root.
    camera.transform.SetPositionAndRotation(units[0].visualRoot.position+Vector3.up-angles*Vector3.forward*5.4f,angles);
   }
   r.bothFactionsJog=jog.All(j=>j);
   r.travelUSA=units[0].transform.position.z-25;r.travelRussia=units[1].transform.position.z-25;
   // Each unit must have moved more than 7 units in z from its start at 25.
   r.bothFactionsTravel=r.travelUSA>7&&r.travelRussia>7;
   speed.Sort();r.plantedSamples=speed.Count;
   // After sorting, index Count/2 is the median (7 samples gives index 3); with no samples 999 is
   // used so the stability check fails.
   r.plantedMedianSpeed=speed.Count>0?speed[speed.Count/2]:999;r.plantedFeetStable=r.plantedSamples>5&&r.plantedMedianSpeed<1;
   ScreenCapture.CaptureScreenshot(dir+"/jog-in-game.png");
   yield return null;
   var beforeState=units[0].animator.GetCurrentAnimatorStateInfo(0);
   Pause();var interim=foot.position;
   var localBefore=units[0].visualRoot.InverseTransformPoint(foot.position);
   yield return new WaitForEndOfFrame();
   // The local pose is sampled again after the frame ends, once the paused frame has settled; the
   // gap between the two world samples is reported as first-frame settlement.
   localBefore=units[0].visualRoot.InverseTransformPoint(foot.position);
   var before=foot.position;r.firstPausedFrameSettlement=Vector3.Distance(interim,before);
   var rootBefore=units[0].transform.position;
   yield return new WaitForSecondsRealtime(.3f);
   // Over 0.3 s of real time while paused, the foot must drift under 0.001 both in world space and
   // relative to the visual root.
   r.pausePoseDrift=Vector3.Distance(before,foot.position);
   r.pauseRootDrift=Vector3.Distance(rootBefore,units[0].transform.position);
   r.pauseLocalPoseDrift=Vector3.Distance(localBefore,units[0].visualRoot.InverseTransformPoint(foot.position));
   r.pauseFreezesPose=r.pausePoseDrift<.001f&&r.pauseLocalPoseDrift<.001f;
   Pause();yield return null;
   var resumed=units[0].animator.GetCurrentAnimatorStateInfo(0);
   // After resuming, the animator must be in the same state, and its normalized time may be at
   // most 0.02 behind the paused value.
   r.resumePreservesAnimationState=resumed.fullPathHash==beforeState.fullPathHash
    &&resumed.normalizedTime>=beforeState.normalizedTime-.02f;
   foreach(var u in units)u.Stop();
   yield return new WaitForSeconds(.6f);
   // Eight captures circle the first unit at 45° yaw steps, 0.16 s apart.
   for(int i=0;i<8;i++){
    var q=Quaternion.Euler(42,i*45,0);
    camera.transform.SetPositionAndRotation(units[0].visualRoot.position+Vector3.up-q*Vector3.forward*5.4f,q);
    ScreenCapture.CaptureScreenshot(dir+"/view-"+i+".png");
    yield return new WaitForSeconds(.16f);
   }
   r.allViewCaptures=true;
   var musicSource=GetComponents<AudioSource>().FirstOrDefault(s=>s.clip==music);
   // The music checks run only if a source playing the music clip exists and the clip is longer
   // than 2 s; otherwise their flags are left as the report set them.
   if(musicSource&&music.length>2){
    int loops=AudioDirector.LoopTransitions;
    // Playback is jumped to 0.7 s before the clip end, and two frames pass so the loop crossfade
    // can start before pausing.
    musicSource.time=music.length-.7f;yield return null;yield return null;
    Pause();
    bool fading=AudioDirector.Crossfading;
    yield return new WaitForSecondsRealtime(.25f);
    // A crossfade under way at pause must still be under way after 0.25 s of real time.
    r.musicPauseFreezesFade=fading&&AudioDirector.Crossfading;
    Pause();yield return new WaitForSeconds(1.0f);
    // After resuming, exactly one loop transition must complete and the original clip must be
    // playing with no crossfade left.
    r.musicLoopCrossfades=AudioDirector.LoopTransitions==loops+1
     &&!AudioDirector.Crossfading&&AudioDirector.IsPlaying(music);
   }
   {
    var subjects=new[]{units[0],units[1],
     RtsUnit.Active.First(u=>u.vehicle)};
    for(int item=0;item<subjects.Length;item++){
     var subject=subjects[item];subject.AutoEngage=false;subject.Stop();
     // Vehicles start at x 56, player infantry at x 40 and enemy infantry at x 45, all at z 30.
     var at=new Vector3(subject.vehicle?56:subject.playerControlled?40:45,0,30);
     bool valid=PlaceForTest(subject,at);
     yield return null;yield return new WaitForEndOfFrame();
     subject.visualRoot.rotation=Quaternion.identity;
     // With identity facing toward +z, a goal 10 units toward −z forces a full reversal.
     var start=subject.transform.position;var goal=start-Vector3.forward*10;
     // Reversal flags are combined with &=, so one failing subject clears them for the whole run.
     valid&=subject.MoveTo(goal,false);r.reversalFixturesValid&=valid;
     float drift=0;bool aligned=false;float deadline=Time.time+12;
     while(valid&&Time.time<deadline&&subject.HasDestination){
      yield return new WaitForEndOfFrame();
      // Facing is measured as the flattened visual forward's angle to world back; at 75° or less
      // the unit counts as turned.
      float angle=Vector3.Angle(Vector3.ProjectOnPlane(subject.visualRoot.forward,Vector3.up),Vector3.back);
      if(!aligned){if(angle<=75)aligned=true;
       else drift=Mathf.Max(drift,Vector3.ProjectOnPlane(subject.transform.position-start,Vector3.up).magnitude);}
     }
     r.worstMisalignedTravel=Mathf.Max(r.worstMisalignedTravel,drift);
     // Turning in place passes when the unit turned and drifted under 0.12 units before doing so.
     if(subject.vehicle)r.tankTurnBeforeTravel&=valid&&aligned&&drift<.12f;
     else r.infantryTurnBeforeTravel&=valid&&aligned&&drift<.12f;
     // The route must also end with no destination left, within 1.2 flat units of the goal, inside
     // the 12 s deadline.
     r.reversalRoutesFinish&=valid&&!subject.HasDestination
      &&Vector3.ProjectOnPlane(subject.transform.position-goal,Vector3.up).magnitude<1.2f;
     subject.Stop();
    }
   }
   File.WriteAllText(dir+"/results.json",JsonUtility.ToJson(r,true));
   yield return new WaitForSeconds(.3f);Application.Quit();
  }
  IEnumerator MusicChecks(){
   yield return new WaitForSeconds(1);
   foreach(var u in RtsUnit.Active){u.AutoEngage=false;u.Stop();}
   // The scene's own audio director is disabled and listener volume forced to 1, so only the
   // separate director built here is heard; the old volume is restored at the end.
   AudioDirector.enabled=false;
   float oldVolume=AudioListener.volume;
   AudioListener.volume=1;
   var go=new GameObject("Music lifecycle QA / owned");
   var director=go.AddComponent<BattleAudio>();
   director.Configure(music,combatMusic,victoryMusic);
   var r=new MusicReport();
   // All three tracks must be assigned and each clip name must start with the "suno-" prefix.
   r.realSunoTracksAssigned=music&&combatMusic&&victoryMusic
    &&music.name.StartsWith("suno-")&&combatMusic.name.StartsWith("suno-")
    &&victoryMusic.name.StartsWith("suno-");
   yield return new WaitForSeconds(.2f);
   r.twoVoicesOnly=go.GetComponents<AudioSource>().Length==2;
   AudioSource active=go.GetComponents<AudioSource>().First(s=>s.clip==music&&s.isPlaying);
   // Starting 0.35 s from the end, 1.2 s is enough for exactly one loop transition to finish.
   active.time=music.length-.35f;int loops=director.LoopTransitions;
   yield return new WaitForSeconds(1.2f);
   r.tacticalCrossfadesAtEnd=director.LoopTransitions==loops+1
    &&director.IsPlaying(music)&&!director.Crossfading;
   director.NotifyCombat();yield return new WaitForSeconds(1.1f);
   r.combatEnters=director.IsPlaying(combatMusic)&&director.Mood=="Combat";
   active=go.GetComponents<AudioSource>().First(s=>s.clip==combatMusic&&s.isPlaying);
   // Pause is simulated directly with AudioListener.pause and a zero time scale; the playhead may
   // move less than 0.12 s during 0.35 s of real time.
   AudioListener.pause=true;Time.timeScale=0;yield return null;
   float clock=active.time;yield return new WaitForSecondsRealtime(.35f);
   r.pauseFreezesPlayback=Mathf.Abs(active.time-clock)<.12f&&!director.Crossfading;
   AudioListener.pause=false;Time.timeScale=1;
   // Mute must zero the listener volume while combat music keeps playing.
   SetMuted(true,false);yield return new WaitForSeconds(.2f);
   r.mutePreservesTransport=Muted&&AudioListener.volume==0&&director.IsPlaying(combatMusic);
   SetMuted(false,false);
   // After 8 s with no new combat notice the mood must have fallen back to Tactical.
   yield return new WaitForSeconds(8);
   r.combatReturnsToTactical=director.IsPlaying(music)&&!director.IsPlaying(combatMusic)
    &&director.Mood=="Tactical";
   director.SetOutcome(true);yield return new WaitForSeconds(1.1f);
   r.victoryEnters=director.IsPlaying(victoryMusic)&&director.Mood=="Victory";
   active=go.GetComponents<AudioSource>().First(s=>s.clip==victoryMusic&&s.isPlaying);
   active.time=victoryMusic.length-.35f;
   yield return new WaitForSeconds(1.2f);
   r.victorySettlesOnce=director.IsPlaying(music)&&!director.IsPlaying(victoryMusic)
    &&!director.Crossfading;
   // Repeating the outcome and a combat notice after victory has settled must start neither
   // victory nor combat music.
   director.SetOutcome(true);director.NotifyCombat();yield return new WaitForSeconds(.3f);
   r.duplicateOutcomeDoesNotRestart=director.IsPlaying(music)&&!director.IsPlaying(victoryMusic)
    &&!director.IsPlaying(combatMusic);
   director.enabled=false;
   r.disableStopsVoices=go.GetComponents<AudioSource>().All(s=>!s.isPlaying);
   director.enabled=true;yield return new WaitForSeconds(1.1f);
   r.reenableResumes=director.IsPlaying(music);
   // Two Configure calls in a row must still leave exactly two audio sources.
   director.Configure(music,combatMusic,victoryMusic);director.Configure(music,combatMusic,victoryMusic);
   yield return null;
   r.reconfigureReusesVoices=go.GetComponents<AudioSource>().Length==2&&director.IsPlaying(music);
   director.enabled=false;Destroy(go);AudioListener.pause=false;
   Time.timeScale=1;AudioListener.volume=oldVolume;
   string dir=Application.dataPath+"/../QA/music-v18";Directory.CreateDirectory(dir);
   File.WriteAllText(dir+"/results.json",JsonUtility.ToJson(r,true));
   Application.Quit();
  }
  IEnumerator CombatAudioChecks(){
   yield return new WaitForSeconds(1);
   foreach(var u in RtsUnit.Active){u.AutoEngage=false;u.Stop();}
   float oldVolume=AudioListener.volume;AudioListener.volume=1;
   // The meter sits beside the scene's listener so it samples the real output mix.
   var listener=FindObjectsByType<AudioListener>(FindObjectsSortMode.None).FirstOrDefault();
   // Without a listener in the scene the meter is attached to this object instead.
   var meter=(listener?listener.gameObject:gameObject).AddComponent<ListenerMixMeter>();
   var r=new CombatAudioReport();
   var voices=GetComponentsInChildren<AudioSource>().Where(s=>s.name.StartsWith("Pooled gunfire")).ToArray();
   r.fixedPool=voices.Length==CombatAudio.Capacity&&CombatSound.Allocated==CombatAudio.Capacity;
   // Every pooled voice must be mostly 3D, without Doppler, with logarithmic rolloff from 8 to 90,
   // not looping and not playing on awake.
   r.spatialConfiguration=voices.All(s=>s.spatialBlend>.5f&&s.dopplerLevel==0&&s.rolloffMode==AudioRolloffMode.Logarithmic
    &&s.minDistance==8&&s.maxDistance==90&&!s.loop&&!s.playOnAwake);
   r.uiSourceSeparate=sfx&&!voices.Contains(sfx)&&sfx.spatialBlend==0;
   var rifleAt=new Vector3(30,2,30);var cannonAt=new Vector3(60,2,40);
   // Play reports acceptance, and a playing voice must carry the rifle clip at exactly the
   // requested position.
   r.riflePlaysAtSource=CombatSound.Play(false,rifleAt)&&voices.Any(s=>s.isPlaying&&s.clip==rifle&&s.transform.position==rifleAt);
   r.cannonPlaysAtSource=CombatSound.Play(true,cannonAt)&&voices.Any(s=>s.isPlaying&&s.clip==cannon&&s.transform.position==cannonAt);
   yield return null;
   // Voices already sounding must keep their clip and playhead through the burst.
   var sounding=voices.Where(s=>s.isPlaying).Select(s=>(source:s,clip:s.clip,time:s.time)).ToArray();
   int played=CombatSound.Played,dropped=CombatSound.Dropped;
   // Of the 200 shots, every fifth (i = 0, 5, 10, …) is a cannon shot, 40 in all, spread over x
   // offsets 0 to 9.
   for(int i=0;i<200;i++)CombatSound.Play(i%5==0,rifleAt+Vector3.right*(i%10));
   r.acceptedBurst=CombatSound.Played-played;r.droppedBurst=CombatSound.Dropped-dropped;
   // Only free voices may take new shots, so accepted shots equal capacity minus the voices
   // already sounding, and accepted plus dropped must be exactly 200.
   r.poolBounded=CombatSound.ActiveVoices<=CombatAudio.Capacity&&r.acceptedBurst==CombatAudio.Capacity-sounding.Length
    &&r.acceptedBurst+r.droppedBurst==200;
   // Overflow must drop some shots while every earlier voice keeps its clip and its playhead does
   // not go back.
   r.overflowDropsWithoutSteal=r.droppedBurst>0&&sounding.All(k=>k.source.isPlaying&&k.source.clip==k.clip&&k.source.time>=k.time);
   // 0.65 is the summed gunfire cap that CombatAudio mixes to.
   r.gunfireHeadroomBounded=CombatSound.ActiveVolumeSum<=.651f;
   yield return new WaitForSeconds(.3f);
   r.gunfireHeadroomBounded&=CombatSound.ActiveVolumeSum<=.651f;
   // Every tail must end on its own within the longest clip.
   yield return new WaitForSeconds(Mathf.Max(rifle?rifle.length:0,cannon?cannon.length:0)+.3f);
   r.tailsFinish=CombatSound.ActiveVoices==0;
   CombatSound.Play(true,cannonAt);var voice=voices.FirstOrDefault(s=>s.isPlaying);yield return null;
   // A realtime wait, because scaled waits never finish while paused.
   Pause();float clock=voice?voice.time:0;yield return new WaitForSecondsRealtime(.3f);
   r.pauseFreezesVoice=voice&&Paused&&voice.isPlaying&&Mathf.Abs(voice.time-clock)<.001f;
   // A shot requested while paused must be refused.
   r.pauseRejectsNewShots=!CombatSound.Play(false,rifleAt);
   Pause();
   SetMuted(true,false);clock=voice?voice.time:0;yield return new WaitForSeconds(.2f);
   // While muted the voice must keep playing and its playhead must advance.
   r.muteKeepsSilentTransport=voice&&Muted&&AudioListener.volume==0&&voice.isPlaying&&voice.time>clock;
   SetMuted(false,false);
   CombatSound.Play(false,rifleAt);CombatSound.enabled=false;
   // Disabling the component must stop every voice and refuse new shots.
   r.disableStopsAndRejects=CombatSound.ActiveVoices==0&&!CombatSound.Play(false,rifleAt);
   CombatSound.enabled=true;
   r.reenableWorks=CombatSound.Play(false,rifleAt)&&CombatSound.ActiveVoices==1;
   // Configure again must keep the same 24 sources rather than adding more.
   CombatSound.Configure(rifle,cannon);
   r.reconfigureReusesPool=CombatSound.Allocated==CombatAudio.Capacity&&CombatSound.ActiveVoices==0
    &&GetComponentsInChildren<AudioSource>().Where(s=>s.name.StartsWith("Pooled gunfire")).SequenceEqual(voices);
   // With null clips neither shot kind may play; the real clips are configured again afterwards.
   CombatSound.Configure(null,null);
   r.missingClipsSilent=!CombatSound.Play(false,rifleAt)&&!CombatSound.Play(true,cannonAt)&&CombatSound.ActiveVoices==0;
   CombatSound.Configure(rifle,cannon);
   r.engineMeterFrames=meter.Frames;r.engineSampledPeak=meter.Peak;r.engineSampledRms=meter.SampledRms;
   r.engineSampledValues=meter.SampledValues;r.engineNearFullScale=meter.NearFullScale;
   // The mix counts as measured only if the meter saw frames and sample values and all of them
   // were finite.
   r.engineMixMeasured=meter.Frames>0&&meter.SampledValues>0&&meter.Finite;
   // Headroom means no sampled value reached near full scale.
   r.engineSampledHeadroom=r.engineMixMeasured&&meter.Peak<.98f&&meter.NearFullScale==0;
   Destroy(meter);AudioListener.volume=oldVolume;
   string dir=Application.dataPath+"/../QA/combat-audio";Directory.CreateDirectory(dir);
   File.WriteAllText(dir+"/results.json",JsonUtility.ToJson(r,true));
   Application.Quit();
  }
  bool PlaceForTest(RtsUnit unit,Vector3 point){
   // A failed sample returns false without moving the unit; otherwise the result of warping its
   // agent to the sampled position is returned.
   unit.Stop();
   if(!unit.TrySample(point,4,out var sample))return false;
   return unit.Agent.Warp(sample.position);
  }
 }
}
