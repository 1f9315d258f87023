/*
 * A coroutine that compares terrain detail settings at the shoreline. It records static checks on
 * heightmap size, bank height difference and NavMesh absence over low ground. Then it captures
 * baseline and fine pixel-error screenshots from three camera views and measures average FPS over
 * 240 frames. A finally block restores pixel error and camera; the report checks that restore and
 * that heights are unchanged, then writes results.json.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.AI;

namespace SovereignStorm
{
public static class ShorelineReviewV14{
 [System.Serializable]public sealed class Report{
  public bool fineSettingApplied,heightPreserved,cameraRestored,settingsRestored,frameBudget,highResolution;
  public bool curvedBanks,deepWaterExcluded,terrainDimensions;
  public int deepWaterSamples;public float baselinePixelError,finePixelError,averageFps;
  public string note="Matching shoreline LOD review, no height/nav mutation. Idle benchmark only, not full environment approval.";
 }
 public static IEnumerator Run(){
  var t=Terrain.activeTerrain;var d=t.terrainData;var heights=d.GetHeights(0,0,d.heightmapResolution,d.heightmapResolution);
  var cam=Camera.main;var control=cam.GetComponent<RtsCamera>();var pos=cam.transform.position;var rot=cam.transform.rotation;
  bool enabled=control.enabled;float old=t.heightmapPixelError;
  var report=new Report{
   baselinePixelError=3f,finePixelError=.1f,
   highResolution=d.heightmapResolution==257,
   curvedBanks=Mathf.Abs(t.SampleHeight(new Vector3(16,0,29))-t.SampleHeight(new Vector3(32,0,29)))>.1f,
   terrainDimensions=Vector3.Distance(d.size,new Vector3(96,12,96))<.001f,
   deepWaterExcluded=true
  };
  // A 29 × 29 grid from 6 to 90 in steps of 3; any sample below 0.35 height with NavMesh within
  // 0.2 fails the deep-water check.
  for(int z=6;z<=90;z+=3)for(int x=6;x<=90;x+=3){
   var p=new Vector3(x,0,z);p.y=t.SampleHeight(p);
   if(p.y<.35f){report.deepWaterSamples++;
    if(NavMesh.SamplePosition(p,out var hit,.2f,-1))report.deepWaterExcluded=false;
   }
  }
  // The check also needs more than 30 low samples, so a map without deep water cannot pass.
  report.deepWaterExcluded&=report.deepWaterSamples>30;
  string dir=Application.dataPath+"/../QA/shoreline-v14";Directory.CreateDirectory(dir);
  try{
   control.enabled=false;
   Vector3[] centres={new Vector3(65,0,35),new Vector3(42,0,29),new Vector3(34,0,58)};
   for(int i=0;i<centres.Length;i++){
    var point=centres[i];point.y=t.SampleHeight(point)+.1f;
    // Places the camera 18 units back along a 48° pitch, 35° yaw view of each centre.
    var orbit=Quaternion.Euler(48,35,0);cam.transform.SetPositionAndRotation(
     point-orbit*Vector3.forward*18f,orbit);
    t.heightmapPixelError=3f;t.Flush();
    // The real-time wait lets the LOD change settle even if timeScale is zero; capture happens at
    // end of frame.
    yield return new WaitForSecondsRealtime(.5f);yield return new WaitForEndOfFrame();
    ScreenCapture.CaptureScreenshot(dir+"/view-"+i+"-baseline.png");
    yield return new WaitForEndOfFrame();
    t.heightmapPixelError=.1f;t.Flush();
    report.fineSettingApplied=Mathf.Abs(t.heightmapPixelError-.1f)<.001f;
    yield return new WaitForSecondsRealtime(.5f);yield return new WaitForEndOfFrame();
    ScreenCapture.CaptureScreenshot(dir+"/view-"+i+"-fine.png");
    yield return new WaitForEndOfFrame();
   }
   float start=Time.realtimeSinceStartup;
   for(int i=0;i<240;i++)yield return null;
   // Frames divided by elapsed real time: 240 frames in 4 s give 60 FPS.
   report.averageFps=240f/(Time.realtimeSinceStartup-start);report.frameBudget=report.averageFps>=45f;
  }
  finally{
   t.heightmapPixelError=old;t.Flush();
   cam.transform.SetPositionAndRotation(pos,rot);control.enabled=enabled;
  }
  report.settingsRestored=Mathf.Abs(t.heightmapPixelError-old)<.001f;
  report.cameraRestored=control.enabled==enabled&&Vector3.Distance(cam.transform.position,pos)<.001f&&
                        Quaternion.Angle(cam.transform.rotation,rot)<.001f;
  var after=d.GetHeights(0,0,d.heightmapResolution,d.heightmapResolution);
  report.heightPreserved=true;
  // Exact float comparison, so any heightmap write at all fails the check.
  for(int z=0;z<heights.GetLength(0);z++)for(int x=0;x<heights.GetLength(1);x++)report.heightPreserved&=heights[z,x]==after[z,x];
  File.WriteAllText(dir+"/results.json",JsonUtility.ToJson(report,true));
 }
}
}
