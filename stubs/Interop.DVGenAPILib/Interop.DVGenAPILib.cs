// Stand-in for the host tool's GenAPI COM interop (AR3 object model), which cannot be had here.
// It declares only the members that the serializer calls; GenModel.cs gives them a model to read.
using System.Collections;

namespace Interop.DVGenAPILib
{
    public interface IGenItem
    {
        string GUID { get; }
        string ShortName { get; }
        string Description { get; }
        GenType Type { get; }
        IGenItemSet GenericAttributes { get; }
        IGenItemSet GenericAttributeDefinitions { get; }
    }

    public interface IGenItemSet : IEnumerable
    {
        int Count { get; }
        IGenItem this[int index] { get; }
    }

    public interface IGenServiceAPI
    {
        int DetailLevel { get; }
        IGenObjectAPI GenObjectAPI { get; }
        IGenGenerationParameters GenerationParameters { get; }
        void ReportErrorText(string text, bool isError);
    }

    public interface IGenObjectAPI
    {
        GenARVersion ARVersion { get; }
        IGenItem StartGenItem { get; }
    }

    public interface IGenGenerationParameters
    {
        string License { get; }
        string LicenseKey { get; }
        bool ShortNamesRestricted { get; }
        string GenerationType { get; }
        string FileName { get; }
        string WorkspacePath { get; }
        string GeneratorBasePath { get; }
        string OutputDirectory { get; }
        string ContractPhaseOutputDirectory { get; }
        string CompTemplateOutputDirectory { get; }
        string RTEOutputDirectory { get; }
        string ECUTemplateOutputDirectory { get; }
        string ComponentsOutputDirectory { get; }
        string A2LOutputDirectory { get; }
    }

    public interface IGenItemAttrContent
    {
        bool AttributeExists(string item, string group, string name);
        string GetAttribute(string item, string group, string name);
    }

    public interface IGenECUProject : IGenItem
    {
        IGenItem ECU { get; }
        bool EnableVFBTracing { get; }
        bool ActivateMeasurement { get; }
        bool UseXCPEvents { get; }
        int A2LVersion { get; }
        int CalibrationSupport { get; }
        int RAMBufferSize { get; }
        int NumberOfCores { get; }
        int VFBTraceFunctionCount { get; }
        bool BoardEnableSnvPrefixes { get; }
        bool BoardConditionalGeneration { get; }
        GenAtomicVariableAccessType BoardAtomicVariableAccess { get; }
        IGenItemAttrContent AttributeContent { get; }
        string GetVFBTraceFunction(int index);
        string get_GenericAttrValueByName(string name, bool withDefault);
        IGenItemSet GetUnusedDataTypes();
        IGenItemSet GetStandardDataTypes();
        IGenItemSet GetTasks();
        IGenItemSet GetComponents();
        IGenTask GetTaskOfRunnable(IGenComponent component, IGenRunnable runnable);
    }

    public interface IGenComponent : IGenItem
    {
        IGenComponentType ComponentType { get; }
        bool CTCalibrationSupport { get; }
        IGenOsApplication GetOsApplication();
        IGenItemSet GetSignalPorts();
        IGenItemSet GetOperationPorts();
        IGenItemSet GetModePorts();
        IGenItemSet GetCalibrationPorts();
        int GetCyclicTriggerOffset(IGenCyclicTrigger trigger);
        int GetCyclicTriggerOffsetUnit(IGenCyclicTrigger trigger);
        int GetCyclicTriggerImplementation(IGenCyclicTrigger trigger);
        int GetEAImplementation(IGenExclusiveArea area);
    }

