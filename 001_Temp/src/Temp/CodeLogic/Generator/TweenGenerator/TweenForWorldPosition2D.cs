/*
 * Provides the tween that TweenJobChunkForWorldPosition2D applies. Value is lerped directly, while
 * Edenica is lerped as a float4 and converted back per component.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using TweenDotsGen.Generator;

namespace TweenDotsGen.Generator
{

    public struct TweenForWorldPosition2D : ITweenComponent<WorldPosition2D>
    {
        public int Index { get; set; }
        
        public WorldPosition2D StartValue { get; set; }

        public WorldPosition2D EndValue { get; set; }

        public void Tween(ref WorldPosition2D baseData, float t)
        {
            TweenMe(ref baseData, StartValue, EndValue, t);
        }

        public void TweenMe(ref WorldPosition2D baseData, in WorldPosition2D startValue, in WorldPosition2D endValue, float t)
        {
            baseData.Value = lerp(startValue.Value, endValue.Value, t);
            // Conversion truncates each component toward zero. For example, going from (0,0,0,0)
            // to (3,3,-3,1) at t 0.5 gives (1.5,1.5,-1.5,0.5), which is stored as (1,1,-1,0).
            baseData.Edenica = (int4) lerp((float4) startValue.Edenica, (float4) endValue.Edenica, t);
        }
    }
}
