/*
 * Integration tests that copy a sample game project into a new temporary folder, run the build
 * driver on its input.json and check the Gradle project and data files it writes. The constructor
 * makes the copy. Input applies an optional change to the input file and returns its path for
 * BuildDriver.Program.Run. Gradle and Data turn relative names into the output paths the
 * assertions read. xUnit builds a new instance for every test, so each test works on its own copy
 * and may run the driver several times on it.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// The build driver works in the input file's folder, which is process-wide state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidPlayerBuildProgram.Tests
{
    /// <summary>Runs the player build program through the build driver on a copy of the sample game project.</summary>
    public class PlayerBuildActionTests
    {
        /// <summary>
        /// Each instance gets its own folder, and the random hex GUID keeps the copies made by
        /// different tests apart.
        /// </summary>
        readonly string m_Project = Path.Combine(Path.GetTempPath(), "apbp-" + Guid.NewGuid().ToString("N"));

        public PlayerBuildActionTests()
        {
            var sample = AppContext.BaseDirectory;
            // Climbs from the test binaries' folder to the first ancestor that holds Android.slnx,
            // so the tests must run from output below that solution root.
            while (!File.Exists(Path.Combine(sample, "Android.slnx")))
                sample = Path.GetDirectoryName(sample);
            sample = Path.Combine(sample, "stubs", "BuildDriver", "sample");
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(sample, file);
                // Leaves out the generated Library and Build content, so the driver starts with no
                // earlier outputs in the copy.
                if (relative.StartsWith("Library") || relative.StartsWith("Build"))
                    continue;
                var target = Path.Combine(m_Project, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// Rewrites input.json in place, so a change stays for later runs in the same test. With no
        /// change, the file is only reserialized.
        /// </summary>
        string Input(Action<JObject> change = null)
        {
            var path = Path.Combine(m_Project, "input.json");
            var input = JObject.Parse(File.ReadAllText(path));
            change?.Invoke(input);
            File.WriteAllText(path, input.ToString());
            return path;
        }

        /// <summary>
        /// The configuration is stored under its full type name as the key.
        /// </summary>
        static JObject Config(JObject input) => (JObject)input["AndroidPlayerBuildProgram.Data.AndroidPlayerBuildConfiguration"];
        string Gradle(string relative) => File.ReadAllText(Path.Combine(m_Project, "Library/Bee/artifacts/Android/Gradle", relative));
        string Data(string relative, string module = "unityLibrary") => Path.Combine(m_Project, "Build/GradleProject", module, "src/main/assets/bin/Data", relative);

        [Fact]
        public void GradleProjectFiles_GeneratedFromTheInput()
        {
            BuildDriver.Program.Run(Input(i => Config(i)["GradleProjectCreateInfo"]["MinSDKVersion"] = 26));

            Assert.Contains("minSdkVersion 26", Gradle("unityLibrary/build.gradle"));
            Assert.Contains("abiFilters \"armeabi-v7a\"", Gradle("unityLibrary/build.gradle"));
            Assert.Contains("applicationId \"com.example.sample\"", Gradle("launcher/build.gradle"));
            Assert.Contains("include ':UnityStreamingAssetsPack'", Gradle("settings.gradle"));
            Assert.Contains("sdk.dir=Sdk", Gradle("local.properties"));
        }

        [Fact]
        public void LargeDataFile_SplitIntoPartsOfOneMegabyte()
        {
            // 2 MiB plus 10 bytes is 2,097,162 bytes. Parts of 1,048,576 bytes give full split0
            // and split1 files, and split2 holds the remaining 10 bytes.
            File.WriteAllBytes(Path.Combine(m_Project, "Temp/StagingArea/Data/sharedassets1.assets"), new byte[2 * 1024 * 1024 + 10]);
            BuildDriver.Program.Run(Input());

            // The split parts are core assets, which the distribution sends to the data asset pack.
            Assert.Equal(1024 * 1024, new FileInfo(Data("sharedassets1.assets.split0", "UnityDataAssetPack")).Length);
            Assert.Equal(10, new FileInfo(Data("sharedassets1.assets.split2", "UnityDataAssetPack")).Length);
            // Neither the parts nor the original file stay in unityLibrary, but the unsplit level0
            // does.
            Assert.False(File.Exists(Data("sharedassets1.assets.split0")));
            Assert.False(File.Exists(Data("sharedassets1.assets")));
            Assert.True(File.Exists(Data("level0")));
        }

        [Fact]
        public void AssetPackDistribution_SendsStreamingAssetsToTheirPack()
        {
            BuildDriver.Program.Run(Input());

            var info = File.ReadAllText(Path.Combine(m_Project, "Library/Bee/artifacts/Android/AssetPacks/assets_info.json"));
            Assert.Contains("\"AssetType\": \"StreamingAsset\"", info);
            Assert.True(File.Exists(Path.Combine(m_Project, "Build/GradleProject/UnityStreamingAssetsPack/src/main/assets/readme.txt")));
            Assert.False(File.Exists(Path.Combine(m_Project, "Build/GradleProject/unityLibrary/src/main/assets/readme.txt")));
            Assert.Contains("install-time", File.ReadAllText(Path.Combine(m_Project, "Build/GradleProject/UnityStreamingAssetsPack/build.gradle")));
        }

        [Fact]
        public void AppGuid_KeptWhileTheDataStaysAndRenewedWhenItChanges()
        {
            var input = Input();
            BuildDriver.Program.Run(input);
            var first = File.ReadAllText(Data("unity_app_guid"));
            Assert.True(Guid.TryParse(first, out _));

            // A second run on unchanged data must reuse the stored GUID.
            BuildDriver.Program.Run(input);
            Assert.Equal(first, File.ReadAllText(Data("unity_app_guid")));

            // Appending text changes the content of level0, which must produce a new GUID.
            File.AppendAllText(Path.Combine(m_Project, "Temp/StagingArea/Data/level0"), "changed");
            BuildDriver.Program.Run(input);
            Assert.NotEqual(first, File.ReadAllText(Data("unity_app_guid")));
        }

        [Fact]
        public void InputTheProgramChecks_StopsItWithItsMessage()
        {
            // xUnit's Throws requires exactly Exception, not a subclass, so the program must throw
            // that base type when it refuses an empty AssetPacks array.
            var packs = Assert.Throws<Exception>(() => BuildDriver.Program.Run(Input(i =>
                Config(i)["GradleProjectCreateInfo"]["AssetPacks"] = new JArray())));
            Assert.StartsWith("Asset Packs should be set only from build program", packs.Message);

            var copy = Assert.Throws<Exception>(() => BuildDriver.Program.Run(Input(i =>
            {
                // Setting AssetPacks to null passes the first check, so the run reaches the copy
                // step with a source file that does not exist.
                Config(i)["GradleProjectCreateInfo"]["AssetPacks"] = null;
                Config(i)["GradleProjectCreateInfo"]["UserCopyData"] = JObject.Parse("{ 'FilesToCopy': [ { 'SourceFile': 'missing.txt', 'DestinationFile': 'a.txt' } ] }");
            })));
            Assert.StartsWith("Trying to copy file when the source file does not exist", copy.Message);
        }
    }
}
