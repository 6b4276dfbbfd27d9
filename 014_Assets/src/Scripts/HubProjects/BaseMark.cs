/*
 * Tints a set of renderers with per-instance copies of a default, highlight and selected material,
 * and switches among them on mouse enter, press and exit. Init must run first: it resolves the
 * Navigator that Select reports to and creates the copies that SetMaterial assigns. Mouse handlers
 * skip any event while the pointer is over a UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class BaseMark : MonoBehaviour
{
    [SerializeField] protected Material _defaultMaterial;
    [SerializeField] protected Material _highlightMaterial;
    [SerializeField] protected Material _selectedMaterial;
    [SerializeField] protected Renderer[] renderers;

    [field: SerializeField] public float MinZoomDistance { get; private set; } = 1f;
    [field: SerializeField] public float MaxZoomDistance { get; private set; } = 20f;

    protected bool IsSelected { get; private set; }
    public Vector3 Position => transform.position;

    protected Navigator _navigator;

    private Material _d;
    private Material _h;
    private Material _s;

    public virtual void Init(Color c)
    {
        _navigator = ServiceLocator.Resolve<Navigator>();

        // Copies are made so that setting the tint color below changes only this mark, not the
        // shared material assets that other marks use.
        _d = new Material(_defaultMaterial);
        _h = new Material(_highlightMaterial);
        _s = new Material(_selectedMaterial);

        _d.CopyPropertiesFromMaterial(_defaultMaterial);
        _h.CopyPropertiesFromMaterial(_highlightMaterial);
        _s.CopyPropertiesFromMaterial(_selectedMaterial);

        _d.color = c;
        _h.color = c;
        _s.color = c;

        SetMaterial(_d);
    }

    private void OnMouseEnter()
    {
        if (IsPointerOnMarkNotObstructed())
            Highlight();
    }

    private void OnMouseDown()
    {
        if (IsPointerOnMarkNotObstructed())
            Select(true);
    }

    private void OnMouseExit()
    {
        // A selected mark keeps its selected material when the pointer leaves; only an unselected
        // one reverts to the default.
        if (!IsSelected && IsPointerOnMarkNotObstructed())
        {
            Deselect();
        }
    }

    public bool IsPointerOnMarkNotObstructed()
    {
        // This is false whenever the pointer is over any UI object known to the current
        // EventSystem, so clicks through UI panels do not reach the mark.
        return !EventSystem.current.IsPointerOverGameObject();
    }

    public virtual void Highlight()
    {
        SetMaterial(_h);
    }

    public virtual void Select(bool isDirectSelect)
    {
        IsSelected = true;
        _navigator.SetTarget(this, isDirectSelect);
        SetMaterial(_s);
    }

    public virtual void Deselect()
    {
        if (IsSelected)
            IsSelected = false;

        SetMaterial(_d);
    }

    private void SetMaterial(Material m)
    {
        foreach (Renderer r in renderers)
            r.material = m;
    }

    public void LookAtCamera(Quaternion playerRotation)
    {
        transform.rotation = playerRotation;
    }
}
