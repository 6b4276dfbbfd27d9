/*
 * Sets up the application's state machine and starts it. Init resolves the machine and the shared
 * AppState, marks the app focusable, registers four states that all share that AppState, and
 * allows the cycle global init, hub init, idle, game, then back to hub init. Launch must follow
 * Init, since it enters the global-init state on the machine Init configured.
 */
using Unity.Collections;
using Unity.Entities;

public class AppController : IServiceEntry
{
    AppStateMachine _stateMachine;
    AppState _appState;

    public void Init()
    {
        _stateMachine = ServiceLocator.Resolve<AppStateMachine>();

        _appState = ServiceLocator.Resolve<AppState>();
        _appState.canBeFocused = true;

        _stateMachine.RegisterState(new GlobalInitializeState(_appState));
        _stateMachine.RegisterState(new InitializeHubState(_appState));
        _stateMachine.RegisterState(new IdleState(_appState));
        _stateMachine.RegisterState(new GameState(_appState));

        _stateMachine.RegisterTransition(typeof(GlobalInitializeState), typeof(InitializeHubState));
        _stateMachine.RegisterTransition(typeof(InitializeHubState), typeof(IdleState));
        _stateMachine.RegisterTransition(typeof(IdleState), typeof(GameState));
        _stateMachine.RegisterTransition(typeof(GameState), typeof(InitializeHubState));


    }

    public void Launch()
    {
        _stateMachine.StartState<GlobalInitializeState>();
    }
    
    public void ChangeState<T>() where T : IState
    {
        _stateMachine.ChangeState<T>();
    }
    public void ForceChangeState<T>() where T : IState
    {
        _stateMachine.ForceTransition<T>();
    }
}
