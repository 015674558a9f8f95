/*
 * Pairs a SimpleAnimation with a time and a flag-based mode, marked serializable so Unity can
 * store it.
 */
using System;


namespace Assets.Text3D.Script.Animation
{
	[System.Serializable]
	public class AnimationEntry
	{
		[Flags]
		public enum AnimationMode
		{
			None = 0,
			Reveresed = 1,
			Inverted = 2,
			/// <summary>
			/// Equals Reveresed | Inverted (1 | 2), so a value with both flags set matches this
			/// name.
			/// </summary>
			ReveresedAndInverted = 3,
		
		}

		public SimpleAnimation Animation;
		public float Time;
		public AnimationMode Mode;


	}
}
