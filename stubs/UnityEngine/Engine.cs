// Stand-in for the rest of the Unity engine the scripts call (Debug, Application, WaitForSeconds,
// the attributes, SceneManager) and for its frame loop, which runs the scripts' message methods
// the way Unity does. EngineLoop is not Unity's: it is how the host drives the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeFieldAttribute : Attribute { }

    public static class EngineLoop
    {
        class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public int yieldedInFrame;
            public float resumeAt;
        }

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static int frameCount;

        /// <summary>Runs one frame: Start where due, FixedUpdate, Update, coroutines, OnDrawGizmos.</summary>
        public static void Frame()
        {
            Application.isPlaying = true;
            frameCount++;
            Time.time = (float)(frameCount * (double)Time.fixedDeltaTime);

            foreach (var behaviour in Live().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var body in GameObject.all.SelectMany(o => o.components).OfType<Rigidbody>())
                body.forces.Clear();
            foreach (var behaviour in Live()) Send(behaviour, "FixedUpdate");
            foreach (var behaviour in Live()) Send(behaviour, "Update");
            foreach (var coroutine in coroutines.ToArray())
            {
                // yield null resumes in a later frame; WaitForSeconds once that much time has passed.
                if (coroutine.yieldedInFrame < frameCount && Time.time + 1e-5f >= coroutine.resumeAt
                    && coroutine.owner.gameObject.activeSelf)
                    Resume(coroutine);
            }
            Gizmos.drawn.Clear();
            foreach (var behaviour in Live()) Send(behaviour, "OnDrawGizmos");
            Input.EndFrame();
        }

        /// <summary>Unloads the scene: every object and coroutine is gone.</summary>
        public static void Unload()
        {
            GameObject.all.Clear();
            coroutines.Clear();
        }

        /// <summary>Back to a fresh start: no scene, time 0, no input, the cursor free.</summary>
        public static void Reset()
        {
            Unload();
            frameCount = 0;
            Time.time = 0;
            Input.Reset();
            Cursor.lockState = CursorLockMode.None;
            Gizmos.drawn.Clear();
            Application.isPlaying = false;
            SceneManagement.SceneManager.Reset();
        }

        internal static void Awaken(MonoBehaviour behaviour)
        {
            if (behaviour.awoken) return;
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Resume(coroutine);
        }

        static void Resume(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
            {
                coroutines.Remove(coroutine);
                return;
            }
            coroutine.yieldedInFrame = frameCount;
            coroutine.resumeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        static List<MonoBehaviour> Live() => GameObject.all.Where(o => o.activeSelf)
            .SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

        // Message methods are found by name, private or not, as Unity finds them.
        static void Send(MonoBehaviour behaviour, string message)
        {
            var method = behaviour.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static string activeSceneName = "";

        /// <summary>How many loads the scripts have asked for; the host does the loading.</summary>
        public static int loadCount { get; private set; }

        public static Scene GetActiveScene() => new Scene { name = activeSceneName };

        public static void LoadScene(string sceneName)
        {
            activeSceneName = sceneName;
            loadCount++;
        }

        // The host's side: the scene it has built.
        public static void SetActiveScene(string sceneName) => activeSceneName = sceneName;

        internal static void Reset()
        {
            activeSceneName = "";
            loadCount = 0;
        }
    }
}
