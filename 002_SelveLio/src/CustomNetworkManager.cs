/*
 * The host keeps one listening socket and a list of welcomed clients; a client keeps one
 * connection. Both sides exchange UTF-8 lines: an empty line is the host's welcome, and any other
 * line is a prefab name. Worker threads never touch Unity objects or the callbacks directly.
 * Instead they queue actions through OnMain, and Update runs them on the main thread, so every
 * callback fires in a later Update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

using LorbeRel;

/// <summary>
/// A LAN session between kiosks over TCP on networkPort: one kiosk hosts, others connect by IP
/// (connected once the host has welcomed them). A prefab spawned on the host is instantiated there and, by name, on every connected client that
/// registered a prefab of that name. Socket work runs on worker threads; the callbacks and the
/// instantiation run in Update on the main thread.
/// </summary>
public class CustomNetworkManager : NetworkManager, INetworkManager
{
    private static CustomNetworkManager _instance;
    public static CustomNetworkManager Instance
    {
        get
        {
            if (!_instance)
            {
                // Adding the component runs Awake at once, which sets _instance, so the getter
                // returns the new object.
                new GameObject("CustomNetworkManager", typeof(CustomNetworkManager));
            }
            return _instance;
        }
    }

    public int networkPort = 7777;

    public NetworkManager NetworkManager { get { return this; } }
    public UnityAction OnServerIsReady { get; set; }
    public UnityAction OnClientIsConnected { get; set; }
    public UnityAction OnServerIsStopped { get; set; }

    private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
    private readonly Queue<Action> _mainThread = new Queue<Action>();
    private readonly List<TcpClient> _clients = new List<TcpClient>();
    private TcpListener _listener;
    private TcpClient _connection;

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        while (true)
        {
            Action action;
            lock (_mainThread)
            {
                // The lock is released before the action runs. Workers are therefore never blocked
                // by main-thread work, and an action may queue further actions, which run in the
                // same drain.
                if (_mainThread.Count == 0) break;
                action = _mainThread.Dequeue();
            }
            action();
        }
    }

    private void OnMain(Action action)
    {
        lock (_mainThread) _mainThread.Enqueue(action);
    }

    public void RegisterPrefab(GameObject prefab)
    {
        _prefabs[prefab.name] = prefab;
    }

    public void SpawnPrefab(GameObject prefab, Action<GameObject> OnPrefabInstantiated)
    {
        var instance = Instantiate(prefab);
        // The clone keeps the prefab's name without Unity's "(Clone)" suffix, so it matches the
        // name sent to clients.
        instance.name = prefab.name;
        if (OnPrefabInstantiated != null) OnPrefabInstantiated(instance);

        lock (_clients)
        {
            // A copy is iterated because failed clients are removed inside the loop; a failed
            // write drops that client for good.
            foreach (var client in _clients.ToArray())
            {
                try
                {
                    var line = Encoding.UTF8.GetBytes(prefab.name + "\n");
                    client.GetStream().Write(line, 0, line.Length);
                }
                catch (Exception)
                {
                    _clients.Remove(client);
                }
            }
        }
    }

    public void StartLanHost()
    {
        StopLanHost();
        _listener = new TcpListener(IPAddress.Any, networkPort);
        _listener.Start();
        // The thread keeps its own listener reference, so a restart cannot hand it the new
        // listener.
        var listener = _listener;
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    // Stopping the listener makes AcceptTcpClient throw, which ends this loop
                    // silently.
                    var client = listener.AcceptTcpClient();
                    // Welcome and add happen under the same lock that SpawnPrefab writes under, so
                    // the empty line is always the first line a client reads.
                    lock (_clients)
                    {
                        // An empty line welcomes the client: from then on it gets the spawns.
                        client.GetStream().Write(new[] { (byte)'\n' }, 0, 1);
                        _clients.Add(client);
                    }
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        OnMain(() => { if (OnServerIsReady != null) OnServerIsReady(); });
    }

    public void StopLanHost()
    {
        // Without a listener the call does nothing, so OnServerIsStopped fires once per started
        // host.
        if (_listener == null) return;
        _listener.Stop();
        _listener = null;
        lock (_clients)
        {
            foreach (var client in _clients) client.Close();
            _clients.Clear();
        }
        OnMain(() => { if (OnServerIsStopped != null) OnServerIsStopped(); });
    }

    public void ConnectToLanHost(string ip)
    {
        DisconnectFromLanHost();
        var connection = _connection = new TcpClient();
        new Thread(() =>
        {
            try
            {
                // A malformed ip makes Parse throw here on the worker thread, where the catch logs
                // it.
                connection.Connect(IPAddress.Parse(ip), networkPort);
                var reader = new StreamReader(connection.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // ReadLine strips the newline, so the host's welcome arrives as an empty
                    // string.
                    if (line.Length == 0)
                    {
                        OnMain(() => { if (OnClientIsConnected != null) OnClientIsConnected(); });
                        continue;
                    }
                    var name = line;
                    OnMain(() =>
                    {
                        GameObject prefab;
                        // The lookup and Instantiate run on the main thread, since _prefabs is not
                        // locked and Unity objects are main-thread only. Names nobody registered
                        // are logged and skipped.
                        if (_prefabs.TryGetValue(name, out prefab))
                            Instantiate(prefab).name = name;
                        else
                            Debug.LogWarning("[CustomNetworkManager] Unregistered prefab: " + name);
                    });
                }
            }
            catch (Exception e)
            {
                // DisconnectFromLanHost clears _connection before closing, so the read error that
                // a deliberate disconnect causes is not logged.
                if (_connection == connection) Debug.LogWarning("[CustomNetworkManager] " + e.Message);
            }
        }) { IsBackground = true }.Start();
    }

    public void DisconnectFromLanHost()
    {
        var connection = _connection;
        _connection = null;
        if (connection != null) connection.Close();
    }

    private void OnDestroy()
    {
        DisconnectFromLanHost();
        StopLanHost();
        if (_instance == this) _instance = null;
    }
}
