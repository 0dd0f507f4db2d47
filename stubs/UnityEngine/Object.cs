// Stand-in for the Unity engine's UnityEngine.Object, GameObject and MonoBehaviour: only what the
// component calls. The engine side (frames, scenes, quit) is in Engine.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// An object kept here survives scene loads; the others are destroyed by LoadScene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (target is GameObject gameObject)
            {
                gameObject.KeptOnLoad = true;
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.Destroy();
            }
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Live objects; the socket thread may create one while the main thread runs a frame.
        /// </summary>
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<MonoBehaviour> Components = new List<MonoBehaviour>();
        internal bool KeptOnLoad;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            foreach (var component in components)
            {
                var behaviour = (MonoBehaviour)Activator.CreateInstance(component);
                behaviour.gameObject = this;
                Components.Add(behaviour);
            }

            lock (All)
            {
                All.Add(this);
            }

            activeSelf = true;
        }

        public string name;
        public bool activeSelf { get; private set; }
        public bool activeInHierarchy => activeSelf;

        internal void Destroy()
        {
            activeSelf = false;
            lock (All)
            {
                All.Remove(this);
            }
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }
    }
}
