/*
 * Converts generator API port and component objects into serializable records. A SignalPort is
 * built by first running the SubSignalPort constructor. That constructor settles the effective
 * connectivity from context.activeSignalPorts and context.systemSignals, derives an invalid value
 * and collects text-table mappings. It then either recurses into nested SubSignalPorts or gathers
 * COM signals. The SignalPort constructor adds port data element, E2E, signal-group, LdCom PDU and
 * queue or init-value data, reading fields the base already set. IsAr3 selects between the AUTOSAR
 * 3 indexed API and AUTOSAR 4 item sets.
 */
using System;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Collections.Generic;
using Vector.Velrono.MicrosarRteGenSerializer;
using Interop.DVGenAPILib;
using AR4 = Interop.DVGenAPILibAR4;
using System.Collections.Concurrent;
using System.Collections;

namespace Vector.Velrono.MicrosarRteGenSerializer
{
    public partial class MicrosarRteGenSerializer : IMicrosarRteGenSerializer
    {
        /// <summary>
        /// Top-level signal port record. The base constructor runs first, so PortConnectivity,
        /// TxRxPortsHaveDifferentRecordLayout and DataPrototypeMappingTable are already set when
        /// this constructor reads them.
        /// </summary>
        private class SignalPort : SubSignalPort
        {
            public bool IsInput;
            /// <summary>
            /// Set only for queued, non-nested ports; it stays 0 otherwise.
            /// </summary>
            public int QueueLength;
            public bool IsComposite;
            public bool IsNvSignalPort;
            /// <summary>
            /// Stays null rather than empty when no COM signal group is found; LdComPduList behaves
            /// the same way.
            /// </summary>
            public ComSignalGroup[] ComSignalGroupList;
            public LdComPdu[] LdComPduList;
            public PortDataElement PortDataElementRef;
            /// <summary>
            /// Null for queued or nested ports, and when neither the port nor its system signal
            /// supplies an initial value.
            /// </summary>
            public Constant InitValueRef;
            /// <summary>
            /// Created only for AUTOSAR 4 ports whose data element uses E2E protection and whose
            /// profile code differs from the code of GenE2EProfile_None.
            /// </summary>
            public E2EProtection E2EProtectionRef;

