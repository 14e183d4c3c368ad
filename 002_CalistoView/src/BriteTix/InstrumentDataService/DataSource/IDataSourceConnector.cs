using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BriteTix.InstrumentDataService.DataSource
{
    /// <summary>
    /// Declare base functionality for a data source connector
    /// </summary>
    public interface IDataSourceConnector : IDisposable
    {
        /// <summary>
        /// Is reading from the data source a blocking operation?
        /// </summary>
        bool IsBlocking { get; }

        /// <summary>
        /// Get the connection parameters in the format required by the specific DS impl.
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// Open the connection
        /// </summary>
        void Open();

        /// <summary>
        /// Close the connection, if necessary, deallocate used resources
        /// </summary>
        void Close();

        /// <summary>
        /// Get a list of all instruments this data source has for us. Needed for the identification of alarms and foreign keys (e.g. transformerId in IEC alarms).
        /// </summary>
        ReadOnlyCollection<InstrumentInfo> GetInstrumentsInfo(Guid dsguid, string dsName, string dsType);

        /// <summary>
        /// Get specific sample for instrument, must return any value equal or higher data's time.
        /// </summary>
        CalistoView.Sample GetSample(string instrumentName, DateTime startDate, out bool isGood);
    }
}
