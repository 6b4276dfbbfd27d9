using System.Collections.Generic;
using UnityEngine;

// A group of graph points drawn (outlined) together.
public class GraphController : MonoBehaviour
{
    public readonly List<GraphPoint> Points = new List<GraphPoint>();
}
