using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the editor's "Project" tab: a GRID thumbnail view of the current project's asset
/// library with search, an Unused Assets purge, and per-card Place (or Use for textures) / Overwrite / Delete
/// plus double-click rename. Reads assets from the document's ProjectLibrary (or ProjectLibrary.Active).
///
/// EXPECTED HIERARCHY (built in Unity):
/// PanelProject
///   Grid (GridLayoutGroup)
///     CardTemplate (Button, inactive)        <- RawImage thumb; buttons Place/Use, Overwrite, Delete (in that order);
///                                              first TMP label is the name; a "NameInput" TMP_InputField (inactive) for rename
///   EmptyState (GameObject, e.g. TMP "No assets yet")    <- shown only when there are no assets
/// </summary>
public class ProjectTabController : MonoBehaviour
{
    [SerializeField] RuntimeModelIo _editor;
    [SerializeField] Transform _grid;              // GridLayoutGroup host; cards are instantiated here
    [SerializeField] GameObject _cardTemplate;     // inactive prefab-like card
    [SerializeField] GameObject _emptyLabel;       // shown only when there are no assets
    [SerializeField] Button _purgeButton;
    [SerializeField] TMP_InputField _searchInput;

    ProjectLibrary _lib;
    readonly List<GameObject> _cards = new List<GameObject>();

    void OnEnable()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        _lib = _editor != null && _editor.Document != null ? _editor.Document.Library : ProjectLibrary.Active;

