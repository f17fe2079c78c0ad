// Stands in for the Unity engine (not Unity itself): scenes are built by code registered under their name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static string _active;
        private static string _pending;

        /// <summary>Registers the code that builds a scene's objects, in place of a scene file.</summary>
        public static void AddScene(string name, Action build) => _builders[name] = build;

        public static Scene GetActiveScene() => new Scene { name = _active };

        /// <summary>The scene is built at the end of the frame: every object is destroyed first.</summary>
        public static void LoadScene(string name)
        {
            if (!_builders.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered");
            _pending = name;
        }

        internal static void LoadPending()
        {
            if (_pending == null) return;
            _active = _pending;
            _pending = null;
            EngineLoop.Load(_builders[_active]);
        }
    }
}
