/*
 * Builds the serializer's model of an application data type from a generator API type, keeping one
 * shared instance per type key in context.applicationDataTypes. The entry point is
 * createApplicationDataType: it goes through the cache lookup in
 * createApplicationDataTypeInternal, which constructs a new instance only on a miss, and then
 * records which component uses it. The constructor switches on the characteristic. Numerical,
 * enumeration and boolean types bind delegate sets to the API's getters and pass them to
 * Conversion for scaling and limits. Strings copy their invalid value and size semantic, while
 * records and arrays build their element types recursively through the same cache.
 */
namespace Vector.Velrono.MicrosarRteGenSerializer
{
    using System.Collections.Generic;
    using Interop.DVGenAPILib;
    using Vector.Velrono;
    using Vector.Velrono.Source;
    using Vector.Velrono.Source.Utilities;
    using IGenDataTypeAR4 = Interop.DVGenAPILibAR4.IGenDataType;
    using IGenDataTypeArrayAR4 = Interop.DVGenAPILibAR4.IGenDataTypeArray;
    using GenCompuMethodCategory = Interop.DVGenAPILibAR4.GenCompuMethodCategory;
    using GenDynArraySizeProfile = Interop.DVGenAPILibAR4.GenDynArraySizeProfile;

    public partial class MicrosarRteGenSerializer : IMicrosarRteGenSerializer
    {
        private partial class ApplicationDataType
        {
            /// <summary>
            /// The fields assigned here belong to the class's other parts. A characteristic not
            /// handled by the switch below gets only its name, class and base encoding.
            /// </summary>
            private ApplicationDataType(SerializationContext context, IGenComponentType componentType, IGenDataType DataType)
            {
                // ApplicationDataType
                DataTypeName = DataType.ShortName;
                // The name is always the ShortName, unlike implementation types, which may use
                // SymbolProps. The characteristic and encoding enums are stored as ints through
                // GetHashCode.
                DataTypeClass = DataType.DataTypeCharacteristic.GetHashCode();
                BaseTypeEncoding = ((IGenDataTypeAR4)DataType).BaseTypeEncoding.GetHashCode();

                // Scaling is considered only for an algebraic compu method. SetScalingInformation
                // skips scaling when its first flag is set, so it receives the negated flag.
                bool useScaling = (((IGenDataTypeAR4)DataType).CompuMethodCategory_AR4 == GenCompuMethodCategory.Algebraic);

                // GetDirection is bound here and again in each case. The other delegates are bound
                // only inside the numeric, enumeration and boolean cases, which are also the only
                // places they are read.
                Conversion<GenCompuScaleDirection>.GetDirectionDelegate GetDirection = Conversion<GenCompuScaleDirection>.GetDirection;
                Conversion<GenCompuScaleDirection>.GetScalingDelegate GetScaling;
                Conversion<GenCompuScaleDirection>.GetUnitDelegate GetUnit;
                Conversion<GenCompuScaleDirection>.GetFactorDelegate GetFactor;
                Conversion<GenCompuScaleDirection>.GetOffsetDelegate GetOffset;
                Conversion<GenCompuScaleDirection>.GetLimitDelegate GetLowerLimit,
                GetUpperLimit,
                GetLowerScalingLimit,
                GetUpperScalingLimit;
                Conversion<GenCompuScaleDirection>.GetInfinityDelegate GetLowerInfinity,
                    GetUpperInfinity,
                    GetLowerScalingInfinity,
                    GetUpperScalingInfinity;
               Conversion<GenCompuScaleDirection>.GetLimitClosedDelegate GetLowerLimitClosed,
                    GetUpperLimitClosed,
                    GetLowerScalingLimitClosed,
                    GetUpperScalingLimitClosed;

                switch (DataType.DataTypeCharacteristic)
                {
                    case GenDataTypeCharacteristic.DTC_APP_NUMERICAL:
                    case GenDataTypeCharacteristic.DTC_APP_ENUMERATION:
                        {
                            // Numerical and enumeration types share one path. The object must
                            // implement IGenDataTypeNumericApp4 for both characteristics, because
                            // the cast result is used without a null check.
                            IGenDataTypeNumericApp4 numericDataType = DataType as IGenDataTypeNumericApp4;
                            GetDirection = Conversion<GenCompuScaleDirection>.GetDirection;
                            GetScaling = numericDataType.GetUseScaling;
                            GetUnit = numericDataType.GetUnitDisplay;

                            GetFactor = numericDataType.GetFactor;
                            GetOffset = numericDataType.GetOffset;
                            GetLowerLimit = numericDataType.GetLowerLimit;
                            GetLowerInfinity = numericDataType.GetLowerInfinity;
                            GetLowerLimitClosed = numericDataType.GetLowerLimitClosed;

                            GetUpperLimit = numericDataType.GetUpperLimit;
                            GetUpperInfinity = numericDataType.GetUpperInfinity;
                            GetUpperLimitClosed = numericDataType.GetUpperLimitClosed;

                            GetLowerScalingLimit = numericDataType.GetScalingLowerLimit;
                            GetLowerScalingInfinity = numericDataType.GetScalingLowerInfinity;
                            GetLowerScalingLimitClosed = numericDataType.GetScalingLowerLimitClosed;

                            GetUpperScalingLimit = numericDataType.GetScalingUpperLimit;
                            GetUpperScalingInfinity = numericDataType.GetScalingUpperInfinity;
                            GetUpperScalingLimitClosed = numericDataType.GetScalingUpperLimitClosed;

                            // UseScaling, Unit, Factor and Offset are filled here and must be set
                            // before the limit conversions below, which take them as inputs.
                            Conversion<GenCompuScaleDirection>.SetScalingInformation(!useScaling, GetDirection, GetScaling, out UseScaling, GetUnit, out Unit, GetFactor, out Factor, GetOffset, out Offset);

                            // A SortedList keyed by ShortName orders the literals alphabetically;
                            // for example, OFF, ON, ERROR become ERROR, OFF, ON. Two literals with
                            // the same ShortName make Add throw ArgumentException.
                            SortedList<string, EnumerationElement> elementList = new SortedList<string, EnumerationElement>();
                            // The physical-to-internal element list is fetched once to test for
                            // null and again to iterate. A null list leaves EnumerationRangeList
                            // empty rather than null.
                            if (numericDataType.GetAllEnumerationElements(GenCompuScaleDirection.direction_physical_to_internal ) != null)
                            {
                                foreach (IGenEnumerationElement enumerationElement in numericDataType.GetAllEnumerationElements(GenCompuScaleDirection.direction_physical_to_internal))
                                {
                                    elementList.Add(enumerationElement.ShortName, new EnumerationElement("", enumerationElement, true));
                                }
                            }
                            EnumerationRangeList = new List<EnumerationElement>(elementList.Values);

                            // An invalid value is taken only when it is flagged and non-empty;
                            // otherwise InvalidValue and UseInvalidValue keep their defaults.
                            if (numericDataType.UseInvalidValue && numericDataType.InvalidValue != null &&
                                numericDataType.InvalidValue.Length > 0)
                            {
                                InvalidValue = numericDataType.InvalidValue;
                                UseInvalidValue = true;
                            }

                            // The physical limits are converted with the enumeration ranges and
                            // the scaling set above. Both Specified flags are set only when both
                            // limits come back non-null, so a null on either side leaves both
                            // flags unset.
                            Conversion<GenCompuScaleDirection>.SetDataConstraints(context, GetDirection,
                                GetLowerLimit, GetLowerInfinity, GetLowerLimitClosed, out LowerLimit, GetUpperLimit,
                                GetUpperInfinity, GetUpperLimitClosed, out UpperLimit, true, EnumerationRangeList,
                                UseScaling, Factor, Offset, false);
                            if (UpperLimit != null && LowerLimit != null)
                            {
                                this.UpperLimitSpecified = true;
                                this.LowerLimitSpecified = true;
                            }

                            // The scaling limits go through the same conversion, and
                            // UseScalingLimit follows the same rule that both limits must be
                            // non-null.
                            Conversion<GenCompuScaleDirection>.SetDataConstraints(context, GetDirection,
                                GetLowerScalingLimit, GetLowerScalingInfinity, GetLowerScalingLimitClosed, out ScalingLowerLimit,
                                GetUpperScalingLimit, GetUpperScalingInfinity, GetUpperScalingLimitClosed, out ScalingUpperLimit,
                                true, EnumerationRangeList, UseScaling, Factor, Offset, false);
                            if (ScalingUpperLimit != null && ScalingLowerLimit != null)
                            {
                                UseScalingLimit = true;
                            }
                        }
                        break;
                    case GenDataTypeCharacteristic.DTC_APP_BOOLEAN:
                        {
                            // Boolean types have no unit getter, so GetUnit is null, and the limit
                            // conversions below receive no enumeration ranges.
                            IGenDataTypeBooleanApp4 booleanDataType = DataType as IGenDataTypeBooleanApp4;
                            GetDirection = Conversion<GenCompuScaleDirection>.GetDirection;
                            GetScaling = booleanDataType.GetUseScaling;
                            GetUnit = null;

                            GetFactor = booleanDataType.GetFactor;
                            GetOffset = booleanDataType.GetOffset;
                            GetLowerLimit = booleanDataType.GetLowerLimit;
                            GetLowerInfinity = booleanDataType.GetLowerInfinity;
                            GetLowerLimitClosed = booleanDataType.GetLowerLimitClosed;

                            GetUpperLimit = booleanDataType.GetUpperLimit;
                            GetUpperInfinity = booleanDataType.GetUpperInfinity;
                            GetUpperLimitClosed = booleanDataType.GetUpperLimitClosed;

                            GetLowerScalingLimit = booleanDataType.GetScalingLowerLimit;
                            GetLowerScalingInfinity = booleanDataType.GetScalingLowerInfinity;
                            GetLowerScalingLimitClosed = booleanDataType.GetScalingLowerLimitClosed;

                            GetUpperScalingLimit = booleanDataType.GetScalingUpperLimit;
                            GetUpperScalingInfinity = booleanDataType.GetScalingUpperInfinity;
                            GetUpperScalingLimitClosed = booleanDataType.GetScalingUpperLimitClosed;

                            Conversion<GenCompuScaleDirection>.SetScalingInformation(!useScaling, GetDirection, GetScaling, out UseScaling, GetUnit, out Unit, GetFactor, out Factor, GetOffset, out Offset);

                            if (booleanDataType.UseInvalidValue && booleanDataType.InvalidValue != null &&
                                booleanDataType.InvalidValue.Length > 0)
                            {
                                InvalidValue = booleanDataType.InvalidValue;
                                UseInvalidValue = true;
                            }

                            Conversion<GenCompuScaleDirection>.SetDataConstraints(context, GetDirection,
                                GetLowerLimit, GetLowerInfinity, GetLowerLimitClosed, out LowerLimit, GetUpperLimit,
                                GetUpperInfinity, GetUpperLimitClosed, out UpperLimit, false, null, UseScaling,
                                Factor, Offset, false);
                            if (UpperLimit != null && LowerLimit != null)
                            {
                                this.UpperLimitSpecified = true;
                                this.LowerLimitSpecified = true;
                            }

                            Conversion<GenCompuScaleDirection>.SetDataConstraints(context, GetDirection,
                                GetLowerScalingLimit, GetLowerScalingInfinity, GetLowerScalingLimitClosed, out ScalingLowerLimit,
                                GetUpperScalingLimit, GetUpperScalingInfinity, GetUpperScalingLimitClosed, out ScalingUpperLimit,
                                false, null, UseScaling, Factor, Offset, false);
                            if (ScalingUpperLimit != null && ScalingLowerLimit != null)
                            {
                                UseScalingLimit = true;
                            }
                        }
                        break;
                    case GenDataTypeCharacteristic.DTC_APP_STRING:
                        {
                            // Unlike the numeric and boolean cases, an empty invalid string is
                            // accepted here; only null is rejected.
                            IGenDataTypeStringApp4 stringDataType = (DataType as IGenDataTypeStringApp4);

                            if (stringDataType.UseInvalidValue && stringDataType.InvalidValue != null)
                            {
                                InvalidValue = stringDataType.InvalidValue;
                                UseInvalidValue = true;
                            }

                            // Only variable-size strings record a size semantic, and they are
                            // paired with the leading-size profile. Other strings leave both at
                            // their defaults.
                            if (stringDataType.SizeSemantic == GenSizeSemantic.GEN_SIZE_SEMANTIC_DYNAMIC)
                            {
                                SizeSemantic = stringDataType.SizeSemantic.GetHashCode();
                                DynamicArraySizeProfile = GenDynArraySizeProfile.GenDynArraySizeProfile_CLinear.GetHashCode();
                            }
                        }
                        break;
                    case GenDataTypeCharacteristic.DTC_APP_RECORD:
                        {
                            IGenDataTypeRecord record = DataType as IGenDataTypeRecord;

                            // Elements are keyed by OrderIndex, so RecordElementList follows that
                            // index whatever order they are enumerated in; for example, indices 2,
                            // 0, 1 yield the elements for 0, 1, 2. A repeated OrderIndex makes Add
                            // throw.
                            SortedList<int, ApplicationDataType> list = new SortedList<int, ApplicationDataType>();

                            foreach (IGenRecordElement element in record.RecordElements)
                            {
                                // Each element type goes through the shared cache, so identical
                                // element types across records resolve to one instance and are
                                // cached before this record is.
                                list.Add(element.OrderIndex, createApplicationDataTypeInternal(context, componentType, element.DataType));
                            }

                            RecordElementList = new List<ApplicationDataType>(list.Values).ToArray();
                        }
                        break;
                    case GenDataTypeCharacteristic.DTC_APP_ARRAY:
                        {
                            IGenDataTypeArray array = DataType as IGenDataTypeArray;

                            // The element type is resolved through the cache like record elements.
                            // The size semantic and the dynamic size profile are stored as ints
                            // through GetHashCode.
                            ArrayBaseDataTypeRef = createApplicationDataTypeInternal(context, componentType, array.DataType);
                            SizeSemantic = array.SizeSemantic.GetHashCode();
                            DynamicArraySizeProfile = ((IGenDataTypeArrayAR4)array).DynamicArraySizeProfile.GetHashCode();
                        }
                        break;
                }
            }

