using Serilog;
using System;
using System.Collections.Generic;

namespace CalistoView {
    public class Diagnostic {

        /// <summary>
        /// Performs fault level for rogers ratio analysis
        /// </summary>
        /// <param name="ch4_h2">The CH4/H2 input</param>
        /// <param name="c2h2_c2h4">The C2H2/C2H4 input</param>
        /// <param name="c2h4_c2h6">The C2H4/C2H6 input</param>
        /// <returns>Returns the fault level of the input</returns>
        public RogersRatioFaultType FindRogersRatioFaultType(double? ch4_h2, double? c2h2_c2h4, double? c2h4_c2h6) {
            // Null for any ratio gives NotApplicable. Each ratio is then binned into code 0, 1 or
            // 2, and only six code combinations map to a named fault; every other combination is
            // UnknownRogersRatioFault.
            RogersRatioFaultType faultType;
            if (ch4_h2 == null || c2h2_c2h4 == null || c2h4_c2h6 == null) {
                return RogersRatioFaultType.NotApplicable;
            }

            int c2h2_c2h4Idx, ch4_h2Idx, c2h4_c2h6Idx;
            // First row index
            if (c2h2_c2h4 < 0.1) {
                c2h2_c2h4Idx = 0;
            } else if (c2h2_c2h4 <= 3) {
                c2h2_c2h4Idx = 1;
            } else {
                c2h2_c2h4Idx = 2;
            }

            // Second row index
            if (ch4_h2 < 0.1) {
                ch4_h2Idx = 1;
            } else if (ch4_h2 < 1) {
                ch4_h2Idx = 0;
            } else {
                ch4_h2Idx = 2;
            }

            // Third row index
            if (c2h4_c2h6 < 1) {
                c2h4_c2h6Idx = 0;
            } else if (c2h4_c2h6 <= 3) {
                c2h4_c2h6Idx = 1;
            } else {
                c2h4_c2h6Idx = 2;
            }

            // The checks are mutually exclusive combinations, so their order does not change the
            // result.
            if (c2h2_c2h4Idx == 0 && ch4_h2Idx == 0 && c2h4_c2h6Idx == 0) {
                faultType = RogersRatioFaultType.NormalOperation;
            }
            else if (c2h2_c2h4Idx == 0 && ch4_h2Idx == 1 && c2h4_c2h6Idx == 0) {
                faultType = RogersRatioFaultType.LowEnergyPartialDischarge;
            }
            else if (c2h2_c2h4Idx == 1 && ch4_h2Idx == 0 && c2h4_c2h6Idx == 2) {
                faultType = RogersRatioFaultType.Arcing;
            }
            else if (c2h2_c2h4Idx == 0 && ch4_h2Idx == 0 && c2h4_c2h6Idx == 1) {
                faultType = RogersRatioFaultType.LowTemperatureThermalFault;
            }
            else if (c2h2_c2h4Idx == 0 && ch4_h2Idx == 2 && c2h4_c2h6Idx == 1) {
                faultType = RogersRatioFaultType.ThermalFaultTemperatureRangeLess700C;
            }
            else if (c2h2_c2h4Idx == 0 && ch4_h2Idx == 2 && c2h4_c2h6Idx == 2) {
                faultType = RogersRatioFaultType.ThermalFaultTemperatureRangeOver700C;
            }
            else {
                faultType = RogersRatioFaultType.UnknownRogersRatioFault; 
            }
            return faultType;
        }

