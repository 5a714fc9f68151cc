// Stand-in for DOTween (core, transform shortcuts and the UI module's Image/RawImage/RectTransform tweens), for the .NET build.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions { }
    public struct FloatOptions : IPlugOptions { }
    public struct VectorOptions : IPlugOptions { }
    public struct ColorOptions : IPlugOptions { }
    public struct QuaternionOptions : IPlugOptions { public RotateMode rotateMode; }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // T1 is the tweened property's type, T2 the type the tween interpolates in (e.g. Quaternion via Euler Vector3).
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        public T2 startValue, endValue, changeValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        internal Func<T1, T2> m_Read;
        internal Func<T2, T2, T2> m_Change;
        internal Func<T2, T2, float, T1> m_Eval;

        internal override void Startup()
        {
            startValue = m_Read(getter());
            changeValue = m_Change(startValue, endValue);
        }

        internal override void Goto(float loopTime, int loop)
        {
            float frac = m_Duration > 0f ? Mathf.Clamp01(loopTime / m_Duration) : 1f, k;
            if (m_LoopType == LoopType.Yoyo && loop % 2 == 1) k = Easing.Evaluate(m_Ease, 1f - frac);
            else if (m_LoopType == LoopType.Incremental) k = loop + Easing.Evaluate(m_Ease, frac);
            else k = Easing.Evaluate(m_Ease, frac);
            setter(m_Eval(startValue, changeValue, k));
        }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class ABSSequentiable { }

    public abstract class Tween : ABSSequentiable
    {
        public TweenCallback onComplete, onUpdate, onKill;
        public object target;
        internal float m_Duration, m_Delay, m_Position;
        internal int m_Loops = 1;
        internal LoopType m_LoopType;
        internal Ease m_Ease = Ease.OutQuad;
        internal bool m_Started, m_Complete, m_Killed;
        internal Sequence m_Parent;

        internal float FullDuration => m_Loops < 0 ? float.PositiveInfinity : m_Delay + m_Duration * Math.Max(1, m_Loops);

        internal virtual void Startup() { }
        internal abstract void Goto(float loopTime, int loop);

        // One frame on the runner; false once the tween is done, killed or owned by a sequence.
        internal bool Step(float dt)
        {
            if (m_Parent != null || m_Killed || m_Complete) return false;
            if (target is UnityEngine.Object o && !o) { Kill(); return false; }
            try { GotoPosition(m_Position + dt); }
            catch (Exception e)
            {
                Debug.LogWarning($"DOTween: a tween's target or callback failed and the tween was killed: {e.GetBaseException().Message}");
                Kill();
            }
            return !m_Killed && !m_Complete;
        }

        internal void GotoPosition(float position)
        {
            if (m_Complete || m_Killed) return;
            m_Position = position;
            float t = position - m_Delay;
            if (t < 0f) return;
            if (!m_Started) { m_Started = true; Startup(); }
            int loops = m_Loops == 0 ? 1 : m_Loops;
            if (m_Duration <= 0f || (loops > 0 && t >= m_Duration * loops))
            {
                Goto(m_Duration, Math.Max(0, loops - 1));
                m_Complete = true;
                onUpdate?.Invoke();
                onComplete?.Invoke();
                Kill();
                return;
            }
            int loop = (int)(t / m_Duration);
            Goto(t - loop * m_Duration, loop);
            onUpdate?.Invoke();
        }

        internal void Kill(bool complete = false)
        {
            if (m_Killed) return;
            if (complete && !m_Complete && !float.IsInfinity(FullDuration)) GotoPosition(FullDuration);
            if (m_Killed) return;
            m_Killed = true;
            onKill?.Invoke();
        }
    }

    public abstract class Tweener : Tween { }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> m_Items = new List<(float, Tween)>();

        internal void Insert(float at, Tween t)
        {
            if (t == null) return;
            t.m_Parent = this;
            m_Items.Add((at, t));
            // A child with infinite loops gives the sequence an infinite duration here, so the
            // sequence never completes, whereas DOTween does not allow infinite loops on tweens
            // nested in a sequence.
            m_Duration = Math.Max(m_Duration, at + t.FullDuration);
        }

        internal override void Goto(float loopTime, int loop)
        {
            // This ignores loop and the sequence's ease, and each child only moves forward and
            // stays complete once it ends. A looping or yoyo sequence therefore does not replay
            // its children after the first pass, unlike DOTween, which rewinds them and eases the
            // whole timeline.
            foreach (var (at, tween) in m_Items.ToArray())
                if (loopTime >= at) tween.GotoPosition(loopTime - at);
        }
    }

    static class Easing
    {
        internal static float Evaluate(Ease ease, float t)
        {
            const float halfPi = Mathf.PI / 2f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * halfPi);
                case Ease.OutSine: return Mathf.Sin(t * halfPi);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                default: return t * (2f - t); // OutQuad, DOTween's default
            }
        }
    }

    public static class DOTween
    {
        internal static TweenerCore<T1, T2, TP> Make<T1, T2, TP>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            Func<T1, T2> read, Func<T2, T2, T2> change, Func<T2, T2, float, T1> eval) where TP : struct, IPlugOptions
        {
            var t = new TweenerCore<T1, T2, TP>
            {
                getter = getter, setter = setter, endValue = endValue, m_Duration = duration,
                m_Read = read, m_Change = change, m_Eval = eval
            };
            PluginRunner.Every(() => t.Step(Time.deltaTime));
            return t;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Make<float, float, FloatOptions>(getter, setter, endValue, duration, v => v, (s, e) => e - s, (s, c, k) => s + c * k);

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Make<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, v => v, (s, e) => e - s, (s, c, k) => s + c * k);

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Make<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, v => v, (s, e) => e - s, (s, c, k) => s + c * k);

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Make<Color, Color, ColorOptions>(getter, setter, endValue, duration, v => v, (s, e) => e - s, (s, c, k) => s + c * k);

        // Only the alpha channel moves; the setter keeps the property's current RGB.
        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) =>
            To(getter, x => { var c = getter(); c.a = x.a; setter(c); }, new Color(0f, 0f, 0f, endValue), duration);

        internal static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotate(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            // WorldAxisAdd and LocalAxisAdd only add endValue to the start Euler angles here, with
            // none of the world-axis or local-axis rotation that DOTween applies for those modes.
            var t = Make<Quaternion, Vector3, QuaternionOptions>(getter, setter, endValue, duration, q => q.eulerAngles,
                (s, e) => mode == RotateMode.Fast ? new Vector3(Delta(s.x, e.x), Delta(s.y, e.y), Delta(s.z, e.z))
                    : mode == RotateMode.FastBeyond360 ? e - s : e,
                (s, c, k) => Quaternion.Euler(s + c * k));
            t.plugOptions.rotateMode = mode;
            return t;
        }

        static float Delta(float from, float to) => ((to - from) % 360f + 540f) % 360f - 180f;

        public static Sequence Sequence()
        {
            var s = new Sequence();
            PluginRunner.Every(() => s.Step(Time.deltaTime));
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_Ease = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.m_Loops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.m_Loops = loops; t.m_LoopType = loopType; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) { s.Insert(s.m_Duration, t); return s; }
        /// <summary>
        /// The tween is returned unchanged, so it still sets the whole colour each frame rather
        /// than adding its change on top of other tweens on the same target, as a blendable tween
        /// does in DOTween.
        /// </summary>
        public static Tweener Blendable(this TweenerCore<Color, Color, ColorOptions> t) => t;
    }

    public static class TweenExtensions
    {
        public static float Duration(this Tween t, bool includeLoops = true) =>
            includeLoops ? (t.m_Loops < 0 ? float.PositiveInfinity : t.m_Duration * Math.Max(1, t.m_Loops)) : t.m_Duration;
        public static void Kill(this Tween t, bool complete = false) => t.Kill(complete);
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.Rotate(() => target.rotation, x => target.rotation = x, endValue, duration, mode).SetTarget(target);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.Rotate(() => target.localRotation, x => target.localRotation = x, endValue, duration, mode).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            DOTween.To(() => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration).SetTarget(target);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration) =>
            DOTween.To(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this RawImage target, float endValue, float duration) =>
            DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.To(() => target.sizeDelta, x => target.sizeDelta = snapping ? new Vector2(Mathf.Round(x.x), Mathf.Round(x.y)) : x, endValue, duration).SetTarget(target);
    }
}
