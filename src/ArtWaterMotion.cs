/*
 * Writes _WaterTime to this renderer through a property block every frame; it follows Time.time
 * while motionEnabled is true and keeps the last value when false, so the water freezes in place.
 */
using UnityEngine;
namespace SovereignStorm
{
    public sealed class ArtWaterMotion : MonoBehaviour
    {
        public bool motionEnabled = true;
        Renderer surface; MaterialPropertyBlock block; float waterTime;
        void Awake() { surface = GetComponent<Renderer>(); block = new MaterialPropertyBlock(); }
        void Update()
        {
            if (!surface) return;
            if (motionEnabled) waterTime = Time.time;
            surface.GetPropertyBlock(block); block.SetFloat("_WaterTime", waterTime); surface.SetPropertyBlock(block);
        }
    }
}
