/*
 * Turns data type descriptions from the generator interop API into the serializer's own data type
 * objects and caches them in context.dataTypes, the dictionary shared across the whole
 * serialization. createDataTypeInternal first builds a cache key: the bare name for AR3, or
 * Package + "/" + name for AR4. It then maps an AR4 application data type onto its implementation
 * type, reuses a cached entry, or builds a new object chosen by the type's characteristic.
 * Primitive-like types load their base type, scaling, limits and enumeration literals in their
 * constructors. When a component type is given, the resulting type and its enumeration literals
 * are marked as used by that component's name.
 */
using System.Collections.Generic;
using Vector.Velrono.Source.Utilities;
using Conversion4 = Vector.Velrono.Source.Utilities.Conversion<Interop.DVGenAPILibAR4.GenCompuScaleDirection>;
using Conversion = Vector.Velrono.Source.Utilities.Conversion<Interop.DVGenAPILib.GenCompuScaleDirection>;


namespace Vector.Velrono.MicrosarRteGenSerializer
{


    public partial class MicrosarRteGenSerializer : IMicrosarRteGenSerializer
    {


        private partial class DataType
        {
            /// <summary>
            /// Returns the cached or newly built data type for DataType and registers new ones in
            /// context.dataTypes. An empty DataTypeKey means the key is derived here; a caller
            /// passing a key, as the reference case below does, stores the result under that key
            /// instead. For an AR4 application data type with no componentType, none of the
            /// branches below runs and null is returned.
            /// </summary>
            private static DataType createDataTypeInternal(SerializationContext context 
                , ComponentType ct
                , Interop.DVGenAPILib.IGenComponentType componentType
                , Interop.DVGenAPILib.IGenDataType DataType
                , string DataTypeName
                , string DataTypeKey=""
                )
            {
                DataType dataType = null;
                string ComponentTypeName = null; // needed for filtering enum elements not used by current component
                string Package = ""; // needed for Ar4 to make data types unique
                // ComponentTypeName stays null unless both ct and componentType are given. A null
                // name turns off per-component usage marking, both here and in
                // addEnumerationLiteral.
                if ((ct != null) && (componentType != null)) // for ComponentTypes
                {
                    ComponentTypeName = ct.ComponentTypeName; 
                }
                // Key example: for AR3 a type named T gets key "T"; for AR4 with Package "P" the
                // key becomes "P/T", so equal short names in different packages get separate cache
                // entries.
                if (DataTypeKey.Equals("")) // To make it unique for Ar4
                { 
                    DataTypeKey = DataTypeName;
                    if (!IsAr3)
                    {
                        Package = ((Interop.DVGenAPILibAR4.IGenDataType)DataType).Package;
                        DataTypeKey = Package + "/" + DataTypeName;
                    }
                }
                // AR4 application data types are never cached under their own key. They are
                // resolved through the component's mapping to an implementation type, and that
                // implementation type is what gets returned.
                if (!IsAr3 && ApplicationDataType.isApplicationDataType(DataType))
                {
                    if (componentType != null)
                    {
                        Interop.DVGenAPILib.IGenDataType implDataType = componentType.GetImplDataType(DataType);
                        if (implDataType == null)
                        {
                            // The mapping error is only reported; processing continues into
                            // createDataType with the result of GetImplDataType.
                            context.reportError("Invalid data type mapping.\n"+
                                "ApplicationDataType " + DataType.ShortName + " is not mapped to an ImplementationDataType\n");
                        }
                        // The implementation type is built first because createApplicationDataType
                        // receives it as its last argument.
                        dataType = createDataType(context,ct,componentType,implDataType);
                        // Int_A_T_T18.214 Zielsprachenspezifische Datentypen
                        ApplicationDataType.createApplicationDataType(context,ct,componentType,DataType,dataType);
                        return dataType;
                    }
                } else if (context.dataTypes.ContainsKey(DataTypeKey))
                {
                    // Reuse branch: the cached object is shared by every caller with the same key,
                    // so later changes to it are seen by all of them.
                    dataType = context.dataTypes[DataTypeKey]; // reuse existing datatype
                    // WORKAROUND  see VELRONO-41289
                    if (IsAr3
                        && DataType.DataTypeCharacteristic == Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicArray
                        && dataType.DataTypeClass == Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicArray.GetHashCode())
                    {
                        // AR3 only. The cached array's ElementCount is compared with the current
                        // declaration's NumElements. For example, a cached 4 against a new 8
                        // reports the error, and the cached 4-element type is still returned.
                        int elem1 = ((ArrayDataType)dataType).ElementCount;
                        int elem2 = ((Interop.DVGenAPILib.IGenDataTypeArray)DataType).NumElements;
                        if (elem1 != elem2)
                        {
                            context.reportError("Invalid array lengths.\n"
                                + "Array data type <" + DataTypeName + "> is used by different items in the ECU project hierarchy with different array lengths.\n");
                        }
                    }
                    // A reused type still needs marking for this component. The enumeration
                    // literals this component declares are also collected onto it.
                    if ((ct != null) && (componentType != null))
                    {
                        dataType.SetUsed(context,ComponentTypeName);
                        CollectAdditionalEnumLiterals(context, ComponentTypeName, DataType);
                    }
                    // nothing to do
                }
                else
                {
                    // New type: the concrete class follows the characteristic. Array, struct,
                    // reference and union types also receive ct and componentType, which they use
                    // to build their member types.
                    switch (DataType.DataTypeCharacteristic)
                    {
                        case Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicPrimitive:
                            dataType = new PrimitiveDataType(context, DataType, DataTypeName);
                            break;
                        case Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicReal:
                            dataType = new RealDataType(context, DataType, DataTypeName);
                            break;
                        case Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicEnum:
                            // An enumeration is stored as a PrimitiveDataType whose literal list
                            // is filled right after construction, passing the component name so
                            // each literal is marked as used.
                            PrimitiveDataType enumDataType = new PrimitiveDataType(context,DataType,DataTypeName);
                            enumDataType.getEnumerationLiterals(context, DataType,ComponentTypeName);
                            dataType = enumDataType;
                            break;
                        case Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicBool:
                            dataType = new BooleanDataType(context, DataType, DataTypeName);
                            break;
                        case Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicString:
                            // String and opaque types take no context and no component, so they
                            // record no usage inside their constructors.
                            dataType = new StringDataType(DataType, DataTypeName);
                            break;
                        case Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicOpaque:
                            dataType = new OpaqueDataType(DataType, DataTypeName);
                            break;
                        case Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicArray:
                            dataType = new ArrayDataType
                                (context, ct, componentType, DataType, DataTypeName);
                            break;
                        case Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicStruct:
                            dataType = new RecordDataType
                                (context, ct, componentType, DataType, DataTypeName);
                            break;
                        case Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicReference:
                            dataType = new DataReferenceType
                                (context, ct, componentType, DataType, DataTypeName);
                            break;
                        case Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicIntRef:
                            // we need two data types:
                            // first the data type this reference is pointing to 
                            Interop.DVGenAPILibAR4.IGenDataTypeReference4 dtr = (DataType as Interop.DVGenAPILibAR4.IGenDataTypeReference4);
                            // A dangling reference is reported and gets a plain DataType, as an
                            // unsupported category does, so nothing follows the null target.
                            if (dtr.DataType == null)
                            {
                                context.reportError("Missing data reference.\n" + "Reference DataType "
                                    + DataTypeName + " does not point to another data type\n");
                                // A break here still reaches the constant collection and
                                // registration below, so the placeholder is cached under
                                // DataTypeKey.
                                dataType = new DataType(DataType, DataTypeName);
                                break;
                            }
                            // First the target type is created or fetched on its own, through the
                            // public entry point, independently of the reference.
                            DataType referencedDataType = createDataType(context, ct, componentType
                                , (dtr.DataType as Interop.DVGenAPILib.IGenDataType));

                            // baseDataType is null when the target is not primitive. Its BaseType
                            // is copied into the override type below.
                            PrimitiveDataType baseDataType = (referencedDataType as PrimitiveDataType); // Needed in AR4 to copy values

                            // An invalid value counts only when UseInvalidValue is set and the
                            // string is non-null and non-empty.
                            bool haveInvalidValue = (dtr.UseInvalidValue && dtr.InvalidValue != null && dtr.InvalidValue.Length > 0);
                            // 2nd an extra data type for the data type reference to contain overridden values
                            if (!DataType.IsLocal || ((dtr.GetAllEnumerationElements(Interop.DVGenAPILibAR4.GenCompuScaleDirection.direction_physical_to_internal) != null
                                && dtr.GetAllEnumerationElements(Interop.DVGenAPILibAR4.GenCompuScaleDirection.direction_physical_to_internal).Count>0) || haveInvalidValue
                                || dtr.GetUseScaling(Interop.DVGenAPILibAR4.GenCompuScaleDirection.direction_physical_to_internal) || dtr.GetUseScaling(Interop.DVGenAPILibAR4.GenCompuScaleDirection.direction_internal_to_physical)
                                ))
                            {
                                // The recursive call passes the target's API object together with
                                // the reference's name and key. The new object therefore takes the
                                // target's characteristic and class while being named and cached
                                // as the reference. This call also registers it and marks its
                                // usage.
                                dataType = createDataTypeInternal(context, ct, componentType, dtr.DataType as Interop.DVGenAPILib.IGenDataType
                                    , DataTypeName, DataTypeKey);

                                // We have to add all enumeration literals and conversion from DataTypeRef afterwards
                                // because they must not be inherited
                                PrimitiveDataType pdt = (dataType as PrimitiveDataType);
                                // Overrides apply only when the copy is a PrimitiveDataType. Other
                                // copies keep what the target supplied and get only the invalid
                                // value, skip flag and redefined type below.
                                if (pdt != null)
                                {
                                    pdt.BaseType = baseDataType.BaseType; // Needed for AR4 to copy base type
                                    // The literals read from the target are dropped, so the list
                                    // afterwards holds only the reference's own elements. If the
                                    // reference has none, EnumerationRangeList stays null.
                                    pdt.clearEnumRangeList();
                                    pdt.DataTypeClass = dataType.DataTypeClass; // Needed for AR4 copy DataTypeClass (AR3: no effect)
                                    pdt.UseScaling = false;
                                    pdt.getEnumerationLiterals(context, dtr as Interop.DVGenAPILib.IGenDataType, ComponentTypeName);
                                    // All reads use the reference's AR4 getters. Scaling, unit and
                                    // limits therefore come from the reference, not from the
                                    // target.
                                    Conversion4.GetDirectionDelegate getDirDelegate = Conversion4.GetDirectionAR4;
                                    Conversion4.GetScalingDelegate getScaleDelegate = dtr.GetUseScaling;
                                    Conversion4.GetUnitDelegate getUnitDelegate = dtr.GetUnitDisplay;
                                    Conversion4.GetFactorDelegate getFactorDelegate = dtr.GetFactor;
                                    Conversion4.GetOffsetDelegate getOffsetDelegate = dtr.GetOffset;
                                    Conversion4.GetLimitDelegate getLowerLimitDelegate = dtr.GetLowerLimit;
                                    Conversion4.GetInfinityDelegate getLowerLimitInfinityDelegate = dtr.GetLowerInfinity;
                                    Conversion4.GetLimitClosedDelegate getLowerLimitClosedDelegate = dtr.GetLowerLimitClosed;
                                    Conversion4.GetLimitDelegate getUpperLimitDelegate = dtr.GetUpperLimit;
                                    Conversion4.GetInfinityDelegate getUpperLimitInfinityDelegate = dtr.GetUpperInfinity;
                                    Conversion4.GetLimitClosedDelegate getUpperLimitClosedDelegate = dtr.GetUpperLimitClosed;
                                    Conversion4.GetLimitDelegate getScalingLowerLimitDelegate = dtr.GetScalingLowerLimit;
                                    Conversion4.GetInfinityDelegate getScalingLowerLimitInfinityDelegate = dtr.GetScalingLowerInfinity;
                                    Conversion4.GetLimitClosedDelegate getScalingLowerLimitClosedDelegate = dtr.GetScalingLowerLimitClosed;
                                    Conversion4.GetLimitDelegate getScalingUpperLimitDelegate = dtr.GetScalingUpperLimit;
                                    Conversion4.GetInfinityDelegate getScalingUpperLimitInfinityDelegate = dtr.GetScalingUpperInfinity;
                                    Conversion4.GetLimitClosedDelegate getScalingUpperLimitClosedDelegate = dtr.GetScalingUpperLimitClosed;
                                    // Scaling must be set before the limits, because UseScaling,
                                    // Factor and Offset are passed into both SetDataConstraints
                                    // calls below.
                                    Conversion4.SetScalingInformation(false, getDirDelegate, getScaleDelegate
                                        , out pdt.UseScaling, getUnitDelegate
                                        , out pdt.Unit, getFactorDelegate
                                        , out pdt.Factor, getOffsetDelegate, out pdt.Offset); // WORKAROUND Comment in VELRONO-38158
                                    string upperLimit;
                                    string lowerLimit;
                                    Conversion4.SetDataConstraints(context , getDirDelegate
                                        , getLowerLimitDelegate, getLowerLimitInfinityDelegate, getLowerLimitClosedDelegate, out lowerLimit
                                        , getUpperLimitDelegate, getUpperLimitInfinityDelegate, getUpperLimitClosedDelegate, out upperLimit
                                        , true
                                        , pdt.EnumerationRangeList, pdt.UseScaling, pdt.Factor, pdt.Offset, false);
                                    // Limits are replaced only when both bounds were produced.
                                    // Otherwise the limits inherited from the target's
                                    // construction stay in place.
                                    if (upperLimit != null && lowerLimit != null)
                                    {
                                        pdt.UpperLimitSpecified = true;
                                        pdt.LowerLimitSpecified = true;
                                        pdt.LowerLimit = lowerLimit;
                                        pdt.UpperLimit = upperLimit;
                                    }
                                    string scalingUpperLimit;
                                    string scalingLowerLimit;
                                    Conversion4.SetDataConstraints(context, getDirDelegate
                                        , getScalingLowerLimitDelegate, getScalingLowerLimitInfinityDelegate, getScalingLowerLimitClosedDelegate, out scalingLowerLimit
                                        , getScalingUpperLimitDelegate, getScalingUpperLimitInfinityDelegate, getScalingUpperLimitClosedDelegate, out scalingUpperLimit
                                        , true
                                        , pdt.EnumerationRangeList, pdt.UseScaling, pdt.Factor, pdt.Offset, false);
                                    // As with the data limits, scaling limits are taken only as a
                                    // pair. Otherwise UseScalingLimit and the scaling bounds keep
                                    // their inherited values.
                                    if (scalingUpperLimit != null && scalingLowerLimit != null)
                                    {
                                        pdt.UseScalingLimit = true;
                                        pdt.ScalingUpperLimit = scalingUpperLimit;
                                        pdt.ScalingLowerLimit = scalingLowerLimit;
                                    }
                                }
                                // The invalid value is set on the base DataType, so it applies to
                                // non-primitive copies as well.
                                if (haveInvalidValue)
                                {
                                    dataType.InvalidValue = dtr.InvalidValue;
                                    dataType.UseInvalidValue = true;
                                }
                                // Any emitter other than an empty one or "RTE" marks the type to
                                // be skipped. A null or empty emitter, or "RTE", keeps generation
                                // on.
                                if (DataType.TypeEmitter != null && !DataType.TypeEmitter.Equals("") && !DataType.TypeEmitter.Equals("RTE"))
                                {
                                    // WORKAROUND for TW2005
                                     // don't regenerate <xxx>_Type.h file if it exists already
                                     dataType.SkipGeneration = true;
                                }
                                else
                                {
                                    dataType.SkipGeneration = false;
                                }
                                if (!IsAr3)
                                {
                                    // In AR4 RedefinedType uses the same "Package/Name" format as
                                    // the cache key; in AR3 it is just the target's name.
                                    dataType.RedefinedType = dtr.DataType.Package + "/" + referencedDataType.DataTypeName;
                                }
                                else
                                {
                                    dataType.RedefinedType = referencedDataType.DataTypeName;
                                }
                                // This return and the one below skip the registration and usage
                                // marking at the end. Those were already done inside the recursive
                                // call or createDataType.
                                return dataType;
                            }
                            else
                            {
                                return referencedDataType;
                            }
                        default:
                            // Any characteristic not covered above is checked against the AR4
                            // union characteristic. Anything else is reported and stored as a
                            // plain DataType, so callers still get a non-null object.
                            if (((Interop.DVGenAPILibAR4.IGenDataType)DataType).DataTypeCharacteristic.Equals(Interop.DVGenAPILibAR4.GenDataTypeCharacteristic.DTC_UNION))
                            {
                                dataType = new UnionDataType(context, ct, componentType, DataType, DataTypeName);
                            }
                            if (dataType == null)
                            {
                                context.reportError("Unsupported Datatype\n"+ 
                                   "The category of the datatype " + DataTypeName+" is not supported.");
                                dataType = new DataType(DataType, DataTypeName);
                            }
                            break;
                    }
                    // Referencing constants are collected only in AR3. AR4 types get an empty
                    // list, never null.
                    List<Constant> constantsList = new List<Constant>();
                    if (IsAr3)
                    {
                        foreach (Interop.DVGenAPILib.IGenConstant iGenConstant
                        in DataType.GetReferencingConstants())
                        {
                            constantsList.Add(Constant.createConstant(context,iGenConstant,dataType,null));
                        }
                    }
                    // Each new type is added to the cache only after its constructor has run.
                    // Member types built recursively during construction therefore do not find
                    // this type in the cache yet.
                    dataType.ReferencingConstantsList = constantsList;

                    // own extension do not implement in MICROSAR SystemDesk
                    // there should be unique array type names for each component type !!!
                    context.dataTypes.Add(DataTypeKey, dataType);
                }
                // Reached by new types and reused ones; the application-type branch returned
                // earlier.
                if ((ct != null) && (componentType != null))
                {
                    dataType.SetUsed(context, ComponentTypeName);
                }
                return dataType;

            }
            /// <summary>
            /// Returns the live shared dictionary, ordered by key, not a copy. It holds every type
            /// registered through createDataTypeInternal.
            /// </summary>
            public static SortedDictionary<string, DataType> getAllDataTypes(SerializationContext context)
            {
                return context.dataTypes;
            }          

        }