    public interface IGenComponentType : IGenItem
    {
        string SymbolProps { get; }
        GenCompRealizationType RealizationType { get; }
        bool SupportsMultipleInstances { get; }
        int ImplementationCodeType { get; }
        IGenDataType GetImplDataType(IGenDataType applicationDataType);
        IGenItemSet GetIncludedDataTypes();
        IGenItemSet GetUsedDataTypes();
        IGenItemSet GetUnusedDataTypes();
        IGenItemSet GetStandardDataTypes();
        IGenItemSet GetUsedModeDeclarationGroups();
        IGenItemSet GetPerInstanceMemories();
        IGenItemSet GetCalibrationParameters();
        IGenItemSet GetPortPrototypes();
        IGenItemSet GetRunnables();
        IGenItemSet GetNvBlockDescriptors();
    }

    public interface IGenDataType : IGenItem
    {
        GenDataTypeCharacteristic DataTypeCharacteristic { get; }
        bool IsLocal { get; }
        string TypeEmitter { get; }
        int BaseTypeSize { get; }
        string SymbolProps { get; }
        bool UseInvalidValue { get; }
        string InvalidValue { get; }
        string NativeTypeQualifier { get; }
        IGenItemSet GetReferencingConstants();
    }

    public interface IGenDataTypeInteger : IGenItem
    {
        string BaseType { get; }
        bool UseScaling { get; }
        string Unit { get; }
        string UnitName { get; }
        double Factor { get; }
        double Offset { get; }
        string LowerLimit { get; }
        bool LowerLimitClosed { get; }
        string UpperLimit { get; }
        bool UpperLimitClosed { get; }
        bool UseScalingLimit { get; }
        string ScalingLowerLimit { get; }
        string ScalingUpperLimit { get; }
    }

    public interface IGenDataTypeEnumeration : IGenDataTypeInteger
    {
        IGenItemSet AllEnumerationElements { get; }
    }

    public interface IGenDataTypeReal : IGenItem
    {
        string BaseType { get; }
        bool UseScaling { get; }
        string Unit { get; }
        string UnitName { get; }
        double Factor { get; }
        double Offset { get; }
        double LowerLimit { get; }
        double UpperLimit { get; }
        bool UseScalingLimit { get; }
        double ScalingLowerLimit { get; }
        double ScalingUpperLimit { get; }
        int Encoding { get; }
        bool AllowNaN { get; }
    }

    public interface IGenDataTypeBool : IGenItem
    {
        string BaseType { get; }
    }

    public interface IGenDataTypeString : IGenItem
    {
        string BaseType { get; }
        int MaxCharLength { get; }
        int Encoding { get; }
    }

    public interface IGenDataTypeOpaque : IGenItem
    {
        string BaseType { get; }
        int NumOfBits { get; }
    }

    public interface IGenDataTypeArray : IGenItem
    {
        IGenDataType DataType { get; }
        int NumElements { get; }
        GenSizeSemantic SizeSemantic { get; }
    }

    public interface IGenDataTypeRecord : IGenItem
    {
        IGenItemSet RecordElements { get; }
    }

    public interface IGenRecordElement : IGenItem
    {
        IGenDataType DataType { get; }
        int OrderIndex { get; }
    }

    public interface IGenDataReference4 : IGenItem
    {
        IGenDataType DataType { get; }
        bool IsVoidRef { get; }
        GenImplPolicy ImplPolicy { get; }
        GenImplPolicy TargetPolicy { get; }
        string NativeTypeQualifier { get; }
    }

    /// <summary>Compu method getters of the AR4 data types, each read for one direction.</summary>
    public interface IGenCompuMethod4 : IGenItem
    {
        bool GetUseScaling(GenCompuScaleDirection direction);
        double GetFactor(GenCompuScaleDirection direction);
        double GetOffset(GenCompuScaleDirection direction);
        string GetLowerLimit(GenCompuScaleDirection direction);
        bool GetLowerInfinity(GenCompuScaleDirection direction);
        bool GetLowerLimitClosed(GenCompuScaleDirection direction);
        string GetUpperLimit(GenCompuScaleDirection direction);
        bool GetUpperInfinity(GenCompuScaleDirection direction);
        bool GetUpperLimitClosed(GenCompuScaleDirection direction);
        string GetScalingLowerLimit(GenCompuScaleDirection direction);
        bool GetScalingLowerInfinity(GenCompuScaleDirection direction);
        bool GetScalingLowerLimitClosed(GenCompuScaleDirection direction);
        string GetScalingUpperLimit(GenCompuScaleDirection direction);
        bool GetScalingUpperInfinity(GenCompuScaleDirection direction);
        bool GetScalingUpperLimitClosed(GenCompuScaleDirection direction);
        bool UseInvalidValue { get; }
        string InvalidValue { get; }
    }

