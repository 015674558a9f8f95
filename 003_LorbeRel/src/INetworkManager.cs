using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace LorbeRel
{
	/// <summary>
	/// The callbacks are settable delegate properties, so assigning one replaces the previous
	/// handler. SpawnPrefab hands back the new instance through OnPrefabInstantiated instead of
	/// returning it. ConnectToLanHost takes a dotted address, for example 127.0.0.1.
	/// </summary>
	public interface INetworkManager
	{
		/// <summary>
		/// Gets the network manager.
		/// </summary>
		/// <value>The network manager.</value>
		NetworkManager NetworkManager { get; }

		/// <summary>
		/// Gets or sets the on server is ready.
		/// </summary>
		/// <value>The on server is ready.</value>
		UnityAction OnServerIsReady { get; set; }

		/// <summary>
		/// Gets or sets the on client is connected.
		/// </summary>
		/// <value>The on client is connected.</value>
		UnityAction OnClientIsConnected { get; set; }

		/// <summary>
		/// Gets or sets the on server is stopped.
		/// </summary>
		/// <value>The on server is stopped.</value>
		UnityAction OnServerIsStopped { get; set; }

		/// <summary>
		/// Spawns the prefab.
		/// </summary>
		/// <param name="prefab">Prefab.</param>
		void SpawnPrefab(GameObject prefab, Action<GameObject> OnPrefabInstantiated);

		/// <summary>
		/// Registers the prefab.
		/// </summary>
		/// <param name="prefab">Prefab.</param>
		void RegisterPrefab (GameObject prefab);

		/// <summary>
		/// Starts the network as lan host.
		/// </summary>
		void StartLanHost ();

		/// <summary>
		/// Stops the network by force.
		/// </summary>
		void StopLanHost();

		/// <summary>
		/// Connects to remote network by ip. For example, 127.0.0.1
		/// </summary>
		/// <param name="ip">Ip.</param>
		void ConnectToLanHost(string ip);

		/// <summary>
		/// Disconnects from lan host.
		/// </summary>
		void DisconnectFromLanHost();
	}
}
