/*
 * Checks the gas diagnostics of Diagnostic against fixed inputs: Duval zones, the Rogers, IEC
 * 60599 and Doernenburg ratio faults, key gas faults and IEEE conditions. Rogers, IEC 60599 and
 * Doernenburg are fed ready-made ratios. The Duval and key gas helpers take raw gas values and
 * fill in the arguments the tests do not vary. Each method takes its gases in its own order, so
 * every row must follow the parameter list of the method it calls.
 */
using System.Collections.Generic;
using Xunit;

namespace CalistoView.Tests
{
    /// <summary>
    /// The diagnostic rules, called as MainWindow.CalculateDiagnostic calls them.
    /// </summary>
    public class DiagnosticTests
    {
        /// <summary>
        /// xUnit builds a new test class instance for every test, so each test gets its own
        /// Diagnostic.
        /// </summary>
        private readonly Diagnostic diagnostic = new Diagnostic();

        /// <summary>
        /// MainWindow passes the combo indexes as the equipment and oil types: index 1 of each is a
        /// power transformer with mineral oil.
        /// </summary>
        private List<DuvalTriangleZone> Duval(double? h2, double? c2h6, double? ch4, double? c2h2, double? c2h4, int transformer = 1, int oil = 1)
            => diagnostic.GetDuvalZone(h2, c2h6, ch4, c2h2, c2h4, false, false, true, (DuvalEquipmentType)transformer, (DuvalOilType)oil);

        /// <summary>
        /// The helper takes gases as h2, c2h6, ch4, c2h2, c2h4, so the third to fifth arguments are
        /// CH4, C2H2 and C2H4. In every row these three add up to 100, which is why the raw values
        /// read directly as the percentages in the comments. The result list holds the main zone
        /// first, then two child slots that hold NoAnalysisNeeded when the main zone does not call
        /// for them.
        /// </summary>
        [Fact]
        public void Duval_PowerTransformerMineralOil_MainZoneAndTheChildZonesItCallsFor()
        {
            // CH4 60 %, C2H4 38 %, C2H2 2 %: T2, which calls for both low temperature triangles.
            Assert.Equal(new[] { DuvalTriangleZone.T2, DuvalTriangleZone.C, DuvalTriangleZone.C }, Duval(10, 30, 60, 2, 38));
            // CH4 90 %, C2H4 8 %, C2H2 2 %: T1 calls only for the first.
            Assert.Equal(new[] { DuvalTriangleZone.T1, DuvalTriangleZone.S, DuvalTriangleZone.NoAnalysisNeeded }, Duval(50, 60, 90, 2, 8));
            // CH4 30 %, C2H4 60 %, C2H2 10 %: T3 calls only for the second.
            Assert.Equal(new[] { DuvalTriangleZone.T3, DuvalTriangleZone.NoAnalysisNeeded, DuvalTriangleZone.T3 }, Duval(10, 5, 30, 10, 60));
            // C2H2 40 % with C2H4 10 %: D1, no child zone.
            Assert.Equal(new[] { DuvalTriangleZone.D1, DuvalTriangleZone.NoAnalysisNeeded, DuvalTriangleZone.NoAnalysisNeeded }, Duval(10, 5, 50, 40, 10));
            // C2H2 20 % with C2H4 30 %: D2.
            Assert.Equal(DuvalTriangleZone.D2, Duval(10, 5, 50, 20, 30)[0]);
            // C2H2 8 % with C2H4 30 %: DT.
            Assert.Equal(DuvalTriangleZone.DT, Duval(10, 5, 62, 8, 30)[0]);
            // CH4 98 %: PD.
            Assert.Equal(DuvalTriangleZone.PD, Duval(10, 5, 98, 1, 1)[0]);
        }

        /// <summary>
        /// Index 0 for both types gives a one-element list with no child slots. The main zone is
        /// the same T2 that these gases give with index 1.
        /// </summary>
        [Fact]
        public void Duval_UnknownTypes_UseTheMineralTriangleAlone()
        {
            Assert.Equal(new[] { DuvalTriangleZone.T2 }, Duval(10, 30, 60, 2, 38, 0, 0));
        }

