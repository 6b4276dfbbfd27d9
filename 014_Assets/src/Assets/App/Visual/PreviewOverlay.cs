/*
 * Shows a JPEG preview through one static instance that the latest Awake registers; Show and Hide
 * do nothing while no instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreviewOverlay : MonoBehaviour
{
	[SerializeField] private GameObject _root;
	[SerializeField] private RawImage _image;

	private Texture2D _tex;
	private static PreviewOverlay _instance;

	private void Awake() { _instance = this; if (_root != null) _root.SetActive(false); }
	private void OnDestroy()
	{
		if (_instance == this) _instance = null;
		if (_tex != null) Destroy(_tex);
	}

	public static void Show(byte[] jpeg) { if (_instance != null) _instance.ShowImpl(jpeg); }
	public static void Hide() { if (_instance != null) _instance.HideImpl(); }

	private void ShowImpl(byte[] jpeg)
	{
		if (jpeg == null || _image == null || _root == null) return;
		// One texture is created on first use and then reused; LoadImage resizes it to the decoded
		// image, so the 2x2 size is only a starting size.
		if (_tex == null) _tex = new Texture2D(2, 2, TextureFormat.RGB24, false);
		if (_tex.LoadImage(jpeg)) { _image.texture = _tex; _root.SetActive(true); }
	}
	private void HideImpl() { if (_root != null) _root.SetActive(false); }
}
