// Stand-in for the host tool's GenAPI COM interop (AR4 object model), which cannot be had here.
// It declares only the members that the serializer calls; GenModel.cs gives them a model to read.
using System.Collections;

namespace Interop.DVGenAPILibAR4
{
    public interface IGenItem
    {
        string ShortName { get; }
    }

    public interface IGenItemSet : IEnumerable
    {
        int Count { get; }
        IGenItem this[int index] { get; }
    }

    public interface IGenObjectAPI
    {
        IGenItemSet GetPredefinedVariants();
    }

    public interface IGenVariantInfo
    {
        bool IsInvariant();
        IGenItemSet ActiveInVariants();
    }

    public interface IGenComponentType
    {
        IGenDataType GetMDGImplDataType(IGenModeDeclarationGroup group);
        IGenItemSet GetServiceDependenciesByType(GenServiceNeedType type);
    }

    public interface IGenModeDeclarationGroup
    {
    }

    public interface IGenDataType
    {
        string Package { get; }
        GenDataTypeCharacteristic DataTypeCharacteristic { get; }
        GenBaseTypeEncoding BaseTypeEncoding { get; }
        GenCompuMethodCategory CompuMethodCategory_AR4 { get; }
    }

    public interface IGenDataTypeArray
    {
        GenDynArraySizeProfile DynamicArraySizeProfile { get; }
    }

    public interface IGenDataTypeRecord
    {
        GenDynArraySizeProfile DynamicArraySizeProfile { get; }
    }

    public interface IGenDataTypeUnion
    {
        IGenItemSet UnionElements { get; }
    }

    public interface IGenUnionElement : IGenItem
    {
        IGenDataType DataType { get; }
        int OrderIndex { get; }
    }

    public interface IGenDataTypeReference4
    {
        IGenDataType DataType { get; }
        bool UseInvalidValue { get; }
        string InvalidValue { get; }
        IGenItemSet GetAllEnumerationElements(GenCompuScaleDirection direction);
        bool GetUseScaling(GenCompuScaleDirection direction);
        string GetUnitDisplay(GenCompuScaleDirection direction);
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
    }

    public interface IGenEnumerationElement
    {
        string ShortLabel { get; }
        string BitfieldMask { get; }
    }

    public interface IGenArgumentPrototype
    {
        int ServerArgumentImplPolicy { get; }
    }

    public interface IGenOperationPort
    {
        IGenItemSet COMObjects { get; }
        GenE2EProfile get_E2EProfile(GenE2ECsDirection direction);
    }

    public interface IGenOperationCOMObjects
    {
        IGenItem CallObject { get; }
        IGenItem ReturnObject { get; }
    }

    public interface IGenCOMSignal : IGenItem
    {
        string ISignalMappingRef { get; }
        IGenItemSet DataTransformations { get; }
    }

    public interface IGenCOMSignalGroup : IGenCOMSignal
    {
        IGenItemSet COMGroupSignals { get; }
    }

    public interface IGenLdCOMPdu : IGenCOMSignal
    {
    }

    public interface IGenDataTransformation : IGenItem
    {
        int TransformationKind { get; }
    }

    public interface IGenSignalPort : IGenItem
    {
        string ComponentName { get; }
        string PortPrototypeName { get; }
        string DataElementPrototypeName { get; }
        Interop.DVGenAPILib.IGenDataElementPrototype DataElementPrototype { get; }
        GenE2EProfile E2EProfile { get; }
        IGenItemSet COMSignalGroups { get; }
        IGenItemSet LdCOMPdus { get; }
        IGenItemSet COMSignals { get; }
    }

    public interface IGenSystemSignal
    {
        IGenItemSet GetTexttableMappings();
    }

    public interface IGenTexttableMapping
    {
        IGenSignalPort SignalPort_First { get; }
        IGenSignalPort SignalPort_Second { get; }
        string FirstBitfieldMask { get; }
        string SecondBitfieldMask { get; }
        bool IdenticalMapping { get; }
        GenTexttableMappingDirection MappingDirection { get; }
        IGenItemSet GetTexttableValuePairs();
    }

    public interface IGenTexttableValuePair
    {
        int FirstValue { get; }
        int SecondValue { get; }
    }

    public interface IGenRunnable
    {
        IGenItemSet BackgroundTriggers { get; }
        IGenItemSet GetDirectReceivePointsByValue();
    }

    public interface IGenBackgroundTrigger : IGenItem
    {
        IGenItemSet ModeExecutionInhibitors { get; }
    }

    public interface IGenCyclicTrigger : IGenItem
    {
    }

    public interface IGenModeAccessPoint
    {
        GenModeAccessRole AccessRole { get; }
    }

    public interface IGenNvBlockDescriptor
    {
        bool SupportDirtyFlag { get; }
        IGenCyclicTrigger CyclicTrigger { get; }
        bool StoreCyclic { get; }
        bool StoreImmediate { get; }
        IGenItemSet GetRoleBasedPortAssignments();
    }

    public interface IGenNvBlockDataPrototype
    {
        string ParameterGroup { get; }
    }

    public interface IGenNvBlockDataMapping
    {
        IGenUnionElement UnionElement { get; }
    }

    public interface IGenServiceDependency : IGenItem
    {
        IGenItemSet GetRoleBasedPortAssignments();
    }

    public interface IGenRoleBasedPortAssignment
    {
        IGenItem PortPrototype { get; }
        string Role { get; }
    }

    /// <summary>Numbered as in the AR3 enumeration; the union exists only here.</summary>
    public enum GenDataTypeCharacteristic { DTC_UNION = 17 }

    public enum GenCompuScaleDirection { direction_internal_to_physical, direction_physical_to_internal }

    public enum GenCompuMethodCategory { Algebraic = 1 }

    public enum GenBaseTypeEncoding
    {
        GEN_BASE_TYPE_ENCODING_ASCII,
        GEN_BASE_TYPE_ENCODING_UTF8,
        GEN_BASE_TYPE_ENCODING_UTF16BE,
        GEN_BASE_TYPE_ENCODING_UTF16LE,
        GEN_BASE_TYPE_ENCODING_ISO_8859_15,
        GEN_BASE_TYPE_ENCODING_ISO_8859_2
    }

    public enum GenDynArraySizeProfile
    {
        GenDynArraySizeProfile_Off,
        GenDynArraySizeProfile_CLinear,
        GenDynArraySizeProfile_Flexible,
        GenDynArraySizeProfile_CNonLinear,
        GenDynArraySizeProfile_Rectangular
    }

    public enum GenE2EProfile { GenE2EProfile_None }

    public enum GenE2ECsDirection { GenClientToServerDirection, GenServerToClientDirection }

    public enum GenTexttableMappingDirection
    {
        GenTexttableMappingDirection_BiDirectional,
        GenTexttableMappingDirection_OneWay_1_2,
        GenTexttableMappingDirection_OneWay_2_1
    }

    public enum GenModeAccessRole { GenModeAccessRoleSent = 1 }

    public enum GenServiceNeedType { GenServiceNeedTypeNvmBlockNeeds }
}