    public interface IGenDataTypeBooleanApp4 : IGenCompuMethod4
    {
    }

    public interface IGenDataTypeNumericApp4 : IGenCompuMethod4
    {
        string GetUnitDisplay(GenCompuScaleDirection direction);
        IGenItemSet GetAllEnumerationElements(GenCompuScaleDirection direction);
    }

    public interface IGenDataTypeNumericImpl4 : IGenDataTypeNumericApp4
    {
        string BaseType { get; }
        int Encoding { get; }
        bool AllowNaN { get; }
        string GetUnitName(GenCompuScaleDirection direction);
    }

    public interface IGenDataTypeReference4 : IGenItem
    {
        IGenDataType DataType { get; }
        IGenItemSet GetAllEnumerationElements(GenCompuScaleDirection direction);
    }

    public interface IGenDataTypeStringApp4 : IGenItem
    {
        bool UseInvalidValue { get; }
        string InvalidValue { get; }
        GenSizeSemantic SizeSemantic { get; }
    }

    public interface IGenEnumerationElement : IGenItem
    {
        string Value { get; }
        int OrderIndex { get; }
        bool UseRange { get; }
        string UpperLimit { get; }
        string LowerLimit { get; }
    }

    public interface IGenConstant : IGenItem
    {
        string Value { get; }
        bool IsLocal { get; }
        bool Generate { get; }
        IGenItemSet ComposElementConstants { get; }
    }

    public interface IGenComposElementConstant : IGenConstant
    {
        int ArrayIndex { get; }
        int RecordElementIndex { get; }
        IGenRecordElement RecordElement { get; }
    }

    public interface IGenModeDeclaration : IGenItem
    {
        string Value { get; }
    }

    public interface IGenModeDeclarationGroup : IGenItem
    {
        IGenModeDeclaration InitialMode { get; }
        string OnTransitionValue { get; }
        int Category { get; }
        IGenItemSet ModeDeclarations { get; }
    }

    public interface IGenModeDeclarationGroupPrototype : IGenItem
    {
        IGenModeDeclarationGroup ModeDeclarationGroup { get; }
    }

    public interface IGenOsApplication : IGenItem
    {
        bool IsTrusted { get; }
        int CoreAssignment { get; }
    }

    public interface IGenTask : IGenItem
    {
        int GetMappedRunnableCount();
        GenTaskType TaskType { get; }
        IGenOsApplication OsApplication { get; }
        int Priority { get; }
        GenTaskSchedule TaskSchedule { get; }
        int RTETaskType { get; }
        int Activation { get; }
        bool ScheduleCalls { get; }
        int get_OrderIndex(IGenComponent component, IGenRunnable runnable);
    }

    public interface IGenGenericAttribute : IGenItem
    {
        IGenAttributeDefinition AttrDefinition { get; }
        string Value { get; }
    }

    public interface IGenAttributeDefinition : IGenItem
    {
        GenAttrDefValueType ValueType { get; }
        string[] EnumValues { get; }
        GenType ObjectType { get; }
        string DefaultValue { get; }
    }

