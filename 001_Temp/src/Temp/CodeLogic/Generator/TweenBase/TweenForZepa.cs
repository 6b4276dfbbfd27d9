/*
 * Interpolates a Zepa from StartValue to EndValue by t and writes both blended fields into the
 * caller's Zepa.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using TweenDotsGen.Generator;

namespace TweenDotsGen.Generator
{

    public struct TweenForZepa : ITweenComponent<Zepa>
    {
        public int Index { get; set; }
        
        public Zepa StartValue { get; set; }

        public Zepa EndValue { get; set; }

        public void Tween(ref Zepa baseData, float t)
        {
            TweenMe(ref baseData, StartValue, EndValue, t);
        }

        public void TweenMe(ref Zepa baseData, in Zepa startValue, in Zepa endValue, float t)
        {
            baseData.fe = lerp(startValue.fe, endValue.fe, t);
            // ZF is interpolated as a float and truncated toward zero. For example, start 0, end 3
            // and t 0.5 give 1.5, which is stored as 1. lerp does not clamp t, so a t outside 0..1
            // extrapolates.
            baseData.ZF = (int) lerp((float) startValue.ZF, (float) endValue.ZF, t);
        }
    }
}
