/*
 * Packs a scene payload with a preview and assets and reads each part back. With encryption
 * requested, the packed bytes must not contain the scene text. Unencrypted packing without a
 * preview returns the very same array, and Unlock passes it through unchanged. A locked container
 * cut short makes Unlock throw InvalidDataException.
 */
using System.IO;
using System.Text;
using Xunit;

namespace DORVILIN.Tests.Launch
{
    public class SceneContainerTests
    {
        [Fact]
        public void EncryptedProjectReadsBackSceneAndPreviewAndAssets()
        {
            var scene = Encoding.UTF8.GetBytes("scene-payload");
            var preview = new byte[] { 0xFF, 0xD8, 1, 2 };
            var assets = new[] { new ContainerAsset { Kind = 2, Id = "tex.png", Blob = new byte[] { 9, 8, 7 } } };

            var packed = SceneContainer.Pack(scene, true, preview, assets);

            Assert.True(SceneContainer.IsProject(packed));
            // The check decodes the packed bytes as UTF-8 and looks for the payload text in them.
            Assert.DoesNotContain("scene-payload", Encoding.UTF8.GetString(packed));
            Assert.Equal(scene, SceneContainer.Unlock(packed));
            Assert.Equal(preview, SceneContainer.ReadPreview(packed));
            var read = Assert.Single(SceneContainer.ReadAssets(packed));
            Assert.Equal((2, "tex.png"), (read.Kind, read.Id));
            Assert.Equal(new byte[] { 9, 8, 7 }, read.Blob);
        }

        [Fact]
        public void PlainPayloadStaysUnwrappedAndTruncatedContainerIsRefused()
        {
            var plain = Encoding.UTF8.GetBytes("sgir");
            // Assert.Same requires the same array instance, not just equal bytes.
            Assert.Same(plain, SceneContainer.Pack(plain, false, null));
            Assert.Same(plain, SceneContainer.Unlock(plain));

            var locked = SceneContainer.Lock(plain);
            // The range [..10] keeps only the first ten bytes of the locked container.
            Assert.Throws<InvalidDataException>(() => SceneContainer.Unlock(locked[..10]));
        }
    }
}
