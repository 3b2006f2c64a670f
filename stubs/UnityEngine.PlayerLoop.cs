// Stand-in for Unity's player loop: Time, the lifecycle messages (Awake, OnEnable, Start,
// FixedUpdate, Update, OnDisable, OnTriggerEnter/Exit), coroutines, Awaitable, the main-thread
// SynchronizationContext, SceneManager, and the printing of what a player sees and hears as
// "[time] text". Not Unity's code: written from what the game's scripts call, plus what the host
// needs (register a scene, run frames, reset between tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// deltaTime here is always the fixed 0.02 s step times timeScale. In Unity it is the measured
    /// length of the last frame. fixedDeltaTime is a constant 0.02 s that cannot be set, unlike
    /// Unity, where it can be assigned.
    /// </summary>
    public static class Time
    {
        internal static double scaled, unscaled, fixedTime;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => PlayerLoop.Step * timeScale;
        public static float fixedDeltaTime => PlayerLoop.Step;
        public static float time => (float)scaled;
        public static float unscaledTime => (float)unscaled;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal double until;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// Has no members here. Unity's AsyncOperation reports isDone and progress and raises
    /// completed.
    /// </summary>
    public class AsyncOperation { }

    /// <summary>Completes once the given seconds of scaled time have passed.</summary>
    public class Awaitable
    {
        double _until;
        public static Awaitable WaitForSecondsAsync(float seconds) => new Awaitable { _until = Time.scaled + seconds };
        public Awaiter GetAwaiter() => new Awaiter(_until);

        public readonly struct Awaiter : INotifyCompletion
        {
            readonly double _until;
            internal Awaiter(double until) => _until = until;
            public bool IsCompleted => false;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => PlayerLoop.Schedule(_until, continuation);
        }
    }

    /// <summary>
    /// Runs the frames: 50 a second; in each, a pending scene load, Awake/OnEnable and Start, input,
    /// FixedUpdate with triggers, Update, coroutines, then async continuations.
    /// </summary>
    public static class PlayerLoop
    {
        public const float Step = 0.02f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool loading;
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string activeScene, pendingScene;
        static int s_Frame;
        static readonly List<(int frame, double until, Action run)> s_Waiting = new List<(int, double, Action)>();
        static readonly Queue<Action> s_Posted = new Queue<Action>();
        static readonly HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();
        static readonly LoopContext s_Context = new LoopContext();

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => s_Posted.Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
        }

        internal static void Print(string text) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0:0.00}] {1}", Time.unscaled, text));

        internal static IEnumerable<T> Live<T>() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();

        static Behaviour[] Behaviours() => objects.SelectMany(o => o.components).OfType<Behaviour>().ToArray();
        static bool Running(Behaviour b) => !b.destroyed && b.started && b.enabled && b.gameObject.activeInHierarchy;

        internal static void Send(Object target, string method, params object[] args)
        {
            var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Schedule(double until, Action run) => s_Waiting.Add((s_Frame, until, run));

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { coroutines.Remove(c); return; }
            }
            catch (Exception e) { coroutines.Remove(c); Debug.LogException(e); return; }
            c.frame = s_Frame + 1;
            // In this stub, any yielded value other than WaitForSeconds resumes the coroutine on
            // the next frame, including a nested IEnumerator. Unity runs a yielded IEnumerator as
            // a nested coroutine and honours its other yield instructions.
            c.until = c.routine.Current is WaitForSeconds w ? Time.scaled + w.seconds : 0;
        }

        /// <summary>Runs the frames that fit into the given seconds.</summary>
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Step); i > 0; i--) Frame();
        }

        public static void Frame()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try
            {
                if (pendingScene != null) LoadPending();
                foreach (var b in Behaviours().Where(b => !b.awoken && b.gameObject.activeInHierarchy))
                {
                    Send(b, "Awake");
                    b.awoken = true;
                    if (b.enabled) Send(b, "OnEnable");
                }
                foreach (var b in Behaviours().Where(b => b.awoken && !b.started && b.enabled && b.gameObject.activeInHierarchy))
                {
                    b.started = true;
                    Send(b, "Start");
                }

                InputSystem.Keyboard.ProcessEvents();

                for (; Time.fixedTime <= Time.scaled + 1e-6; Time.fixedTime += 0.02)
                {
                    foreach (var b in Behaviours().Where(Running)) Send(b, "FixedUpdate");
                    Triggers();
                }

                foreach (var b in Behaviours().Where(Running)) Send(b, "Update");

                foreach (var c in coroutines.ToArray())
                    if (c.owner.destroyed) coroutines.Remove(c);
                    else if (coroutines.Contains(c) && s_Frame >= c.frame && Time.scaled + 1e-6 >= c.until) Advance(c);

                var due = new List<Action>();
                s_Waiting.RemoveAll(w =>
                {
                    var ready = w.frame < s_Frame && Time.scaled + 1e-6 >= w.until;
                    if (ready) due.Add(w.run);
                    return ready;
                });
                foreach (var run in due) Invoke(run);
                while (s_Posted.Count > 0) Invoke(s_Posted.Dequeue());

                Graphics.EndFrame();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            s_Frame++;
            Time.unscaled += 0.02;
            Time.scaled += 0.02 * Time.timeScale;
        }

        static void Invoke(Action run)
        {
            try { run(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Sends OnTriggerEnter and OnTriggerExit to the scripts on a trigger that a character controller enters or leaves.</summary>
        static void Triggers()
        {
            foreach (var body in Live<CharacterController>())
            foreach (var zone in Live<SphereCollider>().Where(z => z.isTrigger))
            {
                var inside = Vector3.Distance(body.transform.TransformPoint(body.center), zone.transform.TransformPoint(zone.center)) <= zone.radius;
                // Only character controllers against sphere triggers are checked here, by centre
                // distance against the unscaled radius, and only the zone's scripts receive the
                // messages. Unity overlaps the real collider shapes and also sends the messages to
                // the entering object.
                if (inside ? s_Touching.Add((body, zone)) : s_Touching.Remove((body, zone)))
                    foreach (var script in zone.gameObject.components.OfType<MonoBehaviour>().ToArray())
                        Send(script, inside ? "OnTriggerEnter" : "OnTriggerExit", body);
            }
        }

        static void Unload()
        {
            foreach (var b in Behaviours().Where(b => b.awoken && b.enabled && b.gameObject.activeInHierarchy)) Send(b, "OnDisable");
            foreach (var o in objects.ToArray()) o.Destroy();
            coroutines.Clear();
            s_Touching.Clear();
        }

        static void LoadPending()
        {
            activeScene = pendingScene;
            pendingScene = null;
            Unload();
            Print($"{activeScene} loaded");
            loading = true;
            try { scenes[activeScene](); }
            finally { loading = false; }
        }

        /// <summary>Ends the running scene and clears time, waits and input, for a fresh start.</summary>
        public static void Reset()
        {
            Unload();
            activeScene = pendingScene = null;
            s_Waiting.Clear();
            s_Posted.Clear();
            s_Frame = 0;
            Time.scaled = Time.unscaled = Time.fixedTime = 0;
            Time.timeScale = 1;
            Random.s_Random = new System.Random(1);
            AudioListener.pause = false;
            InputSystem.Keyboard.Reset();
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
        /// <summary>Host: adds a scene to the build, as a builder that creates its objects.</summary>
        public static void Register(string name, Action build) => PlayerLoop.scenes[name] = build;

        /// <summary>Takes effect at the start of the next frame.</summary>
        public static void LoadScene(string sceneName)
        {
            if (PlayerLoop.scenes.ContainsKey(sceneName)) PlayerLoop.pendingScene = sceneName;
            else Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return new AsyncOperation();
        }

        public static Scene GetActiveScene() => new Scene { name = PlayerLoop.activeScene };
    }
}
