/*
 * Checks the hub grid's kind filter, sort order, paging and thumbnails, and the 3D graph's
 * grouping and click focus, on the shared running program. Cards are read back as project ids by
 * matching their shown title, in Russian or English, against the Titles table. Choice buttons are
 * pressed by their child index under the scene's button root. Each test starts from the projects
 * tab with all four seeded cards shown, or from the graph tab. The paging test changes a private
 * page size by reflection and restores it in finally, so the other tests still see ten a page.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static DORVILIN.Tests.App.AppFixture;

namespace DORVILIN.Tests.App
{
    // The grid's kind filter, sort and thumbnails, and the 3D project graph.
    [Collection("App")]
    public class HubGridGraphTests
    {
        const string View = "Hub/projectsGridView";
        /// <summary>
        /// Every seeded project and model with both its titles, so a card shown in either locale
        /// maps back to one id.
        /// </summary>
        static readonly (string Id, string Ru, string En)[] Titles =
        {
            ("p-harbor", "Галерея в гавани", "Harbor Gallery"), ("p-forest", "Лесной павильон", "Forest Pavilion"),
            ("p-studio", "Игровая студия", "Game Studio"), ("m-triangle", "Маленький треугольник", "Tiny Triangle"),
        };

        static ProjectCardUIGrid[] CardViews() => Find("Hub/projectsGridController/_gridParent").GetComponentsInChildren<ProjectCardUIGrid>().Where(c => c.name.EndsWith("(Clone)")).ToArray();

        /// <summary>
        /// A title missing from Titles makes First throw, which fails the calling test instead of
        /// returning a partial list.
        /// </summary>
        static string[] Ids() => CardViews().Select(c => c.transform.Find("_projectNameText").GetComponent<TMPro.TMP_Text>().text)
            .Select(t => Titles.First(x => x.Ru == t || x.En == t).Id).ToArray();

        /// <summary>
        /// The index selects a child of the button root in scene order, so reordering those
        /// children changes which option a test presses.
        /// </summary>
        static void Press(string path, int index) => Find(path).transform.GetChild(index).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        static void ShowGrid()
        {
            DORVILIN.Host.Program.Run("click Hub/hubTabsController/_projectsTabToggle");
            // Waits for all four seeded cards; whatever filter or sort an earlier test left is
            // kept as it is.
            Assert.True(RunUntil(() => Ids().Length == 4));
        }

        [Fact]
        public void KindFilterAndSortReorderTheGrid()
        {
            ShowGrid();
            // The first kind button leaves only the model m-triangle. Pressing it again turns the
            // filter off, and all four cards return.
            Press(View + "/_kindToggles/_buttonsRoot", 0);
            Assert.True(RunUntil(() => Ids().SequenceEqual(new[] { "m-triangle" })));
            Press(View + "/_kindToggles/_buttonsRoot", 0);
            Assert.True(RunUntil(() => Ids().Length == 4));

            Press(View + "/_sortChoice/_buttonsRoot", 1);
            // Sort button 1 lists forest, harbor, studio and then triangle. Button 0 lists harbor,
            // forest, triangle and then studio, and is pressed last so the grid keeps that order
            // for the other tests.
            Assert.True(RunUntil(() => Ids().SequenceEqual(new[] { "p-forest", "p-harbor", "p-studio", "m-triangle" })));
            Press(View + "/_sortChoice/_buttonsRoot", 0);
            Assert.True(RunUntil(() => Ids().SequenceEqual(new[] { "p-harbor", "p-forest", "m-triangle", "p-studio" })));
        }

        [Fact]
        public void ScrollingToTheEndLoadsTheNextPage()
        {
            ShowGrid();
            var view = ServiceLocator.Resolve<ProjectsGridView>();
            // The page size is a private field, reached by reflection, so the test can force
            // several pages out of only four items.
            var perPage = typeof(ProjectsGridView).GetField("_projectsPerPage", BindingFlags.Instance | BindingFlags.NonPublic);
            var scroll = Find(View + "/_scrollRect").GetComponent<UnityEngine.UI.ScrollRect>();
            perPage.SetValue(view, 1); // the scene's smallest page: one project and one model a page
            try
            {
                Press(View + "/_sortChoice/_buttonsRoot", 1);
                // With one item a page, the first load under sort 1 holds the first project,
                // p-forest, and the only model, m-triangle.
                Assert.True(RunUntil(() => Ids().SequenceEqual(new[] { "p-forest", "m-triangle" })));
                // The user scrolls to the end (again while a page is still loading): each arrival adds the next page.
                bool ScrollToEnd() { scroll.verticalNormalizedPosition = 1f; scroll.verticalNormalizedPosition = 0f; return false; }
                Assert.True(RunUntil(() => Ids().SequenceEqual(new[] { "p-forest", "m-triangle", "p-harbor" }) || ScrollToEnd()));
                Assert.True(RunUntil(() => Ids().SequenceEqual(new[] { "p-forest", "m-triangle", "p-harbor", "p-studio" }) || ScrollToEnd()));
            }
            finally
            {
                // Runs even when an assertion fails, so the shared view goes back to ten a page
                // and sort 0.
                perPage.SetValue(view, 10);
                Press(View + "/_sortChoice/_buttonsRoot", 0);
            }
        }

        [Fact]
        public void ThumbnailArrivesOnEachCard()
        {
            ShowGrid();
            // Waits until every card's image has a sprite. The repository's Thumbnail check then
            // shows the image was stored on the project as well as drawn.
            Assert.True(RunUntil(() => CardViews().All(c => c.transform.Find("_cardImage").GetComponent<UnityEngine.UI.Image>().sprite != null)));
            Assert.True(ServiceLocator.Resolve<ProjectsRepository>().TryGet("p-forest", out var forest) && forest.Thumbnail != null);
        }

        [Fact]
        public void GraphGroupsProjectsByMainTag()
        {
            DORVILIN.Host.Program.Run("click Hub/hubTabsController/_graphTabToggle");
            var marks = ProjectMark.Registry;
            // Marks register under their project ids. The test waits until all three projects have
            // a mark with a group, since the graph builds over several frames.
            Assert.True(RunUntil(() => new[] { "p-harbor", "p-forest", "p-studio" }.All(id => marks.TryGetValue(id, out var m) && m != null && m.GroupMark != null)));
            Assert.Equal("game design", marks["p-harbor"].GroupMark.departmentTag);
            // Same checks reference identity, so harbor and studio must hang under one group
            // object, not two equal ones.
            Assert.Same(marks["p-harbor"].GroupMark, marks["p-studio"].GroupMark);
            Assert.Equal("motion design", marks["p-forest"].GroupMark.departmentTag);
        }

        [Fact]
        public void ClickOnAMarkFocusesIt()
        {
            DORVILIN.Host.Program.Run("click Hub/hubTabsController/_graphTabToggle");
            Assert.True(RunUntil(() => ProjectMark.Registry.TryGetValue("p-forest", out var m) && m != null));
            var mark = ProjectMark.Registry["p-forest"].transform;
            var camera = Camera.main;
            camera.transform.LookAt(mark.position); // the user has turned the view towards the mark
            var point = camera.WorldToScreenPoint(mark.position);
            Input.StandInMouse(new Vector2(point.x, point.y));
            Input.StandInPressKey(KeyCode.Mouse0);
            Assert.True(RunUntil(() => Find("Hub/selectedProjectController/_projectNameText").GetComponent<TMPro.TMP_Text>().text is "Лесной павильон" or "Forest Pavilion"));
            // Focusing a mark also turns on the back button.
            Assert.True(Find("Hub/navigator/_backButton").activeSelf);
        }
    }
}
