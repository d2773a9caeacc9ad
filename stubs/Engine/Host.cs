// Part of the Unity stand-in: the host's side, which the start (player/) and the tests drive. It loads the levels
// that the start registers and runs the frames: Awake and Start, FixedUpdate and Update, then the coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        public const BindingFlags anyMethod = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static List<MonoBehaviour> pending_ = new List<MonoBehaviour>();
        private static List<MonoBehaviour> live_ = new List<MonoBehaviour>();
        private static List<Routine> routines_ = new List<Routine>();
        internal static int levelToLoad_ = -1;
        private static float time_;

        /// <summary>The builder of each level, for Application.LoadLevel; no Unity scene files are written.</summary>
        public static Dictionary<int, Action> levels = new Dictionary<int, Action>();
        /// <summary>Set by Application.Quit.</summary>
        public static bool quitting;

        public static GameObject[] roots { get { return GameObject.all_.Where(o => o.transform.parent == null).ToArray(); } }

        public static Component[] components(GameObject gameObject)
        {
            return gameObject.components_.ToArray();
        }

        /// <summary>Destroys the scene's objects, telling their scripts (OnDestroy), and builds the level.</summary>
        public static void load(int level)
        {
            message(live_.ToArray(), "OnDestroy");
            foreach (GameObject gameObject in GameObject.all_.ToArray())
            {
                Object.Destroy(gameObject);
            }
            pending_.Clear();
            live_.Clear();
            routines_.Clear();
            levelToLoad_ = -1;
            levels[level]();
        }

        /// <summary>Runs frames for that long, paced in real time at Application.targetFrameRate.</summary>
        public static void runFor(float seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (last < seconds && !quitting)
            {
                double wait = last + 1.0 / Application.targetFrameRate - clock.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                double now = clock.Elapsed.TotalSeconds;
                Time.deltaTime = (float)(now - last);
                last = now;
                frame();
            }
        }

        private static void frame()
        {
            live_.RemoveAll(c => c.gameObject.destroyed_);
            MonoBehaviour[] ready = pending_.Where(c => c.gameObject.activeInHierarchy).ToArray();
            pending_.RemoveAll(ready.Contains);
            message(ready, "Awake");
            message(ready, "Start");
            live_.AddRange(ready);
            MonoBehaviour[] active = live_.Where(c => c.enabled && c.gameObject.activeInHierarchy).ToArray();
            message(active, "FixedUpdate");
            message(active, "Update");

            time_ += Time.deltaTime;
            foreach (Routine routine in routines_.ToArray())
            {
                WWW www = routine.body.Current as WWW;
                bool waiting = (www != null && !www.isDone) || time_ < routine.resumeAt;
                if (routine.owner.gameObject.destroyed_ || (!waiting && !step(routine)))
                {
                    routines_.Remove(routine);
                }
            }

            Input.keyDown = KeyCode.None;
            if (levelToLoad_ >= 0)
            {
                load(levelToLoad_);
            }
        }

        private static void message(MonoBehaviour[] targets, string name)
        {
            foreach (MonoBehaviour target in targets)
            {
                MethodInfo method = target.GetType().GetMethod(name, anyMethod, null, Type.EmptyTypes, null);
                if (method != null && !target.gameObject.destroyed_)
                {
                    invoke(target, method, new object[0]);
                }
            }
        }

        /// <summary>Calls a method of a component as the engine does: an IEnumerator result runs as a coroutine and an
        /// exception is printed, not thrown.</summary>
        public static void invoke(Component target, MethodInfo method, object[] args)
        {
            try
            {
                IEnumerator routine = method.Invoke(target, args) as IEnumerator;
                if (routine != null)
                {
                    startCoroutine((MonoBehaviour)target, routine);
                }
            }
            catch (Exception e)
            {
                report(e is TargetInvocationException ? e.InnerException : e);
            }
        }

        /// <summary>Runs the coroutine up to its first yield, then once a frame.</summary>
        internal static void startCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            if (step(routine))
            {
                routines_.Add(routine);
            }
        }

        private static bool step(Routine routine)
        {
            try
            {
                if (!routine.body.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                report(e);
                return false;
            }
            WaitForSeconds wait = routine.body.Current as WaitForSeconds;
            routine.resumeAt = wait == null ? 0 : time_ + wait.seconds_;
            return true;
        }

        private static void report(Exception e)
        {
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resumeAt;
        }
    }
}
