using UnityEngine;

namespace LorbeRel
{
	/// <summary>
	/// HandClickDetected returns a bool, unlike the grip and release callbacks.
	/// </summary>
	public interface InteractionListenerInterface
	{
		/// <summary>
		/// Invoked when a hand grip is detected.
		/// </summary>
		void HandGripDetected(long userId, int userIndex, bool isRightHand, bool isHandInteracting, Vector3 handScreenPos);

		/// <summary>
		/// Invoked when a hand release is detected.
		/// </summary>
		void HandReleaseDetected(long userId, int userIndex, bool isRightHand, bool isHandInteracting, Vector3 handScreenPos);

		/// <summary>
		/// Invoked when a hand click is detected.
		/// </summary>
		bool HandClickDetected(long userId, int userIndex, bool isRightHand, Vector3 handScreenPos);
	}
}
