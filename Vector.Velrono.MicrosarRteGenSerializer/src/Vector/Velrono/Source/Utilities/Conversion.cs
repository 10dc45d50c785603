/*
 * Turns computation-method data into scaling values (factor, offset, unit) and into lower and
 * upper limit strings in internal values. The generic T is whatever per-direction object the
 * caller reads. The caller passes delegates that map a GenCompuScaleDirection to a T and read
 * scaling, factor, offset, unit, limits, infinity and closedness from it. SetScalingInformation
 * yields factor and offset in the internal-to-physical sense (physical = internal * Factor +
 * Offset), and SetDataConstraints expects that same sense. It takes an internal limit as it stands
 * and sends a physical one back through ConvertToInternal. Open integer limits are moved one step
 * inward, so the emitted bound is inclusive.
 */
using Vector.Velrono.MicrosarRteGenSerializer;
using System;
using System.Collections.Generic;
using System.Globalization;
using Interop.DVGenAPILib;
using EnumerationElement = Vector.Velrono.MicrosarRteGenSerializer.MicrosarRteGenSerializer.EnumerationElement;

namespace Vector.Velrono.Source.Utilities
{
    /// <summary>
    /// The class never inspects a T itself. Each T comes from a caller's GetDirectionDelegate and
    /// is only handed back to the caller's other delegates.
    /// </summary>
    internal static class Conversion<T>
    {
        public static GenCompuScaleDirection GetDirection(GenCompuScaleDirection d)
        {
            return d;
        }

        /// <summary>
        /// The cast goes by numeric value, so it maps correctly only while both enums give equal
        /// values to matching members.
        /// </summary>
        public static Interop.DVGenAPILibAR4.GenCompuScaleDirection GetDirectionAR4(GenCompuScaleDirection d)
        {
            return (Interop.DVGenAPILibAR4.GenCompuScaleDirection) d;
        }

