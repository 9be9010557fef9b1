// Stand-in for the game engine's player loop and coroutines: the host (player, tests) runs frames in
// simulated time with EngineLoop; Start, Update, coroutines, scene loads, end of frame, then destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();

        public static void Reset()
        {
            foreach (var go in objects.ToList()) destroyNow(go);
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            SceneManager.scenes.Clear();
            SceneManager.pending.Clear();
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Camera.main.orthographicSize = 5f;
            Input.SetMouse(Vector3.zero, false);
        }

        public static void Frame()
        {
            // Each frame advances a fixed 1/frameRate of simulated time, not the measured time the
            // engine gives. At the default 30 frames a second, deltaTime is about 0.0333, and a
            // timeScale of 0.5 makes it about 0.0167.
            Time.unscaledDeltaTime = 1f / frameRate;
            Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            var behaviours = components.OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started && running(b))) {
                b.started = true;
                Messages.Send(b, "Start");
            }
            // Only Start and Update are sent; there is no LateUpdate or FixedUpdate, unlike the
            // engine.
            foreach (var b in behaviours.Where(b => b.started && running(b))) Messages.Send(b, "Update");
            foreach (var c in coroutines.ToList().Where(c => c.ready())) c.step();
            SceneManager.loadPending();
            foreach (var c in coroutines.ToList().Where(c => c.wait is WaitForEndOfFrame && !c.done)) c.step();
            foreach (var obj in destroyQueue.ToList()) {
                destroyQueue.Remove(obj);
                destroyNow(obj);
            }
            coroutines.RemoveAll(c => c.done);
        }

        public static void Run(float seconds)
        {
            for (var i = (int)Math.Round(seconds * frameRate); i > 0; i--) Frame();
        }

        public static void SendToAll(string message, params object[] args)
        {
            foreach (var b in components.OfType<MonoBehaviour>().Where(b => !b.destroyed && b.gameObject.activeInHierarchy).ToList()) {
                Messages.Send(b, message, args);
            }
        }

        // As a screen's background covers the screens below: only the last loaded scene's objects and those kept
        // across loads take a click or drag.
        public static bool Covered(Component c)
        {
            var root = c.transform.root.gameObject;
            return !root.keep && SceneManager.scenes.Count > 0 && root != SceneManager.scenes.Last().root;
        }

        /// <summary>
        /// An unset rate (-1, or any value below 1) means 30 frames a second here, where the engine
        /// uses the platform's default.
        /// </summary>
        static int frameRate { get { return Application.targetFrameRate > 0 ? Application.targetFrameRate : 30; } }

        static bool running(Behaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        // Destroys at once, with OnDestroy: a GameObject with its children, a component alone, or an asset.
        internal static void destroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            var component = obj as Component;
            if (go != null) {
                foreach (var c in go.components.ToList()) Messages.Send(c, "OnDestroy");
                foreach (var child in go.transform.children.ToList()) destroyNow(child.gameObject);
                go.transform.parentTo(null);
                go.components.ForEach(c => c.destroyed = true);
                components.RemoveAll(c => c.gameObject == go);
                objects.Remove(go);
            } else if (component != null && !(component is Transform)) {
                Messages.Send(component, "OnDestroy");
                component.gameObject.components.Remove(component);
                components.Remove(component);
            }
            obj.destroyed = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private int frame;
        private float until;
        internal object wait;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // Runs to the next yield; a coroutine whose object is destroyed stops.
        internal void step()
        {
            try {
                done = owner == null || !routine.MoveNext();
            } catch (Exception e) {
                Debug.LogException(e);
                done = true;
            }
            if (done) return;
            wait = routine.Current;
            frame = Time.frameCount;
            if (wait is IEnumerator) wait = owner.StartCoroutine((IEnumerator)wait);
            if (wait is WaitForSeconds) until = Time.time + ((WaitForSeconds)wait).seconds;
        }

        // Whether the coroutine resumes in this frame's coroutine step.
        internal bool ready()
        {
            // Only destruction ends a coroutine here; the engine also stops a behaviour's
            // coroutines when its object is deactivated.
            if (owner == null) done = true;
            if (done || frame == Time.frameCount || wait is WaitForEndOfFrame) return false;
            if (wait is WaitForSeconds) return Time.time >= until;
            if (wait is CustomYieldInstruction) return !((CustomYieldInstruction)wait).keepWaiting;
            if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
            if (wait is Coroutine) return ((Coroutine)wait).done;
            return true;
        }
    }
}
