/*
 * Drives the hub's room entry into failure paths and checks that each one ends back in folding_hub
 * with the right outcome. An unknown join code and a truncated download each end in an error
 * dialog, which the test dismisses. Cancelling a download that is in progress stops it and leaves
 * no cached archive. Every test starts with InHub, because the fixture's program is shared and an
 * earlier test may have left it elsewhere. Progress is watched by running frames through
 * RoomFixture.RunUntil while reading the captured console log.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using DORVILIN.Relay.Bootstrap;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DORVILIN.Tests.Room
{
    [Collection("Room")]
    public class EnterErrorTests
    {
        readonly RoomFixture _app;
        public EnterErrorTests(RoomFixture app) => _app = app;

        /// <summary>
        /// Cache("cut.zip") gives &lt;persistentDataPath&gt;/archive-cache/cut.zip, the files the
        /// tests check for leftovers.
        /// </summary>
        static string Cache(string name) => Path.Combine(Application.persistentDataPath, "archive-cache", name);

        // The error dialog shows, and the user dismisses it with its OK button.
        bool EndsWithDialog(string message)
        {
            // Both conditions must hold, so a panel that is already open for another reason is not
            // enough. A timeout returns false, which the caller's Assert reports.
            if (!RoomFixture.RunUntil(() => ServiceLocator.Resolve<PanelService>().IsOpen && _app.Log.ToString().Contains(message))) return false;
            // The path must match the clone names of the instantiated dialog and its OK button.
            DORVILIN.Host.Program.Run("click Services/PanelService/_panelParent/_panelPrefab(Clone)/_buttonRoot/_okButtonPrefab(Clone)/_button");
            // Waiting for the panel to close means the next step does not start with the dialog
            // still up.
            return RoomFixture.RunUntil(() => !ServiceLocator.Resolve<PanelService>().IsOpen);
        }

        void InHub()
        {
            // This is needed before ReturnToHubFromGame, so that its async continuations post to
            // the frame loop that RunUntil pumps.
            RoomFixture.OnMainThread();
            if (SceneManager.GetActiveScene().name != "folding_hub") GameHubReturner.ReturnToHubFromGame().Forget();
            Assert.True(RoomFixture.RunUntil(() => SceneManager.GetActiveScene().name == "folding_hub" && ServiceLocator.Resolve<AppStateMachine>().CurrentState is IdleState));
        }

        [Fact]
        public void BadJoinCodeEndsInJoinCodeNotFoundDialog()
        {
            InHub();
            // The room never loads, so the error dialog is the only outcome awaited.
            ServiceLocator.Resolve<GameEnterController>().StartJoin(new RoomServerRequestDTO { serverRequestEnum = ServerRequestEnum.JoinCode, joinCode = "ZZZZZZ" });
            Assert.True(EndsWithDialog("Room with provided join code not found."));
            Assert.Equal("folding_hub", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TruncatedDownloadEndsInDownloadFailed()
        {
            InHub();
            Assert.True(ServiceLocator.Resolve<ProjectsRepository>().TryGet("p-cut", out var project));
            ServiceLocator.Resolve<GameEnterController>().StartHost(project, true);
            Assert.True(EndsWithDialog("Download failed: got "));
            // Neither the archive nor its partial file may remain after the failure.
            Assert.False(File.Exists(Cache("cut.zip")) || File.Exists(Cache("cut.zip.part")));
            Assert.Equal("folding_hub", SceneManager.GetActiveScene().name);

            // Hosting another room at once: its loading screen stays up while the failed one's screen would still be fading out.
            Assert.True(ServiceLocator.Resolve<ProjectsRepository>().TryGet("p-slow", out var slow));
            // Later searches read only the text written after this mark, because the shared log
            // already mentions slow.zip and "Download cancelled." from other tests.
            int mark = _app.Log.ToString().Length;
            ServiceLocator.Resolve<GameEnterController>().StartHost(slow, true);
            Assert.True(RoomFixture.RunUntil(() => _app.Log.ToString().Substring(mark).Contains("slow.zip")), "the download never started");
            // The condition never holds, so this just runs about 1.5 s of frames. Its false result
            // is ignored.
            RoomFixture.RunUntil(() => false, 1500);
            // This is read before cancelling but asserted only afterwards, so the cancel and its
            // cleanup still run when the screen was hidden.
            bool shown = GameObject.Find("Services/LoadingCanvas/_loadingCanvasGroup") != null;
            ServiceLocator.Resolve<LoadingCanvas>().CancelLoadingButton();
            Assert.True(RoomFixture.RunUntil(() => !ServiceLocator.Resolve<LoadingCanvas>().IsLongLoadingActive && _app.Log.ToString().Substring(mark).Contains("Download cancelled.")));
            Assert.True(shown, "the loading screen was hidden");
        }

        [Fact]
        public void CancelDuringDownloadStopsThePipeline()
        {
            InHub();
            Assert.True(ServiceLocator.Resolve<ProjectsRepository>().TryGet("p-slow", out var project));
            var enter = ServiceLocator.Resolve<GameEnterController>();
            enter.StartHost(project, true);
            var canvas = ServiceLocator.Resolve<LoadingCanvas>();
            Assert.True(RoomFixture.RunUntil(() => _app.Log.ToString().Contains("slow.zip")), "the download never started");
            ServiceLocator.Resolve<LoadingCanvas>().CancelLoadingButton();
            Assert.True(RoomFixture.RunUntil(() => !canvas.IsLongLoadingActive && _app.Log.ToString().Contains("Download cancelled.")));
            // Half a second of extra frames passes before the file check.
            RoomFixture.RunUntil(() => false, 500);
            Assert.False(File.Exists(Cache("slow.zip")));
            Assert.Equal("folding_hub", SceneManager.GetActiveScene().name);
        }
    }
}
