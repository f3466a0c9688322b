/*
 * Holds the launcher's saved state. It loads the state from the save file, or writes a fresh save
 * when the save folder is missing, and then starts whichever launcher component sits on Target.
 * SaveSystem copies these three public fields to and from PlayerData.
 */
using System.IO;
using UnityEngine;

public class Player : MonoBehaviour
{
    private Launcher _launcher;
    private RMLauncher _rmLauncher;
    public GameObject Target;
    public string Version_Launcher;
    public bool New_Launcher;
    public string Initial_Path;

    private void Start()
    {
        _launcher = Target.GetComponent<Launcher>();
        _rmLauncher = Target.GetComponent<RMLauncher>();
        string Path = "C:/Users/Public/rzz";
        // Whether the folder exists decides first run. CreateDirectory builds the folder and a
        // nested one, and the current inspector values are saved as defaults.
        if (!Directory.Exists(Path))
        {
            Directory.CreateDirectory(Path + "/rzz");
            SavePlayer();
        }
        else
        {
            LoadPlayer();
        }

        // Launcher is used when present; otherwise RMLauncher is expected on Target.
        if (_launcher != null)
            _launcher.AfterStart();
        else
            _rmLauncher.AfterStart();
    }

    public void SavePlayer()
    {
        SaveSystem.SavePlayer(this);
    }

    public void LoadPlayer()
    {
        PlayerData data = SaveSystem.LoadPlayer();
        Version_Launcher = data.Version_Launcher;
        New_Launcher = data.New_Launcher;
        Initial_Path = data.Initial_Path;
    }
}
