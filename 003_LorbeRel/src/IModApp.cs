using UnityEngine;

namespace LorbeRel
{
	/// <summary>
	/// A mod exposes its GameObject. SetupEvent gives it the media to run, SetActive toggles it,
	/// and IsActive reports its current state.
	/// </summary>
	public interface IModApp
	{
		/// <summary>
		/// Gets the game object for this mod.
		/// </summary>
		/// <value>The game object.</value>
		GameObject gameObject { get; }

		/// <summary>
		/// Gets a value indicating whether this IModApp is active.
		/// </summary>
		/// <value><c>true</c> if is active; otherwise, <c>false</c>.</value>
		bool IsActive{ get; }

		/// <summary>
		/// Sets the active mod.
		/// </summary>
		/// <param name="media">Media.</param>
		void SetupEvent(Model.MMMedia media);

		/// <summary>
		/// Sets the game object active or inactive.
		/// </summary>
		/// <param name="active">If set to <c>true</c> active.</param>
		void SetActive(bool active);
	}
}
