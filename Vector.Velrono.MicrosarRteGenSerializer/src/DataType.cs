/*
 * Builds the serializer's model of an implementation data type from a generator API data type, and
 * tracks which software components use it. The constructor copies the name, description and
 * characteristic, and outside AR3 it also copies emitter, base type and symbol details. The static
 * factories pick the name, bracket top-level creation with a context push and pop, and hand off to
 * createDataTypeInternal. SetUsed and CollectAdditionalEnumLiterals both walk a type tree
 * recursively. The first walks the serializer's own DataType objects through redefinition, record,
 * union, array and reference links. The second walks generator API types and resolves registered
 * primitive types through context.dataTypes.
 */
namespace Vector.Velrono.MicrosarRteGenSerializer
{
    using System;
    using System.Collections.Generic;
    using Interop.DVGenAPILib;
    using Vector.Velrono.Source.Utilities;
    using IGenDataTypeAR4 = Interop.DVGenAPILibAR4.IGenDataType;
    using IGenDataTypeAR4Union = Interop.DVGenAPILibAR4.IGenDataTypeUnion;
    using IGenUnionElement = Interop.DVGenAPILibAR4.IGenUnionElement;
    using GenDataTypeAR4Characteristic = Interop.DVGenAPILibAR4.GenDataTypeCharacteristic;

    public partial class MicrosarRteGenSerializer
    {
        private partial class DataType
        {
            //SerUtil: AUTOSAR DataType
            public string DataTypeName;
            //SerUtil: SWC DataType Name
            public string SwcDataTypeName = null;
            //SerUtil: Description of the Data Type
            public string Description;
            //SerUtil: DataType Class
            public int DataTypeClass;
            //SerUtil: list of Data Layer Link of Data Type
            public string[] DataLayerLinkList;
            //SerUtil: Invalid Value
            public string InvalidValue = null;
            //SerUtil: Use Invalid Value
            public bool UseInvalidValue = false;
            //SerUtil: Is a Standard Type
            public bool IsStandardType = false;
            //SerUtil: is used by SW-Component
            public List<string> IsUsedByComponentNameList = null;
            //SerUtil: reference to constants
            public List<Constant> ReferencingConstantsList = null;
            //SerUtil: if specified, than RedefinedType will be used instead of this datatype
            public string RedefinedType = null;
            //SerUtil: if true, than this data type will be used, but no definition will be generated
            public bool SkipGeneration;
            /// <summary>
            /// Stays 0 under AR3 because only the AR4 path in the constructor sets it.
            /// BaseTypeEncoding likewise keeps its default there.
            /// </summary>
            public int BaseTypeSize = 0;
            public int BaseTypeEncoding;

            /// <summary>
            /// datatypeName comes from the caller rather than from DataType, so a nested local type
            /// can carry a generated name while SwcDataTypeName still comes from ShortName.
            /// </summary>
            public DataType(IGenDataType DataType, string datatypeName)
            {
                DataTypeName = datatypeName;

                if (!IsAr3)
                {
                    // An emitter that is null, empty or exactly "RTE" leaves SkipGeneration false.
                    // Any other emitter keeps the type in use but suppresses its generated
                    // definition.
                    if (DataType.TypeEmitter != null && !DataType.TypeEmitter.Equals("") &&
                        !DataType.TypeEmitter.Equals("RTE"))
                    {
                        SkipGeneration = true;
                    }

                    BaseTypeSize = DataType.BaseTypeSize;
                    // The AR4 encoding enum is stored as an int through GetHashCode, the same way
                    // DataTypeClass is stored below, so later comparisons must also go through
                    // GetHashCode of the enum members.
                    BaseTypeEncoding = ((IGenDataTypeAR4)DataType).BaseTypeEncoding.GetHashCode();
                    // A non-empty SymbolProps means getDataTypeName returned the symbol, so
                    // ShortName is kept here as well. For example, via createDataType, ShortName
                    // Speed_T with symbol SpeedType gives DataTypeName SpeedType and
                    // SwcDataTypeName Speed_T.
                    if (DataType.SymbolProps != null && DataType.SymbolProps.Length > 0)
                    {
                        SwcDataTypeName = DataType.ShortName;
                    }
                }

                Description = DataType.Description;
                DataTypeClass = DataType.DataTypeCharacteristic.GetHashCode();

                // Invalid values are copied only for types other than struct, array, union and
                // reference; for those four, InvalidValue stays null and UseInvalidValue stays
                // false. The AR4 union characteristic is cast into the AR3 enum so it can be
                // compared through the same GetHashCode value.
                if ((DataTypeClass != GenDataTypeCharacteristic.GenDataTypeCharacteristicStruct.GetHashCode()) &&
                    (DataTypeClass != GenDataTypeCharacteristic.GenDataTypeCharacteristicArray.GetHashCode()) &&
                    (DataTypeClass != ((GenDataTypeCharacteristic) GenDataTypeAR4Characteristic.DTC_UNION).GetHashCode()) &&
                    (DataTypeClass != GenDataTypeCharacteristic.GenDataTypeCharacteristicReference.GetHashCode()))
                {
                    UseInvalidValue = DataType.UseInvalidValue;
                    InvalidValue = DataType.InvalidValue;
                }

                DataLayerLinkList = OLEObjectMapper.createLink(DataType);
            }

