// The stand-in engine's driver (frame loop, scene building, prefabs, input, quit), used by host/ and tests/ in the .NET build.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace StandIn
{
    public static class Engine
    {
        static readonly FrameContext s_Context = new FrameContext();
        static bool s_InFrame;

        public static Func<string, bool> SceneBuilder;
        public static bool QuitRequested { get; internal set; }
        public static IEnumerable<GameObject> AllObjects => Runtime.LiveObjects().ToList();

        public static void Reset()
        {
            EnsureContext();
            Runtime.Reset();
            Scheduler.Reset();
            s_Context.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Settings.Reset();
            Plugins.Reset();
            Debug.unityLogger.logEnabled = true;
            RenderTexture.active = null;
            QuitRequested = false;
        }

        // One frame: time, input, Start, posted continuations (async, web), Update, coroutines, end of frame (destroys, scene load).
        public static void Tick(float deltaTime)
        {
            EnsureContext();
            s_InFrame = true;
            Time.Advance(deltaTime);
            Input.NextFrame();
            Runtime.RunStarts();
            s_Context.RunPending();
            Runtime.RunUpdates();
            Scheduler.Resume(false);
            Scheduler.Resume(true);
            Runtime.EndOfFrame();
            s_InFrame = false;
            if (QuitRequested) Runtime.DestroyAll();
        }

        public static void RunFor(float seconds, float frame = 1f / 30f, bool realTime = true)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (float t = 0f; t < seconds - 1e-4f; t += frame)
            {
                Tick(frame);
                if (realTime) Pace(clock, t + frame);
            }
        }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds = 10f)
        {
            const float frame = 1f / 30f;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (float t = 0f; !done(); t += frame)
            {
                if (clock.Elapsed.TotalSeconds > timeoutSeconds) return false;
                Tick(frame);
                Pace(clock, t + frame);
            }
            return true;
        }

        static void Pace(System.Diagnostics.Stopwatch clock, float until)
        {
            var wait = TimeSpan.FromSeconds(until) - clock.Elapsed;
            if (wait > TimeSpan.Zero) Thread.Sleep(wait);
        }

        // While open, new components get no Awake/OnEnable; Dispose sends them (Awake to all, then OnEnable), in creation order.
        public static IDisposable BuildScene()
        {
            EnsureContext();
            Runtime.s_BuildDepth++;
            return new Scope();
        }

        sealed class Scope : IDisposable
        {
            bool m_Disposed;
            public void Dispose()
            {
                if (m_Disposed) return;
                m_Disposed = true;
                if (--Runtime.s_BuildDepth == 0) Runtime.FlushDeferred();
            }
        }

        // An asset object: no lifecycle, not found by Find*; Instantiate makes live clones of it.
        // Build its children with new GameObject(...) and SetParent to it before adding components.
        public static GameObject CreatePrefab(string name) => new GameObject(name) { m_IsAsset = true };

        public static void PressKey(KeyCode key) => Input.Press(key);
        public static void Touch(Vector2 position) => Input.Touch(position);

        public static void SendApplicationPause(bool paused)
        {
            if (paused) Runtime.Broadcast("OnApplicationFocus", false);
            Runtime.Broadcast("OnApplicationPause", paused);
            if (!paused) Runtime.Broadcast("OnApplicationFocus", true);
        }

        // OnApplicationQuit, then every object is disabled and destroyed (at the end of the frame when asked during one).
        internal static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            Runtime.Broadcast("OnApplicationQuit");
            if (!s_InFrame) Runtime.DestroyAll();
        }

        // Runs an action on the frame loop (next Tick); safe from any thread.
        public static void Post(Action action) => s_Context.Post(_ => action(), null);

        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        // Continuations of `await` on the frame loop run during Tick, as on Unity's main thread.
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;

            internal void RunPending()
            {
                for (int n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var item); n--)
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            internal void Clear() { while (m_Queue.TryDequeue(out _)) { } }
        }
    }
}
