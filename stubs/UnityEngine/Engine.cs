// Stand-in for the Unity engine's own loop, scenes, application and immediate-mode GUI, driven by
// the host (the example program or the tests) in place of the real engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();
        internal static readonly StringBuilder Drawing = new StringBuilder();

        /// <summary>
        /// The text that GUI.Label drew in the last frame, a line per label: the stand-in of the screen.
        /// </summary>
        public static string DrawnText { get; private set; } = "";

        /// <summary>
        /// Start once for each live behaviour, then Update, then OnGUI, as the engine calls them.
        /// </summary>
        public static void RunFrame()
        {
            var behaviours = Behaviours();
            foreach (var behaviour in behaviours.Where(Started.Add))
            {
                Call(behaviour, "Start");
            }

            foreach (var behaviour in behaviours)
            {
                Call(behaviour, "Update");
            }

            Drawing.Clear();
            foreach (var behaviour in behaviours)
            {
                Call(behaviour, "OnGUI");
            }

            DrawnText = Drawing.ToString();
        }

        /// <summary>
        /// Calls OnApplicationQuit on each live behaviour.
        /// </summary>
        public static void Quit()
        {
            foreach (var behaviour in Behaviours())
            {
                Call(behaviour, "OnApplicationQuit");
            }
        }

        private static List<MonoBehaviour> Behaviours()
        {
            lock (GameObject.All)
            {
                return GameObject.All.SelectMany(gameObject => gameObject.Components).ToList();
            }
        }

        /// <summary>
        /// Finds the message by name, private or not; an exception is reported and the frame goes on.
        /// </summary>
        private static void Call(MonoBehaviour behaviour, string message)
        {
            if (!behaviour.gameObject.activeSelf)
            {
                return;
            }

            try
            {
                behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine(ex.InnerException);
            }
        }
    }

    public static class Application
    {
        public static string productName = "";
        public static string version = "";
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text)
        {
            Engine.Drawing.AppendLine(text);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static Scene activeScene;

        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// Destroys the objects not kept by DontDestroyOnLoad, then tells the listeners.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            lock (GameObject.All)
            {
                foreach (var gameObject in GameObject.All.Where(gameObject => !gameObject.KeptOnLoad).ToList())
                {
                    gameObject.Destroy();
                }
            }

            var previous = activeScene;
            activeScene = new Scene { name = sceneName };
            activeSceneChanged?.Invoke(previous, activeScene);
        }
    }
}
