/*
 * Declares conversion of data-source settings from JSON to a connection string, with a validity
 * flag, and back to JSON, plus a default polling rate.
 */
using System.Collections.Generic;

namespace BriteTix.DataSources.Core.Base
{
    /// <summary>
    /// Functionality for the configuration of data sources.
    /// </summary>
    public interface IDataSourceConfigurator
    {
        int DefaultPollingRate { get; }

        string GenerateConnectionStringFromJson(string settings, out bool isValid);

        string GetJsonSettings(string name, int pollingRate, string connectionString, IDictionary<string, string> activeInstruments = null);
    }
}
