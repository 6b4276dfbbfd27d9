/*
 * Finite state machine that holds one instance per concrete state type and, for each state, an
 * ordered list of allowed next states. States are registered first, then transitions between
 * registered types, and then StartState enters the first state without checking any edge.
 * ChangeState moves only along registered edges. When the current state raises StateFinished, the
 * machine moves to the first target registered for that state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AppStateMachine : IServiceEntry, IDisposable
{
    private readonly Dictionary<Type, IState> _states = new Dictionary<Type, IState>();
    private readonly Dictionary<IState, List<IState>> _possibleTransitions = new Dictionary<IState, List<IState>>();

    private IState _currentState;
    public IState CurrentState => _currentState;
    public event Action<IState> OnStateChanged;

    /// <summary>
    /// States are keyed by runtime type, so registering another instance of the same type replaces
    /// the lookup entry. Each registered state also gets SoftTransition subscribed to its
    /// StateFinished event.
    /// </summary>
    public void RegisterState(IState state)
    {
        state.StateFinished += SoftTransition;

        var stateType = state.GetType();
        _states[stateType] = state;
    }

    /// <summary>
    /// Both types must already be registered, or the dictionary indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public void RegisterTransition(Type startState, Type endState)
    {
        IState foundStartState = _states[startState];
        IState foundEndState = _states[endState];

        RegisterTransition(foundStartState, foundEndState);
    }

    public void StartState<T>() where T : IState
    {
        ForceTransition<T>();
    }

    public void ForceTransition<T>() where T : IState
    {
        IState newState = _states[typeof(T)];
        TransitionTo(newState);
    }

    /// <summary>
    /// Requires a current state, so StartState must have run first.
    /// </summary>
    public void ChangeState<T>() where T : IState
    {
        IState newState = _states[typeof(T)];
        if (CanTransitionTo(_currentState, newState))
        {
            TransitionTo(newState);
        }
        else
        {
            Debug.LogWarning($"Cannot transition from {_currentState.GetType()} to {typeof(T)}.");
        }
    }

    /// <summary>
    /// A soft transition always takes the first target registered for the current state, so the
    /// order of RegisterTransition calls decides the path.
    /// </summary>
    private bool NextState()
    {
        if (!_possibleTransitions.TryGetValue(_currentState, out var newStates) || newStates.Count <= 0)
        {
            Debug.LogWarning($"No soft transitions from {_currentState.GetType()}");
            return false;
        }

        if (CanTransitionTo(_currentState, newStates[0]))
        {
            TransitionTo(newStates[0]);
            return true;
        }

        Debug.LogWarning($"Cannot transition from {_currentState.GetType()} to {newStates[0].GetType()}.");
        return false;
    }

    private void RegisterTransition(IState startState, IState endState)
    {
        if (!_possibleTransitions.ContainsKey(startState))
        {
            _possibleTransitions[startState] = new List<IState>();
        }

        if (!_possibleTransitions[startState].Contains(endState))
        {
            _possibleTransitions[startState].Add(endState);
        }
    }

    private bool CanTransitionTo(IState currentState, IState newState)
    {
        return _possibleTransitions.TryGetValue(currentState, out var states) && states.Contains(newState);
    }

    /// <summary>
    /// If a state's Enter raises StateFinished synchronously, the next transition runs inside Enter
    /// and its OnStateChanged fires first, so listeners see the later state before this one.
    /// </summary>
    private void TransitionTo(IState newState)
    {
        _currentState?.Exit();

        _currentState = newState;
        _currentState.Enter();

        OnStateChanged?.Invoke(newState);
    }

    private void SoftTransition(object context = null)
    {
        bool success = NextState();
        if (!success)
        {
            Debug.LogWarning($"Soft transition failed, staying in {_currentState.GetType()}");
        }
    }

    public void Dispose()
    {
        foreach (var state in _states.Values)
        {
            state.StateFinished -= SoftTransition;
        }

        _possibleTransitions.Clear();
        _states.Clear();
    }
}
