/*
 * Writes Player state as JSON to one fixed file, overwriting it on each call, and reads it back.
 * LoadPlayer returns null when the file is missing, and saving needs the folder that Player.Start
 * creates.
 */
using System.IO;
using UnityEngine;

public class SaveSystem
{
    public static void SavePlayer(Player player)
    {
        string _path = "C:/Users/Public/rzz/player.rzz";

        PlayerData data = new PlayerData(player);
        File.WriteAllText(_path, JsonUtility.ToJson(data));
    }

    public static PlayerData LoadPlayer()
    {
        string _path = "C:/Users/Public/rzz/player.rzz";
        if (File.Exists(_path))
        {
            PlayerData data = JsonUtility.FromJson<PlayerData>(File.ReadAllText(_path));
            return data;
        }
        else
        {
            return null;
        }
    }
}