        /// <summary>
        /// Find fault type for IEC 60599 analysis
        /// </summary>
        /// <param name="ch4_h2">The CH4/H2 input</param>
        /// <param name="c2h2_c2h4">The C2H2/C2H4 input</param>
        /// <param name="c2h4_c2h6">The C2H4/C2H6 input</param>
        /// <returns>Return the fault type of the analysis</returns>
        public IEC60599FaultType FindIEC60599FaultType(double? ch4_h2, double? c2h2_c2h4, double? c2h4_c2h6) {
            // Null for any ratio gives NotApplicable. The rules are tested in order and the first
            // match wins, so the earlier specific rules shadow the later catch-alls.
            IEC60599FaultType faultType;
            if (ch4_h2 == null || c2h2_c2h4 == null || c2h4_c2h6 == null) {
                return IEC60599FaultType.NotApplicable;
            }

            // This rule ignores C2H2/C2H4, so a reading with CH4/H2 0.05 and C2H4/C2H6 0.1 is
            // PartialDischarge whatever its acetylene ratio.
            if (ch4_h2 < 0.1 && c2h4_c2h6 < 0.2) {
                faultType = IEC60599FaultType.PartialDischarge;
            } else if (c2h2_c2h4 > 1 && ch4_h2 >= 0.1 && ch4_h2 <= 0.5 && c2h4_c2h6 > 1) {
                faultType = IEC60599FaultType.DischargeLowEnergy;
            } else if (c2h2_c2h4 >= 0.6 && c2h2_c2h4 <= 2.5 && ch4_h2 >= 0.1 && ch4_h2 <= 1 && c2h4_c2h6 > 2) {
                faultType = IEC60599FaultType.DischargeHighEnergy;
            } else if (ch4_h2 > 1 && c2h4_c2h6 < 1) {
                faultType = IEC60599FaultType.ThermalFaultTemperatureLess300C;
            } else if (c2h2_c2h4 < 0.1 && ch4_h2 > 1 && c2h4_c2h6 > 1 && c2h4_c2h6 <= 4) {
                faultType = IEC60599FaultType.ThermalFaultTemperatureRange300To700C;
            } else if (c2h2_c2h4 < 0.2 && ch4_h2 > 1 && c2h4_c2h6 > 4) {
                faultType = IEC60599FaultType.ThermalFaultTemperatureOver700C;
            } else if (ch4_h2 < 0.2) {
                faultType = IEC60599FaultType.UnknownPartialDischarge;
            } else if (c2h2_c2h4 > 0.2) {
                faultType = IEC60599FaultType.UnknownDischarge;
            } else if (c2h2_c2h4 < 0.2) {
                faultType = IEC60599FaultType.UnknownThermalFault;
            } else {
                faultType = IEC60599FaultType.UnknownIEC60599Fault;
            }

            return faultType;
        }


        /// <summary>
        /// Find the fault type for Doernenburg ratio analysis
        /// </summary>
        /// <param name="h2">The input h2</param>
        /// <param name="ch4">The ch4 input</param>
        /// <param name="c2h2">The c2h2 input</param>
        /// <param name="c2h4">The c2h4 input</param>
        /// <param name="c2h6">The c2h6 input</param>
        /// <param name="co">The co input</param>
        /// <param name="ch4_h2">The ch4/h2 input</param>
        /// <param name="c2h2_c2h4">The c2h2_c2h4 input</param>
        /// <param name="c2h2_ch4">The c2h2_ch4 input</param>
        /// <param name="c2h6_c2h2">The c2h6/c2h2 input</param>
        /// <returns>Returns the fault of the analysis</returns>
        public DoernenburgRatioFaultType GetDoernenburgRatioFault(double? h2, double? ch4, double? c2h2, double? c2h4, double? c2h6, double? co, double? ch4_h2, double? c2h2_c2h4, double? c2h2_ch4, double? c2h6_c2h2) {
            // Only the four ratios are checked for null. A null gas concentration makes each of
            // its comparisons below false and never fails the call.
            DoernenburgRatioFaultType faultType = DoernenburgRatioFaultType.NotApplicable;
            if ((ch4_h2 == null) || (c2h2_c2h4 == null) || (c2h2_ch4 == null) || (c2h6_c2h2 == null)) {
                return DoernenburgRatioFaultType.NotApplicable;
            }

            // These are per-gas limits in the same unit as the inputs. The main-gas test uses
            // twice each limit, so H2 must be above 200 to count there.
            int h2Limit = 100;
            int ch4Limit = 120;
            int coLimit = 350;
            int c2h2Limit = 35;
            int c2h4Limit = 50;
            int c2h6Limit = 65;

            // Null concentrations compare false, so a missing gas counts as not exceeded.
            bool isMainGasLimitExceeded = ((h2 > (2 * h2Limit))
                || (ch4 > (2 * ch4Limit))
                || (c2h2 > (2 * c2h2Limit))
                || (c2h4 > (2 * c2h4Limit)));

            bool isSecondaryGasLimitExceeded = ((co > coLimit)
                || (c2h6 > c2h6Limit));

            bool isG1Exceeded = ((h2 > h2Limit)
                || (ch4 > ch4Limit));

            bool isG2Exceeded = ((c2h2 > c2h2Limit)
                || (c2h4 > c2h4Limit));

            bool isSeriousG1Exceeded = ((c2h2 > c2h2Limit)
                || (ch4 > ch4Limit));

            bool isSeriousG1G2Exceeded = ((c2h2 > c2h2Limit)
                || (c2h6 > c2h6Limit));

            // Ratios are only interpreted when a main gas exceeds twice its limit, a secondary gas
            // exceeds its limit, and all four group flags hold. Otherwise the result is
            // NormalOperation or DoernenburgAnalysisNotApplicable.
            if (isMainGasLimitExceeded && isSecondaryGasLimitExceeded) {
                if (isG1Exceeded && isG2Exceeded && isSeriousG1Exceeded && isSeriousG1G2Exceeded) {
                    // These ratio patterns are tested in order. A ratio sitting exactly on 0.75,
                    // 0.3 or 0.4 satisfies none of the strict bounds and gives
                    // FaultNotIdentifiable.
                    if ((ch4_h2 > 1) && (c2h2_c2h4 < 0.75) && (c2h2_ch4 < 0.3) && (c2h6_c2h2 > 0.4)) {
                        faultType = DoernenburgRatioFaultType.ThermalDecomposition;
                    }
                    else if ((ch4_h2 < 0.1) && (c2h2_ch4 < 0.3) && (c2h6_c2h2 > 0.4)) {
                        faultType = DoernenburgRatioFaultType.CoronaLowIntensity;
                    }
                    else if ((ch4_h2 >= 0.1) && (ch4_h2 <= 1) && (c2h2_c2h4 > 0.75) && (c2h2_ch4 > 0.3) && (c2h6_c2h2 < 0.4)) {
                        faultType = DoernenburgRatioFaultType.ArcingHighIntensity;
                    }
                    else {
                        faultType = DoernenburgRatioFaultType.FaultNotIdentifiable;
                    }
                }
                else {
                    faultType = DoernenburgRatioFaultType.DoernenburgAnalysisNotApplicable;
                }
            } else {
                faultType = DoernenburgRatioFaultType.NormalOperation;
            }

            return faultType;
        }

