// Stand-in for DOTween (DG.Tweening): a scale tween that runs over the engine's frames, eased by a curve.
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public class Tweener
    {
        internal AnimationCurve Ease;

        public Tweener SetEase(AnimationCurve animCurve)
        {
            Ease = animCurve;
            return this;
        }
    }

    public static class ShortcutExtensions
    {
        private static TweenRunner _runner;

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            if (_runner == null)
            {
                _runner = new GameObject("[DOTween]").AddComponent<TweenRunner>();
                Object.DontDestroyOnLoad(_runner);
            }
            var tween = new Tweener();
            _runner.StartCoroutine(Scale(target, target.localScale, endValue, duration, tween));
            return tween;
        }

        private static IEnumerator Scale(Transform target, Vector3 start, Vector3 end, float duration, Tweener tween)
        {
            // A duration of zero or less skips the loop, so the scale never changes in this stub,
            // whereas DOTween sets the end value at once.
            for (float passed = 0f; passed < duration && target != null;)
            {
                yield return null;
                passed += Time.deltaTime;
                float t = Mathf.Clamp01(passed / duration);
                target.localScale = start + (end - start) * (tween.Ease?.Evaluate(t) ?? t);
            }
        }

        private class TweenRunner : MonoBehaviour
        {
        }
    }
}