    public interface IGenPortPrototype : IGenItem
    {
        string GetPortInterfaceName();
        bool IsServicePort();
        bool IsInput();
        bool IsNvSignalPort();
        bool UseIndirectAPI { get; }
        bool EnableTakeAddress { get; }
        IGenItemSet ModeDeclarationGroupPrototypes { get; }
        IGenItemSet GetPortDefArgValues();
        IGenItemSet GetCalibrationElementPrototypes();
        IGenItem get_InitValue(IGenDataElementPrototype dataElement);
        bool get_UsesE2EProtection(IGenDataElementPrototype dataElement);
        int get_HandleInvalid(IGenDataElementPrototype dataElement);
        string get_AliveTimeout(IGenDataElementPrototype dataElement);
        bool get_HandleNeverReceived(IGenDataElementPrototype dataElement);
        int get_RxFilter(IGenDataElementPrototype dataElement);
        bool get_EnableUpdate(IGenDataElementPrototype dataElement);
        bool get_CanInvalidate(IGenDataElementPrototype dataElement);
        bool get_UsesTxAcknowledge(IGenDataElementPrototype dataElement);
        int get_TxAcknowledgeTimeOut(IGenDataElementPrototype dataElement);
        int get_TxAcknowledgeTimeOutUnit(IGenDataElementPrototype dataElement);
        bool get_EnhancedModeAPI(IGenModeDeclarationGroupPrototype group);
        int get_ModeQueueLength(IGenModeDeclarationGroupPrototype group);
        bool get_UsesModeSwitchAcknowledge(IGenModeDeclarationGroupPrototype group);
        int get_SwitchAcknowledgeTimeOut(IGenModeDeclarationGroupPrototype group);
        int get_SwitchAcknowledgeTimeOutUnit(IGenModeDeclarationGroupPrototype group);
        IGenConstant get_CalibrationInitValue(IGenCalibrationElementPrototype element);
    }

    public interface IGenDataElementPrototype : IGenItem
    {
        IGenDataType DataType { get; }
        bool IsQueued { get; }
        GenCalibrationAccess CalibrationAccess { get; }
    }

    public interface IGenOperationPrototype : IGenItem
    {
        IGenItemSet GetOPApplicationErrors();
        IGenItemSet GetArgumentPrototypes();
    }

    public interface IGenArgumentPrototype : IGenItem
    {
        int ArgumentDirection { get; }
        int OrderIndex { get; }
        IGenDataType DataType { get; }
    }

    public interface IGenApplicationError : IGenItem
    {
        int ErrorCode { get; }
    }

    public interface IGenPortDefinedArgumentValue : IGenItem
    {
        string Value { get; }
        int OrderIndex { get; }
        IGenDataType DataType { get; }
    }

    public interface IGenSignalPort : IGenItem
    {
        IGenPortPrototype PortPrototype { get; }
        IGenDataElementPrototype DataElementPrototype { get; }
        string PortPrototypeName { get; }
        string DataElementPrototypeName { get; }
        string ComponentName { get; }
        string ComponentTypeName { get; }
        IGenComponentType ComponentType { get; }
        IGenSystemSignal SystemSignal { get; }
        GenConnectivity PortConnectivity { get; }
        IGenConstant InitValue { get; }
        int QueueLength { get; }
        IGenRecordElement RecordElement { get; }
        int ArrayIndex { get; }
        int COMSignalCount { get; }
        int COMSignalGroupCount { get; }
        string GetCOMSignalName(int index);
        string GetCOMSignalGroupName(int index);
        IGenItemSet GetComposSignalPorts();
        IGenSignalPort GetEnclosingSignalPort();
        bool IsComposite();
        bool IsInput();
        bool IsNvSignalPort();
        bool TxRxPortsHaveDifferentRecordLayout();
    }

    public interface IGenSystemSignal : IGenItem
    {
        GenConnectivity SignalConnectivity { get; }
        int Length { get; }
        IGenItemSet GetTxSignalPorts();
        IGenItemSet GetRxSignalPorts();
    }

    public interface IGenOperationPort : IGenItem
    {
        string PortPrototypeName { get; }
        string OperationPrototypeName { get; }
        string ComponentName { get; }
        int QueueLength { get; }
        bool IsInput();
        IGenOperationPort GetOperationServerPort();
        IGenItemSet GetOperationClientPorts();
    }