        /// <summary>
        /// Numeric, enumeration and boolean model: base type, unit scaling, value limits, scaling
        /// limits and a deduplicated enumeration literal list. The limits are kept as strings ready
        /// for output.
        /// </summary>
        private class PrimitiveDataType : DataType
        {
            public string BaseType;       
            public bool LowerLimitSpecified; // needed for output in Cpp, reset in each file by CppSerializer
            public string LowerLimit;
            public bool UpperLimitSpecified; // needed for output in Cpp, reset in each file by CppSerializer
            public string UpperLimit;
            public bool UseScaling;
            public string Unit;
            public string UnitName; // display ("UnitDisplay","m")
            public double Factor;
            public double Offset;
            public bool UseScalingLimit;
            public string ScalingLowerLimit;
            public string ScalingUpperLimit;
            /// <summary>
            /// Stays null until the first literal is added. A non-null list always has at least one
            /// entry.
            /// </summary>
            public List<EnumerationElement> EnumerationRangeList = null;
            /// <summary>
            /// Index of the literals already added, keyed by "Name::Value" and kept in step with
            /// EnumerationRangeList.
            /// </summary>
            private Dictionary<string, EnumerationElement> alreadyDefinedElements;

            /// <summary>
            /// Empties both the index and the list, so the same literals can be added again
            /// afterwards.
            /// </summary>
            public void clearEnumRangeList()
            {
                alreadyDefinedElements.Clear();
                EnumerationRangeList = null;
            }
            /// <summary>
            /// True when the type has at least one enumeration literal or uses scaling. Either one
            /// gives a mapping from physical to internal values.
            /// </summary>
            public bool canConvertPhysicalToInternal()
            {
                PrimitiveDataType dataType = this;
                if (dataType != null 
                        && dataType.EnumerationRangeList != null
                        && dataType.EnumerationRangeList.Count>0
                    )
                {
                    return true;
                }
                if (UseScaling)
                {
                    return true;
                }
                return false;
            }


