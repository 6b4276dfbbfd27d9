/*
 * Shows either a 3D model or a flat card sprite, toggled together with a dedicated camera and
 * light, and lets the user spin whichever is shown by dragging with the left mouse button. Update
 * runs input and inertia only after SetActive(true), and nothing turns until SetRotationMode(true)
 * is set. ShowModel instantiates a prefab and normalizes its size, while ShowFallback and
 * DisplayImage switch to the sprite and fit the card back to its aspect ratio. SetActive turns the
 * model and the sprite on together, so a caller picks one with SetModelStateActive afterwards.
 */
using UnityEngine;

public class ModelViewer : MonoBehaviour, IServiceEntry
{
    [SerializeField] private SpriteRenderer _spriteRenderer;
    [SerializeField] private SpriteRenderer _cardBack;
    [SerializeField] private Camera _modelCamera;
    [SerializeField] private RenderTexture _renderTexture;
    [SerializeField] private Light _modelLight;
    [SerializeField] private GameObject _modelImageGO;
    [SerializeField] private Sprite _defaultSprite;

    [field:SerializeField] public Transform ModelContainer {get;private set;}

    [SerializeField] private float _defaultCardBackScale = 1.3f;
    [SerializeField] private float _rotationSpeed = 2f;
    [SerializeField] private float _dragDeceleration = 5f;

    private GameObject _loadedModel;
    private bool _isRotating;
    private Vector3 _lastMousePosition;
    private bool _isDragging;
    /// <summary>
    /// Rotation carried on after the mouse is released. It is built from recent drag deltas and
    /// decayed by ApplyInertia.
    /// </summary>
    private Vector2 _rotationVelocity = Vector2.zero;
    private bool _isActive;

    void Update()
    {
        if (!_isActive)
            return;

        HandleMouseInput();
        ApplyInertia();
    }
    
    void HandleMouseInput()
    {
        // A left click anywhere on screen starts a drag, not only a click on the model. Clearing
        // the velocity stops any leftover spin so the new drag takes over.
        if (Input.GetMouseButtonDown(0))
        {
            _isDragging = true;
            _lastMousePosition = Input.mousePosition;
            _rotationVelocity = Vector2.zero;
        }
        if (Input.GetMouseButtonUp(0))
        {
            _isDragging = false;
        }
        if (_isDragging && _isRotating)
        {
            Vector3 currentMousePosition = Input.mousePosition;
            Vector2 mouseDelta = currentMousePosition - _lastMousePosition;
            // Vertical mouse motion becomes the x component and horizontal motion becomes the
            // negated y component. Example: dragging 10 pixels right with _rotationSpeed 2 gives
            // (0, -20), so a model turns -20 degrees about world up.
            Vector2 rotationDelta = new Vector2(mouseDelta.y * _rotationSpeed, -mouseDelta.x * _rotationSpeed);
            ApplyRotation(rotationDelta);
            // Each new delta is blended in at 30 percent, which smooths jittery frames so the spin
            // after release follows the last few moves rather than only the final one.
            _rotationVelocity = Vector2.Lerp(_rotationVelocity, rotationDelta, 0.3f);
            _lastMousePosition = currentMousePosition;
        }
    }

    void ApplyInertia()
    {
        // After release the stored velocity is applied every frame and pulled toward zero by
        // _dragDeceleration * deltaTime. With 5 at 60 fps that removes about 8 percent per frame
        // until the magnitude is at most 0.01, and then the else branch zeroes it. With rotation
        // off, the velocity is also dropped whenever no drag is in progress.
        if (!_isDragging && _rotationVelocity.magnitude > 0.01f && _isRotating)
        {
            ApplyRotation(_rotationVelocity);
            _rotationVelocity = Vector2.Lerp(_rotationVelocity, Vector2.zero, _dragDeceleration * Time.deltaTime);
        }
        else if (!_isDragging)
        {
            _rotationVelocity = Vector2.zero;
        }
    }

    void ApplyRotation(Vector2 rotationDelta)
    {
        // With no model loaded the sprite turns at half the rate, about world forward instead of
        // world up.
        if (_loadedModel == null)
        {
            _spriteRenderer.transform.Rotate(Vector3.forward, rotationDelta.y * 0.5f, Space.World);
            _spriteRenderer.transform.Rotate(Vector3.right, rotationDelta.x * 0.5f, Space.World);
        }
        else
        {
            _loadedModel.transform.Rotate(Vector3.up, rotationDelta.y, Space.World);
            _loadedModel.transform.Rotate(Vector3.right, rotationDelta.x, Space.World);
        }
    }
    
