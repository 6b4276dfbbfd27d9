/*
 * Queues actions from any thread and runs them on Unity's main thread in Update. Each frame it
 * drains the whole static queue under the same lock that Enqueue takes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour, IServiceEntry
{
    private static readonly Queue<Action> _executionQueue = new Queue<Action>();

    public void Enqueue(Action action)
    {
        lock (_executionQueue)
        {
            _executionQueue.Enqueue(action);
        }
    }

    void Update()
    {
        lock (_executionQueue)
        {
            while (_executionQueue.Count > 0)
            {
                _executionQueue.Dequeue().Invoke();
            }
        }
    }
}