        /// <summary>
        /// Get the type of fault in key gas analysis method.
        /// </summary>
        /// <param name="isLimitExceeded">is the concentration of gas exceeded</param>
        /// <param name="keyGasNotNull">is there a gas overconcentrated from analyzed gases</param>
        /// <param name="h2Rule">The input h2</param>
        /// <param name="c2h6Rule">The input c2h6</param>
        /// <param name="ch4Rule">The input ch4</param>
        /// <param name="c2h2Rule">The input c2h2</param>
        /// <param name="c2h4Rule">The input c2h4</param>
        /// <param name="coRule">The input co</param>
        /// <param name="tdcg">The input tdcg</param>
        /// <param name="isKeygasForDifferential">is keygas analysis differential (0 = no, 1 = yes)</param>
        /// <param name="analysisLimit">Above limit of key gas analyze?</param>
        /// <returns>Returns the fault of the analysis</returns>
        public KeyGasFaultType GetKeyGasFault(bool isLimitExceeded, bool keyGasNotNull, double? h2Rule, double? c2h6Rule, double? ch4Rule, double? c2h2Rule, double? c2h4Rule, double? coRule, double tdcg, bool isKeygasForDifferential, bool analysisLimit) {

            // The order of checks matters. The limit gate returns NormalOperation first, even if
            // the gas inputs are missing.
            KeyGasFaultType keyGasFailureType;
            if (!isLimitExceeded && analysisLimit) {
                return KeyGasFaultType.NormalOperation;
            }

            // A null CO makes the method NotApplicable before any percentage is computed. The
            // other gases are not null-checked here.
            if (!keyGasNotNull || coRule == null) {
                return KeyGasFaultType.NotApplicable;
            }

            // Check and get failure type
            if (tdcg == 0) {
                keyGasFailureType = KeyGasFaultType.NotApplicable;
            } else {
                keyGasFailureType = FindKeyGasFaultType(tdcg, h2Rule, ch4Rule, c2h2Rule, c2h4Rule, c2h6Rule, coRule);
            }

            return keyGasFailureType;
        }

