/*
 * Runs one launcher screen outside Unity, with standard input as its buttons. Run creates the
 * launcher's object from the launcher type name, gives each public GameObject or Component field a
 * new hidden object, and then applies the settings JSON on top. PlayerLoop drives Start, Update
 * and coroutines. Whenever no coroutine is waiting, the loop asks for the next input line and
 * calls the public parameterless method with that name. Running stops at end of input or on
 * Application.Quit.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

// The Unity scene's part for either launcher: creates the objects, fills the fields, runs the player
// loop and presses the buttons named on input.
public static class Scene
{
    public static void Main(string[] args) => Run(args[0], args[1], File.ReadAllText(args[2]), Console.In);

    public static void Run(string launcher, string programFolder, string settings, TextReader buttons)
    {
        Application.dataPath = Path.GetFullPath(Path.Combine(programFolder, launcher == "Launcher" ? "VelraRixProgram_Data" : "RMLauncher_Data"));
        Directory.CreateDirectory(Application.dataPath);
        var type = typeof(Player).Assembly.GetType(launcher, true);
        var target = new GameObject(launcher);
        var screen = target.AddComponent(type);
        target.AddComponent<Player>().Target = target;
        foreach (var field in type.GetFields())
        {
            if (field.Name == "Target")
                field.SetValue(screen, target);
            else if (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType))
            {
                var item = new GameObject(field.Name);
                // Because each object starts hidden, the stub prints "name: hidden" now and prints
                // "name: shown" only when a script later shows it, which is the line the tests
                // look for.
                item.SetActive(false);
                field.SetValue(screen, field.FieldType == typeof(GameObject) ? item : field.FieldType == typeof(Transform) ? item.transform : item.AddComponent(field.FieldType));
            }
        }

        JsonUtility.FromJsonOverwrite(settings, screen);
        PlayerLoop.Run(() =>
        {
            var button = buttons.ReadLine();
            if (button == null)
                return false;
            var method = type.GetMethod(button.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (method == null)
                Console.WriteLine("Unknown button: " + button);
            else
                method.Invoke(screen, BindingFlags.DoNotWrapExceptions, null, null, null);
            return true;
        });
    }
}
