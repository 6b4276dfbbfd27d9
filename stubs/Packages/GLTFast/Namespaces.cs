// Stand-in for glTFast's GLTFast.Loading and GLTFast.Materials namespaces: imported by the project, nothing in them is used.
namespace GLTFast.Loading { public interface IDownloadProvider { } }
namespace GLTFast.Materials { public interface IMaterialGenerator { } }
