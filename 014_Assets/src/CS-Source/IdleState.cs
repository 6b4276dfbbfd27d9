/*
 * Waiting state that does no work on entry. On exit it clears local services and records a zero
 * result for its type.
 */
using System;
using UnityEngine;

public class IdleState : IState
{
    private readonly AppState _appState;

    public event Action<object> StateFinished;
    public bool isFinished { get; private set; }

    public IdleState(AppState appState)
    {
        _appState = appState;
        Debug.Log("Created Idle State");
    }

    public void Enter(object context = null)
    {
        isFinished = false;
        Debug.Log("Entering Idle State");
        //Do nothing, wait a command 
        isFinished = true;
    }

    public void Exit(object context = null)
    {
        Debug.Log("Exiting Idle State");
        ServiceLocator.ClearLocal();
        _appState.SetStateResult(GetType(), 0);
        isFinished = true;
    }

    /// <summary>
    /// Unlike Exit, forcing out raises StateFinished after clearing local services, so the machine
    /// soft-transitions to the next registered state.
    /// </summary>
    public void ForceExit(object context = null)
    {
        ServiceLocator.ClearLocal();
        FinishStateInvoke();
    }

    private void FinishStateInvoke()
    {
        StateFinished?.Invoke(null);
    }
}
