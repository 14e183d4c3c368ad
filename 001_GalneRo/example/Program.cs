// GalneRo's example: connects to a monitor, prints its info and the samples of the last seven days.
// dotnet run --project 001_GalneRo/example -- <ip> <port> <0|1>   (0 = TCP, 1 = UDP)
using GalneRo;
using GalneRo.Protocol;
using System;

// Exit code 2 marks bad arguments, 1 a failed connection or read, and 0 success. The connection
// type is passed on as the raw integer typed, so values other than 0 and 1 also get past this
// check.
if (args.Length < 3 || !int.TryParse(args[1], out var port) || !int.TryParse(args[2], out var connType))
{
    Console.Error.WriteLine("Usage: GalneRo.Example <ip> <port> <0|1>");
    return 2;
}

var connector = new ValratoConnector(new ProtocolFactory(), new ServerTime());
try
{
    if (!connector.Connect(args[0], port, connType, false))
    {
        Console.Error.WriteLine($"Unable to connect to the monitor at {args[0]}:{port}.");
        return 1;
    }

    var info = connector.GetMonitorInfo();
    Console.WriteLine($"Serial: {info.SerialNumber}  Model: {info.Model}  Time: {info.InstrumentTime:yyyy-MM-dd HH:mm:ss}  Offset: {info.TimeAdjustment}");
    Console.WriteLine($"Address: {info.IP}:{info.Port}  Type: {info.ConnectionType}  Communicator: {info.CommunicatorClass}");

    // Samples are walked newest first. GetSampleAfter at the current time gives the starting
    // sample, then each GetSampleBefore steps back from its Index until a sample is null or dated
    // before this seven-day cutoff.
    var from = DateTime.UtcNow.AddDays(-7);
    if (!connector.GetSampleAfter(DateTime.UtcNow, true, out var sample))
    {
        Console.Error.WriteLine("Unable to read the newest sample.");
        return 1;
    }

    while (sample != null && sample.SampledDate >= from)
    {
        // Only Environment.NewLine sequences in the comments are replaced, which keeps each sample
        // on one output line.
        Console.WriteLine($"#{sample.Index} {sample.SampledDate:yyyy-MM-dd HH:mm:ss}  H2={sample.H2} CH4={sample.CH4} C2H2={sample.C2H2} C2H4={sample.C2H4} C2H6={sample.C2H6} CO={sample.CO} CO2={sample.CO2} TDCG={sample.TDCG}"
            + (sample.Comments == null ? "" : "  " + sample.Comments.Replace(Environment.NewLine, " ").Trim()));
        if (!connector.GetSampleBefore(sample.Index, out sample))
        {
            Console.Error.WriteLine("Unable to read the previous sample.");
            return 1;
        }
    }
    return 0;
}
finally
{
    // The finally block runs on every return, including the one after a failed Connect, so
    // Disconnect is called then too.
    connector.Disconnect();
    connector.Dispose();
}
