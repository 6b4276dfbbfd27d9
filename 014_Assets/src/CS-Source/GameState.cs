/*
 * Game state that clears local service registrations on both entry and exit and records a zero
 * result for its type on exit.
 */
using System;
using UnityEngine;

public class GameState : IState
{
    private readonly AppState _appState;

    public event Action<object> StateFinished;
    public bool isFinished { get; private set; }

    public GameState(AppState appState)
    {
        _appState = appState;
        Debug.Log("Created Game State");
    }

    public void Enter(object context = null)
    {
        ServiceLocator.ClearLocal();
        isFinished = false;
        Debug.Log("Entering Game State");
        isFinished = true;
    }

    public void Exit(object context = null)
    {
        Debug.Log("Exiting Game State");
        ServiceLocator.ClearLocal();
        _appState.SetStateResult(GetType(), 0);
        isFinished = true;
    }

    /// <summary>
    /// Raising StateFinished lets the state machine perform its soft transition to the next
    /// registered state.
    /// </summary>
    public void ForceExit(object context = null)
    {
        FinishStateInvoke();
    }

    private void FinishStateInvoke()
    {
        StateFinished?.Invoke(null);
    }
}
