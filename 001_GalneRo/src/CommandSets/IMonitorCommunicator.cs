/*
 * Describes one monitor command set. It gives the generation and the firmware major and minor it
 * stands for, a tag string and a validation tag string for each measured gas or total, plus oil
 * temperature, date and time tags. It also gives the names of three commands. There are three
 * builders: one with no argument, one taking a DateTime and one taking an int index. There are
 * three parsers, each taking a reply string and reporting a MonitorError through an out parameter.
 */
using System.Collections.Generic;

namespace GalneRo.CommandSets
{
    public interface IMonitorCommunicator
    {
        bool NewGeneration { get; }
        /// <summary>
        /// The two implementations give 1.81 and 2.83, the lowest versions CommunicatorFactory
        /// accepts for each generation.
        /// </summary>
        int Major { get; }
        int Minor { get; }

        string H2Tag { get; }
        string H2ValidationTag { get; }

        string CH4Tag { get; }
        string CH4ValidationTag { get; }

        string C2H2Tag { get; }
        string C2H2ValidationTag { get; }

        string C2H4Tag { get; }
        string C2H4ValidationTag { get; }

        string C2H6Tag { get; }
        string C2H6ValidationTag { get; }

        string O2Tag { get; }
        string O2ValidationTag { get; }

        string N2Tag { get; }
        string N2ValidationTag { get; }

        string CO2Tag { get; }
        string CO2ValidationTag { get; }

        string COTag { get; }
        string COValidationTag { get; }

        string SF6Tag { get; }
        string SF6ValidationTag { get; }

        string WaterTag { get; }
        string WaterValidationTag { get; }

        string TDGTag { get; }
        string TDGValidationTag { get; }

        string TDCGTag { get; }
        string TDCGValidationTag { get; }

        string THCGTag { get; }
        string THCGValidationTag { get; }

        string RSTag { get; }
        string RSValidationTag { get; }

        string OilTempTag { get; }

        string DateTag { get; }
        string TimeTag { get; }

        string InitValue { get; }

        string HeaderCommand { get; }

        string NextIndexCommand { get; }

        string SampleCommand { get; }

        /// <summary>
        /// Settable, so callers can supply or replace the string-to-int map.
        /// </summary>
        Dictionary<string, int> HeaderIndexes { get; set; }

        string CreateHeadersCommand();
        string CreateNextSampleIndexCommand(System.DateTime dt);
        string CreateSampleCommand(int index);

        /// <summary>
        /// Returns nothing but the error, so anything it reads from the reply has to be kept in the
        /// implementing object.
        /// </summary>
        void GetHeaders(string response, out MonitorError error);

        int GetDatabankNextPosition(string response, out MonitorError error);

        MonitorSample GetSample(string response, out MonitorError error);
    }
}
