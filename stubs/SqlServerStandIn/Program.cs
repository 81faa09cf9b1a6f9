// Stand-in SQL Server: console entry; usage: SqlServerStandIn <port> <sa password>.
using SqlServerStandIn;

if (args.Length < 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: SqlServerStandIn <port> <sa password>");
    return 1;
}
using var server = StandInServer.Start(port, args[1]);
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{server.Port} (Ctrl+C stops it)");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
stop.Wait();
return 0;