        [Fact]
        public void Duval_MissingOrZeroGases_AreNotApplicable()
        {
            Assert.Equal(new[] { DuvalTriangleZone.NotApplicable }, Duval(10, 30, null, 2, 38));
            Assert.Equal(new[] { DuvalTriangleZone.NotApplicable }, Duval(10, 30, 0, 0, 0));
            // A missing C2H6 leaves the child zones not applicable.
            Assert.Equal(new[] { DuvalTriangleZone.T2, DuvalTriangleZone.NotApplicable, DuvalTriangleZone.NotApplicable }, Duval(10, null, 60, 2, 38));
        }

        /// <summary>
        /// The rows move away from the normal row (0.5, 0.05, 0.5) one ratio at a time. Lowering
        /// CH4/H2 to 0.05 gives low-energy partial discharge. Raising C2H2/C2H4 to 0.1 gives
        /// UnknownRogersRatioFault. Raising C2H4/C2H6 to 2.0 gives the low-temperature thermal
        /// fault.
        /// </summary>
        [Theory]
        [InlineData(0.5, 0.05, 0.5, RogersRatioFaultType.NormalOperation)]
        [InlineData(0.05, 0.05, 0.5, RogersRatioFaultType.LowEnergyPartialDischarge)]
        [InlineData(0.5, 1.0, 4.0, RogersRatioFaultType.Arcing)]
        [InlineData(0.5, 0.05, 2.0, RogersRatioFaultType.LowTemperatureThermalFault)]
        [InlineData(1.0, 0.05, 3.0, RogersRatioFaultType.ThermalFaultTemperatureRangeLess700C)]
        [InlineData(2.0, 0.05, 4.0, RogersRatioFaultType.ThermalFaultTemperatureRangeOver700C)]
        [InlineData(0.5, 0.1, 0.5, RogersRatioFaultType.UnknownRogersRatioFault)]
        [InlineData(null, 0.05, 0.5, RogersRatioFaultType.NotApplicable)]
        public void Rogers_CodesTheThreeRatios(double? ch4_h2, double? c2h2_c2h4, double? c2h4_c2h6, RogersRatioFaultType expected)
        {
            Assert.Equal(expected, diagnostic.FindRogersRatioFaultType(ch4_h2, c2h2_c2h4, c2h4_c2h6));
        }

        /// <summary>
        /// In the last four rows, CH4/H2 and C2H4/C2H6 stay at 0.5 and only C2H2/C2H4 moves. It
        /// gives UnknownThermalFault at 0.1, UnknownIEC60599Fault at 0.2 and UnknownDischarge at
        /// 0.5, so these rows pin down which unknown category each band falls in.
        /// </summary>
        [Theory]
        [InlineData(0.05, 5.0, 0.1, IEC60599FaultType.PartialDischarge)]
        [InlineData(0.3, 1.5, 3.0, IEC60599FaultType.DischargeLowEnergy)]   // also fits D2: the first rule wins
        [InlineData(0.6, 0.8, 3.0, IEC60599FaultType.DischargeHighEnergy)]
        [InlineData(2.0, 0.5, 0.5, IEC60599FaultType.ThermalFaultTemperatureLess300C)]
        [InlineData(2.0, 0.05, 2.0, IEC60599FaultType.ThermalFaultTemperatureRange300To700C)]
        [InlineData(2.0, 0.1, 5.0, IEC60599FaultType.ThermalFaultTemperatureOver700C)]
        [InlineData(0.15, 0.05, 0.5, IEC60599FaultType.UnknownPartialDischarge)]
        [InlineData(0.5, 0.5, 0.5, IEC60599FaultType.UnknownDischarge)]
        [InlineData(0.5, 0.1, 0.5, IEC60599FaultType.UnknownThermalFault)]
        [InlineData(0.5, 0.2, 0.5, IEC60599FaultType.UnknownIEC60599Fault)]
        [InlineData(0.5, null, 0.5, IEC60599FaultType.NotApplicable)]
        public void IEC60599_FirstMatchingRuleWins(double? ch4_h2, double? c2h2_c2h4, double? c2h4_c2h6, IEC60599FaultType expected)
        {
            Assert.Equal(expected, diagnostic.FindIEC60599FaultType(ch4_h2, c2h2_c2h4, c2h4_c2h6));
        }

