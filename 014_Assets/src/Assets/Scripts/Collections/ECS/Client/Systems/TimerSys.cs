/*
 * Declares an ISystem scheduled last in the predicted simulation group.
 */
using Unity.Entities;
using Unity.NetCode;

[UpdateInGroup(typeof(PredictedSimulationSystemGroup), OrderLast = true)]
public partial struct TimerSys : ISystem
{
    public void OnUpdate(ref SystemState state)
    {
    }
}