            /// <summary>
            /// Usage is recorded only when both the serializer component and the API component are
            /// present. Because a cached instance may be returned, SetUsed can gather several
            /// components on one object.
            /// </summary>
            public static ApplicationDataType createApplicationDataType(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenDataType DataType, DataType implementationDataType)
            {
                ApplicationDataType applicationDataType = createApplicationDataTypeInternal(context, componentType, DataType);

                if (ct != null && componentType != null)
                {
                    applicationDataType.SetUsed(context, ct.ComponentTypeName, implementationDataType);
                }

                return applicationDataType;
            }

            /// <summary>
            /// The key is Package/ShortName under AR4 and ShortName under AR3, so same-named types
            /// in different packages stay separate only under AR4.
            /// </summary>
            private static ApplicationDataType createApplicationDataTypeInternal(SerializationContext context, IGenComponentType componentType, IGenDataType DataType)
            {
                ApplicationDataType applicationDataType = null;
                string datatypeName = DataType.ShortName;
                string key = datatypeName;

                if (!IsAr3)
                {
                    key = ((IGenDataTypeAR4) DataType).Package + "/" + datatypeName;
                }


                //avoid generation of more than one ApplicationDataType
                if (context.applicationDataTypes.ContainsKey(key))
                {
                    applicationDataType = context.applicationDataTypes[key];
                }
                else
                {
                    // The instance joins the cache only after its constructor returns, so element
                    // types created recursively inside the constructor enter the cache first.
                    applicationDataType = new ApplicationDataType(context, componentType, DataType);
                    context.applicationDataTypes.Add(key, applicationDataType);
                }

                return applicationDataType;
            }

            /// <summary>
            /// Returns the context's own dictionary rather than a copy, so changes made through it
            /// affect the context. Entries are ordered by key.
            /// </summary>
            public static SortedDictionary<string, ApplicationDataType> getAllApplicationDataTypes(SerializationContext context)
            {
                return context.applicationDataTypes;
            }
            
        }
    }
}
