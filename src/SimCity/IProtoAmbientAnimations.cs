/*
 * Describes ambient animation settings: string, float and integer arrays for names, chances and
 * durations, plus one integer interval.
 */
using ProtoBuf;
using UnityEngine;

namespace SimCity
{
    public interface IProtoAmbientAnimations 
    {
        string[] ambientAnimations { get ; set ; }
        float[] ambientAnimationChances { get; set; }
        int[] ambientAnimationDurations { get; set; }
        int ambientAnimationInterval { get; set; }
    }
}
