/*
 * Declares the named codes for Duval zones and methods, IEC 60599, key gas, Rogers, Doernenburg
 * and MSS fault results, IEEE and IEC condition levels, IEEE procedures, Duval oil and equipment
 * types, and report intervals. The enums hold no behaviour, only values. Several enums share
 * member names but give them different numbers. A number taken from one enum therefore names a
 * different member, or none, in another. Where -1 is used for an unset state, the zero default is
 * a real member instead.
 */
using AdonisUI;

namespace CalistoView
{
    /// <summary>
    /// Values are implicit from 0, so PD is 0, NoAlarm is 15 and NoDiagnostic is 18. In DuvalZone,
    /// PD is 3 and NoAlarm is 0.
    /// </summary>
    public enum DuvalTriangleZone
    {
        PD,
        T1,
        T2,
        T3,
        D1,
        D2,
        DT,
        C,
        N,
        ND,
        O,
        S,
        X1,
        X2,
        X3,
        NoAlarm,
        NoAnalysisNeeded,
        NotApplicable,
        NoDiagnostic
    }

    //Duval methods
    public enum DuvalMethod
    {
        /// <summary>
        /// Values run 0 to 14 without gaps. MineralOils is 6 here, while DuvalTriangle.MineralOils
        /// is 0.
        /// </summary>
        LTC = 0,
        LTC2a = 1,
        LTC2b = 2,
        LTC2c = 3,
        LTC2d = 4,
        LTC2e = 5,
        MineralOils = 6,
        LTFMineralOils4 = 7,
        LTFMineralOils5 = 8,
        FR3 = 9,
        LTFFR3Oils6 = 10,
        LTFFR3Oils7 = 11,
        Bio = 12,
        Midel = 13,
        Silicone = 14
    }

    /// <summary>
    /// Implicit values continue past the grouping comments, so LTFMineralOils_4 is 5,
    /// MineralOilsPentagon is 9 and LTCe is 16.
    /// </summary>
    public enum DuvalTriangle
    {
        MineralOils,
        Bio,
        FR3,
        Midel,
        Silicone,

        // Triangle
        LTFMineralOils_4,
        LTFMineralOils_5,
        LTFFR3_6,
        LTFFR3_7,

        //Pentagon
        MineralOilsPentagon,
        LTFMineralOilsPentagon,

        //Triangle
        LTC,
        LTCa,
        LTCb,
        LTCc,
        LTCd,
        LTCe
    }

    public enum IEC60599FaultType
    {
        /// <summary>
        /// NO ALARM
        /// </summary>
        NormalOperation,
        /// <summary>
        /// PARTIAL DISCHARGEX
        /// </summary>
        PartialDischarge,
        /// <summary>
        /// DISCHARGE POSSIBLY STRAY GASSING TO D1 IF MORE THAN 10ML/L
        /// </summary>
        DischargeLowEnergy,
        /// <summary>
        /// DISCHARGE POSSIBLY STRAY GASSING TO D2 IF MORE THAN 10ML/L
        /// </summary>
        DischargeHighEnergy,
        /// <summary>
        ///THERMAL FAULT TEMPERATURE < 300 C
        /// </summary>
        ThermalFaultTemperatureLess300C,
        /// <summary>
        /// THERMAL FAULT 300 C ≤ TEMPERATURE ≤ 700 C
        /// </summary>
        ThermalFaultTemperatureRange300To700C,
        /// <summary>
        /// THERMAL FAULT TEMPERATURE > 700 C
        /// </summary>
        ThermalFaultTemperatureOver700C,
        /// <summary>
        /// Spark takes the implicit value 7, one after ThermalFaultTemperatureOver700C at 6. The
        /// explicit values that follow skip 8 to 10.
        /// </summary>
        Spark,
        UnknownPartialDischarge = 11,
        UnknownDischarge = 12,
        UnknownThermalFault = 13,
        /// <summary>
        /// IEC60599FaultType, RogersRatioFaultType, DoernenburgRatioFaultType and MSSFaultType all
        /// use 14 for the unknown or unidentifiable result and 15 for NotApplicable.
        /// </summary>
        UnknownIEC60599Fault = 14,
        NotApplicable = 15
    }
    /// <summary>
    /// Values are implicit, so UnknownKeyGasFault is 14 and NotApplicable is 15, as in the other
    /// fault enums, and NoChange follows at 16.
    /// </summary>
    public enum KeyGasFaultType
    {
        NormalOperation,
        ThermalFaultOil1,
        ThermalFaultOil2,
        ThermalFaultOil3,
        ThermalFaultOil4,
        ThermalFaultOilSevere,
        ThermalFaultCellulose1,
        ThermalFaultCellulose2,
        CoronaPartialDischarge1,
        CoronaPartialDischarge2,
        ElectricalArcing,
        CoronaPartialDischargeStrayGassing,
        ThermalFaultOilSeverePaperHeated,
        ThermalFaultOilLowEnergy,
        UnknownKeyGasFault,
        NotApplicable,
        NoChange
    }

