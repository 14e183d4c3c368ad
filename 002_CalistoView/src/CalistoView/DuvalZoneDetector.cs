/*
 * Maps a reading of gas percentages to a DuvalTriangleZone by testing fixed threshold boxes in a
 * set order and returning the first one that matches, or NotApplicable when none does. The methods
 * hold no state and are independent, so callers pick the method that fits the triangle kind. The
 * two methods that take a DuvalTriangle throw NotSupportedException for kinds they do not handle.
 * Where boxes overlap, the earlier if block wins, so reordering blocks changes results at the
 * borders. Inputs are neither normalised nor range-checked.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace CalistoView
{
    public static class DuvalZoneDetector
    {
        /// <summary>
        /// Accepts LTC and the LTCa to LTCe variants. Shared borders pick N, D1, X1, X3, T2 or T3,
        /// and variant-only boxes inside X1, X3 and the T2 band turn the result back to N. pctC2H2
        /// matters only in those later blocks. For example, CH4 10 and C2H4 10 gives N for every
        /// variant.
        /// </summary>
        public static DuvalTriangleZone CheckLTCTriangle(double pctCH4, double pctC2H4, double pctC2H2, DuvalTriangle trngl)
        {
            if (trngl != DuvalTriangle.LTC && trngl != DuvalTriangle.LTCa && trngl != DuvalTriangle.LTCb && trngl != DuvalTriangle.LTCc && trngl != DuvalTriangle.LTCd && trngl != DuvalTriangle.LTCe)
            {
                throw new NotSupportedException("The method " + nameof(CheckLTCTriangle) + " does not supported the method: " + trngl.ToString());
            }

            // N
            if (pctCH4 <= 19.0 && pctCH4 >= 2.0 && pctC2H4 <= 23.0 && pctC2H4 >= 6.0)
            {
                return DuvalTriangleZone.N;
            }

            // Zg. only LTC-d 
            if (pctC2H4 <= 23.0 && pctCH4 >= 19.0 && trngl == DuvalTriangle.LTCd
                && pctCH4 <= 45.0 && pctC2H4 <= 20.0 && pctC2H4 >= 5.0)
            {
                return DuvalTriangleZone.N;
            }

            // D1
            if ((pctCH4 <= 19.0 && pctC2H4 < 6.0) || (pctCH4 < 2.0 && pctC2H4 <= 23.0))
            {
                return DuvalTriangleZone.D1;
            }

            // X1:
            if (pctC2H4 <= 23.0 && pctCH4 > 19.0)
            {
                // dodatkowe wyjątki: LTC-b, LTC-c
                if (trngl == DuvalTriangle.LTCc && pctC2H4 >= 20 && pctC2H2 <= 18)
                {
                    return DuvalTriangleZone.N;
                }
                return DuvalTriangleZone.X1;
            }

            // X3.
            if (pctC2H4 > 23.0 && pctC2H2 > 15.0)
            {
                // Только LTC-a
                if (pctCH4 <= 20.0 && pctCH4 >= 10.0 && pctC2H2 <= 21.0 && trngl == DuvalTriangle.LTCa)
                {
                    return DuvalTriangleZone.N;
                }

                // Только LTC-b
                if (pctCH4 >= 44.0 && pctC2H4 >= 28 && pctC2H2 <= 20 && trngl == DuvalTriangle.LTCb)
                {
                    return DuvalTriangleZone.N;
                }

                // Think about LTCc
                if (pctC2H4 <= 35.0 && pctC2H2 <= 18 && trngl == DuvalTriangle.LTCc)
                {
                    return DuvalTriangleZone.N;
                }

                // Только LTC-e
                if (pctCH4 <= 19.0 && pctCH4 >= 2.0 && pctC2H2 >= 35.0 && trngl == DuvalTriangle.LTCe)
                {
                    return DuvalTriangleZone.N;
                }
                return DuvalTriangleZone.X3;
            }

            // Добавлена обработка особого случая LTC-b
            if (pctC2H4 > 23 && pctC2H2 <= 15 && pctC2H4 < 50)
            {
                if (trngl == DuvalTriangle.LTCb && pctCH4 <= 63 && pctCH4 >= 44
                    && pctC2H4 <= 45 && pctC2H4 >= 28)
                {
                    return DuvalTriangleZone.N;
                }
                if (trngl == DuvalTriangle.LTCc && pctC2H4 <= 35)
                {
                    return DuvalTriangleZone.N;
                }

                return DuvalTriangleZone.T2;
            }

            // T3.
            if (pctC2H4 >= 50 && pctC2H2 <= 15)
            {
                // Только LTC-a
                if (pctCH4 <= 20 && pctCH4 >= 10 && trngl == DuvalTriangle.LTCa)
                {
                    return DuvalTriangleZone.N;
                }
                return DuvalTriangleZone.T3;
            }

            return DuvalTriangleZone.NotApplicable;
        }

        /// <summary>
        /// A switch sets the borders for each fluid kind, and then the same ordered tests apply.
        /// For example, CH4 50, C2H4 30 and C2H2 2 gives T2 for MineralOils (20 &lt; 30 &lt; 50)
        /// but T1 for Midel (30 ≤ 39).
        /// </summary>
        public static DuvalTriangleZone CheckMineralOilsTriangle(double pctCH4, double pctC2H4, double pctC2H2, DuvalTriangle trngl)
        {
            // для разных сортов мин масел, FR3, Midel,BIO Ester/EF, Silicone - switch
            int C2H4_X = 0;
            int C2H4_D = 0;
            int C2H4_T3 = 0;
            int C2H2_T3 = 15;

            switch (trngl)
            {
                case DuvalTriangle.MineralOils:
                    C2H4_X = 23;
                    C2H4_D = 20;
                    C2H4_T3 = 50;
                    break;
                case DuvalTriangle.Midel:
                    C2H4_X = 26;
                    C2H4_D = 39;
                    C2H4_T3 = 68;
                    break;
                case DuvalTriangle.FR3:
                    C2H4_X = 25;
                    C2H4_D = 43;
                    C2H4_T3 = 63;
                    break;
                case DuvalTriangle.Bio:
                    C2H4_X = 20;
                    C2H4_D = 52;
                    C2H4_T3 = 82;
                    C2H2_T3 = 18;
                    break;
                case DuvalTriangle.Silicone:
                    C2H4_X = 9;
                    C2H4_D = 16;
                    C2H4_T3 = 46;
                    break;
                default:
                    throw new NotSupportedException(nameof(CheckMineralOilsTriangle) + " does not supported the Duval triangle " + trngl.ToString());
            }

            //PD.
            if (pctCH4 >= 98)
            {
                return DuvalTriangleZone.PD;
            }

            // T1.
            if ((pctCH4 < 98) && (pctC2H4 <= C2H4_D) && (pctC2H2 <= 4))
            {
                return DuvalTriangleZone.T1;
            }

            // T2.
            if ((pctC2H4 > C2H4_D) && (pctC2H4 < C2H4_T3) && (pctC2H2 <= 4))
            {
                return DuvalTriangleZone.T2;
            }

            // T3.
            if ((pctC2H4 >= C2H4_T3) && (pctC2H2 <= C2H2_T3))
            {
                return DuvalTriangleZone.T3;
            }

            // D1.
            if ((pctC2H4 <= C2H4_X) && (pctC2H2 >= 13))
            {
                return DuvalTriangleZone.D1;
            }

            // D2.
            if ((pctC2H4 > C2H4_X) && (pctC2H4 <= 40) && (pctC2H2 >= 13) && (pctC2H2 < 29))
            {
                return DuvalTriangleZone.D2;
            }

            // Unlike the block above, this has no upper bound on C2H4, so any C2H2 of 29 or more
            // above C2H4_X is D2.
            if ((pctC2H4 > C2H4_X) && (pctC2H2 >= 29))
            {
                return DuvalTriangleZone.D2;
            }

            // DT. ~Зона для мин масел IEC 60599-2022 (DT)
            if ((pctC2H4 < C2H4_T3) && (pctC2H2 < 13) && (pctC2H2 > 4))
            {
                return DuvalTriangleZone.DT;
            }

            // For example, MineralOils with C2H4 45 and C2H2 20 fails both D2 blocks, since 45 is
            // above 40 and 20 is below 29, and also fails the block above, so it gives DT here.
            if ((pctC2H4 > 40) && (pctC2H2 > C2H2_T3) && (pctC2H2 < 29))
            {
                return DuvalTriangleZone.DT;
            }

            // Covers C2H2 from 13 up to C2H2_T3 with C2H4 between 40 and C2H4_T3, which none of
            // the blocks above take.
            if ((pctC2H4 > 40) && (pctC2H4 < C2H4_T3) && (pctC2H2 >= 13) && (pctC2H2 <= C2H2_T3))
            {
                return DuvalTriangleZone.DT;
            }

            return DuvalTriangleZone.NotApplicable;
        }

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        public static DuvalTriangleZone CheckLTFMineralOils4Triangle(double pctH2, double pctCH4, double pctC2H6)
        {
            //PD.
            if (pctCH4 >= 2 && pctCH4 <= 15 && pctC2H6 <= 1)
            {
                return DuvalTriangleZone.PD;
            }

            // C. 
            // Самая верхняя вершина C?
            if (pctC2H6 <= 24 && pctCH4 >= 36)
            {
                return DuvalTriangleZone.C;
            }

            // C
            if (pctC2H6 <= 30 && pctH2 <= 15)
            {
                return DuvalTriangleZone.C;
            }

            // O.
            if (pctH2 <= 9 && pctC2H6 > 30)
            {
                return DuvalTriangleZone.O;
            }

            // S. 
            if (pctC2H6 < 46)
            {
                return DuvalTriangleZone.S;
            }

            // ND.
            if (pctC2H6 >= 46)
            {
                return DuvalTriangleZone.ND;
            }

            return DuvalTriangleZone.NotApplicable;
        }

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        public static DuvalTriangleZone CheckLTFFR3Oils6Triangle(double pctH2, double pctCH4, double pctC2H6)
        {
            //PD.
            if (pctCH4 >= 2 && pctCH4 <= 15 && pctC2H6 <= 1)
            {
                return DuvalTriangleZone.PD;
            }

            // S.
            if (pctCH4 <= 12)
            {
                return DuvalTriangleZone.S;
            }

            // ND. 
            // Уточняет поведение плотности (23-44)
            if (pctC2H6 >= 24 && pctH2 > 9)
            {
                return DuvalTriangleZone.ND;
            }

            // ND. 
            // Уточняет поведение плотности (8-44)
            if (pctC2H6 < 24 && pctCH4 > 12 && pctCH4 < 36) // pctCH4 > 12 это температурный порог. Нулевая плотность при тепературе больше температурного порога.
            {
                return DuvalTriangleZone.ND;
            }

            // C 
            // Уточняет поведение плотности (0-8)
            if (pctC2H6 < 24 && pctCH4 >= 36)
            {
                return DuvalTriangleZone.C;
            }

            // Расширяет зону плотности (40-45)
            // O
            if (pctH2 <= 9 && pctC2H6 >= 24 && pctCH4 > 12) // модиф. Нулевая плотность при температуре _больше_ температурного порога (в таблице этого выражения нет, и O идёт далее вниз)
            {
                return DuvalTriangleZone.O; 
            }

            return DuvalTriangleZone.NotApplicable;
        }

        /// <summary>
        /// Only pctC2H4 and pctC2H6 are tested. The first four blocks split C2H4 below 10 by C2H6
        /// into PD, O, S and O, and the later ones split the rest into T2, C, T3 and ND. For
        /// example, C2H4 40 gives C with C2H6 20, T3 with C2H6 35, and C2H4 20 with C2H6 40 gives
        /// ND.
        /// </summary>
        public static DuvalTriangleZone CheckLTFMineralOils5Triangle(double pctCH4, double pctC2H4, double pctC2H6)
        {
            //PD.
            if (pctC2H4 <= 1 && pctC2H6 >= 2 && pctC2H6 <= 15)
            {
                return DuvalTriangleZone.PD;
            }

            // O. 
            if (pctC2H4 < 10 && pctC2H6 <= 15)
            {
                return DuvalTriangleZone.O;
            }

            // O.
            // Работает для комбинации 30-35/10-35
            if (pctC2H4 < 10 && pctC2H6 >= 54)
            {
                return DuvalTriangleZone.O;
            }

            // S.
            if (pctC2H4 < 10 && pctC2H6 > 15 && pctC2H6 < 54)
            {
                return DuvalTriangleZone.S;
            }

            // T2. 
            if (pctC2H6 <= 12 && pctC2H4 >= 10 && pctC2H4 <= 35)
            {
                return DuvalTriangleZone.T2;
            }

            // C 
            if (pctC2H4 >= 10 && pctC2H4 < 49 && pctC2H6 > 12 && pctC2H6 < 30)
            {
                return DuvalTriangleZone.C;
            }

            // C
            // Работает для 60/25 (но комбинация needs checking). Attempt to help with 70/25 (wrong) -> T2 Bug 1/3
            if (pctC2H4 >= 49 && pctC2H4 <= 70 && pctC2H6 > 14 && pctC2H6 < 30)
            {
                return DuvalTriangleZone.C;
            }

            // T3 
            if (pctC2H4 >= 35)
            {
                return DuvalTriangleZone.T3;
            }

            // ND.
            if (pctC2H4 >= 10 && pctC2H6 >= 30 && pctC2H4 <= 35)
            {
                return DuvalTriangleZone.ND;
            }

            return DuvalTriangleZone.NotApplicable;
        }

        /// <summary>
        /// Only pctC2H4 and pctC2H6 are tested. For example, C2H4 12 with C2H6 70 gives S, C2H4 20
        /// with C2H6 40 gives ND from the block at C2H6 below 63, and C2H4 20 with C2H6 70 gives ND
        /// from the last block.
        /// </summary>
        public static DuvalTriangleZone CheckLTFFR3Oils7Triangle(double pctCH4, double pctC2H4, double pctC2H6)
        {
            // PD.
            if (pctC2H4 < 1 && pctC2H6 <= 15)
            {
                return DuvalTriangleZone.PD;
            }

            // S.
            if (pctC2H4 <= 13 && pctC2H6 > 63)
            {
                return DuvalTriangleZone.S;
            }

            // O. 
            if (pctC2H4 <= 10 && pctC2H6 <= 63 && pctC2H6 > 15)
            {
                return DuvalTriangleZone.O;
            }

            // O. 
            // Работает только для случая не 12/15
            if (pctC2H4 <= 10 && pctC2H6 <= 15 && pctC2H4 >= 1)
            {
                return DuvalTriangleZone.O;
            }

            // C
            if (pctC2H4 >= 10 && pctC2H6 <= 30 && pctC2H4 <= 35)
            {
                return DuvalTriangleZone.C;
            }

            // T3 
            if (pctC2H4 > 35)
            {
                return DuvalTriangleZone.T3;
            }

            // ND. 
            // Работает для 15-30/11-35
            // Условие pctC2H6 < 63 - bug fix, работает для комбинации 15-30/50
            if (pctC2H4 > 10 && pctC2H6 > 30 && pctC2H4 <= 35 && pctC2H6 < 63)
            {
                return DuvalTriangleZone.ND;
            }

            // ND.
            // Попытка помочь 12-36/44.98
            if (pctC2H4 > 13 && pctC2H4 <= 35 && pctC2H6 >= 63)  // Bug 2/3
            {
                return DuvalTriangleZone.ND;
            }

            return DuvalTriangleZone.NotApplicable;
        }
    }
}
