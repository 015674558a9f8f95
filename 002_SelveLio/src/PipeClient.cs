using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using UnityEngine;

/// <summary>
/// The kiosk's writing end of the launcher pipe (MMPipeUtils.PipeWriterName). Send connects when needed and
/// writes one line; while the launcher is not there the line is dropped with a warning.
/// </summary>
public class PipeClient
{
    private const int ConnectTimeout = 20;

    private NamedPipeClientStream _stream;

    public void Send(string message)
    {
        try
        {
            if (_stream == null)
            {
                NamedPipeClientStream stream = new NamedPipeClientStream(".", MMPipeUtils.PipeWriterName, PipeDirection.Out);
                try
                {
                    stream.Connect(ConnectTimeout);
                }
                catch
                {
                    stream.Dispose();
                    throw;
                }
                _stream = stream;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(message + "\n");
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush();
        }
        catch (Exception ex) when (ex is TimeoutException || ex is IOException)
        {
            // The launcher is not running or has closed its end: connect again on the next Send.
            _stream?.Dispose();
            _stream = null;
            Debug.LogWarning("[PIPE] Not sent, no launcher on " + MMPipeUtils.PipeWriterName + ": " + message);
        }
    }
}
