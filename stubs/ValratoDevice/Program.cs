// Runs the legacy monitor stand-in: dotnet run --project stubs/ValratoDevice -- <port> [--newgen]
using System;
using System.Threading;

if (args.Length < 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("Usage: ValratoDevice <port> [--newgen]");
    return 1;
}

using var device = new ValratoDevice.ValratoDevice(port, Array.IndexOf(args, "--newgen") > 0);
Console.WriteLine($"Monitor {device.SerialNumber} ({device.Model}, firmware {device.Firmware}) on TCP and UDP 127.0.0.1:{device.Port}. Ctrl+C stops it.");
Thread.Sleep(Timeout.Infinite);
return 0;
