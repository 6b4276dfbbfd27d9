/*
 * Provides the per-entity tween that TweenJobChunkForJopaPivo applies. Tween blends StartValue
 * into EndValue by t and writes only Zet, leaving any other JopaPivo fields unchanged. The job
 * matches Index against clock ranges.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using TweenDotsGen.Generator;

namespace TweenDotsGen.Generator
{

    public struct TweenForJopaPivo : ITweenComponent<JopaPivo>
    {
        public int Index { get; set; }
        
        public JopaPivo StartValue { get; set; }

        public JopaPivo EndValue { get; set; }

        public void Tween(ref JopaPivo baseData, float t)
        {
            TweenMe(ref baseData, StartValue, EndValue, t);
        }

        public void TweenMe(ref JopaPivo baseData, in JopaPivo startValue, in JopaPivo endValue, float t)
        {
            baseData.Zet = lerp(startValue.Zet, endValue.Zet, t);
        }
    }
}