        if (_cardTemplate != null) _cardTemplate.SetActive(false);           // keep the template hidden; we clone from it
        if (_lib != null) _lib.Changed += Rebuild;
        TexturePickBridge.Changed += Rebuild;                                // refresh Use buttons when a material target changes
        if (_purgeButton != null) _purgeButton.onClick.AddListener(OnPurge);
        if (_searchInput != null) _searchInput.onValueChanged.AddListener(OnSearchChanged);
        Rebuild();
    }

    void OnDisable()
    {
        // Unsubscribes from the library captured in OnEnable, so a library swap while enabled is
        // only picked up after re-enabling.
        if (_lib != null) _lib.Changed -= Rebuild;
        TexturePickBridge.Changed -= Rebuild;
        if (_purgeButton != null) _purgeButton.onClick.RemoveListener(OnPurge);
        if (_searchInput != null) _searchInput.onValueChanged.RemoveListener(OnSearchChanged);
    }

    void OnSearchChanged(string _) => Rebuild();

    bool MatchesFilter(string name)
    {
        string q = _searchInput != null ? _searchInput.text : null;
        if (string.IsNullOrWhiteSpace(q)) return true;
        // Only the query is trimmed, not the name; a null name never matches a non-blank query.
        return name != null && name.IndexOf(q.Trim(), System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    void OnPurge()
    {
        if (_editor != null) _editor.PurgeUnusedAssets();
    }

    void Rebuild()
    {
        if (_grid == null || _cardTemplate == null) return;

        // Every rebuild destroys and re-creates all cards; Destroy takes effect at the end of the
        // frame, so old cards still exist until then.
        for (int i = 0; i < _cards.Count; i++) if (_cards[i] != null) Destroy(_cards[i]);
        _cards.Clear();

        var assets = _lib != null ? _lib.Assets : null;
        int count = assets?.Count ?? 0;
        // The empty state follows the total asset count, not the filtered one, so a search with no
        // hits shows an empty grid without the label.
        if (_emptyLabel != null) _emptyLabel.SetActive(count == 0);
        if (assets == null) return;

        for (int i = 0; i < count; i++)
        {
            var a = assets[i];
            if (a == null || !MatchesFilter(a.Name)) continue;
            var card = Instantiate(_cardTemplate, _grid);
            card.SetActive(true);
            // Uses the first six Id characters; shorter or null Ids are used as they are.
            card.name = "Card_" + (a.Id != null && a.Id.Length >= 6 ? a.Id.Substring(0, 6) : a.Id);

            var img = card.GetComponentInChildren<RawImage>(true);
            if (img != null)
            {
                var tex = a.Kind == AssetKind.Texture ? _lib.GetTexture(a.Id) : _lib.GetThumbTexture(a.Id);
                img.texture = tex;
                // A missing thumbnail leaves the image as a faint placeholder at 0.15 alpha rather
                // than hiding it.
                img.color = tex != null ? Color.white : new Color(1f, 1f, 1f, 0.15f);
            }

            var labels = card.GetComponentsInChildren<TMP_Text>(true);
            if (labels.Length > 0) labels[0].text = a.Name;

            // Buttons are found by order under the card, excluding the card's own Button, so the
            // template must keep Place/Use, Overwrite, Delete in that order.
            var buttons = System.Array.FindAll(card.GetComponentsInChildren<Button>(true), b => b.gameObject != card);
            bool isPrefabCard = a.Kind == AssetKind.Prefab;
            bool isTextureCard = a.Kind == AssetKind.Texture;

            // The click handlers capture the Id as it was at rebuild time.
            string assetId = a.Id;
            if (buttons.Length > 0)
            {
                var place = buttons[0];
                // Texture cards cannot be placed; their Use action is shown only while a material target can take them.
                place.gameObject.SetActive(!isTextureCard || TexturePickBridge.CanAssign);
                place.onClick.RemoveAllListeners();
                // Relabel the place button for texture cards (it is the "use as texture" action).
                var placeLabel = place.GetComponentInChildren<TMP_Text>(true);
                if (isTextureCard)
                {
                    if (placeLabel != null) placeLabel.text = ModelViewLocalization.Get("model_editor.project.btn_use", "Use");
                    place.onClick.AddListener(() =>
                    {
                        // CanAssign is checked again on click because the material target can
                        // change after this card was built.
                        if (TexturePickBridge.CanAssign)
                        {
                            TexturePickBridge.Assign.Invoke(assetId);
                        }
                        else if (_editor != null)
                        {
                            _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.project.select_material_first", "Select a model's material first, then Use a texture."));
                        }
                    });
                }
                else
                {
                    if (placeLabel != null) placeLabel.text = ModelViewLocalization.Get("model_editor.project.btn_place", "Place");
                    place.onClick.AddListener(() => { if (_editor != null) _editor.PlaceLibraryAsset(assetId); });
                }
            }
            if (buttons.Length > 1)
            {
                var overwrite = buttons[1];
                // Overwrite is shown only for prefab cards, and non-prefab cards are left with no
                // listener.
                overwrite.gameObject.SetActive(isPrefabCard);
                overwrite.onClick.RemoveAllListeners();
                if (isPrefabCard)
                {
                    overwrite.onClick.AddListener(() => { if (_editor != null) _editor.OverwritePrefabFromSelection(assetId); });
                }
            }
            if (buttons.Length > 2)
            {
                var del = buttons[2];
                del.gameObject.SetActive(true);
                del.onClick.RemoveAllListeners();
                del.onClick.AddListener(() => { if (_editor != null) _editor.DeleteLibraryAsset(assetId); });
            }

            // Double-click the name -> inline rename (RowDoubleClick + an NameInput child).
            var renameInput = card.transform.Find("NameInput")?.GetComponent<TMP_InputField>();
            if (renameInput != null && labels.Length > 0)
            {
                // Reuse a RowDoubleClick already on the template clone instead of adding a second
                // one.
                var dbl = card.GetComponent<RowDoubleClick>();
                if (dbl == null) dbl = card.AddComponent<RowDoubleClick>();
                var nameLabel = labels[0];
                dbl.DoubleClicked = () =>
                {
                    renameInput.gameObject.SetActive(true);
                    nameLabel.gameObject.SetActive(false);
                    // The field starts from the name captured at rebuild time.
                    renameInput.text = a.Name;
                    // Cleared on each open so repeated double-clicks never stack commit handlers.
                    renameInput.onEndEdit.RemoveAllListeners();
                    renameInput.onEndEdit.AddListener((string v) =>
                    {
                        // Cleared before anything else so this handler runs at most once per edit.
                        renameInput.onEndEdit.RemoveAllListeners();
                        renameInput.gameObject.SetActive(false);
                        nameLabel.gameObject.SetActive(true);
                        v = v?.Trim();
                        // Blank names, or names equal to the current one after trimming, are
                        // dropped without calling the editor.
                        if (!string.IsNullOrEmpty(v) && v != a.Name && _editor != null) _editor.RenameLibraryAsset(assetId, v);
                    });
                    renameInput.Select();
                    renameInput.ActivateInputField();
                };
            }

            _cards.Add(card);
        }
    }
}
