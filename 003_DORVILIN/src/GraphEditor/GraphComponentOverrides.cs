/*
 * Declares a managed material-switching component and a compact instruction format: GraphOpcode
 * names eight operations, and GraphInstruction pairs one with a version, an OverrideKey payload,
 * an enabled flag and a world.
 */
using System;
using DORVILIN.Core.Components;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.Mechanics.Components
{
public class MaterialChanger : IComponentData
{
    public Material[] materials;
    public Texture2D[] texSwitches;
    public bool switchByTex;

    [UnityEngine.Scripting.Preserve]
    public MaterialChanger()
    {
    }
}

/// <summary>
/// Backed by ushort with values starting at 1, so a zero-initialized opcode matches no named
/// member.
/// </summary>
public enum GraphOpcode : ushort
{
    AddComponent = 1,
    SetComponent = 2,
    RemoveComponent = 3,
    SetEnabled = 4,
    AddBuffer = 5,
    ReplaceBuffer = 6,
    ClearBuffer = 7,
    RequireComponent = 8
}

public struct GraphInstruction
{
    public GraphOpcode Opcode;
    public ushort Version;
    public OverrideKey Payload;
    public bool Enabled;
    public DORVILINComponentWorld World;

    /// <summary>
    /// Sets Version to 1 and fills only TypeId in the payload, leaving the other fields at zero;
    /// ForType(SetEnabled, 7, true) gives Opcode 4, TypeId 7 and Enabled true.
    /// </summary>
    public static GraphInstruction ForType(GraphOpcode opcode, uint typeId, bool enabled = false, DORVILINComponentWorld world = DORVILINComponentWorld.None)
    {
        return new GraphInstruction
        {
            Opcode = opcode,
            Version = 1,
            Payload = new OverrideKey { TypeId = typeId },
            Enabled = enabled,
            World = world
        };
    }

    /// <summary>
    /// Copies the whole OverrideKey, sets Version to 1, and leaves Enabled false.
    /// </summary>
    public static GraphInstruction WithPayload(GraphOpcode opcode, in OverrideKey payload, DORVILINComponentWorld world = DORVILINComponentWorld.None)
    {
        return new GraphInstruction
        {
            Opcode = opcode,
            Version = 1,
            Payload = payload,
            World = world
        };
    }
}
}