            /// <summary>
            /// Records ComponentTypeName once in the usage list, then passes the same name to every
            /// type this one depends on, so marking a top-level type marks its whole tree. The
            /// propagation runs even when the name was already present, so a repeat call walks the
            /// tree again.
            /// </summary>
            public void SetUsed(SerializationContext context, string ComponentTypeName)
            {
                if (IsUsedByComponentNameList == null)
                {
                    IsUsedByComponentNameList = new List<string>();
                }

                if (!IsUsedByComponentNameList.Contains(ComponentTypeName))
                {
                    IsUsedByComponentNameList.Add(ComponentTypeName);
                }

                // At most one of these casts succeeds. The else-if chain below checks a
                // redefinition first, so a redefined record, union, array or reference forwards
                // usage only to its redefinition and not to its own elements.
                RecordDataType rdt = this as RecordDataType;
                UnionDataType unionDataType = this as UnionDataType;
                ArrayDataType adt = this as ArrayDataType;
                DataReferenceType drt = this as DataReferenceType;

                if (this.RedefinedType != null && this.RedefinedType.Length > 0)
                {
                    // The redefined type is looked up by name in context.dataTypes, so it must
                    // already be registered there before usage is marked.
                    context.dataTypes[this.RedefinedType].SetUsed(context, ComponentTypeName);
                }
                else if (rdt != null)
                {
                    foreach (RecordElement re in rdt.RecordElementList)
                    {
                        re.DataTypeRef.SetUsed(context, ComponentTypeName);
                    }
                }
                else if (unionDataType != null)
                {
                    foreach (UnionElement re in unionDataType.UnionElementList)
                    {
                        re.DataTypeRef.SetUsed(context, ComponentTypeName);
                    }
                }
                else if (adt != null)
                {
                    adt.ArrayBaseDataTypeRef.SetUsed(context, ComponentTypeName);
                }
                else if (drt != null)
                {
                    // A reference may have no target, in which case propagation stops here.
                    if (drt.TargetDataTypeRef != null)
                    {
                        drt.TargetDataTypeRef.SetUsed(context, ComponentTypeName);
                    }
                }
            }

            /// <summary>
            /// dt is always created. applicationDataType stays null unless the generator type is an
            /// application data type; in that case it is built with dt as its implementation type.
            /// </summary>
            public static void createDataTypeRefs(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenDataType DataType, out DataType dt , out ApplicationDataType applicationDataType)
            {
                dt = createDataType(context, ct, componentType, DataType);
                applicationDataType = null;

                if (ApplicationDataType.isApplicationDataType(DataType))
                {
                    applicationDataType = ApplicationDataType.createApplicationDataType(context, ct, componentType, DataType, dt);
                }
            }

            /// <summary>
            /// Outside AR3, a non-empty SymbolProps wins over ShortName. Under AR3 the short name
            /// is always used.
            /// </summary>
            public static string getDataTypeName(IGenDataType DataType)
            {
                if (!IsAr3 && DataType.SymbolProps != null && DataType.SymbolProps.Length > 0)
                {
                    return DataType.SymbolProps;
                }
                else
                {
                    return DataType.ShortName;
                }
            }