    public interface IGenModePort : IGenItem
    {
        IGenPortPrototype PortPrototype { get; }
        IGenModeDeclarationGroupPrototype ModeDeclarationGroupPrototype { get; }
        string PortPrototypeName { get; }
        string ModeDeclarationGroupPrototypeName { get; }
        IGenComponent Component { get; }
        bool IsInput();
        IGenItemSet GetModeDeclarationGroupReceiverPorts();
        IGenModePort GetModeDeclarationGroupSenderPort();
    }

    public interface IGenCalibrationPort : IGenItem
    {
        IGenCalibrationElementPrototype CalibrationElementPrototype { get; }
        IGenPortPrototype PortPrototype { get; }
        string PortPrototypeName { get; }
        string PortInterfaceName { get; }
        string ComponentName { get; }
        bool IsInput();
        IGenCalibrationPort GetCalibrationElementSenderPort();
    }

    public interface IGenCalibrationElementPrototype : IGenItem
    {
        IGenDataType DataType { get; }
        string ParameterGroup { get; }
        GenCalibrationAccess CalibrationAccess { get; }
    }

    public interface IGenCalibrationPrototype : IGenCalibrationElementPrototype
    {
    }

    public interface IGenCalibrationParameter : IGenCalibrationElementPrototype
    {
        int Scope { get; }
        IGenConstant InitValue { get; }
    }

    public interface IGenPerInstanceMemory : IGenItem
    {
        string ParameterGroup { get; }
        IGenItem DefaultValueSource { get; }
        bool UseDataTypeReference { get; }
        string CType { get; }
        string CTypeDefinition { get; }
        IGenDataType DataType { get; }
        GenCalibrationAccess CalibrationAccess { get; }
        IGenNvMemoryBlock NvMemoryBlock { get; }
    }

    public interface IGenNvMemoryBlock : IGenItem
    {
    }

    public interface IGenNvBlockDescriptor : IGenItem
    {
        IGenDataElementPrototype RamBlock { get; }
        IGenCalibrationPrototype RomBlock { get; }
        IGenConstant RomBlockInitValue { get; }
        IGenConstant RamBlockInitValue { get; }
        IGenItemSet NvBlockDataMappings { get; }
        IGenNvMemoryBlock NvMemoryBlock { get; }
        int DataSets { get; }
        int RamBlockStatusControl { get; }
        bool IsReadOnlyBlock { get; }
        bool RestoreAtStart { get; }
        bool WriteOnlyOnce { get; }
        bool StoreAtShutdown { get; }
    }

    public interface IGenNvBlockDataMapping : IGenItem
    {
        int ArrayIndex { get; }
        IGenRecordElement RecordElement { get; }
        IGenPortPrototype ReadNvMirrorPortProtoype { get; }
        IGenDataElementPrototype ReadNvMirrorDataElementPrototype { get; }
        IGenPortPrototype WrittenNvMirrorPortProtoype { get; }
        IGenDataElementPrototype WrittenNvMirrorDataElementPrototype { get; }
    }

