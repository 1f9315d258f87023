/*
 * Draws short-lived boot prints and tread marks as one dynamic mesh on the active terrain. Place
 * queues a mark, and LateUpdate expires marks older than Life. At most every 0.075 seconds,
 * LateUpdate also rebuilds the whole mesh from the queue through Quad and Vertex. Each mark owns a
 * slot in a cache of terrain-projected corners, so its heights are sampled once and reused on
 * later rebuilds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SovereignStorm
{
    [DefaultExecutionOrder(100)]
    public sealed class GroundMarks : MonoBehaviour
    {
        /// <summary>
        /// A boot mark's 7 quads, 28 vertices and 42 indices are the per-mark worst case that the
        /// buffers and cache are sized for.
        /// </summary>
        private const int Capacity=768;
        private const float Life=42;
        /// <summary>
        /// slot is the mark's 28-vertex region in projectedVertices, handed out round-robin; live
        /// marks hold at most Capacity consecutive serials, so no two of them share a slot.
        /// </summary>
        private struct Mark
        {
            public Vector3 point,forward;
            public float created;
            public bool boot;
            public int serial,slot;
        }
        private readonly Queue<Mark> marks=new Queue<Mark>(Capacity);
        private readonly List<Vector3> vertices=new List<Vector3>(Capacity*28);
        private readonly List<Vector2> stamps=new List<Vector2>(Capacity*28);
        private readonly List<Color32> colors=new List<Color32>(Capacity*28);
        private readonly List<int> indices=new List<int>(Capacity*42);
        private readonly Vector3[] projectedVertices=new Vector3[Capacity*28];
        private readonly int[] projectedSerials=new int[Capacity];
        private int serial,nextSlot,projectionCursor;
        private bool reuseProjection;
        private static readonly Vector2[] BootLugs=
        {
            new Vector2(-.035f,.090f),new Vector2(.035f,.090f),
            new Vector2(-.035f,.039f),new Vector2(.035f,.039f),
            new Vector2(-.027f,-.009f),new Vector2(.028f,-.009f),new Vector2(0,-.076f)
        };
        private Terrain terrain;
        private Mesh mesh;
        private Material material;
        private bool dirty;
        private float nextUpload;
        public static GroundMarks Active{get;private set;}
        internal int TerrainVertexSamples{get;private set;}
        private float Height(Vector3 point)=>terrain.SampleHeight(point)+terrain.transform.position.y;
        private void Awake()
        {
            terrain=Terrain.activeTerrain;
            var shader=Resources.Load<Shader>("SovereignGroundMarks");
            // Without a terrain or a supported shader, Ready stays false and Active stays unset,
            // so Place and LateUpdate do nothing.
            if(!terrain||!shader||!shader.isSupported)return;
            mesh=new Mesh{name="Terrain contact marks"};mesh.MarkDynamic();
            material=new Material(shader);
            gameObject.AddComponent<MeshFilter>().sharedMesh=mesh;
            var renderer=gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial=material;renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;renderer.receiveShadows=false;
            Active=this;
        }
        public bool Ready=>terrain&&mesh;
        public void Place(Vector3 point,Vector3 forward,bool boot)
        {
            if(!Ready)return;
            var local=point-terrain.transform.position;var size=terrain.terrainData.size;
            if(local.x<.3f||local.z<.3f||local.x>size.x-.3f||local.z>size.z-.3f)return;
            var session=BattleSession.Instance;
            if(session&&session.campaign&&session.campaign.mission==2&&Height(point)<=.57f)return;
            // GetSteepness takes normalized terrain coordinates and returns degrees, so marks are
            // refused on slopes steeper than 39 degrees.
            if(terrain.terrainData.GetSteepness(local.x/size.x,local.z/size.z)>39)return;
            // Only the horizontal heading is kept; one shorter than 0.1 is dropped.
            forward.y=0;if(forward.sqrMagnitude<.01f)return;
            // The oldest mark's slot is exactly nextSlot here, so the new mark takes that slot
            // over and its new serial invalidates the cached corners.
            if(marks.Count==Capacity)marks.Dequeue();
            marks.Enqueue(new Mark
            {
                point=point,forward=forward.normalized,created=Time.time,
                boot=boot,serial=++serial,slot=nextSlot
            });
            nextSlot=(nextSlot+1)%Capacity;
            dirty=true;
        }
        internal int BootCount
        {
            get
            {
                var count=0;
                foreach(var stored in marks)if(stored.boot)count++;
                return count;
            }
        }
        internal int TreadCount=>marks.Count-BootCount;
        private void Quad(Mark mark,Vector3 right,float x,float z,float width,float length,byte opacity)
        {
            Vector3 center=mark.point+right*x+mark.forward*z,sideOffset=right*(width*.5f),forwardOffset=mark.forward*(length*.5f);
            var start=vertices.Count;
            Vertex(center-sideOffset-forwardOffset,mark,opacity);Vertex(center-sideOffset+forwardOffset,mark,opacity);
            Vertex(center+sideOffset+forwardOffset,mark,opacity);Vertex(center+sideOffset-forwardOffset,mark,opacity);
            // Corners run left-back, left-front, right-front, right-back, so both triangles wind
            // clockwise seen from above, the side Unity renders.
            indices.Add(start);indices.Add(start+1);indices.Add(start+2);indices.Add(start);indices.Add(start+2);indices.Add(start+3);
        }
        /// <summary>
        /// projectionCursor ties each call to a fixed cache entry, so a mark's corners must be
        /// emitted in the same order on every rebuild.
        /// </summary>
        private void Vertex(Vector3 point,Mark mark,byte opacity)
        {
            if(reuseProjection)point=projectedVertices[projectionCursor];
            else
            {
                // Lifts the point 0.018 above the terrain and caches it in this object's local
                // space, which is the space the mesh is drawn in.
                point.y=Height(point)+.018f;
                point=transform.InverseTransformPoint(point);
                projectedVertices[projectionCursor]=point;
                TerrainVertexSamples++;
            }
            projectionCursor++;
            vertices.Add(point);stamps.Add(new Vector2(mark.created,Life));
            colors.Add(new Color32(43,32,24,opacity));
        }
        private void LateUpdate()
        {
            if(!Ready)return;material.SetFloat("_MarkClock",Time.time);
            if(Time.time<nextUpload)return;
            // Marks are queued in creation order, so expiry can stop at the first one still
            // younger than Life.
            while(marks.Count>0&&Time.time-marks.Peek().created>=Life)
            {
                marks.Dequeue();dirty=true;
            }
            if(!dirty)return;
            dirty=false;nextUpload=Time.time+.075f;vertices.Clear();stamps.Clear();colors.Clear();indices.Clear();
            foreach(var mark in marks)
            {
                projectionCursor=mark.slot*28;
                // A matching serial means this slot already holds this mark's corners, so the
                // terrain is not sampled again.
                reuseProjection=projectedSerials[mark.slot]==mark.serial;
                var right=Vector3.Cross(Vector3.up,mark.forward);
                if(mark.boot)
                {
                    // The lug with an x of zero gets the larger 0.106 by 0.069 quad; the other six
                    // get 0.059 by 0.035.
                    foreach(var lug in BootLugs)Quad(mark,right,lug.x,lug.y,lug.x==0?.106f:.059f,lug.x==0?.069f:.035f,178);
                }
                else
                {
                    Quad(mark,right,0,0,.32f,.195f,84);
                    Quad(mark,right,-.078f,.025f,.16f,.079f,164);
                    Quad(mark,right,.078f,-.025f,.16f,.079f,164);
                }
                projectedSerials[mark.slot]=mark.serial;
            }
            mesh.Clear();mesh.SetVertices(vertices);mesh.SetUVs(0,stamps);mesh.SetColors(colors);mesh.SetTriangles(indices,0);
        }
        private void OnDestroy()
        {
            if(Active==this)Active=null;
            if(mesh)Destroy(mesh);if(material)Destroy(material);
        }
    }
}
