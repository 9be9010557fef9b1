// Stand-in for the game engine's scene manager: no scene files; a scene loads blank, as one object named
// after it holding the component of the class of that name, whose serialized fields get blank content.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal GameObject root;
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static readonly List<Scene> scenes = new List<Scene>();
        internal static readonly List<Tuple<string, LoadSceneMode, AsyncOperation>> pending = new List<Tuple<string, LoadSceneMode, AsyncOperation>>();

        public static int sceneCount { get { return scenes.Count; } }

        public static Scene GetSceneAt(int index) { return scenes[index]; }

        // The scene loads in the next frame's scene-load step.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation();
            pending.Add(Tuple.Create(sceneName, mode, operation));
            return operation;
        }

        public static bool UnloadScene(string sceneName)
        {
            var index = scenes.FindIndex(s => s.name == sceneName);
            if (index < 0) return false;
            EngineLoop.destroyNow(scenes[index].root);
            scenes.RemoveAt(index);
            return true;
        }

        // Loads each pending scene: its objects Awake, then the operation is done and what waits on it resumes;
        // the new objects Start in a later frame.
        internal static void loadPending()
        {
            foreach (var load in pending.ToList()) {
                pending.Remove(load);
                if (load.Item2 == LoadSceneMode.Single) {
                    foreach (var go in EngineLoop.objects.Where(o => o.transform.parent == null && !o.keep).ToList()) EngineLoop.destroyNow(go);
                    scenes.Clear();
                }
                var root = new GameObject(load.Item1) { blank = true };
                scenes.Add(new Scene { name = load.Item1, root = root });
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(load.Item1)).FirstOrDefault(t => t != null && t.IsSubclassOf(typeof(MonoBehaviour)));
                if (type == null) Debug.LogError("Scene '" + load.Item1 + "' has no class of that name.");
                else root.getComponent(type);
                load.Item3.isDone = true;
                foreach (var c in EngineLoop.coroutines.Where(c => c.wait == load.Item3 && !c.done).ToList()) c.step();
            }
        }
    }
}
