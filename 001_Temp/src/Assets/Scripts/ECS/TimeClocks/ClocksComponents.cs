using Unity.Entities;

namespace TweenDotsGen
{
    // Enabled while the clock runs; DisableClockOnTimeElapsedSystem disables it when the time is up.
    public struct TweenClockComponents : IComponentData, IEnableableComponent { }

    // Eased clock output in [0,1], read by the tween appliers.
    public struct TweenClockOutputModifier : IComponentData
    {
        public float Value;
    }

    public enum TweenLoopDirection : byte { Forward, Backward }
    public enum TweenLoopType : byte { Restart, YoYo }

    public struct TweenClockLoopMode : IComponentData
    {
        public TweenLoopDirection Direction;
        public TweenLoopType LoopType;
    }

    // Loops left: below zero loops forever, zero plays no more loops.
    public struct TweenClockLoopCount : IComponentData
    {
        public int Count;
    }

    public struct TweenSingletonTag : IComponentData { }

    public struct BaseClockDataTree : IComponentData
    {
        public TweenGenDots.Clocks.NativeRangeBinaryTreeContainer<PreparedBaseClockDataStruct> Value;
    }

    public struct GroupClockDataTree : IComponentData
    {
        public TweenGenDots.Clocks.NativeRangeBinaryTreeContainer<PreparedTweenBaseGroupEasingDataStruct> Value;
    }

    public struct BlobAssetWithFloatArray
    {
        public BlobArray<float> Values;
    }

    public interface ITweenComponent<T> : IComponentData where T : unmanaged
    {
        int Index { get; set; }
        T StartValue { get; set; }
        T EndValue { get; set; }
        void Tween(ref T baseData, float t);
        void TweenMe(ref T baseData, in T startValue, in T endValue, float t);
    }
}

namespace TweenDotsGen.Clocks
{
    // Ticks the clocks before BaseTweensSystemGroup applies them to the tweened components.
    [UpdateInGroup(typeof(Unity.NetCode.PredictedSimulationSystemGroup))]
    [UpdateBefore(typeof(BaseTweensSystemGroup))]
    public class ClocksSystemGroup : ComponentSystemGroup
    {
        [UnityEngine.Scripting.Preserve]
        public ClocksSystemGroup() { }
    }
}
