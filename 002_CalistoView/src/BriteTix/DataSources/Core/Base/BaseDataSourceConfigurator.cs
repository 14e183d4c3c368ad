/*
 * Defines the shared base for data source configurators. Derived classes turn JSON settings into a
 * connection string and back, and supply a default polling rate. The protected helpers check an IP
 * address, a friendly name and a port. Each helper returns null when the value passes, or else a
 * key string naming the error, so callers can test for null.
 */
using System.Collections.Generic;
using System.Net;


namespace BriteTix.DataSources.Core.Base
{
    public abstract class BaseDataSourceConfigurator : IDataSourceConfigurator
    {
        public static string FriendlyName => "fn";
        public abstract string GenerateConnectionStringFromJson(string settings, out bool isValid);
        public abstract string GetJsonSettings(string name, int pollingRate, string connectionString, IDictionary<string, string> activeInstruments = null);
        public abstract int DefaultPollingRate { get; }


        /// <summary>
        /// A null or empty string gets the same key as text that IPAddress.TryParse cannot parse.
        /// Both IPv4 and IPv6 forms pass.
        /// </summary>
        protected string ValidateIP(string ip)
        {
           
            if (!string.IsNullOrEmpty(ip))
            {
                if (!IPAddress.TryParse(ip, out var address))
                {
                    return "ErrorWarnValidation.InvalidIPAddress";
                }
            }
            else return "ErrorWarnValidation.InvalidIPAddress";
            return null;
        }

        protected string ValidateFriendlyName(string value)
        {
           
            if (string.IsNullOrWhiteSpace(value))
            {
                return "ErrorWarnValidation.MandatoryFriendlyName";
            }

            return null;
        }

        protected string ValidatePort(int port)
        {
            // Only 0 through 65535 passes, the range a 16-bit port number holds, so -1 and 65536
            // fail.
            if(port<0 || port > 65535)
            {
                return "ErrorWarnValidation.InvalidRangePort";
            }

            return null;
        }
    }
}
