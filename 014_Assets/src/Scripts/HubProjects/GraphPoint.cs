/*
 * Keeps each point listed in at most one controller's Points: Init moves it from the old list to
 * the new one, and destruction removes it.
 */
using UnityEngine;

// A mark's point in a graph: joins its GraphController.
public class GraphPoint : MonoBehaviour
{
    public GraphController Controller { get; private set; }

    public void Init(GraphController controller)
    {
        // Calling Init again with the same controller returns early, so the list never holds this
        // point twice.
        if (Controller == controller) return;
        if (Controller != null) Controller.Points.Remove(this);
        Controller = controller;
        if (controller != null) controller.Points.Add(this);
    }

    private void OnDestroy()
    {
        if (Controller != null) Controller.Points.Remove(this);
    }
}
