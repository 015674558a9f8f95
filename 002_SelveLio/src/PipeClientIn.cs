using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The kiosk's reading end of a launcher pipe. Read, polled each frame, connects when the launcher is there,
/// takes what has arrived and raises PipeMessage once per line, on the thread that calls Read.
/// </summary>
public class PipeClientIn
{
    private readonly string _pipeName;
    private readonly byte[] _buffer;
    private readonly bool _blocking;
    private readonly Decoder _decoder = new UTF8Encoding(false).GetDecoder();
    private readonly StringBuilder _text = new StringBuilder();
    private readonly Queue<string> _lines = new Queue<string>();
    private NamedPipeClientStream _stream;
    private Task<int> _pending;

    public event Action<string> PipeMessage;

    /// <summary>
    /// bufferSize is the most read from the pipe at once; with blocking, Read waits for the launcher and
    /// its next data instead of returning at once.
    /// </summary>
    public PipeClientIn(string pipeName, int bufferSize, bool blocking)
    {
        _pipeName = pipeName;
        _buffer = new byte[bufferSize];
        _blocking = blocking;
    }

    public void Read()
    {
        Receive();
        // A line is taken off before its listeners run, so a throwing listener leaves the later lines for
        // the next Read.
        while (_lines.Count > 0)
        {
            PipeMessage?.Invoke(_lines.Dequeue());
        }
    }

    private void Receive()
    {
        if (_stream == null)
        {
            NamedPipeClientStream stream = new NamedPipeClientStream(".", _pipeName, PipeDirection.In);
            try
            {
                stream.Connect(_blocking ? Timeout.Infinite : 0);
            }
            catch (TimeoutException)
            {
                stream.Dispose();
                return;
            }
            _stream = stream;
        }
        if (_pending == null)
        {
            _pending = _stream.ReadAsync(_buffer, 0, _buffer.Length);
        }
        if (_blocking)
        {
            ((IAsyncResult)_pending).AsyncWaitHandle.WaitOne();
        }
        if (!_pending.IsCompleted)
        {
            return;
        }
        int count = _pending.Status == TaskStatus.RanToCompletion ? _pending.Result : 0;
        _pending = null;
        if (count == 0)
        {
            // The launcher closed its end: connect again on a later Read.
            _stream.Dispose();
            _stream = null;
            _decoder.Reset();
            _text.Clear();
            return;
        }
        char[] chars = new char[_decoder.GetCharCount(_buffer, 0, count)];
        _decoder.GetChars(_buffer, 0, count, chars, 0);
        _text.Append(chars);
        string text = _text.ToString();
        int start = 0;
        int end;
        while ((end = text.IndexOf('\n', start)) >= 0)
        {
            _lines.Enqueue(text.Substring(start, end - start).TrimEnd('\r'));
            start = end + 1;
        }
        _text.Remove(0, start);
    }
}
