/*
 * Accumulates level statistics of the audio listener's output every frame: the peak, the RMS, a
 * count of values at or above 0.98, and whether any value was NaN or infinite.
 */
using System;
using UnityEngine;

namespace SovereignStorm
{
    public sealed class ListenerMixMeter : MonoBehaviour
    {
        private readonly float[] block=new float[2048];
        private double sumSquares;
        public float Peak{get;private set;}
        public long SampledValues{get;private set;}
        public long NearFullScale{get;private set;}
        public bool Finite{get;private set;}=true;
        public int Frames{get;private set;}
        public double SampledRms=>SampledValues>0?Math.Sqrt(sumSquares/SampledValues):0;
        private void Update()
        {
            // Mono reads one channel; any other speaker mode reads only the first two.
            int channels=AudioSettings.speakerMode==AudioSpeakerMode.Mono?1:2;
            for(int channel=0;channel<channels;channel++)
            {
                // Each frame takes the latest 2048 values, so windows from successive frames can
                // overlap and the totals count sampled values, not distinct samples.
                AudioListener.GetOutputData(block,channel);
                foreach(float raw in block)
                {
                    if(float.IsNaN(raw)||float.IsInfinity(raw)){Finite=false;continue;}
                    float value=Math.Abs(raw);
                    Peak=Math.Max(Peak,value);
                    if(value>=.98f)NearFullScale++;
                    sumSquares+=raw*(double)raw;SampledValues++;
                }
            }
            Frames++;
        }
    }
}
