using GLTFast;
using UnityEngine;

/// <summary>Keeps a model's glTF import (its meshes, materials, textures) alive as long as the model, or until handed on.</summary>
public class GltfImportHandle : MonoBehaviour
{
	private GltfImport _import;

	public void Bind(GltfImport import) => _import = import;

	public GltfImport Release()
	{
		var import = _import;
		_import = null;
		return import;
	}

	private void OnDestroy()
	{
		_import?.Dispose();
		_import = null;
	}
}
