using BriteTix.DataSources.Core.Base;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace BriteTix.DataSources.Core.Service
{
    /// <summary>
    /// Connector for CR9 monitors over their web API. Open logs in to every device of the connection
    /// string in a background task and files it under its serial number.
    /// </summary>
    public class CalistoR9Connector : IDisposable
    {
        /// <summary>
        /// Devices that answered, by serial number.
        /// </summary>
        protected Dictionary<string, CalistoR9DeviceInfo> _monitors = new Dictionary<string, CalistoR9DeviceInfo>();

        /// <summary>
        /// One loading task per device of the connection string.
        /// </summary>
        protected List<Task> _tasks = new List<Task>();

        private readonly HttpClient _http;

        /// <summary>
        /// The password and salt protect the credentials of a stored connection string; the
        /// credentials handed in here are plain, so they are not used.
        /// </summary>
        public CalistoR9Connector(string connectionString, string password, string salt)
        {
            ConnectionString = connectionString;
            // The monitors are addressed by bare IP and serve a self-signed certificate.
            _http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator })
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        public string ConnectionString { get; }

        /// <summary>
        /// Waits for the devices still loading, then gives every device that answered.
        /// </summary>
        public Dictionary<string, CalistoR9DeviceInfo> Monitors
        {
            get
            {
                Task.WaitAll(_tasks.ToArray());
                return _monitors;
            }
        }

        public void Open()
        {
            foreach (var device in XDocument.Parse(ConnectionString).Descendants("Device"))
            {
                var info = new CalistoR9DeviceInfo
                {
                    FriendlyName = (string)device.Attribute(BaseDataSourceConfigurator.FriendlyName),
                    Url = ((string)device.Attribute("url")).TrimEnd('/')
                };
                var user = (string)device.Attribute("user");
                var password = (string)device.Attribute("password");
                _tasks.Add(Task.Run(() => LoadDevice(info, user, password)));
            }
        }

        public void Close()
        {
            Task.WaitAll(_tasks.ToArray());
            _http.Dispose();
        }

        public void Dispose() => Close();

        /// <summary>
        /// Reads one page of readings at or after startDate, oldest first, each as the names and
        /// values of the API's JSON: a DateTime for date_time, numbers or null for the rest.
        /// </summary>
        protected Queue<IDictionary<string, object>> GetReadingData(string url, string token, DateTime startDate)
        {
            var from = Uri.EscapeDataString(startDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            var json = Send(HttpMethod.Get, $"{url}/api/readings?from={from}", token, null).GetAwaiter().GetResult();
            var readings = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(json);
            return new Queue<IDictionary<string, object>>(readings);
        }

        private async Task LoadDevice(CalistoR9DeviceInfo info, string user, string password)
        {
            try
            {
                var login = JsonConvert.SerializeObject(new Dictionary<string, string> { ["username"] = user, ["password"] = password });
                info.Token = JsonConvert.DeserializeObject<Dictionary<string, string>>(await Send(HttpMethod.Post, info.Url + "/api/login", null, login))["token"];

                var device = JsonConvert.DeserializeObject<Dictionary<string, string>>(await Send(HttpMethod.Get, info.Url + "/api/device", info.Token, null));
                info.SerialNumber = device["serial_number"];
                info.Model = device["model"];

                lock (_monitors)
                {
                    _monitors[info.SerialNumber] = info;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Unable to load the CR9 monitor {info.FriendlyName} at {info.Url}.");
            }
        }

        private async Task<string> Send(HttpMethod method, string uri, string token, string json)
        {
            using (var request = new HttpRequestMessage(method, uri))
            {
                if (token != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                if (json != null)
                {
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }
                using (var response = await _http.SendAsync(request).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// A CR9 monitor as the connector knows it after logging in.
    /// </summary>
    public class CalistoR9DeviceInfo
    {
        public string SerialNumber { get; set; }

        public string FriendlyName { get; set; }

        public string Model { get; set; }

        public string Url { get; set; }

        public string Token { get; set; }
    }
}