        /// <summary>
        /// Gets the type of key gas fault
        /// </summary>
        /// <param name="tdcg">The TDCG value</param>
        /// <param name="h2">The h2 gas value</param>
        /// <param name="ch4">The ch4 gas value</param>
        /// <param name="c2h2">The c2h2 gas value</param>
        /// <param name="c2h4">The c2h4 gas value</param>
        /// <param name="c2h6">The c2h6 gas value</param>
        /// <param name="co">The co gas value</param>
        /// <returns>The fault type of key gas fault</returns>
        private KeyGasFaultType FindKeyGasFaultType(double tdcg, double? h2, double? ch4, double? c2h2, double? c2h4, double? c2h6, double? co) {
            // Determine the percentage of each gas of the TDGC
            double h2Percent = 100 * h2.Value / tdcg;
            double ch4Percent = 100 * ch4.Value / tdcg;
            double c2h2Percent = 100 * c2h2.Value / tdcg;
            double c2h4Percent = 100 * c2h4.Value / tdcg;
            double c2h6Percent = 100 * c2h6.Value / tdcg;
            double coPercent = 100 * co.Value / tdcg;
            // Branches are tested in dominance order: H2, then CO, then CH4 plus C2H6, then C2H4,
            // then acetylene. The first share above 50 percent decides the group.
            if (h2Percent > 50) {
                // Acetylene is tested as a raw concentration of 10, not as a percentage. A value
                // of exactly 10 matches none of the first three tests and gives
                // CoronaPartialDischarge2.
                if (h2Percent > 80 && c2h2 < 10) {
                    return KeyGasFaultType.CoronaPartialDischarge1;
                } else if (c2h2 < 10 && (c2h6Percent + ch4Percent) > 20) {
                    return KeyGasFaultType.CoronaPartialDischargeStrayGassing;
                } else if (c2h2 > 10) {
                    return KeyGasFaultType.ElectricalArcing;
                } else {
                    return KeyGasFaultType.CoronaPartialDischarge2;
                }
            } else if (coPercent > 50) {
                if (coPercent > 70) {
                    return KeyGasFaultType.ThermalFaultCellulose1;
                } else if (h2Percent > 20) {
                    return KeyGasFaultType.ThermalFaultCellulose2;
                } else if (c2h2 >= 10) {
                    return KeyGasFaultType.ThermalFaultOilSeverePaperHeated;
                } else {
                    return KeyGasFaultType.ThermalFaultOil1;
                }
            } else if ((c2h6Percent + ch4Percent) > 50) {
                // Ethane must lead methane by at least 5 points for this case. If neither gas
                // leads by 5, the final else also gives ThermalFaultOil2.
                if ((c2h6Percent - ch4Percent) >= 5) {
                    return KeyGasFaultType.ThermalFaultOil2;
                } else if (((ch4Percent - c2h6Percent) >= 5) && c2h2 < 10) {
                    return KeyGasFaultType.ThermalFaultOil3;
                } else if (((ch4Percent - c2h6Percent) >= 5) && c2h2 >= 10) {
                    return KeyGasFaultType.ThermalFaultOilSevere;
                } else {
                    return KeyGasFaultType.ThermalFaultOil2;
                }
            } else if (c2h4Percent > 50) {
                if (c2h2 < 10 && ((ch4Percent + c2h6Percent) > 30)) {
                    return KeyGasFaultType.ThermalFaultOilLowEnergy;
                } else if (c2h2 >= 10) {
                    return KeyGasFaultType.ThermalFaultOilSevere;
                } else {
                    return KeyGasFaultType.ThermalFaultOil4;
                }
            } else if (c2h2 > 10) {
                // C2H4 above 50 percent was already taken by the previous branch, so this inner
                // test cannot be reached. If neither inner test matches, the result is
                // UnknownKeyGasFault.
                if (c2h4Percent > 50) {
                    return KeyGasFaultType.ThermalFaultOilSevere;
                } else if ((h2Percent + c2h2Percent) > 50) {
                    return KeyGasFaultType.ElectricalArcing;
                }
            }

            return KeyGasFaultType.UnknownKeyGasFault;
        }