    public interface IGenRunnable : IGenItem
    {
        string Symbol { get; }
        bool CanBeInvokedConcurrently { get; }
        int MinimumStartInterval { get; }
        int MinimumStartIntervalUnit { get; }
        bool IsInitRunnable { get; }
        string ShortNameOfInitTrigger { get; }
        IGenComponentType GetComponentType();
        IGenItemSet GetCyclicTriggers();
        IGenItemSet GetModeSwitchTriggers();
        IGenItemSet GetModeSwitchAckTriggers();
        IGenItemSet GetDataReceptionTriggers();
        IGenItemSet GetDataReceptionErrorTriggers();
        IGenItemSet GetDataSendCompletionTriggers();
        IGenItemSet GetOPInvocationTriggers();
        IGenItemSet GetOperationCallReturnsTriggers();
        IGenItemSet GetDirectReceivePoints();
        IGenItemSet GetPollingReceivePoints();
        IGenItemSet GetWaitingReceivePoints();
        IGenItemSet GetDirectSendPoints();
        IGenItemSet GetQueuedSendPoints();
        IGenItemSet GetAllDataAccesses();
        IGenItemSet GetWriteAccesses();
        IGenItemSet GetReadAccesses();
        IGenItemSet GetModeSwitchPoints();
        IGenItemSet GetModeAccessPoints();
        IGenItemSet GetServerCallPoints();
        IGenItemSet GetServerCallRetAccessesWithoutOPCall();
        IGenItemSet GetExclusiveAreaAccesses();
        IGenItemSet GetInterRunnableVariableAccesses();
    }

    public interface IGenTriggerSource : IGenItem
    {
    }

    public interface IGenCyclicTrigger : IGenItem
    {
        int CycleTime { get; }
        int CycleTimeUnit { get; }
        IGenItemSet ModeExecutionInhibitors { get; }
    }

    public interface IGenModeSwitchTrigger : IGenItem
    {
        IGenItemSet ModeExecutionInhibitors { get; }
        IGenPortPrototype PortPrototype { get; }
        IGenModeDeclarationGroupPrototype ModeDeclarationGroupPrototype { get; }
        GenModeSwitchTriggerType TriggerCondition { get; }
        IGenModeDeclaration ModeDeclaration { get; }
        IGenModeDeclaration ModeDeclarationDestination { get; }
    }

    public interface IGenModeSwitchAckTrigger : IGenItem
    {
        IGenItemSet TriggerSources { get; }
        IGenItemSet ModeExecutionInhibitors { get; }
        IGenPortPrototype PortPrototype { get; }
        IGenModeDeclarationGroupPrototype ModeDeclarationGroupPrototype { get; }
    }

    public interface IGenModeExecutionInhibitor : IGenItem
    {
        IGenPortPrototype PortPrototype { get; }
        IGenModeDeclarationGroupPrototype ModeDeclarationGroupPrototype { get; }
        IGenModeDeclaration ModeDeclaration { get; }
    }

    public interface IGenDataReceptionTrigger : IGenItem
    {
        IGenItemSet ModeExecutionInhibitors { get; }
        IGenPortPrototype PortPrototype { get; }
        IGenDataElementPrototype DataElementPrototype { get; }
    }

    public interface IGenDataReceptionErrorTrigger : IGenDataReceptionTrigger
    {
    }

    public interface IGenDataSendComplTrigger : IGenDataReceptionTrigger
    {
        IGenItemSet TriggerSources { get; }
    }

    public interface IGenOPInvocationTrigger : IGenItem
    {
        IGenPortPrototype PortPrototype { get; }
        IGenOperationPrototype OperationPrototype { get; }
    }

    public interface IGenOperationCallReturnsTrigger : IGenOPInvocationTrigger
    {
        IGenItemSet TriggerSources { get; }
        IGenItemSet ModeExecutionInhibitors { get; }
    }

    public interface IGenRunnableDataAccess : IGenItem
    {
        IGenPortPrototype PortPrototype { get; }
        IGenDataElementPrototype DataElementPrototype { get; }
        GenRunnableDataAccessMode AccessType { get; }
        int TxAcknowledgeMode { get; }
        int TimeOut { get; }
        int TimeOutUnit { get; }
    }

    public interface IGenRunnableOperationAccess : IGenItem
    {
        IGenPortPrototype PortPrototype { get; }
        IGenOperationPrototype OperationPrototype { get; }
        GenRunnableOperationAccessMode AccessType { get; }
        GenRunnableOpCallReturnsMode OperationCallReturnsMode { get; }
        int TimeOut { get; }
        int TimeOutUnit { get; }
    }

