/*
 * Declares the connect, info, sample-read and disconnect calls that CalistoLegacyMonitor and
 * CalistoR9Monitor both implement, so either monitor can be used through one type.
 */
using System;

namespace CalistoView.Monitors
{
    /// <summary>
    /// Interface for both R8 and R9
    /// </summary>
    public interface IMultigasMonitor
    {
        bool Connect();

        GalneRo.MonitorInfo GetMonitorInfo();

        bool GetSampleBefore(DateTime dtStart, DateTime dtEnd, int index, out GalneRo.MonitorSample sample);

        bool GetSampleAfter(DateTime dtStart, DateTime dtEnd, bool ignoreCheckEndDatabank, out GalneRo.MonitorSample sample);

        bool Disconnect();
    }
}
