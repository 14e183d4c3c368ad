/*
 * Holds one dissolved-gas monitoring reading for display, copying the gas, temperature, load and
 * saturation values from a MonitorSample. Six fault description strings raise PropertyChanged when
 * they change, so views bound to them refresh. The gas readings, the fault type enums,
 * IEEEConditionGases and SampledDate are plain auto-properties that raise no notification. The
 * fault strings and fault types are not filled by the copying constructor and must be assigned
 * afterwards.
 */
using GalneRo;
using System;
using System.ComponentModel;

namespace CalistoView
{
    public sealed class Sample : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing fields for the fault strings start as null, and they stay null until a
        /// setter assigns text.
        /// </summary>
        private string keyGasFault;
        private string iec60599Fault;
        private string rogersFault;
        private string duvalFault;
        private string doernenburgFault;
        private string ieeeconditionFault;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves every reading null and SampledDate at default(DateTime), for callers that fill
        /// the properties one by one.
        /// </summary>
        public Sample()
        {
        }

        /// <summary>
        /// Copies the 21 measured values one by one, so a null sample throws NullReferenceException
        /// on the first access. No fault string or fault type is set here.
        /// </summary>
        public Sample(MonitorSample sample)
        {
            SampledDate = sample.SampledDate;
            H2 = sample.H2;
            CH4 = sample.CH4;
            C2H2 = sample.C2H2;
            C2H4 = sample.C2H4;
            C2H6 = sample.C2H6;
            N2 = sample.N2;
            O2 = sample.O2;
            CO2 = sample.CO2;
            CO = sample.CO;
            SF6 = sample.SF6;
            Water = sample.Water;
            TDG = sample.TDG;
            TDCG = sample.TDCG;
            THCG = sample.THCG;
            RelativeSaturation = sample.RelativeSaturation;
            Load = sample.Load;
            AmbientTemperature = sample.AmbientTemperature;
            TopOilTemperature = sample.TopOilTemperature;
            C3H6 = sample.C3H6;
            C3H8 = sample.C3H8;
        }

        public DateTime SampledDate { get; set; }

        public string KeyGasFault
        {
            get
            {
                return keyGasFault;
            }
            set
            {
                // String inequality compares by value, so assigning the same text again raises no
                // event and bound views are not refreshed needlessly.
                if (keyGasFault != value)
                {
                    keyGasFault = value;
                    NotifyPropertyChanged("KeyGasFault");
                }
            }
        }

        public string RogersGasRatiosFault
        {
            get
            {
                return rogersFault;
            }
            set
            {
                if (rogersFault != value)
                {
                    rogersFault = value;
                    NotifyPropertyChanged("RogersGasRatiosFault");
                }
            }
        }

        public string DuvalTriangleFault
        {
            get
            {
                return duvalFault;
            }
            set
            {
                if (duvalFault != value)
                {
                    duvalFault = value;
                    NotifyPropertyChanged("DuvalTriangleFault");
                }
            }
        }

        public string DoernenburgFault
        {
            get
            {
                return doernenburgFault;
            }
            set
            {
                if (doernenburgFault != value)
                {
                    doernenburgFault = value;
                    NotifyPropertyChanged("DoernenburgFault");
                }
            }
        }

        public string IEEEConditionFault
        {
            get
            {
                return ieeeconditionFault;
            }
            set
            {
                if (ieeeconditionFault != value)
                {
                    ieeeconditionFault = value;
                    NotifyPropertyChanged("IEEEConditionFault");
                }
            }
        }

        public string IEC60599GasRatiosFault
        {
            get
            {
                return iec60599Fault;
            }
            set
            {
                if (iec60599Fault != value)
                {
                    iec60599Fault = value;
                    NotifyPropertyChanged("IEC60599GasRatiosFault");
                }
            }
        }

        /// <summary>
        /// These enum properties change silently, so a view that shows them does not update when
        /// they are reassigned after binding.
        /// </summary>
        public KeyGasFaultType KeyGasFaultType { get; set; }

        public RogersRatioFaultType RogersGasRatiosFaultType { get; set; }

        public DuvalTriangleZone DuvalTriangleFaultType { get; set; }

        public IEEEConditionType IEEEConditionType { get; set; }

        public string IEEEConditionGases { get; set; }

        public DoernenburgRatioFaultType DoernenburgFaultType { get; set; }

        public IEC60599FaultType IEC60599GasRatiosFaultType { get; set; }

        /// <summary>
        /// A null reading means the value is absent. Each reading is stored as given, with no range
        /// or unit check.
        /// </summary>
        public double? H2 { get; set; }

        public double? CH4 { get; set; }

        public double? C2H6 { get; set; }

        public double? C2H4 { get; set; }

        public double? C2H2 { get; set; }

        public double? O2 { get; set; }

        public double? N2 { get; set; }

        public double? CO2 { get; set; }

        public double? CO { get; set; }

        public double? Water { get; set; }

        public double? SF6 { get; set; }

        public double? TDG { get; set; }

        public double? TDCG { get; set; }

        /// <summary>
        /// Lifted nullable addition yields null if any of the six terms is null. For example, H2
        /// 10, CH4 5, C2H2 0, C2H4 2, C2H6 3 and CO 100 give 120. CO2, O2 and N2 are left out, and
        /// the result is never compared with the stored TDCG.
        /// </summary>
        public double? CalculatedTDCG => C2H2 + C2H4 + C2H6 + H2 + CH4 + CO;

        public double? THCG { get; set; }

        public double? RelativeSaturation { get; set; }

        public double? Load { get; set; }

        public double? TopOilTemperature { get; set; }

        public double? AmbientTemperature { get; set; }

        public double? C3H6 { get; set; }

        public double? C3H8 { get; set; }

        /// <summary>
        /// The name passed in must match the property name exactly, or bindings on that property
        /// will not refresh.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            // The event is null while there are no subscribers, so raising it without this check
            // would throw.
            if (PropertyChanged is not null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