    public interface IGenModeSwitchPoint : IGenItem
    {
        IGenPortPrototype PortPrototype { get; }
        IGenModeDeclarationGroupPrototype ModeDeclarationGroupPrototype { get; }
        int ModeSwitchAckMode { get; }
        int AccessType { get; }
    }

    public interface IGenModeAccessPoint : IGenItem
    {
        IGenPortPrototype PortPrototype { get; }
        IGenModeDeclarationGroupPrototype ModeDeclarationGroupPrototype { get; }
    }

    public interface IGenExclusiveArea : IGenItem
    {
    }

    public interface IGenExclusiveAreaAccess : IGenItem
    {
        int AccessType { get; }
        IGenExclusiveArea ExclusiveArea { get; }
    }

    public interface IGenInterRunnableVariable : IGenItem
    {
        IGenDataType DataType { get; }
        GenCalibrationAccess CalibrationAccess { get; }
        IGenConstant InitValue { get; }
        GenInterRunVarComApproachType ComApproachType { get; }
    }

    public interface IGenInterRunnableVariableAccess : IGenItem
    {
        IGenInterRunnableVariable InterRunnableVariable { get; }
        GenInterRunVarAccessMode AccessType { get; }
    }

    public enum GenARVersion { AR4 = 4 }

    public enum GenType { GenType_ECUProject = 1 }

    public enum GenDataTypeCharacteristic
    {
        GenDataTypeCharacteristicPrimitive,
        GenDataTypeCharacteristicReal,
        GenDataTypeCharacteristicEnum,
        GenDataTypeCharacteristicBool,
        GenDataTypeCharacteristicString,
        GenDataTypeCharacteristicOpaque,
        GenDataTypeCharacteristicArray,
        GenDataTypeCharacteristicStruct,
        GenDataTypeCharacteristicReference,
        GenDataTypeCharacteristicIntRef,
        DTC_APP_NUMERICAL,
        DTC_APP_ENUMERATION,
        DTC_APP_BOOLEAN,
        DTC_APP_STRING,
        DTC_APP_ARRAY,
        DTC_APP_RECORD,
        DT_UINT8
    }

    public enum GenCompuScaleDirection { direction_internal_to_physical, direction_physical_to_internal }

    public enum GenSizeSemantic { GEN_SIZE_SEMANTIC_STATIC, GEN_SIZE_SEMANTIC_DYNAMIC }

    public enum GenConnectivity { GenConnectivity_none, GenConnectivity_Unconnected, GenConnectivity_Unidirectional, GenConnectivity_BiDirectional }

    public enum GenCalibrationAccess { GenCalibrationAccess_NONE }

    public enum GenCompRealizationType { GenCompRealizationType_NVBlockComponent = 1, GenCompRealizationAdaptiveAutosarService }

    public enum GenAtomicVariableAccessType { GenAtomicVariableAccess8BitType = 1, GenAtomicVariableAccessPlatformType }

    public enum GenAttrDefValueType { GenAttrDefValueType_Enumeration = 1 }

    public enum GenImplPolicy { GenImplPolicy_Const = 1 }

    public enum GenTaskType { GenTaskType_Periodic = 1, GenTaskType_Background }

    public enum GenTaskSchedule { GenTaskSchedule_Preemptive = 1 }

    public enum GenModeSwitchTriggerType { GenModeSwitchTrigger_Transition = 1 }

    public enum GenRunnableDataAccessMode { GenRunnableDataAccessModeSend = 1 }

    public enum GenRunnableOperationAccessMode { GenRunnableOperationAccessModeNone }

    public enum GenRunnableOpCallReturnsMode { GenRunnableOpCallReturnsModeNone }

    public enum GenInterRunVarAccessMode { GenInterRunVarAccessMode_Read = 1, GenInterRunVarAccessMode_Write, GenInterRunVarAccessMode_ReadWrite }

    public enum GenInterRunVarComApproachType { GenInterRunVarComApproachType_Buffered = 1 }
}
