/*
 * Byte ids that GroupEasing's switch selects on; duplicate values would fail to compile there.
 */
using Unity.Burst;

namespace TweenDotsGen.Generator
{
    [BurstCompile]
    public static partial class TweenGroupEasing
    {

        public const byte TweenDotsGenTweenBaseGroupEasingClassLinear = 4;

        public const byte TweenDotsGenTweenBaseGroupEasingClassLinear2 = 5;
    }
}
