// Stand-in for the launcher process that starts the kiosk and talks to it over two named pipes, one
// "command:parameter" line per message. It owns both pipes: it prints each line the kiosk sends and sends
// each line typed on its input. Pipe names (defaults as the kiosk's MMPipeUtils):
//   mono Launcher.exe [pipe the kiosk reads] [pipe the kiosk writes]
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

static class Program
{
    private static readonly object Sync = new object();
    private static NamedPipeServerStream _toKiosk;

    static void Main(string[] args)
    {
        string toKioskName = args.Length > 0 ? args[0] : "MMPipeToUnity";
        string fromKioskName = args.Length > 1 ? args[1] : "MMPipeFromUnity";
        new Thread(() => ServeToKiosk(toKioskName)) { IsBackground = true }.Start();
        new Thread(() => PrintFromKiosk(fromKioskName)) { IsBackground = true }.Start();
        Console.Error.WriteLine("[launcher] serving " + toKioskName + " and " + fromKioskName + "; type lines to send");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            lock (Sync)
            {
                if (_toKiosk == null)
                {
                    Console.Error.WriteLine("[launcher] kiosk not connected, not sent");
                    continue;
                }
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
                    _toKiosk.Write(bytes, 0, bytes.Length);
                    _toKiosk.Flush();
                }
                catch (IOException ex)
                {
                    Console.Error.WriteLine("[launcher] not sent: " + ex.Message);
                }
            }
        }
    }

    // Accepts the kiosk on the pipe it reads. A new connection (the kiosk started again) takes the place of
    // the last one.
    private static void ServeToKiosk(string name)
    {
        while (true)
        {
            NamedPipeServerStream pipe = new NamedPipeServerStream(name, PipeDirection.Out, NamedPipeServerStream.MaxAllowedServerInstances);
            pipe.WaitForConnection();
            Console.Error.WriteLine("[launcher] kiosk connected to " + name);
            NamedPipeServerStream last;
            lock (Sync)
            {
                last = _toKiosk;
                _toKiosk = pipe;
            }
            last?.Dispose();
        }
    }

    // Prints each line the kiosk writes, one connection after another.
    private static void PrintFromKiosk(string name)
    {
        while (true)
        {
            using (NamedPipeServerStream pipe = new NamedPipeServerStream(name, PipeDirection.In, 1))
            {
                pipe.WaitForConnection();
                StreamReader reader = new StreamReader(pipe, Encoding.UTF8);
                string line;
                try
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        Console.WriteLine(line);
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