            public SignalPort(SerializationContext context, Component component, IGenComponentType componentType, IGenSignalPort SignalPort, Boolean IsNested, Boolean MeasurementActive, DataType DataTypeRef = null, ApplicationDataType ApplicationDataTypeRef = null)
              : base(context, component, componentType, SignalPort, IsNested, MeasurementActive, DataTypeRef, ApplicationDataTypeRef)
            {
                // Nested ports get no own port data element, so they stay non-queued, and the
                // IsNested checks below skip both the queue and the init-value branches for them.
                Boolean IsQueued = false;

                IsComposite = SignalPort.IsComposite();
                IsInput = SignalPort.IsInput();
                if (!IsNested)
                {
                    // Only top-level ports get a PortDataElement. Its IsQueued flag later decides
                    // between storing a queue length and an initial value.
                    PortDataElementRef = PortDataElement.createPortDataElement(context, component, componentType, SignalPort.PortPrototype, SignalPort.DataElementPrototype, IsInput, MeasurementActive);
                    IsQueued = PortDataElementRef.IsQueued;
                    DataTypeRef = PortDataElementRef.DataTypeRef;
                    ApplicationDataTypeRef = PortDataElementRef.ApplicationDataTypeRef;

                    if (!IsAr3)
                    {
                        if (PortDataElementRef.UsesE2EProtection)
                        {
                            // Enum values are turned into integer codes with GetHashCode, the same
                            // comparison style this class uses for connectivity values.
                            int SignalPortE2EProfile = ((AR4.IGenSignalPort)SignalPort).E2EProfile.GetHashCode();
                            if (SignalPortE2EProfile != AR4.GenE2EProfile.GenE2EProfile_None.GetHashCode())
                            {
                                E2EProtectionRef = new E2EProtection(SignalPortE2EProfile);
                            }
                        }

                        List<ComSignalGroup> SignalGroupList = new List<ComSignalGroup>();
                        AR4.IGenItemSet Items = ((AR4.IGenSignalPort)SignalPort).COMSignalGroups;
                        // Generator item sets are indexed from 1 to Count. Each signal group
                        // contributes one ComSignalGroup per name returned by GetVariantList, so a
                        // group with two variants yields two entries.
                        for (int i = 1; i <= Items.Count; i++)
                        {
                            String[] VariantList = GetVariantList(context, ((AR4.IGenVariantInfo)Items[i]));
                            for (int j = 0; j < VariantList.Length; j++)
                            {
                                ComSignalGroup ComSignalGroup = ComSignalGroup.createComSignalGroup(context, (AR4.IGenCOMSignalGroup)Items[i], VariantList[j]);
                                SignalGroupList.Add(ComSignalGroup);
                            }
                        }
                        if (SignalGroupList.Count > 0)
                        {
                            ComSignalGroupList = SignalGroupList.ToArray();
                        }

                        // Same variant expansion as for signal groups. The local list shadows the
                        // field of the same name, hence the explicit this. on assignment.
                        List<LdComPdu> LdComPduList = new List<LdComPdu>();
                        AR4.IGenItemSet _LdComPdus = ((AR4.IGenSignalPort)SignalPort).LdCOMPdus;
                        for (int i = 1; i <= _LdComPdus.Count; i++)
                        {
                            String[] VariantList = GetVariantList(context, ((AR4.IGenVariantInfo)_LdComPdus[i]));
                            for (int j = 0; j < VariantList.Length; j++)
                            {
                                LdComPdu LdComPdu = LdComPdu.createLdComPdu(context, (AR4.IGenLdCOMPdu)_LdComPdus[i], VariantList[j]);
                                LdComPduList.Add(LdComPdu);
                            }
                        }
                        if (LdComPduList.Count > 0)
                        {
                            this.LdComPduList = LdComPduList.ToArray();
                        }
                    }
                    else
                    {
                        // The AUTOSAR 3 API exposes groups by index and name only, and every group
                        // here is created with an empty variant name.
                        List<ComSignalGroup> ComSignalGroupList = new List<ComSignalGroup>();

                        for (int i = 1; i <= SignalPort.COMSignalGroupCount; i++)
                        {
                            ComSignalGroupList.Add(ComSignalGroup.createComSignalGroup(context, SignalPort, i, SignalPort.GetCOMSignalGroupName(i), ""));
                        }
                        if (ComSignalGroupList.Count > 0)
                        {
                            this.ComSignalGroupList = ComSignalGroupList.ToArray();
                        }
                    }
                }
                // Read for every port, nested or not.
                IsNvSignalPort = SignalPort.IsNvSignalPort();
                if (IsQueued && !IsNested)
                {
                    QueueLength = SignalPort.QueueLength;
                }
                if (!IsQueued && !IsNested)
                {
                    // A configured init value on the port takes precedence over any value taken
                    // from the system signal.
                    IGenConstant InitValue = SignalPort.InitValue;

                    if (InitValue != null)
                    {
                        InitValueRef = Constant.createConstant(context, InitValue, PortDataElementRef.DataTypeRef, PortDataElementRef.ApplicationDataTypeRef);
                    }
                    else
                    {
                        // The fallback applies only when all four conditions hold. The base
                        // constructor must have downgraded this port to unconnected while the
                        // generator still reports it connected. Both sides must share a record
                        // layout, and no text-table mapping may have been collected.
                        if (PortConnectivity.GetHashCode() == GenConnectivity.GenConnectivity_Unconnected.GetHashCode()
                          && SignalPort.PortConnectivity.GetHashCode() != GenConnectivity.GenConnectivity_Unconnected.GetHashCode()
                          && !TxRxPortsHaveDifferentRecordLayout
                          && DataPrototypeMappingTable == null
                        )
                        {
                            // The value comes from the opposite direction of the system signal: an
                            // input port uses the Tx init value, an output port the Rx init value.
                            if (SignalPort.IsInput())
                            {
                                InitValue = context.systemSignals[SignalPort.SystemSignal.ShortName].TxInitValue;
                            }
                            else
                            {
                                InitValue = context.systemSignals[SignalPort.SystemSignal.ShortName].RxInitValue;
                            }
                            if (InitValue != null)
                            {
                                InitValueRef = Constant.createConstant(context, InitValue, PortDataElementRef.DataTypeRef, PortDataElementRef.ApplicationDataTypeRef);
                            }
                        }
                    }
                }
            }
        }

