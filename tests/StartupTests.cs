using System.IO;
using Xunit;

namespace Tests
{
    [Collection("Scene")]
    public class StartupTests
    {
        readonly SceneFixture Scene;

        public StartupTests(SceneFixture scene)
        {
            Scene = scene;
        }

        [Fact]
        public void StartCreatesTheSettingsFile()
        {
            Assert.True(File.Exists(Path.Combine(UnityEngine.Application.persistentDataPath, "config", "overlaySettings.json")));
        }
    }
}
