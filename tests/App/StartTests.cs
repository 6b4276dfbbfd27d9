/*
 * Checks that the first scene registered its services, that both init states recorded result 0,
 * and that the hub scene became active in IdleState.
 */
using UnityEngine;
using Xunit;

namespace DORVILIN.Tests.App
{
    [Collection("App")]
    public class StartTests
    {
        [Fact]
        public void FirstSceneServicesRegisteredAndHubReachesIdle()
        {
            Assert.NotNull(ServiceLocator.Resolve<GameGeneralConfig>());
            Assert.NotNull(ServiceLocator.Resolve<PanelService>());
            Assert.NotNull(ServiceLocator.Resolve<SettingsCanvas>());
            Assert.Equal(0, ServiceLocator.Resolve<AppState>().GetStateResult(typeof(GlobalInitializeState)));
            Assert.Equal(0, ServiceLocator.Resolve<AppState>().GetStateResult(typeof(InitializeHubState)));
            Assert.IsType<IdleState>(ServiceLocator.Resolve<AppStateMachine>().CurrentState);
            Assert.NotNull(ServiceLocator.Resolve<SceneLinksHolder>());
            Assert.NotNull(ServiceLocator.Resolve<ProjectsHubManager>());
            // The active scene's name shows that the startup path loaded the hub scene and is not
            // still on an earlier one.
            Assert.Equal("folding_hub", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
    }
}
