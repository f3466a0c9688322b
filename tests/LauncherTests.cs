/*
 * Runs the Launcher screen against the test server and checks the save file, the printed screen
 * and the files left behind. Covers four cases: first start with no save, a published version
 * equal to the saved one, no version at all, and an update run. In the update run, StartDownload
 * fetches and unpacks the build, and the unpacked copy then replaces the old program at the saved
 * Initial_Path.
 */
using Xunit;

public class LauncherTests : SceneTest
{
    /// <summary>
    /// The build's top folder unpacked under the fixed download folder; Unpack in the last test
    /// extracts the whole build into its parent and so gives this same tree.
    /// </summary>
    private const string Update = "C:/Users/Public/tempDownload/VelraRix-Test";

    [Fact]
    public void FirstStartWritesTheSaveAndOffersTheNewVersion()
    {
        Publish("2.0");

        var output = Run("Launcher", "VelraRix");

        Assert.True(File.Exists(SavePath));
        Assert.Contains("New_Version: shown", output);
    }

    [Fact]
    public void SameVersionShowsTheGamesOnEveryStart()
    {
        Save("1.0");
        Publish("1.0");

        Assert.Contains("Button_Games: shown", Run("Launcher", "VelraRix"));
        // The second start reads the save the first start left behind and must still show the
        // games.
        Assert.Contains("Button_Games: shown", Run("Launcher", "VelraRix"));
    }

    [Fact]
    public void UnpublishedVersionShowsNeitherChoice()
    {
        // Nothing is published, so the server answers 404 and no exception may be printed.
        var output = Run("Launcher", "VelraRix");

        Assert.DoesNotContain("New_Version: shown", output);
        Assert.DoesNotContain("Button_Games: shown", output);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void StartDownloadUnpacksTheUpdateAndStartsIt()
    {
        Save("1.0");
        Publish("2.0");

        // WebSite is read only once no coroutine waits, that is after the download finished; the
        // asserts expect it to open nothing here.
        var output = Run("Launcher", "VelraRix", "StartDownload\nWebSite\n");

        Assert.Contains("Kb: \"Download Patch : ", output);
        Assert.True(File.Exists(Update + "/UnityPlayer.dll"));
        Assert.True(File.Exists(Update + "/VelraRixProgram_Data/sharedassets0.assets.resS"));
        var save = SaveSystem.LoadPlayer();
        Assert.True(save.New_Launcher);
        Assert.Equal(Path.GetFullPath("VelraRix") + "/", save.Initial_Path);
        Assert.Equal("2.0", save.Version_Launcher);
        Assert.True(Started(Update + "/RMLauncher.bat"));
        Assert.DoesNotContain("OpenURL", output);
    }

    [Fact]
    public void InstallStartReplacesTheOldProgram()
    {
        Directory.CreateDirectory("VelraRix");
        File.WriteAllText("VelraRix/Old.dll", "");
        Unpack("C:/Users/Public/tempDownload");
        // Marks a new launcher as waiting and points Initial_Path at the old program folder, with
        // the trailing slash the download step writes.
        Save("2.0", true, Path.GetFullPath("VelraRix") + "/");

        var output = Run("Launcher", Update, "WebSite\n");

        Assert.False(File.Exists("VelraRix/Old.dll"));
        Assert.True(File.Exists("VelraRix/UnityDll.zip"));
        var save = SaveSystem.LoadPlayer();
        Assert.False(save.New_Launcher);
        Assert.Equal("2.0", save.Version_Launcher);
        Assert.True(Started("VelraRix/RMLauncher.bat"));
        Assert.DoesNotContain("OpenURL", output);
    }
}
