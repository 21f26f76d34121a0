/*
 * Animates a float from its current value toward a target in a straight line over transitionTime
 * (0.25 s by default), one step per call to Update. Assigning Value starts a new animation; Set
 * jumps straight to the value.
 */
using System;
using Microsoft.Xna.Framework;

namespace PrineFen
{
	public class Transition
	{
		private float val;
		private float oldVal;
		private float targetVal;
		private float transitionProgress;

		public TimeSpan transitionTime;

		public float Value {
			get { return val; }
			// Starting again from the current val means a new target set mid-animation continues
			// from where the value is, with no jump.
			set { targetVal = value; oldVal = val; transitionProgress = 0.0f; }
		}

		public Transition(float value)
		{
			val = value;
			oldVal = val;
			targetVal = val;
			transitionProgress = 1.0f;

			transitionTime = TimeSpan.FromSeconds(0.25);
		}

		public void Update(GameTime gameTime)
		{
			if (transitionProgress == 1.0f)
				return;

			float time = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			// Progress grows by the elapsed share of transitionTime and is capped at 1; with 250
			// ms, a 16 ms frame adds 0.064, so about 16 frames finish it.
			transitionProgress = Math.Min(transitionProgress + time / (float)transitionTime.TotalMilliseconds, 1.0f);

			// Snap cuando llegamos al target
			if (transitionProgress == 1.0f)
				val = targetVal;

			val = oldVal + (float)((targetVal - oldVal) * Math.Pow(transitionProgress, 1.0));
		}

		public void Set(float value) {
			targetVal = value;
			oldVal = value;
			transitionProgress = 1.0f;
			val = value;
		}
	}
}
