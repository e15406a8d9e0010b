// Stand-in for UnityEngine: not Unity's code. Only the members the plug-in calls, plus what the host (the example,
// the tests) needs to play the engine. The engine's messages (Awake, OnEnable, ...) are public here so that the host
// can call them as the engine would.
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    public class Object
    {
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // There are no scene loads here, so every object already lives for the whole run.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        public GameObject(string name) { this.name = name; }

        /// <summary>
        /// Creates the component, then sends it Awake and OnEnable, as the engine does.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T { name = name };
            foreach (var message in new[] { "Awake", "OnEnable" })
                typeof(T).GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(component, null);
            return component;
        }
    }

    public class MonoBehaviour : Object { }

    public record struct Color(float r, float g, float b);

    public class Material : Object
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out var value) ? value : default;
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>
        /// One stable id per property name.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public static class Application
    {
        /// <summary>
        /// A folder on this machine; the host picks it.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.GetTempPath();
        public static string version { get; set; } = "0.1.0";
    }
}
