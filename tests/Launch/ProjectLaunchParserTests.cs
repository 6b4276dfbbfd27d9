/*
 * Checks how launch input becomes a launch command: command-line flags, a deep link query, and a
 * JSON object. Input without a target is refused, with null from ParseFromArgs or false from
 * TryParseFromRaw.
 */
using Xunit;

namespace DORVILIN.Tests.Launch
{
    public class ProjectLaunchParserTests
    {
        [Fact]
        public void CommandLineArgsOpenProjectInEditor()
        {
            var cmd = ProjectLaunchParser.ParseFromArgs(new[] { "app", "--projectId", "https://site/projects/abc?ref=1", "--mode", "editor", "--menu", "compact" });

            Assert.Equal("abc", cmd.ProjectId);
            Assert.Equal(ProjectLaunchMode.LegacyProjectFocus, cmd.Mode);
            Assert.Equal(ModelSceneMenuMode.Compact, cmd.MenuMode);
            Assert.True(cmd.OpenEditor);

            // The same editor mode with a model path yields SingleModel with the editor open.
            var model = ProjectLaunchParser.ParseFromArgs(new[] { "app", "--mode", "editor", "--modelPath", "/m/chair.glb" });
            Assert.NotNull(model);
            Assert.Equal((ProjectLaunchMode.SingleModel, "/m/chair.glb", true), (model.Mode, model.ModelPath, model.OpenEditor));
        }

        [Fact]
        public void DeepLinkAndJsonCommandBecomeModelAndGalleryLaunches()
        {
            // The query values are percent-decoded, so %2F becomes '/', and "preload" maps to
            // PreloadAll.
            Assert.True(ProjectLaunchParser.TryParseFromRaw("dorvilin://open?modelPath=%2Fm%2Fchair.glb&galleryLoading=preload", out var link));
            Assert.Equal((ProjectLaunchMode.SingleModel, "/m/chair.glb", GalleryLoadingMode.PreloadAll), (link.Mode, link.ModelPath, link.GalleryLoadingMode));

            Assert.True(ProjectLaunchParser.TryParseFromRaw("{\"mode\":\"gallery\",\"galleryItems\":[{\"id\":\"a\",\"remoteUrl\":\"https://x/a.glb\"}],\"preferLocalFallbacksForTesting\":false}", out var json));
            Assert.Equal(ProjectLaunchMode.ModelsGallery, json.Mode);
            Assert.Equal("https://x/a.glb", Assert.Single(json.GalleryItems).RemoteUrl);
            Assert.False(json.PreferLocalFallbacksForTesting);
        }

        [Fact]
        public void LaunchWithoutTargetIsRefused()
        {
            // A menu flag alone is refused, and so is model mode without a model path, both as
            // arguments and as JSON; blank text is refused too.
            Assert.Null(ProjectLaunchParser.ParseFromArgs(new[] { "app", "--menu", "full" }));
            Assert.Null(ProjectLaunchParser.ParseFromArgs(new[] { "app", "--mode", "model" }));
            Assert.False(ProjectLaunchParser.TryParseFromRaw("  ", out _));
            Assert.False(ProjectLaunchParser.TryParseFromRaw("{\"mode\":\"model\"}", out _));
        }
    }
}