            public static DataType createDataType(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenDataType DataType)
            {
                string datatypeName = getDataTypeName(DataType);
                // The push and pop bracket only this top-level creation; nested types created
                // through createNestedDataType do not add a frame of their own.
                context.push("DataType: " + datatypeName);
                DataType dataType = createDataTypeInternal(context, ct, componentType, DataType, datatypeName, "");
                context.pop();
                return dataType;
            }

            /// <summary>
            /// Non-local nested types keep their ShortName. Local ones are named after the parent
            /// and the nesting level, with the Rte_DT_ prefix added only once. For example, parent
            /// Rec at level 2 gives Rte_DT_Rec_2, and parent Rte_DT_Rec_2 at level 1 gives
            /// Rte_DT_Rec_2_1 without a second prefix.
            /// </summary>
            protected static DataType createNestedDataType(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenDataType DataType, DataType parent, int level)
            {
                string datatypeName = DataType.ShortName;

                if (DataType.IsLocal)
                {
                    datatypeName = parent.DataTypeName + "_" + level;
                    if (!datatypeName.StartsWith("Rte_DT_"))
                    {
                        datatypeName = "Rte_DT_" + datatypeName;
                    }
                }

                return createDataTypeInternal(context, ct, componentType, DataType, datatypeName, "");
            }

            /// <summary>
            /// Walks a generator API type tree and asks each registered primitive type it reaches
            /// to gather enumeration literals for ComponentTypeName. A null type ends that branch.
            /// </summary>
            private static void CollectAdditionalEnumLiterals(SerializationContext context, string ComponentTypeName,
                IGenDataType DataType)
            {
                if (DataType != null)
                {
                    string datatypeName = getDataTypeName(DataType);
                    PrimitiveDataType primitiveDataType = null;

                    //---- determin key for context.dataTypes ----//
                    string key = datatypeName;
                    //AR4
                    if (!IsAr3)
                    {
                        // The key follows the context.dataTypes layout: Package/name under AR4 and
                        // the bare name under AR3.
                        key = ((IGenDataTypeAR4) DataType).Package + "/" + datatypeName;
                    }

                    // Local types are never looked up, so they are always descended into as
                    // composites. A registered type that is not a PrimitiveDataType also falls
                    // through to the descent.
                    if (!DataType.IsLocal && context.dataTypes.ContainsKey(key))
                    {
                        primitiveDataType = context.dataTypes[key] as PrimitiveDataType;
                    }

                    if (primitiveDataType != null)
                    {
                        primitiveDataType.getEnumerationLiterals(context, DataType, ComponentTypeName);
                    }
                    else
                    {
                        IGenDataTypeReference4 typeReference = DataType as IGenDataTypeReference4;
                        IGenDataTypeRecord recordType = DataType as IGenDataTypeRecord;
                        IGenDataTypeAR4Union unionType = DataType as IGenDataTypeAR4Union;
                        IGenDataTypeArray arrayType = DataType as IGenDataTypeArray;
                        IGenDataReference4 reference = DataType as IGenDataReference4;

                        // Only the first matching kind is followed, in the order type reference,
                        // data reference, array, record, union. A type of none of these kinds
                        // contributes nothing.
                        if (typeReference != null)
                        {
                            CollectAdditionalEnumLiterals(context, ComponentTypeName, typeReference.DataType);
                        }
                        else if (reference != null)
                        {
                            CollectAdditionalEnumLiterals(context, ComponentTypeName, reference.DataType);
                        }
                        else if (arrayType != null)
                        {
                            CollectAdditionalEnumLiterals(context, ComponentTypeName, arrayType.DataType);
                        }
                        else if (recordType != null)
                        {
                            foreach (IGenRecordElement element in recordType.RecordElements)
                            {
                                CollectAdditionalEnumLiterals(context, ComponentTypeName, element.DataType);
                            }
                        }
                        else if (unionType != null)
                        {
                            foreach (IGenUnionElement element in unionType.UnionElements)
                            {
                                // Union elements expose the AR4 type, which is cast back to the
                                // AR3 interface this method takes.
                                CollectAdditionalEnumLiterals(context, ComponentTypeName, (IGenDataType)element.DataType);
                            }
                        }
                    }
                }
            }
        }
    }
}