        /// <summary>
        /// Gets all zones of duval triangle analysis
        /// </summary>
        /// <param name="h2Rule">value of hydrogen gas</param>
        /// <param name="c2h6Rule">value of etane gas</param>
        /// <param name="ch4Rule">value of metane gas</param>
        /// <param name="c2h2Rule">value of acetylene gas</param>
        /// <param name="c2h4Rule">value of etene gas</param>
        /// <param name="verifyLimit">is data limits verified for duval triangle analysis</param>
        /// <param name="verifyAlarm">is data alarms verified for duval triangle analysis</param>
        /// <param name="isLimitExceeded">is any limit exceeded for TDCG, CO, CO2, H2, CH4, C2H6, C2H2 and C2H4</param>
        /// <param name="duvalEquipmentType">equipment type understudy</param>
        /// <param name="duvalOilType">oil type understudy</param>
        /// <returns>A list of Duval Triangle zones</returns>
        public List<DuvalTriangleZone> GetDuvalZone(double? h2Rule, double? c2h6Rule, double? ch4Rule, double? c2h2Rule, double? c2h4Rule, bool verifyLimit, bool verifyAlarm, bool isLimitExceeded, DuvalEquipmentType duvalEquipmentType, DuvalOilType duvalOilType) {

            // Always returns at least one zone. When a parent triangle has child triangles, it
            // returns exactly three: the main zone, then the child zones in slots 1 and 2.
            List<DuvalTriangleZone> duvalZones = new List<DuvalTriangleZone>();

            // Verify if any result is null
            if (ch4Rule == null || c2h4Rule == null || c2h2Rule == null ||
                (ch4Rule != null && c2h4Rule != null && c2h2Rule != null && (ch4Rule < 0 || c2h4Rule < 0 || c2h2Rule < 0))) {
                duvalZones.Add(DuvalTriangleZone.NotApplicable);
                return duvalZones;

            }

            // The alarm gate is checked before the limit gate. Both return early when no limit is
            // exceeded, but with different zones.
            if (!isLimitExceeded && verifyAlarm) {
                duvalZones.Add(DuvalTriangleZone.NoAlarm);
                return duvalZones;
            }

            if (verifyLimit && !isLimitExceeded) {
                duvalZones.Add(DuvalTriangleZone.NotApplicable);
                return duvalZones;
            }

            // Check if div by zero will happend
            double total = ch4Rule.Value + c2h4Rule.Value + c2h2Rule.Value;
            if (total == 0) {
                duvalZones.Add(DuvalTriangleZone.NotApplicable);
                return duvalZones;
            }

            // Will contain gases concentration in %.
            List<DuvalTriangle> triangles = GetDuvalTriangles(duvalEquipmentType, duvalOilType);

            // Percentage calcs
            double pctCH4 = (ch4Rule.Value / total) * 100;
            double pctC2H4 = (c2h4Rule.Value / total) * 100;
            double pctC2H2 = (c2h2Rule.Value / total) * 100;

            duvalZones.Add(LocateDuvalZone(triangles, pctCH4, pctC2H4, pctC2H2));

            // Child triangle zone
            // if more than one triangles, that is, if parent triangle to study.
            if (triangles.Count > 1) {

                // The two child slots are pre-filled so they can be assigned by index. A slot
                // stays NoAnalysisNeeded when the main zone does not call for that child.
                duvalZones.Add(DuvalTriangleZone.NoAnalysisNeeded);
                duvalZones.Add(DuvalTriangleZone.NoAnalysisNeeded);

                if (triangles.Contains(DuvalTriangle.MineralOils)) {
                    // For mineral oil, a T2 main zone fills both child slots. For FR3, a T1 main
                    // zone also fills the second slot, while a T3 main zone fills only the second
                    // slot.
                    if (duvalZones[0] == DuvalTriangleZone.NoDiagnostic || duvalZones[0] == DuvalTriangleZone.T1 || duvalZones[0] == DuvalTriangleZone.T2) {
                        // get mineral oils LTF 4
                        duvalZones[1] = LocateChildDuvalZone(triangles[1], h2Rule, c2h6Rule, ch4Rule, c2h4Rule);
                    }

                    if (duvalZones[0] == DuvalTriangleZone.T2 || duvalZones[0] == DuvalTriangleZone.T3) {
                        // get mineral oils LTF 5
                        duvalZones[2] = LocateChildDuvalZone(triangles[2], h2Rule, c2h6Rule, ch4Rule, c2h4Rule);
                    }
                } else if (triangles.Contains(DuvalTriangle.FR3)) {
                    if (duvalZones[0] == DuvalTriangleZone.NoDiagnostic || duvalZones[0] == DuvalTriangleZone.T1 || duvalZones[0] == DuvalTriangleZone.T2) {
                        // get FR3 oil LTF 4
                        duvalZones[1] = LocateChildDuvalZone(triangles[1], h2Rule, c2h6Rule, ch4Rule, c2h4Rule);
                    }

                    if (duvalZones[0] == DuvalTriangleZone.T1 || duvalZones[0] == DuvalTriangleZone.T2 || duvalZones[0] == DuvalTriangleZone.T3) {
                        // get FR3 oil LTF 5
                        duvalZones[2] = LocateChildDuvalZone(triangles[2], h2Rule, c2h6Rule, ch4Rule, c2h4Rule);
                    }
                }

            }

            return duvalZones;
        }

