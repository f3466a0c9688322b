/*
 * A second launcher variant that checks the remote version, offers a download of the new program
 * and finishes the update after relaunch. Player calls AfterStart once state is loaded. If the
 * saved New_Launcher flag is set, AfterStart clears an old extraction and runs DownloadVersion,
 * which downloads into the RMLauncher folder and relaunches from there. Otherwise it removes
 * leftovers of an earlier temp download. In both cases it then checks the version.
 * DownloadNewVersion, fired separately, downloads into the temp folder, sets the flag and
 * relaunches with elevation.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using System.IO;
using System.IO.Compression;
using UnityEngine.Networking;
using UnityEngine.UI;

public class RMLauncher : MonoBehaviour
{
    #region VARIABLE

    [Header("Extra")] public GameObject Target;
    private Player _player;
    public GameObject Button_Games;

    #endregion

    #region LOADING

    public Transform Loading;
    /// <summary>
    /// Spinner flag read by Update, set once a new version download begins.
    /// </summary>
    private bool Start_Loading;

    #endregion

    #region

    /// <summary>
    /// Address of the zipped version text file.
    /// </summary>
    [Header("Launcher")] public string Download_Launch_Version;

    #endregion

    public Text Launcher_Version;
    /// <summary>
    /// Last line of the version file. DownloadNewLauncherVersion saves it as the new version, so it
    /// only holds a value once the version check has finished.
    /// </summary>
    private string latestVersion;
    public string Download_new_Launcher;
    public Slider Patcher;
    /// <summary>
    /// Request field reused by both download coroutines.
    /// </summary>
    private UnityWebRequest New_Download;
    public Text Kb;
    public GameObject New_Versione_Mex;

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
        Kb.text = "Current Version";
        Screen.SetResolution(1920, 1080, false);
        _player = Target.GetComponent<Player>();
    }

    public void AfterStart()
    {
        Launcher_Version.text = _player.Version_Launcher;
        if (_player.New_Launcher)
        {
            if (Directory.Exists(Application.dataPath + "/RMLauncher/VelraRix-Test"))
            {
                Directory.Delete(Application.dataPath + "/RMLauncher/VelraRix-Test", true);
            }

            StartCoroutine(DownloadVersion());
        }
        else if (Directory.Exists(Application.dataPath + "/temp"))
        {
            // File.Delete does not throw when the file is missing, so these deletions need no
            // existence check. The temp folder itself stays.
            File.Delete(Application.dataPath + "/temp/VelraRix-Test.zip");
            if (Directory.Exists(Application.dataPath + "/temp/VelraRix-Test"))
            {
                Directory.Delete(Application.dataPath + "/temp/VelraRix-Test", true);
            }

            if (File.Exists(Application.dataPath + "/RMLauncher/VelraRix-Test/VelraRix-Test.zip"))
            {
                File.Delete(Application.dataPath + "/RMLauncher/VelraRix-Test/VelraRix-Test.zip");
            }
        }

        // Runs in both branches, so after an update the version check runs alongside
        // DownloadVersion.
        StartCoroutine(DownloadLauncherVersion());
    }

    private void Update()
    {
        // Turns one degree per frame, not per second, so spin speed follows the frame rate.
        if (Start_Loading)
            Loading.transform.rotation *= Quaternion.Euler(0, 0, -1f); //speed
    }

    IEnumerator DownloadLauncherVersion()
    {
        UnityWebRequest versionRequest = new UnityWebRequest(Download_Launch_Version)
        {
            downloadHandler = new DownloadHandlerFile(Application.dataPath + "/LauncherVersion.zip")
        };
        yield return versionRequest.SendWebRequest();
        if (versionRequest.result == UnityWebRequest.Result.Success)
        {
            // No overwrite flag here. DeleteCheckVersion removes the text file and the zip
            // afterwards, so the next check does not collide with existing files.
            ZipFile.ExtractToDirectory(Application.dataPath + "/LauncherVersion.zip", Application.dataPath);
            ReadTextFile(Application.dataPath + "/VelraRix-main/LauncherVersion.txt");
        }
    }

    void ReadTextFile(string path)
    {
        StreamReader reader = new StreamReader(path);
        while (!reader.EndOfStream)
        {
            latestVersion = reader.ReadLine();
        }

        reader.Close();
        // Any string difference shows the new-version message. Otherwise the games button is
        // enabled.
        if (_player.Version_Launcher != latestVersion)
        {
            New_Versione_Mex.SetActive(true);
        }
        else
        {
            _player.Version_Launcher = latestVersion;
            Launcher_Version.text = _player.Version_Launcher;
            Button_Games.SetActive(true);
        }

        // Cleanup runs whichever branch was taken.
        StartCoroutine(DeleteCheckVersion());
    }

    IEnumerator DeleteCheckVersion()
    {
        yield return new WaitForSeconds(0.1f);
        File.Delete(Application.dataPath + "/VelraRix-main/LauncherVersion.txt");
        File.Delete(Application.dataPath + "/LauncherVersion.zip");
    }

    public void DownloadNewVersion()
    {
        StartCoroutine(DownloadNewLauncherVersion());
    }

    IEnumerator DownloadNewLauncherVersion()
    {
        Loading.gameObject.SetActive(true);
        Start_Loading = true;
        // File.Exists returns false for a directory path, so CreateDirectory runs every time. That
        // call does nothing when the folder already exists.
        if (!File.Exists(Application.dataPath + "/temp"))
        {
            Directory.CreateDirectory(Application.dataPath + "/temp");
        }

        New_Download = new UnityWebRequest(Download_new_Launcher)
        {
            downloadHandler = new DownloadHandlerFile(Application.dataPath +
                                                      "/temp/VelraRix-Test.zip")
        };
        yield return New_Download.SendWebRequest();
        if (New_Download.result == UnityWebRequest.Result.Success)
        {
            // Unpacks the outer archive into temp, then the library zip and the assets zip in
            // place inside it.
            ZipFile.ExtractToDirectory(Application.dataPath + "/temp/VelraRix-Test.zip",
                Application.dataPath + "/temp");
            ZipFile.ExtractToDirectory(
                Application.dataPath + "/temp/VelraRix-Test/UnityDll.zip",
                Application.dataPath + "/temp/VelraRix-Test");
            ZipFile.ExtractToDirectory(
                Application.dataPath + "/temp/VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS.zip",
                Application.dataPath + "/temp/VelraRix-Test/RMLauncher_Data");
            // Setting the flag before relaunching makes the started program take the
            // DownloadVersion path in AfterStart.
            _player.New_Launcher = true;
            _player.Version_Launcher = latestVersion;
            _player.SavePlayer();
            // Shell execution with the runas verb asks Windows to run the batch file elevated.
            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = Application.dataPath + "/temp/VelraRix-Test/RMLauncher.bat",
                Verb = "runas"
            };
            Process.Start(startInfo);
            yield return new WaitForSeconds(0.1f);
            Application.Quit();
        }
    }

    IEnumerator DownloadVersion()
    {
        Patcher.maxValue = 100f;
        // With the slider starting at 0, value equals i on the first pass, so the download starts
        // at once. If that download fails, value trails i by one afterwards, and the remaining 99
        // passes only raise the slider one step per second.
        for (int i = 0; i < Patcher.maxValue; i++)
        {
            if (Patcher.value != i)
            {
                Patcher.value += 1;
                yield return new WaitForSeconds(1f);
            }
            else
            {
                if (!Directory.Exists(Application.dataPath + "/RMLauncher"))
                {
                    Directory.CreateDirectory(Application.dataPath + "/RMLauncher");
                }

                New_Download = new UnityWebRequest(Download_new_Launcher)
                {
                    downloadHandler = new DownloadHandlerFile(Application.dataPath +
                                                              "/RMLauncher/VelraRix-Test.zip")
                };
                yield return New_Download.SendWebRequest();
                if (New_Download.result == UnityWebRequest.Result.Success)
                {
                    ZipFile.ExtractToDirectory(Application.dataPath + "/RMLauncher/VelraRix-Test.zip",
                        Application.dataPath + "/RMLauncher");
                    ZipFile.ExtractToDirectory(
                        Application.dataPath + "/RMLauncher/VelraRix-Test/UnityDll.zip",
                        Application.dataPath + "/RMLauncher/VelraRix-Test");
                    ZipFile.ExtractToDirectory(
                        Application.dataPath + "/RMLauncher/VelraRix-Test/VelraRixProgram_Data/sharedassets0.assets.resS.zip",
                        Application.dataPath + "/RMLauncher/VelraRix-Test/VelraRixProgram_Data");
                    // Clearing the flag sends the next start down the cleanup path instead of
                    // downloading again.
                    Kb.text = "Current Version";
                    _player.New_Launcher = false;
                    _player.SavePlayer();
                    var startInfo = new ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = Application.dataPath + "/RMLauncher/VelraRix-Test/RMLauncher.bat",
                        Verb = "runas"
                    };
                    Process.Start(startInfo);
                    yield return new WaitForSeconds(0.1f);
                    Application.Quit();
                }
            }
        }
    }

    //TOOLS BUTTON
    public void WebSite() => Application.OpenURL(Web_Site);
    public void News1() => Application.OpenURL(News_1);
    public void News2() => Application.OpenURL(News_2);
    public void Facebook() => Application.OpenURL(Social_1);
    public void Discord() => Application.OpenURL(Social_2);
    public void Youtube() => Application.OpenURL(Social_3);
}
