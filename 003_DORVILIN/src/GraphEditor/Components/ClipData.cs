/*
 * Components that reference a blob of skeleton clip sets and hold a single loop flag.
 */
using Unity.Entities;
using UnityEngine;
using Draviro.Kinemation;
namespace DORVILIN.Mechanics.Components
{
    public struct ClipSetStorage : IComponentData
    {
        public BlobAssetReference<SkeletonClipSetBlob> blob;
    }

    public struct ClipSettings : IComponentData
    {
        public bool Loop;
    }
}
