/*
 * Builds the records that serialize port data elements, their runnable access points, system
 * signals, COM signals, COM signal groups and LdCom PDUs from the DVGenAPI model objects. Each
 * type copies values from an interop object in its constructor. A static create method first looks
 * in a dictionary on SerializationContext under a "::"-joined key, so each item is built once and
 * later calls get the same instance. Creating access points fills context.activeSignalPorts. The
 * system signal constructor reads that dictionary once to set its active Tx/Rx flags, so access
 * points have to be processed first for those flags to count them. Enum values are kept as Int32
 * through GetHashCode, and interop collections are walked with 1-based indexes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using Interop.DVGenAPILib;
using AR4 = Interop.DVGenAPILibAR4;

namespace Vector.Velrono.MicrosarRteGenSerializer
{
    public partial class MicrosarRteGenSerializer : IMicrosarRteGenSerializer
    {
        /// <summary>
        /// Pairs a PortDataElement with one runnable's access to it. It holds the access kind,
        /// acknowledge mode and timeout read from the model as plain integers.
        /// </summary>
        private class PortDataElementAccessPoint
        {
            public Int32 AccessType;
            public Int32 TxAckMode;
            public Int32 Timeout;
            public Int32 TimeoutUnit;
            /// <summary>
            /// Back reference to the shared element, which also lists this access point in one of
            /// its four lists.
            /// </summary>
            public PortDataElement PortDataElementRef;

            /// <summary>
            /// Private, so access points come only from createPortDataElementAccessPoint, which
            /// also registers them on the element. TxAckMode is read only for senders; for
            /// receivers it stays 0.
            /// </summary>
            private PortDataElementAccessPoint( PortDataElement pde, IGenRunnableDataAccess AccessPoint, Boolean IsSender )
            {
                PortDataElementRef = pde;
                AccessType = AccessPoint.AccessType.GetHashCode();
                if( IsSender )
                {
                    TxAckMode = AccessPoint.TxAcknowledgeMode.GetHashCode();
                }
                Timeout = AccessPoint.TimeOut;
                TimeoutUnit = AccessPoint.TimeOutUnit.GetHashCode();
            }

            /// <summary>
            /// Gets or creates the element for this access's port and data element with IsInput set
            /// to !IsSender. A sender therefore maps to the "::Tx" element and a receiver to the
            /// "::Rx" one. It then builds the access point, marks the port active and files the
            /// point into one list chosen by IsImplicit and IsSender.
            /// </summary>
            public static PortDataElementAccessPoint createPortDataElementAccessPoint( SerializationContext context, Component component, IGenComponentType componentType, IGenRunnableDataAccess AccessPoint, Boolean IsImplicit, Boolean IsSender )
            {
                IGenPortPrototype pPrototype = AccessPoint.PortPrototype;
                IGenDataElementPrototype dePrototype = AccessPoint.DataElementPrototype;

                PortDataElement pde = PortDataElement.createPortDataElement( context, component, componentType, pPrototype, dePrototype, !IsSender );

                PortDataElementAccessPoint pdeap = new PortDataElementAccessPoint( pde, AccessPoint, IsSender );
                // The active-port key uses the component type name, while the element cache uses
                // the instance name, so all instances of one type share a single marker, e.g.
                // "TypeA::PpOut::Value".
                string portname = component.ComponentType.ComponentTypeName + "::" + pde.PortPrototypeName + "::" + pde.DataElementPrototypeName;
                // Only presence matters, since SystemSignalInternal reads this key with
                // ContainsKey, so a repeated access adds nothing.
                if( !context.activeSignalPorts.ContainsKey( portname ) )
                {
                    context.activeSignalPorts.Add( portname, true );
                }
                // Implicit accesses go to the read/write lists and explicit ones to the
                // send/receive point lists. PortDataElement creates only the two lists of its own
                // direction, and that direction comes from !IsSender, so the list chosen here is
                // always one of them.
                if( IsImplicit )
                {
                    if( IsSender )
                    {
                        pde.DataWriteAccessList.Add( pdeap );
                    }
                    else
                    {
                        pde.DataReadAccessList.Add( pdeap );
                    }
                }
                else
                {
                    if( IsSender )
                    {
                        pde.DataSendPointList.Add( pdeap );
                    }
                    else
                    {
                        pde.DataReceivePointList.Add( pdeap );
                    }
                }
                return pdeap;
            }

        }

        /// <summary>
        /// Serializable view of one data element on one port of one component instance, in one
        /// direction. Receiver-only and sender-only settings are filled only for the matching
        /// direction and keep their defaults otherwise.
        /// </summary>
        private class PortDataElement
        {
            public string PortPrototypeName;
            public string DataElementPrototypeName;
            public string Description;
            public string PortInterfaceName;
            public DataType DataTypeRef;
            public ApplicationDataType ApplicationDataTypeRef;
            public bool IsInput;
            public bool IsService;
            public bool IsQueued;
            public bool EnableTakeAddress;
            public bool UseIndirectAPI;
            public string PortPrototypeDescription;
            public Int32 CalibrationAccess;
            public string[] DataLayerLinkList;
            public Constant InitValueRef;
            public Int32 HandleInvalid;
            public bool CanInvalidate;
            public bool UsesE2EProtection;
            public bool EnableUpdate;
            public string AliveTimeout;
            public bool HandleNeverReceived;
            public Int32 RxFilter;
            public bool UsesTxAcknowledge;
            public Int32 TxAcknowledgeTimeOut;
            public Int32 TxAcknowledgeTimeOutUnit;
            public bool IsNvPort;
            /// <summary>
            /// DataReadAccessList and DataReceivePointList are created only for receiver elements
            /// and stay null on senders.
            /// </summary>
            public List<PortDataElementAccessPoint> DataReadAccessList;
            /// <summary>
            /// DataWriteAccessList and DataSendPointList are created only for sender elements and
            /// stay null on receivers.
            /// </summary>
            public List<PortDataElementAccessPoint> DataWriteAccessList;
            public List<PortDataElementAccessPoint> DataSendPointList;
            public List<PortDataElementAccessPoint> DataReceivePointList;
            /// <summary>
            /// Filled only for AUTOSAR 4 models whose port is not invariant; null otherwise.
            /// </summary>
            public string[] PredefinedVariants;


            /// <summary>
            /// Private; createPortDataElement is the only way in, so each cache key maps to one
            /// instance.
            /// </summary>
            private PortDataElement( SerializationContext context, Component component, IGenComponentType componentType,
                                     IGenPortPrototype PortPrototype, IGenDataElementPrototype DataElementPrototype, Boolean IsInput, Boolean MeasurementActive = false  )
            {
                DataLayerLinkList = OLEObjectMapper.createLink( DataElementPrototype, PortPrototype );
                PortPrototypeName = PortPrototype.ShortName;
                this.IsInput = IsInput;
                DataElementPrototypeName = DataElementPrototype.ShortName;
                // The push here and the pop at the end bracket the whole build, so messages from
                // nested create calls carry this port and element. Any new early return has to pop
                // as well.
                context.push("Port: " + PortPrototypeName + " DataElement: " + DataElementPrototypeName );
                Description = DataElementPrototype.Description;
                PortInterfaceName = PortPrototype.GetPortInterfaceName();
                // Variant info exists only on the AR4 interface, so AR3 models skip it and
                // PredefinedVariants stays null.
                if( !IsAr3 )
                {
                    AR4.IGenVariantInfo gVariant = PortPrototype as AR4.IGenVariantInfo;
                    if( !gVariant.IsInvariant() )
                    {
                        PredefinedVariants = GetVariantList( context, gVariant );
                    }
                }
                // Fills both type references through out parameters. Constant.createConstant below
                // needs them, so this step has to come before the init value is read.
                DataType.createDataTypeRefs( context, component.ComponentType, componentType, DataElementPrototype.DataType,
                    out DataTypeRef, out ApplicationDataTypeRef );
                IsService = PortPrototype.IsServicePort();
                IsQueued = DataElementPrototype.IsQueued;
                EnableTakeAddress = PortPrototype.EnableTakeAddress;
                UseIndirectAPI = PortPrototype.UseIndirectAPI;
                PortPrototypeDescription = PortPrototype.Description;
                CalibrationAccess = DataElementPrototype.CalibrationAccess.GetHashCode();
                // The port is marked active here only when the caller asks for measurement and the
                // element has calibration access other than NONE. The indexer adds the key or
                // overwrites it.
                if( MeasurementActive && CalibrationAccess != GenCalibrationAccess.GenCalibrationAccess_NONE.GetHashCode() )
                {
                    string portname = component.ComponentType.ComponentTypeName + "::" + PortPrototypeName + "::" + DataElementPrototypeName;
                    context.activeSignalPorts[portname] = true;
                }
                // The init value is kept only if it is an IGenConstant; anything else leaves
                // InitValueRef null.
                IGenConstant initVal = PortPrototype.get_InitValue( DataElementPrototype ) as IGenConstant;
                if( initVal != null ) InitValueRef = Constant.createConstant( context, initVal, DataTypeRef, ApplicationDataTypeRef );
                UsesE2EProtection = PortPrototype.get_UsesE2EProtection( DataElementPrototype );
                // Receivers read invalid handling, alive timeout, never-received handling, the Rx
                // filter and the update flag. Senders read whether they can invalidate and their
                // transmit acknowledge settings.
                if( IsInput )
                {
                    HandleInvalid = PortPrototype.get_HandleInvalid( DataElementPrototype ).GetHashCode();
                    AliveTimeout = PortPrototype.get_AliveTimeout( DataElementPrototype );
                    HandleNeverReceived = PortPrototype.get_HandleNeverReceived( DataElementPrototype );
                    RxFilter = PortPrototype.get_RxFilter( DataElementPrototype ).GetHashCode();
                    EnableUpdate = PortPrototype.get_EnableUpdate( DataElementPrototype );
                    DataReadAccessList = new List<PortDataElementAccessPoint>();
                    DataReceivePointList = new List<PortDataElementAccessPoint>();
                }
                else
                {
                    CanInvalidate = PortPrototype.get_CanInvalidate( DataElementPrototype );
                    UsesTxAcknowledge = PortPrototype.get_UsesTxAcknowledge( DataElementPrototype );
                    TxAcknowledgeTimeOut = PortPrototype.get_TxAcknowledgeTimeOut( DataElementPrototype );
                    TxAcknowledgeTimeOutUnit = PortPrototype.get_TxAcknowledgeTimeOutUnit( DataElementPrototype ).GetHashCode();
                    DataWriteAccessList = new List<PortDataElementAccessPoint>();
                    DataSendPointList = new List<PortDataElementAccessPoint>();
                }
                IsNvPort = PortPrototype.IsNvSignalPort();
                // Must stay paired with the push above so the context stack is balanced for the
                // next element.
                context.pop();
            }

            /// <summary>
            /// Returns the cached element for this instance, port, data element and direction,
            /// building it only on the first request. For example, instance "Inst1", port
            /// "PpSpeed", element "Value" and IsInput true give the key
            /// "Inst1::PpSpeed::Value::Rx". MeasurementActive only takes effect on that first
            /// build; a later call with true on a cached element does not mark the port active.
            /// </summary>
            public static PortDataElement createPortDataElement( SerializationContext context, Component component, IGenComponentType componentType,
                                                                 IGenPortPrototype PortPrototype, IGenDataElementPrototype DataElementPrototype, Boolean IsInput, Boolean MeasurementActive = false )
            {
                string name = component.ComponentInstanceName + "::" + PortPrototype.ShortName + "::" + DataElementPrototype.ShortName;
                name += IsInput ? "::Rx" : "::Tx";
                PortDataElement pde = null;
                if( context.portDataElements.ContainsKey( name ) )
                {
                    pde = context.portDataElements[name];
                }
                else
                {
                    pde = new PortDataElement( context, component, componentType, PortPrototype, DataElementPrototype, IsInput, MeasurementActive );
                    context.portDataElements[name] = pde;
                }

                return pde;
            }
        }

        /// <summary>
        /// Wraps a SystemSignal with facts gathered from all signal ports of the underlying system
        /// signal. It records whether any Tx or Rx port is an active port, and the first init value
        /// found for each direction.
        /// </summary>
        private class SystemSignalInternal
        {
            public SystemSignal SystemSignal;
            public Boolean ActiveTxSignalPort;
            public Boolean ActiveRxSignalPort;
            public IGenConstant TxInitValue;
            public IGenConstant RxInitValue;

            /// <summary>
            /// Starts from the given port's own init value for its direction, then scans the Tx
            /// ports and then the Rx ports of the system signal.
            /// </summary>
            private SystemSignalInternal( SerializationContext context, IGenSignalPort signalPort, Boolean isComposite )
            {
                IGenSystemSignal systemSignal = signalPort.SystemSignal;
                SystemSignal = new SystemSignal( systemSignal, isComposite );
                Boolean isInput = signalPort.IsInput();
                IGenConstant initVal = signalPort.InitValue;
                if( initVal != null )
                {
                    if( isInput )
                    {
                        RxInitValue = initVal;
                    }
                    else
                    {
                        TxInitValue = initVal;
                    }
                }
                IGenItemSet signalPorts = systemSignal.GetTxSignalPorts();
                for( Int32 i = 1; i <= signalPorts.Count; i++ )
                {
                    IGenSignalPort sp = signalPorts[i] as IGenSignalPort;
                    string ctn = sp.ComponentTypeName;
                    // When SymbolProps of the port's component type is non-empty, it replaces the
                    // component type name in the key. The key is then looked up among those
                    // written by createPortDataElementAccessPoint and PortDataElement.
                    if( !sp.ComponentType.SymbolProps.Equals( "" ) )
                    {
                        ctn = sp.ComponentType.SymbolProps;
                    }
                    string portname = ctn + "::" + sp.PortPrototypeName + "::" + sp.DataElementPrototypeName;
                    // Once true, the flag stays true. activeSignalPorts is read only at this
                    // moment, so ports marked after this object is built are not seen.
                    ActiveTxSignalPort = ActiveTxSignalPort || context.activeSignalPorts.ContainsKey( portname );
                    // The first non-null init value wins, and a value taken from the given port
                    // above is never replaced.
                    if( TxInitValue == null )
                        if( ( initVal = sp.InitValue ) != null )
                        {
                            TxInitValue = initVal;
                        }
                    // Stops the scan early once both the active flag and an init value are known,
                    // since neither can change after that.
                    if( ActiveTxSignalPort && TxInitValue != null )
                        break;
                }
                signalPorts = systemSignal.GetRxSignalPorts();
                for( Int32 i = 1; i <= signalPorts.Count; i++ )
                {
                    IGenSignalPort sp = signalPorts[i] as IGenSignalPort;
                    string ctn = sp.ComponentTypeName;
                    if( !sp.ComponentType.SymbolProps.Equals( "" ) )
                    {
                        ctn = sp.ComponentType.SymbolProps;
                    }
                    string portname = ctn + "::" + sp.PortPrototypeName + "::" + sp.DataElementPrototypeName;
                    // Same rules as the Tx loop, applied to the receiving ports.
                    ActiveRxSignalPort = ActiveRxSignalPort || context.activeSignalPorts.ContainsKey( portname );
                    if( RxInitValue == null )
                        if( ( initVal = sp.InitValue ) != null )
                        {
                            RxInitValue = initVal;
                        }
                    if( ActiveRxSignalPort && RxInitValue != null )
                        break;
                }
            }

            /// <summary>
            /// Returns the SystemSignal shared by every port of the same system signal, keyed by
            /// its short name, or null when the port has no system signal. The wrapper is built
            /// only on the first request for a name. Its isComposite flag and init values come from
            /// that first call, and later calls with another port or flag get the same result.
            /// </summary>
            public static SystemSignal createSystemSignal( SerializationContext context, IGenSignalPort signalPort, Boolean isComposite )
            {
                IGenSystemSignal systemSignal = signalPort.SystemSignal;
                if( systemSignal != null )
                {
                    string systemSignalName = signalPort.SystemSignal.ShortName;
                    if( !context.systemSignals.ContainsKey( systemSignalName ) )
                    {
                        context.systemSignals.Add( systemSignalName, new SystemSignalInternal( context, signalPort, isComposite ) );
                    }
                    return context.systemSignals[systemSignalName].SystemSignal;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Name, connectivity and length of one system signal.
        /// </summary>
        private class SystemSignal
        {
            public string SystemSignalName;
            public Int32 SignalConnectivity;
            public Int32 Length;

            public SystemSignal( IGenSystemSignal SystemSignal, Boolean IsComposite )
            {
                SystemSignalName = SystemSignal.ShortName;
                SignalConnectivity = SystemSignal.SignalConnectivity.GetHashCode();
                // Length is read only for non-composite signals with some connectivity; otherwise
                // it stays 0.
                if( !IsComposite && SystemSignal.SignalConnectivity != GenConnectivity.GenConnectivity_none )
                {
                    Length = SystemSignal.Length;
                }
            }
        }

        /// <summary>
        /// Name and kind of one data transformation applied to a COM signal, signal group or LdCom
        /// PDU.
        /// </summary>
        private class Transformer
        {
            public string TransformerName;
            public Int32 TransformationKind;
            public Transformer(AR4.IGenDataTransformation Transformer)
            {
                TransformerName = Transformer.ShortName;
                TransformationKind = Transformer.TransformationKind.GetHashCode();
            }
        }

        /// <summary>
        /// A COM signal under one predefined variant, with the name of its mapped I-signal and its
        /// transformations.
        /// </summary>
        private class ComSignal
        {
            public string ComSignalName;
            public string ISignalName;
            public Transformer[] TransformerList;
            public string PredefinedVariant;

            /// <summary>
            /// Transformations are read with 1-based indexes. TransformerList stays null rather
            /// than empty when there are none.
            /// </summary>
            public ComSignal( AR4.IGenCOMSignal ComSignal, string comSignalName, string variant)
            {
                ComSignalName = comSignalName;
                ISignalName = ComSignal.ISignalMappingRef;
                PredefinedVariant = variant;
                List<Transformer> _transformer = new List<Transformer>();
                AR4.IGenItemSet dt = ComSignal.DataTransformations;
                for( Int32 i = 1; i <= dt.Count; i++ )
                {
                    _transformer.Add( new Transformer( dt[i] as AR4.IGenDataTransformation ) );
                }
                if( _transformer.Count > 0 )
                {
                    TransformerList = _transformer.ToArray();

                }
            }

            /// <summary>
            /// Used when only the name is known, so ISignalName and TransformerList stay null.
            /// </summary>
            public ComSignal( string comSignalName, string variant )
            {
                ComSignalName = comSignalName;
                PredefinedVariant = variant;
            }

            /// <summary>
            /// Cached under "name::variant", e.g. "SigA::V1". The same signal under two variants
            /// gives two entries, while repeated calls for one pair return the first instance.
            /// </summary>
            public static ComSignal createComSignal( SerializationContext context, AR4.IGenCOMSignal GenComSignal, string variant)
            {
                string name = GenComSignal.ShortName;
                string resName = name + "::" + variant;
                ComSignal comSignal = null;
                if( context.comSignals.ContainsKey( resName ) )
                {
                    comSignal = context.comSignals[resName];
                }
                else
                {
                    comSignal = new ComSignal( GenComSignal, name, variant );
                    context.comSignals[resName] = comSignal;
                }
                return comSignal;
            }

            /// <summary>
            /// Shares the cache and key form of the other overload. A signal first created here by
            /// name alone keeps no I-signal or transformers even if the model-based overload is
            /// later called for the same key. The reverse also holds.
            /// </summary>
            public static ComSignal createComSignal( SerializationContext context, string GenComSignal, string variant )
            {
                string name = GenComSignal;
                string resName = name + "::" + variant;
                ComSignal comSignal = null;
                if( context.comSignals.ContainsKey( resName ) )
                {
                    comSignal = context.comSignals[resName];
                }
                else
                {
                    comSignal = new ComSignal( name, variant );
                    context.comSignals[resName] = comSignal;
                }
                return comSignal;
            }

            /// <summary>
            /// Returns the context's live dictionary, not a copy, so entries come out sorted by
            /// key.
            /// </summary>
            public static SortedDictionary<string, ComSignal> getAllComSignals( SerializationContext context )
            {
                return context.comSignals;
            }
        }

        /// <summary>
        /// One member signal of a COM signal group.
        /// </summary>
        private class ComGroupSignal
        {
            public string ComGroupSignalName;
            public string ISignalName;
            public string PredefinedVariant;

            public ComGroupSignal( AR4.IGenCOMSignal ComGroupSignal, string Name, string variant )
            {
                ComGroupSignalName = Name;
                ISignalName = ComGroupSignal.ISignalMappingRef;
                PredefinedVariant = variant;
            }



            /// <summary>
            /// Used for members found by name through signal ports. The empty variant makes their
            /// table key end in "::", e.g. "SigB::".
            /// </summary>
            public ComGroupSignal( string Name )
            {
                ComGroupSignalName = Name;
                PredefinedVariant = "";
            }
        }

        /// <summary>
        /// A COM signal group under one predefined variant, holding its transformations and its
        /// member signals in a table sorted by key.
        /// </summary>
        private class ComSignalGroup
        {

            public string ComSignalGroupName;
            public string ISignalName;
            public Transformer[] TransformerList;
            public SortedDictionary<string, ComGroupSignal> ComGroupSignalTable;
            public string PredefinedVariant;


            private ComSignalGroup( SerializationContext context, AR4.IGenCOMSignalGroup ComSignalGroup, string comSignalGroupName, string variant)
            {
                ComSignalGroupName = comSignalGroupName;
                ISignalName = ComSignalGroup.ISignalMappingRef;
                PredefinedVariant = variant;
                List<Transformer> _transformer = new List<Transformer>();
                AR4.IGenItemSet dts = ComSignalGroup.DataTransformations;
                for( Int32 i = 1; i <= dts.Count; i++ )
                {
                    _transformer.Add( new Transformer( dts[i] as AR4.IGenDataTransformation ) );
                }
                if( _transformer.Count > 0 )
                {
                    TransformerList = _transformer.ToArray();
                }

                // dts is reused here for the group's member signals.
                dts = ComSignalGroup.COMGroupSignals;

                ComGroupSignalTable = new SortedDictionary<string, ComGroupSignal>();
                for( Int32 i = 1; i <= dts.Count; i++ )
                {
                    AR4.IGenCOMSignal sig = dts[i] as AR4.IGenCOMSignal;
                    var signalName = sig.ShortName;
                    // Members are keyed "name::variant" using the group's own variant, and a
                    // duplicate short name overwrites the earlier entry.
                    var tableKey = signalName + "::" + variant;
                    var groupSignal = new ComGroupSignal( sig, signalName, variant );
                    ComGroupSignalTable[tableKey] = groupSignal;
                }
            }

            /// <summary>
            /// Adds to group's table the COM signal at position index of this signal port, then
            /// does the same for each composite sub port. It recurses through the whole port tree
            /// with the same index. A port with no COM signals adds nothing but its sub ports are
            /// still visited.
            /// </summary>
            private void collectGroupSignals( SerializationContext context, ComSignalGroup group, IGenSignalPort SignalPort, Int32 index )
            {
                if( SignalPort.COMSignalCount > 0 )
                {
                    // Only the upper bound is checked. An index past the count is reported through
                    // the context and that port is skipped, while the walk still continues into
                    // its sub ports.
                    if( index > SignalPort.COMSignalCount )
                    {
                        context.reportError( "Group Signal index out of bounds for signalport " + SignalPort.ShortName );
                    }
                    else
                    {
                        var signalName = SignalPort.GetCOMSignalName( index );
                        // Keys from this path always end in "::", since ComGroupSignal(string)
                        // leaves the variant empty.
                        var tableKey = signalName + "::";
                        var groupSignal = new ComGroupSignal( signalName );
                        group.ComGroupSignalTable[tableKey] = groupSignal;
                    }
                }
                var items = SignalPort.GetComposSignalPorts();
                for( int i = 1; i <= items.Count; i++ )
                {
                    collectGroupSignals( context, group, items[i] as IGenSignalPort, index );
                }
            }



            /// <summary>
            /// Starts with an empty table. SignalPort and index are not used here, because members
            /// are added by collectGroupSignals afterwards.
            /// </summary>
            private ComSignalGroup( SerializationContext context, IGenSignalPort SignalPort, Int32 index, string GroupName, string variant)
            {
                ComSignalGroupName = GroupName;
                PredefinedVariant = variant;
                ComGroupSignalTable = new SortedDictionary<string, ComGroupSignal>();
            }

            /// <summary>
            /// Cached under "name::variant"; members are read only once, when the group is first
            /// built.
            /// </summary>
            public static ComSignalGroup createComSignalGroup( SerializationContext context, AR4.IGenCOMSignalGroup GenComSignalGroup, string variant )
            {
                string name = GenComSignalGroup.ShortName;

                ComSignalGroup group = null;
                string resName = name + "::" + variant;
                if( context.comSignalGroups.ContainsKey( resName ) )
                {
                    group = context.comSignalGroups[resName];
                }
                else
                {
                    group = new ComSignalGroup( context, GenComSignalGroup, name, variant );
                    context.comSignalGroups[resName] = group;
                }

                return group;
            }

            /// <summary>
            /// Unlike the other overload, this one calls collectGroupSignals on every call,
            /// including for a cached group. Repeated calls for one group name and variant
            /// therefore add members from each port to the same table, and entries with the same
            /// key are overwritten.
            /// </summary>
            public static ComSignalGroup createComSignalGroup( SerializationContext context, IGenSignalPort SignalPort, Int32 index, string GroupName, string variant)
            {
                string name = GroupName;

                ComSignalGroup group = null;
                string resName = name + "::" + variant;
                if( context.comSignalGroups.ContainsKey( resName ) )
                {
                    group = context.comSignalGroups[resName];
                }
                else
                {
                    group = new ComSignalGroup( context, SignalPort, index, name, variant );
                    context.comSignalGroups[resName] = group;
                }
                group.collectGroupSignals( context, group, SignalPort, index );

                return group;
            }

            /// <summary>
            /// Returns the context's live dictionary of all groups, sorted by key.
            /// </summary>
            public static SortedDictionary<string, ComSignalGroup> getAllComSignalGroups( SerializationContext context )
            {
                return context.comSignalGroups;
            }
        }

        /// <summary>
        /// An LdCom PDU under one predefined variant, with its mapped I-signal name and its
        /// transformations; it is built and cached in the same way as ComSignal.
        /// </summary>
        private class LdComPdu
        {

            public string LdComPduName;
            public string ISignalName;
            public Transformer[] TransformerList;
            public string PredefinedVariant;

            public LdComPdu( AR4.IGenLdCOMPdu LdComPdu, string ldComPduName, string variant )
            {
                LdComPduName = ldComPduName;
                ISignalName = LdComPdu.ISignalMappingRef;
                PredefinedVariant = variant;
                List<Transformer> _transformer = new List<Transformer>();
                AR4.IGenItemSet dt = LdComPdu.DataTransformations;
                for( Int32 i = 1; i <= dt.Count; i++ )
                {
                    _transformer.Add( new Transformer( dt[i] as AR4.IGenDataTransformation ) );
                }
                // TransformerList stays null when the PDU has no transformations.
                if( _transformer.Count > 0 )
                {
                    TransformerList = _transformer.ToArray();
                }
            }

            /// <summary>
            /// Cached under "name::variant"; later calls for the same pair return the first
            /// instance without reading the model again.
            /// </summary>
            public static LdComPdu createLdComPdu( SerializationContext context, AR4.IGenLdCOMPdu GenLdComPdu, string variant )
            {
                string name = GenLdComPdu.ShortName;
                LdComPdu ldcompdu = null;
                string internalName = name + "::" + variant;
                if( context.ldComPdus.ContainsKey( internalName ) )
                {
                    ldcompdu = context.ldComPdus[internalName];
                }
                else
                {
                    ldcompdu = new LdComPdu( GenLdComPdu, name, variant );
                    context.ldComPdus[internalName] = ldcompdu;
                }
                return ldcompdu;
            }

            /// <summary>
            /// Returns the context's live dictionary, not a copy, sorted by key.
            /// </summary>
            public static SortedDictionary<string, LdComPdu> getAllLdComPdus( SerializationContext context )
            {
                return context.ldComPdus;
            }
        }

        private partial class SubSignalPort
        {
            /// <summary>
            /// Serialized fields of a signal port. SubSignalPortList lets a port hold nested sub
            /// ports, so ports form a tree.
            /// </summary>
            public string SignalPortName;
            public Int32 PortConnectivity;
            public Boolean TxRxPortsHaveDifferentRecordLayout;
            public SystemSignal SystemSignalRef;
            public ComSignal[] ComSignalList;
            public SubSignalPort[] SubSignalPortList;
            public string InvalidValue;
            public Boolean WasConnected;
            public SortedDictionary<string, DataPrototypeMapping> DataPrototypeMappingTable;
        }
    }
}
