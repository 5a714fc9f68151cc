/*
 * Adds DOTween extension methods for SpriteRenderer that animate its color or alpha through getter
 * and setter lambdas on SpriteRenderer.color. Each one stores the renderer as the tween target so
 * target-based DOTween calls can find the tween. DOGradientColor chains one linear DOColor step
 * per gradient key into a Sequence, and DOBlendableColor adds per-frame changes to the color so
 * that several blendable tweens can add up.
 */
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTweenModuleSprite {

		#region Shortcuts

		/// <summary>Tweens a SpriteRenderer's color using the given gradient.
        /// Also stores the spriteRenderer as the tween's target so it can be used for filtered operations</summary>
        /// <param name="gradient">The gradient to use</param>
        /// <param name="duration">The duration of the tween</param>
		public static Sequence DOGradientColor(this SpriteRenderer target, Gradient gradient, float duration)
		{
			// One linear color tween per gradient key is appended, so the keys play in order.
			Sequence s = DOTween.Sequence();
			GradientColorKey[] colors = gradient.colorKeys;
			int len = colors.Length;
			for (int i = 0; i < len; ++i) {
				GradientColorKey c = colors[i];
				// A first key at time 0 needs no tween, so the color is set immediately.
				if (i == 0 && c.time <= 0) {
					// First color is at the start, so simply set it
					target.color = c.color;
					continue;
				}
				// Add tween
				float colorDuration = i == len - 1
					? duration - s.Duration(false) // Verifies that total duration is correct
					: duration * (i == 0 ? c.time : c.time - colors[i - 1].time);
				// Each step lasts for its key's share of the gradient time, and the last step
				// takes whatever time is left; for example, with keys at 0, 0.5 and 1 and a
				// duration of 2, the first key is set directly, the second step lasts 2 × 0.5 = 1,
				// and the last lasts 2 − 1 = 1.
				s.Append(target.DOColor(c.color, colorDuration).SetEase(Ease.Linear));
			}
			s.SetTarget(target);
			return s;
		}

		/// <summary>
        /// Tweens a SpriteRenderer's color to the given value.
        /// Also stores the SpriteRenderer as the tween's target so it can be used for filtered operations
        /// </summary>
        /// <param name="endValue">The end value to reach</param>
        /// <param name="duration">The duration of the tween</param>
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
		{
			// The getter reads the renderer's color when the tween starts, so the tween runs from
			// the current color to endValue.
			TweenerCore<Color, Color, ColorOptions> t = DOTween.To(() => target.color, x => target.color = x,endValue, duration);
			t.SetTarget(target);
			return t;
		}

		/// <summary>
        /// Tweens a SpriteRenderer's alpha color to the given value.
        /// Also stores the SpriteRenderer as the tween's target so it can be used for filtered operations
        /// </summary>
        /// <param name="endValue">The end value to reach</param>
        /// <param name="duration">The duration of the tween</param>
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration) {
			// ToAlpha tweens only the alpha channel and keeps the color's RGB values.
			TweenerCore<Color, Color, ColorOptions> t = DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration);
			t.SetTarget(target);
			return t;
		}

		/// <summary>
        /// Blends a SpriteRenderer's color towards the given end value, in a way that allows other DOBlendableColor tweens to work together on the same target,
        /// instead than fight each other as multiple DOColor would do.
        /// Also stores the SpriteRenderer as the tween's target so it can be used for filtered operations
        /// </summary>
        /// <param name="endValue">The end color to reach</param>
        /// <param name="duration">The duration of the tween</param>
        public static Tweener DOBlendableColor(this SpriteRenderer target, Color endValue, float duration)
		{
			// Turns the end value into an offset from the current color; for example, going from
			// (1,0,0,1) to (0,0,1,1) gives an offset of (-1,0,1,0).
			endValue = endValue - target.color;
			Color to = new Color(0,0,0,0);
			// Each update adds only the change since the previous step, so halfway through the
			// example the color has gained (-0.5,0,0.5,0), and other blendable tweens can add
			// their own changes on top.
			return DOTween.To(()=> to, x=> {
				Color diff = x - to;
				to = x;
				target.color += diff;
			}, endValue, duration).Blendable().SetTarget(target);
		}
		#endregion
	}
}
