using System.Collections.Generic;
using UnityEngine;

// Outlines the hub graph's groups on screen; holds the graph controllers to outline (drawing is the renderer's).
public class ScreenSpaceOutlineRenderer : MonoBehaviour
{
    private readonly List<GraphController> _graphControllers = new List<GraphController>();

    public void RegisterGraphController(GraphController graphController)
    {
        if (graphController != null && !_graphControllers.Contains(graphController))
            _graphControllers.Add(graphController);
    }
}
