/*
 * Orbits a camera around a focus point at a fixed yaw and pitch, driven by keys, middle-button
 * drag, screen-edge scrolling and the scroll wheel. LateUpdate turns input into a smoothed pan
 * velocity and zoom. ApplyAndConstrain then sets the height from the terrain, poses the camera,
 * and shrinks the distance or moves the focus so the view's ground footprint stays inside the map.
 * SetView jumps straight to a view without smoothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace SovereignStorm
{
    [RequireComponent(typeof(Camera))]
    public sealed class RtsCamera : MonoBehaviour
    {
        public Vector3 focus;
        public Vector2 mapSize=new Vector2(96,96);
        public float distance=40,minDistance=24,maxDistance=68,panSpeed=22,yaw=35,pitch=50;
        private Vector3 velocity;private float desiredDistance;private Camera view;
        private bool draggingCamera,middleWasHeld;private Vector2 previousDragPointer;
        private void OnEnable()
        {
            draggingCamera=middleWasHeld=false;velocity=Vector3.zero;view=GetComponent<Camera>();
            desiredDistance=Mathf.Clamp(distance,minDistance,maxDistance);
        }
        public void SetView(Vector3 point,float zoom)
        {
            velocity=Vector3.zero;focus=point;
            distance=desiredDistance=Mathf.Clamp(zoom,minDistance,maxDistance);
            ApplyAndConstrain();
        }
        private void Pose()
        {
            var rotation=Quaternion.Euler(pitch,yaw,0);
            transform.SetPositionAndRotation(focus-rotation*Vector3.forward*distance,rotation);
        }
        /// <summary>
        /// Intersects the four viewport corner rays with the plane y=0 and returns their x/z
        /// bounds; it fails if any corner ray misses the plane, for example one aimed above the
        /// horizon.
        /// </summary>
        private bool Footprint(out Vector2 min,out Vector2 max)
        {
            min=new Vector2(float.PositiveInfinity,float.PositiveInfinity);
            max=new Vector2(float.NegativeInfinity,float.NegativeInfinity);
            var ground=new Plane(Vector3.up,Vector3.zero);
            for(int i=0;i<4;i++)
            {
                var ray=view.ViewportPointToRay(new Vector3(i%2,i/2,0));
                if(!ground.Raycast(ray,out var enter))return false;
                var point=ray.GetPoint(enter);
                min=Vector2.Min(min,new Vector2(point.x,point.z));
                max=Vector2.Max(max,new Vector2(point.x,point.z));
            }
            return true;
        }
        public bool FootprintInsideMap()
        {
            return Footprint(out var min,out var max)&&
                min.x>=-.05f&&min.y>=-.05f&&max.x<=mapSize.x+.05f&&max.y<=mapSize.y+.05f;
        }
        public void ApplyAndConstrain()
        {
            if(!view)view=GetComponent<Camera>();
            // The steps repeat because moving the focus changes the terrain height under it, which
            // in turn changes the footprint.
            for(int i=0;i<3;i++)
            {
                if(Terrain.activeTerrain)focus.y=Terrain.activeTerrain.SampleHeight(focus)+Terrain.activeTerrain.transform.position.y+1.5f;
                Pose();if(!Footprint(out var min,out var max))return;
                var span=max-min;
                // A fit below 1 means the footprint is wider than the map less 2 units: a 120 by
                // 80 footprint on a 96 map gives min(94/120,94/80)=0.78, which takes a distance of
                // 40 to about 31.
                var fit=Mathf.Min((mapSize.x-2)/span.x,(mapSize.y-2)/span.y);
                if(fit<1)
                {
                    distance=Mathf.Max(12,distance*fit*.99f);
                    // Caps the zoom target too, so smoothing does not zoom back out past the fit.
                    desiredDistance=Mathf.Min(desiredDistance,distance);
                    Pose();Footprint(out min,out max);
                }
                // This is the focus range that keeps the footprint one unit inside each map edge;
                // Min and Max keep the clamp valid when low exceeds high.
                var low=new Vector2(focus.x,focus.z)-min+Vector2.one;
                var high=mapSize-(max-new Vector2(focus.x,focus.z))-Vector2.one;
                focus.x=Mathf.Clamp(focus.x,Mathf.Min(low.x,high.x),Mathf.Max(low.x,high.x));
                focus.z=Mathf.Clamp(focus.z,Mathf.Min(low.y,high.y),Mathf.Max(low.y,high.y));
            }
            Pose();
        }
        private void LateUpdate()
        {
            var session=BattleSession.Instance;
            // When the window is unfocused outside QA mode, the game is paused or a briefing is
            // open, the camera stops and only reconstrains.
            if((!Application.isFocused&&!(session&&session.QaMode))||(session&&(session.Paused||
                (session.campaign&&session.campaign.BriefingOpen))))
            {
                velocity=Vector3.zero;draggingCamera=middleWasHeld=false;
                ApplyAndConstrain();return;
            }
            var keyboard=Keyboard.current;var mouse=Mouse.current;Vector2 move=Vector2.zero;
            if(keyboard!=null)
            {
                bool strafeKeys=!keyboard.ctrlKey.isPressed;
                move.x=(keyboard.rightArrowKey.isPressed||
                    (strafeKeys&&keyboard.dKey.isPressed)?1:0)-
                    (keyboard.leftArrowKey.isPressed||
                    (strafeKeys&&keyboard.aKey.isPressed)?1:0);
                move.y=(keyboard.upArrowKey.isPressed||
                    (strafeKeys&&keyboard.wKey.isPressed)?1:0)-
                    (keyboard.downArrowKey.isPressed||
                    (strafeKeys&&keyboard.sKey.isPressed)?1:0);
            }
            var yawRotation=Quaternion.Euler(0,yaw,0);
            if(mouse!=null)
            {
                Vector2 pointer=mouse.position.ReadValue();
                bool overHud=RtsOrders.OverHud(pointer)||
                    (EventSystem.current&&EventSystem.current.IsPointerOverGameObject());
                bool middleHeld=mouse.middleButton.isPressed;
                if(!middleHeld)draggingCamera=false;
                else if(!middleWasHeld)
                {
                    // A drag begins only if the middle press started off the HUD, and then it
                    // lasts until the button is released.
                    draggingCamera=!overHud;
                    previousDragPointer=pointer;
                }
                middleWasHeld=middleHeld;
                if(draggingCamera)
                {
                    Vector2 drag=pointer-previousDragPointer;
                    previousDragPointer=pointer;
                    // Moves the focus opposite the pointer along yaw-aligned ground axes, at
                    // distance*0.0012 units per pixel.
                    focus+=yawRotation*new Vector3(-drag.x,0,-drag.y)*(distance*.0012f);
                }
                else if(move==Vector2.zero&&!mouse.leftButton.isPressed&&
                    !mouse.rightButton.isPressed&&!mouse.middleButton.isPressed&&
                    !(session&&session.Base&&session.Base.Placing)&&
                    pointer.x>=0&&pointer.x<Screen.width&&pointer.y>=0&&pointer.y<Screen.height)
                {
                    // The edge band is 1.5% of screen height clamped to 8–22 pixels, 16.2 at 1080.
                    // It applies only with no key pan, no buttons held, no placement in progress
                    // and the pointer on screen.
                    float band=Mathf.Clamp(Screen.height*.015f,8,22);
                    move.x=pointer.x<band?-1:pointer.x>=Screen.width-band?1:0;
                    move.y=pointer.y<band?-1:pointer.y>=Screen.height-band?1:0;
                }
                if(!overHud)desiredDistance=Mathf.Clamp(
                    desiredDistance-mouse.scroll.ReadValue().y*.025f,
                    minDistance,maxDistance);
            }
            float dt=Time.unscaledDeltaTime;
            // Pan speed grows with distance, reaching panSpeed units per second when the distance
            // is 38.
            var wish=yawRotation*new Vector3(move.x,0,move.y).normalized*panSpeed*(distance/38f);
            // 1-exp(-12*dt) gives frame-rate independent easing that closes about 18% of the gap
            // per 60 Hz frame; unscaled time keeps it moving when time scale is zero.
            velocity=Vector3.Lerp(velocity,wish,1-Mathf.Exp(-12*dt));
            focus+=velocity*dt;
            distance=Mathf.Lerp(distance,desiredDistance,1-Mathf.Exp(-12*dt));
            ApplyAndConstrain();
        }
    }
}
