using System;

// A state of AppStateMachine: entered and exited on transitions; StateFinished moves the machine on.
public interface IState
{
    event Action<object> StateFinished;
    void Enter(object context = null);
    void Exit(object context = null);
    void ForceExit(object context = null);
}