            /// <summary>
            /// Adds e unless an element with the same name and value exists. A repeat does not add
            /// a second entry; the element stored first is marked as used instead. For example,
            /// adding "On::1" twice keeps one element and marks it for both callers.
            /// </summary>
            public void addEnumerationLiteral(string ComponentTypeName, EnumerationElement e)
            {
                string e_id = e.Name + "::" + e.Value;
                if (!alreadyDefinedElements.ContainsKey(e_id))
                {
                    if (EnumerationRangeList == null)
                    {
                        EnumerationRangeList = new List<EnumerationElement>();
                        // The first literal turns the type into an enumeration class, using the
                        // integer code of the enum characteristic. This happens even if the type
                        // was built as a plain integer.
                        DataTypeClass = Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicEnum.GetHashCode();
                    }
                    EnumerationRangeList.Add(e);
                    alreadyDefinedElements[e_id] = e;
                }
                else
                {
                    e = alreadyDefinedElements[e_id];
                }
                if (ComponentTypeName != null)
                {
                    e.SetUsed(ComponentTypeName);
                }
            }          
            // Physical only
            public void getEnumerationLiterals(SerializationContext context, Interop.DVGenAPILib.IGenDataType DataType, string ComponentTypeName)
            {
                Interop.DVGenAPILib.IGenItemSet enumerationValues = null;
                Interop.DVGenAPILib.IGenDataTypeEnumeration enumdt = (DataType as Interop.DVGenAPILib.IGenDataTypeEnumeration);
                Interop.DVGenAPILib.IGenDataTypeNumericImpl4 numimp = (DataType as Interop.DVGenAPILib.IGenDataTypeNumericImpl4);
                Interop.DVGenAPILib.IGenDataTypeReference4 dtr = (DataType as Interop.DVGenAPILib.IGenDataTypeReference4);
                Interop.DVGenAPILib.IGenDataTypeNumericApp4 numapp = (DataType as Interop.DVGenAPILib.IGenDataTypeNumericApp4);
                if (enumdt != null)
                {
                    enumerationValues = (enumdt).AllEnumerationElements;
                } else if (numimp != null)
                {
                    enumerationValues = (numimp).GetAllEnumerationElements(Interop.DVGenAPILib.GenCompuScaleDirection.direction_physical_to_internal);
                } 
                else if (dtr != null)
                {
                    enumerationValues = (dtr).GetAllEnumerationElements(Interop.DVGenAPILib.GenCompuScaleDirection.direction_physical_to_internal);
                } else if (numapp != null)
                {
                    // reference to appDataType
                    enumerationValues = numapp.GetAllEnumerationElements(Interop.DVGenAPILib.GenCompuScaleDirection.direction_physical_to_internal); 
                }
                if (enumerationValues != null && enumerationValues.Count > 0)
                {
                    // The elements are sorted by their "Name::Value" string before adding, so the
                    // list order is textual. For example, "Off::0" comes before "On::1". A
                    // repeated key within one source makes SortedList.Add throw.
                    SortedList<string, EnumerationElement> list = new SortedList<string, EnumerationElement>();
                    foreach (Interop.DVGenAPILib.IGenEnumerationElement evAR3 in enumerationValues)
                    {
                        EnumerationElement enumElement = new EnumerationElement("", evAR3);
                        list.Add(enumElement.Name + "::" + enumElement.Value, enumElement);
                    }
                    foreach (EnumerationElement e in list.Values)
                    {
                        addEnumerationLiteral(ComponentTypeName, e);
                    }
                }
            }

