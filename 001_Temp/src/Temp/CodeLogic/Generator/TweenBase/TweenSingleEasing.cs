/*
 * Byte ids selected by SingleEasing's switch and used as keys of the editor name map; keep them
 * distinct within the set.
 */
using Unity.Burst;

namespace TweenDotsGen.Generator
{
    [BurstCompile]
    public static partial class TweenSingleEasing
    {

        public const byte TweenDotsGenTweenBaseEasingDeclarationsEaseIn = 0;

        public const byte TweenDotsGenTweenBaseEasingDeclarationsEaseOut = 1;

        public const byte TweenDotsGenTweenBaseEasingDeclarationsEaseOut3 = 3;
    }
}
