// Stand-in for Latios Transforms.Abstract (as Draviro): the namespace the project imports; no member of it is used.
namespace Draviro.Transforms.Abstract
{
    static class AbstractTransforms { }
}
