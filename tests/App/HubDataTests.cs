using System;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;
using static DORVILIN.Tests.App.AppFixture;

namespace DORVILIN.Tests.App
{
    // The hub's data from the backend stand-in, the grid, the rooms and the profile.
    [Collection("App")]
    public class HubDataTests
    {
        /// <summary>
        /// Counts only instantiated cards, whose names Unity suffixes with (Clone), and returns
        /// each card's shown title text.
        /// </summary>
        static string[] Cards(string root) => Find(root).GetComponentsInChildren<ProjectCardUIGrid>()
            .Where(c => c.name.EndsWith("(Clone)")).Select(c => c.transform.Find("_projectNameText").GetComponent<TMP_Text>().text).ToArray();

        [Fact]
        public void QueryServicePagesAndSearchesTheSeededProjects()
        {
            var service = ServiceLocator.Resolve<ProjectsQueryService>();
            // The two queries differ only in the fourth argument, 0 then 1. Each must return
            // exactly one id, and the ids must differ, so the second call reaches a different
            // slice of the same sorted list.
            var page0 = Await(service.Query(new ProjectQuery("", ProjectSortType.Likes, 1, 0, ProjectKind.Projects), false, CancellationToken.None));
            var page1 = Await(service.Query(new ProjectQuery("", ProjectSortType.Likes, 1, 1, ProjectKind.Projects), false, CancellationToken.None));
            Assert.Single(page0.ProjectIds);
            Assert.Single(page1.ProjectIds);
            Assert.NotEqual(page0.ProjectIds[0], page1.ProjectIds[0]);

            // The search text matches only the seeded p-forest. The repository lookup then shows
            // that the query also filled in that project's Russian title.
            var found = Await(service.Query(new ProjectQuery("Лесной", ProjectSortType.Views, 10, 0, ProjectKind.Projects), false, CancellationToken.None));
            Assert.Equal(new[] { "p-forest" }, found.ProjectIds);
            Assert.True(ServiceLocator.Resolve<ProjectsRepository>().TryGet("p-forest", out var forest) && forest.ProjectTitleRu == "Лесной павильон");
        }

        [Fact]
        public void UnknownProjectIdIsNotFound()
        {
            // An unknown id must come back as a null result from both the project backend and the
            // room lookup, not as a thrown error.
            Assert.Null(Await(ServiceLocator.Resolve<ProjectsLoadingBackend>().GetProjectById("no-such-project", CancellationToken.None)));
            Assert.Null(Await(RoomServiceWrapper.GetRoomInfoByProjectId("no-such-project", CancellationToken.None)));
        }

        [Fact]
        public void PostedRoomIsListedAndShownAfterRefresh()
        {
            var room = new WebModels.RoomModel { projectId = "p-harbor", relayCode = "ROOM42", privateKey = "key-42", playerName = "Ann", roomName = "Harbor evening", playersCount = 1 };
            Await(RoomServiceWrapper.SendOpenRoomInfo(room, CancellationToken.None));
            // Reading the list straight from the backend first separates a failed post from a
            // failed UI refresh below.
            Assert.Contains(Await(RoomServiceWrapper.GetAllOpenRooms(CancellationToken.None)), r => r.relayCode == "ROOM42" && r.roomName == "Harbor evening");

            // The reload button is on the servers tab, so the tab is switched before the reload is
            // clicked.
            DORVILIN.Host.Program.Run("click Hub/hubTabsController/_serversTabToggle");
            DORVILIN.Host.Program.Run("click Hub/hubTabsController/_reloadRoomsButton");
            // Exactly one panel is expected, so this holds only while the backend lists no open
            // room other than ROOM42.
            Assert.True(RunUntil(() => Find("Hub/serversListController/_serverProjectPanelParent").GetComponentsInChildren<ProjectServerPanelUI>().Length == 1));
            Assert.False(Find("Hub/serversListController").transform.Find("_noRoomsLabel").gameObject.activeSelf);
            Assert.Contains(ServiceLocator.Resolve<RoomsService>().CurrentRooms, r => r.relayCode == "ROOM42");
        }

        [Fact]
        public void GridShowsSeededProjectsAndSearchNarrowsThem()
        {
            const string grid = "Hub/projectsGridController/_gridParent";
            DORVILIN.Host.Program.Run("click Hub/hubTabsController/_projectsTabToggle");
            // The seeded data gives four cards, one of them a model; later tests in other files
            // count on the same four.
            Assert.True(RunUntil(() => Cards(grid).Length == 4));

            DORVILIN.Host.Program.Run("type Hub/projectsGridView/_searchInput Лесной");
            DORVILIN.Host.Program.Run("click Hub/projectsGridView/_searchButton");
            // Searching for the Russian word narrows the grid to the single matching card,
            // whichever language its title is shown in.
            Assert.True(RunUntil(() => Cards(grid).Length == 1));
            Assert.Contains(Cards(grid)[0], new[] { "Лесной павильон", "Forest Pavilion" });

            // Clearing must restore all four cards, which also leaves the shared grid unfiltered
            // for the other tests.
            DORVILIN.Host.Program.Run("click Hub/projectsGridView/_clearSearchButton");
            Assert.True(RunUntil(() => Cards(grid).Length == 4));
        }

        [Fact]
        public void NicknameAndColourAreSaved()
        {
            DORVILIN.Host.Program.Run("click Hub/hubTabsController/_profileTabToggle");
            // PlayerPrefs outlive a run, so the name gets a suffix from TickCount modulo 1000
            // (tick 123456 gives "Mira456"). A value saved by an earlier run therefore rarely
            // passes by chance.
            string nickname = "Mira" + Environment.TickCount % 1000;
            DORVILIN.Host.Program.Run("type Hub/hubTabsController/_profileTabController/_nicknameInput " + nickname);
            // Typing alone saves the nickname, with no submit step in between.
            Assert.Equal(nickname, PlayerPrefs.GetString("Player_UserName"));

            var button = Find("Hub/hubTabsController/_profileTabController/_colorButtonsController/_root").GetComponentsInChildren<ProfileColorButtonUI>()
                .First(b => b.Key != PlayerPrefs.GetString("CustomizationColorKey"));
            button.transform.Find("_button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal(button.Key, PlayerPrefs.GetString("CustomizationColorKey"));
            Assert.Equal(button.Color, ServiceLocator.Resolve<UserSettings>().GetCustomizationColor());
        }
    }
}
