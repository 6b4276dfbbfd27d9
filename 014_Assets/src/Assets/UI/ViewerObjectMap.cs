using System.Collections.Generic;
using UnityEngine;

/// <summary>Marks a viewer wrapper whose extras were applied, keeping the id → object map for later passes.</summary>
public class ViewerObjectMap : MonoBehaviour
{
    public Dictionary<string, GameObject> Map;
    public bool Applied;
}
