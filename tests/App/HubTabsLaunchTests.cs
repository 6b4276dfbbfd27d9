using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static DORVILIN.Tests.App.AppFixture;

namespace DORVILIN.Tests.App
{
    // The hub's tabs switch as one group, Escape leaves the graph's 2D card mode, and a launch of an unknown project reaches its presenter.
    [Collection("App")]
    public class HubTabsLaunchTests
    {
        const string Tabs = "Hub/hubTabsController/";
        static readonly string[] TabToggles = { "_graphTabToggle", "_projectsTabToggle", "_serversTabToggle", "_profileTabToggle" };

        /// <summary>
        /// GameObject.Find finds only active objects, so the exit button's presence marks 2D mode.
        /// </summary>
        static bool In2D() => Find("Graph2DMode/_exit2DButton") != null;

        [Fact]
        public void GraphProjectsGraphShowsTheGraphWithOneTabOn()
        {
            DORVILIN.Host.Program.Run("click " + Tabs + "_projectsTabToggle");
            DORVILIN.Host.Program.Run("click " + Tabs + "_graphTabToggle");
            // The toggles act as one group: after the switch, only the graph's toggle is on.
            Assert.Equal(new[] { "_graphTabToggle" }, TabToggles.Where(t => Find(Tabs + t).GetComponent<Toggle>().isOn));
            Assert.Equal(TabSelected.Graph, ServiceLocator.Resolve<HubTabsController>().CurrentTab);
            Assert.NotNull(Find("Hub/projectsHubManager/_marksRoot"));
            // The grid canvas goes away over later frames, so this waits.
            Assert.True(RunUntil(() => Find(Tabs + "_projectsGridCanvas") == null));

            DORVILIN.Host.Program.Run("click " + Tabs + "_graphTabToggle"); // the tab on stays on
            Assert.True(Find(Tabs + "_graphTabToggle").GetComponent<Toggle>().isOn);

            // The profile tab hides the graph; back on the graph tab it shows again.
            DORVILIN.Host.Program.Run("click " + Tabs + "_profileTabToggle");
            // The graph is hidden at once; Find sees no inactive object.
            Assert.Null(Find(Tabs + "_profileTabController/_graphRoot"));
            DORVILIN.Host.Program.Run("click " + Tabs + "_graphTabToggle");
            Assert.True(RunUntil(() => Find(Tabs + "_profileTabController/_graphRoot") != null), "the graph stayed hidden");
        }

        [Fact]
        public void EscapeInCardModeLeavesItWithoutAskingToQuit()
        {
            var panels = ServiceLocator.Resolve<PanelService>();
            Assert.True(RunUntil(() => !panels.IsBusy && !ServiceLocator.Resolve<SettingsCanvas>().IsOpen));
            DORVILIN.Host.Program.Run("click " + Tabs + "_graphTabToggle");
            Assert.True(RunUntil(() => ProjectMark.Registry.Values.Any(m => m != null && m.IsUnfolded)), "the graph never showed a project");
            DORVILIN.Host.Program.Run("click Hub/selectedProjectController/_toRandomProject");
            // A long wait, because reaching 2D mode through a random project takes longer than the
            // default.
            Assert.True(RunUntil(In2D, 30000));

            Key(KeyCode.Escape);
            Assert.True(RunUntil(() => !In2D()));
            // The Escape was spent on leaving 2D mode, so nothing else is under way.
            Assert.False(panels.IsBusy); // no quit dialog on its way
        }

        [Fact]
        public void LaunchOfAnUnknownProjectReachesTheLaunchErrorPresenter()
        {
            var stdout = Console.Out;
            var log = new StringWriter();
            // Console output is captured to see the presenter's line. The writer is process-wide,
            // so it is restored in finally.
            Console.SetOut(log);
            try
            {
                // The launcher hands a running program its launch command through the shared command file.
                File.WriteAllText(FileListener.GetSharedFilePath(), "{\"projectId\":\"no-such-project\"}");
                Assert.True(RunUntil(() => { lock (log) return log.ToString().Contains("[Launch] ProjectNotFound: no-such-project"); }));
            }
            finally { Console.SetOut(stdout); }
        }
    }
}