        private partial class SubSignalPort
        {
            /// <summary>
            /// Builds the part of a signal port that also applies to elements of composite ports.
            /// It calls itself with IsNested true for each element, passing that element's
            /// implementation and application data types down.
            /// </summary>
            public SubSignalPort(SerializationContext context, Component component, IGenComponentType componentType, IGenSignalPort SignalPort, Boolean IsNested, Boolean MeasurementActive = false, DataType DataTypeRef = null, ApplicationDataType ApplicationDataTypeRef = null)
            {
                Boolean IsComposite = SignalPort.IsComposite();

                // Stored as an integer code and possibly downgraded to unconnected below.
                PortConnectivity = SignalPort.PortConnectivity.GetHashCode();
                SystemSignal systemSignal = SystemSignalInternal.createSystemSignal(context, SignalPort, IsComposite);

                // Set true below exactly when the connectivity gets downgraded to unconnected.
                WasConnected = false;

                // A port counts as connected when context.activeSignalPorts holds the key
                // ComponentTypeName::PortPrototypeName::DataElementPrototypeName, for example
                // Ct::Port::De.
                Boolean Connected = context.activeSignalPorts.ContainsKey(component.ComponentType.ComponentTypeName + "::" + SignalPort.PortPrototypeName + "::" + SignalPort.DataElementPrototypeName);
                // Measurement, NV ports and ports already reported uni- or bidirectional keep the
                // connectivity given by the generator.
                Boolean DoNotRelaxConnectivity = MeasurementActive || SignalPort.IsNvSignalPort() || PortConnectivity == GenConnectivity.GenConnectivity_BiDirectional.GetHashCode() || PortConnectivity == GenConnectivity.GenConnectivity_Unidirectional.GetHashCode();
                if (systemSignal != null)
                {
                    // relax Connectivity check if intraECU signal is unidirectional although it is bidirectional and if this signal port is the only connected signal port of the intraECU signal in this direction.
                    if (Connected && !DoNotRelaxConnectivity)
                    {
                        // An input port stays connected only if the system signal records an
                        // active Tx port; an output port stays connected only if it records an
                        // active Rx port.
                        if (SignalPort.IsInput())
                        {
                            Connected = context.systemSignals[systemSignal.SystemSignalName].ActiveTxSignalPort;
                        }
                        else
                        {
                            Connected = context.systemSignals[systemSignal.SystemSignalName].ActiveRxSignalPort;
                        }
                    }
                }
                // For example, a relaxable port missing from activeSignalPorts, or whose system
                // signal lacks an active port on the opposite side, ends up unconnected.
                if (!Connected && !DoNotRelaxConnectivity)
                {
                    PortConnectivity = GenConnectivity.GenConnectivity_Unconnected.GetHashCode();
                    WasConnected = true;
                }

                // Top-level ports resolve their data types here, overwriting the parameters.
                // Nested ports keep the types their parent passed in.
                if (!IsNested)
                {
                    DataType.createDataTypeRefs(context, component.ComponentType, componentType, SignalPort.DataElementPrototype.DataType, out DataTypeRef, out ApplicationDataTypeRef);
                }

                // InvalidValue
                if (DataTypeRef != null && DataTypeRef.UseInvalidValue)
                {
                    // The implementation type's invalid value wins over every other source.
                    InvalidValue = DataTypeRef.InvalidValue;
                }
                else if (ApplicationDataTypeRef != null && ApplicationDataTypeRef.UseInvalidValue)
                {
                    // Otherwise the application type's physical invalid value is converted to its
                    // internal form against the implementation type.
                    InvalidValue = ConstantElement.PhysicalToInternal(context, DataTypeRef, ApplicationDataTypeRef, ApplicationDataTypeRef.InvalidValue);
                }
                else if (DataTypeRef is ArrayDataType && !IsComposite)
                {
                    // Non-composite array ports without a whole-array invalid value get one string
                    // of space-separated values.
                    ArrayDataType arrayDataTypeRef = (DataTypeRef as ArrayDataType);

                    String baseInvalidValue = null;
                    int i = 0;
                    if (arrayDataTypeRef.ArrayBaseDataTypeRef.UseInvalidValue)
                    {
                        baseInvalidValue = arrayDataTypeRef.ArrayBaseDataTypeRef.InvalidValue;
                    }
                    else if (ApplicationDataTypeRef != null && ApplicationDataTypeRef.UseInvalidValue)
                    {
                        // The application invalid value string is written as the integer codes of
                        // its characters. The loop stops before the last character, which is then
                        // appended without a trailing space, so "AB" becomes "65 66". String
                        // concatenation treats a null InvalidValue as empty.
                        char[] invalidValueArr = ApplicationDataTypeRef.InvalidValue.ToCharArray();
                        for (i = 0; i < invalidValueArr.Length - 1; i++)
                        {
                            InvalidValue += ((int)invalidValueArr[i]) + " ";
                        }
                        // No trailing space
                        InvalidValue += ((int)invalidValueArr[i]);
                    }
                    else if (ApplicationDataTypeRef != null && ApplicationDataTypeRef.ArrayBaseDataTypeRef != null && ApplicationDataTypeRef.ArrayBaseDataTypeRef.UseInvalidValue)
                    {
                        // The application base type's physical invalid value is converted using
                        // the implementation array base type.
                        baseInvalidValue = ConstantElement.PhysicalToInternal(context, arrayDataTypeRef.ArrayBaseDataTypeRef, ApplicationDataTypeRef.ArrayBaseDataTypeRef, ApplicationDataTypeRef.ArrayBaseDataTypeRef.InvalidValue);
                    }
                    if (baseInvalidValue != null)
                    {
                        // The element invalid value is repeated ElementCount times; for example,
                        // base "0" with three elements gives "0 0 0".
                        for (i = 0; i < arrayDataTypeRef.ElementCount - 1; i++)
                        {
                            InvalidValue += baseInvalidValue + " ";
                        }
                        // No trailing space
                        InvalidValue += baseInvalidValue;
                    }
                }

                this.SignalPortName = SignalPort.ShortName;
                // SignalPort later reads this flag to decide whether the init-value fallback may
                // apply.
                this.TxRxPortsHaveDifferentRecordLayout = SignalPort.TxRxPortsHaveDifferentRecordLayout();
                // Ports downgraded to unconnected get no system signal reference and no text-table
                // mappings.
                if (systemSignal != null && PortConnectivity != GenConnectivity.GenConnectivity_Unconnected.GetHashCode())
                {
                    // Composite elements inside a nested port skip this step; every other port
                    // keeps the system signal.
                    if (!IsNested || !IsComposite)
                    {
                        SystemSignalRef = systemSignal;

                        // Text-table mappings are collected only for AUTOSAR 4, and not for NV
                        // block components.
                        if (!IsAr3 && component.ComponentType.RealizationType != GenCompRealizationType.GenCompRealizationType_NVBlockComponent.GetHashCode())
                        {
                            AR4.IGenSystemSignal SystemSignal = (AR4.IGenSystemSignal)SignalPort.SystemSignal;
                            AR4.IGenItemSet Items = SystemSignal.GetTexttableMappings();
                            for (int i = 1; i <= Items.Count; i++)
                            {
                                AR4.IGenTexttableMapping GenTextTableMapping = (AR4.IGenTexttableMapping)Items[i];
                                TextTableMapping TextTableMappingRef = null;
                                // Across every branch, the last TextTableMapping argument is true
                                // when an input port is SignalPort_First or an output port is
                                // SignalPort_Second. It is false in the opposite roles.
                                if (GenTextTableMapping.SignalPort_Second == SignalPort || GenTextTableMapping.SignalPort_First == SignalPort)
                                {
                                    // Bidirectional mappings apply to this port whichever side it
                                    // is on.
                                    if (GenTextTableMapping.MappingDirection == AR4.GenTexttableMappingDirection.GenTexttableMappingDirection_BiDirectional)
                                    {
                                        Boolean DiscardValue = false;
                                        if (SignalPort.IsInput() && GenTextTableMapping.SignalPort_First == SignalPort || !SignalPort.IsInput() && GenTextTableMapping.SignalPort_Second == SignalPort)
                                        {
                                            DiscardValue = true;
                                        }
                                        TextTableMappingRef = new TextTableMapping(context, component.ComponentType, componentType, GenTextTableMapping, DiscardValue);
                                    }
                                }

                                if (TextTableMappingRef == null)
                                {
                                    // A one-way mapping is used only where its direction matches
                                    // the port's role. For example, an input port that is
                                    // SignalPort_First of a OneWay_1_2 mapping gets no mapping.
                                    if (SignalPort.IsInput())
                                    {
                                        if (GenTextTableMapping.SignalPort_Second == SignalPort && GenTextTableMapping.MappingDirection == AR4.GenTexttableMappingDirection.GenTexttableMappingDirection_OneWay_1_2)
                                        {
                                            TextTableMappingRef = new TextTableMapping(context, component.ComponentType, componentType, GenTextTableMapping, false);
                                        }
                                        if (GenTextTableMapping.SignalPort_First == SignalPort && GenTextTableMapping.MappingDirection == AR4.GenTexttableMappingDirection.GenTexttableMappingDirection_OneWay_2_1)
                                        {
                                            TextTableMappingRef = new TextTableMapping(context, component.ComponentType, componentType, GenTextTableMapping, true);
                                        }
                                    }
                                    else
                                    {
                                        if (GenTextTableMapping.SignalPort_First == SignalPort && GenTextTableMapping.MappingDirection == AR4.GenTexttableMappingDirection.GenTexttableMappingDirection_OneWay_1_2)
                                        {
                                            TextTableMappingRef = new TextTableMapping(context, component.ComponentType, componentType, GenTextTableMapping, false);
                                        }
                                        if (GenTextTableMapping.SignalPort_Second == SignalPort && GenTextTableMapping.MappingDirection == AR4.GenTexttableMappingDirection.GenTexttableMappingDirection_OneWay_2_1)
                                        {
                                            TextTableMappingRef = new TextTableMapping(context, component.ComponentType, componentType, GenTextTableMapping, true);
                                        }
                                    }
                                }

                                if (TextTableMappingRef != null)
                                {
                                    // The table is created lazily, so it stays null for ports
                                    // without mappings, which SignalPort checks.
                                    if (DataPrototypeMappingTable == null)
                                    {
                                        DataPrototypeMappingTable = new SortedDictionary<string, DataPrototypeMapping>();
                                    }

                                    AR4.IGenSignalPort OtherSignalPort = null;
                                    if (GenTextTableMapping.SignalPort_First == SignalPort)
                                    {
                                        OtherSignalPort = GenTextTableMapping.SignalPort_Second;
                                    }
                                    else
                                    {
                                        OtherSignalPort = GenTextTableMapping.SignalPort_First;
                                    }

                                    // Entries are keyed by the other port's
                                    // ComponentName::ShortName. A second mapping to the same port
                                    // is reported through context.reportError, and the first
                                    // mapping is kept.
                                    string identifier = OtherSignalPort.ComponentName + "::" + OtherSignalPort.ShortName;

                                    if (DataPrototypeMappingTable.ContainsKey(identifier))
                                    {
                                        context.reportError(
                                            "Duplicated PortInterfaceMapping\n" +
                                            "Duplicated PortInterfaceMapping for connection from " + SignalPort.ComponentName + " " + SignalPort.PortPrototypeName 
                                            + " to " + OtherSignalPort.ComponentName + " "  + OtherSignalPort.PortPrototypeName);
                                    }
                                    else
                                    {
                                        DataPrototypeMappingTable.Add(identifier, TextTableMappingRef);
                                    }
                                }
                            }
                        }
                    }
                }

                // Elements or COM signals are gathered only for nested ports, and for ports whose
                // own or system signal connectivity is uni- or bidirectional.
                if (IsNested || PortConnectivity == GenConnectivity.GenConnectivity_Unidirectional.GetHashCode() || PortConnectivity == GenConnectivity.GenConnectivity_BiDirectional.GetHashCode()
                  || (SystemSignalRef != null && (SystemSignalRef.SignalConnectivity == GenConnectivity.GenConnectivity_BiDirectional.GetHashCode()
                  || SystemSignalRef.SignalConnectivity == GenConnectivity.GenConnectivity_Unidirectional.GetHashCode())))
                {
                    if (IsComposite)
                    {
                        // Elements are kept sorted by record OrderIndex or array index, so
                        // SubSignalPortList follows that order. SortedList.Add throws on a
                        // duplicate index.
                        SortedList<int, SubSignalPort> SubSignalPortList = new SortedList<int, SubSignalPort>();
                        IGenItemSet ComposSignalPorts = SignalPort.GetComposSignalPorts();
                        // The loop also ends once the bidirectional check below has cleared
                        // IsComposite.
                        for (int i = 1; i <= ComposSignalPorts.Count && IsComposite != false; i++)
                        {
                            IGenSignalPort SubSignalPort = (IGenSignalPort)ComposSignalPorts[i];
                            SubSignalPort SubSignalPortRef;
                            int SubSignalPortIndex;

                            if (SubSignalPort.RecordElement != null)
                            {
                                DataType DataTypeRef2 = null;
                                ApplicationDataType ApplicationDataTypeRef2 = null;

                                SubSignalPortIndex = SubSignalPort.RecordElement.OrderIndex;
                                // Record elements take the data type at their OrderIndex from the
                                // parent's record type and, where present, the matching
                                // application element.
                                DataTypeRef2 = (DataTypeRef as RecordDataType).RecordElementList[SubSignalPortIndex].DataTypeRef;
                                if (ApplicationDataTypeRef != null)
                                {
                                    ApplicationDataTypeRef2 = ApplicationDataTypeRef.RecordElementList[SubSignalPortIndex];
                                }

                                SubSignalPortRef = new SubSignalPort(context, component, componentType, SubSignalPort, true, MeasurementActive, DataTypeRef2, ApplicationDataTypeRef2);

                            }
                            else
                            {
                                DataType ArrayBaseDataType = null;
                                ApplicationDataType ApplicationArrayBaseDataType = null;

                                ArrayBaseDataType = (DataTypeRef as ArrayDataType).ArrayBaseDataTypeRef;
                                if (ApplicationDataTypeRef != null)
                                {
                                    ApplicationArrayBaseDataType = ApplicationDataTypeRef.ArrayBaseDataTypeRef;
                                }
                                // For an array element whose system signal is bidirectional, the
                                // first Tx port whose enclosing port is not composite supplies the
                                // system signal. The whole port is then treated as non-composite:
                                // the loop stops and SubSignalPortList stays unset, although the
                                // current element is still added to the local list.
                                if (SubSignalPort.SystemSignal != null && SubSignalPort.SystemSignal.SignalConnectivity == GenConnectivity.GenConnectivity_BiDirectional)
                                {
                                    IGenItemSet ConnectedSignalPorts = SubSignalPort.SystemSignal.GetTxSignalPorts();
                                    for (int j = 1; j <= ConnectedSignalPorts.Count; j++)
                                    {
                                        IGenSignalPort ConnectedSignalPort = (IGenSignalPort)ConnectedSignalPorts[j];
                                        IGenSignalPort EnclosingSignalPort = ConnectedSignalPort.GetEnclosingSignalPort();
                                        if (!EnclosingSignalPort.IsComposite())
                                        {
                                            SystemSignalRef = new SystemSignal(EnclosingSignalPort.SystemSignal, false);
                                            IsComposite = false;
                                            break;
                                        }
                                    }
                                }

                                SubSignalPortRef = new SubSignalPort(context, component, componentType, SubSignalPort, true, MeasurementActive, ArrayBaseDataType, ApplicationArrayBaseDataType);
                                SubSignalPortIndex = SubSignalPort.ArrayIndex;
                            }

                            SubSignalPortList.Add(SubSignalPortIndex, SubSignalPortRef);
                        }
                        if (IsComposite == true)
                        {
                            this.SubSignalPortList = (new System.Collections.Generic.List<SubSignalPort>(SubSignalPortList.Values)).ToArray();
                        }
                    }
                    else
                    {
                        // COM signals are collected only for non-composite ports.
                        if (!IsAr3)
                        {
                            AR4.IGenSignalPort _SignalPort = (AR4.IGenSignalPort)SignalPort;

                            List<ComSignal> foundComSignalList = new List<ComSignal>();
                            AR4.IGenItemSet GenCOMSignals = _SignalPort.COMSignals;
                            for (int i = 1; i <= GenCOMSignals.Count; i++)
                            {
                                // Top-level ports build COM signals through createComSignal with
                                // the context. Nested ports use the plain ComSignal constructor
                                // with the signal's short name.
                                if (!IsNested)
                                {
                                    String[] VariantList = GetVariantList(context, ((AR4.IGenVariantInfo)GenCOMSignals[i]));
                                    for (int j = 0; j < VariantList.Length; j++)
                                    {
                                        ComSignal ComSignal = ComSignal.createComSignal(context, (AR4.IGenCOMSignal)GenCOMSignals[i], VariantList[j]);
                                        foundComSignalList.Add(ComSignal);
                                    }
                                }
                                else
                                {
                                    String[] VariantList = GetVariantList(context, ((AR4.IGenVariantInfo)GenCOMSignals[i]));
                                    for (int j = 0; j < VariantList.Length; j++)
                                    {
                                        AR4.IGenCOMSignal GenCOMSignal = (AR4.IGenCOMSignal)GenCOMSignals[i];
                                        string COMSignalName = GenCOMSignal.ShortName;
                                        foundComSignalList.Add(new ComSignal(GenCOMSignal, COMSignalName, VariantList[j]));
                                    }
                                }
                            }
                            if (foundComSignalList.Count > 0)
                            {
                                ComSignalList = foundComSignalList.ToArray();
                            }
                        }
                        else
                        {
                            // AUTOSAR 3 COM signals are read by 1-based index and name, each with
                            // an empty variant name.
                            List<ComSignal> foundComSignalList = new List<ComSignal>();
                            for (int i = 1; i <= SignalPort.COMSignalCount; i++)
                            {
                                if (!IsNested)
                                {
                                    foundComSignalList.Add(ComSignal.createComSignal(context, SignalPort.GetCOMSignalName(i), ""));
                                }
                                else
                                {
                                    foundComSignalList.Add(new ComSignal((SignalPort.GetCOMSignalName(i)), ""));
                                }

                            }
                            if (foundComSignalList.Count > 0)
                            {
                                ComSignalList = foundComSignalList.ToArray();
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Serializable record for one component instance or, through the second constructor, for a
        /// component type without an instance.
        /// </summary>
        private class Component
        {
            public String ComponentInstanceName;
            public ComponentType ComponentType;
            public Boolean CTCalibrationSupport;
            /// <summary>
            /// Set only for AUTOSAR 3, and only when the instance has an OS application.
            /// </summary>
            public OsApplication OsApplicationRef;

            public OperationPort[] OperationPorts;
            public ModePort[] ModePorts;
            public SignalPort[] SignalPorts;
            public CalibrationPort[] CalibrationPorts;

            /// <summary>
            /// push and pop bracket the work, so the context carries the instance name while the
            /// component type is built. Ports are created later by createPorts.
            /// </summary>
            public Component(SerializationContext context, IGenComponent ComponentInstance, IGenECUProject ECUProject)
            {
                ComponentInstanceName = ComponentInstance.ShortName;

                context.push("ComponentName: " + ComponentInstanceName);
                // The component passes itself so the component type can refer back to it.
                ComponentType = new ComponentType(context, ComponentInstance.ComponentType, ComponentInstance, this, ECUProject);

                if (IsAr3)
                {
                    CTCalibrationSupport = ComponentInstance.CTCalibrationSupport;
                    IGenOsApplication GenOsApplication = ComponentInstance.GetOsApplication();
                    if (GenOsApplication != null)
                    {
                        OsApplicationRef = OsApplication.createOsApplication(context, GenOsApplication);
                    }
                }

                context.pop();
            }

            /// <summary>
            /// Must run after a constructor has set ComponentType, since each SignalPort reads
            /// component.ComponentType. Each port array is assigned even when empty.
            /// </summary>
            public void createPorts(SerializationContext context, IGenComponent ComponentInstance, Boolean MeasurementActive)
            {
                List<SignalPort> SignalPortList = new List<SignalPort>();
                IGenItemSet GenSignalPorts = ComponentInstance.GetSignalPorts();
                for (int i = 1; i <= GenSignalPorts.Count; i++)
                {
                    // Each signal port starts as top-level, and the port itself creates its nested
                    // elements.
                    SignalPortList.Add(new SignalPort(context, this, ComponentInstance.ComponentType, (IGenSignalPort)GenSignalPorts[i], false, MeasurementActive, null, null));
                }
                SignalPorts = SignalPortList.ToArray();

                List<OperationPort> OperationPortList = new List<OperationPort>();
                IGenItemSet GenOperationPorts = ComponentInstance.GetOperationPorts();
                for (int i = 1; i <= GenOperationPorts.Count; i++)
                {
                    OperationPortList.Add(new OperationPort(context, (IGenOperationPort)GenOperationPorts[i]));
                }
                OperationPorts = OperationPortList.ToArray();

                SortedList<string, ModePort> ModePortList = new SortedList<string, ModePort>();
                IGenItemSet GenModePorts = ComponentInstance.GetModePorts();
                for (int i = 1; i <= GenModePorts.Count; i++)
                {
                    ModePort ModePort = new ModePort(context, this, (IGenModePort)GenModePorts[i]);
                    // Keys have the form PortPrototypeName::ModeDeclarationGroupPrototypeName::Rx
                    // or ::Tx, so ModePorts comes out in key order. A duplicate key makes
                    // SortedList.Add throw.
                    ModePortList.Add((ModePort.PortPrototypeName + "::" + ModePort.ModeDeclarationGroupPrototypeName) + (ModePort.IsInput ? "::Rx" : "::Tx"), ModePort);
                }
                ModePorts = (new List<ModePort>(ModePortList.Values)).ToArray();
            }

            /// <summary>
            /// Type-only variant with no instance, ECU project, ports, calibration flag or OS
            /// application.
            /// </summary>
            public Component(SerializationContext context, IGenComponentType ct)
            {
                context.push("ComponentTypeName: " + ct.ShortName);
                ComponentType = new ComponentType(context, ct, null, this, null);
                context.pop();

            }
        }

        private partial class SystemInfo
        {
            /// <summary>
            /// Top-level record combining serializer metadata, ECU settings, components and the
            /// lookup tables.
            /// </summary>
            public String Serializer;
            public String SerializerVersion;
            public GenerationParameters GenerationParameters;
            public String ECUName;
            public Boolean EnableVFBTracing;
            public Boolean ActivateMeasurement;
            public Boolean UseXCPEvents;
            public Boolean EnforceIOC;
            public int A2LVersion;
            public int CalibrationSupport;
            public int CalibrationBufferSize;

            public MultiCoreSettings MultiCoreSettings;
            public PlatformSettings PlatformSettings;

            public String[] VFBTraceFunctionList;

            /// <summary>
            /// Sorted dictionaries keep the serialized tables ordered by their string keys.
            /// </summary>
            public SortedDictionary<string, DataType> DataTypeTable;

            public SortedDictionary<string, ApplicationDataType> ApplicationDataTypeTable;

            public SortedDictionary<string, ModeGroup> ModeGroupTable;

            public SortedDictionary<string, Task> TaskTable;

            public Component[] Components;

            public SortedDictionary<string, LdComPdu> LdComPduTable;
            public SortedDictionary<string, ComSignal> ComSignalTable;
            public SortedDictionary<string, ComSignalGroup> ComSignalGroupTable;
            public Boolean IsAUTOSAR3Rte;
            public Int32 Type;
            public string[] DataLayerLinkList;
        }

        private class E2EProtection
        {
            /// <summary>
            /// Holds the profile as the integer code computed in SignalPort.
            /// </summary>
            public Int32 E2EProfile;

            public E2EProtection(int Profile)
            {
                E2EProfile = Profile;
            }
        }

        public class MultiCoreSettings
        {
            public Int32 NumCores;
            public MultiCoreSettings(IGenECUProject ecuProject)
            {
                // Copied once from the ECU project when the settings are constructed.
                NumCores = ecuProject.NumberOfCores;
            }
        }
    }
}
