/*
 * Two concrete container nodes, one for Texture2D and one for Vector3, each closing ContainerNode
 * over its type and giving it a menu path and title.
 */
using GraphProcessor;

namespace DORVILIN.CodeCraft
{
    [NodeMenuItem("Containers/Static/Texture2DContainer")]
    [System.Serializable]
    public class ContainerTexture2DNode : ContainerNode<UnityEngine.Texture2D>
    {
        public override string name => "ContainerTexture2D";
    }


    [NodeMenuItem("Containers/Static/Vector3Container")]
    [System.Serializable]
    public class ContainerVector3Node : ContainerNode<UnityEngine.Vector3>
    {
        public override string name => "ContainerVector3";
    }
}
