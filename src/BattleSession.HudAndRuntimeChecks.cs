using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
namespace SovereignStorm
{public sealed partial class BattleSession:MonoBehaviour{
/// <summary>
/// Lays the HUD out on a virtual canvas 1600 units wide and as tall as the screen's aspect allows.
/// The draw order is top bar, bottom bar, tactical map, outcome panel, unit bars, then structure
/// bars and panel, so later elements paint over earlier ones.
/// </summary>
void OnGUI(){
// The campaign briefing is an operational checkpoint before command begins.
if(campaign&&campaign.BriefingOpen)return;
// With a 1920x1080 screen, s is 1.2 and h is 900, so canvas coordinates are multiplied by 1.2 to
// reach pixels. The saved matrix must be put back on every exit, or later GUI code would draw
// scaled.
float s=Screen.width/1600f;Matrix4x4 saved=GUI.matrix;GUI.matrix=Matrix4x4.Scale(new Vector3(s,s,1));float h=Screen.height/s;
GUI.skin.font=font;GUI.skin.label.fontSize=17;GUI.skin.button.fontSize=17;
// The paused branch restores the matrix itself, because it returns before the restore at the end.
if(Paused&&!Finished){DrawFieldGuide(h);GUI.matrix=saved;return;}
GUI.color=new Color(.035f,.06f,.085f,.97f);GUI.DrawTexture(new Rect(0,0,1600,64),Texture2D.whiteTexture);
GUI.DrawTexture(new Rect(0,h-110,1600,110),Texture2D.whiteTexture);GUI.color=Color.white;
GUI.skin.label.font=titleFont?titleFont:font;GUI.skin.label.fontSize=24;GUI.Label(new Rect(24,8,380,42),"SOVEREIGN STORM");
// During a campaign the live objective replaces the status text until the battle finishes; after
// that, status carries the result.
GUI.skin.label.font=font;GUI.skin.label.fontSize=17;GUI.Label(new Rect(470,12,570,36),campaign&&!Finished?campaign.LiveObjective:status);
// Quick mute is permanently accessible.
if(GUI.Button(new Rect(1070,12,132,36),Muted?"Sound off [M]":"Sound on [M]"))SetMuted(!Muted,true);
GUI.Label(new Rect(1215,12,180,36),$"Credits  {Credits:N0}");
if(GUI.Button(new Rect(1420,12,155,36),Paused?"Resume [P]":"Pause / Guide [P]"))Pause();
GUI.Label(new Rect(24,h-98,800,30),orders?orders.Feedback:"");
GUI.skin.label.fontSize=16;
GUI.Label(new Rect(24,h-66,900,26),"Drag / Shift: select    Right-click: move / attack    F + click: attack-move");
GUI.Label(new Rect(24,h-38,900,26),"Arrows / WASD / edges: camera    Wheel: zoom    H: hold    X: stop    M: sound");
GUI.skin.label.fontSize=17;
if(GUI.Button(new Rect(940,h-90,190,48),"Select all [Ctrl+A]"))orders.SelectAll();
// Recruiting is greyed out while paused or once the battle is decided. GUI.enabled is static, so
// it is reset to true straight after the two buttons.
GUI.enabled=!Paused&&!victory&&!defeat;
if(GUI.Button(new Rect(1150,h-90,190,48),"Rifleman  /  180"))Recruit(false);
if(GUI.Button(new Rect(1360,h-90,215,48),"Battle tank  /  600"))Recruit(true);GUI.enabled=true;
// Precedence: with a queue and an offline base it shows "Paused / " plus the lower-cased reason;
// with a queue otherwise it shows count and progress; with no queue it shows the offline reason or
// readiness.
GUI.Label(new Rect(1150,h-36,195,28),queued>0?(Base&&!Base.Online?"Paused / "+Base.OfflineReason.ToLowerInvariant():$"Deploying {queued} / {Progress:P0}"):(Base&&!Base.Online?Base.OfflineReason:"Reinforcements ready"));
if(queued>0&&GUI.Button(new Rect(1360,h-36,215,26),"Cancel queue / refund"))CancelProduction();
DrawTacticalOverview();
if(victory||defeat){
// A campaign supplies its own debrief; without one, a plain box offers a restart.
if(campaign)campaign.Debrief(new Rect(420,h*.28f,760,340),victory);else {
GUI.Box(new Rect(580,h*.4f,440,150),"");GUI.Label(new Rect(610,h*.4f+20,400,45),status);
// Time scale is a global that survives scene loads, so it is set back to 1 before the active scene
// reloads.
if(GUI.Button(new Rect(670,h*.4f+80,260,42),"Restart operation")){Time.timeScale=1;SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);}
}
}
// Compact readable health bars are clipped against the command HUD.
foreach(var u in RtsUnit.Active){if(!u.TryHealthAnchor(Camera.main,out var v))continue;v.y+=10*s;
// Screen y grows upward, so a bar is kept only if it is in front of the camera, above the 110-unit
// bottom bar (120*s) and below the 64-unit top bar (70*s). Dividing by s and flipping y turns the
// pixel anchor into canvas space, centred on a 48-unit bar.
if(v.z>0&&v.y>=120*s&&v.y<=Screen.height-70*s&&!RtsOrders.OverHud(new Vector2(v.x,v.y))){Rect r=new Rect(v.x/s-24,(Screen.height-v.y)/s,48,5);GUI.color=Color.black;GUI.DrawTexture(r,Texture2D.whiteTexture);
// The fill is the health fraction of 48 units; 30 of 120 health gives 12. The .001 floor keeps a
// zero maxHealth from dividing by zero.
r.width*=Mathf.Clamp01(u.health/Mathf.Max(.001f,u.maxHealth));GUI.color=u.playerControlled?new Color(.1f,.8f,1):new Color(1,.24f,.15f);GUI.DrawTexture(r,Texture2D.whiteTexture);}}
DrawStructureHealthBars(s);DrawStructurePanel(h);
GUI.color=Color.white;GUI.matrix=saved;}
/// <summary>
/// Runs a scripted check pass and writes the results as JSON plus screenshots to a QA folder beside
/// the Assets folder. The steps share one result object and one chosen infantry unit, run in a
/// fixed order, then quit the application.
/// </summary>
System.Collections.IEnumerator Qa(){
yield return new WaitForSeconds(2);Directory.CreateDirectory(Application.dataPath+"/../QA");ScreenCapture.CaptureScreenshot(Application.dataPath+"/../QA/initial-frame.png");
yield return new WaitForSeconds(.5f);
var result=new QaResult{minFps=1000,note="Automated runtime checks; visual quality and fun require separate inspection."};
var allies=new List<RtsUnit>();RtsUnit enemy=null;
// Auto-engage is switched off and every unit stopped, so fighting cannot disturb the movement
// checks. Enemy ends up as the last non-player unit in the list.
foreach(var u in RtsUnit.Active){u.AutoEngage=false;u.Stop();if(u.playerControlled)allies.Add(u);else enemy=u;}
result.opposingTeams=allies.Count>0&&enemy;
result.modelsHaveExpectedScale=true;
// Each unit's bounds start from its first renderer and grow over every non-line renderer. The &=
// means one unit outside 0.7 to 4 tall, or with a centre more than 4 from its pivot, fails the
// whole check.
foreach(var u in RtsUnit.Active){var rs=u.GetComponentsInChildren<Renderer>();var b=rs[0].bounds;foreach(var r in rs)if(!(r is LineRenderer))b.Encapsulate(r.bounds);result.modelsHaveExpectedScale&=b.size.y>.7f&&b.size.y<4&&Vector3.Distance(b.center,u.transform.position)<4;}
// These two marks feed the average frame rate computed after the tactical and base checks.
float realStart=Time.realtimeSinceStartup;int framesStart=Time.frameCount;
result.animationsAssigned=true;foreach(var u in RtsUnit.Active)result.animationsAssigned&=u.animator&&u.animator.runtimeAnimatorController&&u.animator.runtimeAnimatorController.animationClips.Length>=3;
result.audioAssigned=rifle&&cannon&&command&&music&&combatMusic&&victoryMusic&&selectionSound&&deniedSound&&deployedSound&&defeatSound;
// The tank is sent 8 units toward -z; tankTurnRecovered later requires it to have covered more
// than 5.
var tank=allies.Find(u=>u.vehicle);Vector3 tankStart=tank?tank.transform.position:Vector3.zero;if(tank)tank.MoveTo(tankStart-Vector3.forward*8,false);
var unit=allies.Find(u=>!u.vehicle);Vector3 start=unit.transform.position;
// completeRoute records MoveTo's own result, and the unit then gets 23 seconds of scaled time to
// travel.
result.completeRoute=unit.MoveTo(new Vector3(48,4,68),false);float until=Time.time+23;
// Frames with zero delta time are skipped so the minimum frame rate never divides by zero.
while(Time.time<until){result.peakHeight=Mathf.Max(result.peakHeight,unit.transform.position.y);if(Time.deltaTime>0)result.minFps=Mathf.Min(result.minFps,1/Time.deltaTime);yield return null;}
result.tankTurnRecovered=tank&&Vector3.Distance(tankStart,tank.transform.position)>5;
// The ramp counts as climbed only if the unit ends beyond z 60 and rose above height 3 on the way.
result.travel=Vector3.Distance(start,unit.transform.position);result.rampTraversed=unit.transform.position.z>60&&result.peakHeight>3;
// Stop passes if the unit drifts less than 0.2 over the following second.
unit.Stop();Vector3 stopped=unit.transform.position;yield return new WaitForSeconds(1);result.stopHeld=Vector3.Distance(stopped,unit.transform.position)<.2f;
// Pause toggles, so the second call resumes. The wait uses real time, and the check expects scaled
// time to have advanced by less than 0.01 and audio to be paused.
Pause();float pausedAt=Time.time;yield return new WaitForSecondsRealtime(.3f);result.pauseHeld=Paused&&AudioListener.pause&&Mathf.Abs(Time.time-pausedAt)<.01f;Pause();
// Passes only if every selected unit received a formation route; they are then stopped so the next
// checks start still.
orders.SelectAll();result.formationRoutes=orders.MoveFormation(new Vector3(48,0,28),false)==orders.selected.Count;foreach(var selected in orders.selected)selected.Stop();
// Recruit must succeed and deduct exactly 180 at once; four seconds later exactly one more unit
// must exist.
int credits=Credits;int count=RtsUnit.Active.Count;result.recruitmentCharged=Recruit(false)&&Credits==credits-180;
yield return new WaitForSeconds(4);
result.recruitmentCompleted=RtsUnit.Active.Count==count+1;
if(enemy){
// The enemy is warped to the navmesh point nearest to 5 units ahead of the unit, searching within
// 8 across all areas (mask -1).
NavMesh.SamplePosition(unit.transform.position+Vector3.forward*5,out var safe,8,-1);enemy.Agent.Warp(safe.position);enemy.Stop();
float before=enemy.health;unit.AutoEngage=true;unit.Attack(enemy);yield return new WaitForSeconds(4);result.combatDamage=enemy.health<before;
}
// Yielding an enumerator makes Unity run that nested coroutine to completion before this one
// continues.
yield return TacticalChecks(result,unit,enemy);yield return BaseQualityChecks(result,unit);
// Frames divided by real seconds: 3000 frames over 60 s gives 50. The 0.1 floor guards a zero
// interval.
result.averageFps=(Time.frameCount-framesStart)/Mathf.Max(.1f,Time.realtimeSinceStartup-realStart);result.unitCount=RtsUnit.Active.Count;
// The first write keeps the results gathered so far; the file is overwritten once the battle ends.
Directory.CreateDirectory(Application.dataPath+"/../QA");File.WriteAllText(Application.dataPath+"/../QA/runtime-results.json",JsonUtility.ToJson(result,true));
ScreenCapture.CaptureScreenshot(Application.dataPath+"/../QA/runtime-frame.png");
yield return new WaitForSeconds(2);
// Orbit a running unit and capture it from four sides.
Camera camera=Camera.main;camera.GetComponent<RtsCamera>().enabled=false;
// Views sit at 0, 90, 180 and 270 degrees, 7 units out and 5 up, aimed one unit above the unit.
// The RTS camera was disabled first so it cannot move the camera back.
for(int i=0;i<4;i++){float angle=i*90*Mathf.Deg2Rad;camera.transform.position=unit.transform.position+new Vector3(Mathf.Sin(angle)*7,5,Mathf.Cos(angle)*7);camera.transform.LookAt(unit.transform.position+Vector3.up);
// Only the second view triggers a presented shot at the enemy, so a combat effect appears in one
// capture.
if(i==1&&enemy)Presentation.Shot(unit,enemy);ScreenCapture.CaptureScreenshot(Application.dataPath+"/../QA/unit-view-"+i+".png");yield return new WaitForSeconds(.6f);}
// Re-enabling the camera and refocusing it returns control before the final battle.
camera.GetComponent<RtsCamera>().enabled=true;camera.GetComponent<RtsCamera>().focus=new Vector3(48,4,66);
// Release both sides to fight until an outcome is reached or the time runs out.
foreach(var u in RtsUnit.Active)u.AutoEngage=true;orders.SelectAll();
// The true argument makes this an attack-move, so units engage along the route.
result.battleAttackMoveOrders=orders.MoveFormation(new Vector3(48,4,77),true)==orders.selected.Count;
// The battle gets at most 65 seconds of scaled time to produce victory or defeat.
float battleEnd=Time.time+65;while(Time.time<battleEnd&&!victory&&!defeat)yield return null;
result.battleResolved=victory||defeat;yield return new WaitForSeconds(1);
// Without a victory, this check passes by default.
result.victoryMusicChanged=!victory||AudioDirector.IsPlaying(victoryMusic);
result.outcomeStopsUnits=true;foreach(var survivor in RtsUnit.Active)result.outcomeStopsUnits&=survivor.Agent.isStopped&&survivor.Agent.velocity.sqrMagnitude<.01f;
result.effectPoolBounded=Presentation.ShotsPresented>0&&Presentation.Allocated<=Presentation.Capacity;
WriteBattleDiagnostics();
File.WriteAllText(Application.dataPath+"/../QA/runtime-results.json",JsonUtility.ToJson(result,true));
ScreenCapture.CaptureScreenshot(Application.dataPath+"/../QA/battle-outcome.png");yield return new WaitForSeconds(1);Application.Quit();
}
/// <summary>
/// Keeps a ground outline around the selected structure, hidden when nothing alive is selected.
/// </summary>
void LateUpdate(){
// The selected structure shows its footprint as an outline on the ground.
MissionStructure selected=orders?orders.SelectedStructure:null;
if(!selected||!selected.Alive){if(structureOutline)structureOutline.enabled=false;return;}
if(!structureOutline){
// Layer 2 is Unity's built-in Ignore Raycast layer, so the outline does not block clicks.
var go=new GameObject("Selected structure boundary / tactical UI");go.layer=2;go.transform.SetParent(transform,false);
structureOutline=go.AddComponent<LineRenderer>();structureOutline.loop=true;structureOutline.positionCount=4;structureOutline.widthMultiplier=.08f;
structureOutline.sharedMaterial=selectionMaterial;
}
// The corners trace the collider's footprint in min-min, min-max, max-max, max-min order; loop
// closes the fourth edge.
structureOutline.enabled=true;var b=selected.GetComponent<Collider>().bounds;var c=new[]{new Vector3(b.min.x,0,b.min.z),new Vector3(b.min.x,0,b.max.z),new Vector3(b.max.x,0,b.max.z),new Vector3(b.max.x,0,b.min.z)};
// SampleHeight is relative to the terrain, so the terrain's y is added; the 0.12 lift keeps the
// line above the ground surface.
for(int i=0;i<4;i++){c[i].y=(Terrain.activeTerrain?Terrain.activeTerrain.SampleHeight(c[i])+Terrain.activeTerrain.transform.position.y:selected.transform.position.y)+.12f;structureOutline.SetPosition(i,c[i]);}
// A property block tints this one renderer without changing the shared selection material.
if(structureOutlineColor==null)structureOutlineColor=new MaterialPropertyBlock();
structureOutlineColor.SetColor("_BaseColor",selected.ObjectiveProtected?new Color(1,.7f,.2f):(selected.PlayerOwned?new Color(.1f,.8f,1):new Color(1,.25f,.15f)));
structureOutline.SetPropertyBlock(structureOutlineColor);
}
void DrawStructurePanel(float height){
MissionStructure selected=orders?orders.SelectedStructure:null;if(!selected||!selected.Alive)return;
Rect r=new Rect(940,height-260,635,140);GUI.color=new Color(.025f,.045f,.065f,.97f);GUI.DrawTexture(r,Texture2D.whiteTexture);GUI.color=Color.white;
GUI.skin.label.fontSize=19;string owner=selected.ObjectiveProtected?"PROTECTED ARCHIVE":(selected.PlayerOwned?"FRIENDLY":"ENEMY");
GUI.Label(new Rect(r.x+16,r.y+8,590,30),selected.DisplayName+" / "+owner);
GUI.skin.label.fontSize=17;GUI.Label(new Rect(r.x+16,r.y+43,330,28),$"Integrity {Mathf.CeilToInt(selected.health)} / {selected.maxHealth:0}");
// Precedence: construction, then an active repair, then full health (within 0.001), then
// owner-specific damage text. A damaged friendly shows whether current credits cover RepairCost.
string state=!selected.Complete?"Under construction":selected.Repairing?$"Repair crew / {selected.RepairProgress:P0}":selected.health>=selected.maxHealth-.001f?"Operational":(selected.PlayerOwned?(Credits>=selected.RepairCost?"Damaged / repairs available":$"Damaged / need {selected.RepairCost} credits"):"Right-click with units selected to attack");
GUI.Label(new Rect(r.x+16,r.y+82,590,42),state);
bool savedEnabled=GUI.enabled;
// The button works only for a complete, idle, player-owned structure with a positive repair cost
// the player can afford, outside pause and outcome.
GUI.enabled=!Paused&&!Finished&&selected.PlayerOwned&&selected.Complete&&!selected.Repairing&&selected.RepairCost>0&&Credits>=selected.RepairCost;
string label=!selected.PlayerOwned?"Enemy structure":!selected.Complete?"Construction active":selected.Repairing?(Paused?"Repair paused":"Repair in progress"):selected.RepairCost==0?"No repairs needed":$"Repair / {selected.RepairCost} credits / 6s";
if(GUI.Button(new Rect(r.x+350,r.y+40,265,38),label))selected.TryRepair();GUI.enabled=savedEnabled;GUI.color=Color.white;
}
void DrawStructureHealthBars(float s){
// Intact structures get no bar unless they are repairing or selected.
foreach(var b in MissionStructure.Active){if(!b.Alive||(b.health>=b.maxHealth&&!b.Repairing&&orders.SelectedStructure!=b))continue;
// The bar floats 0.4 above the collider's top, falling back to the aim point's height without a
// collider.
Vector3 p=b.AimPoint;if(b.TryGetComponent<Collider>(out var c))p.y=c.bounds.max.y+.4f;Vector3 v=Camera.main.WorldToScreenPoint(p);
if(v.z<=0||v.y<120*s||v.y>Screen.height-70*s||RtsOrders.OverHud(new Vector2(v.x,v.y)))continue;Rect r=new Rect(v.x/s-36,(Screen.height-v.y)/s,72,6);
GUI.color=Color.black;GUI.DrawTexture(r,Texture2D.whiteTexture);r.width*=Mathf.Clamp01(b.health/Mathf.Max(1,b.maxHealth));
GUI.color=b.PlayerOwned?new Color(.1f,.8f,1):new Color(1,.25f,.15f);GUI.DrawTexture(r,Texture2D.whiteTexture);}GUI.color=Color.white;
}
/// <summary>
/// The relief texture is rebuilt only when the active terrain changes or the texture is missing;
/// the old one is destroyed first.
/// </summary>
void RefreshTacticalRelief(Terrain terrain){
if(tacticalTerrain==terrain&&tacticalRelief)return;if(tacticalRelief)Destroy(tacticalRelief);tacticalTerrain=terrain;if(!terrain)return;
// In mission 2, low ground is shown as water.
const int n=128;var pixels=new Color32[n*n];var d=terrain.terrainData;bool denied=campaign&&campaign.mission==2;
// Sampling at pixel centres in normalised terrain space keeps the edge pixels inside the terrain.
for(int y=0;y<n;y++)for(int x=0;x<n;x++){float u=(x+.5f)/n,v=(y+.5f)/n;float height=d.GetInterpolatedHeight(u,v);Vector3 normal=d.GetInterpolatedNormal(u,v);
// Light is the slope's facing toward a fixed direction, about 0.6 to 1.04, and shades the colour.
float light=.82f+.22f*Vector3.Dot(normal,new Vector3(-.6f,.65f,-.45f));Color shore=new Color(.15f,.19f,.15f),high=new Color(.42f,.38f,.28f);
// Height 0 gives the shore colour and 8 or more the high colour.
Color baseColor=Color.Lerp(shore,high,Mathf.Clamp01(height/8));Color water=new Color(.09f,.25f,.33f);
// Texture row 0 is the bottom, so the lowest z lands at the bottom of the map.
pixels[y*n+x]=denied&&height<.55f?water:baseColor*new Color(light,light,light,1);}
tacticalRelief=new Texture2D(n,n,TextureFormat.RGBA32,false){name="Tactical terrain relief",wrapMode=TextureWrapMode.Clamp,filterMode=FilterMode.Bilinear};
// Apply with true drops the CPU copy, so the texture can no longer be edited afterwards.
tacticalRelief.SetPixels32(pixels);tacticalRelief.Apply(false,true);}
/// <summary>
/// Corners run (0,0), (1,0), (1,1), (0,1) around the viewport and are projected onto the y=0 plane.
/// If any ray misses the plane, as happens above the horizon, nothing is drawn that frame.
/// </summary>
void DrawTacticalView(Camera view,Vector3 origin,Vector3 size){
// Project the viewport rectangle onto the command plane. This gives the
// commander a radar-style cue for where their camera is looking.
var plane=new Plane(Vector3.up,Vector3.zero);
for(int corner=0;corner<4;corner++){
Vector2 viewportCorner=new Vector2(corner==1||corner==2?1:0,corner<2?0:1);
var ray=view.ViewportPointToRay(viewportCorner);if(!plane.Raycast(ray,out float distance))return;
tacticalViewCorners[corner]=TacticalPoint(ray.GetPoint(distance),origin,size);
}
var savedMatrix=GUI.matrix;var savedColor=GUI.color;GUI.color=new Color(.8f,.95f,1,.85f);
// Edges shorter than 0.1 are skipped.
for(int i=0;i<4;i++){Vector2 a=tacticalViewCorners[i],b=tacticalViewCorners[(i+1)%4];Vector2 edge=b-a;if(edge.sqrMagnitude<.01f)continue;
// RotateAroundPivot compounds into GUI.matrix, so the matrix is restored after each edge.
// Otherwise the rotations would stack. Its pivot is in screen space, so the canvas point goes
// through the scaled matrix first.
GUIUtility.RotateAroundPivot(Mathf.Atan2(edge.y,edge.x)*Mathf.Rad2Deg,savedMatrix.MultiplyPoint3x4(a));GUI.DrawTexture(new Rect(a.x,a.y,edge.magnitude,1.5f),Texture2D.whiteTexture);GUI.matrix=savedMatrix;
}GUI.color=savedColor;
}
public static bool OverTacticalPanel(Vector2 point)=>TacticalPanel.Contains(point);
// World x maps across the field and world z up it, so north is at the top.
Vector2 TacticalPoint(Vector3 world,Vector3 origin,Vector3 size)=>new Vector2(TacticalField.x+Mathf.Clamp01((world.x-origin.x)/size.x)*TacticalField.width,TacticalField.yMax-Mathf.Clamp01((world.z-origin.z)/size.z)*TacticalField.height);
void DrawTacticalOverview(){
var terrain=Terrain.activeTerrain;RefreshTacticalRelief(terrain);
GUI.color=new Color(.025f,.045f,.065f,.95f);GUI.DrawTexture(TacticalPanel,Texture2D.whiteTexture);GUI.color=Color.white;
GUI.skin.label.fontSize=15;GUI.Label(new Rect(TacticalPanel.x+10,TacticalPanel.y+6,TacticalPanel.width-20,28),"TACTICAL MAP");GUI.skin.label.fontSize=17;
if(!terrain||!tacticalRelief)return;GUI.DrawTexture(TacticalField,tacticalRelief);
Vector3 origin=terrain.transform.position,size=terrain.terrainData.size;Camera view=Camera.main;if(!view)return;DrawTacticalView(view,origin,size);
// A left-click in the field jumps the RTS camera to that point. The pointer is mapped onto the
// 1600-wide canvas with y from the top, as the panel is laid out.
var mouse=Mouse.current;var rts=view.GetComponent<RtsCamera>();if(mouse==null||!rts||!mouse.leftButton.wasPressedThisFrame)return;
// Converts the pointer to canvas space the same way the health bars convert screen points.
float s=Screen.width/1600f;Vector2 p=mouse.position.ReadValue();p=new Vector2(p.x/s,(Screen.height-p.y)/s);if(!TacticalField.Contains(p))return;
// This is TacticalPoint in reverse: a click in the field's centre targets the terrain origin plus
// half its size, keeping the current zoom distance.
rts.SetView(origin+new Vector3((p.x-TacticalField.x)/TacticalField.width*size.x,0,(TacticalField.yMax-p.y)/TacticalField.height*size.z),rts.distance);}
} }