        /// <summary>
        /// The six gas values are the same in every row, so only the four ratios decide. Arcing and
        /// FaultNotIdentifiable differ only in C2H2/C2H4, at 1.0 and 0.75.
        /// </summary>
        [Theory]
        [InlineData(2.0, 0.5, 0.2, 0.5, DoernenburgRatioFaultType.ThermalDecomposition)]
        [InlineData(0.05, 0.5, 0.2, 0.5, DoernenburgRatioFaultType.CoronaLowIntensity)]
        [InlineData(0.5, 1.0, 0.5, 0.3, DoernenburgRatioFaultType.ArcingHighIntensity)]
        [InlineData(0.5, 0.75, 0.5, 0.3, DoernenburgRatioFaultType.FaultNotIdentifiable)]
        [InlineData(0.5, 1.0, null, 0.3, DoernenburgRatioFaultType.NotApplicable)]
        public void Doernenburg_RatiosOfAnExceedingSample(double? ch4_h2, double? c2h2_c2h4, double? c2h2_ch4, double? c2h6_c2h2, DoernenburgRatioFaultType expected)
        {
            // Every gas over its limit, main gases over twice theirs.
            Assert.Equal(expected, diagnostic.GetDoernenburgRatioFault(300, 300, 40, 200, 100, 400, ch4_h2, c2h2_c2h4, c2h2_ch4, c2h6_c2h2));
        }

        /// <summary>
        /// Both calls share the last four gas values and differ in the first two gases and in the
        /// ratios. Neither call reaches a ratio-based fault.
        /// </summary>
        [Fact]
        public void Doernenburg_GasLimitsDecideWhetherRatiosAreRead()
        {
            // No main gas over twice its limit.
            Assert.Equal(DoernenburgRatioFaultType.NormalOperation, diagnostic.GetDoernenburgRatioFault(150, 100, 10, 20, 30, 400, 0.7, 0.5, 0.1, 3));
            // Main and secondary gases over, but neither C2H2 nor C2H4 over its limit.
            Assert.Equal(DoernenburgRatioFaultType.DoernenburgAnalysisNotApplicable, diagnostic.GetDoernenburgRatioFault(300, 50, 10, 20, 30, 400, 0.2, 0.5, 0.2, 3));
        }

        /// <summary>
        /// allGases looks only at the five gases other than CO, so a null CO still counts as all
        /// gases present. TDCG comes from Sample.CalculatedTDCG and falls back to 0 when that is
        /// null.
        /// </summary>
        private KeyGasFaultType KeyGas(double? h2, double? c2h6, double? ch4, double? c2h2, double? c2h4, double? co)
        {
            var sample = new Sample { H2 = h2, C2H6 = c2h6, CH4 = ch4, C2H2 = c2h2, C2H4 = c2h4, CO = co };
            var allGases = h2 != null && c2h6 != null && ch4 != null && c2h2 != null && c2h4 != null;
            return diagnostic.GetKeyGasFault(true, allGases, h2, c2h6, ch4, c2h2, c2h4, co, sample.CalculatedTDCG ?? 0, false, false);
        }

