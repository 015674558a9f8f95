using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace LorbeRel
{
	/// <summary>
	/// Per-id data exchanged between server and clients. SendDataToClient with addToExisting set to
	/// false replaces the data held for that id. ClearData drops one id, and ClearAllData drops
	/// every id.
	/// </summary>
	public interface INetworkBehavior
    {
		/// <summary>
		/// Gets the network behavior.
		/// </summary>
		/// <value>The network behavior.</value>
		NetworkBehaviour NetworkBehavior { get; }

		/// <summary>
		/// Send the network data to client
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="data">Data.</param>
		/// <param name="addToExisting">If set to <c>false</c> will replace the data matching with the current id <c>true</c>.</param>
		void SendDataToClient(long id, NetworkData data, bool addToExisting);

		/// <summary>
		/// Gets the network data from the local client
		/// </summary>
		/// <returns>The data.</returns>
		/// <param name="id">Identifier.</param>
		NetworkData GetData(long id);

        /// <summary>
        /// Settable delegate that receives the id and the data. Assigning to it replaces any
        /// earlier handler; use += to add one.
        /// </summary>
        UnityAction<long, NetworkData> OnDataSent { get; set; }


		/// <summary>
		/// Removes the selected data of userId from local list of client which was sent from the network
		/// </summary>
		/// <param name="id">Identifier.</param>
		void ClearData(long id);

		/// <summary>
		/// Removes all client data from local list which was sent from the network
		/// </summary>
		void ClearAllData();

		/// <summary>
		/// Gets a value indicating whether this instance is client.
		/// </summary>
		/// <value><c>true</c> if this instance is client; otherwise, <c>false</c>.</value>
		bool IsClient { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is server.
		/// </summary>
		/// <value><c>true</c> if this instance is server; otherwise, <c>false</c>.</value>
		bool IsServer { get; }

    }
}
