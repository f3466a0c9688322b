/*
 * Checks a remote version archive against the saved launcher version and, when they differ,
 * downloads and unpacks a new program archive. It then hands control to a batch file and quits.
 * Player.Start loads or creates the saved state and then calls AfterStart, which relies on
 * _player, and _player is only set in this class's Start. On the first start after an update,
 * AfterStart copies the running program's files into the saved initial path and relaunches from
 * there. Update keeps the progress label, the spinner and the version text in step with the shared
 * Player state every frame.
 */
using System.Collections;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Launcher : MonoBehaviour
{
    #region VARIABLE

    /// <summary>
    /// Shared saved state, taken from the Target object in Start and read or written by AfterStart,
    /// Update, ReadTextFile and DownloadAndUpdate.
    /// </summary>
    [Header("EXTRA")] private Player _player;

    #endregion

    public GameObject Target;

    #region LAUNCHER

    [Header("Launcher")] public string versionUrl = "URL_DEL_FILE_VERSIONE";
    public string downloadUrl = "URL_DEL_FILE_PROGRAMMA";
    public Slider progressBar;

    #region LOADING

    public Text Kb;
    public GameObject New_Version;
    public Transform Loading;
    /// <summary>
    /// Set once a download starts. Update then shows percentage text and spins the loading icon; it
    /// is never cleared because the process quits after the download.
    /// </summary>
    private bool Start_Loading;
    /// <summary>
    /// Last line of the downloaded version text file, stored into the player state when an update
    /// is applied.
    /// </summary>
    private string latestVersion;

    #endregion

    #endregion

    public Text Launcher_Version;

    #region LISTING GAMES

    public GameObject Button_Games;

    #endregion

    public GameObject Test;

    #region EXTRA LINK

    [Header("Extra Link")] public string Web_Site;
    public string News_1;
    public string News_2;
    public string Social_1;
    public string Social_2;
    public string Social_3;

    #endregion

    private void Start()
    {
        Screen.SetResolution(1920, 1080, false);
        _player = Target.GetComponent<Player>();
    }

    public void AfterStart()
    {
        // DownloadAndUpdate sets New_Launcher just before starting the batch file, so this branch
        // runs when the newly extracted program starts.
        if (_player.New_Launcher)
        {
            // Wipes the saved initial path, recreates it, and copies the top-level files of the
            // folder one level above the data folder into it. Directory.GetFiles without a search
            // option skips subfolders.
            Directory.Delete(_player.Initial_Path, true);
            Directory.CreateDirectory(_player.Initial_Path + "/RMLauncher");
            string[] files = Directory.GetFiles(Path.GetFullPath(Path.Combine(Application.dataPath, "../")));
            foreach (string file in files)
            {
                string destFile = Path.Combine(_player.Initial_Path, Path.GetFileName(file));
                File.Copy(file, destFile, true);
            }

            // Clearing the flag and saving before relaunching keeps the next start from repeating
            // the copy.
            _player.New_Launcher = false;
            _player.SavePlayer();
            System.Diagnostics.Process.Start(Path.Combine(_player.Initial_Path, "RMLauncher.bat"));
            Application.Quit();
        }
        else
        {
            // The folder left by an earlier DownloadAndUpdate is removed before checking again.
            var pathTemp = "C:/Users/Public/tempDownload";
            if (Directory.Exists(pathTemp))
                Directory.Delete(pathTemp, true);
            Test.SetActive(true);
            StartCoroutine(CheckVersion());
        }
    }

    private void Update()
    {
        Kb.text = Start_Loading ? "Download Patch : " + progressBar.value + " %" : "Current Version";
        if (Start_Loading)
            Loading.transform.rotation *= Quaternion.Euler(0, 0, -1f); //speed
        Launcher_Version.text = _player.Version_Launcher;
    }

    IEnumerator CheckVersion()
    {
        // The version file arrives as a zip in the data folder. On failure nothing follows, so
        // neither the update prompt nor the games button appears.
        UnityWebRequest versionRequest = new UnityWebRequest(versionUrl) {downloadHandler = new DownloadHandlerFile(Application.dataPath + "/LauncherVersion.zip")};
        yield return versionRequest.SendWebRequest();
        if (versionRequest.result == UnityWebRequest.Result.Success)
        {
            // The overwrite flag lets a zip left from an earlier check extract over existing files
            // without throwing.
            ZipFile.ExtractToDirectory(Application.dataPath + "/LauncherVersion.zip", Application.dataPath, true);
            ReadTextFile(Application.dataPath + "/VelraRix-main/LauncherVersion.txt");
        }
    }

    void ReadTextFile(string path)
    {
        // Reads every line and keeps only the last one as the latest version. An empty file leaves
        // latestVersion null.
        var reader = new StreamReader(path);
        while (!reader.EndOfStream) latestVersion = reader.ReadLine();

        reader.Close();
        // Plain string comparison, so any difference, e.g. "1.0" against "1.0.0", counts as a new
        // version.
        if (_player.Version_Launcher != latestVersion)
        {
            //Update Version
            New_Version.SetActive(true);
        }
        else
        {
            //Current Version
            Button_Games.SetActive(true);
        }
    }

    //Download Launcher
    public void StartDownload() 
    {
        // Turning on the spinner and the loading flag before the coroutine starts makes Update
        // switch to the download text on the next frame.
        Loading.gameObject.SetActive(true);
        Start_Loading = true;
        StartCoroutine(DownloadAndUpdate());
    }

    IEnumerator DownloadAndUpdate()
    {
        var Temp_Path = "C:/Users/Public/tempDownload";
        Directory.CreateDirectory(Temp_Path);
        UnityWebRequest downloadRequest = UnityWebRequest.Get(downloadUrl);
        var pathResult = Path.Combine(Temp_Path, "VelraRix-Test.zip");
        downloadRequest.downloadHandler = new DownloadHandlerFile(pathResult);
        // Not yielded here so the loop below can poll downloadProgress every frame.
        downloadRequest.SendWebRequest();

        while (!downloadRequest.isDone)
        {
            // downloadProgress runs from 0 to 1 and is copied as-is, so halfway through the label
            // in Update prints 0.5.
            progressBar.value = downloadRequest.downloadProgress;
            yield return null;
        }

        var extractPath1 = Temp_Path + "/VelraRix-Test";
        var extractPath2 = Temp_Path + "/VelraRix-Test/VelraRixProgram_Data";
        // The outer archive unpacks into the temp folder. Two nested zips, a library archive and
        // an assets archive, are then expanded in place inside the extracted folders.
        ZipFile.ExtractToDirectory(pathResult, Temp_Path);
        ZipFile.ExtractToDirectory(Path.Combine(extractPath1, "UnityDll.zip"), extractPath1);
        ZipFile.ExtractToDirectory(Path.Combine(extractPath2, "sharedassets0.assets.resS.zip"), extractPath2);
        yield return new WaitForSeconds(5);
        // Records the current program folder and sets New_Launcher. The freshly launched program's
        // AfterStart then copies its files over this folder.
        _player.Initial_Path = Path.GetFullPath(Path.Combine(Application.dataPath, "../"));
        _player.New_Launcher = true;
        _player.Version_Launcher = latestVersion;
        _player.SavePlayer();
        System.Diagnostics.Process.Start(extractPath1 + "/RMLauncher.bat");
        Application.Quit();
    }

    //TOOLS BUTTON
    public void WebSite() => Application.OpenURL(Web_Site);
    /// <summary>
    /// Like WebSite above, each of these button handlers opens one configured link string.
    /// </summary>
    public void News1() => Application.OpenURL(News_1);
    public void News2() => Application.OpenURL(News_2);
    public void Facebook() => Application.OpenURL(Social_1);
    public void Discord() => Application.OpenURL(Social_2);
    public void Youtube() => Application.OpenURL(Social_3);
}
