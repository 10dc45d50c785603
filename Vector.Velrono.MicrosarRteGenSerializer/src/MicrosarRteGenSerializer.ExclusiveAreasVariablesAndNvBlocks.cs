/*
 * Turns objects from the DVGenAPI model into plain objects to be serialized: trigger events,
 * exclusive areas and their accesses, inter-runnable variables, NV block descriptors with their
 * data mappings, service dependencies and runnable fields. Exclusive areas and inter-runnable
 * variables are cached in SerializationContext dictionaries under "instance::name" keys, so
 * repeated references share one object. Active signal ports are recorded there under
 * "type::port::element" keys. Constructors that call context.push pop it again before returning,
 * which keeps the context stack balanced. Properties that exist only in the AR4 interfaces are
 * read only when IsAr3 is false, and child lists are put into SortedLists so their output order
 * follows their keys rather than the model's enumeration order.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

using Interop.DVGenAPILib;
using AR4 = Interop.DVGenAPILibAR4;

namespace Vector.Velrono.MicrosarRteGenSerializer
{
    public partial class MicrosarRteGenSerializer : IMicrosarRteGenSerializer
    {
        private partial class PortDataElementTrigger : TriggerEvent
        {
            /// <summary>
            /// Builds a "DataReceivedEvent" trigger from a data reception trigger, passing the
            /// trigger's short name and mode inhibitors to the base class.
            /// </summary>
            public PortDataElementTrigger (SerializationContext context, Component component, IGenComponentType componentType, IGenDataReceptionTrigger Trigger, Task TaskRef, int OrderIndex, int UsesSchedule)
                : base ("DataReceivedEvent", context, component, Trigger.ShortName, Trigger.ModeExecutionInhibitors, TaskRef, OrderIndex, UsesSchedule)
            {
                // The first boolean passed here is true, as it is for the reception-error trigger
                // and for the written-mirror (Rx) side in NvBlockDataMapping; the send-completed
                // trigger passes false.
                PortDataElementRef = PortDataElement.createPortDataElement(context, component, componentType, Trigger.PortPrototype, Trigger.DataElementPrototype, true, false);
                // Each data trigger also marks its port and data element as an active signal port
                // in the shared context.
                AddActiveSignalPort(context, component, PortDataElementRef);
            }

            /// <summary>
            /// Same as the reception constructor, but for reception-error triggers, reported as
            /// "DataReceptionErrorEvent".
            /// </summary>
            public PortDataElementTrigger (SerializationContext context, Component component, IGenComponentType componentType, IGenDataReceptionErrorTrigger Trigger, Task TaskRef, int OrderIndex, int UsesSchedule)
                : base ("DataReceptionErrorEvent", context, component, Trigger.ShortName, Trigger.ModeExecutionInhibitors, TaskRef, OrderIndex, UsesSchedule)
            {
                PortDataElementRef = PortDataElement.createPortDataElement(context, component, componentType, Trigger.PortPrototype, Trigger.DataElementPrototype, true, false);
                AddActiveSignalPort(context, component, PortDataElementRef);
            }

            /// <summary>
            /// Unlike the other two data triggers, this one hands Trigger.TriggerSources to the
            /// base constructor instead of Trigger.ShortName, and reports the event as
            /// "DataSendCompletedEvent".
            /// </summary>
            public PortDataElementTrigger (SerializationContext context, Component component, IGenComponentType componentType, IGenDataSendComplTrigger Trigger, Task TaskRef, int OrderIndex, int UsesSchedule)
                : base ("DataSendCompletedEvent", context, component, Trigger.TriggerSources, Trigger.ModeExecutionInhibitors, TaskRef, OrderIndex, UsesSchedule)
            {
                PortDataElementRef = PortDataElement.createPortDataElement(context, component, componentType, Trigger.PortPrototype, Trigger.DataElementPrototype, false, false);
                AddActiveSignalPort(context, component, PortDataElementRef);
            }

            /// <summary>
            /// Records a port and data element pair in context.activeSignalPorts; a key that is
            /// already present is left alone, so calling this twice for the same pair adds nothing.
            /// </summary>
            private void AddActiveSignalPort (SerializationContext context, Component component, PortDataElement PortDataElementRef)
            {
                // The key uses the component type name, not the instance name, so two instances of
                // one type share an entry; for example, type "SwcA", port "PpSpeed" and element
                // "Value" give "SwcA::PpSpeed::Value".
                string AccessKey = component.ComponentType.ComponentTypeName + "::" + PortDataElementRef.PortPrototypeName + "::" + PortDataElementRef.DataElementPrototypeName;

                if (!context.activeSignalPorts.ContainsKey(AccessKey))
                {
                    context.activeSignalPorts.Add(AccessKey, true);
                }
            }
        }

        /// <summary>
        /// Trigger for an operation invocation; it keeps a reference to the invoked port operation
        /// alongside the base trigger data.
        /// </summary>
        private class OperationInvocationTrigger : TriggerEvent
        {
            public PortOperation PortOperationRef;

            /// <summary>
            /// Operation invocation triggers carry no mode execution inhibitors, so a null cast to
            /// IGenItemSet goes to the base; the cast tells the compiler which base overload to
            /// call.
            /// </summary>
            public OperationInvocationTrigger (SerializationContext context, Component component, IGenComponentType componentType, IGenOPInvocationTrigger Trigger, Task TaskRef, int OrderIndex, int UsesSchedule)
                : base ("OperationInvokedEvent", context, component, Trigger.ShortName, (IGenItemSet)null, TaskRef, OrderIndex, UsesSchedule)
            {
                PortOperationRef = PortOperation.createPortOperation(context, component, componentType, Trigger.PortPrototype, Trigger.OperationPrototype);
            }
        }

        private class AsynchronousServerCallReturnsTrigger : TriggerEvent
        {
            public PortOperation PortOperationRef;

            /// <summary>
            /// Trigger fired when an asynchronous server call returns; like the send-completed
            /// trigger it passes Trigger.TriggerSources to the base.
            /// </summary>
            public AsynchronousServerCallReturnsTrigger (SerializationContext context, Component component, IGenComponentType componentType, IGenOperationCallReturnsTrigger Trigger, Task TaskRef, int OrderIndex, int UsesSchedule)
                : base ("AsynchronousServerCallReturnsEvent", context, component, Trigger.TriggerSources, Trigger.ModeExecutionInhibitors, TaskRef, OrderIndex, UsesSchedule)
            {
                PortOperationRef = PortOperation.createPortOperation(context, component, componentType, Trigger.PortPrototype, Trigger.OperationPrototype);
            }
        }

        /// <summary>
        /// Serializable form of an exclusive area; instances are meant to be obtained through
        /// createExclusiveArea so that every access to one area in one component instance points to
        /// the same object.
        /// </summary>
        private class ExclusiveArea
        {
            public string ExclusiveAreaName;
            public int ImplementationMethod;
            public string Description;
            public string[] DataLayerLinkList;

            /// <summary>
            /// The constructor is private, which forces callers through the caching factory below.
            /// </summary>
            private ExclusiveArea (IGenExclusiveArea ea, IGenComponent ComponentInstance /* only used for AR3 */)
            {
                this.ExclusiveAreaName = ea.ShortName;
                this.Description = ea.Description;
                // ImplementationMethod is set only for AR3 models with a component instance; in
                // every other case it keeps the default value 0.
                if (ComponentInstance != null && IsAr3)
                {
                    // The stored number is the GetHashCode result of whatever GetEAImplementation
                    // returns for this area.
                    this.ImplementationMethod = ComponentInstance.GetEAImplementation(ea).GetHashCode();
                }
                this.DataLayerLinkList = OLEObjectMapper.createLink(ea);
            }

            /// <summary>
            /// Returns the cached exclusive area for this component instance and area short name,
            /// creating and caching it on first request.
            /// </summary>
            public static ExclusiveArea createExclusiveArea (SerializationContext context, Component component, IGenExclusiveArea ExclusiveArea, IGenComponent ComponentInstance)
            {
                // For example, instance "SwcA_Inst" and area "EA_Lock" give the key
                // "SwcA_Inst::EA_Lock".
                string AccessKey = component.ComponentInstanceName + "::" + ExclusiveArea.ShortName;
                ExclusiveArea ExclusiveAreaRef = null;

                if (context.exclusiveAreas.ContainsKey(AccessKey))
                {
                    // On a cache hit, the ComponentInstance argument is ignored, so the object
                    // keeps whatever implementation method was computed on the first call.
                    ExclusiveAreaRef = context.exclusiveAreas[AccessKey];
                }
                else
                {
                    ExclusiveAreaRef =  new ExclusiveArea (ExclusiveArea, ComponentInstance);
                    context.exclusiveAreas[AccessKey] = ExclusiveAreaRef;
                }

                return ExclusiveAreaRef;
            }
        }

        /// <summary>
        /// One runnable's access to an exclusive area: the access type as an int and the shared
        /// area object.
        /// </summary>
        private class ExclusiveAreaAccess
        {
            public int AccessType;
            public ExclusiveArea ExclusiveAreaRef;

            public ExclusiveAreaAccess (SerializationContext context, Component component, IGenExclusiveAreaAccess ExclusiveAreaAccess, IGenComponent ComponentInstance)
            {
                this.AccessType = ((int)ExclusiveAreaAccess.AccessType);
                // Goes through the factory, so accesses from different runnables of the same
                // instance share one ExclusiveArea object.
                this.ExclusiveAreaRef = ExclusiveArea.createExclusiveArea (context, component, ExclusiveAreaAccess.ExclusiveArea, ComponentInstance);
            }
        }

        /// <summary>
        /// Serializable form of an inter-runnable variable with its data type, application data
        /// type, init value, calibration access and buffering flag.
        /// </summary>
        private class InterRunnableVariable
        {
            public string InterRunnableVariableName;
            public string Description;
            public DataType DataTypeRef;
            public ApplicationDataType ApplicationDataTypeRef;
            public Constant InitValueRef;
            public int CalibrationAccess;
            public bool IsBuffered;

            private InterRunnableVariable (SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenInterRunnableVariable InterRunnableVariable)
            {
                this.InterRunnableVariableName = InterRunnableVariable.ShortName;
                // The name is pushed onto the context before the data types and constant are
                // resolved; the matching pop is at the end of this constructor.
                context.push("InterRunnableVariable: " + InterRunnableVariableName);
                // Resolves the implementation and application data type references through out
                // parameters; the init value below depends on both, so this call must come first.
                DataType.createDataTypeRefs(context, ct, componentType, InterRunnableVariable.DataType, out DataTypeRef, out ApplicationDataTypeRef);
                this.Description = InterRunnableVariable.Description;
                this.CalibrationAccess = ((int)InterRunnableVariable.CalibrationAccess);
                this.InitValueRef = Constant.createConstant(context, InterRunnableVariable.InitValue, this.DataTypeRef, this.ApplicationDataTypeRef);
                // IsBuffered is true only for the buffered communication approach; any other
                // approach value gives false.
                if (InterRunnableVariable.ComApproachType == GenInterRunVarComApproachType.GenInterRunVarComApproachType_Buffered)
                {
                    this.IsBuffered = true;
                }
                else
                {
                    this.IsBuffered = false;
                }

                context.pop();
            }

            /// <summary>
            /// Returns the cached variable for this component instance and variable short name,
            /// creating it on first request; the constructor gets the component's ComponentType for
            /// its data type resolution.
            /// </summary>
            public static InterRunnableVariable createInterRunnableVariable (SerializationContext context, Component component, IGenComponentType componentType, IGenInterRunnableVariable InterRunnableVariable)
            {
                // The key is built the same way as for exclusive areas, for example
                // "SwcA_Inst::IrvCounter", but it lives in a separate dictionary, so the two kinds
                // of keys cannot collide.
                string AccessKey = component.ComponentInstanceName + "::" + InterRunnableVariable.ShortName;
                InterRunnableVariable InterRunnableVariableRef = null;

                if (context.interRunnableVariables.ContainsKey(AccessKey))
                {
                    InterRunnableVariableRef = context.interRunnableVariables[AccessKey];
                }
                else
                {
                    InterRunnableVariableRef = new InterRunnableVariable (context, component.ComponentType, componentType, InterRunnableVariable);
                    context.interRunnableVariables[AccessKey] = InterRunnableVariableRef;
                }

                return InterRunnableVariableRef;
            }
        }

        private class InterRunnableVariableAccess
        {
            public bool ReadAccess;
            public bool WriteAccess;
            public InterRunnableVariable InterRunnableVariableRef;

            public InterRunnableVariableAccess (SerializationContext context, Component component, IGenComponentType componentType, IGenInterRunnableVariableAccess InterRunnableVariableAccess)
            {
                this.InterRunnableVariableRef = InterRunnableVariable.createInterRunnableVariable (context, component, componentType, InterRunnableVariableAccess.InterRunnableVariable);
                // The access mode becomes two flags: Read gives read only, Write gives write only,
                // ReadWrite sets both, and any other mode leaves both false.
                if (InterRunnableVariableAccess.AccessType == GenInterRunVarAccessMode.GenInterRunVarAccessMode_Read || InterRunnableVariableAccess.AccessType ==  GenInterRunVarAccessMode.GenInterRunVarAccessMode_ReadWrite)
                {
                    this.ReadAccess = true;
                }
                else
                {
                    this.ReadAccess = false;
                }

                if (InterRunnableVariableAccess.AccessType == GenInterRunVarAccessMode.GenInterRunVarAccessMode_Write || InterRunnableVariableAccess.AccessType ==  GenInterRunVarAccessMode.GenInterRunVarAccessMode_ReadWrite)
                {
                    this.WriteAccess = true;
                }
                else
                {
                    this.WriteAccess = false;
                }
            }
        }

        /// <summary>
        /// Serializable form of an NV block descriptor: RAM block type and init value, optional ROM
        /// block, sorted data mappings, NvM block, storage flags and, for AR4, the cyclic trigger
        /// and role-based port assignments.
        /// </summary>
        private class NvBlockDescriptor
        {
            public string NvBlockDescriptorName;
            public string Description;
            public DataType DataTypeRef;
            public ApplicationDataType ApplicationDataTypeRef;
            public string[] DataLayerLinkList;
            public CalibrationParameter RomBlockRef;
            public Constant RamBlockInitValueRef;
            public NvBlockDataMapping[] NvBlockDataMappingList;
            public NvMBlock NvMBlockRef;
            public string RamBlockParameterGroup;
            public bool SupportDirtyFlag;
            public CyclicTrigger CyclicTriggerRef;
            public int DataSets;
            public int RamBlockStatusControl;
            public bool IsReadOnlyBlock;
            public bool RestoreAtStart;
            public bool WriteOnlyOnce;
            public bool StoreAtShutdown;
            public bool StoreCyclic;
            public bool StoreImmediate;
            public RoleBasedPortAssignment[] RoleBasedPortAssignments;

            /// <summary>
            /// The ROM block's calibration parameter is also handed back through the out parameter
            /// RomBlock so the caller can use it; RomBlock is null when the descriptor has no ROM
            /// block.
            /// </summary>
            public NvBlockDescriptor(SerializationContext context, ComponentType ct, Component component, IGenComponent ComponentInstance, IGenNvBlockDescriptor NvBlock, out CalibrationParameter RomBlock)
            {
                this.RomBlockRef = null;
                RomBlock = null;

                this.DataLayerLinkList = OLEObjectMapper.createLink(NvBlock);
                this.NvBlockDescriptorName = NvBlock.ShortName;
                context.push("NvBlockDescriptor: " + this.NvBlockDescriptorName);
                this.Description = NvBlock.Description;
                // The RAM block data type is resolved against ComponentInstance.ComponentType,
                // while ct is passed separately as the ComponentType being built.
                DataType.createDataTypeRefs(context, ct, ComponentInstance.ComponentType, NvBlock.RamBlock.DataType, out this.DataTypeRef, out this.ApplicationDataTypeRef);
                IGenCalibrationPrototype cal = NvBlock.RomBlock;
                if (cal != null)
                {
                    // The descriptor name is passed to the calibration parameter together with the
                    // ROM block's own init value.
                    this.RomBlockRef = CalibrationParameter.createCalibrationPrototypeInfo (context, ct, ComponentInstance.ComponentType, cal, NvBlock.RomBlockInitValue, NvBlockDescriptorName);
                    RomBlock = this.RomBlockRef;
                }

                IGenConstant cons = NvBlock.RamBlockInitValue;
                if (cons != null)
                {
                    this.RamBlockInitValueRef = Constant.createConstant(context, cons, this.DataTypeRef, this.ApplicationDataTypeRef);
                }

                // Mappings are keyed as "mappingName::txPort::txElement::rxPort::rxElement", with
                // an empty part for a missing side; for example, a read-mirror-only mapping gives
                // "Blk.Rec[2]::PpMirror::Val::". SortedList.Add throws on a duplicate key.
                SortedList<string, NvBlockDataMapping> sl = new SortedList<string, NvBlockDataMapping>();
                foreach (IGenNvBlockDataMapping mapping in NvBlock.NvBlockDataMappings)
                {
                    NvBlockDataMapping nvb = new NvBlockDataMapping(context, ct, component, ComponentInstance, mapping, this.NvBlockDescriptorName);
                    string Key = nvb.NvBlockDataMappingName + "::";
                    if (nvb.TxPortDataElementRef != null)
                    {
                        Key += nvb.TxPortDataElementRef.PortPrototypeName;
                        Key += "::";
                        Key += nvb.TxPortDataElementRef.DataElementPrototypeName;
                    }
                    Key += "::";
                    if (nvb.RxPortDataElementRef != null)
                    {
                        Key += nvb.RxPortDataElementRef.PortPrototypeName;
                        Key += "::";
                        Key += nvb.RxPortDataElementRef.DataElementPrototypeName;
                    }
                    sl.Add(Key, nvb);
                }

                // The SortedList values come out in ascending key order, which fixes the output
                // order of the mappings.
                NvBlockDataMappingList = new List<NvBlockDataMapping> (sl.Values).ToArray();

                IGenNvMemoryBlock nvm = NvBlock.NvMemoryBlock;
                if (nvm != null)
                {
                    this.NvMBlockRef = new NvMBlock(nvm);
                }

                {
                    // Parameter group, dirty-flag support and cyclic trigger are read only for
                    // non-AR3 models, through the AR4 interfaces.
                    if (!IsAr3)
                    {
                        AR4.IGenNvBlockDataPrototype d = NvBlock.RamBlock as AR4.IGenNvBlockDataPrototype;
                        this.RamBlockParameterGroup = d.ParameterGroup;
                        this.SupportDirtyFlag = (NvBlock as AR4.IGenNvBlockDescriptor).SupportDirtyFlag;
                        AR4.IGenCyclicTrigger trigger = (NvBlock as AR4.IGenNvBlockDescriptor).CyclicTrigger;
                        // The cyclic trigger is linked only if context.cyclicTriggers already
                        // holds an entry under its short name; otherwise CyclicTriggerRef stays
                        // null. Those triggers must therefore be registered before descriptors are
                        // built.
                        if (trigger != null)
                        {
                            if (context.cyclicTriggers.ContainsKey(trigger.ShortName))
                            {
                                this.CyclicTriggerRef = context.cyclicTriggers [trigger.ShortName];
                            }
                        }

                    }
                    this.DataSets = NvBlock.DataSets;
                    this.RamBlockStatusControl = ((int)NvBlock.RamBlockStatusControl);
                    this.IsReadOnlyBlock = NvBlock.IsReadOnlyBlock;
                    this.RestoreAtStart = NvBlock.RestoreAtStart;
                    this.WriteOnlyOnce = NvBlock.WriteOnlyOnce;
                    this.StoreAtShutdown = NvBlock.StoreAtShutdown;

                    if (!IsAr3)
                    {
                        this.StoreCyclic = (NvBlock as AR4.IGenNvBlockDescriptor).StoreCyclic;
                        this.StoreImmediate = (NvBlock as AR4.IGenNvBlockDescriptor).StoreImmediate;
                        // When StoreImmediate is set, StoreAtShutdown is forced to false,
                        // overriding the value read a few lines earlier.
                        if (this.StoreImmediate)
                        {
                            this.StoreAtShutdown = false;
                        }

                        // Role-based port assignments are sorted by port short name; two
                        // assignments for the same port name would make Add throw.
                        SortedList<string, RoleBasedPortAssignment> ss = new SortedList<string, RoleBasedPortAssignment>();
                        foreach (AR4.IGenRoleBasedPortAssignment r in (NvBlock as AR4.IGenNvBlockDescriptor).GetRoleBasedPortAssignments())
                        {
                            RoleBasedPortAssignment rp = new RoleBasedPortAssignment (r);
                            ss.Add(r.PortPrototype.ShortName, rp);
                        }

                        this.RoleBasedPortAssignments = new List<RoleBasedPortAssignment> (ss.Values).ToArray();
                    }
                    // Pops the entry pushed at the start of this constructor; it runs on both the
                    // AR3 and AR4 paths.
                    context.pop();
                }
            }
        }

        /// <summary>
        /// One mapping between part of an NV block's RAM block and a port data element; its name is
        /// made from the descriptor name plus the record element, union element and array index.
        /// </summary>
        private class NvBlockDataMapping
        {
            public string NvBlockDataMappingName;
            public string Description;
            public PortDataElement RxPortDataElementRef;
            public PortDataElement TxPortDataElementRef;
            public int ArrayIndex;
            public string RecordElementName;
            public string UnionElementName;
            public string[] DataLayerLinkList;

            public NvBlockDataMapping(SerializationContext context, ComponentType ct, Component component, IGenComponent ComponentInstance, IGenNvBlockDataMapping NvBlockMapping, string NvBlockDescriptorName)
            {
                this.DataLayerLinkList = OLEObjectMapper.createLink(NvBlockMapping);
                // The name starts as the descriptor name and grows below; for example, "NvBlk"
                // with record "Rec" and index 3 becomes "NvBlk.Rec[3]", and a union element "U" as
                // well gives "NvBlk.Rec.U[3]".
                this.NvBlockDataMappingName = NvBlockDescriptorName;
                this.ArrayIndex = NvBlockMapping.ArrayIndex;
                IGenRecordElement re = NvBlockMapping.RecordElement;
                if (re != null)
                {
                    this.RecordElementName = re.ShortName;
                    this.NvBlockDataMappingName = this.NvBlockDataMappingName + "." + this.RecordElementName;
                }
                if (!IsAr3)
                {
                    AR4.IGenUnionElement u = ((AR4.IGenNvBlockDataMapping)NvBlockMapping).UnionElement;
                    if (u != null)
                    {
                        this.UnionElementName = u.ShortName;
                        this.NvBlockDataMappingName = this.NvBlockDataMappingName + "." + this.UnionElementName;
                    }
                }

                // An ArrayIndex of -1 adds no index suffix; any other value, including 0, appends
                // "[n]".
                if (this.ArrayIndex != -1)
                {
                    this.NvBlockDataMappingName = this.NvBlockDataMappingName + "[" + this.ArrayIndex + "]";
                }
                // The name pushed on the context is the full derived name, so it already includes
                // the record, union and index parts.
                context.push("NvBlockDataMapping: " + this.NvBlockDataMappingName);
                this.Description = NvBlockMapping.Description;
                // The read-NV-mirror side becomes the Tx reference (flag false) and the
                // written-NV-mirror side becomes the Rx reference (flag true); each side is
                // created only when both its port and its data element are present.
                if (NvBlockMapping.ReadNvMirrorPortProtoype != null && NvBlockMapping.ReadNvMirrorDataElementPrototype != null)
                {
                    this.TxPortDataElementRef = PortDataElement.createPortDataElement(context, component, ComponentInstance.ComponentType, NvBlockMapping.ReadNvMirrorPortProtoype, NvBlockMapping.ReadNvMirrorDataElementPrototype, false, false);
                }
                if (NvBlockMapping.WrittenNvMirrorPortProtoype != null && NvBlockMapping.WrittenNvMirrorDataElementPrototype != null)
                {
                    this.RxPortDataElementRef = PortDataElement.createPortDataElement(context, component, ComponentInstance.ComponentType, NvBlockMapping.WrittenNvMirrorPortProtoype, NvBlockMapping.WrittenNvMirrorDataElementPrototype, true, false);
                }
                context.pop();
            }
        }

        /// <summary>
        /// AR4 service dependency: a short name plus its role-based port assignments, sorted by
        /// port short name in the same way as for NV block descriptors.
        /// </summary>
        private class ServiceDependency
        {
            public string ServiceDependencyName;
            public RoleBasedPortAssignment[] RoleBasedPortAssignments;

            public ServiceDependency(AR4.IGenServiceDependency ServiceDependency)
            {
                this.ServiceDependencyName = ServiceDependency.ShortName;
                SortedList<string, RoleBasedPortAssignment> ss = new SortedList<string, RoleBasedPortAssignment>();
                // A duplicate port short name among the assignments would make SortedList.Add
                // throw.
                foreach(AR4.IGenRoleBasedPortAssignment r in ServiceDependency.GetRoleBasedPortAssignments())
                {
                    RoleBasedPortAssignment rp = new RoleBasedPortAssignment (r);
                    ss.Add(r.PortPrototype.ShortName, rp);
                }

                this.RoleBasedPortAssignments = new List<RoleBasedPortAssignment> (ss.Values).ToArray();
            }
        }

        /// <summary>
        /// Pairs a port prototype short name with its role string for service dependencies and NV
        /// block descriptors.
        /// </summary>
        private class RoleBasedPortAssignment
        {
            public string PortPrototypeName;
            public string Role;

            public RoleBasedPortAssignment (AR4.IGenRoleBasedPortAssignment RoleBasedPortAssignment)
            {
                this.PortPrototypeName = RoleBasedPortAssignment.PortPrototype.ShortName;
                this.Role = RoleBasedPortAssignment.Role;
            }
        }

        /// <summary>
        /// Holds a runnable's minimum start interval as two integers, a time value and a unit, with
        /// no checks.
        /// </summary>
        private class MinimumStartInterval
        {
            public int Time;
            public int Unit;
        }

        private partial class Runnable
        {
            /// <summary>
            /// Runnable's serializable fields; the triggers and the data and operation access
            /// points are Lists, while the mode points and the exclusive area and inter-runnable
            /// variable accesses are arrays.
            /// </summary>
            public string RunnableName;
            public string Description;
            public string Symbol;
            public bool Reentrant;
            public bool IsInitRunnable;
            public string[] DataLayerLinkList;
            public MinimumStartInterval MinimumStartInterval;
            public List<TriggerEvent> TriggerList;
            public List<PortDataElementAccessPoint> DataSendPointList;
            public List<PortDataElementAccessPoint> DataReceivePointList;
            public List<PortDataElementAccessPoint> DataWriteAccessList;
            public List<PortDataElementAccessPoint> DataReadAccessList;
            public PortModeGroupSwitchPoint[] ModeSwitchPointList;
            public PortModeGroupAccessPoint[] ModeAccessPointList;
            public List<PortOperationAccessPoint> ServerCallPointList;
            public List<PortOperationAccessPoint> ServerReturnPointList;
            /// <summary>
            /// Each entry's ExclusiveAreaRef comes from the per-instance cache, so runnables of one
            /// component instance that use the same area point to a single ExclusiveArea object.
            /// </summary>
            public ExclusiveAreaAccess[] ExclusiveAreaAccessList;
            /// <summary>
            /// The variable objects referenced here are shared per component instance through
            /// createInterRunnableVariable, and each access carries its own read and write flags.
            /// </summary>
            public InterRunnableVariableAccess[] InterRunnableVariableAccessList;
        }
    }
}
