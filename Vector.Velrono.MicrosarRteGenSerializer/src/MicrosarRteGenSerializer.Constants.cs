/*
 * Builds the init-value trees used when serializing RTE constants, checking each generator-API
 * constant against its implementation data type and, if one is given, its application data type.
 * Constant.createConstant hands out Constant objects cached in context.constants; for AR4 local
 * constants it names each one after a fingerprint of its value tree, so equal values share one
 * name per data type. The ConstantElement constructor converts the raw value and builds children
 * recursively: by index for records and arrays, and as a two-entry [size, data] pair for dynamic
 * arrays and strings. ApplicationDataType.SetUsed records which implementation type each component
 * type maps to and caches dynamic-array size info. The ConstantElement constructor reads that
 * cache for dynamic arrays, so SetUsed must run for the mapping before those constants are built.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Interop.DVGenAPILib;
using Interop.DVGenAPILibAR4;
using Newtonsoft.Json;
using GenDataTypeCharacteristic = Interop.DVGenAPILib.GenDataTypeCharacteristic;

namespace Vector.Velrono.MicrosarRteGenSerializer
{
    public partial class MicrosarRteGenSerializer : IMicrosarRteGenSerializer
    {
        /// <summary>
        /// A top-level named constant: the element tree built by the base constructor, plus a name,
        /// generation type, description and data-layer links.
        /// </summary>
        private class Constant : ConstantElement
        {
            /// <summary>
            /// Starts as the ShortName and is then overwritten by createConstant with the cache key
            /// or the generated "C_&lt;type&gt;_&lt;id&gt;" name.
            /// </summary>
            public string ConstantName = "";
            /// <summary>
            /// Set only for AR3 and stays 0 otherwise; holds the numeric value of the Generate
            /// enum.
            /// </summary>
            public int GenerationType;
            public string Description;
            public string[] DataLayerLinkList;
            /// <summary>
            /// Appends a text fingerprint of the value tree to value in pre-order: a leaf adds "v,"
            /// and a node wraps its children in "{" and "},". Example: prefix "T" and a node with
            /// leaves 1 and 2 gives "T{" then "T{1," then "T{1,2," and finally "T{1,2,},". Leaves
            /// whose ConstantValue is null add just ",".
            /// </summary>
            static string GetConstantValueId(ConstantElement c, string value)
            {
                if (c.ElementList != null && c.ElementList.Length > 0)
                {
                    value = value + "{";
                    foreach (ConstantElement child in c.ElementList)
                    {
                        value = GetConstantValueId(child, value);
                    }
                    value = value + "},";
                }
                else
                {
                    value = value + c.ConstantValue + ",";
                }
                return value;
            }

            /// <summary>
            /// Private so that instances come only from createConstant, which handles naming and
            /// caching. The base call builds the element tree before the fields below are set.
            /// </summary>
            private Constant( SerializationContext context, IGenConstant c,  DataType contextDataType, ApplicationDataType contextApplicationDataType)
               : base(context, c.ShortName, c, contextDataType, contextApplicationDataType)
            {
                ConstantName = c.ShortName;
                if (IsAr3)
                {
                    // GetHashCode on an int-based enum returns its underlying value, so this
                    // stores the numeric Generate setting.
                    GenerationType = c.Generate.GetHashCode();
                }
                Description = c.Description;
                // ShortName may be null; the name is kept as an empty string so that later
                // concatenation and comparison work.
                if (ConstantName == null)
                {
                    ConstantName = "";
                }
                DataLayerLinkList = OLEObjectMapper.createLink(c);
            }

            /// <summary>
            /// Returns one shared Constant per (data type name, key). For AR4 local constants the
            /// key comes from the value: the first distinct value used with type "T" becomes
            /// "C_T_0", the next "C_T_1", and a repeated value gets its earlier id again. AR4
            /// non-local constants on types other than arrays and records get the key
            /// "&lt;type&gt;_&lt;ShortName&gt;". AR3 constants, and non-local constants on arrays
            /// or records, keep their ShortName.
            /// </summary>
            public static Constant createConstant(SerializationContext context, IGenConstant c, DataType contextDataType, ApplicationDataType contextApplicationDataType)
            {
                string key = c.ShortName;
                Constant constant = null;
                if (!IsAr3)
                {
                    if (c.IsLocal)
                    {
                        // Built before the cache lookup because its element tree is needed for the
                        // fingerprint. If the cache already holds the resulting name, this
                        // instance is dropped and the cached one is returned.
                        constant = new Constant(context, c, contextDataType, contextApplicationDataType);
                        // Prefixing the fingerprint with the type name keeps equal values used
                        // with different types apart in constantvaluetoidmap.
                        key = Constant.GetConstantValueId(constant, contextDataType.DataTypeName);
                        int constId;
                        if (context.constantvaluetoidmap.ContainsKey(key))
                        {
                            constId = context.constantvaluetoidmap[key];
                        }
                        else
                        {

                            // Ids are counted separately for each data type name and start at 0
                            // for the first value seen.
                            if (context.constantidcounters.ContainsKey(contextDataType.DataTypeName))
                            {
                                context.constantidcounters[contextDataType.DataTypeName]++;
                            }
                            else
                            {
                                context.constantidcounters[contextDataType.DataTypeName] = 0;
                            }
                            constId = context.constantidcounters[contextDataType.DataTypeName];
                            context.constantvaluetoidmap[key] = constId;
                        }

                        key = "C_" + contextDataType.DataTypeName + "_" + constId;
                        constant.ConstantName = key;
                    }
                    else if (!(contextDataType is ArrayDataType || contextDataType is RecordDataType))
                    {
                        key = contextDataType.DataTypeName + "_" + key;
                    }
                }

                Constant result = null;
                // The data type name is part of the cache key, so one generator constant used with
                // two types yields two Constant objects. Example: a local constant gives
                // "T::C_T_0".
                string cacheKey = contextDataType.DataTypeName + "::" + key;
                if (context.constants.ContainsKey(cacheKey))
                {
                    context.constants.TryGetValue(cacheKey, out result);
                }
                else
                {
                    if (constant != null)
                    {
                        result = constant;
                    }
                    else
                    {
                        // Non-local and AR3 constants are built only on a cache miss, and they
                        // take the possibly prefixed key as their name.
                        result = new Constant(context, c, contextDataType, contextApplicationDataType);
                        result.ConstantName = key;
                    }
                    context.constants[cacheKey] = result;
                }
                return result;
            }
        }

        private partial class ConstantElement
        {
            /// <summary>
            /// Fills ConstantValue and ElementList for one value node and recurses into children.
            /// When an error is reported the constructor returns early, leaving ElementList unset,
            /// so the caller gets a partly filled element. ConstantName is used only in error
            /// messages.
            /// </summary>
            public ConstantElement(SerializationContext context,  String ConstantName, Interop.DVGenAPILib.IGenConstant c, DataType contextDataType, ApplicationDataType contextApplicationDataType)
            {
                // Defaults to the numeric value of the Off profile; the int fields of the
                // application type are compared against enum values through GetHashCode.
                int DynamicArraySizeProfile = GenDynArraySizeProfile.GenDynArraySizeProfile_Off.GetHashCode();
                if (contextApplicationDataType != null)
                {
                    RecordDataType rt = contextDataType as RecordDataType;
                    DynamicArraySizeProfile = contextApplicationDataType.DynamicArraySizeProfile;
                    // A string application type mapped to a record of exactly two elements, with a
                    // uint8-class first element and an array second element, is handled with the
                    // CLinear profile whatever profile it declares itself.
                    if (contextApplicationDataType.DataTypeClass == GenDataTypeCharacteristic.DTC_APP_STRING.GetHashCode() &&
                        rt != null && rt.ElementCount == 2 && rt.RecordElementList[0].DataTypeRef.DataTypeClass == GenDataTypeCharacteristic.DT_UINT8.GetHashCode() &&
                        rt.RecordElementList[1].DataTypeRef.DataTypeClass ==  GenDataTypeCharacteristic.GenDataTypeCharacteristicArray.GetHashCode())
                    {
                        DynamicArraySizeProfile = GenDynArraySizeProfile.GenDynArraySizeProfile_CLinear.GetHashCode();
                    }
                    // A conversion failure is reported as a wrong init value, and the method
                    // returns with no children built.
                    try
                    {
                        ConstantValue = PhysicalToInternal(context, contextDataType, contextApplicationDataType, c.Value);
                    }
                    catch
                    {
                        context.reportError("Invalid init value.\nThe application data type " + contextApplicationDataType.DataTypeName + " is mapped to " + contextDataType.DataTypeName + ", but is used with init value " + c.ShortName + " which has the incorrect value '" + c.Value + "'.");
                        return;
                    }
                }
                else
                {
                    // Without an application type the raw text is used. For AR4 an enumeration
                    // literal name is replaced by its value, and the first matching literal wins.
                    // Example: "ON" with the literal ON=1 becomes "1".
                    ConstantValue = c.Value;
                    if (!IsAr3)
                    {
                        PrimitiveDataType prt = contextDataType as PrimitiveDataType;
                        if (prt != null && prt.EnumerationRangeList != null)
                        {
                            foreach (EnumerationElement el in prt.EnumerationRangeList)
                            {
                                if (ConstantValue.Equals(el.Name))
                                {
                                    ConstantValue = el.Value;
                                    break;
                                }
                            }
                        }
                    }
                }
                // For a union, only the first member is initialised: its tree is built without an
                // application type, and only its children are kept, so this node's ConstantValue
                // stays as set above.
                if(  contextDataType.DataTypeClass == Interop.DVGenAPILibAR4.GenDataTypeCharacteristic.DTC_UNION.GetHashCode())
                {
                    ConstantElement ee = new ConstantElement(context, ConstantName, c, ((UnionDataType)contextDataType).UnionElementList[0].DataTypeRef, null);
                    ElementList = ee.ElementList;
                } else
                {
                    // Keyed by element index, so children come out in type order whatever order
                    // the source lists them in. A repeated index makes Add throw.
                    SortedList < int, ConstantElement > cells = new SortedList<int, ConstantElement>();

                    bool isArray = contextDataType.DataTypeClass == GenDataTypeCharacteristic.GenDataTypeCharacteristicArray.GetHashCode();
                    bool isRecord = contextDataType.DataTypeClass == GenDataTypeCharacteristic.GenDataTypeCharacteristicStruct.GetHashCode();
                    // This is the static layout. It applies when there is no application type,
                    // when the profile is Off, or when the size semantic is static.
                    if (contextApplicationDataType == null || DynamicArraySizeProfile == GenDynArraySizeProfile.GenDynArraySizeProfile_Off.GetHashCode() || contextApplicationDataType.SizeSemantic == GenSizeSemantic.GEN_SIZE_SEMANTIC_STATIC.GetHashCode())
                    {
                        // An empty value for a non-string primitive is reported, but processing
                        // continues.
                        if (contextDataType.DataTypeClass != GenDataTypeCharacteristic.GenDataTypeCharacteristicString.GetHashCode() &&
                            !isArray && !isRecord &&
                            ConstantValue.Length == 0)
                        {
                            context.reportError("Invalid constant.\nConstant <" + ConstantName + "> defines an empty string as value although it is used for the non string data type <" + contextDataType.DataTypeName + ">\n");
                        }
                        if (isArray)
                        {
                            ArrayDataType at =  (ArrayDataType)contextDataType;
                            // Arrays whose base type is named "uint8" are exempt from the rule
                            // that every element needs a value.
                            if (!at.ArrayBaseDataTypeRef.DataTypeName.Equals("uint8") && (c.ComposElementConstants == null || c.ComposElementConstants.Count != at.ElementCount))
                            {
                                context.reportError("Invalid constant.\nConstant <" + ConstantName + "> is used for array data type <" + contextDataType.DataTypeName + "> although it does not specify values for all array elements\n");
                                return;
                            }
                        }
                        else if (isRecord)
                        {
                            // A record needs exactly one child value per record element.
                            if (c.ComposElementConstants == null || c.ComposElementConstants.Count != ((RecordDataType)contextDataType).ElementCount)
                            {
                                context.reportError("Invalid constant.\nConstant <" + ConstantName + "> is used for record data type <" + contextDataType.DataTypeName + "> although it does not specify values for all record elements\n");
                                return;
                            }
                        }
                        else if (c.ComposElementConstants != null && c.ComposElementConstants.Count > 0)
                        {
                            context.reportError("Invalid constant.\nConstant <" + ConstantName + "> specifies child elements although it is used for the primitive data type <" + contextDataType.DataTypeName + ">\n");
                            return;
                        }

                        foreach (IGenComposElementConstant composChild in c.ComposElementConstants)
                        {
                            int index;
                            ConstantElement ce;
                            if (isRecord)
                            {
                                RecordDataType rt = (RecordDataType)contextDataType;
                                if (IsAr3 == true)
                                {
                                    // AR3 takes the position from the OrderIndex of the referenced
                                    // record element; AR4 takes it from RecordElementIndex.
                                    index = composChild.RecordElement.OrderIndex;
                                }
                                else
                                {
                                    index = composChild.RecordElementIndex;
                                }
                                // Guards the record element lookup below; an out-of-range index
                                // stops this element.
                                if (index < 0 || index >= rt.RecordElementList.Length)
                                {
                                    context.reportError("Invalid constant.\nConstant <" + ConstantName + "> specifies an order index that is larger than the number of record elements of the data type <" + contextDataType.DataTypeName + ">");
                                    return;
                                }
                                ApplicationDataType childApplicationDataType = null;
                                // The child gets an application type only if the application
                                // record also has an element at this index. Otherwise the child is
                                // built as if it had no application type.
                                if (contextApplicationDataType != null && index < contextApplicationDataType.RecordElementList.Length)
                                {
                                    childApplicationDataType = contextApplicationDataType.RecordElementList[index];
                                }
                                // Children get an empty name, so error messages raised for nested
                                // values show "<>".
                                ce = new ConstantElement(context, "", composChild, rt.RecordElementList[index].DataTypeRef, childApplicationDataType);
                            }
                            else
                            {
                                ArrayDataType at = (ArrayDataType)contextDataType;
                                // The array position comes from the child itself and is used only
                                // as the sort key.
                                index = composChild.ArrayIndex;
                                ApplicationDataType childApplicationDataType = null;
                                if (contextApplicationDataType != null)
                                {
                                    childApplicationDataType = contextApplicationDataType.ArrayBaseDataTypeRef;
                                }
                                ce = new ConstantElement(context, "", composChild, at.ArrayBaseDataTypeRef, childApplicationDataType);
                            }
                            cells.Add(index, ce);
                        }
                        // Flattens the sorted cells into index order. Example: children given at
                        // indices 2, 0 and 1 are stored in the order 0, 1, 2.
                        ElementList = new List<ConstantElement>(cells.Values).ToArray();
                        return;
                    }
                    else
                    {
                        // Handle string dataType with dynamic array size profile
                        if (contextApplicationDataType.DataTypeClass == GenDataTypeCharacteristic.DTC_APP_STRING.GetHashCode() && c.ComposElementConstants.Count > 0)
                        {
                            // A string with child values is laid out as [element count, data
                            // array]. The data array is built as a one-dimensional dynamic array
                            // with no application type.
                            RecordDataType rt = contextDataType as RecordDataType;
                            if (rt == null)
                            {
                                context.reportError("Invalid data mapping.\nCannot create constant <" + ConstantName + "> for string data type <" + contextApplicationDataType.DataTypeName + "> \n");
                                return;
                            }
                            // The second record element is taken to be the data array.
                            ArrayDataType at = rt.RecordElementList[1].DataTypeRef as ArrayDataType;
                            ElementList = new ConstantElement[2];
                            // The size entry holds the child count as decimal text.
                            ElementList[0] = new ConstantElement(c.ComposElementConstants.Count.ToString());
                            ElementList[1] = new ConstantElement(null);
                            ElementList[1].ElementList = createDynamicArrayElementList(context, c.ComposElementConstants, at.ArrayBaseDataTypeRef, null, 1);
                            return;
                        }
                        // Support with empty string as init value
                        else if (contextApplicationDataType.DataTypeClass == GenDataTypeCharacteristic.DTC_APP_STRING.GetHashCode())
                        {
                            // A string whose init value is text is encoded to bytes, and those
                            // bytes become the data array.
                            RecordDataType rt = contextDataType as RecordDataType;
                            if (rt == null)
                            {
                                context.reportError("Invalid data mapping.\nCannot create constant <" + ConstantName + "> for string data type <" + contextApplicationDataType.DataTypeName + "> \n");
                                return;
                            }
                            ArrayDataType at = rt.RecordElementList[1].DataTypeRef as ArrayDataType;
                            byte[] bytes;
                            // see affecting logic in AUTOSARCodeGenerator/common/rtegen_string.ca
                            if (contextApplicationDataType.BaseTypeEncoding == GenBaseTypeEncoding.GEN_BASE_TYPE_ENCODING_UTF8.GetHashCode())
                            {
                                bytes = Encoding.UTF8.GetBytes(c.Value);
                            } 
                            else if (contextApplicationDataType.BaseTypeEncoding == GenBaseTypeEncoding.GEN_BASE_TYPE_ENCODING_UTF16BE.GetHashCode())
                            {
                                bytes = Encoding.BigEndianUnicode.GetBytes(c.Value);
                            }
                            // the following sequence does use a better encoding than ASCII (see also VEZPROG-603,VEZPROG-620)
                            else if (contextApplicationDataType.BaseTypeEncoding == GenBaseTypeEncoding.GEN_BASE_TYPE_ENCODING_ASCII.GetHashCode())
                            {
                                // Code pages are passed by number to Encoding.GetEncoding.
                                bytes = Encoding.GetEncoding(1252).GetBytes(c.Value);
                            }
                            else if (contextApplicationDataType.BaseTypeEncoding == GenBaseTypeEncoding.GEN_BASE_TYPE_ENCODING_ISO_8859_15.GetHashCode())
                            {
                                bytes = Encoding.GetEncoding(28605).GetBytes(c.Value);
                            }
                            else if (contextApplicationDataType.BaseTypeEncoding == GenBaseTypeEncoding.GEN_BASE_TYPE_ENCODING_ISO_8859_2.GetHashCode())
                            {
                                bytes = Encoding.GetEncoding(28592).GetBytes(c.Value);
                            }
                            else if (contextApplicationDataType.BaseTypeEncoding == GenBaseTypeEncoding.GEN_BASE_TYPE_ENCODING_UTF16LE.GetHashCode())
                            {
                                bytes = Encoding.Unicode.GetBytes(c.Value);
                            }
                            else
                            {
                                // An unknown encoding is reported, but a value is still produced,
                                // using ASCII.
                                context.reportError("Unsupported base type encoding.\nUnsupported base type encoding for string datatype " + contextApplicationDataType.DataTypeName);
                                bytes = Encoding.ASCII.GetBytes(c.Value);
                            }
                            // A value is rejected if its byte count exceeds the element count of
                            // the data array.
                            if (bytes.Length > at.ElementCount)
                            {
                                context.reportError("Invalid init value.\nThe init value " + c.ShortName + " of string data type " + contextApplicationDataType.DataTypeName + " needs " + bytes.Length + " bytes, but " + at.DataTypeName + " holds " + at.ElementCount + ".\n");
                                return;
                            }
                            // Example: capacity 8 with "Hello" in UTF-8 gives a size entry of "5"
                            // and data entries 72,101,108,108,111,0,0,0.
                            ElementList = new ConstantElement[2];
                            ElementList[0] = new ConstantElement(bytes.Length.ToString());
                            ElementList[1] = new ConstantElement(null);
                            // The byte array is padded with "0" up to the array's capacity. A
                            // string longer than the capacity is reported above.
                            ElementList[1].ElementList = new ConstantElement[at.ElementCount];
                            int i = 0;
                            for (; i < bytes.Length; i++)
                            {
                                ElementList[1].ElementList[i] = new ConstantElement(bytes[i].ToString());
                            }
                            for (; i < at.ElementCount; i++)
                            {
                                ElementList[1].ElementList[i] = new ConstantElement("0");
                            }
                            // Cleared so that the value is carried only by the [size, data]
                            // children, not also by the converted scalar set earlier.
                            ConstantValue = null;
                            return;
                        }



                        // Every other dynamic array must map to a record that holds its size
                        // information and its data.
                        RecordDataType rt1 = contextDataType as RecordDataType;
                        if (rt1 == null)
                        {
                            context.reportError("Invalid data mapping.\nCannot create constant <" + ConstantName+ "> for array data type <" + contextApplicationDataType.DataTypeName + "> \n");
                            return;
                        }
                        

                        // These three lookups read what SetUsed cached for this implementation
                        // type name. They fail if SetUsed has not handled this mapping.
                        DataType contextImplementationDataType = contextApplicationDataType.getDynamicArrayImplementationBaseType(contextDataType);
                        ApplicationDataType contextUnresolvedApplicationDataType = contextApplicationDataType.getDynamicArrayApplicationBaseType();
                        int dimensions = contextApplicationDataType.getDynamicArrayDimensions(contextDataType);
                        // CLinear and Flexible produce the same layout: the count of top-level
                        // child values, then the data built by createDynamicArrayElementList.
                        if (DynamicArraySizeProfile == GenDynArraySizeProfile.GenDynArraySizeProfile_CLinear.GetHashCode())
                        {
                            ElementList = new ConstantElement[2];
                            ElementList[0] = new ConstantElement(c.ComposElementConstants.Count.ToString());
                            ElementList[1] = new ConstantElement(null);
                            ElementList[1].ElementList = createDynamicArrayElementList(context, c.ComposElementConstants, contextImplementationDataType, contextUnresolvedApplicationDataType, dimensions);
                            return;
                        }
                        else if (DynamicArraySizeProfile == GenDynArraySizeProfile.GenDynArraySizeProfile_Flexible.GetHashCode())
                        {
                            ElementList = new ConstantElement[2];
                            ElementList[0] = new ConstantElement(c.ComposElementConstants.Count.ToString());
                            ElementList[1] = new ConstantElement(null);
                            ElementList[1].ElementList = createDynamicArrayElementList(context, c.ComposElementConstants, contextImplementationDataType, contextUnresolvedApplicationDataType, dimensions);
                            return;
                        }
                        else if (DynamicArraySizeProfile == GenDynArraySizeProfile.GenDynArraySizeProfile_CNonLinear.GetHashCode())
                        {
                            // CNonLinear stores a per-dimension size list instead of a single
                            // count, built into an array with one slot per dimension.
                            ElementList = new ConstantElement[2];
                            ElementList[0] = new ConstantElement(null);
                            ElementList[0].ElementList = createDynamicArraySizeList(new ConstantElement[dimensions], c.ComposElementConstants, dimensions);
                            ElementList[1] = new ConstantElement(null);
                            ElementList[1].ElementList = createDynamicArrayElementList(context, c.ComposElementConstants, contextImplementationDataType, contextUnresolvedApplicationDataType, dimensions);
                            return;
                        }
                        else if (DynamicArraySizeProfile == GenDynArraySizeProfile.GenDynArraySizeProfile_Rectangular.GetHashCode())
                        {
                            // Rectangular keeps the single top-level count but builds its data
                            // with createFullyFlexibleDynamicArrayElementList. A profile that
                            // matches none of these branches leaves ElementList unset.
                            ElementList = new ConstantElement[2];
                            ElementList[0] = new ConstantElement(c.ComposElementConstants.Count.ToString());
                            ElementList[1] = new ConstantElement(null);
                            ElementList[1].ElementList = createFullyFlexibleDynamicArrayElementList(context, c.ComposElementConstants, contextImplementationDataType, contextUnresolvedApplicationDataType, dimensions);
                            return;
                        }
                    }
                }
            }
        }


        private partial class ApplicationDataType
        {
            public string DataTypeName;
            /// <summary>
            /// Numeric value of the GenDataTypeCharacteristic, compared through GetHashCode.
            /// </summary>
            public int DataTypeClass;
            public bool UseScaling;
            public int BaseTypeEncoding;
            /// <summary>
            /// DynamicArraySizeProfile and SizeSemantic hold numeric enum values and together
            /// choose the static or dynamic layout in SetUsed and in ConstantElement.
            /// </summary>
            public int DynamicArraySizeProfile;
            public int SizeSemantic;
            public bool LowerLimitSpecified;
            public string LowerLimit;
            public bool UpperLimitSpecified;
            public string UpperLimit;
            public string Unit;
            public double Factor;
            public double Offset;
            public bool UseScalingLimit;
            public string ScalingLowerLimit;
            public string ScalingUpperLimit;
            /// <summary>
            /// A non-null list marks a record. SetUsed checks EnumerationRangeList first, then this
            /// list, then ArrayBaseDataTypeRef.
            /// </summary>
            public ApplicationDataType[] RecordElementList;
            public ApplicationDataType ArrayBaseDataTypeRef;
            public bool UseInvalidValue;
            public string InvalidValue;

            /// <summary>
            /// A non-null list marks an enumeration. SetUsed copies its literals into the mapped
            /// primitive type.
            /// </summary>
            public List<EnumerationElement> EnumerationRangeList;

            /// <summary>
            /// Maps a component type name to the implementation type used for it. The first mapping
            /// recorded for each component is kept.
            /// </summary>
            public SortedDictionary<string, DataType> ApplicationToImplementationMappingTable;
            /// <summary>
            /// Caches dynamic-array size info per implementation type name, so that each mapping is
            /// computed only once.
            /// </summary>
            private SortedDictionary<string, DynamicArraySizeInfo> ImplementationDynamicArraySizeInfos;
            /// <summary>
            /// The innermost element type reached after skipping the dynamic dimensions. It is
            /// computed only from this type, so every mapping stores the same value.
            /// </summary>
            private ApplicationDataType DynamicArrayBaseType;
            /// <summary>
            /// Returns true only for the six application characteristics DTC_APP_BOOLEAN,
            /// ENUMERATION, NUMERICAL, STRING, ARRAY and RECORD.
            /// </summary>
            public static bool isApplicationDataType(Interop.DVGenAPILib.IGenDataType dt)
            {
                switch (dt.DataTypeCharacteristic)
                {
                    case GenDataTypeCharacteristic.DTC_APP_BOOLEAN: return true;
                    case GenDataTypeCharacteristic.DTC_APP_ENUMERATION: return true;
                    case GenDataTypeCharacteristic.DTC_APP_NUMERICAL: return true;
                    case GenDataTypeCharacteristic.DTC_APP_STRING: return true;
                    case GenDataTypeCharacteristic.DTC_APP_ARRAY: return true;
                    case GenDataTypeCharacteristic.DTC_APP_RECORD: return true;
                    default: return false;
                }
            }

            /// <summary>
            /// Indexes the cache without checking, so this fails unless SetUsed has already run the
            /// dynamic branch for this implementation type.
            /// </summary>
            public DataType getDynamicArrayImplementationBaseType(DataType contextDataType)
            {
                return ImplementationDynamicArraySizeInfos[contextDataType.DataTypeName].BaseDataTypeRef;
            }

            public int getDynamicArrayDimensions(DataType contextDataType)
            {
                return ImplementationDynamicArraySizeInfos[contextDataType.DataTypeName].dimensions;
            }

            /// <summary>
            /// Stays null until SetUsed has handled a dynamic mapping.
            /// </summary>
            public ApplicationDataType getDynamicArrayApplicationBaseType()
            {
                return DynamicArrayBaseType;
            }

            /// <summary>
            /// Marks this application type as used by a component with the implementation type dt,
            /// then walks the matching structure. Enumeration literals go into dt, record elements
            /// recurse pairwise, and array types recurse into their base type while the
            /// dynamic-array size info is cached.
            /// </summary>
            public void SetUsed(SerializationContext context, string ComponentTypeName, DataType dt)
            {
                if (ApplicationToImplementationMappingTable == null)
                {
                    ApplicationToImplementationMappingTable = new SortedDictionary<string, DataType>();
                }
                // A later call for the same component does not replace the stored type, but the
                // recursion below still uses the dt given in this call.
                if (!ApplicationToImplementationMappingTable.ContainsKey(ComponentTypeName))
                {
                    ApplicationToImplementationMappingTable[ComponentTypeName] = dt;
                }

                if (EnumerationRangeList != null)
                {
                    // The cast requires an enumeration application type to be mapped to a
                    // primitive type; any other mapping throws. Each call adds copies produced by
                    // unusedClone under the component name.
                    PrimitiveDataType pt = (PrimitiveDataType)dt;
                    foreach (EnumerationElement el in EnumerationRangeList)
                    {
                        pt.addEnumerationLiteral(ComponentTypeName, el.unusedClone());
                    }
                }
                else if (RecordElementList != null)
                {
                    RecordDataType rt = dt as RecordDataType;
                    if (rt == null)
                    {
                        // The mismatch is only reported; because rt is null, the loop below then
                        // does nothing.
                        context.reportError("Invalid data type mapping.\nRecord ApplicationDataType " + DataTypeName + " is not mapped to a record implementation type\n");
                    }
                    else if (rt.RecordElementList.Length != RecordElementList.Length)
                    {
                        context.reportError("Invalid data type mapping.\nRecord ApplicationDataType " + DataTypeName + " is mapped to a record with a different number of elements\n");
                    }
                    // Bounded by both lengths, so when the element counts differ the shared
                    // leading elements are still marked after the error.
                    for (int i = 0; rt != null && i < RecordElementList.Length && i < rt.RecordElementList.Length; i++)
                    {
                        RecordElementList[i].SetUsed(context, ComponentTypeName, rt.RecordElementList[i].DataTypeRef);
                    }
                }
                else if (ArrayBaseDataTypeRef != null || DataTypeClass == GenDataTypeCharacteristic.DTC_APP_STRING.GetHashCode())
                {
                    ApplicationDataType arrayBaseDataTypeRef = null;
                    DataType arrayImplementationBaseDataTypeRef = null;
                    // Static semantics or the Off profile require an array implementation type;
                    // its base type is paired with the application base type.
                    if (SizeSemantic == GenSizeSemantic.GEN_SIZE_SEMANTIC_STATIC.GetHashCode() || DynamicArraySizeProfile == GenDynArraySizeProfile.GenDynArraySizeProfile_Off.GetHashCode())
                    {
                        ArrayDataType at = dt as ArrayDataType;
                        if (at == null)
                        {
                            if (DataTypeClass == GenDataTypeCharacteristic.DTC_APP_STRING.GetHashCode())
                            {
                                context.reportError("Invalid data type mapping.\nString ApplicationDataType " + DataTypeName + " is not mapped to an array implementation type\n");
                            }
                            else
                            {
                                context.reportError("Invalid data type mapping.\nArray ApplicationDataType " + DataTypeName + " is not mapped to an array implementation type\n");
                            }
                            arrayBaseDataTypeRef = null;
                        }
                        else
                        {
                            arrayImplementationBaseDataTypeRef = at.ArrayBaseDataTypeRef;
                            if (ArrayBaseDataTypeRef != null)
                            {
                                arrayBaseDataTypeRef = ArrayBaseDataTypeRef;
                            }
                        }
                    }
                    else if (SizeSemantic == GenSizeSemantic.GEN_SIZE_SEMANTIC_DYNAMIC.GetHashCode() || DynamicArraySizeProfile != GenDynArraySizeProfile.GenDynArraySizeProfile_Off.GetHashCode())
                    {
                        // Otherwise the dynamic layout requires a record implementation type
                        // carrying the size and data.
                        RecordDataType rt = dt as RecordDataType;
                        if (rt == null)
                        {
                            if (DataTypeClass == GenDataTypeCharacteristic.DTC_APP_STRING.GetHashCode())
                            {
                                context.reportError("Invalid data type mapping.\nString ApplicationDataType " + DataTypeName + " with DynamicArraySize profile is not mapped to a record implementation type\n");
                            }
                            else
                            {
                                context.reportError("Invalid data type mapping.\nArray ApplicationDataType " + DataTypeName + " with DynamicArraySize profile is not mapped to a record implementation type\n");
                            }
                        }
                        else
                        {
                            if (ImplementationDynamicArraySizeInfos == null)
                            {
                                ImplementationDynamicArraySizeInfos = new SortedDictionary<string, DynamicArraySizeInfo>();
                            }
                            DynamicArraySizeInfo implementationDynamicArraySizeInfo;
                            if (ImplementationDynamicArraySizeInfos.ContainsKey(dt.DataTypeName))
                            {
                                implementationDynamicArraySizeInfo = ImplementationDynamicArraySizeInfos[dt.DataTypeName];
                            }
                            
                            else
                            {
                                int dimensions = 0;
                                ApplicationDataType bt = this;
                                // String is a special case in terms of dimensions
                                if (DataTypeClass == GenDataTypeCharacteristic.DTC_APP_STRING.GetHashCode())
                                {
                                    // A string always counts as one dynamic dimension.
                                    dimensions = 1;
                                } 
                                else
                                {
                                    // Counts nested dynamic levels. Example: a dynamic array of a
                                    // dynamic array of a static array goes through two steps,
                                    // giving dimensions 2 with the static array as its base.
                                    while (bt.ArrayBaseDataTypeRef != null && bt.SizeSemantic == GenSizeSemantic.GEN_SIZE_SEMANTIC_DYNAMIC.GetHashCode())
                                    {
                                        bt = bt.ArrayBaseDataTypeRef;
                                        dimensions++;
                                    }
                                }
                                DynamicArrayBaseType = bt;
                                // Asks the record implementation type for the size layout of this
                                // profile and dimension count; its BaseDataTypeRef becomes the
                                // implementation element type.
                                implementationDynamicArraySizeInfo = rt.getDynamicArraySizeProfile(context, DynamicArraySizeProfile, dimensions);
                                ImplementationDynamicArraySizeInfos[dt.DataTypeName] = implementationDynamicArraySizeInfo;
                            }
                            arrayBaseDataTypeRef = DynamicArrayBaseType;
                            arrayImplementationBaseDataTypeRef = implementationDynamicArraySizeInfo.BaseDataTypeRef;
                        }
                    }
                    // Strings stop here. Other arrays mark their base application type with the
                    // implementation base type found above, provided both were resolved.
                    if (arrayBaseDataTypeRef != null && DataTypeClass != GenDataTypeCharacteristic.DTC_APP_STRING.GetHashCode())
                    {
                        arrayBaseDataTypeRef.SetUsed(context, ComponentTypeName, arrayImplementationBaseDataTypeRef);
                    }
                }
            }
        }
    }
}
