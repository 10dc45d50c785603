/*
 * Turns DVGen interop model objects into serializable meta data: arrays, records, unions and
 * references as DataType subclasses, plus enumeration elements, mode declaration groups, texttable
 * mappings, OS applications, tasks and generic attributes. Arrays, records and unions build their
 * member types recursively through DataType.createNestedDataType, passing themselves as parent
 * along with a position, and records and unions hold their members sorted by OrderIndex. AR4-only
 * properties are read behind the MicrosarRteGenSerializer.IsAr3 flag by casting to the AR4
 * interfaces, and interop enums are stored as integer codes obtained from GetHashCode. Mode
 * groups, OS applications and tasks are cached by ShortName in the SerializationContext, so the
 * first object seen with a name fixes its data and later calls reuse it. Model problems found here
 * are reported through context.reportError rather than thrown by this code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interop.DVGenAPILib;
using Interop.DVGenAPILibAR4;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Vector.Velrono.MicrosarRteGenSerializer
{
    public partial class MicrosarRteGenSerializer:IMicrosarRteGenSerializer
    {

        internal partial class EnumerationElement
        {
             /// <summary>
             /// Create a serialization meta data structure for a given EnumerationElement
             /// </summary>
             /// <param name="NamePrefix">Prefix for this EnumerationElement C99 code constant name, i.e. the ShortName of the owning data type</param>
             /// <param name="EnumerationElement">EnumerationElement to be analyzed</param>
            public EnumerationElement(string NamePrefix, Interop.DVGenAPILib.IGenEnumerationElement EnumerationElement,bool applicationElement=false)
            {
                // Copies the interop element's values; Name joins the prefix and the element's
                // ShortName with no separator, so prefix "Gear_" and ShortName "Park" give
                // "Gear_Park".
                this.Value = EnumerationElement.Value;
                this.Name  = NamePrefix + EnumerationElement.ShortName;
                this.OrderIndex = EnumerationElement.OrderIndex;
                this.UseRange   = EnumerationElement.UseRange;
                this.UpperLimit = EnumerationElement.UpperLimit;
                this.LowerLimit = EnumerationElement.LowerLimit;
                isApplicationElement = applicationElement;

                // ShortLabel and BitfieldMask are read only for AR4 models, by casting to the AR4
                // interface; under AR3 they keep their defaults.
                if (!MicrosarRteGenSerializer.IsAr3)
                {
                    this.ShortLabel = ((Interop.DVGenAPILibAR4.IGenEnumerationElement)EnumerationElement).ShortLabel;
                    this.BitfieldMask = ((Interop.DVGenAPILibAR4.IGenEnumerationElement)EnumerationElement).BitfieldMask;
                }
                
            }
            /// <summary>
            /// Parameterless and private, so only code inside the class, such as the clone method
            /// below, can build an element without an interop source.
            /// </summary>
            private EnumerationElement()
            {
                
            }

            public EnumerationElement  unusedClone( )
            {
                // Copies field by field onto an instance made by the private constructor, so no
                // interop element is needed and IsAr3 is not consulted.
                MicrosarRteGenSerializer.EnumerationElement enumClone = new MicrosarRteGenSerializer.EnumerationElement();
                enumClone.Value = this.Value;
                enumClone.Name  = this.Name ;
                enumClone.OrderIndex = this.OrderIndex;
                enumClone.UseRange = this.UseRange;
                enumClone.LowerLimit = this.LowerLimit;
                enumClone.UpperLimit = this.UpperLimit;
                enumClone.isApplicationElement = this.isApplicationElement;
                return enumClone;
            }
        }

        // Meta data compiled for GenDataTypeCharacteristic.GenDataTypeCharacteristic_Array
        private class ArrayDataType : DataType
        {


            /// <summary>
            /// Declare and the initialize datastore for the meta data structure for array data type.
            /// </summary>
            public int ElementCount;
            /// <summary>
            /// Element type of the array, built as a nested type with this array as parent and
            /// position 0; for a multidimensional array it is itself an ArrayDataType, which the
            /// dynamic array walk in RecordDataType relies on.
            /// </summary>
            public DataType ArrayBaseDataTypeRef;
            /// <summary>
            /// AR4 only; holds the integer code of the interop size semantic enum, obtained through
            /// GetHashCode, and stays 0 under AR3.
            /// </summary>
            public int SizeSemantic;

            public ArrayDataType(SerializationContext context, ComponentType ct, Interop.DVGenAPILib.IGenComponentType componentType, Interop.DVGenAPILib.IGenDataType dt, string DataTypeName)
                : base(dt,DataTypeName)
            {
                // The direct cast throws InvalidCastException if dt is not an array type, so this
                // class must only be chosen for array data types.
                Interop.DVGenAPILib.IGenDataTypeArray arrayDT = (Interop.DVGenAPILib.IGenDataTypeArray)dt;
                this.ElementCount = arrayDT.NumElements;
                this.ArrayBaseDataTypeRef = DataType.createNestedDataType(context,ct, componentType, arrayDT.DataType, this, 0);
                if (!MicrosarRteGenSerializer.IsAr3)
                {
                    this.SizeSemantic = arrayDT.SizeSemantic.GetHashCode();
                }
            }
        }

        // wrapper class for a record element
        private class RecordElement
        {
            /// <summary>
            /// Name and type of one record member; the constructor fills only ElementName, and the
            /// owning RecordDataType sets DataTypeRef right after construction, so DataTypeRef is
            /// null until then.
            /// </summary>
            public String ElementName;
            public DataType DataTypeRef;
            public RecordElement(SerializationContext context, Interop.DVGenAPILib.IGenComponentType componentType, Interop.DVGenAPILib.IGenRecordElement re)
            {
                this.ElementName = re.ShortName;
            }
        }
        // wrapper class for a union element
        private class UnionElement
        {
            /// <summary>
            /// Same shape as RecordElement for union members: DataTypeRef is assigned by
            /// UnionDataType after the constructor returns.
            /// </summary>
            public String ElementName;
            public DataType DataTypeRef;
            public UnionElement(SerializationContext context, Interop.DVGenAPILib.IGenComponentType componentType, Interop.DVGenAPILibAR4.IGenUnionElement ue)
            {
                this.ElementName = ue.ShortName;
            }
        }

        /// <summary>
        /// Dynamic array size properties structured to be deserialized by the BPF renderer
        /// </summary>
        private class DynamicArraySizeInfo
        {
            /// <summary>
            /// Result of the dynamic array walk: the profile code, the number of dimensions found
            /// and the innermost element type; dimensions is 0 and BaseDataTypeRef null when
            /// validation stopped early.
            /// </summary>
            public int DynamicArraySizeProfile;
            public int dimensions;
            public DataType BaseDataTypeRef;

            public DynamicArraySizeInfo(int profile, int dim, DataType dt)
            {
                this.DynamicArraySizeProfile = profile;
                this.dimensions = dim;
                this.BaseDataTypeRef = dt;
            }
        }

        /// <summary>
        /// Declare and the initialize datastore for the meta data structure for record data type.
        /// </summary>

        private class RecordDataType : DataType
        {

            /// <summary>
            /// Members are sorted by OrderIndex, so indexes 0 and 1 are the first two in model
            /// order; the dynamic array checks read the size indicator from index 0 and the payload
            /// array from index 1.
            /// </summary>
            public int ElementCount;
            public RecordElement[] RecordElementList;
            /// <summary>
            /// AR4 profile code from GetHashCode; under AR3 it stays at the int default.
            /// </summary>
            public int DynamicArraySizeProfile;

            /// <summary>
            /// retrieve base information for dynamic array profiles
            /// </summary>
            /// <param name="context">The current meta data collection</param>
            /// <param name="profile">The configured dynamic array size profile</param>
            /// <param name="maxdim">The number of dimensions expected by a mapped application data type, -1 if none</param>
            /// <returns>Dimensions and base data type of the dynamic array</returns>
            public DynamicArraySizeInfo getDynamicArraySizeProfile(SerializationContext context,int profile,int maxdim=-1)
            {
                // Each check reports through the context and does not return early; the method
                // still returns an info object with whatever dimensions and base type were
                // reached, so callers get a result even for a non-compliant type.
                int dimensions = 0;
                DataType baseType = null;
                if (this.ElementCount != 2)
                {
                    context.reportError("Non-compliant implementation data type.\nDynamicArraySizeProfile configured for record datatype "
                        + this.DataTypeName + " that does not have exactly 2 elements\n");
                }
                else
                {

                    // The three profiles whose size indicator is a single value need a primitive
                    // first element; a failure jumps to ARDone, leaving dimensions at 0 and
                    // baseType null.
                    if (profile == Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_Flexible.GetHashCode() ||
                        profile == Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_CLinear.GetHashCode() ||
                        profile == Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_Rectangular.GetHashCode())
                    {
                        if (this.RecordElementList[0].DataTypeRef.DataTypeClass != Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicPrimitive.GetHashCode())
                        {
                            context.reportError("Non-compliant implementation data type.\nNon-Rectangular DynamicArraySizeProfile configured for record datatype "
                                + this.DataTypeName + " that does not have an integer size indicator as first element\n");
                            goto ARDone;
                        }
                    }

                    // CNonLinear instead needs an array of primitives as first element, one size
                    // per dimension; the cast to ArrayDataType runs only after the class check
                    // passes, thanks to short-circuit evaluation.
                    if (profile == Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_CNonLinear.GetHashCode())
                    {
                        if (this.RecordElementList[0].DataTypeRef.DataTypeClass != Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicArray.GetHashCode() ||
                            ((ArrayDataType)this.RecordElementList[0].DataTypeRef).ArrayBaseDataTypeRef.DataTypeClass != Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicPrimitive.GetHashCode())
                        {
                            context.reportError("Non-compliant implementation data type.\nRectangular DynamicArraySizeProfile configured for record datatype "
                                + this.DataTypeName + " that does not use an array of integer size indicators as first element\n");
                            goto ARDone;
                        }
                    }


                    // Every profile needs an array as second element, which holds the payload.
                    if (!(this.RecordElementList[1].DataTypeRef is ArrayDataType))
                    {
                        context.reportError("Non-compliant implementation data type.\nDynamicArraySize configured for record datatype "
                            + this.DataTypeName + " that does not use an array as second element\n");
                    }
                    else if (profile != Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_CLinear.GetHashCode() &&
                        profile !=Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_Rectangular.GetHashCode() &&
                        !( ((ArrayDataType)this.RecordElementList[1].DataTypeRef).ArrayBaseDataTypeRef is ArrayDataType))
                    {
                        // Reached for profiles other than CLinear and Rectangular when the payload
                        // array's element type is not an array, so Flexible and CNonLinear need at
                        // least two nested array levels.
                        context.reportError("Non-compliant implementation data type.\nNon-Linear and Not Fully Flexible DnamicArraySize configured for record datatype "
                            + this.DataTypeName + " that does not use a multidimensional array as second element\n");
                    }
                    else
                        if (profile == Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_CLinear.GetHashCode())
                        {
                            // CLinear: one dimension, and the base type is the payload array's
                            // element type, e.g. a uint16[8] payload gives dimensions 1 and base
                            // uint16.
                            dimensions = 1;
                            baseType = ((ArrayDataType)this.RecordElementList[1].DataTypeRef).ArrayBaseDataTypeRef;
                        }
                        else
                            if (profile == Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_CNonLinear.GetHashCode())
                            {
                                // CNonLinear: dimensions equals the length of the size-indicator
                                // array, and the loop peels that many array levels off the
                                // payload; with two sizes and payload uint8[4][3] the first pass
                                // yields the inner array and the second yields uint8. If the
                                // payload has fewer levels the loop stops early, but dimensions
                                // keeps the size count.
                                dimensions = ((ArrayDataType)this.RecordElementList[0].DataTypeRef).ElementCount;
                                ArrayDataType ad = ((ArrayDataType)this.RecordElementList[1].DataTypeRef);

                                for (int i = 0; i < dimensions && ad != null && ad.ArrayBaseDataTypeRef != null; i++)
                                {
                                    baseType = ad.ArrayBaseDataTypeRef;
                                    ad = baseType as ArrayDataType;
                                }
                            }
                            else
                                if (profile == Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_Flexible.GetHashCode())
                                {
                                    // Flexible: peels array levels until the element type is no
                                    // longer an array, counting each level; with maxdim -1 the
                                    // dimensions != maxdim test never stops the loop, while a
                                    // positive maxdim stops it at that depth.
                                    ArrayDataType ad = ((ArrayDataType)this.RecordElementList[1].DataTypeRef);
                                    while (ad != null && ad.ArrayBaseDataTypeRef != null && dimensions != maxdim)
                                    {
                                        dimensions++;
                                        baseType = ad.ArrayBaseDataTypeRef;
                                        ad = baseType as ArrayDataType;
                                    }
                                }
                                else
                                    if (profile == Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_Rectangular.GetHashCode())
                                    {
                                        // Rectangular: each level is a record of a primitive size
                                        // and an array whose element type is the next record; the
                                        // loop counts levels until the element type is no longer
                                        // such a record or maxdim is reached, e.g. record {len,
                                        // arr of record {len, arr of uint16}} gives 2 dimensions
                                        // and base uint16.
                                        RecordDataType rd = this;
                                        while (dimensions != maxdim && rd != null && rd.ElementCount == 2 &&
                                                rd.RecordElementList[0].DataTypeRef.DataTypeClass == Interop.DVGenAPILib.GenDataTypeCharacteristic.GenDataTypeCharacteristicPrimitive.GetHashCode()
                                            && rd.RecordElementList[1].DataTypeRef is ArrayDataType
                                            )
                                        {
                                            dimensions++;
                                            baseType = ((ArrayDataType)rd.RecordElementList[1].DataTypeRef).ArrayBaseDataTypeRef;
                                            rd = baseType as RecordDataType;
                                        }

                                    }
                                    else
                                    {
                                        // Any other profile code lands here with dimensions 0 and
                                        // a null base type.
                                        context.reportError("Unsupported DynamicArraySize profile.\nUnsupported DynamicArraySize profile configured for record datatype " + this.DataTypeName);
                                    }
                // Target of the early exits above; the empty statement is needed because a label
                // must precede a statement.
                ARDone:
                    ;
                }
                // Only checked when a caller passes the dimension count of a mapped application
                // type; the default -1 skips it.
                if ((maxdim != -1) && (dimensions != maxdim))
                {
                    context.reportError("Invalid data type mapping.\nDynamicArraySize configured for record datatype "
                            + this.DataTypeName + " that describes " + dimensions + " dimensions while a mapped application datatype describes " + maxdim + " dimensions\n");

                }

                // Also fires after any earlier error that stopped the walk, so one non-compliant
                // type can produce two reports.
                if (baseType == null)
                {
                    context.reportError("Non-compliant implementation data type.\nDynamicArraySize configured for record datatype "
                        + this.DataTypeName + " but base type could not be resolved\n");
                }
                return new DynamicArraySizeInfo(profile, dimensions, baseType);
            }


            public RecordDataType(SerializationContext context, ComponentType ct, Interop.DVGenAPILib.IGenComponentType componentType, Interop.DVGenAPILib.IGenDataType dt, string DataTypeName)
                : base(dt, DataTypeName)
            {
                // this list is used to sort the record elements
                Interop.DVGenAPILib.IGenDataTypeRecord recordDT = (Interop.DVGenAPILib.IGenDataTypeRecord)dt;
                // SortedList orders members by OrderIndex whatever order the interop collection
                // yields; a duplicate OrderIndex makes Add throw ArgumentException.
                SortedList<int, RecordElement> m_tmpRecordElementList = new SortedList<int, RecordElement>();
                foreach (Interop.DVGenAPILib.IGenRecordElement re in recordDT.RecordElements)
                {


                    RecordElement e = new RecordElement(context,componentType, re);
                    // Each member's type is created as a nested type with this record as parent
                    // and the member's OrderIndex as position.
                    e.DataTypeRef = DataType.createNestedDataType(context,ct, componentType, re.DataType, this, re.OrderIndex);
                    m_tmpRecordElementList.Add(re.OrderIndex, e);
                }


                // The SortedList values come out in key order, which gives the array in model
                // order.
                this.RecordElementList = new List<RecordElement>(m_tmpRecordElementList.Values).ToArray();
                this.ElementCount = this.RecordElementList.Length;
                if (!MicrosarRteGenSerializer.IsAr3)
                {
                    this.DynamicArraySizeProfile = ((Interop.DVGenAPILibAR4.IGenDataTypeRecord)recordDT).DynamicArraySizeProfile.GetHashCode();
                }
                
                // When a dynamic array profile is set, the walk runs only for the errors it
                // reports: its returned info is dropped and no maxdim is passed, so the dimension
                // comparison is skipped.
                if (this.DynamicArraySizeProfile != Interop.DVGenAPILibAR4.GenDynArraySizeProfile.GenDynArraySizeProfile_Off.GetHashCode() )
                {
                    this.getDynamicArraySizeProfile(context, this.DynamicArraySizeProfile);
                }

            }
        }

        // Meta data compiled for GenDataTypeCharacteristic.GenDataTypeCharacteristic_Union
        private class UnionDataType : DataType
        {
            /// <summary>
            /// Element count and members of a union, built like a record's members but without any
            /// dynamic array handling.
            /// </summary>
            public int ElementCount;
            public UnionElement[] UnionElementList;


            public UnionDataType(SerializationContext context, ComponentType ct, Interop.DVGenAPILib.IGenComponentType componentType, Interop.DVGenAPILib.IGenDataType dt, string DataTypeName)
                : base(dt, DataTypeName)
            {


                // this list is used to sort the union elements
                Interop.DVGenAPILibAR4.IGenDataTypeUnion unionDT = (Interop.DVGenAPILibAR4.IGenDataTypeUnion)dt;
                // The dt cast targets the AR4 union interface regardless of IsAr3; members are
                // ordered by OrderIndex, and a duplicate index throws ArgumentException from Add.
                SortedList<int, UnionElement> m_tmpUnionElementList = new SortedList<int, UnionElement>();
                foreach (Interop.DVGenAPILibAR4.IGenUnionElement re in unionDT.UnionElements)
                {
                    UnionElement e = new UnionElement(context,componentType, re);
                    // Union member types come from the AR4 interface and are cast to the AR3 data
                    // type interface that createNestedDataType takes.
                    e.DataTypeRef = DataType.createNestedDataType(context,ct, componentType, (Interop.DVGenAPILib.IGenDataType)re.DataType, this, re.OrderIndex);
                    m_tmpUnionElementList.Add(re.OrderIndex, e);
                }


                this.UnionElementList = new List<UnionElement>(m_tmpUnionElementList.Values).ToArray();
                this.ElementCount = this.UnionElementList.Length;
            }
        }

        // Meta data compiled for GenDataTypeCharacteristic.GenDataTypeCharacteristic_Reference
        private class DataReferenceType : DataType
        {
            /// <summary>
            /// C declaration text of the pointer type, assembled from const policies, qualifiers
            /// and the target's ShortName; it stays null if the cast yields null.
            /// </summary>
            public string BaseType;
            /// <summary>
            /// Meta data of the pointed-to type; left null for void references.
            /// </summary>
            public DataType TargetDataTypeRef;
            public DataReferenceType(SerializationContext context, ComponentType ct, Interop.DVGenAPILib.IGenComponentType componentType, Interop.DVGenAPILib.IGenDataType dt, string DataTypeName)
                : base(dt, DataTypeName)
            {
                string constPointer = "";
                string constData;
                string constTarget = "";
                string pointerQualifier;
                string BaseTypeData;

                Interop.DVGenAPILib.IGenDataReference4 referenceDT = (Interop.DVGenAPILib.IGenDataReference4)dt;
                if (referenceDT != null)
                {
                    // For a typed reference the target's meta data is created too; the application
                    // type output of createDataTypeRefs is not kept here.
                    if (!referenceDT.IsVoidRef)
                    {
                        BaseTypeData = referenceDT.DataType.ShortName + " *";
                        ApplicationDataType appType;
                        createDataTypeRefs(context,ct, componentType, referenceDT.DataType, out this.TargetDataTypeRef, out appType);
                        constData = referenceDT.DataType.NativeTypeQualifier;
                    }
                    else
                    {
                        // A void reference has no target type, so there is no data qualifier and
                        // no type refs.
                        constData = "";

                        BaseTypeData = "void *";
                    }

                    // ImplPolicy const makes the pointer itself const, rendered after the
                    // asterisk; TargetPolicy const makes the pointee const, rendered first.
                    if (referenceDT.ImplPolicy.GetHashCode() == Interop.DVGenAPILib.GenImplPolicy.GenImplPolicy_Const.GetHashCode())
                    {
                        constPointer = " const";
                    }
                    if (referenceDT.TargetPolicy.GetHashCode() == Interop.DVGenAPILib.GenImplPolicy.GenImplPolicy_Const.GetHashCode())
                    {
                        constTarget = "const ";
                    }


                    pointerQualifier = referenceDT.NativeTypeQualifier;

                    // Spaces are added only around non-empty qualifiers, so the parts join with
                    // single spaces: const target, target ShortName uint8, no qualifiers and a
                    // const pointer give "const uint8 * const", while a void reference with no
                    // policies gives "void *".
                    if (constData != "")
                    {
                        constData = constData + " ";
                    }
                    if (pointerQualifier != "")
                    {
                        pointerQualifier = " " + pointerQualifier;
                    }

                    this.BaseType = constTarget + constData + BaseTypeData + constPointer + pointerQualifier;


                }



            }
        }

        /// <summary>
        /// Name, description and AR4 value of one mode; Value stays null under AR3.
        /// </summary>
        private class ModeDeclaration
        {
            public String ModeName;
            public String Description;
            public String Value;
            public ModeDeclaration(Interop.DVGenAPILib.IGenModeDeclaration ModeDeclaration)
            {
                this.ModeName = ModeDeclaration.ShortName;
                this.Description = ModeDeclaration.Description;
                if (!MicrosarRteGenSerializer.IsAr3)
                {
                    this.Value = ModeDeclaration.Value;
                }
            }
        }
        /// <summary>
        /// Links a mode group to the implementation data type that one component maps it to.
        /// </summary>
        private class DataTypeMapping
        {
            public DataType DataTypeRef;

            public DataTypeMapping(DataType dt)
            {
                this.DataTypeRef = dt;
            }
        }

        /// <summary>
        /// Wrapper for Value Pairs of texttable
        /// </summary>
        private class TextTableValuePair
        {
            /// <summary>
            /// Stores both sides of a texttable pair as decimal strings from int.ToString.
            /// </summary>
            public String FirstValue;
            public String SecondValue;
            public TextTableValuePair(int first, int second)
            {
                FirstValue = first.ToString();
                SecondValue = second.ToString();
            }
        }

        /// <summary>
        /// Abstract wrapper for DataElement and mode timing mapping.
        /// </summary>
        private class DataPrototypeMapping
        {
            /// <summary>
            /// Common base with no members; the texttable mapping below derives from it.
            /// </summary>
            public DataPrototypeMapping()
            {
            }

        }


        /// <summary>
        /// Wrapper for texttable conversions on non-ServiceComponents
        /// </summary>
        private class TextTableMapping : DataPrototypeMapping
        {
            /// <summary>
            /// First and second follow the caller's point of view: with invert set, the model's
            /// second port becomes first, and masks and data types are swapped together so each
            /// mask stays with its port's type.
            /// </summary>
            public DataType DataTypeFirstRef;
            public String MaskFirst;
            public DataType DataTypeSecondRef;
            public String MaskSecond;
            public List<TextTableValuePair> ValuePairList;
            public TextTableMapping(SerializationContext context, ComponentType ct, Interop.DVGenAPILib.IGenComponentType ComponentType, Interop.DVGenAPILibAR4.IGenTexttableMapping mapping, bool invert)
            {
                if (!invert)
                {
                    MaskFirst = mapping.FirstBitfieldMask;
                    MaskSecond = mapping.SecondBitfieldMask;
                    ApplicationDataType appType;
                    // createDataTypeRefs fills the implementation type ref through the out
                    // parameter; the application type is discarded.
                    DataType.createDataTypeRefs(context,ct, ComponentType, (Interop.DVGenAPILib.IGenDataType)mapping.SignalPort_First.DataElementPrototype.DataType, out this.DataTypeFirstRef, out appType);
                    DataType.createDataTypeRefs(context,ct, ComponentType, (Interop.DVGenAPILib.IGenDataType)mapping.SignalPort_Second.DataElementPrototype.DataType, out this.DataTypeSecondRef,out appType);
                }
                else
                {
                    MaskFirst = mapping.SecondBitfieldMask;
                    MaskSecond = mapping.FirstBitfieldMask;
                    ApplicationDataType appType;
                    DataType.createDataTypeRefs(context,ct, ComponentType, (Interop.DVGenAPILib.IGenDataType)mapping.SignalPort_Second.DataElementPrototype.DataType, out this.DataTypeFirstRef, out appType);
                    DataType.createDataTypeRefs(context,ct, ComponentType, (Interop.DVGenAPILib.IGenDataType)mapping.SignalPort_First.DataElementPrototype.DataType, out this.DataTypeSecondRef, out appType);
                }

                // An identical mapping carries no value pairs, and ValuePairList then stays null.
                if (!mapping.IdenticalMapping)
                {
                    // Pairs are keyed by the first-side value, so the list comes out sorted by it.
                    SortedList<int, TextTableValuePair> m_tmp_mapping_list = new SortedList<int, TextTableValuePair>();
                    Interop.DVGenAPILibAR4.IGenItemSet nativeRes = mapping.GetTexttableValuePairs();

                    // The interop item set is indexed from 1 to Count inclusive.
                    for (int i = 1; i <= nativeRes.Count; i++)
                    {
                        Interop.DVGenAPILibAR4.IGenTexttableValuePair nativeItem = (Interop.DVGenAPILibAR4.IGenTexttableValuePair)nativeRes[i];
                        TextTableValuePair item;
                        int key;
                        // Value pairs are swapped whenever the mapping is inverted, so the key is
                        // always the value of the port that DataTypeFirstRef describes.
                        if (!invert)
                        {
                            item = new TextTableValuePair(nativeItem.FirstValue, nativeItem.SecondValue);
                            key = nativeItem.FirstValue;
                        }
                        else
                        {

                            item = new TextTableValuePair(nativeItem.SecondValue, nativeItem.FirstValue);
                            key = nativeItem.SecondValue;
                        }
                        // On a duplicate key the earlier pair is kept and the later one is only
                        // reported; e.g. pairs (1,10), (3,30), (1,11) give the list (1,10), (3,30)
                        // and one error for key 1. The report takes its text from SignalPort_First
                        // and is skipped when that port is null.
                        if (m_tmp_mapping_list.ContainsKey(key))
                        {
                            
                            if(null != mapping.SignalPort_First)
                            {
                            context.reportError("TexttableMapping with duplicated FirstValue\n" +
                                "Data element prototype <" + mapping.SignalPort_First.DataElementPrototypeName + "> of port prototype <" + mapping.SignalPort_First.PortPrototypeName +
                                "> of component <" + mapping.SignalPort_First.ComponentName + "> uses a bitfield texttable mapping with a value pair list that contains a duplicated entry <" +
                                  key + "> for the sending port prototype.\n");
                            }
                        }
                        else
                        {

                            m_tmp_mapping_list.Add(key, item);
                        }

                    }

                    ValuePairList = new List<TextTableValuePair>(m_tmp_mapping_list.Values);
                }
            }
        }


        /// <summary>
        /// Wrapper for ModeDeclarationGroup, i.e. the semantic definition of the series of modes and their initial values,
        /// the related DataType mapping and the components using the ModeDeclarationGroup.
        /// </summary>
        private class ModeGroup
        {
            /// <summary>
            /// Mode group meta data shared by all components that use the group; instances come
            /// only from createModeDeclarationGroup, which keeps one per ShortName.
            /// </summary>
            public String ModeGroupName;
            public String Description;
            public String InitialModeName;
            public String OnTransitionValue;
            public int OrderCategory;
            /// <summary>
            /// Modes keyed and sorted by ShortName; two modes with the same name make Add throw
            /// ArgumentException.
            /// </summary>
            public SortedDictionary<string, ModeDeclaration> ModeTable;
            /// <summary>
            /// For each component name, the implementation data type that component maps the group
            /// to; null until a first mapping is found, so under AR3 it stays null.
            /// </summary>
            public SortedDictionary<string, DataTypeMapping> DataTypeMappingTable;
            /// <summary>
            /// Names of components that use the group, each listed once, in order of first use.
            /// </summary>
            public List<string> IsUsedByComponentNameList;
            private ModeGroup(Interop.DVGenAPILib.IGenModeDeclarationGroup ModeGroup)
            {
                this.ModeGroupName = ModeGroup.ShortName;
                this.Description = ModeGroup.Description;
                // The initial mode's ShortName is stored, not the mode object itself.
                this.InitialModeName = ModeGroup.InitialMode.ShortName;
                if (!MicrosarRteGenSerializer.IsAr3)
                {
                    this.OnTransitionValue = ModeGroup.OnTransitionValue;
                    // Category is kept as its integer enum code via GetHashCode, like the other
                    // enum fields.
                    this.OrderCategory = ModeGroup.Category.GetHashCode();
                }
                this.ModeTable = new SortedDictionary<string, ModeDeclaration>();
                foreach (Interop.DVGenAPILib.IGenModeDeclaration mo in ModeGroup.ModeDeclarations)
                {
                    this.ModeTable.Add(mo.ShortName, new ModeDeclaration(mo));
                }





            }

            /// <summary>
            /// Registering the same component name again does nothing, so DataTypeMappingTable.Add
            /// never sees a duplicate key: entries are added only for names newly put in the list.
            /// </summary>
            private void SetUsed(SerializationContext context, ComponentType ct, Interop.DVGenAPILib.IGenComponentType ComponentType, Interop.DVGenAPILib.IGenModeDeclarationGroup ModeGroup, String ComponentTypeName)
            {
                if (this.IsUsedByComponentNameList == null)
                {
                    this.IsUsedByComponentNameList = new List<string>();
                }
                if (!this.IsUsedByComponentNameList.Contains(ComponentTypeName))
                {
                    this.IsUsedByComponentNameList.Add(ComponentTypeName);
                    if (!MicrosarRteGenSerializer.IsAr3)
                    {
                        // Asks the AR4 component which implementation data type it maps this group
                        // to; components without a mapping add no table entry.
                        Interop.DVGenAPILibAR4.IGenDataType dt = ((Interop.DVGenAPILibAR4.IGenComponentType)ComponentType).GetMDGImplDataType((Interop.DVGenAPILibAR4.IGenModeDeclarationGroup)ModeGroup);
                        if (dt != null)
                        {
                            if (this.DataTypeMappingTable == null)
                            {
                                this.DataTypeMappingTable = new SortedDictionary<string, DataTypeMapping>();
                            }
                         
                            DataType m = DataType.createDataType(context,ct, ComponentType,(Interop.DVGenAPILib.IGenDataType)dt);
                            this.DataTypeMappingTable.Add(ComponentTypeName, new DataTypeMapping(m));
                        }
                    }
                }
            }
            public static ModeGroup createModeDeclarationGroup(SerializationContext context,ComponentType ct, Interop.DVGenAPILib.IGenComponentType ComponentType, Interop.DVGenAPILib.IGenModeDeclarationGroup ModeGroup, String ComponentTypeName)
            {
                // Lookup by ShortName: the first group seen with a name supplies the modes and
                // descriptions, and later calls with the same name, even from another component,
                // reuse it and only add usage.
                ModeGroup m = null;
                String name = ModeGroup.ShortName;
                if (context.modeDeclarationGroups.ContainsKey(name))
                {
                    m = context.modeDeclarationGroups[name];
                }
                else
                {
                    m = new ModeGroup(ModeGroup);
                    context.modeDeclarationGroups[name] = m;
                }
                // Runs for both new and reused groups, so each call records its component.
                m.SetUsed(context,ct, ComponentType, ModeGroup, ComponentTypeName);
                return m;
            }

            public static SortedDictionary<string, ModeGroup> getAllModeDeclarationGroups(SerializationContext context)
            {
                // Returns the context's own dictionary, not a copy, so callers see and can change
                // the shared cache.
                return context.modeDeclarationGroups;
            }

        }

        /// <summary>
        /// Internal wrapper class for OsApplication properties
        /// </summary>
        private class OsApplication
        {
            /// <summary>
            /// OS application meta data, cached per ShortName in the context by
            /// createOsApplication; one instance is shared by every task that references the
            /// application.
            /// </summary>
            public String OsApplicationName;
            public bool IsTrusted;
            public String[] DataLayerLinkList;
            /// <summary>
            /// Starts from the interop CoreAssignment, but Task's constructor may overwrite it from
            /// a Core generic attribute, and since the instance is shared, the last such task
            /// decides the value.
            /// </summary>
            public int CoreId ;
            private OsApplication(Interop.DVGenAPILib.IGenOsApplication OsApplication)
            {
                this.OsApplicationName = OsApplication.ShortName;
                this.IsTrusted = OsApplication.IsTrusted;
                this.CoreId = OsApplication.CoreAssignment;
                this.DataLayerLinkList = MicrosarRteGenSerializer.OLEObjectMapper.createLink((Interop.DVGenAPILib.IGenItem)OsApplication);
            }


            /// <summary>
            /// Create OsApplication
            /// </summary>
            /// <param name="context">meta information base</param>
            /// <param name="OsApplication">OsApplication to be wrapped into meta data</param>
           public static OsApplication createOsApplication(SerializationContext context, Interop.DVGenAPILib.IGenOsApplication OsApplication)
            {
                    // Same caching scheme as ModeGroup and Task: return the stored instance for a
                    // known name, otherwise build and store one.
                    String name = OsApplication.ShortName;
                    OsApplication os;
                    if (context.osApplications.ContainsKey(name))
                    {
                        os = context.osApplications[name];
                    }
                    else
                    {
                        os = new OsApplication(OsApplication);
                        context.osApplications[name] = os;
                    }
                    return os;
            }
        }


        /// <summary>
        /// Internal wrapper class for Task properties
        /// </summary>
        private class Task
        {
            /// <summary>
            /// Task meta data, cached per ShortName in context.tasks; the private constructor is
            /// reached only through createTask.
            /// </summary>
            public String TaskName;
            public int MappedRunnableCount;
            /// <summary>
            /// TaskType and UserTaskType hold integer enum codes from GetHashCode.
            /// </summary>
            public int TaskType ;
            public String[] DataLayerLinkList;
            public OsApplication OsApplicationRef;
            public int Priority;
            public bool Preemptive = false;
            public int UserTaskType ;
            public int UserActivation;
            private Task(SerializationContext context,Interop.DVGenAPILib.IGenTask Task)
            {
                this.TaskName = Task.ShortName;
                this.MappedRunnableCount = Task.GetMappedRunnableCount();
                this.TaskType = Task.TaskType.GetHashCode();
                this.DataLayerLinkList = MicrosarRteGenSerializer.OLEObjectMapper.createLink((Interop.DVGenAPILib.IGenItem)Task);
                // OS application data and the Core attribute are handled only for tasks assigned
                // to an OS application.
                if (null != Task.OsApplication)
                {
                    this.OsApplicationRef = OsApplication.createOsApplication(context, Task.OsApplication);
                    // The first generic attribute named Core sets the core of the shared OS
                    // application; Int32.Parse throws FormatException if its value is not an
                    // integer.
                    List<SortedDictionary<string,string>> attrs = GenericAttributes.getGenericAttributes(Task);
                    foreach(SortedDictionary<string,string> attr in attrs)
                    {
                        if(attr["AttributeName"].CompareTo("Core") == 0)
                        {
                            OsApplicationRef.CoreId = (Int32.Parse(attr["AttributeValue"]));
                            break;
                        }
                    }
                }
                this.Priority = Task.Priority;
                // Any schedule other than preemptive leaves Preemptive false.
                if(Task.TaskSchedule == Interop.DVGenAPILib.GenTaskSchedule.GenTaskSchedule_Preemptive)
                {
                    this.Preemptive = true;
                }
                else
                {
                    this.Preemptive = false;
                }
                this.UserTaskType = Task.RTETaskType.GetHashCode();
                this.UserActivation = Task.Activation;
            }
            /// <summary>
            /// The first task seen with a name is kept, and later calls with that name return it
            /// unchanged, so the constructor, including the Core override, runs once per name.
            /// </summary>
            public static Task createTask(SerializationContext context,Interop.DVGenAPILib.IGenTask Task)
            {
                String name = Task.ShortName;
                Task task = null;
                if (context.tasks.ContainsKey(name))
                {
                    task = context.tasks[name];
                }
                else
                {
                    task = new Task(context,Task);
                    context.tasks[name] = task;
                }
                return task;
            }
        }


        /// <summary>
        /// Internal helper class for reading generic attributes
        /// </summary>
        private class GenericAttributes
        {

            /// <summary>
            /// Builds a list of name/value dictionaries, each with keys AttributeName and
            /// AttributeValue: first every attribute set on obj that has a definition, then
            /// defaults for definitions of obj's type that were not set.
            /// </summary>
            public static List<SortedDictionary<string, string>> getGenericAttributes(Interop.DVGenAPILib.IGenItem obj)
            {
                List<SortedDictionary<string, string> > rval = new List<SortedDictionary<string, string>>();
                // Names already emitted, so the second pass adds no default for an attribute set
                // in the first pass, nor a second default for two definitions with the same name.
                SortedDictionary<string, bool> foundDefinitions = new SortedDictionary<string, bool>();
                foreach( Interop.DVGenAPILib.IGenGenericAttribute genAttr in obj.GenericAttributes)
                {
                    // Attributes without a definition have no name and are skipped.
                    if (genAttr.AttrDefinition != null)
                    {
                        String n = genAttr.AttrDefinition.ShortName;
                        String v = genAttr.Value;
                        SortedDictionary<string, string> elem = new SortedDictionary<string, string>();
                        // Enumeration values are stored as an index into the definition's
                        // EnumValues; the index is parsed and replaced by the literal, e.g. value
                        // "1" with EnumValues {A, B} becomes "B". A non-numeric value throws
                        // FormatException, and an index past the array throws
                        // IndexOutOfRangeException.
                        if(genAttr.AttrDefinition.ValueType == Interop.DVGenAPILib.GenAttrDefValueType.GenAttrDefValueType_Enumeration)
                        {
                            string[] atr_vals = genAttr.AttrDefinition.EnumValues as string[];
                            v = atr_vals[Int32.Parse(v)];
                        }
                        elem["AttributeName"] = n;
                        elem["AttributeValue"] = v;
                        rval.Add(elem);
                        foundDefinitions[n] = true;
                    }
                    
                }
                foreach(Interop.DVGenAPILib.IGenAttributeDefinition atrDef in obj.GenericAttributeDefinitions)
                {
                    String n = atrDef.ShortName;
                    // Only definitions for obj's own object type give defaults, e.g. a task with
                    // Core set to 2 and one further task definition with default 0 yields Core=2
                    // first, then that definition's name with 0.
                    if ((atrDef.ObjectType == obj.Type) && ! foundDefinitions.ContainsKey(n))
                    {
                       
                        SortedDictionary<string, string> elem = new SortedDictionary<string, string>();
                        String v ;
                        if (atrDef.ValueType == Interop.DVGenAPILib.GenAttrDefValueType.GenAttrDefValueType_Enumeration)
                        {
                            string[] atr_vals = atrDef.EnumValues as string[];
                            // Enumeration defaults are indices too and are resolved the same way
                            // as set values.
                            v = atr_vals[Int32.Parse(atrDef.DefaultValue)];
                        }
                        else
                        {
                            v = atrDef.DefaultValue;
                        }
                        elem["AttributeName"] = n;
                        elem["AttributeValue"] = v;
                        rval.Add(elem);
                        foundDefinitions[n] = true;
                        
                    }

                }

                return rval;
            }
            
        }
        /// <summary>
        /// Data structures for platform settings 
        /// </summary>
        private partial class PlatformSettings
        {
            public int PointerSize;
            public int TaskTypeSize;
            public int EventMaskTypeSize;
            public int MaxAtomicMemoryAccess;
            public bool DisableLockOptimizations;
            public bool SpeedOptimizedBitAccess;
            public bool BoardEnableSnvPrefixes;
            public bool BoardConditionalGeneration;
        }
    }

 }