        /// <summary>
        /// Integer types round half away from zero: 2.5 gives "3" and -2.5 gives "-3". A
        /// non-integer value keeps its fraction, so 0.25 gives "0.25" in invariant format.
        /// </summary>
        public static string numberAsString(double value, bool isIntegerType)
        {
            if (isIntegerType)
            {
                value = Math.Round(value, 0, MidpointRounding.AwayFromZero);
                // Negatives go through Int64 because UInt64 cannot hold them. Non-negatives go
                // through UInt64 so values above long.MaxValue still convert. Out-of-range values
                // throw OverflowException from Convert.
                if (value < 0)
                    return System.Convert.ToInt64(value).ToString();
                return System.Convert.ToUInt64(value).ToString();
            }

            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static void SwapStrings(ref string s1, ref string s2)
        {
            var Temp = s1;
            s1 = s2;
            s2 = Temp;
        }

        /// <summary>
        /// Copies a primitive type's settings to the outputs. Without scaling, unit and unit name
        /// become null and factor and offset become 0.0, whatever the inputs held.
        /// </summary>
        public static void SetScalingInformationPrimitiveDataType(string DTBaseType, out string BaseType, bool DTUseScaling, out bool UseScaling, string DTUnit, out string Unit, string DTUnitName,
            out string UnitName, double DTFactor, out double Factor, double DTOffset, out double Offset)
        {
            BaseType = DTBaseType;

            UseScaling = DTUseScaling;
            if (UseScaling)
            {
                Unit = DTUnit;
                UnitName = DTUnitName;
                Factor = DTFactor;
                Offset = DTOffset;
            }
            else
            {
                Unit = null;
                UnitName = null;
                Factor = 0.0;
                Offset = 0.0;
            }
        }

        public delegate void ConversionDelegate(ref double value, double Factor, double Offset);
        public delegate T GetDirectionDelegate(GenCompuScaleDirection d);
        public delegate double GetFactorDelegate(T direction);
        public delegate bool GetInfinityDelegate(T direction);
        public delegate bool GetLimitClosedDelegate(T direction);
        public delegate string GetLimitDelegate(T direction);
        public delegate double GetOffsetDelegate(T direction);
        public delegate bool GetScalingDelegate(T direction);
        public delegate string GetUnitDelegate(T direction);

        /// <summary>
        /// All outputs start as "no scaling", so an identical computation method or a method scaled
        /// in neither direction leaves useScaling false with factor and offset 0. getUnit may be
        /// null. getFactor and getOffset are called without a null check.
        /// </summary>
        public static void SetScalingInformation(bool compuMethodIdentical, 
            GetDirectionDelegate getDirection, GetScalingDelegate getScaling, out bool useScaling, GetUnitDelegate getUnit, out string unit, 
            GetFactorDelegate getFactor, out double factor, GetOffsetDelegate getOffset, out double offset)
        {
            useScaling = false;
            unit = null;
            factor = 0;
            offset = 0;
            if (!compuMethodIdentical)
            {
                GenCompuScaleDirection? conversionDirection = GetConversionDirection(getScaling, getDirection);
                if (conversionDirection != null)
                {
                    T direction = getDirection(conversionDirection.Value);
                    useScaling = true;
                    if (getUnit != null)
                    {
                        unit = getUnit(direction);
                    }
                    // An internal-to-physical scale already has the needed form and is copied as
                    // it is.
                    if (conversionDirection.Value == GenCompuScaleDirection.direction_internal_to_physical)
                    {
                        factor = getFactor(direction);
                        offset = getOffset(direction);
                    }
                    else
                    {
                        // Inverts internal = physical * f + o into physical = internal / f - o /
                        // f. For f = 2 and o = 4 this gives factor 0.5 and offset -2. A zero
                        // factor produces an infinite double here rather than an exception.
                        factor = 1 / getFactor(direction);
                        offset = -1 * getOffset(direction) / getFactor(direction);
                    }
                }
            }
        }

        /// <summary>
        /// Reads both direction objects first. Internal-to-physical wins when both are scaled, and
        /// null means neither is scaled.
        /// </summary>
        private static GenCompuScaleDirection? GetConversionDirection(GetScalingDelegate getScaling, GetDirectionDelegate getDirection)
        {
            T compuInternalToPhysDirection = getDirection(GenCompuScaleDirection.direction_internal_to_physical);
            T compuPhysToInternalDirection = getDirection(GenCompuScaleDirection.direction_physical_to_internal);
            if (getScaling(compuInternalToPhysDirection))
            {
                return GenCompuScaleDirection.direction_internal_to_physical;
            }
            if (getScaling(compuPhysToInternalDirection))
            {
                return GenCompuScaleDirection.direction_physical_to_internal;
            }
            return null;
        }

        public static void SetDataConstraintsIntEnum(string DTLowerLimit, bool LowerLimitClosed, out string LowerLimit, string DTUpperLimit, bool UpperLimitClosed, out string UpperLimit)
        {
            GetLimitInt(DTLowerLimit, LowerLimitClosed, false, out LowerLimit);
            GetLimitInt(DTUpperLimit, UpperLimitClosed, true, out UpperLimit);
        }

        /// <summary>
        /// Only open limits change, and they move inward. Open lower "5" becomes "6" and open upper
        /// "10" becomes "9". long.Parse throws if an open limit is not an integer string.
        /// </summary>
        private static void GetLimitInt(string DTLimit, bool LimitClosed, bool IsUpperLimit, out string Limit)
        {
            if (!LimitClosed)
            {
                long l = long.Parse(DTLimit);
                if (IsUpperLimit)
                    Limit = (l - 1).ToString(CultureInfo.InvariantCulture);
                else
                    Limit = (l + 1).ToString(CultureInfo.InvariantCulture);
            }
            else
                Limit = DTLimit;
        }

        /// <summary>
        /// Rewrites .NET's infinity text: positive infinity becomes "INF" and negative infinity
        /// "-INF". Finite values keep their invariant form.
        /// </summary>
        public static string GetLimitReal(double DTLimit)
        {
            var real = DTLimit.ToString(CultureInfo.InvariantCulture);
            real = real.Replace("Infinity", "INF");
            return real;
        }

        public static void SetDataConstraints(MicrosarRteGenSerializer.MicrosarRteGenSerializer.IReportError error, GetDirectionDelegate getDirection,
            GetLimitDelegate getLowerLimit, GetInfinityDelegate getLowerInfinity, GetLimitClosedDelegate getLowerLimitClosed, out string LowerLimit,
            GetLimitDelegate getUpperLimit, GetInfinityDelegate getUpperInfinity, GetLimitClosedDelegate getUpperLimitClosed, out string UpperLimit,
            bool switchLimits, List<EnumerationElement> EnumerationRangeList, bool UseScaling, double Factor, double Offset, bool convertToInteger)
        {
            var isUpperLimit = true;
            var limitsSwitched = false;
            // The second call overwrites limitsSwitched, so only the upper limit's result decides
            // the swap below.
            LowerLimit = GetInternalOrPhysicalLimit(error, getDirection, getLowerLimit, getLowerInfinity, getLowerLimitClosed,
                switchLimits, !isUpperLimit, EnumerationRangeList, UseScaling, Factor, Offset, convertToInteger, out limitsSwitched);
            UpperLimit = GetInternalOrPhysicalLimit(error, getDirection, getUpperLimit, getUpperInfinity, getUpperLimitClosed, 
                switchLimits, isUpperLimit, EnumerationRangeList, UseScaling, Factor, Offset, convertToInteger, out limitsSwitched);
            if (limitsSwitched)
            {
                // With a negative factor, a converted physical upper bound is the smaller internal
                // value. Swapping puts each string on its proper side.
                SwapStrings(ref LowerLimit, ref UpperLimit);
            }
        }
        
        /// <summary>
        /// Prefers the limit stored on the internal-to-physical direction, which is already
        /// internal. Only when that yields null, because it is empty and not infinite, does it fall
        /// back to the physical-to-internal limit and convert it.
        /// </summary>
        private static string GetInternalOrPhysicalLimit(MicrosarRteGenSerializer.MicrosarRteGenSerializer.IReportError error, GetDirectionDelegate getDirection, GetLimitDelegate getOneLimit, GetInfinityDelegate getInfinity, GetLimitClosedDelegate getLimitClosed,
            bool switchLimits, bool IsUpperLimit, List<EnumerationElement> EnumerationRangeList, bool UseScaling, double Factor, double Offset, bool convertToInteger, out bool limitsSwitched)
        {
            T physToInternalDirection = getDirection(GenCompuScaleDirection.direction_physical_to_internal);
            T internalToPhysDirection = getDirection(GenCompuScaleDirection.direction_internal_to_physical);

            string INTLimit;
            limitsSwitched = false;
            INTLimit = getLimit(error, getOneLimit(internalToPhysDirection),
                getInfinity(internalToPhysDirection), getLimitClosed(internalToPhysDirection), 
                limitsSwitched, IsUpperLimit, false, EnumerationRangeList, UseScaling, Factor, Offset, convertToInteger);
            if (INTLimit == null)
            {
                // Switching applies only to converted physical limits, and only when the caller
                // allows it and the factor is negative.
                limitsSwitched = switchLimits && Factor < 0;
                INTLimit = getLimit(error, getOneLimit(physToInternalDirection),
                    getInfinity(physToInternalDirection), getLimitClosed(physToInternalDirection),
                    limitsSwitched, IsUpperLimit, true, EnumerationRangeList, UseScaling, Factor, Offset, convertToInteger);
            }
            return INTLimit;
        }

        public static string getLimit(MicrosarRteGenSerializer.MicrosarRteGenSerializer.IReportError error, string limit, bool isInfinity, bool isClosedLimit,
            bool limitsSwitched, bool isUpperLimit, bool isPhysicalLimit, List<EnumerationElement> EnumerationRangeList, bool UseScaling, double Factor, double Offset, bool convertToInteger)
        {
            if (isInfinity)
            {
                // The infinity sign follows the side the value will finally occupy. When limits
                // are switched, upper gets "-INF" and lower "INF", because SetDataConstraints
                // swaps them afterwards.
                if (isUpperLimit && !limitsSwitched || !isUpperLimit && limitsSwitched)
                {
                    limit = "INF";
                }
                else
                {
                    limit = "-INF";
                }
            }
            else if (!string.IsNullOrEmpty(limit))
            {
                // A physical limit is converted first, so that an open one moves one internal
                // step; a negative factor has turned it into the other bound then.
                if (isPhysicalLimit)
                {
                    limit = ConvertToInternal(error, limit, EnumerationRangeList, UseScaling, Factor, Offset, convertToInteger);
                    isUpperLimit = isUpperLimit != (Factor < 0);
                }
                if (!isClosedLimit)
                {
                    uint uintLimit;
                    int intLimit;
                    // Tries uint first, but skips an open upper limit of 0 since the decrement
                    // would wrap. That case falls through to int, so open upper "0" becomes "-1".
                    // Strings that parse as neither, such as "2.5", stay unchanged.
                    if (uint.TryParse(limit, out uintLimit) && !(isUpperLimit && uintLimit == 0))
                    {
                        if (isUpperLimit)
                        {
                            uintLimit--;
                        }
                        else
                        {
                            uintLimit++;
                        }
                        limit = uintLimit.ToString();
                    }
                    else if (int.TryParse(limit, out intLimit))
                    {
                        if (isUpperLimit)
                        {
                            intLimit--;
                        }
                        else
                        {
                            intLimit++;
                        }
                        limit = intLimit.ToString();
                    }
                }
            }
            // Null is the signal GetInternalOrPhysicalLimit uses to try the other direction.
            if (string.IsNullOrEmpty(limit))
            {
                return null;
            }
            return limit;
        }

        public static string ConvertToInternal(MicrosarRteGenSerializer.MicrosarRteGenSerializer.IReportError error, string limitString,
            List<EnumerationElement> EnumerationRangeList, bool UseScaling, double Factor, double Offset, bool convertToInteger)
        {
            // Null or empty input is returned unchanged.
            if (!String.IsNullOrEmpty(limitString))
            {
                bool ok = false;
                if (EnumerationRangeList != null)
                {
                    // An enumeration name takes priority over scaling. The first element whose
                    // Name matches exactly (case-sensitive) supplies its Value, and no scaling is
                    // applied to it.
                    foreach (var Enum in EnumerationRangeList)
                    {
                        if (limitString.Equals(Enum.Name))
                        {
                            limitString = Enum.Value;
                            ok = true;
                            break;
                        }
                    }
                }
                if (!ok)
                {
                    // Without scaling, a non-enumeration string is returned as it came.
                    if (UseScaling)
                    {
                        double num;
                        if (double.TryParse(limitString, out num))
                        {
                            // Inverts physical = internal * Factor + Offset. With Factor 0.5 and
                            // Offset -2, physical 3 gives (3 + 2) / 0.5 = 10, written "10".
                            num = (num - Offset)/Factor;
                            limitString = numberAsString(num, convertToInteger);
                        }
                        else
                        {
                            // The error is reported through the caller's IReportError before the
                            // exception aborts the whole constraint computation.
                            error.reportError("Invalid value in CompuMethod.\nThe value '" + limitString +
                                              "' is not a number. Physical-to-internal conversion is not possible.");
                            throw new ApplicationException();
                        }
                    }
                }
            }
            return limitString;
        }
    }
}
