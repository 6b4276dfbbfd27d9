/*
 * Opens the model viewer from the hub's Tiny Triangle card and returns with the full return
 * button. It then checks that the hub reaches IdleState with that project selected again.
 */
using System.Linq;
using TMPro;
using UnityEngine.UI;
using Xunit;
using static DORVILIN.Tests.App.AppFixture;

namespace DORVILIN.Tests.App
{
    // Leaving the model viewer returns to the hub with the project the user came from focused again.
    [Collection("App")]
    public class ModelReturnTests
    {
        static string Selected() => Find("Hub/selectedProjectController/_projectNameText").GetComponent<TMP_Text>().text;

        [Fact]
        public void ReturnToHubRefocusesTheProject()
        {
            DORVILIN.Host.Program.Run("click Hub/hubTabsController/_projectsTabToggle");
            // Waits for the card to be instantiated, since the grid fills over later frames.
            Assert.True(RunUntil(() => Find("Hub/projectsGridController/_gridParent").GetComponentsInChildren<ProjectCardUIGrid>().Any(IsTriangle)));
            var card = Find("Hub/projectsGridController/_gridParent").GetComponentsInChildren<ProjectCardUIGrid>().First(IsTriangle);
            card.transform.Find("_cardButton").GetComponent<Button>().onClick.Invoke();
            Assert.True(RunUntil(() => Selected() is "Маленький треугольник" or "Tiny Triangle"));

            DORVILIN.Host.Program.Run("click Hub/selectedProjectController/_openModelsButton");
            Assert.True(RunUntil(() => Find("ModelScene/Menu/_fullReturnButton") != null));
            DORVILIN.Host.Program.Run("click ModelScene/Menu/_fullReturnButton");
            // The return reloads the hub, so the test waits for the selection panel to exist again
            // and for the state machine to reach IdleState.
            Assert.True(RunUntil(() => Find("Hub/selectedProjectController/_projectNameText") != null && ServiceLocator.Resolve<AppStateMachine>().CurrentState is IdleState));
            // The selection is restored after the hub comes back, so it is polled separately.
            Assert.True(RunUntil(() => Selected() is "Маленький треугольник" or "Tiny Triangle"));
        }

        /// <summary>
        /// Accepts either language because the locale may have been switched by another test.
        /// </summary>
        static bool IsTriangle(ProjectCardUIGrid c) => c.name.EndsWith("(Clone)") && c.transform.Find("_projectNameText").GetComponent<TMP_Text>().text is "Маленький треугольник" or "Tiny Triangle";
    }
}
