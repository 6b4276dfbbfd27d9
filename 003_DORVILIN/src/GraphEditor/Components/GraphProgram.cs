/*
 * Component pointing to an immutable blob whose only content is a byte array.
 */
using Unity.Entities;

namespace DORVILIN.Mechanics.Components
{
    public struct GraphProgram : IComponentData
    {
        public BlobAssetReference<GraphProgramStorage> Storage;
    }

    public struct GraphProgramStorage
    {
        public BlobArray<byte> Bytes;
    }
}
