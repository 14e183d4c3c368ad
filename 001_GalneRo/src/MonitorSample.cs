/*
 * Holds one data bank record: its time, gas and moisture readings and notes, filled by a
 * communicator's GetSample and then given its Index and an adjusted SampledDate by
 * ValratoConnector.
 */
namespace GalneRo
{
    public class MonitorSample
    {
        
        public MonitorSample() { }

        /// <summary>
        /// One line per flagged reading, such as "H2 (LDL)"; null when no reading was flagged.
        /// </summary>
        public string Comments { get; set; }
        
        /// <summary>
        /// The data bank position the record was read from, set by the connector after parsing.
        /// </summary>
        public virtual int Index { get; set; }

        public virtual System.DateTime SampledDate { get; set; }

        /// <summary>
        /// A null reading means the column was absent, not yet initialised, flagged invalid or
        /// unreadable.
        /// </summary>
        public virtual System.Double? H2 { get; set; }

        public virtual System.Double? CH4 { get; set; }

        public virtual System.Double? C2H6 { get; set; }

        public virtual System.Double? C2H4 { get; set; }

        public virtual System.Double? C2H2 { get; set; }

        public virtual System.Double? O2 { get; set; }

        public virtual System.Double? N2 { get; set; }

        public virtual System.Double? CO2 { get; set; }

        public virtual System.Double? CO { get; set; }

        public virtual System.Double? Water { get; set; }
        
        public virtual System.Double? SF6 { get; set; }
        
        public virtual System.Double? TDG { get; set; }
        
        public virtual System.Double? TDCG { get; set; }
        
        public virtual System.Double? THCG { get; set; }
        
        public virtual System.Double? RelativeSaturation { get; set; }

        /// <summary>
        /// BaseMonitorCommunicator.GetSample does not set this or the ambient temperature, C3H6 or
        /// C3H8 fields.
        /// </summary>
        public virtual System.Double? Load { get; set; }

        public virtual System.Double? TopOilTemperature { get; set; }

        public virtual System.Double? AmbientTemperature { get; set; }

        public virtual System.Double? C3H6 { get; set; }

        public virtual System.Double? C3H8 { get; set; }
        
    }
}
