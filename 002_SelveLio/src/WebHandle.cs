/*
 * Talks to a local named-pipe server from a background thread driven by keys. P starts the thread,
 * which connects and then loops: it waits until the main thread sets messageTo, writes that line,
 * waits for the pipe to drain and logs the reply line. Space sets the message. Escape, quitting
 * and destruction clear run and abort the thread. The two threads share messageTo, messageFrom and
 * run, and they signal each other through msgEvent.
 */
using System.Threading;
using System.IO.Pipes;
using UnityEngine;
using System.IO;

public class WebHandle : MonoBehaviour
{
    private System.IO.Pipes.NamedPipeClientStream stream;
    private StreamWriter sw;
    private StreamReader sr;

    private string pipeName
    {
        get { return "SelveLio"; }
    }
    private string messageTo
    {
        get { return tmpMessageTo; }
        // Assigning the message wakes the listener thread, which sends it once.
        set { tmpMessageTo = value; msgEvent.Set(); }
    }
    private string tmpMessageTo;

    private volatile bool run = true;

    private string messageFrom;

    private Thread interProc;
    /// <summary>
    /// Auto-reset: one waiter is released per signal, and several assignments before the thread
    /// wakes are sent as a single line holding the latest value.
    /// </summary>
    private AutoResetEvent msgEvent;

    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        // Must exist before Space is pressed, since the messageTo setter signals it.
        msgEvent = new AutoResetEvent(false);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Debug.Log("[IPC] Changing message to server");
            messageTo = "message";
            Debug.Log("[IPC] Success");
        }

        if (Input.GetKeyDown(KeyCode.P))
        {

            if (interProc != null)
            {
                if (interProc.IsAlive)
                {
                    Debug.Log("[IPC] Thread is already running");
                    // Returning here also skips the Escape check for this frame.
                    return;
                }
            }
            Debug.Log("[LOCAL INFO] Starting new thread");
            run = true;
            interProc = new Thread(Listen);
            interProc.Start();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("Stopping the thread");
            run = false;
            if (interProc != null)
            {
                if (interProc.ThreadState != ThreadState.Aborted)
                {
                    // Clearing run alone would not end a thread that is blocked in WaitOne or
                    // ReadLine.
                    interProc.Abort();
                }
            }
        }
    }

    private void Initialise()
    {
        Debug.LogFormat("[IPC] Creating new ClientStream. Pipe name: {0}", pipeName);
        // "." is the local machine; asynchronous mode lets the stream be opened in both
        // directions.
        stream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        Debug.Log("[IPC] Connecting...");
        try
        {
            // The timeout is in milliseconds.
            stream.Connect(timeout: 120);
        }
        catch (System.TimeoutException)
        {
            Debug.LogError("[IPC] Server not running");
            // Leaves run false, so Listen skips its loop and ends.
            run = false;
            return;
        }

        Debug.Log("[IPC] Connected");
        Debug.Log("[IPC] Starting StreamReader");
        sr = new StreamReader(stream);

        Debug.Log("[IPC] Starting StreamWriter");
        sw = new StreamWriter(stream);
        Debug.Log("[IPC] AutoFlush = true");
        sw.AutoFlush = true;
    }

    private void Listen()
    {
        Initialise();
        while (run)
        {
            messageFrom = "";
            //Check for main thread notification about new unprocessed message
            Debug.Log("[2T-IPC] Waiting for change of message event");
            // Blocks until the messageTo setter signals, so nothing is sent without a new
            // assignment.
            msgEvent.WaitOne();
            Debug.Log("[2T-IPC] Sending test message");
            sw.WriteLine(messageTo);
            Debug.Log("[2T-IPC] Waiting for pipe drain");
            // Mono on Linux has no pipe drain: the pipe is a socket and the line is in it once written.
            try { stream.WaitForPipeDrain(); } catch (System.PlatformNotSupportedException) { }
            // Blocks until the server replies with a line; null or empty replies are not logged.
            messageFrom = sr.ReadLine();
            if (!string.IsNullOrEmpty(messageFrom))
            {
                Debug.Log(messageFrom);
            }
        }
        Debug.Log("Finished");
    }

    public void OnApplicationQuit()
    {
        run = false;
        if (interProc != null)
        {
            if (interProc.ThreadState != ThreadState.Aborted)
            {
                interProc.Abort();
            }
        }
    }

    public void OnDestroy()
    {
        run = false;
        if (interProc != null)
        {
            if (interProc.ThreadState != ThreadState.Aborted)
            {
                interProc.Abort();
            }
        }
    }
}