        /// <summary>
        /// Each row's six gases add up to 100, so every value is that gas's share in percent. With
        /// H2 at 60, C2H2 at 20 gives ElectricalArcing, while C2H2 at exactly 10 gives
        /// CoronaPartialDischarge2. C2H2 at 45 gives arcing, but C2H2 at 40 with H2 at 5 is
        /// unknown.
        /// </summary>
        [Theory]
        [InlineData(90, 2, 2, 1, 2, 3, KeyGasFaultType.CoronaPartialDischarge1)]
        [InlineData(60, 15, 10, 5, 5, 5, KeyGasFaultType.CoronaPartialDischargeStrayGassing)]
        [InlineData(60, 5, 5, 20, 5, 5, KeyGasFaultType.ElectricalArcing)]
        [InlineData(60, 5, 10, 10, 10, 5, KeyGasFaultType.CoronaPartialDischarge2)]   // C2H2 exactly 10
        [InlineData(5, 5, 5, 0, 5, 80, KeyGasFaultType.ThermalFaultCellulose1)]
        [InlineData(25, 5, 5, 0, 5, 60, KeyGasFaultType.ThermalFaultCellulose2)]
        [InlineData(10, 40, 20, 0, 10, 20, KeyGasFaultType.ThermalFaultOil2)]
        [InlineData(10, 20, 40, 0, 10, 20, KeyGasFaultType.ThermalFaultOil3)]
        [InlineData(10, 5, 10, 10, 60, 5, KeyGasFaultType.ThermalFaultOilSevere)]
        [InlineData(10, 15, 20, 0, 52, 3, KeyGasFaultType.ThermalFaultOilLowEnergy)]
        [InlineData(10, 15, 15, 45, 10, 5, KeyGasFaultType.ElectricalArcing)]
        [InlineData(5, 20, 20, 40, 10, 5, KeyGasFaultType.UnknownKeyGasFault)]
        public void KeyGas_TheDominantGasDecides(double h2, double c2h6, double ch4, double c2h2, double c2h4, double co, KeyGasFaultType expected)
        {
            Assert.Equal(expected, KeyGas(h2, c2h6, ch4, c2h2, c2h4, co));
        }

        [Fact]
        public void KeyGas_MissingGasesOrNoLimitExceeded()
        {
            // A null CH4 makes allGases false.
            Assert.Equal(KeyGasFaultType.NotApplicable, KeyGas(90, 2, null, 1, 2, 3));
            // A null CO leaves allGases true, yet the expected result is still NotApplicable.
            Assert.Equal(KeyGasFaultType.NotApplicable, KeyGas(90, 2, 2, 1, 2, null));
            Assert.Equal(KeyGasFaultType.NotApplicable, KeyGas(0, 0, 0, 0, 0, 0));
            // The gases are those of the first theory row, which gives CoronaPartialDischarge1.
            // Passing false as the first flag, a TDCG of 100 and true as the last flag turns the
            // result into NormalOperation.
            Assert.Equal(KeyGasFaultType.NormalOperation, diagnostic.GetKeyGasFault(false, true, 90, 2, 2, 1, 2, 3, 100, false, true));
        }

        /// <summary>
        /// The argument order here is h2, ch4, c2h2, c2h4, c2h6, co, co2, tdcg, unlike the other
        /// methods. H2 at 100 stays Condition1 while 101 reaches Condition2. H2 at 1800 is
        /// Condition3, and 1801 with a TDCG of 4631 is Condition4. TDCG is passed as given, not
        /// recomputed from the gases.
        /// </summary>
        [Theory]
        [InlineData(100, 0, 0, 0, 0, 0, 0, 0, IEEEConditionType.Condition1, null)]
        [InlineData(101, 0, 0, 0, 0, 0, 0, 0, IEEEConditionType.Condition2, "H2")]
        [InlineData(0, 121, 2, 0, 0, 0, 0, 0, IEEEConditionType.Condition2, "CH4,C2H2")]
        [InlineData(701, 0, 0, 0, 0, 0, 4001, 0, IEEEConditionType.Condition3, "H2,CO2")]
        [InlineData(1800, 0, 0, 0, 0, 0, 0, 0, IEEEConditionType.Condition3, "H2")]
        [InlineData(1801, 0, 0, 0, 0, 0, 0, 4631, IEEEConditionType.Condition4, "H2,TDCG")]
        public void IEEE_FirstBandHitFromTheMostSevere(double h2, double ch4, double c2h2, double c2h4, double c2h6, double co, double co2, double tdcg, IEEEConditionType expected, string gases)
        {
            // elements lists the gases that set the condition, comma separated in argument order
            // with TDCG last. The Condition1 row expects null.
            Assert.Equal(expected, diagnostic.GetIEEE57104Condition(h2, ch4, c2h2, c2h4, c2h6, co, co2, tdcg, out var elements));
            Assert.Equal(gases, elements);
        }
    }
}
