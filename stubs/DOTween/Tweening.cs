// Replacement for DOTween (DG.Tweening): DOScale on a Transform, DOFade on a CanvasGroup, SetEase,
// SetLoops (Restart and Yoyo, -1 endless), Kill, Pause and Play. A driver MonoBehaviour moves the values
// each frame, as DOTween's own does. Not DOTween's code; written from the scripts' calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InSine, OutSine, InOutSine }
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        /// <summary>
        /// Tweens start with a linear ease here, unlike DOTween, whose default ease is OutQuad.
        /// </summary>
        internal Ease ease = Ease.Linear;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal bool playing = true, killed;
        internal float elapsed;
        internal float duration;

        /// <summary>
        /// Kill takes no argument here, unlike DOTween's Kill(bool complete = false), so a tween
        /// cannot be completed on kill.
        /// </summary>
        public void Kill() => killed = true;
        public void Pause() => playing = false;
        public void Play() => playing = true;

        internal abstract bool TargetAlive { get; }
        internal abstract void Apply(float t);

        internal void Advance(float dt)
        {
            if (!playing) return;
            elapsed += dt;
            int cycle = duration > 0 ? (int)(elapsed / duration) : int.MaxValue;
            bool finished = loops >= 0 && cycle >= Math.Max(loops, 1);
            float t = finished ? 1f : duration > 0 ? (elapsed - cycle * duration) / duration : 1f;
            if (finished) cycle = Math.Max(loops, 1) - 1;
            if (loopType == LoopType.Yoyo && cycle % 2 == 1) t = 1f - t;
            Apply(Eval(t));
            if (finished) killed = true;
        }

        float Eval(float t) => ease switch
        {
            Ease.InSine => 1f - (float)Math.Cos(t * Math.PI / 2),
            Ease.OutSine => (float)Math.Sin(t * Math.PI / 2),
            Ease.InOutSine => -((float)Math.Cos(Math.PI * t) - 1f) / 2f,
            _ => t
        };
    }

    public sealed class Tweener : Tween
    {
        readonly UnityEngine.Object _target;
        readonly Action<float> _setter;

        internal Tweener(UnityEngine.Object target, float duration, Action<float> setter)
        {
            _target = target;
            this.duration = duration;
            _setter = setter;
            DOTweenDriver.Add(this);
        }

        internal override bool TargetAlive => _target != null;
        internal override void Apply(float t) => _setter(t);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var start = target.localScale;
            return new Tweener(target, duration, t => target.localScale = start + (endValue - start) * t);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float start = target.alpha;
            return new Tweener(target, duration, t => target.alpha = start + (endValue - start) * t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }
    }

    /// <summary>Moves every live tween once per frame, in Update.</summary>
    public sealed class DOTweenDriver : MonoBehaviour
    {
        static DOTweenDriver _instance;
        readonly List<Tween> _tweens = new List<Tween>();

        internal static void Add(Tween tween)
        {
            if (_instance == null)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<DOTweenDriver>();
            }
            _instance._tweens.Add(tween);
        }

        void Update()
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (!tween.killed && tween.TargetAlive) tween.Advance(Time.deltaTime);
                if (tween.killed || !tween.TargetAlive) _tweens.Remove(tween);
            }
        }
    }
}
