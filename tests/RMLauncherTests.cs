/*
 * Runs the RMLauncher screen in the program folder RM against the test server. The tests check
 * that a version check shows the right choice and removes its own files, and that a download
 * unpacks into temp. They also check that a start with New_Launcher set reinstalls, including into
 * a data folder that holds no install yet, and that leftover temp files are removed on start.
 */
using Xunit;

public class RMLauncherTests : SceneTest
{
    /// <summary>
    /// The data folder Scene.Run derives for the launcher name RMLauncher and the program folder
    /// RM.
    /// </summary>
    private const string Data = "RM/RMLauncher_Data";

    [Fact]
    public void VersionCheckShowsTheChoiceAndDeletesItsFiles()
    {
        Save("1.0");
        Publish("2.0");

        var output = Run("RMLauncher", "RM");

        Assert.Contains("Launcher_Version: \"1.0\"", output);
        Assert.Contains("New_Versione_Mex: shown", output);
        // Publishing 1.0 replaces version.zip, so the second start finds the saved version and
        // must show the games.
        Publish("1.0");
        Assert.Contains("Button_Games: shown", Run("RMLauncher", "RM"));
        Assert.False(File.Exists(Data + "/VelraRix-main/LauncherVersion.txt"));
        Assert.False(File.Exists(Data + "/LauncherVersion.zip"));
    }

    [Fact]
    public void DownloadNewVersionUnpacksIntoTemp()
    {
        Save("1.0");
        Publish("2.0");

        var output = Run("RMLauncher", "RM", "DownloadNewVersion\nWebSite\n");

        Assert.True(File.Exists(Data + "/temp/VelraRix-Test.zip"));
        Assert.True(File.Exists(Data + "/temp/VelraRix-Test/UnityPlayer.dll"));
        Assert.True(File.Exists(Data + "/temp/VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS"));
        var save = SaveSystem.LoadPlayer();
        Assert.True(save.New_Launcher);
        Assert.Equal("2.0", save.Version_Launcher);
        // The exception is printed, not thrown, because Guard catches it; the run therefore goes
        // on and the WebSite press still prints OpenURL.
        Assert.Contains("System.ComponentModel.Win32Exception", output);
        Assert.Contains("OpenURL", output);
    }

    [Fact]
    public void NewLauncherStartReinstalls()
    {
        Save("2.0", true);
        Publish("2.0");
        Directory.CreateDirectory(Data + "/RMLauncher/VelraRix-Test");
        // A stale file that the reinstall has to remove.
        File.WriteAllText(Data + "/RMLauncher/VelraRix-Test/Old.dll", "");

        Run("RMLauncher", "RM");

        Assert.False(File.Exists(Data + "/RMLauncher/VelraRix-Test/Old.dll"));
        Assert.True(File.Exists(Data + "/RMLauncher/VelraRix-Test.zip"));
        Assert.True(File.Exists(Data + "/RMLauncher/VelraRix-Test/UnityPlayer.dll"));
        Assert.True(File.Exists(Data + "/RMLauncher/VelraRix-Test/VelraRixProgram_Data/sharedassets0.assets.resS"));
        Assert.False(SaveSystem.LoadPlayer().New_Launcher);
        // A new program's data folder, which holds no install yet
        Directory.Delete(Data, true);
        // The save lies outside Data and survives the delete, but the first run cleared
        // New_Launcher, so it is written again to force a second reinstall.
        Save("2.0", true);
        Run("RMLauncher", "RM");
        Assert.True(File.Exists(Data + "/RMLauncher/VelraRix-Test/UnityPlayer.dll"));
    }

    [Fact]
    public void StartDeletesLeftoverTemp()
    {
        Save("1.0");
        Publish("1.0");
        Directory.CreateDirectory(Data + "/temp/VelraRix-Test");
        // Leftovers as an earlier download would leave them in temp.
        File.WriteAllText(Data + "/temp/VelraRix-Test.zip", "");

        Run("RMLauncher", "RM");

        Assert.False(File.Exists(Data + "/temp/VelraRix-Test.zip"));
        Assert.False(Directory.Exists(Data + "/temp/VelraRix-Test"));
        // The temp folder alone, as a failed download leaves it
        Assert.Contains("Button_Games: shown", Run("RMLauncher", "RM"));
    }
}
