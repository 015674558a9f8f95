using System;

using UnityEngine;
using UnityEngine.Events;

namespace LorbeRel
{
	/// <summary>
	/// The category must match the resource folder name. The synchronous getters return null when
	/// nothing is found. The async versions pass null to the callback instead, so every callback
	/// must handle null. The generic overloads accept any UnityEngine.Object type, not only
	/// GameObject.
	/// </summary>
	public interface IModAssetManager
	{
		/// <summary>
		/// Gets the associated Prefab based on the category and asset name
		/// </summary>
		/// <returns>GameObject if game object is found on the asset, otherwise null</returns>
		/// <param name="category">Category of the asset. Should be same as the resource folder name</param>
		/// <param name="assetName">Asset name.</param>
		GameObject GetAsset(string category, string assetName);

		/// <summary>
		/// Gets the associated Prefab based on the category, asset name and given type
		/// </summary>
		/// <returns>T if game object is found on the asset, otherwise null</returns>
		/// <param name="category">Category of the asset. Should be same as the resource folder name</param>
		/// <param name="assetName">Asset name.</param>
		T GetAsset<T> (string category, string assetName) where T : UnityEngine.Object;

		/// <summary>
		/// Gets the associated Prefab based on the category and asset name
		/// load asset asynchtonously and call hte callback on async call done
		/// </summary>
		/// <param name="category">Category of the asset. Should be same as the resource folder name</param>
		/// <param name="assetName">Asset name.</param>
		/// <param name="callback">Callback receiving the game object, or null if not found.</param>
		void GetAssetAsync(string category, string assetName, UnityAction<GameObject> callback);

		/// <summary>
		/// Gets the associated Prefab based on the category, asset name and given type
		/// Load the asset asynchtonously and call the callback on done
		/// </summary>
		/// <param name="category">Category of the asset. Should be same as the resource folder name</param>
		/// <param name="assetName">Asset name.</param>
		/// <param name="callback">Callback receiving the asset, or null if not found.</param>
		void GetAssetAsync<T> (string category, string assetName, UnityAction<T> callback) where T : UnityEngine.Object;
	}
}
