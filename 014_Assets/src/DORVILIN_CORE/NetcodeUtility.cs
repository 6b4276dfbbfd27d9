/*
 * Reports whether a valid current tick is newer than the applied tick, or nothing has been applied
 * yet.
 */
using UnityEngine;
using Unity.Mathematics;
using Unity.NetCode;

public struct NetCodeUtility
{
    public static bool HasTickYet(NetworkTick currentTick, NetworkTick appliedTick)
    {
        return currentTick.IsValid && (!appliedTick.IsValid || currentTick.IsNewerThan(appliedTick));
    }
}
