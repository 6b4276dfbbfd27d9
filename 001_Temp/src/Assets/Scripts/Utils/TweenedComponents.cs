using Unity.Entities;
using Unity.Mathematics;

namespace TweenDotsGen
{
    // Sample components that the tween generator made TweenFor*/TweenJobChunkFor* code for.
    [TweenGen]
    public struct JopaPivo : IComponentData
    {
        public float Zet;
    }

    [TweenGen]
    public struct WorldPosition2D : IComponentData
    {
        public float2 Value;
        public int4 Edenica;
    }

    public struct Zepa
    {
        public float fe;
        public int ZF;
    }
}
