// Runs the CR9 monitor stand-in:
// dotnet run --project stubs/CalistoR9Device -- [--port N] [--user U] [--password P]
using System;

string Option(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

if (!int.TryParse(Option("--port", "443"), out var port))
{
    Console.Error.WriteLine("Usage: CalistoR9Device [--port N] [--user U] [--password P]");
    return 1;
}

var user = Option("--user", "1000");
var password = Option("--password", "cr9");
using var device = new CalistoR9Device.CalistoR9Device(port, user, password);
Console.WriteLine($"CR9 monitor {device.SerialNumber} on https://127.0.0.1:{device.Port}, user {user}, password {password}. Ctrl+C stops it.");
device.WaitForShutdown();
return 0;