    /// <summary>
    /// Destroys any loaded model and clears the rotation and drag flags, so rotation stays off
    /// until SetRotationMode(true) is called again.
    /// </summary>
    public void ResetStatus()
    {
        if (_loadedModel != null)
        {
            Destroy(_loadedModel);
        }
        _loadedModel = null;
        _isRotating = false;
        _lastMousePosition = Vector3.zero;
        _isDragging = false;
    }

    public void SetRotationMode(bool isRotating)
    {
        _isRotating = isRotating;
    }

    public void ShowFallback(Sprite sprite)
    {
        // Switches to the sprite view and sets the image, where null picks a default. It then
        // undoes any tilt left over from earlier dragging.
        SetModelStateActive(false);
        DisplayImage(sprite);
        if (_spriteRenderer != null)
        {
            _spriteRenderer.transform.rotation = Quaternion.identity;
        }
    }

    public void ShowModel(GameObject modelPrefab)
    {
        // Destroy old model
        if (_loadedModel != null)
        {
            Destroy(_loadedModel);
        }
        // Instantiate a copy of the prefab
        _loadedModel = Instantiate(modelPrefab, ModelContainer);
        if (_loadedModel != null)
        {
            // Only the root object takes the container's layer, and each active child renderer
            // gets renderingLayerMask 2. Rotation is reset so the instance never keeps the
            // prefab's orientation.
            _loadedModel.layer = ModelContainer.gameObject.layer;
            foreach (Renderer meshRenderer in _loadedModel.GetComponentsInChildren<Renderer>())
                meshRenderer.renderingLayerMask = 2;
            _loadedModel.transform.rotation = Quaternion.identity;
            DisplayModel(_loadedModel);
        }
    }

    public void SetModelStateActive(bool isModel)
    {
        // After this call exactly one of the model container and the sprite is active.
        ModelContainer.gameObject.SetActive(isModel);
        _spriteRenderer.gameObject.SetActive(!isModel);
    }
    
    public void SetActive(bool isActive)
    {
        // Turns the whole viewer, camera and light included, on or off. The model container and
        // the sprite become visible together, so SetModelStateActive is needed afterwards to pick
        // one. Turning off also drops the drag and the inertia, so nothing is still spinning when
        // the viewer is shown again.
        _isActive = isActive;
        _modelImageGO.SetActive(isActive);
        _modelCamera.gameObject.SetActive(isActive);
        _modelLight.gameObject.SetActive(isActive);
        ModelContainer.gameObject.SetActive(isActive);
        _spriteRenderer.gameObject.SetActive(isActive);
        if (!isActive)
        {
            _rotationVelocity = Vector2.zero;
            _isDragging = false;
        }
    }

    void DisplayModel(GameObject model = null)
    {
        if (model == null)
            model = _loadedModel;
        model.transform.SetParent(ModelContainer);
        model.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

        // Calculate the bounds of the model to normalize its size
        Bounds bounds = CalculateBounds(model);
        // The scale is derived from world-space bounds and then replaces localScale rather than
        // multiplying it. Example: renderers spanning 2 units at their widest give localScale
        // 5000, and the result spans 10000 units when the instance started at scale one.
        float maxDimension = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);

        float desiredMaxDimension = 10000f;
        float scale = desiredMaxDimension / maxDimension;
        model.transform.localScale = Vector3.one * scale;
    }
    
    public void DisplayImage(Sprite cardImage)
    {
        // A null image uses _defaultSprite, or the card back's own sprite when no default is set.
        if (cardImage == null)
            _spriteRenderer.sprite = _defaultSprite != null ? _defaultSprite : _cardBack.sprite;
        else
            _spriteRenderer.sprite = cardImage;

        float cardRatio = _spriteRenderer.sprite.rect.size.y / _spriteRenderer.sprite.rect.size.x;
        float backscale = _cardBack.sprite.rect.size.y / _cardBack.sprite.rect.size.x;
        // The back's width is stretched so its aspect ratio matches the card's. Example: a card of
        // 200x300 gives 1.5 and a back of 100x140 gives 1.4, so x = 1.3 * 1.4 / 1.5 ≈ 1.21 while y
        // and z stay 1.3. The back then measures about 121 by 182, which is the card's 2:3.
        _cardBack.transform.localScale = new Vector3(_defaultCardBackScale*(backscale/cardRatio),
            _defaultCardBackScale, _defaultCardBackScale);
    }

    Bounds CalculateBounds(GameObject obj)
    {
        // Renderer.bounds are in world space, and inactive children are not returned. With no
        // renderers the unit box gives a largest side of 1, so DisplayModel scales by 10000.
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
            return new Bounds(Vector3.zero, Vector3.one);

        // Starting from the first renderer's bounds rather than an empty Bounds keeps the world
        // origin out of the union.
        Bounds bounds = renderers[0].bounds;
        foreach (Renderer renderer in renderers)
        {
            bounds.Encapsulate(renderer.bounds);
        }
        return bounds;
    }

}
