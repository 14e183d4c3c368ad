/*
 * Holds one instrument's serial number and friendly name together with the guid, name and type of
 * its data source, all set once through the constructor and read-only afterwards.
 */
using System;

namespace BriteTix.InstrumentDataService.DataSource
{
    /// <summary>
    /// One instrument of a data source, as GetInstrumentsInfo lists it.
    /// </summary>
    public class InstrumentInfo
    {
        public InstrumentInfo(string serialNumber, string friendlyName, Guid dataSourceGuid, string dataSourceName, string dataSourceType)
        {
            SerialNumber = serialNumber;
            FriendlyName = friendlyName;
            DataSourceGuid = dataSourceGuid;
            DataSourceName = dataSourceName;
            DataSourceType = dataSourceType;
        }

        public string SerialNumber { get; }

        public string FriendlyName { get; }

        public Guid DataSourceGuid { get; }

        public string DataSourceName { get; }

        public string DataSourceType { get; }
    }
}
