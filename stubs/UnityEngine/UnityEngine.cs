// Stand-in for Unity's UnityEngine (Unity is the host and is not rebuilt here): only what the
// scripts and the scene in example/ call. PlayerLoop does the Unity player's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        private readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                PlayerLoop.behaviours.Add(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Only records the flag and prints the change. Unity also calls OnEnable and OnDisable,
        /// which this stub never does.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            activeSelf = value;
            Console.WriteLine(name + ": " + (value ? "shown" : "hidden"));
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Quaternion rotation { get; set; } = Quaternion.identity;
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Returns nothing here, and the routine keeps running after SetActive(false). Unity
        /// returns a Coroutine and stops a disabled object's coroutines.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Step(routine);
    }

    public struct Quaternion
    {
        private System.Numerics.Quaternion value;

        public static Quaternion identity => new Quaternion {value = System.Numerics.Quaternion.Identity};

        // Unity turns z degrees around z, then x around x, then y around y: yaw, pitch, roll.
        public static Quaternion Euler(float x, float y, float z) => new Quaternion
        {
            value = System.Numerics.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180f, x * MathF.PI / 180f, z * MathF.PI / 180f)
        };

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs) => new Quaternion {value = lhs.value * rhs.value};
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation : YieldInstruction
    {
        private readonly Func<bool> done;

        internal AsyncOperation(Func<bool> done) => this.done = done;

        public bool isDone => done();
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which changes the player's resolution.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
        }
    }

    public static class Application
    {
        internal static bool quitting;

        /// <summary>
        /// Settable here so the scene can point it at a folder; Unity's dataPath is read-only.
        /// </summary>
        public static string dataPath { get; set; }

        /// <summary>
        /// Only raises the flag that ends PlayerLoop.Run, which then clears it again; Unity closes
        /// the player.
        /// </summary>
        public static void Quit() => quitting = true;

        /// <summary>
        /// Prints the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Only public instance fields are written here; Unity also writes private fields marked
        /// SerializeField.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(
            obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).ToDictionary(f => f.Name, f => f.GetValue(obj)));

        public static T FromJson<T>(string json)
        {
            var obj = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            foreach (var property in JsonDocument.Parse(json).RootElement.EnumerateObject())
            {
                var field = objectToOverwrite.GetType().GetField(property.Name, BindingFlags.Public | BindingFlags.Instance);
                field?.SetValue(objectToOverwrite, property.Value.Deserialize(field.FieldType));
            }
        }
    }

    // The Unity player's loop for one scene: Start on each behaviour in the order it was added, then each
    // frame Update on the active ones and the coroutines, until Application.Quit(), or until no coroutine
    // is running and whenIdle (the scene's input) answers false.
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<(IEnumerator routine, Func<bool> ready)> coroutines = new List<(IEnumerator, Func<bool>)>();

        public static void Run(Func<bool> whenIdle)
        {
            try
            {
                for (var started = 0; !Application.quitting; )
                {
                    while (started < behaviours.Count)
                        Call(behaviours[started++], "Start");
                    foreach (var behaviour in behaviours.ToArray())
                        if (behaviour.gameObject.activeSelf)
                            Call(behaviour, "Update");
                    foreach (var coroutine in coroutines.ToArray())
                        if (coroutine.ready())
                        {
                            coroutines.Remove(coroutine);
                            Step(coroutine.routine);
                        }

                    if (Application.quitting)
                        break;
                    var more = true;
                    if (coroutines.Count > 0)
                        Thread.Sleep(10);
                    else
                        Guard(() => more = whenIdle());
                    if (!more)
                        break;
                }
            }
            finally
            {
                behaviours.Clear();
                coroutines.Clear();
                Application.quitting = false;
            }
        }

        internal static void Step(IEnumerator routine) => Guard(() =>
        {
            if (!routine.MoveNext())
                return;
            // Waits in real time, whereas Unity's WaitForSeconds counts scaled game time.
            var until = DateTime.UtcNow.AddSeconds((routine.Current as WaitForSeconds)?.seconds ?? 0);
            var operation = routine.Current as AsyncOperation;
            coroutines.Add((routine, () => DateTime.UtcNow >= until && (operation == null || operation.isDone)));
        });

        private static void Call(MonoBehaviour behaviour, string message) => Guard(() => behaviour.GetType()
            .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
            ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null));

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.GetType().FullName + ": " + e.Message);
            }
        }
    }
}
