// Stand-in for a CR9 monitor's web API (a device): login with the credentials it was started with,
// the device's identity, and its readings. Readings are the rows of readings.csv beside the
// program, taken in turn, dated at a fixed spacing back from the stand-in's start.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace CalistoR9Device
{
    public class CalistoR9Device : IDisposable
    {
        public const int ReadingCount = 200;
        public const int PageSize = 100;
        public static readonly TimeSpan Spacing = TimeSpan.FromHours(1);

        private readonly string user;
        private readonly string password;
        private readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
        private readonly List<Dictionary<string, object>> readings = new List<Dictionary<string, object>>();
        private readonly WebApplication app;

        /// <summary>
        /// Starts serving HTTPS on 127.0.0.1 at once; port 0 takes a free port, which Port then gives.
        /// </summary>
        public CalistoR9Device(int port, string user, string password, string serialNumber = "CR9-0042")
        {
            SerialNumber = serialNumber;
            this.user = user;
            this.password = password;
            LoadReadings();

            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var certificate = CreateCertificate();
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
            app = builder.Build();
            app.MapPost("/api/login", Login);
            app.MapGet("/api/device", (HttpContext context) => Authorized(context)
                ? Results.Json(new Dictionary<string, string> { ["serial_number"] = SerialNumber, ["model"] = Model })
                : Results.Unauthorized());
            app.MapGet("/api/readings", Readings);
            app.StartAsync().GetAwaiter().GetResult();

            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Port = new Uri(address).Port;
        }

        public int Port { get; }

        public string SerialNumber { get; }

        public string Model => "CR9";

        /// <summary>
        /// The readings, oldest first, each with every key of the API.
        /// </summary>
        public IReadOnlyList<Dictionary<string, object>> AllReadings => readings;

        private void LoadReadings()
        {
            var lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "readings.csv")).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray();
            var keys = lines[0].Split(',');
            var rows = lines.Skip(1).Select(l => l.Split(',')).ToArray();

            var start = DateTime.UtcNow;
            start = new DateTime(start.Ticks - start.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            for (int i = 0; i < ReadingCount; i++)
            {
                var row = rows[i % rows.Length];
                var reading = new Dictionary<string, object> { ["date_time"] = start - Spacing * (ReadingCount - i) };
                for (int k = 0; k < keys.Length; k++)
                {
                    reading[keys[k]] = row[k].Length == 0 ? null : double.Parse(row[k], CultureInfo.InvariantCulture);
                }
                readings.Add(reading);
            }
        }

        private IResult Login(JsonElement body)
        {
            if (body.ValueKind == JsonValueKind.Object
                && body.TryGetProperty("username", out var name) && name.ValueKind == JsonValueKind.String && name.GetString() == user
                && body.TryGetProperty("password", out var pass) && pass.ValueKind == JsonValueKind.String && pass.GetString() == password)
            {
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                tokens[token] = true;
                return Results.Json(new Dictionary<string, string> { ["token"] = token });
            }
            return Results.Unauthorized();
        }

        private IResult Readings(HttpContext context, string from)
        {
            if (!Authorized(context))
                return Results.Unauthorized();
            if (!DateTime.TryParse(from, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time))
                return Results.BadRequest();

            return Results.Json(readings.Where(r => (DateTime)r["date_time"] >= time).Take(PageSize).ToList());
        }

        private bool Authorized(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && tokens.ContainsKey(header.Substring(7));
        }

        private static X509Certificate2 CreateCertificate()
        {
            using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                using (var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
        }

        /// Blocks until the host is told to stop, as Ctrl+C and a termination signal do.
        public void WaitForShutdown() => app.Lifetime.ApplicationStopping.WaitHandle.WaitOne();

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }
    }
}