        /// <summary>
        /// Gets the IEEE 57.104 condition of the equipment
        /// </summary>
        /// <param name="h2">The hydrogen quantity</param>
        /// <param name="ch4">The ch4 quantity</param>
        /// <param name="c2h2">The c2h2 quantity</param>
        /// <param name="c2h4">The c2h4 quantity</param>
        /// <param name="c2h6">The c2h6 quantity</param>
        /// <param name="co">The co quantity</param>
        /// <param name="co2">The co2 quantity</param>
        /// <param name="tdcg">The sum of all gasses</param>
        /// <returns>Returns the condition of equipment's condition</returns>
        public IEEEConditionType GetIEEE57104Condition(double h2, double ch4, double c2h2, double c2h4, double c2h6, double co, double co2, double tdcg, out string elements) {
            elements = null;
            // The condition bands are checked from most to least severe, and the first band hit is
            // returned. The elements output lists only the gases over that band's limits, in fixed
            // order and comma separated.
            if (h2 > 1800 || ch4 > 1000 || c2h2 > 35 || c2h4 > 200 || c2h6 > 150 || co > 1400 || co2 > 10000 || tdcg > 4630) {
                if (h2 > 1800) elements = FormatConditionGases(elements, "H2");
                if (ch4 > 1000) elements = FormatConditionGases(elements, "CH4");
                if (c2h2 > 35) elements = FormatConditionGases(elements, "C2H2");
                if (c2h4 > 200) elements = FormatConditionGases(elements, "C2H4");
                if (c2h6 > 150) elements = FormatConditionGases(elements, "C2H6");
                if (co > 1400) elements = FormatConditionGases(elements, "CO");
                if (co2 > 10000) elements = FormatConditionGases(elements, "CO2");
                if (tdcg > 4630) elements = FormatConditionGases(elements, "TDCG");

                // Condition 4 uses strict limits, while the lower bands use inclusive lower
                // bounds. For example, H2 of exactly 1800 is Condition 3, not 4.
                return IEEEConditionType.Condition4;
            } else if (h2 >= 701 || ch4 >= 401 || c2h2 >= 10 || c2h4 >= 101 || c2h6 >= 101 || co >= 571 || co2 >= 4001 || tdcg >= 1921) {
                if (h2 >= 701) elements = FormatConditionGases(elements, "H2");
                if (ch4 >= 401) elements = FormatConditionGases(elements, "CH4");
                if (c2h2 >= 10) elements = FormatConditionGases(elements, "C2H2");
                if (c2h4 >= 101) elements = FormatConditionGases(elements, "C2H4");
                if (c2h6 >= 101) elements = FormatConditionGases(elements, "C2H6");
                if (co >= 571) elements = FormatConditionGases(elements, "CO");
                if (co2 >= 4001) elements = FormatConditionGases(elements, "CO2");
                if (tdcg >= 1921) elements = FormatConditionGases(elements, "TDCG");

                return IEEEConditionType.Condition3;
            } else if (h2 >= 101 || ch4 >= 121 || c2h2 >= 2 || c2h4 >= 51 || c2h6 >= 66 || co >= 351 || co2 >= 2500 || tdcg >= 721) {
                if (h2 >= 101) elements = FormatConditionGases(elements, "H2");
                if (ch4 >= 121) elements = FormatConditionGases(elements, "CH4");
                if (c2h2 >= 2) elements = FormatConditionGases(elements, "C2H2");
                if (c2h4 >= 51) elements = FormatConditionGases(elements, "C2H4");
                if (c2h6 >= 66) elements = FormatConditionGases(elements, "C2H6");
                if (co >= 351) elements = FormatConditionGases(elements, "CO");
                if (co2 >= 2500) elements = FormatConditionGases(elements, "CO2");
                if (tdcg >= 721) elements = FormatConditionGases(elements, "TDCG");

                return IEEEConditionType.Condition2;
            } else {
                // Condition1 leaves elements null.
                return IEEEConditionType.Condition1;
            }
        }