    public enum RogersRatioFaultType
    {
        NormalOperation,
        LowEnergyPartialDischarge,
        Arcing,
        LowTemperatureThermalFault,
        ThermalFaultTemperatureRangeLess700C,
        ThermalFaultTemperatureRangeOver700C,
        UnknownRogersRatioFault = 14,
        NotApplicable = 15
    }

    public enum DoernenburgRatioFaultType
    {
        NormalOperation,
        ThermalDecomposition,
        CoronaLowIntensity,
        ArcingHighIntensity,
        DoernenburgAnalysisNotApplicable = 13,
        FaultNotIdentifiable = 14,
        NotApplicable = 15
    }

    public enum MSSFaultType
    {
        NormalOperation,
        DischargeHighEnergyDensity,
        DischargeLowEnergyDensity,
        PartialDischargeHighEnergyDensity,
        PartialDischargeLowEnergyDensity,
        ThermalFaultLess300,
        ThermalFault300To1000,
        ThermalFaultGreaterThan1000,
        ThermalFaultPlusDischarge,
        ThermalFaultPlusPartialDischarge,
        UnknownMSSRatioFault = 14,
        NotApplicable = 15
    }

    public enum IEEEConditionType
    {
        NotApplicable,
        Condition1,
        Condition2,
        Condition3,
        Condition4
    }

    public enum IECConditionType
    {
        /// <summary>
        /// NotApplicable is -1, so a default or zero-initialised value reads as GasLeveNotEnough
        /// rather than NotApplicable.
        /// </summary>
        NotApplicable = -1,
        GasLeveNotEnough = 0,
        Medium = 1,
        Significant = 2,
        High = 3,
        VeryHigh = 4
    }

    public enum IEEE57104Procedure
    {
        /// <summary>
        /// NotApplicable is 0, so an unset value is NotApplicable. ConsiderRemovalFromService is 1
        /// and ContinueNormalOperation is 4.
        /// </summary>
        NotApplicable = 0,
        ConsiderRemovalFromService = 1,
        ExerciseExtremeCaution = 2,
        ExerciseCaution = 3,
        ContinueNormalOperation = 4
    }

    /// <summary>
    /// The same names carry different values than in DuvalTriangleZone. X2 and NoDiagnostic from
    /// that enum have no member here, and the _LTC zones exist only here.
    /// </summary>
    public enum DuvalZone
    {
        NoAlarm = 0,
        NotApplicable = 1,
        N = 2,
        PD = 3,
        D1 = 4,
        D2 = 5,
        T1 = 6,
        T2 = 7,
        T3 = 8,
        DT = 9,
        X1 = 10,
        X3 = 11,
        D1_LTC = 12,
        T2_LTC = 13,
        T3_LTC = 14,
        C = 15,
        O = 16,
        S = 17,
        ND = 18,
        NoAnalysisNeeded = 19,
    }

    public enum Interval
    {
        NotApplicable = 0,
        Daily = 1,
        Weekly = 2,
        Monthly = 3,
        Quarterly = 4,
        Annually = 5
    }

    public enum DuvalOilType
    {
        /// <summary>
        /// Unspecified is -1, so a default value is Unknown rather than Unspecified.
        /// </summary>
        Unspecified = -1,
        Unknown = 0, 
        Mineral = 1,
        Biotemp = 2, 
        FR3 = 3, 
        Midel = 4,
        Silicone = 5
    }

    public enum DuvalEquipmentType
    {
        /// <summary>
        /// Unspecified is -1 and a default value is Unknown. LTC2a is 3 here but 1 in DuvalMethod.
        /// </summary>
        Unspecified = -1,
        Unknown = 0,
        TRN = 1,
        LTC = 2,
        LTC2a = 3,
        LTC2b = 4,
        LTC2c = 5,
        LTC2d = 6,
        LTC2e = 7
    }
}