            /// <summary>
            /// Reads base type, scaling and limits from the first interface DataType implements:
            /// AR3 integer, AR3 enumeration, AR3 real, then AR4 numeric implementation. If none
            /// matches, the fields keep their defaults.
            /// </summary>
            public PrimitiveDataType(SerializationContext context, Interop.DVGenAPILib.IGenDataType DataType, string dataTypeName)
                : base(DataType, dataTypeName)
            {
                // Created before anything else, so the enumeration methods work even when no
                // interface below matches.
                alreadyDefinedElements = new Dictionary<string, EnumerationElement>();
                Conversion.GetDirectionDelegate getDirDelegate = Conversion.GetDirection;
                Interop.DVGenAPILib.IGenDataTypeInteger intdt = (DataType as Interop.DVGenAPILib.IGenDataTypeInteger);
                Interop.DVGenAPILib.IGenDataTypeReal rdt = (DataType as Interop.DVGenAPILib.IGenDataTypeReal);
                Interop.DVGenAPILib.IGenDataTypeEnumeration enumdt = (DataType as Interop.DVGenAPILib.IGenDataTypeEnumeration);   

                if (intdt != null)
                {
                    Conversion.SetScalingInformationPrimitiveDataType(intdt.BaseType, out BaseType,
                        intdt.UseScaling, out UseScaling, intdt.Unit, out Unit, intdt.UnitName, out UnitName, intdt.Factor, out Factor, intdt.Offset, out Offset); // WORKAROUND Comment for VELRONO-38171 to VELRONO-38176  
                    Conversion.SetDataConstraintsIntEnum(intdt.LowerLimit, intdt.LowerLimitClosed, out LowerLimit, intdt.UpperLimit, intdt.UpperLimitClosed, out UpperLimit);
                    // For AR3 integers, enumerations and reals both limit flags are always set.
                    // Only the AR4 branch sets them based on whether each limit is present.
                    LowerLimitSpecified = true;
                    UpperLimitSpecified = true;
                    UseScalingLimit = intdt.UseScalingLimit;
                    // Scaling limits are converted only when the AR3 type enables them. Otherwise
                    // ScalingLowerLimit and ScalingUpperLimit stay null.
                    if (UseScalingLimit)
                    {
                        Conversion.SetDataConstraintsIntEnum(intdt.ScalingLowerLimit, intdt.LowerLimitClosed,
                            out ScalingLowerLimit, intdt.ScalingUpperLimit, intdt.UpperLimitClosed, out ScalingUpperLimit);
                    }
                } else if (enumdt != null)
                {
                     Conversion.SetScalingInformationPrimitiveDataType(enumdt.BaseType, out BaseType,
                        enumdt.UseScaling, out UseScaling, enumdt.Unit, out Unit,
                        enumdt.UnitName, out UnitName, enumdt.Factor, out Factor, enumdt.Offset, out Offset);
                    Conversion.SetDataConstraintsIntEnum(enumdt.LowerLimit, enumdt.LowerLimitClosed, out LowerLimit, enumdt.UpperLimit, enumdt.UpperLimitClosed, out UpperLimit);
                    LowerLimitSpecified = true;
                    UpperLimitSpecified = true;
                    UseScalingLimit = enumdt.UseScalingLimit;
                    if (UseScalingLimit)
                    {
                        Conversion.SetDataConstraintsIntEnum(enumdt.ScalingLowerLimit, enumdt.LowerLimitClosed,
                            out ScalingLowerLimit, enumdt.ScalingUpperLimit, enumdt.UpperLimitClosed, out ScalingUpperLimit);
                    }
                } else if (rdt != null)
                {
                    Conversion.SetScalingInformationPrimitiveDataType(rdt.BaseType, out BaseType,
                        rdt.UseScaling, out UseScaling, rdt.Unit, out Unit, rdt.UnitName, out UnitName, rdt.Factor, out Factor, rdt.Offset, out Offset);
                    LowerLimitSpecified = true;
                    // Real limits are converted without open or closed flags, unlike the integer
                    // and enumeration branches.
                    LowerLimit = Conversion.GetLimitReal(rdt.LowerLimit);
                    UpperLimitSpecified = true;
                    UpperLimit = Conversion.GetLimitReal(rdt.UpperLimit);
                    UseScalingLimit = rdt.UseScalingLimit;
                    if (UseScalingLimit)
                    {
                        ScalingLowerLimit = Conversion.GetLimitReal(rdt.ScalingLowerLimit);
                        ScalingUpperLimit = Conversion.GetLimitReal(rdt.ScalingUpperLimit);
                    }
                } else
                {
                    Interop.DVGenAPILib.IGenDataTypeNumericImpl4 numimp = (DataType as Interop.DVGenAPILib.IGenDataTypeNumericImpl4);
                    if (numimp != null)
                    {
                        BaseType = numimp.BaseType;
                        // AR4 scaling is read through delegates, so the Conversion helper can
                        // query both directions of the data type.
                        Conversion.SetScalingInformation(false, getDirDelegate, numimp.GetUseScaling, out UseScaling
                            , numimp.GetUnitDisplay, out Unit, numimp.GetFactor, out Factor, numimp.GetOffset, out Offset);
                        // WORKAROUND Comment out for VELRONO-38171 to VELRONO-38176
                        if (numimp.GetUseScaling(Interop.DVGenAPILib.GenCompuScaleDirection.direction_physical_to_internal))
                        {
                            UnitName = numimp.GetUnitName(Interop.DVGenAPILib.GenCompuScaleDirection.direction_physical_to_internal);
                        } else if (numimp.GetUseScaling(Interop.DVGenAPILib.GenCompuScaleDirection.direction_internal_to_physical))
                        {
                            UnitName = numimp.GetUnitName(Interop.DVGenAPILib.GenCompuScaleDirection.direction_internal_to_physical);
                        }
                        // The last argument is true unless DataTypeClass is the real
                        // characteristic's code. Both limit calls use this same check.
                        Conversion.SetDataConstraints(context , getDirDelegate
                                , numimp.GetLowerLimit, numimp.GetLowerInfinity, numimp.GetLowerLimitClosed, out LowerLimit
                                , numimp.GetUpperLimit, numimp.GetUpperInfinity, numimp.GetUpperLimitClosed, out UpperLimit
                                , false
                                , null, UseScaling, Factor, Offset, (DataTypeClass != Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicReal.GetHashCode()) );

                        // Each flag is set on its own, so a type with only an upper limit reports
                        // only that one.
                        if (UpperLimit != null)
                        {
                            UpperLimitSpecified = true;
                        }
                        if (LowerLimit != null)
                        {
                            LowerLimitSpecified = true;
                        }

                        Conversion.SetDataConstraints(context, getDirDelegate
                                , numimp.GetScalingLowerLimit, numimp.GetScalingLowerInfinity, numimp.GetScalingLowerLimitClosed, out ScalingLowerLimit
                                , numimp.GetScalingUpperLimit, numimp.GetScalingUpperInfinity, numimp.GetScalingUpperLimitClosed, out ScalingUpperLimit
                                , false
                                , null, UseScaling, Factor, Offset, (DataTypeClass != Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicReal.GetHashCode()) );
                        // Scaling limits count only as a pair. One missing bound leaves
                        // UseScalingLimit false.
                        if (ScalingUpperLimit != null && ScalingLowerLimit != null)
                        {
                            UseScalingLimit = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds floating-point encoding and NaN permission to the primitive data, which the base
        /// constructor has already filled.
        /// </summary>
        private class RealDataType : PrimitiveDataType
        {
            public int Encoding;
            public bool AllowNaN;

            public RealDataType(SerializationContext context, Interop.DVGenAPILib.IGenDataType DataType, string DataTypeName)
                : base(context, DataType, DataTypeName)
            {
                Interop.DVGenAPILib.IGenDataTypeReal rdt = (DataType as Interop.DVGenAPILib.IGenDataTypeReal);
                if (rdt != null)
                {
                    // The encoding is stored as the integer code of the interop enum value.
                    Encoding = rdt.Encoding.GetHashCode();
                    AllowNaN = rdt.AllowNaN;
                }
                else
                {
                    // Without the AR3 real interface, the AR4 numeric implementation interface
                    // supplies encoding and NaN permission.
                    Interop.DVGenAPILib.IGenDataTypeNumericImpl4 numimp = (DataType as Interop.DVGenAPILib.IGenDataTypeNumericImpl4);
                    Encoding = numimp.Encoding.GetHashCode();
                    AllowNaN = numimp.AllowNaN;
                }
            }
        }

        /// <summary>
        /// Opaque model that keeps only the base type and the bit count from the API object.
        /// </summary>
        private class OpaqueDataType : DataType
        {
            public string BaseType;
            public int NumOfBits;

            public OpaqueDataType(Interop.DVGenAPILib.IGenDataType DataType, string DataTypeName)
                : base(DataType, DataTypeName)
            {
                Interop.DVGenAPILib.IGenDataTypeOpaque opdt = (DataType as Interop.DVGenAPILib.IGenDataTypeOpaque);
                BaseType = opdt.BaseType;
                NumOfBits = opdt.NumOfBits;
            }
        }

        /// <summary>
        /// The base constructor runs first. The boolean interface's base type then replaces
        /// whatever BaseType that constructor set.
        /// </summary>
        private class BooleanDataType : PrimitiveDataType
        {
            public BooleanDataType(SerializationContext context, Interop.DVGenAPILib.IGenDataType DataType, string DataTypeName)
                : base(context, DataType,DataTypeName)
            {
                Interop.DVGenAPILib.IGenDataTypeBool booldt = (DataType as Interop.DVGenAPILib.IGenDataTypeBool);
                if (booldt != null)
                {
                    BaseType = booldt.BaseType;
                }
            }
        }

        /// <summary>
        /// String model holding base type, buffer length and encoding code.
        /// </summary>
        private class StringDataType : DataType
        {
            public string BaseType;
            public int StringLength;
            public int Encoding;

            public StringDataType(Interop.DVGenAPILib.IGenDataType DataType, string DataTypeName)
                : base(DataType, DataTypeName)
            {
                Interop.DVGenAPILib.IGenDataTypeString strdt = (DataType as Interop.DVGenAPILib.IGenDataTypeString);
                BaseType = strdt.BaseType;
                // One more than the maximum character count; for example, MaxCharLength 10 gives
                // StringLength 11.
                StringLength = strdt.MaxCharLength + 1;
                Encoding = strdt.Encoding.GetHashCode();
            }
        }

     

        internal partial class EnumerationElement
        {
            // Value and Name are needed together as map key
            public string Value;
            public string Name;
            public int OrderIndex;
            public bool UseRange;
            public string UpperLimit;
            public string LowerLimit;
            /// <summary>
            /// Per-file output field; EnumerationElement.SetUsed does not read it.
            /// </summary>
            public string ShortLabel; // needed for output in Cpp, reset in each file by CppSerializer
            public string BitfieldMask;
            /// <summary>
            /// Names of the component types that use this literal. It stays null until the first
            /// SetUsed call.
            /// </summary>
            public List<string> IsUsedByComponentNameList = null;
            bool isApplicationElement;
            
            
            /// <summary>
            /// Adds ComponentTypeName once, with no duplicates. With ignoreApplicationLiterals
            /// true, an element flagged as an application element is left unmarked; with the
            /// default false, every element is marked.
            /// </summary>
            public void SetUsed(string ComponentTypeName, bool ignoreApplicationLiterals=false)
            {
                if (!ignoreApplicationLiterals || !isApplicationElement)
                {
                    if (IsUsedByComponentNameList == null)
                    {
                        IsUsedByComponentNameList = new List<string>();
                    }
                    if (!IsUsedByComponentNameList.Contains(ComponentTypeName))
                    {
                        IsUsedByComponentNameList.Add(ComponentTypeName);
                    }
                }
            }

        }
    }
}
