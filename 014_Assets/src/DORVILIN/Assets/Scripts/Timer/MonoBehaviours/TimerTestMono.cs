/*
 * An empty authoring component whose baker gives its entity a dynamic transform and a TimerGen
 * component.
 */
using UnityEngine;
using Unity.Entities;

public class TimerTestMono : MonoBehaviour
{
}

public class TimerTestBaker : Baker<TimerTestMono>
{
    public override void Bake(TimerTestMono authoring)
    {
        var entity = GetEntity(TransformUsageFlags.Dynamic);
        AddComponent<TimerGen>(entity);
    }
}