        /// <summary>
        /// Locates the duval fault zone
        /// </summary>
        /// <param name="triangles">the triangles to study the zone</param>
        /// <param name="pctCH4">The percentage of working ch4 gas</param>
        /// <param name="pctC2H4">The percentage of working c2h4 gas</param>
        /// <param name="pctC2H2">The percentage of working c2hh2 gas</param>
        /// <returns>Returns the zone of operation of the analysis</returns>
        private DuvalTriangleZone LocateDuvalZone(List<DuvalTriangle> triangles, double pctCH4, double pctC2H4, double pctC2H2) {
            // The first triangle found in this fixed order wins. Only the main triangle of a list
            // is used here; child triangles are handled separately.
            if (triangles.Contains(DuvalTriangle.MineralOils)) {
                return DuvalZoneDetector.CheckMineralOilsTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.MineralOils);
            } else if (triangles.Contains(DuvalTriangle.LTC)) {
                return DuvalZoneDetector.CheckLTCTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.LTC);
            } else if (triangles.Contains(DuvalTriangle.LTCa)) {
                return DuvalZoneDetector.CheckLTCTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.LTCa);
            } else if (triangles.Contains(DuvalTriangle.LTCb)) {
                return DuvalZoneDetector.CheckLTCTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.LTCb);
            } else if (triangles.Contains(DuvalTriangle.LTCc)) {
                return DuvalZoneDetector.CheckLTCTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.LTCc);
            } else if (triangles.Contains(DuvalTriangle.LTCd)) {
                return DuvalZoneDetector.CheckLTCTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.LTCd);
            } else if (triangles.Contains(DuvalTriangle.LTCe)) {
                return DuvalZoneDetector.CheckLTCTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.LTCe);
            } else if (triangles.Contains(DuvalTriangle.Bio)) {
                return DuvalZoneDetector.CheckMineralOilsTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.Bio);
            } else if (triangles.Contains(DuvalTriangle.FR3)) {
                return DuvalZoneDetector.CheckMineralOilsTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.FR3);
            } else if (triangles.Contains(DuvalTriangle.Midel)) {
                return DuvalZoneDetector.CheckMineralOilsTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.Midel);
            } else if (triangles.Contains(DuvalTriangle.Silicone)) {
                return DuvalZoneDetector.CheckMineralOilsTriangle(pctCH4, pctC2H4, pctC2H2, DuvalTriangle.Silicone);
            }

            return DuvalTriangleZone.NotApplicable;
        }

        /// <summary>
        /// Find the child fault zone
        /// </summary>
        /// <param name="triangle">The parent triangle</param>
        /// <param name="h2">H2 gas value</param>
        /// <param name="c2h6">c2h6 gas value</param>
        /// <param name="ch4">ch4 gas value</param>
        /// <param name="c2h4">c2h4 gas value</param>
        /// <returns>Returns the child zone</returns>
        private DuvalTriangleZone LocateChildDuvalZone(DuvalTriangle triangle, double? h2, double? c2h6, double? ch4, double? c2h4) {
            // Child LTF 4
            if (triangle == DuvalTriangle.LTFMineralOils_4 || triangle == DuvalTriangle.LTFFR3_6) { // 4 and 6 if FR3
                // CH4 is not null-checked here because the caller already rejects a null CH4
                // before any child zone is requested.
                if (h2 == null || c2h6 == null || h2 < 0 || c2h6 < 0) {
                    return DuvalTriangleZone.NotApplicable;
                }

                // Is denominator zero
                double total = h2.Value + ch4.Value + c2h6.Value;

                if (total == 0) {
                    return DuvalTriangleZone.NotApplicable;
                }

                // Calc percentages
                double pctH2 = (100 * h2.Value) / total;
                double pctCH4 = (100 * ch4.Value) / total;
                double pctC2H6 = (100 * c2h6.Value) / total;

                if (triangle == DuvalTriangle.LTFMineralOils_4) {
                    return DuvalZoneDetector.CheckLTFMineralOils4Triangle(pctH2, pctCH4, pctC2H6);
                } else {
                    return DuvalZoneDetector.CheckLTFFR3Oils6Triangle(pctH2, pctCH4, pctC2H6);
                }
            } else if (triangle == DuvalTriangle.LTFMineralOils_5 || triangle == DuvalTriangle.LTFFR3_7) { // 5 and 7 if FR3
                // Verify for null or less than zero
                if (c2h6 == null || c2h6 < 0) {
                    return DuvalTriangleZone.NotApplicable;
                }

                // Is the denominator zero?
                double total = c2h4.Value + ch4.Value + c2h6.Value;
                if (total == 0) {
                    return DuvalTriangleZone.NotApplicable;
                }

                // Calc percentages
                double pctCH4 = (100 * ch4.Value) / total;
                double pctC2H4 = (100 * c2h4.Value) / total;
                double pctC2H6 = (100 * c2h6.Value) / total;

                if (triangle == DuvalTriangle.LTFMineralOils_5) {
                    return DuvalZoneDetector.CheckLTFMineralOils5Triangle(pctCH4, pctC2H4, pctC2H6);
                } else {
                    return DuvalZoneDetector.CheckLTFFR3Oils7Triangle(pctCH4, pctC2H4, pctC2H6);
                }
            }

            return DuvalTriangleZone.NotApplicable;
        }

        /// <summary>
        /// Gets if there is a parent triangle to analyze using duval triangles.
        /// </summary>
        /// <param name="duvalEquipCode">The equipment type selecte</param>
        /// <param name="duvalOilCode">The equipment dieletric type</param>
        /// <returns>Returns list of triangles</returns>
        public List<DuvalTriangle> GetDuvalTriangles(DuvalEquipmentType duvalEquipCode, DuvalOilType duvalOilCode) {
            // Load tap changer types map to a single LTC triangle. Only TRN with mineral oil, or
            // any specified equipment with FR3 oil, returns a parent with two child triangles.
            if (duvalEquipCode == DuvalEquipmentType.Unspecified) {
                return new List<DuvalTriangle>() { DuvalTriangle.MineralOils };
            } else if (duvalEquipCode == DuvalEquipmentType.LTC) {
                return new List<DuvalTriangle>() { DuvalTriangle.LTC };
            } else if (duvalEquipCode == DuvalEquipmentType.LTC2a) {
                return new List<DuvalTriangle>() { DuvalTriangle.LTCa };
            } else if (duvalEquipCode == DuvalEquipmentType.LTC2b) {
                return new List<DuvalTriangle>() { DuvalTriangle.LTCb };
            } else if (duvalEquipCode == DuvalEquipmentType.LTC2c) {
                return new List<DuvalTriangle>() { DuvalTriangle.LTCc };
            } else if (duvalEquipCode == DuvalEquipmentType.LTC2d) {
                return new List<DuvalTriangle>() { DuvalTriangle.LTCd };
            } else if (duvalEquipCode == DuvalEquipmentType.LTC2e) {
                return new List<DuvalTriangle>() { DuvalTriangle.LTCe };
            } else {
                // Mineral Oils triangles
                if (duvalEquipCode == DuvalEquipmentType.TRN && duvalOilCode == DuvalOilType.Mineral) {
                    return new List<DuvalTriangle>() { DuvalTriangle.MineralOils, DuvalTriangle.LTFMineralOils_4, DuvalTriangle.LTFMineralOils_5 };
                    // FR3 Triangles
                } else if (duvalEquipCode != DuvalEquipmentType.Unspecified && duvalOilCode == DuvalOilType.FR3) {
                    return new List<DuvalTriangle>() { DuvalTriangle.FR3, DuvalTriangle.LTFFR3_6, DuvalTriangle.LTFFR3_7 };
                } else if (duvalOilCode == DuvalOilType.FR3) {
                    return new List<DuvalTriangle>() { DuvalTriangle.FR3 };
                } else if (duvalOilCode == DuvalOilType.Biotemp) {
                    return new List<DuvalTriangle>() { DuvalTriangle.Bio };
                } else if (duvalOilCode == DuvalOilType.Midel) {
                    return new List<DuvalTriangle>() { DuvalTriangle.Midel };
                } else if (duvalOilCode == DuvalOilType.Silicone) {
                    return new List<DuvalTriangle>() { DuvalTriangle.Silicone };
                } else {
                    return new List<DuvalTriangle>() { DuvalTriangle.MineralOils };
                }
            }
        }


        /// <summary>
        /// Formats the gases that make a equipment a condition type
        /// </summary>
        /// <param name="elements">The elements string</param>
        /// <param name="gas">The gas to add to the string</param>
        private string FormatConditionGases(string elements, string gas) {
            // Passing null starts the list, so the first gas is added without a leading comma.
            return elements == null ? gas : elements + "," + gas;
        }
    }
}
