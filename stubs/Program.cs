// Stand-ins for the servers TorleLix talks to, for runs and tests on this machine only (see README.md).
// Usage: dotnet run --project stubs -- <game|resources|sso|webshop> <port> [data folder]
// Each binds 127.0.0.1:<port>, prints every request it gets and answers from its data folder
// (default: stubs/data/<name> below the current folder), read anew on every request.
using TorleLix.Stubs;

if (args.Length < 2 || !int.TryParse(args[1], out var port))
{
    Console.Error.WriteLine("usage: <game|resources|sso|webshop> <port> [data folder]");
    return 2;
}

var data = args.Length > 2 ? args[2] : Path.Combine("stubs", "data", args[0]);
using var server = args[0] switch
{
    "game" => GameServer.Start(port, data, Console.Out),
    "resources" => ResourceServer.Start(port, data, Console.Out),
    "sso" => SsoServer.Start(port, data, Console.Out),
    "webshop" => WebShopServer.Start(port, data, Console.Out),
    _ => null
};
if (server == null)
{
    Console.Error.WriteLine("unknown stand-in: " + args[0]);
    return 2;
}

Console.WriteLine($"{args[0]} stand-in on http://127.0.0.1:{port}/ with data from {Path.GetFullPath(data)}");
Thread.Sleep(Timeout.Infinite);
return 0;
