using UnityEngine;

/// <summary>Inspector section hosting the material editor; shown for a selection whose model has materials.</summary>
public class MaterialsSection : InspectorSection
{
    [SerializeField] private MaterialPanel _materialPanel;

    protected override void Awake()
    {
        base.Awake();
        // Falls back to the service lookup when not wired in the inspector. If both are null,
        // AppliesTo stays false.
        if (_materialPanel == null) _materialPanel = EditorServices.Get<MaterialPanel>();
    }

    public override bool AppliesTo(InspectorContext ctx)
        => ctx.IsSelection && _materialPanel != null && _materialPanel.HasMaterials;
}
