/*
 * Builds the object model that the serializer writes out, starting from the generation start item
 * of the DaVinci service API. The SystemInfo constructor chooses AUTOSAR 3 or 4 handling and
 * stores that choice in the static IsAr3 flag, which every nested class below reads, so SystemInfo
 * must be built before any of them. It then either walks an ECU project (settings, data types,
 * tasks, components) or wraps a single component type. Finally it gathers the global tables from
 * the SerializationContext. The nested classes copy properties from the interop objects into plain
 * fields and register referenced data types and constants through the shared context, which
 * several of them label with paired push and pop calls.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Reflection;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Interop.DVGenAPILib;
using IGenVariantInfo = Interop.DVGenAPILibAR4.IGenVariantInfo;

namespace Vector.Velrono.MicrosarRteGenSerializer
{
    public partial class MicrosarRteGenSerializer : IMicrosarRteGenSerializer
    {
        //Root
        private partial class SystemInfo
        {
            /// <summary>
            /// Fills the root record in a fixed order: version flags, serializer identity,
            /// generation parameters, the start item, then the ECU-project or component-type
            /// branch, and last the global tables. The tables are read from the context only after
            /// both branches have registered every data type, mode group, PDU and signal they
            /// touch; moving those reads earlier would leave types created during component
            /// construction out of the output.
            /// </summary>
            public SystemInfo(SerializationContext context, IGenServiceAPI serviceAPI)
            {
                // Only an explicit AR4 version selects AUTOSAR 4 handling. Every other reported
                // version is treated as AUTOSAR 3.
                if (serviceAPI.GenObjectAPI.ARVersion == GenARVersion.AR4)
                {
                    this.IsAUTOSAR3Rte = false;
                    // IsAr3 is also read by static factory methods such as
                    // createCalibrationPrototypeInfo, so it is shared state rather than per
                    // instance. It is set before any DataType, Component or calibration object is
                    // created below.
                    IsAr3 = false;
                }
                else
                {
                    this.IsAUTOSAR3Rte = true;
                    IsAr3 = true;
                }

                // See serialization format in top class
                Serializer = Assembly.GetExecutingAssembly().GetName().FullName;
                // The assembly name and its dotted version string identify which serializer build
                // produced the output.
                SerializerVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                GenerationParameters = new GenerationParameters(serviceAPI);

                // All later branching depends on the start item's type. The type is also stored as
                // an int through GetHashCode, which for an int-based enum yields its numeric
                // value.
                var startItem = serviceAPI.GenObjectAPI.StartGenItem;
                DataLayerLinkList = OLEObjectMapper.createLink(startItem);
                Type = startItem.Type.GetHashCode();

                // Only an ECU project takes this branch. Any other start type is handled as a
                // component type in the else branch.
                if (startItem.Type == GenType.GenType_ECUProject)
                {
                    var theECU = serviceAPI.GenObjectAPI.StartGenItem as IGenECUProject;
                    // If the project has no ECU object attached, the project's own short name is
                    // used as the ECU name.
                    ECUName = (theECU.ECU != null) ? theECU.ECU.ShortName : startItem.ShortName;
                    // These ECU settings are read only for AUTOSAR 3. Under AR4 the fields keep
                    // their default values.
                    if (IsAr3)
                    {
                        EnableVFBTracing = theECU.EnableVFBTracing;
                        ActivateMeasurement = theECU.ActivateMeasurement;
                        UseXCPEvents = theECU.UseXCPEvents;
                        // A2LVersion and CalibrationSupport are stored as their enum integer
                        // values.
                        A2LVersion = theECU.A2LVersion.GetHashCode();
                        CalibrationSupport = theECU.CalibrationSupport.GetHashCode();
                        CalibrationBufferSize = theECU.RAMBufferSize;
                        PlatformSettings = new PlatformSettings(theECU);
                        // Multi-core settings are built only when the ECU has two or more cores.
                        // With one core the field stays unset.
                        if (theECU.NumberOfCores > 1)
                            MultiCoreSettings = new MultiCoreSettings(theECU);
                        var traceFunctionList = new List<string>();
                        // The interop list is 1-based, so the loop runs from 1 through
                        // VFBTraceFunctionCount. A count of 0 yields an empty array rather than
                        // null.
                        for(var i = 1; i <= theECU.VFBTraceFunctionCount; i++)
                        {
                            traceFunctionList.Add(theECU.GetVFBTraceFunction(i));
                        }
                        VFBTraceFunctionList = traceFunctionList.ToArray();
                        
                        // EnforceIOC becomes true only when an attribute named exactly
                        // "EnforceIOC" has a value that parses to 1. A value such as 2 leaves it
                        // false. The && short-circuit means int.Parse runs only on the matching
                        // attribute, and the loop stops at the first hit.
                        foreach (var genericAttributes in GenericAttributes.getGenericAttributes(theECU))
                        {
                            if (genericAttributes["AttributeName"].CompareTo("EnforceIOC") == 0 && int.Parse(genericAttributes["AttributeValue"]) == 1)
                            {
                                EnforceIOC = true;
                                break;
                            }
                        }
                    }

                    // Unused data types are fed into the context so they still appear in
                    // DataTypeTable. Local types and application data types are skipped here; the
                    // inline note says application types are always local.
                    foreach (IGenDataType gendt in theECU.GetUnusedDataTypes())
                    {
                        if (!gendt.IsLocal && !ApplicationDataType.isApplicationDataType(gendt)) //Note: a application datatype always is a local datatype in DV
                            DataType.createDataType(context, null, null, gendt);
                    }
                    if (IsAr3)
                    {
                        // feed types even if they are not used in order to support applying STD TYPES
                        foreach (IGenDataType gendt in theECU.GetStandardDataTypes())
                        {
                            // Standard types are registered even if unused and then flagged. That
                            // flag lets later consumers tell them apart from ordinary types.
                            var newType = DataType.createDataType(context, null, null, gendt);
                            newType.IsStandardType = true;
                        }

                        // Only periodic and background tasks are kept, keyed and sorted by short
                        // name. A second task with the same name replaces the first. Under AR4
                        // this table is not assigned at all.
                        TaskTable = new SortedDictionary<string, Task>();
                        foreach (IGenTask task in theECU.GetTasks())
                        {
                            if (task.TaskType == GenTaskType.GenTaskType_Periodic || task.TaskType == GenTaskType.GenTaskType_Background)
                            {
                                TaskTable[task.ShortName] = Task.createTask(context, task);
                            }
                        }
                    }

                    // Components are built in two passes. First every Component object is created
                    // and mapped to its interop source; only then are ports created, because port
                    // creation may reference other components that must already exist.
                    var newCompList = new  List<Component>();
                    Dictionary<Component, IGenComponent> addToConstruct = new Dictionary<Component, IGenComponent>();
                    var components = theECU.GetComponents();
                    // The component set is indexed from 1 to Count, like the other interop item
                    // sets in this file.
                    for (var i = 1; i <= components.Count; i++)
                    {
                        //call all constructors after creating the component info objects because they reference eachother
                        var ele = components[i] as IGenComponent;
                        addToConstruct.Add( new Component(context, ele, theECU), ele);
                    }

                    foreach (var kvp in addToConstruct)
                    {
                        // ActivateMeasurement is assigned only in the AR3 branch above. Under AR4
                        // the value passed here is whatever the field already held.
                        kvp.Key.createPorts(context, kvp.Value, ActivateMeasurement);
                        newCompList.Add(kvp.Key);
                    }
                    Components = newCompList.ToArray();
                }
                else //IGenComponentType
                {
                    // The component-type branch registers all unused data types without the local
                    // or application-type filter used in the ECU branch.
                    var theComponentType = serviceAPI.GenObjectAPI.StartGenItem as IGenComponentType;
                    foreach (IGenDataType gendt in theComponentType.GetUnusedDataTypes())
                    {
                        DataType.createDataType(context, null, null, gendt);
                    }
                    if (IsAr3)
                    {
                        // feed types even if they are not used in order to support applying STD TYPES
                        foreach (IGenDataType gendt in theComponentType.GetStandardDataTypes())
                        {
                            var newType = DataType.createDataType(context, null, null, gendt);
                            newType.IsStandardType = true;
                        }
                    }

                    // Exactly one component is produced, wrapping the component type itself.
                    Components = new [] {
                        new Component(context, theComponentType)
                    };
                    // The ECU name is taken from that component's type name, so this line must
                    // follow the array creation.
                    ECUName = Components[0].ComponentType.ComponentTypeName;
                }

                // These collectors read everything registered in the context by the constructors
                // above. They must stay at the end.
                DataTypeTable = DataType.getAllDataTypes(context);
                ApplicationDataTypeTable = ApplicationDataType.getAllApplicationDataTypes(context);
                ModeGroupTable = ModeGroup.getAllModeDeclarationGroups(context);
                LdComPduTable = LdComPdu.getAllLdComPdus(context);
                ComSignalTable = ComSignal.getAllComSignals(context);
                ComSignalGroupTable = ComSignalGroup.getAllComSignalGroups(context);
            }
        }

        /// <summary>
        /// Records only the short name of the NvM block that a per-instance memory is mapped to.
        /// </summary>
        private class NvMBlock
        {
            public string NvMBlockName;

            public NvMBlock(IGenNvMemoryBlock NvmBlock)
            {
                this.NvMBlockName = NvmBlock.ShortName;
            }
        }

        /// <summary>
        /// Captures one per-instance memory of a component type. Its type is described either by
        /// raw C type strings or by data type references, depending on UseDataTypeReference.
        /// </summary>
        private class PerInstanceMemory
        {
            public string ParameterGroup;
            public string DefaultValueSourceName;
            public string PimName;
            public string Description;
            public bool UseDataTypeReference;
            public DataType DataTypeRef;
            public ApplicationDataType ApplicationDataTypeRef;
            public string PimType;
            public string PimTypeDefinition;
            public string[] DataLayerLinkList;
            public List<SortedDictionary<string, string>> GenericAttributeList;
            public int CalibrationAccess;
            public NvMBlock NvMBlockRef;

            /// <summary>
            /// The data-layer link is created before the context label is pushed. The label
            /// "PerInstanceMemory: &lt;name&gt;" is popped at the end, so everything created in
            /// between is attributed to this memory.
            /// </summary>
            public PerInstanceMemory(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenPerInstanceMemory Pim)
            {
                DataLayerLinkList = OLEObjectMapper.createLink(Pim);
                this.PimName = Pim.ShortName;
                context.push("PerInstanceMemory: " + this.PimName);
                this.Description = Pim.Description;
                this.ParameterGroup = Pim.ParameterGroup;
                // A missing parameter group is normalized to an empty string, as in every
                // calibration class below, so the serialized value is never null.
                if (this.ParameterGroup == null) this.ParameterGroup = "";
                // DefaultValueSourceName stays null when no default value source is set.
                if (Pim.DefaultValueSource != null)
                    this.DefaultValueSourceName = Pim.DefaultValueSource.ShortName;
                this.UseDataTypeReference = Pim.UseDataTypeReference;
                // Without a data type reference only the C type name and definition are stored,
                // and DataTypeRef and ApplicationDataTypeRef stay null. With a reference the C
                // type strings stay null instead.
                if (!this.UseDataTypeReference)
                {
                    this.PimType = Pim.CType;
                    this.PimTypeDefinition = Pim.CTypeDefinition;
                }
                else
                {
                    DataType.createDataTypeRefs(context, ct, componentType, Pim.DataType, out this.DataTypeRef, out this.ApplicationDataTypeRef);
                }
                // AUTOSAR 3 stores the generic attribute list. AUTOSAR 4 stores the calibration
                // access enum as an int instead. Only one of the two is ever filled.
                if (IsAr3)
                {
                    GenericAttributeList = GenericAttributes.getGenericAttributes(Pim);
                }
                else
                {
                    CalibrationAccess = Pim.CalibrationAccess.GetHashCode();
                }

                IGenNvMemoryBlock NvmBlock = Pim.NvMemoryBlock;
                // NvMBlockRef is set only when the memory is mapped to an NvM block.
                if(NvmBlock != null)
                {
                    this.NvMBlockRef = new NvMBlock(NvmBlock);
                }
                context.pop();
            }
        }

        /// <summary>
        /// Describes the sender side that feeds an input calibration port. It holds the sender's
        /// data type, names and optional calibration init value.
        /// </summary>
        private class CalibrationElementSenderPort
        {
            public DataType DataTypeRef;
            public ApplicationDataType ApplicationDataTypeRef;
            public string PortPrototypeName;
            public string ComponentName;
            public Constant CalibrationInitValueRef;

            public CalibrationElementSenderPort(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenCalibrationPort SenderElement)
            {
                // Type references are resolved first, because createConstant needs them to build
                // the init value constant.
                DataType.createDataTypeRefs(context, ct, componentType, SenderElement.CalibrationElementPrototype.DataType, out this.DataTypeRef, out this.ApplicationDataTypeRef);
                this.PortPrototypeName = SenderElement.PortPrototypeName;
                this.ComponentName = SenderElement.ComponentName;

                // The init value is looked up on the sender's port prototype for this specific
                // calibration element. When none exists, CalibrationInitValueRef stays null.
                IGenConstant calibInitValue = SenderElement.PortPrototype.get_CalibrationInitValue(SenderElement.CalibrationElementPrototype);
                if (calibInitValue != null)
                {
                    this.CalibrationInitValueRef = Constant.createConstant(context, calibInitValue, this.DataTypeRef, this.ApplicationDataTypeRef);
                }
            }
        }

        /// <summary>
        /// One calibration parameter record that four constructors fill from different interop
        /// sources. Fields a given constructor does not touch keep their defaults; for example,
        /// Scope is set only from IGenCalibrationParameter and the port fields only from port-based
        /// sources.
        /// </summary>
        private class CalibrationParameter
        {
            public string CalPrmName;
            public string PortName;
            public DataType DataTypeRef;
            public ApplicationDataType ApplicationDataTypeRef;
            public string Description;
            public string ParameterGroup;
            public List<SortedDictionary<string, string>> GenericAttributeList;
            public string PortPrototypeName;
            public string PortInterfaceName;
            public bool UseIndirectAPI;
            public bool EnableTakeAddress;
            public int CalibrationAccess;
            public int Scope;
            public Constant InitValueRef;
            public string PortPrototypeDescription;
            public string NvBlockDescriptorName;
            public string[] DataLayerLinkList;


            /// <summary>
            /// Built from a component-level calibration parameter. This is the only constructor
            /// that sets Scope, and it reads the init value from the parameter itself.
            /// </summary>
            public CalibrationParameter(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenCalibrationParameter CalPrm)
            {
                this.CalPrmName = CalPrm.ShortName;
                DataLayerLinkList = OLEObjectMapper.createLink(CalPrm);
                // The context label brackets type and constant creation so that anything created
                // inside is attributed to this parameter.
                context.push("CalibrationParameter: " + this.CalPrmName);
                DataType.createDataTypeRefs(context, ct, componentType, CalPrm.DataType, out this.DataTypeRef, out this.ApplicationDataTypeRef);
                this.Description = CalPrm.Description;
                this.Scope = CalPrm.Scope.GetHashCode();
                this.CalibrationAccess = CalPrm.CalibrationAccess.GetHashCode();
                IGenConstant calibInitValue = CalPrm.InitValue;
                if (calibInitValue != null)
                {
                    this.InitValueRef = Constant.createConstant(context, calibInitValue, this.DataTypeRef, this.ApplicationDataTypeRef);
                }
                context.pop();
            }

            /// <summary>
            /// Built from a calibration prototype whose init value is supplied by the caller. The
            /// port fields stay empty.
            /// </summary>
            public CalibrationParameter(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenCalibrationPrototype CalPrmPrototype, IGenConstant InitValue)
            {
                this.CalPrmName = CalPrmPrototype.ShortName;
                DataLayerLinkList = OLEObjectMapper.createLink(CalPrmPrototype);
                context.push("CalibrationParameter: " + this.CalPrmName);
                DataType.createDataTypeRefs(context, ct, componentType, CalPrmPrototype.DataType, out this.DataTypeRef, out this.ApplicationDataTypeRef);
                this.Description = CalPrmPrototype.Description;
                this.CalibrationAccess = CalPrmPrototype.CalibrationAccess.GetHashCode();

                // A null InitValue leaves InitValueRef null.
                if (InitValue != null)
                {
                    this.InitValueRef = Constant.createConstant(context, InitValue, this.DataTypeRef, this.ApplicationDataTypeRef);
                }
                context.pop();
            }

            /// <summary>
            /// Built from a calibration element inside a port prototype. It copies the port's name,
            /// interface, description and API flags, but not CalibrationAccess, and it pushes no
            /// context label.
            /// </summary>
            public CalibrationParameter(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenCalibrationElementPrototype CalPrm, IGenPortPrototype PortPrototype)
            {
                this.CalPrmName = CalPrm.ShortName;
                DataLayerLinkList = OLEObjectMapper.createLink(CalPrm);
                DataType.createDataTypeRefs(context, ct, componentType, CalPrm.DataType, out this.DataTypeRef, out this.ApplicationDataTypeRef);
                this.Description = CalPrm.Description;
                this.PortPrototypeDescription = PortPrototype.Description;
                this.PortName = PortPrototype.ShortName;
                this.PortInterfaceName = PortPrototype.GetPortInterfaceName();
                this.UseIndirectAPI = PortPrototype.UseIndirectAPI;
                this.EnableTakeAddress = PortPrototype.EnableTakeAddress;
            }

            /// <summary>
            /// Used as the base of CalibrationPort. It takes names and flags from the calibration
            /// port and sets PortPrototypeName before the derived constructor uses that name as its
            /// context label. No label is pushed here because the derived constructor pushes one.
            /// </summary>
            public CalibrationParameter(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenCalibrationElementPrototype CalPrm, IGenCalibrationPort CalibrationPort)
            {
                this.CalPrmName = CalPrm.ShortName;
                DataLayerLinkList = OLEObjectMapper.createLink(CalPrm);
                DataType.createDataTypeRefs(context, ct, componentType, CalPrm.DataType, out this.DataTypeRef, out this.ApplicationDataTypeRef);
                this.Description = CalPrm.Description;
                this.PortPrototypeName = CalibrationPort.PortPrototypeName;
                this.PortInterfaceName = CalibrationPort.PortInterfaceName;
                this.UseIndirectAPI = CalibrationPort.PortPrototype.UseIndirectAPI;
                this.EnableTakeAddress = CalibrationPort.PortPrototype.EnableTakeAddress;
                this.CalibrationAccess = CalPrm.CalibrationAccess.GetHashCode();
            }

            /// <summary>
            /// Factory for prototype-based parameters. After construction it adds the normalized
            /// parameter group, the AR3-only generic attributes and the given NvBlock descriptor
            /// name, which may be null.
            /// </summary>
            public static CalibrationParameter createCalibrationPrototypeInfo(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenCalibrationPrototype CalPrmPrototype, IGenConstant InitValue, string NvBlockDescriptorName)
            {
                CalibrationParameter CalParam = new CalibrationParameter(context, ct, componentType, CalPrmPrototype, InitValue);
                CalParam.ParameterGroup = CalPrmPrototype.ParameterGroup;
                if (CalParam.ParameterGroup == null)
                    CalParam.ParameterGroup = "";
                if (IsAr3)
                {
                    CalParam.GenericAttributeList = GenericAttributes.getGenericAttributes(CalPrmPrototype);
                }
                CalParam.NvBlockDescriptorName = NvBlockDescriptorName;
                return CalParam;
            }

            /// <summary>
            /// Returns one record per calibration parameter of the component type, in the order the
            /// interop API enumerates them. It returns an empty array when there are none.
            /// </summary>
            public static CalibrationParameter[] createCalibrationParameterInfos(SerializationContext context, ComponentType ct, IGenComponentType ComponentType)
            {
                List<CalibrationParameter> CalParamList = new List<CalibrationParameter>();

                foreach (IGenCalibrationParameter CalPrm in ComponentType.GetCalibrationParameters())
                {
                    CalibrationParameter CalParam = new CalibrationParameter(context, ct, ComponentType, CalPrm);
                    CalParam.ParameterGroup = CalPrm.ParameterGroup;
                    if (CalParam.ParameterGroup == null)
                        CalParam.ParameterGroup = "";
                    if (IsAr3)
                    {
                        CalParam.GenericAttributeList = GenericAttributes.getGenericAttributes(CalPrm);
                    }
                    CalParamList.Add(CalParam);

                }

                return CalParamList.ToArray();
            }

            /// <summary>
            /// Walks every port prototype and every calibration element in it. Each element becomes
            /// its own record, so a port with three elements yields three entries.
            /// </summary>
            public static CalibrationParameter[] createCalibrationPortInfos(SerializationContext context, ComponentType ct, IGenComponentType ComponentType)
            {
                List<CalibrationParameter> CalParamList = new List<CalibrationParameter>();

                foreach (IGenPortPrototype PortPrototype in ComponentType.GetPortPrototypes())
                {
                    foreach (IGenCalibrationElementPrototype CalPrm in PortPrototype.GetCalibrationElementPrototypes())
                    {
                        CalibrationParameter CalParam = new CalibrationParameter(context, ct, ComponentType, CalPrm, PortPrototype);
                        CalParam.ParameterGroup = CalPrm.ParameterGroup;
                        if (CalParam.ParameterGroup == null)
                            CalParam.ParameterGroup = "";
                        if (IsAr3)
                        {
                            CalParam.GenericAttributeList = GenericAttributes.getGenericAttributes(CalPrm);
                        }
                        CalParamList.Add(CalParam);

                    }
                }
                return CalParamList.ToArray();
            }
        }

        /// <summary>
        /// A calibration parameter seen through a calibration port of a component instance. It adds
        /// the port direction, an optional sender-side description and AR4 variant information.
        /// </summary>
        private class CalibrationPort : CalibrationParameter
        {
            public bool IsInput;
            public CalibrationElementSenderPort CalibrationElementSenderPort;
            public string[] PredefinedVariants;

            public CalibrationPort(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenCalibrationPort CalibrationPort)
                : base(context, ct, componentType, CalibrationPort.CalibrationElementPrototype, CalibrationPort)
            {

                // PortPrototypeName is already set by the base constructor, so the label reads
                // "Port: <port prototype name>".
                context.push("Port: " + this.PortPrototypeName);
                IsInput = CalibrationPort.IsInput();
                // Variant data exists only for AUTOSAR 4. The port prototype is viewed through the
                // AR4 IGenVariantInfo interface, and PredefinedVariants stays null when the port
                // is invariant.
                if (!IsAr3)
                {
                    IGenVariantInfo variantInfo = CalibrationPort.PortPrototype as IGenVariantInfo;
                    if (!variantInfo.IsInvariant())
                        this.PredefinedVariants = GetVariantList(context, variantInfo);
                }

                // Sender port and init value are resolved only for input ports. For output ports,
                // CalibrationElementSenderPort and InitValueRef stay null.
                if (IsInput)
                {
                    IGenCalibrationPort SenderPort = CalibrationPort.GetCalibrationElementSenderPort();
                    if (SenderPort != null)
                    {
                        this.CalibrationElementSenderPort = new CalibrationElementSenderPort(context, ct, componentType, SenderPort);
                    }

                    IGenConstant calibInitValue = CalibrationPort.PortPrototype.get_CalibrationInitValue(CalibrationPort.CalibrationElementPrototype);
                    if (calibInitValue != null)
                    {
                        // The init value constant uses the type references that the base
                        // constructor resolved earlier.
                        this.InitValueRef = Constant.createConstant(context, calibInitValue, this.DataTypeRef, this.ApplicationDataTypeRef);
                    }
                }

                this.ParameterGroup = CalibrationPort.CalibrationElementPrototype.ParameterGroup;
                if (this.ParameterGroup == null)
                    this.ParameterGroup = "";
                if (IsAr3)
                {
                    GenericAttributeList = GenericAttributes.getGenericAttributes(CalibrationPort.CalibrationElementPrototype);
                }
                context.pop();
            }

            /// <summary>
            /// Builds one CalibrationPort per calibration port of the component instance, iterating
            /// the 1-based item set. Each port is paired with the instance's component type.
            /// </summary>
            public static CalibrationPort[] createCalibrationPortInfos(SerializationContext context, ComponentType ct, IGenComponent ComponentInstance)
            {
                List<CalibrationPort> CalPortList = new List<CalibrationPort>();

                IGenItemSet pItems = ComponentInstance.GetCalibrationPorts();
                for (int i = 1; i <= pItems.Count; ++i)
                {
                    IGenCalibrationPort CalibrationPort = pItems[i] as IGenCalibrationPort;
                    CalibrationPort calPort = new CalibrationPort(context, ct, ComponentInstance.ComponentType, CalibrationPort);
                    CalPortList.Add(calPort);
                }
                return CalPortList.ToArray();
            }
        }

        /// <summary>
        /// Links a mode-disabling dependency to the port mode group and the mode declaration that
        /// blocks execution.
        /// </summary>
        private class ModeDisabling
        {
            public string ModeDeclarationName;
            public PortModeGroup PortModeGroupRef;

            private ModeDisabling(SerializationContext context, Component component, IGenModeExecutionInhibitor ModeDisablingDependency)
            {
                this.PortModeGroupRef = PortModeGroup.createPortModeGroup(context, component, ModeDisablingDependency.PortPrototype, ModeDisablingDependency.ModeDeclarationGroupPrototype, true);
                this.ModeDeclarationName = ModeDisablingDependency.ModeDeclaration.ShortName;
            }

            /// <summary>
            /// Collects the dependencies sorted by the key "port::modegroup::mode"; for example,
            /// port P1, group G and mode ON give "P1::G::ON". SortedList.Add throws on a duplicate
            /// key. A null set or an empty one returns null, not an empty array.
            /// </summary>
            public static ModeDisabling[] getModeDisablings(SerializationContext context, Component component, IGenItemSet set)
            {
                SortedList<string, ModeDisabling> modeDisablingList = new SortedList<string, ModeDisabling>();
                if (set != null)
                {
                    foreach (IGenModeExecutionInhibitor mdi in set)
                    {
                        ModeDisabling newmd = new ModeDisabling(context, component, mdi);
                        modeDisablingList.Add(newmd.PortModeGroupRef.PortPrototypeName + "::" + newmd.PortModeGroupRef.ModeGroupPrototypeName + "::" + newmd.ModeDeclarationName, newmd);
                    }
                }
                if (modeDisablingList.Count > 0)
                    return new List<ModeDisabling>(modeDisablingList.Values).ToArray();
                return null;
            }
        }

        /// <summary>
        /// Common data of every RTE trigger: a type string, the names of the events it stands for,
        /// the mode disablings, and the task mapping with its position and the schedule flag.
        /// </summary>
        private class TriggerEvent
        {
            public string TriggerType;
            public ModeDisabling[] ModeDisablingList;
            public List<string> RTEEventList;
            public Task TaskRef;
            public int PositionInTask;
            public int UsesSchedule;

            /// <summary>
            /// Single-event form: the event list holds just EventName. ModeDisablingList is null
            /// when there are no inhibitors.
            /// </summary>
            public TriggerEvent(string type, SerializationContext context, Component component, string EventName, IGenItemSet modeInhibitors, Task TaskRef, int OrderIndex, int UsesSchedule)
            {
                this.TriggerType = type;
                this.RTEEventList = new List<string>();
                this.RTEEventList.Add(EventName);
                this.ModeDisablingList = ModeDisabling.getModeDisablings(context, component, modeInhibitors);
                this.TaskRef = TaskRef;
                this.PositionInTask = OrderIndex;
                this.UsesSchedule = UsesSchedule;
            }

            /// <summary>
            /// Multi-source form: one event name is added per trigger source, in enumeration order.
            /// </summary>
            public TriggerEvent(string type, SerializationContext context, Component component, IGenItemSet TriggerSources, IGenItemSet modeInhibitors, Task TaskRef, int OrderIndex, int UsesSchedule)
            {
                this.TriggerType = type;
                this.RTEEventList = new List<string>();
                foreach (IGenTriggerSource triggerSource in TriggerSources)
                {
                    this.RTEEventList.Add(triggerSource.ShortName);
                }
                this.ModeDisablingList = ModeDisabling.getModeDisablings(context, component, modeInhibitors);
                this.TaskRef = TaskRef;
                this.PositionInTask = OrderIndex;
                this.UsesSchedule = UsesSchedule;
            }
        }

        /// <summary>
        /// Init events are created with no mode inhibitors, so their ModeDisablingList is always
        /// null.
        /// </summary>
        private class InitTrigger : TriggerEvent
        {
            public InitTrigger(SerializationContext context, Component component, string triggerName, IGenComponent ComponentInstance, Task TaskRef, int OrderIndex, int UsesSchedule)
                :base("InitEvent", context, component, triggerName, null, TaskRef, OrderIndex, UsesSchedule)
            {
            }
        }

        /// <summary>
        /// A background event whose single event name is the given triggerName.
        /// </summary>
        private class BackgroundTrigger : TriggerEvent
        {
            public BackgroundTrigger(SerializationContext context, Component component, string triggerName, IGenComponent ComponentInstance, IGenItemSet modeInhibitors, Task TaskRef, int OrderIndex, int UsesSchedule)
                : base("BackgroundEvent", context, component, triggerName, modeInhibitors, TaskRef, OrderIndex, UsesSchedule)
            {
            }
        }

        /// <summary>
        /// A timing event that adds cycle time and unit, plus AR3 per-instance offset and
        /// implementation data.
        /// </summary>
        private class CyclicTrigger : TriggerEvent
        {
            public int CycleTime;
            public int CycleTimeUnit;
            public int CyclicTriggerOffset;
            public int CyclicTriggerOffsetUnit;
            public int CyclicTriggerImplementation;

            public CyclicTrigger(SerializationContext context, Component component, IGenCyclicTrigger Trigger, IGenComponent ComponentInstance, Task TaskRef, int OrderIndex, int UsesSchedule)
                : base("TimingEvent", context, component, Trigger.ShortName, Trigger.ModeExecutionInhibitors, TaskRef, OrderIndex, UsesSchedule)
            {
                this.CycleTime = Trigger.CycleTime;
                // The unit is stored as its enum integer value, like the other enum fields in this
                // file.
                this.CycleTimeUnit = Trigger.CycleTimeUnit.GetHashCode();

                // Offsets and implementation are read only when a component instance is given and
                // AUTOSAR 3 is active. Otherwise all three fields stay 0.
                if (ComponentInstance != null && IsAr3)
                {
                    this.CyclicTriggerOffset = ComponentInstance.GetCyclicTriggerOffset(Trigger);
                    this.CyclicTriggerOffsetUnit = ComponentInstance.GetCyclicTriggerOffsetUnit(Trigger).GetHashCode();
                    this.CyclicTriggerImplementation = ComponentInstance.GetCyclicTriggerImplementation(Trigger).GetHashCode();
                }
            }
        }

        /// <summary>
        /// A mode switch event, tied to a port mode group and the mode it reacts to.
        /// </summary>
        private class ModeSwitchTrigger : TriggerEvent
        {
            public string ModeDeclarationName;
            public string ModeDeclarationNameNextMode;
            public PortModeGroup PortModeGroupRef;
            public int TriggerCondition;


            public ModeSwitchTrigger(SerializationContext context, Component component, IGenModeSwitchTrigger Trigger, Task TaskRef, int OrderIndex, int UsesSchedule)
                : base("ModeSwitchEvent", context, component, Trigger.ShortName, Trigger.ModeExecutionInhibitors, TaskRef, OrderIndex, UsesSchedule)
            {
                this.PortModeGroupRef = PortModeGroup.createPortModeGroup(context, component, Trigger.PortPrototype, Trigger.ModeDeclarationGroupPrototype, true);
                this.TriggerCondition = Trigger.TriggerCondition.GetHashCode();
                this.ModeDeclarationName = Trigger.ModeDeclaration.ShortName;
                // Only a transition trigger has a destination mode. For other conditions
                // ModeDeclarationNameNextMode stays null.
                if(Trigger.TriggerCondition == GenModeSwitchTriggerType.GenModeSwitchTrigger_Transition) //OnTransition
                {
                    this.ModeDeclarationNameNextMode = Trigger.ModeDeclarationDestination.ShortName;

                }
            }
        }

        /// <summary>
        /// A mode switch acknowledge event. Its event list comes from the trigger's sources rather
        /// than from its own name.
        /// </summary>
        private class ModeSwitchAckEventTrigger : TriggerEvent
        {
            public PortModeGroup PortModeGroupRef;

            public ModeSwitchAckEventTrigger(SerializationContext context, Component component, IGenModeSwitchAckTrigger Trigger, Task TaskRef, int OrderIndex, int UsesSchedule)
                : base("ModeSwitchAckEvent", context, component, Trigger.TriggerSources, Trigger.ModeExecutionInhibitors, TaskRef, OrderIndex, UsesSchedule)
            {
                this.PortModeGroupRef = PortModeGroup.createPortModeGroup(context, component, Trigger.PortPrototype, Trigger.ModeDeclarationGroupPrototype, false);
            }
        }

        private partial class PortDataElementTrigger : TriggerEvent
        {
            /// <summary>
            /// The port data element this trigger belongs to. Only this field is declared in this
            /// part of the partial class.
            /// </summary>
            public PortDataElement PortDataElementRef;
        }
    }
}
