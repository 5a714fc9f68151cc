// Stand-in for the service's backend: starts the server on 127.0.0.1:$BACKEND_PORT (default 8765) until Ctrl-C.
using Backend;

int port = int.TryParse(Environment.GetEnvironmentVariable("BACKEND_PORT"), out var p) ? p : 8765;
var server = new Server(port);
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
try { server.Start(); }
catch (System.Net.HttpListenerException e)
{
    Console.Error.WriteLine($"backend stand-in: cannot listen on 127.0.0.1:{port}: {e.Message}");
    return 1;
}
Console.WriteLine($"backend stand-in listening on http://127.0.0.1:{server.Port}");
if (server.Mode != "normal") Console.WriteLine($"mode: {server.Mode}");
stop.Wait();
server.Stop();
return 0;
