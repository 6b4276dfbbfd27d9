/*
 * Managed ECS component tying an entity to a GameObject and its TextMeshPro text.
 */
using TMPro;
using Unity.Entities;
using UnityEngine;

public class UIObject : IComponentData, IQueryTypeParameter
{
    public GameObject Object;
    public TextMeshProUGUI UIText;
}
