/*
 * Turns the generator API's project, port, operation and mode objects into plain classes whose
 * public fields mirror the source data for serialization. PlatformSettings reads target type sizes
 * and the atomic access width from the project. The operation and mode classes form a graph:
 * access points and switch points refer to a shared PortOperation or PortModeGroup and also append
 * themselves to that object's lists. The sharing comes from SerializationContext dictionaries
 * keyed by component instance, port and operation or mode group names, so repeated requests for
 * one key return the same object. When IsAr3 is false, AR4 data is read as well: variants,
 * argument policies, E2E profiles, COM mappings and enhanced mode settings.
 */
using System;
using System.Collections.Generic;
using Vector.Velrono.MicrosarRteGenSerializer;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Interop.DVGenAPILib;
using AR4 = Interop.DVGenAPILibAR4;

namespace Vector.Velrono.MicrosarRteGenSerializer
{
    public partial class MicrosarRteGenSerializer : IMicrosarRteGenSerializer
    {
        private partial class PlatformSettings
        {
            /// <summary>
            /// Starts from fixed defaults and overrides them from the project in a fixed order, so
            /// later steps win. The board atomic access setting sets MaxAtomicMemoryAccess first,
            /// and the AtomicMemoryAccess generic attribute, when defined, can replace it.
            /// </summary>
            public PlatformSettings(IGenECUProject ECUProject)
            {
                // These defaults apply when the project leaves an attribute unset: 2-byte
                // pointers, 1-byte task and event mask types, 1-byte atomic access, lock
                // optimizations enabled and no speed-optimized bit access.
                PointerSize = 2;
                TaskTypeSize = 1;
                EventMaskTypeSize = 1;
                MaxAtomicMemoryAccess = 1;
                DisableLockOptimizations = false;
                SpeedOptimizedBitAccess = false;

                // A null or empty attribute keeps the default. Any other text goes through
                // Int32.Parse, which throws FormatException when the text is not an integer.
                string pointerSize = ECUProject.get_GenericAttrValueByName("PointerSize", true);
                if ((pointerSize != null) && (pointerSize.Length > 0))
                {
                    PointerSize = Int32.Parse(pointerSize);
                }
                string taskTypeSize = ECUProject.get_GenericAttrValueByName("TaskTypeSize", true);
                if ((taskTypeSize != null) && (taskTypeSize.Length > 0))
                {
                    TaskTypeSize = Int32.Parse(taskTypeSize);
                }
                string eventMaskTypeSize = ECUProject.get_GenericAttrValueByName("EventMaskTypeSize", true);
                if ((eventMaskTypeSize != null) && (eventMaskTypeSize.Length > 0))
                {
                    EventMaskTypeSize = Int32.Parse(eventMaskTypeSize);
                }
                BoardEnableSnvPrefixes = ECUProject.BoardEnableSnvPrefixes;
                BoardConditionalGeneration = ECUProject.BoardConditionalGeneration;

                GenAtomicVariableAccessType atomicVariableAccessType = ECUProject.BoardAtomicVariableAccess;

                // Only the platform-type setting raises the width to 4 bytes. The 8-bit setting
                // and any other value give 1 byte.
                switch (atomicVariableAccessType)
                {
                    case GenAtomicVariableAccessType.GenAtomicVariableAccess8BitType: { MaxAtomicMemoryAccess = 1; break; }
                    case GenAtomicVariableAccessType.GenAtomicVariableAccessPlatformType: { MaxAtomicMemoryAccess = 4; break; }
                    default: { MaxAtomicMemoryAccess = 1; break; }
                }

                IGenItemAttrContent attrContent = ECUProject.AttributeContent;
                // OptimizationMode is read only when the attribute content exists and holds that
                // attribute. Any value other than Runtime leaves SpeedOptimizedBitAccess false.
                if ((attrContent != null) && (attrContent.AttributeExists(null, "GenerationParam", "OptimizationMode")))
                {
                    string optimizationMode = attrContent.GetAttribute(null, "GenerationParam", "OptimizationMode");
                    if (optimizationMode.CompareTo("Runtime") == 0)
                    {
                        SpeedOptimizedBitAccess = true;
                    }
                }

                // Only the first definition named AtomicMemoryAccess is used, because of the break
                // at the end of this branch. When no such definition exists, the width from the
                // board setting stands.
                foreach (IGenAttributeDefinition attributeDefinition in ECUProject.GenericAttributeDefinitions)
                {
                    if (attributeDefinition.ShortName.CompareTo("AtomicMemoryAccess") == 0)
                    {
                        // The definition's default applies unless the project carries a value for
                        // the same attribute. In that case the first such value wins.
                        string genericAttribute = attributeDefinition.DefaultValue;

                        foreach (IGenGenericAttribute genVal in ECUProject.GenericAttributes)
                        {
                            if (genVal.AttrDefinition.ShortName.CompareTo("AtomicMemoryAccess") == 0)
                            {
                                genericAttribute = genVal.Value;
                                break;
                            }
                        }

                        // The stored value is an index into the definition's enum names, not the
                        // name itself; for example a value of "2" selects EnumValues[2]. A
                        // non-numeric value makes Int32.Parse throw, and an index outside the
                        // array throws IndexOutOfRangeException.
                        string[] enums = (string[])attributeDefinition.EnumValues;
                        genericAttribute = enums[Int32.Parse(genericAttribute)];

                        // Maps the enum name to a width in bytes: 0, 1, 2, 4 or 8. A name outside
                        // these five leaves the width set by the board switch, for example 4 for
                        // the platform type.
                        if (genericAttribute.CompareTo("NOATOMICACCESS") == 0)
                        {
                            MaxAtomicMemoryAccess = 0;
                        }
                        else if (genericAttribute.CompareTo("ATOMIC8BITACCESS") == 0)
                        {
                            MaxAtomicMemoryAccess = 1;
                        }
                        else if (genericAttribute.CompareTo("ATOMIC16BITACCESS") == 0)
                        {
                            MaxAtomicMemoryAccess = 2;
                        }
                        else if (genericAttribute.CompareTo("ATOMIC32BITACCESS") == 0)
                        {
                            MaxAtomicMemoryAccess = 4;
                        }
                        else if (genericAttribute.CompareTo("ATOMIC64BITACCESS") == 0)
                        {
                            MaxAtomicMemoryAccess = 8;
                        }
                        // Only a width of 0, which comes from NOATOMICACCESS, disables lock
                        // optimizations. Every other outcome keeps the default of false.
                        if (MaxAtomicMemoryAccess == 0)
                        {
                            DisableLockOptimizations = true;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the names of the server side that an operation port is connected to, so the output
        /// can refer to that server by name.
        /// </summary>
        private class OperationServerPort
        {
            public OperationServerPort(IGenOperationPort OperationServerPort)
            {
                OperationPrototypeName = OperationServerPort.OperationPrototypeName;
                PortPrototypeName = OperationServerPort.PortPrototypeName;
                ComponentName = OperationServerPort.ComponentName;
            }

            public string OperationPrototypeName;
            public string PortPrototypeName;
            public string ComponentName;
        }

        /// <summary>
        /// Holds one port-defined argument value: its name, its value text, and the data type
        /// references resolved for the owning component type.
        /// </summary>
        private class PortArgument
        {
            public PortArgument(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenPortDefinedArgumentValue PortArg)
            {
                ID = PortArg.ShortName;
                Value = PortArg.Value;
                // createDataTypeRefs fills both references through out parameters.
                DataType.createDataTypeRefs(context, ct, componentType, PortArg.DataType, out DataTypeRef, out ApplicationDataTypeRef);
            }

            public string ID;
            public string Value;
            public DataType DataTypeRef;
            public ApplicationDataType ApplicationDataTypeRef;
        }

        private class ApplicationError
        {
            public ApplicationError(IGenApplicationError Error)
            {
                ErrorName = Error.ShortName;
                ErrorCode = Error.ErrorCode;
            }

            public string ErrorName;
            public int ErrorCode;
        }

        private class ArgumentPrototype
        {
            /// <summary>
            /// Enum values are kept as ints here, so the serialized form carries their numeric
            /// values.
            /// </summary>
            public ArgumentPrototype(SerializationContext context, ComponentType ct, IGenComponentType componentType, IGenArgumentPrototype Argument)
            {
                ArgumentName = Argument.ShortName;
                Direction = ((int)Argument.ArgumentDirection);
                // ServerArgumentImplPolicy is read only through the AR4 interface. When IsAr3 is
                // true it stays 0.
                if (!IsAr3)
                {
                    ServerArgumentImplPolicy = ((int)(Argument as AR4.IGenArgumentPrototype).ServerArgumentImplPolicy);
                }
                DataType.createDataTypeRefs(context, ct, componentType, Argument.DataType, out DataTypeRef, out ApplicationDataTypeRef);
            }

            public string ArgumentName;
            public int Direction;
            public int ServerArgumentImplPolicy;
            public DataType DataTypeRef;
            public ApplicationDataType ApplicationDataTypeRef;
        }

        /// <summary>
        /// Links one runnable's call access or return access to a shared PortOperation. Instances
        /// are made only through createPortOperationAccessPoint, because the private constructor
        /// needs the PortOperation that already exists.
        /// </summary>
        private class PortOperationAccessPoint
        {
            private PortOperationAccessPoint(PortOperation po, IGenRunnableOperationAccess AccessPoint)
            {
                AccessType     = (int)AccessPoint.AccessType;
                ResultMode     = (int)AccessPoint.OperationCallReturnsMode;
                Timeout        = (int)AccessPoint.TimeOut;
                TimeoutUnit    = (int)AccessPoint.TimeOutUnit;
                PortOperationRef = po;
                // The point adds itself to the operation's call list when it has an access mode,
                // and to the return list when it has a return mode. So one point can appear in
                // both lists or in neither. This relies on the PortOperation constructor having
                // created both lists.
                if (AccessType != ((int)GenRunnableOperationAccessMode.GenRunnableOperationAccessModeNone))
                {
                    po.ServerCallPointList.Add(this);
                }
                if (ResultMode != ((int)GenRunnableOpCallReturnsMode.GenRunnableOpCallReturnsModeNone))
                {
                    po.ServerReturnPointList.Add(this);
                }
            }

            public static PortOperationAccessPoint createPortOperationAccessPoint(SerializationContext context, Component component, IGenComponentType componentType, IGenRunnableOperationAccess AccessPoint)
            {
                // Looks up or creates the PortOperation first. Every access to the same component
                // instance, port and operation therefore shares one object, which collects all of
                // their points.
                PortOperation po = PortOperation.createPortOperation(context, component, componentType, AccessPoint.PortPrototype, AccessPoint.OperationPrototype);
                PortOperationAccessPoint instance = new PortOperationAccessPoint(po, AccessPoint);
                return instance;
            }

            public int AccessType;
            public int ResultMode;
            public int Timeout;
            public int TimeoutUnit;
            public PortOperation PortOperationRef;
        }

        /// <summary>
        /// Gathers everything about one operation on one port of one component instance: port
        /// flags, variants, data layer links, ordered arguments, application errors, and the access
        /// points that reach it.
        /// </summary>
        private class PortOperation
        {
            public PortOperation(SerializationContext context, Component component, IGenComponentType componentType, IGenPortPrototype PortPrototype, IGenOperationPrototype OperationPrototype)
            {
                PortPrototypeName = PortPrototype.ShortName;
                PortPrototypeDescription = PortPrototype.Description;
                PortInterfaceName = PortPrototype.GetPortInterfaceName();
                IsService = PortPrototype.IsServicePort();
                UseIndirectAPI = PortPrototype.UseIndirectAPI;
                EnableTakeAddress = PortPrototype.EnableTakeAddress;
                OperationPrototypeName = OperationPrototype.ShortName;
                Description = OperationPrototype.Description;
                // Variant names are gathered only when IsAr3 is false and the port is not
                // invariant. Otherwise PredefinedVariants stays null.
                if (!IsAr3)
                {
                    AR4.IGenVariantInfo VariantInfo = PortPrototype as AR4.IGenVariantInfo;

                    if (!VariantInfo.IsInvariant())
                    {
                        PredefinedVariants = GetVariantList(context, VariantInfo);
                    }
                }
                // Data layer links are built from both the operation and its port.
                DataLayerLinkList = OLEObjectMapper.createLink(OperationPrototype, PortPrototype);

                // Port-defined arguments are ordered by OrderIndex through a SortedList; for
                // example, indexes 2, 0, 1 come out as 0, 1, 2. Two arguments with the same
                // OrderIndex make Add throw ArgumentException.
                SortedList<int, PortArgument> tempPortArgumentList = new SortedList<int, PortArgument>();
                foreach (IGenPortDefinedArgumentValue PortArg in PortPrototype.GetPortDefArgValues())
                {
                    tempPortArgumentList.Add(PortArg.OrderIndex, new PortArgument(context, component.ComponentType, componentType, PortArg));
                }
                PortDefinedArgumentList = new List<PortArgument>(tempPortArgumentList.Values).ToArray();

                // Application errors are ordered by name, not by error code. A repeated name makes
                // Add throw.
                SortedList<string, ApplicationError> tempAppErrorList = new SortedList<string, ApplicationError>();
                foreach (IGenApplicationError AppError in OperationPrototype.GetOPApplicationErrors())
                {
                    tempAppErrorList.Add(AppError.ShortName, new ApplicationError(AppError));
                }
                AppErrorList = new List<ApplicationError>(tempAppErrorList.Values).ToArray();

                // Operation arguments are ordered by OrderIndex in the same way, so the output
                // keeps index order whatever order the API returns them in.
                SortedList<int, ArgumentPrototype> tempArgumentList = new SortedList<int, ArgumentPrototype>();
                foreach (IGenArgumentPrototype argument in OperationPrototype.GetArgumentPrototypes())
                {
                    tempArgumentList.Add(argument.OrderIndex, new ArgumentPrototype(context, component.ComponentType, componentType, argument));
                }
                ArgumentList = new List<ArgumentPrototype>(tempArgumentList.Values).ToArray();

                // Both lists start empty. PortOperationAccessPoint instances append to them after
                // this constructor has run.
                ServerCallPointList = new List<PortOperationAccessPoint>();
                ServerReturnPointList = new List<PortOperationAccessPoint>();
            }

            /// <summary>
            /// Returns the cached PortOperation for the key instance::port::operation, or builds
            /// and caches a new one. Because the key uses the instance name, the same operation on
            /// two instances of one component type gives two objects. The first call's arguments
            /// decide the content; later calls with the same key only return the cached object.
            /// </summary>
            public static PortOperation createPortOperation(SerializationContext context, Component component, IGenComponentType componentType, IGenPortPrototype PortPrototype, IGenOperationPrototype OperationPrototype)
            {
                string hash = component.ComponentInstanceName + "::" + PortPrototype.ShortName + "::" + OperationPrototype.ShortName;
                PortOperation portOperation = null;
                if (context.portOperations.ContainsKey(hash))
                {
                    portOperation = context.portOperations[hash];
                }
                else
                {
                    portOperation = new PortOperation(context, component, componentType, PortPrototype, OperationPrototype);
                    context.portOperations[hash] = portOperation;
                }
                return portOperation;
            }

            public string PortPrototypeName;
            public string PortPrototypeDescription;
            public string PortInterfaceName;
            public Boolean IsService;
            public Boolean UseIndirectAPI;
            public Boolean EnableTakeAddress;
            public string OperationPrototypeName;
            public string Description;
            public PortArgument[] PortDefinedArgumentList;
            public ApplicationError[] AppErrorList;
            public ArgumentPrototype[] ArgumentList;
            public string[] DataLayerLinkList;
            public List<PortOperationAccessPoint> ServerCallPointList;
            public List<PortOperationAccessPoint> ServerReturnPointList;
            public string[] PredefinedVariants;
        }

        /// <summary>
        /// For one COM object pair of an AR4 operation port, builds the call-side and return-side
        /// entries, one per variant name from GetVariantList. Each side fills either its LdComPdu
        /// list or its ComSignal list, depending on whether the object is an LdCOM PDU; the other
        /// list for that side stays null.
        /// </summary>
        private class ClientServerToSignalMapping
        {
            public ClientServerToSignalMapping(SerializationContext context, AR4.IGenOperationCOMObjects comObject)
            {
                if (comObject.CallObject is AR4.IGenLdCOMPdu)
                {
                    CallLdComPduList = new List<LdComPdu>();
                    string[] varList = GetVariantList(context, comObject.CallObject as AR4.IGenVariantInfo);
                    for (int i = 0; i < varList.Length; i++)
                    {
                        // createLdComPdu is called once per variant name, so an object with three
                        // variants gives three entries.
                        CallLdComPduList.Add(LdComPdu.createLdComPdu(context, comObject.CallObject as AR4.IGenLdCOMPdu, varList[i]));
                    }
                }
                else
                {
                    CallComSignalList = new List<ComSignal>();
                    string[] varList = GetVariantList(context, comObject.CallObject as AR4.IGenVariantInfo);
                    for (int i = 0; i < varList.Length; i++)
                    {
                        CallComSignalList.Add(ComSignal.createComSignal(context, comObject.CallObject as AR4.IGenCOMSignal, varList[i]));
                    }
                }

                if (comObject.ReturnObject is AR4.IGenLdCOMPdu)
                {
                    ReturnLdComPduList = new List<LdComPdu>();
                    string[] varList = GetVariantList(context, comObject.ReturnObject as AR4.IGenVariantInfo);
                    for (int i = 0; i < varList.Length; i++)
                    {
                        ReturnLdComPduList.Add(LdComPdu.createLdComPdu(context, comObject.ReturnObject as AR4.IGenLdCOMPdu, varList[i]));
                    }
                }
                else
                {
                    ReturnComSignalList = new List<ComSignal>();
                    string[] varList = GetVariantList(context, comObject.ReturnObject as AR4.IGenVariantInfo);
                    for (int i = 0; i < varList.Length; i++)
                    {
                        ReturnComSignalList.Add(ComSignal.createComSignal(context, comObject.ReturnObject as AR4.IGenCOMSignal, varList[i]));
                    }
                }
            }
            public List<ComSignal> CallComSignalList;
            public List<LdComPdu> CallLdComPduList;
            public List<ComSignal> ReturnComSignalList;
            public List<LdComPdu> ReturnLdComPduList;
        }

        /// <summary>
        /// Describes the connections of one operation port: the server it reaches, how many clients
        /// it has, and its queue length. For AR4 ports with COM objects, it also holds the E2E
        /// profiles and signal mappings.
        /// </summary>
        private class OperationPort
        {
            public OperationPort(SerializationContext context, IGenOperationPort OperationPort)
            {
                PortPrototypeName = OperationPort.PortPrototypeName;
                OperationPrototypeName = OperationPort.OperationPrototypeName;

                // OperationServerPort stays null and ClientPortCount stays 0 when the API returns
                // no server port or no client set.
                IGenOperationPort operationServerPort = OperationPort.GetOperationServerPort();
                if (operationServerPort != null)
                {
                    this.OperationServerPort = new OperationServerPort(operationServerPort);
                }

                IGenItemSet clientPorts = OperationPort.GetOperationClientPorts();
                if (clientPorts != null)
                {
                    ClientPortCount = clientPorts.Count;
                }

                QueueLength = OperationPort.QueueLength;
                IsClient = OperationPort.IsInput();

                if (!IsAr3)
                {
                    AR4.IGenOperationPort OperationPortAR4 = OperationPort as AR4.IGenOperationPort;
                    // E2E profiles and signal mappings are read only when the port has COM
                    // objects. Otherwise E2EProtectionRefCall, E2EProtectionRefReturn and
                    // SignalMappingList all stay null.
                    if (OperationPortAR4.COMObjects.Count > 0)
                    {
                        // Each direction gets an E2EProtection only when its profile differs from
                        // GenE2EProfile_None. Profiles are compared, and passed on, as their
                        // GetHashCode integers.
                        if (OperationPortAR4.get_E2EProfile(AR4.GenE2ECsDirection.GenClientToServerDirection).GetHashCode() != AR4.GenE2EProfile.GenE2EProfile_None.GetHashCode())
                        {
                            E2EProtectionRefCall = new E2EProtection(OperationPortAR4.get_E2EProfile(AR4.GenE2ECsDirection.GenClientToServerDirection).GetHashCode());
                        }

                        if (OperationPortAR4.get_E2EProfile(AR4.GenE2ECsDirection.GenServerToClientDirection).GetHashCode() != AR4.GenE2EProfile.GenE2EProfile_None.GetHashCode())
                        {
                            E2EProtectionRefReturn = new E2EProtection(OperationPortAR4.get_E2EProfile(AR4.GenE2ECsDirection.GenServerToClientDirection).GetHashCode());
                        }

                        AR4.IGenItemSet ComObjectSet = OperationPortAR4.COMObjects;
                        SignalMappingList = new List<ClientServerToSignalMapping>();
                        for (int i = 0; i < ComObjectSet.Count; i++)
                        {
                            // The COM object set is indexed from 1, so index i + 1 is used for
                            // each i from 0 to Count - 1.
                            AR4.IGenOperationCOMObjects ComObject = ComObjectSet[i + 1] as AR4.IGenOperationCOMObjects;
                            ClientServerToSignalMapping ComSignal = new ClientServerToSignalMapping(context, ComObject);
                            SignalMappingList.Add(ComSignal);
                        }
                    }
                }
            }

            public string PortPrototypeName;
            public string OperationPrototypeName;
            public OperationServerPort OperationServerPort;
            public int ClientPortCount;
            public int QueueLength;
            public Boolean IsClient;
            public E2EProtection E2EProtectionRefCall;
            public E2EProtection E2EProtectionRefReturn;
            public List<ClientServerToSignalMapping> SignalMappingList;
        }

        /// <summary>
        /// A mode switch point always refers to the Tx (output) PortModeGroup, because isInput is
        /// passed as false. It registers itself in that group's switch point list.
        /// </summary>
        private class PortModeGroupSwitchPoint
        {
            public PortModeGroupSwitchPoint(SerializationContext context, Component component, IGenModeSwitchPoint ModePort)
            {
                PortModeGroupRef = PortModeGroup.createPortModeGroup(context, component, ModePort.PortPrototype, ModePort.ModeDeclarationGroupPrototype, false);
                ModeSwitchAckMode = ((int)ModePort.ModeSwitchAckMode);
                AccessType = ((int)ModePort.AccessType);

                PortModeGroupRef.ModeSwitchPointList.Add(this);
            }

            public int AccessType;
            public int ModeSwitchAckMode;
            public PortModeGroup PortModeGroupRef;
        }

        private class PortModeGroupAccessPoint
        {
            public PortModeGroupAccessPoint(SerializationContext context, Component component, IGenModeAccessPoint ModePort, Boolean isInput)
            {
                // When IsAr3 is false, the instance, port and mode group are recorded in
                // activeModeAccessPoints. ModePort reads this set later, so access points must be
                // built before the mode ports that check it. A key that is already present is not
                // added again.
                if (!IsAr3)
                {
                    string hash = component.ComponentInstanceName + "::" + ModePort.PortPrototype.ShortName + "::" + ModePort.ModeDeclarationGroupPrototype.ShortName;
                    if(!context.activeModeAccessPoints.ContainsKey(hash))
                    {
                        context.activeModeAccessPoints.Add(hash, true);
                    }

                }
                // The access point then joins the Rx or Tx group chosen by isInput.
                PortModeGroupRef = PortModeGroup.createPortModeGroup(context, component, ModePort.PortPrototype, ModePort.ModeDeclarationGroupPrototype, isInput);
                PortModeGroupRef.ModeAccessPointList.Add(this);
            }
            public PortModeGroup PortModeGroupRef;
        }

        /// <summary>
        /// Describes one mode declaration group on one port of one component instance, in one
        /// direction. Its switch points, access points and mode ports all share it.
        /// </summary>
        private class PortModeGroup
        {
            private static void fill_internal(SerializationContext context, PortModeGroup pmg, IGenPortPrototype PortPrototype, IGenModeDeclarationGroupPrototype ModeDeclarationGroupPrototype, Boolean isInput)
            {
                pmg.PortPrototypeName = PortPrototype.ShortName;
                pmg.PortPrototypeDescription = PortPrototype.Description;
                pmg.IsOutput = !isInput;
                pmg.PortInterfaceName = PortPrototype.GetPortInterfaceName();
                pmg.IsService = PortPrototype.IsServicePort();
                pmg.EnableTakeAddress = PortPrototype.EnableTakeAddress;
                pmg.UseIndirectAPI = PortPrototype.UseIndirectAPI;
                // Unlike PortOperation, the links here are built from the port alone.
                pmg.DataLayerLinkList = OLEObjectMapper.createLink(PortPrototype);
                pmg.ModeGroupPrototypeName = ModeDeclarationGroupPrototype.ShortName;
                pmg.Description = ModeDeclarationGroupPrototype.Description;
                pmg.ModeDeclarationGroupName = ModeDeclarationGroupPrototype.ModeDeclarationGroup.ShortName;
                if (!IsAr3)
                {
                    AR4.IGenVariantInfo VariantInfo = PortPrototype as AR4.IGenVariantInfo;

                    if (!VariantInfo.IsInvariant())
                    {
                        pmg.PredefinedVariants = GetVariantList(context, VariantInfo);
                    }
                }

                // Both lists start empty here. PortModeGroupSwitchPoint and
                // PortModeGroupAccessPoint fill them after the group is created.
                pmg.ModeSwitchPointList = new List<PortModeGroupSwitchPoint>();
                pmg.ModeAccessPointList = new List<PortModeGroupAccessPoint>();

                if (!IsAr3)
                {
                    pmg.EnhancedModeAPI = PortPrototype.get_EnhancedModeAPI(ModeDeclarationGroupPrototype);
                }

                // Queue length and switch acknowledge settings are read only for output groups.
                // Input groups keep 0 and false.
                if (pmg.IsOutput)
                {
                    pmg.ModeQueueLength = PortPrototype.get_ModeQueueLength(ModeDeclarationGroupPrototype);
                    pmg.UsesModeSwitchAcknowledge = PortPrototype.get_UsesModeSwitchAcknowledge(ModeDeclarationGroupPrototype);
                    pmg.SwitchAcknowledgeTimeOut = PortPrototype.get_SwitchAcknowledgeTimeOut(ModeDeclarationGroupPrototype);
                    pmg.SwitchAcknowledgeTimeOutUnit = ((int)PortPrototype.get_SwitchAcknowledgeTimeOutUnit(ModeDeclarationGroupPrototype));
                }
            }

            private PortModeGroup(SerializationContext context, IGenPortPrototype PortPrototype, IGenModeDeclarationGroupPrototype ModeDeclarationGroupPrototype, Boolean isInput)
            {
                fill_internal(context, this, PortPrototype, ModeDeclarationGroupPrototype, isInput);
            }

            /// <summary>
            /// Caches groups under instance::port::group followed by ::Rx or ::Tx, so the input and
            /// output views of the same port and group are separate objects. For example, instance
            /// A, port P, group G used as input gives the key A::P::G::Rx.
            /// </summary>
            public static PortModeGroup createPortModeGroup(SerializationContext context, Component component, IGenPortPrototype PortPrototype, IGenModeDeclarationGroupPrototype ModeDeclarationGroupPrototype, Boolean isInput)
            {
                string hash = component.ComponentInstanceName + "::" + PortPrototype.ShortName + "::" + ModeDeclarationGroupPrototype.ShortName + (isInput ? "::Rx" : "::Tx");
                PortModeGroup portModeGroup = null;
                if (context.portModeGroups.ContainsKey(hash))
                {
                    portModeGroup = context.portModeGroups[hash];
                }
                else
                {
                    portModeGroup = new PortModeGroup(context, PortPrototype, ModeDeclarationGroupPrototype, isInput);
                    context.portModeGroups[hash] = portModeGroup;
                }
                return portModeGroup;
            }

            public string PortPrototypeName;
            public string PortPrototypeDescription;
            public Boolean IsOutput;
            public string PortInterfaceName;
            public Boolean IsService;
            public Boolean EnableTakeAddress;
            public Boolean UseIndirectAPI;
            public Boolean EnhancedModeAPI;
            public string ModeGroupPrototypeName;
            public string Description;
            public string ModeDeclarationGroupName;
            public int ModeQueueLength;
            public Boolean UsesModeSwitchAcknowledge;
            public int SwitchAcknowledgeTimeOut;
            public int SwitchAcknowledgeTimeOutUnit;
            public List<PortModeGroupSwitchPoint> ModeSwitchPointList;
            public List<PortModeGroupAccessPoint> ModeAccessPointList;
            public string[] DataLayerLinkList;
            public string[] PredefinedVariants;
        }

        /// <summary>
        /// Names one port at the other end of a mode connection, with the direction given by the
        /// caller.
        /// </summary>
        private class ConnectedModePort
        {
            public ConnectedModePort(IGenModePort ModePort, Boolean isInput)
            {
                PortPrototypeName = ModePort.PortPrototypeName;
                ModeDeclarationGroupPrototypeName = ModePort.ModeDeclarationGroupPrototypeName;
                ComponentName = ModePort.Component.ShortName;
                IsInput = isInput;
            }
            public string PortPrototypeName;
            public string ModeDeclarationGroupPrototypeName;
            public string ComponentName;
            public Boolean IsInput;
        }

        /// <summary>
        /// Describes a mode port on one component instance. Output ports list their receivers, and
        /// input ports name their sender.
        /// </summary>
        private class ModePort
        {
            public ModePort(SerializationContext context, Component component, IGenModePort ModePort)
            {
                IsInput = ModePort.IsInput();
                // The shared group is looked up with the port's own direction, so an input mode
                // port joins the Rx group and an output mode port joins the Tx group.
                PortModeGroupRef = PortModeGroup.createPortModeGroup(context, component, ModePort.PortPrototype, ModePort.ModeDeclarationGroupPrototype, IsInput);

                PortPrototypeName = PortModeGroupRef.PortPrototypeName;
                ModeDeclarationGroupPrototypeName = ModePort.ModeDeclarationGroupPrototypeName;
                DataLayerLinkList = OLEObjectMapper.createLink(ModePort.PortPrototype);

                if (!IsInput)
                {
                    // Receivers are sorted by the key component::port::group, and a repeated key
                    // makes Add throw ArgumentException. The receiver set is indexed from 1.
                    SortedList<string, ConnectedModePort> tempModeList = new SortedList<string, ConnectedModePort>();
                    IGenItemSet receiverList = ModePort.GetModeDeclarationGroupReceiverPorts();

                    for(int j = 1; j <= receiverList.Count; ++j)
                    {
                        // For an output port, !IsInput is true, so each receiver entry is marked
                        // as input.
                        ConnectedModePort cmp = new ConnectedModePort(receiverList[j] as IGenModePort, !IsInput);
                        tempModeList.Add(cmp.ComponentName + "::" + cmp.PortPrototypeName + "::" + cmp.ModeDeclarationGroupPrototypeName, cmp);
                    }

                    string componentHash = component.ComponentInstanceName + "::" + ModePort.PortPrototypeName + "::" + ModePort.ModeDeclarationGroupPrototypeName;
                    // An output port with no connected receivers lists itself as the only entry,
                    // marked as output. When IsAr3 is false, this happens only if an access point
                    // for the same instance, port and group was recorded earlier. When receivers
                    // are present, no self entry is added.
                    if (receiverList.Count == 0
                        && (IsAr3 || context.activeModeAccessPoints.ContainsKey(componentHash))
                        )
                    {
                        ConnectedModePort cmp = new ConnectedModePort(ModePort, IsInput);
                        tempModeList.Add(cmp.ComponentName + "::" + cmp.PortPrototypeName + "::" + cmp.ModeDeclarationGroupPrototypeName, cmp);
                    }

                    ModeDeclarationGroupReceiverPorts = new List<ConnectedModePort>(tempModeList.Values).ToArray();

                    // Output ports return here. For them ModeDeclarationGroupSenderPort stays
                    // null, and ModeDeclarationGroupReceiverPorts is set only for output ports.
                    return;
                }

                // An input port records its sender, marked as output, or leaves the field null
                // when no sender is connected.
                IGenModePort senderPort = ModePort.GetModeDeclarationGroupSenderPort();
                if (senderPort != null)
                {
                    ModeDeclarationGroupSenderPort = new ConnectedModePort(senderPort, !IsInput);
                }
            }
            public string PortPrototypeName;
            public string ModeDeclarationGroupPrototypeName;
            public Boolean IsInput;
            public PortModeGroup PortModeGroupRef;
            public ConnectedModePort ModeDeclarationGroupSenderPort;
            public ConnectedModePort[] ModeDeclarationGroupReceiverPorts;
            public string[] DataLayerLinkList;
        }
    }
}
