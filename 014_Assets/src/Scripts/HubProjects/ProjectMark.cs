/*
 * Moves a project mark, parented to a group mark, between a fold position and an unfold target,
 * floats it near the target, and draws a colored line back to the fold position. Init copies data,
 * color, thumbnail and tags, registers the mark in a static case-insensitive registry keyed by
 * project id and with the host, and then deactivates the object. GroupMark.UpdateGroup picks
 * Unfold, Float or Fold from IsUnfolded and HasReachUnfoldPos, which SetFoldStatus and
 * SetUnfoldTarget reset. Blur for adult projects goes through a MaterialPropertyBlock on the
 * thumbnail renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProjectMark : BaseMark
{
    /// <summary>
    /// Raised at the end of every Select call that passes the pointer check.
    /// </summary>
    public static event Action<ProjectMark> AnyProjectMarkSelected;

    [SerializeField] private SpriteRenderer _thumbnailRenderer;
    [SerializeField] private GameObject _playersHereMark;
    [SerializeField] private Transform _lineConnectionPoint;
    [SerializeField] private GameObject _adultMark;
    [SerializeField] private Material _originalMaterial;
    [SerializeField] private Material _outlineMaterial;
    [SerializeField] private float _filterRadius = 1f;

    [field: SerializeField] public ProjectDescription Data { get; private set; }

    /// <summary>
    /// Keys compare case-insensitively, so "AR" and "ar" share one entry; Init sets every value to
    /// false.
    /// </summary>
    public Dictionary<string, bool> Tags { get; private set; } = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

    private Vector3 _normalDirection;
    private Vector3 _foldPosition;
    private Vector3 _floatingAPoint;
    private Vector3 _floatingBPoint;
    private HubTabsController _hubTabsController;
    /// <summary>
    /// Distance per second at a speedCoef of 1; Float moves at a fifth of this.
    /// </summary>
    private float _unfoldingSpeed = 12f;
    private float _floatingDistance = 1.2f;
    private float _floatingSpeed = 0.5f;
    private float _sinOffset;
    private Transform _parent;
    private LineRenderer _line;
    private Color _mainColor;
    private Vector3 _unfoldPosD;
    private bool _is3DVisible = true;
    private bool _isMouseOver = false;
    private bool _thumbAppliedOnce = false;

    // ===== Global registry =====
    private static readonly Dictionary<string, ProjectMark> _registry =
        new Dictionary<string, ProjectMark>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// An entry is added by RegisterInGlobalRegistry and removed in OnDestroy. A later mark with
    /// the same id overwrites the earlier one.
    /// </summary>
    public static IReadOnlyDictionary<string, ProjectMark> Registry => _registry;

    // Cache the id we registered with, so removal is robust even if Data changes.
    private string _registeredProjectId;

    // Present the state
    public bool HasReachUnfoldPos { get; private set; }
    public bool IsUnfolded { get; private set; }
    public bool IsFiltered { get; private set; }
    public GroupMark GroupMark { get; private set; }

    // Caches
    private bool _isAdult;

    public void Init(GroupMark parent, Vector3 target, ProjectDescription data, Color color, ProjectsHubManager host)
    {
        _hubTabsController = ServiceLocator.Resolve<HubTabsController>();

        base.Init(color);
        Data = data;
        _mainColor = color;

        // Parent/unfold basics
        GroupMark = parent;
        _parent = parent != null ? parent.transform : null;
        // This is a world position fixed at init; later movement of the group does not update it.
        _foldPosition = _parent != null ? _parent.position : transform.position;
        if (_parent != null) transform.parent = _parent;

        _unfoldPosD = target;

        // An offset of length 0.005 squares to 0.000025, below the 0.0001 threshold, so
        // Vector3.forward is used instead of an unstable normalized vector.
        _normalDirection = (_unfoldPosD - _foldPosition).sqrMagnitude > 0.0001f
            ? (_unfoldPosD - _foldPosition).normalized
            : Vector3.forward;

        // A random phase between 0 and 10 keeps marks from floating in step.
        _sinOffset = UnityEngine.Random.value * 10f;
        _line = GetComponent<LineRenderer>();

        _isAdult = Data != null && Data.IsAdultProject;
        HandleAdult(_isAdult);

        // Thumbnail renderer setup
        if (_thumbnailRenderer != null)
        {
            _thumbnailRenderer.sharedMaterial = _originalMaterial;
            EnsureMPB();
            ApplyBlurProperty();
        }

        EnsureTagsInitialized();

        _thumbAppliedOnce = false;

        // Hook & render current thumbnail if already cached
        if (Data != null)
        {
            // Removing before adding keeps a repeated Init from subscribing SetImage twice.
            Data.ThumbnailLoaded -= SetImage;
            Data.ThumbnailLoaded += SetImage;
            TryApplyAlreadyLoadedThumbnail();
        }

        // Make sure we’re resolvable immediately after init
        RegisterInGlobalRegistry();

        // data is dereferenced here without a null check, so a non-null host requires non-null
        // data.
        host?.RegisterProjectMark(data.ProjectID, this);

        // The mark starts hidden; SetFoldStatus(true), or SetUnfoldTarget while already unfolded,
        // activates it.
        gameObject.SetActive(false);
        _is3DVisible = true;
    }

    // ---------- Registry management ----------

    private void RegisterInGlobalRegistry()
    {
        // Remove old registration if id changed
        if (!string.IsNullOrWhiteSpace(_registeredProjectId) &&
            _registry.TryGetValue(_registeredProjectId, out var existing) &&
            ReferenceEquals(existing, this))
        {
            // Only an entry that still refers to this mark is removed, so another mark that took
            // over the id keeps its entry.
            _registry.Remove(_registeredProjectId);
        }

        // With null Data or a blank id the mark stays out of the registry.
        _registeredProjectId = Data != null ? Data.ProjectID : null;

        if (!string.IsNullOrWhiteSpace(_registeredProjectId))
            _registry[_registeredProjectId] = this;
    }

    private void EnsureTagsInitialized()
    {
        if (Tags == null)
            Tags = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        // Rebuilt from scratch: English tags first, then Russian; blank tags and case-insensitive
        // duplicates across both lists are skipped.
        Tags.Clear();

        if (Data == null) return;

        if (Data.TagsEn != null)
            for (int i = 0; i < Data.TagsEn.Count; i++)
            {
                string t = Data.TagsEn[i];
                if (!string.IsNullOrWhiteSpace(t) && !Tags.ContainsKey(t))
                    Tags.Add(t, false);
            }

        if (Data.TagsRu != null)
            for (int i = 0; i < Data.TagsRu.Count; i++)
            {
                string t = Data.TagsRu[i];
                if (!string.IsNullOrWhiteSpace(t) && !Tags.ContainsKey(t))
                    Tags.Add(t, false);
            }
    }

    private void HandleAdult(bool isAdult)
    {
        if (_adultMark != null)
            _adultMark.SetActive(isAdult);

        if (_thumbnailRenderer != null)
        {
            EnsureMPB();
            ApplyBlurProperty();
        }
    }

    private void TryApplyAlreadyLoadedThumbnail()
    {
        if (_thumbnailRenderer == null || Data == null) return;

        if (Data.Thumbnail != null)
        {
            SetImage(Data);
            _thumbAppliedOnce = true;
        }
        else
        {
            _thumbnailRenderer.sprite = null;
            // Transparent white hides the empty card without disabling the renderer, which
            // Set3DCardVisible controls.
            _thumbnailRenderer.color = new Color(1f, 1f, 1f, 0f);
        }
    }

    // Called when folding starts to surface newly-arrived thumbnail
    private void TryApplyThumbnailIfArrived()
    {
        // Once a thumbnail has been shown, later calls from Unfold, Float and SetFoldStatus return
        // at once.
        if (_thumbAppliedOnce) return;
        if (_thumbnailRenderer == null || Data == null) return;

        if (_thumbnailRenderer.sprite == null && Data.Thumbnail != null)
        {
            SetImage(Data);
            _thumbAppliedOnce = true;
        }
    }

    // Public API
    public void SetUnfoldTarget(Vector3 target)
    {
        _unfoldPosD = target;

        var dir = _unfoldPosD - _foldPosition;
        // A target within 0.01 of the fold position keeps the previous direction.
        if (dir.sqrMagnitude > 1e-4f) _normalDirection = dir.normalized;

        // Clearing the flag makes the next Unfold move the mark to the new target.
        HasReachUnfoldPos = false;

        // A folded mark stays hidden until SetFoldStatus(true).
        if (IsUnfolded) gameObject.SetActive(true);
    }

    public void Set3DCardVisible(bool visible)
    {
        _is3DVisible = visible;

        if (_thumbnailRenderer != null) _thumbnailRenderer.enabled = visible;

        // The players marker needs the card visible and at least one open room.
        if (_playersHereMark != null)
            _playersHereMark.SetActive(visible && Data != null && Data.RoomsOpened > 0);

        if (_adultMark != null)
            _adultMark.SetActive(visible && Data != null && Data.IsAdultProject);

        if (_line != null) _line.enabled = visible;
    }

    public void SetImage(ProjectDescription projectDescription)
    {
        if (_thumbnailRenderer == null || projectDescription == null)
            return;

        _thumbnailRenderer.sprite = projectDescription.Thumbnail;

        _thumbnailRenderer.color = (projectDescription.Thumbnail != null)
            ? Color.white
            : new Color(1f, 1f, 1f, 0f);

        // A null thumbnail leaves the flag false so later Unfold or Float calls retry.
        _thumbAppliedOnce = (projectDescription.Thumbnail != null);

        ApplyBlurProperty();
    }

    public void SetRoomsOpenedCount(int count)
    {
        if (Data != null)
            Data.RoomsOpened = count;

        // The passed count is used even when Data is null.
        if (_playersHereMark != null)
            _playersHereMark.SetActive(_is3DVisible && count > 0);
    }

    public override void Select(bool isDirectSelect)
    {
        if (isDirectSelect && !IsPointerOnMarkNotObstructed())
            return;

        // The base sets IsSelected, hands this mark to the Navigator and applies the selected
        // material.
        base.Select(isDirectSelect);

        if (_hubTabsController != null && Data != null)
            _hubTabsController.SelectProject(Data);

        // The line stays hidden while selected; Deselect re-enables it only if the 3D card is
        // visible.
        if (_line != null)
            _line.enabled = false;

        AnyProjectMarkSelected?.Invoke(this);
    }

    public override void Deselect()
    {
        base.Deselect();

        if (_thumbnailRenderer != null)
            _thumbnailRenderer.sortingOrder = 0;

        if (_line != null && _is3DVisible)
            _line.enabled = true;
    }

    public void SetFoldStatus(bool v)
    {
        IsUnfolded = v;

        if (IsUnfolded)
        {
            gameObject.SetActive(true);
            // False here sends UpdateGroup to Unfold until the target is reached.
            HasReachUnfoldPos = false;

            TryApplyThumbnailIfArrived();
        }
        else
        {
            // True here sends UpdateGroup to Fold, which clears it and deactivates the mark on
            // arrival.
            HasReachUnfoldPos = true;

            if (_isMouseOver)
            {
                _isMouseOver = false;
                if (_thumbnailRenderer != null)
                {
                    _thumbnailRenderer.sharedMaterial = _originalMaterial;
                    ApplyBlurProperty();
                }
            }
        }
    }

    public bool FreezeMotion { get; set; } = false;

    public void Unfold(float speedCoef)
    {
        // Try to surface thumbnail as soon as it's available
        TryApplyThumbnailIfArrived();

        // Frozen marks still get the thumbnail check above but do not move or redraw the line.
        if (FreezeMotion)
            return;

        if (!HasReachUnfoldPos)
        {
            var pos = _unfoldPosD;
            var dir = _normalDirection;

            transform.position = Vector3.MoveTowards(
                transform.position, pos, _unfoldingSpeed * speedCoef * Time.deltaTime);

            // 0.0225 is 0.15 squared, so within 0.15 units counts as arrived.
            if ((transform.position - pos).sqrMagnitude < 0.0225f)
            {
                HasReachUnfoldPos = true;
                // Point A lies between 0 and 1.2 units behind the target along the outward
                // direction and B 1.2 units beyond it, so floating sways along that direction.
                _floatingAPoint = pos - dir * _floatingDistance * UnityEngine.Random.value;
                _floatingBPoint = pos + dir * (_floatingDistance);
            }

            DrawLine(_foldPosition,
                     _lineConnectionPoint != null ? _lineConnectionPoint.position : transform.position);
        }
    }

    public void Float(float speedCoef)
    {
        TryApplyThumbnailIfArrived();

        if (!FreezeMotion)
        {
            // The sine is mapped from -1..1 to 0..1; at speed 0.5 one full sway takes about 12.6
            // seconds.
            float t = (1f + Mathf.Sin((Time.time + _sinOffset) * (_floatingSpeed))) * 0.5f;
            Vector3 target = Vector3.Lerp(_floatingAPoint, _floatingBPoint, t);

            // Moving at a fifth of unfold speed lets the mark trail the swaying target smoothly.
            transform.position = Vector3.MoveTowards(transform.position, target,
                _unfoldingSpeed * speedCoef * 0.2f * Time.deltaTime);
        }

        DrawLine(_foldPosition,
                 _lineConnectionPoint != null ? _lineConnectionPoint.position : transform.position);
    }

    public void Fold(float speedCoef)
    {
        if (FreezeMotion)
            return;

        if (HasReachUnfoldPos)
        {
            transform.position = Vector3.MoveTowards(
                transform.position, _foldPosition, _unfoldingSpeed * speedCoef * Time.deltaTime);

            if ((transform.position - _foldPosition).sqrMagnitude < 0.0225f)
            {
                HasReachUnfoldPos = false;
                // Deactivation on arrival pairs with the SetActive(true) in SetFoldStatus.
                gameObject.SetActive(false);
            }

            DrawLine(_foldPosition,
                     _lineConnectionPoint != null ? _lineConnectionPoint.position : transform.position);
        }
    }

    private void OnMouseEnter()
    {
        // The outline appears only on unfolded marks and not through UI.
        if (!IsUnfolded || !IsPointerOnMarkNotObstructed())
            return;

        _isMouseOver = true;
        UpdateOutlineMaterial();
    }

    private void OnMouseExit()
    {
        // Leaving always restores the original material, whatever the other flags are.
        _isMouseOver = false;
        if (_thumbnailRenderer != null)
        {
            _thumbnailRenderer.sharedMaterial = _originalMaterial;
            ApplyBlurProperty();
        }
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps a later thumbnail load from calling into a destroyed mark.
        if (Data != null)
            Data.ThumbnailLoaded -= SetImage;

        // Remove from registry by cached ID (robust even if Data changed)
        if (!string.IsNullOrWhiteSpace(_registeredProjectId) &&
            _registry.TryGetValue(_registeredProjectId, out var existing) &&
            ReferenceEquals(existing, this))
        {
            _registry.Remove(_registeredProjectId);
        }
    }

    private void UpdateOutlineMaterial()
    {
        if (_isMouseOver && IsUnfolded && _thumbnailRenderer != null)
        {
            _thumbnailRenderer.sharedMaterial = _outlineMaterial;
            ApplyBlurProperty();
        }
    }

    private void DrawLine(Vector3 a, Vector3 b)
    {
        if (_line == null) return;

        _line.startColor = _mainColor;
        _line.endColor = _mainColor;

        _line.SetPosition(0, a);
        _line.SetPosition(1, b);

        // Filtered lines are half width: unfiltered runs from 0.07 at the fold position to 0.1 at
        // the mark.
        var w = IsFiltered ? 0.05f : 0.1f;
        _line.startWidth = w * 0.7f;
        _line.endWidth = w;
    }

    // Per-material blur using MaterialPropertyBlock (keeps batching)
    private void EnsureMPB()
    {
        if (_mpb == null) _mpb = new MaterialPropertyBlock();
    }

    private void ApplyBlurProperty()
    {
        if (_thumbnailRenderer == null) return;
        EnsureMPB();
        // Reading the current block first keeps any other properties already set on it; only
        // _BlurEnabled changes.
        _thumbnailRenderer.GetPropertyBlock(_mpb);
        // _isAdult is fixed in Init, so the value is 1 for adult projects and 0 otherwise.
        _mpb.SetFloat(BlurEnabledId, _isAdult ? 1f : 0f);
        _thumbnailRenderer.SetPropertyBlock(_mpb);
    }

    /// <summary>
    /// The shader property id is looked up once and shared by all marks.
    /// </summary>
    static readonly int BlurEnabledId = Shader.PropertyToID("_BlurEnabled");
    private MaterialPropertyBlock _mpb;
}
