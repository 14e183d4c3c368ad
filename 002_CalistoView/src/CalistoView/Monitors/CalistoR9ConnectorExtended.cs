/*
 * Reads gas samples for one instrument at a time from a local queue of reading rows, instead of
 * fetching on every call. GetSample refills the queue through the base GetReadingData, then hands
 * out one dequeued row per call, mapped column by column to a Sample. GetSample and
 * GetInstrumentsInfo both look up devices in the base _monitors map. Before using it they wait on
 * any still-running task in the base _tasks list. The class re-lists IDataSourceConnector, so
 * interface calls reach these `new` members rather than the hidden base ones.
 */
using BriteTix.DataSources.Core.Service;
using BriteTix.InstrumentDataService.DataSource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CalistoView.Monitors
{
    /// <summary>
    /// Extended R9 connector to avoid blocking on GetSample
    /// </summary>
    public class CalistoR9ConnectorExtended : CalistoR9Connector, IDataSourceConnector
    {
        /// <summary>
        /// IS NOT BLOCKING ANYMORE
        /// </summary>
        public new bool IsBlocking { get { return false; } }

        /// <summary>
        /// To be used instead of the normal page.
        /// </summary>
        private Queue<IDictionary<string, object>> _sampleQueue;

        /// <summary>
        /// The instrument whose readings are queued.
        /// </summary>
        private string _queueInstrument;

        /// <summary>
        /// Constructor
        /// </summary>
       public CalistoR9ConnectorExtended(string connectionString, string password, string salt)
            : base(connectionString, password, salt)
        {
            // The queue starts empty, so the first GetSample call for any instrument triggers a
            // fetch.
            _sampleQueue = new Queue<IDictionary<string, object>>();
        }

        /// <summary>
        /// Since is not blocking anymore we need to wait anyhow if the data is still loading
        /// </summary>
        public new ReadOnlyCollection<InstrumentInfo> GetInstrumentsInfo(Guid dsguid, string dsName, string dsType)
        {
            // Only tasks that are neither completed nor cancelled count as running. WaitAll is
            // then given the whole list and throws an AggregateException if any task faulted or
            // was cancelled.
            if (_tasks.Any(x => !x.IsCompleted && !x.IsCanceled))
            {
                Task.WaitAll(_tasks.ToArray());
            }

            var result = new List<InstrumentInfo>();
            foreach (var item in _monitors.Values)
            {
                // Monitors without a serial number are left out, so the result can be shorter than
                // _monitors or empty.
                if (!string.IsNullOrWhiteSpace(item.SerialNumber))
                {
                    result.Add(new InstrumentInfo(item.SerialNumber, item.FriendlyName, dsguid, dsName, dsType));
                }
            }
            return result.AsReadOnly();
        }

        /// <summary>
        /// Get sample. This will take data from the cache if available
        /// </summary>
        public new Sample GetSample(string instrumentName, DateTime startDate, out bool isGood)
        {
            Sample result = null;
            isGood = false;

            // CalistoR9Monitor passes the serial number of its device as instrumentName, and the
            // same value is used as the lookup key here.
            if (_monitors.TryGetValue(instrumentName, out var monitorInfo))
            {
                // The queue is refilled only once it is empty or holds another instrument's rows,
                // so startDate matters only on a refill; later calls return the queued rows in
                // order whatever startDate they pass.
                if (!_sampleQueue.Any() || _queueInstrument != instrumentName)
                {
                    // The fetch replaces the whole queue. The monitor's Url and Token and the
                    // caller's startDate are passed through.
                    _sampleQueue = GetReadingData(monitorInfo.Url, monitorInfo.Token, startDate);
                    _queueInstrument = instrumentName;
                }

                // An empty fetch leaves isGood false and returns null.
                if(_sampleQueue.Any())
                {
                    var obj = _sampleQueue.Dequeue();
                    // isGood is set as soon as a row is dequeued. A null row therefore yields a
                    // null result with isGood true.
                    isGood = true;
                    if (obj != null)
                    {
                        // A null date_time becomes DateTime.MinValue and a null gas or reading
                        // column stays null. SF6 and AmbientTemperature are always null. A missing
                        // key makes the dictionary indexer throw, and a value that is not a boxed
                        // DateTime or not convertible to double throws as well.
                        result = new Sample
                        {
                            SampledDate = obj["date_time"] == null ? default(DateTime) : (DateTime)obj["date_time"],
                            C2H2 = obj["c2h2_value"] == null ? default(double?) : Convert.ToDouble(obj["c2h2_value"]),
                            C2H4 = obj["c2h4_value"] == null ? default(double?) : Convert.ToDouble(obj["c2h4_value"]),
                            C2H6 = obj["c2h6_value"] == null ? default(double?) : Convert.ToDouble(obj["c2h6_value"]),
                            CH4 = obj["ch4_value"] == null ? default(double?) : Convert.ToDouble(obj["ch4_value"]),
                            CO = obj["co_value"] == null ? default(double?) : Convert.ToDouble(obj["co_value"]),
                            CO2 = obj["co2_value"] == null ? default(double?) : Convert.ToDouble(obj["co2_value"]),
                            N2 = obj["n2_value"] == null ? default(double?) : Convert.ToDouble(obj["n2_value"]),
                            O2 = obj["o2_value"] == null ? default(double?) : Convert.ToDouble(obj["o2_value"]),
                            H2 = obj["h2_value"] == null ? default(double?) : Convert.ToDouble(obj["h2_value"]),
                            TDCG = obj["tdcg_value"] == null ? default(double?) : Convert.ToDouble(obj["tdcg_value"]),
                            TDG = obj["tdg_value"] == null ? default(double?) : Convert.ToDouble(obj["tdg_value"]),
                            THCG = obj["thcg_value"] == null ? default(double?) : Convert.ToDouble(obj["thcg_value"]),
                            Load = obj["tl_kva_value"] == null ? default(double?) : Convert.ToDouble(obj["tl_kva_value"]),
                            RelativeSaturation = obj["rs25c_value"] == null ? default(double?) : Convert.ToDouble(obj["rs25c_value"]),
                            SF6 = null,
                            Water = obj["wc_value"] == null ? default(double?) : Convert.ToDouble(obj["wc_value"]),
                            TopOilTemperature = obj["t1_value"] == null ? default(double?) : Convert.ToDouble(obj["t1_value"]),
                            AmbientTemperature = null
                        };
                    }
                }
            }
            else
            {
                // For an unknown instrument with loading still running, the call waits and retries
                // once. After the wait no task is pending, so the retry either finds the
                // instrument or reaches the throw below.
                if (_tasks.Any(x => !x.IsCompleted && !x.IsCanceled))
                {
                    Task.WaitAll(_tasks.ToArray());
                    return GetSample(instrumentName, startDate, out isGood);
                }
                else
                {
                    throw new Exception("The calisto at " + instrumentName + " is unreachable.");
                }
            }

            return result;
        }
    }
}
