using Cysharp.Threading.Tasks;
using UnityEngine;

// The loading screen's preview model from a project's asset bundle. Asset bundles are engine-native data no reader here opens, so none is made and the screen shows the project image.
public class AssetBundleLoader
{
    public UniTask<GameObject> LoadAssetBundle(string url, string projectId) => UniTask.FromResult<GameObject>(null);
}
