/*
 * Declares an update context struct whose create and update hooks are both empty.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public struct ThirdPersonCharacterUpdateContext
{
    public void OnSystemCreate(ref SystemState state)
    {
    }

    public void OnSystemUpdate(ref SystemState state)
    {
    }
}
