/*
 * Reads the project data exposed by a generator service API and writes it as an indented JSON
 * file. SerializeGenData fixes the thread culture and creates one SerializationContext. It builds
 * a SystemInfo from the context and the API, then serializes that object graph with Json.NET. Any
 * error reported through the context during reading or writing sets its sticky Failed flag; the
 * output file is then deleted and a SerializerException is thrown. The nested helpers build GUID
 * link arrays, variant name lists, copies of the generation parameters and constant element trees
 * for dynamic arrays. The static IsAr3 switch controls whether GUIDs are filled in and whether
 * some extra error messages are sent.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Interop.DVGenAPILib;
using Vector.Velrono.Source;
using Vector.Velrono.Source.Utilities;
using System.Runtime;
using System.Globalization;
using System.Threading;

namespace Vector.Velrono.MicrosarRteGenSerializer
{
    public partial class MicrosarRteGenSerializer : IMicrosarRteGenSerializer
    {

        /// <summary>
        /// Builds the string arrays used as links to generator items; it is static-only, so the
        /// private constructor stops instances.
        /// </summary>
        private class OLEObjectMapper
        {
            /// <summary>
            /// Returns a one-slot array; the GUID is only copied in when IsAr3 is true, otherwise
            /// the single slot stays null.
            /// </summary>
            public static string[] createLink(IGenItem o)
            {
                string[] result = new string[1];
                if (IsAr3)
                { 
                    result[0] = o.GUID;
                }
                return result;
            }
            /// <summary>
            /// Same as the one-item overload, but the array has two slots in argument order: o's
            /// GUID first, then o2's. Both stay null when IsAr3 is false.
            /// </summary>
            public static string[] createLink(IGenItem o, IGenItem o2)
            {
                string[] result = new string[2];               
                if (IsAr3)
                {
                    result[0] = o.GUID;
                    result[1] = o2.GUID;
                }
                return result;
            }
            private OLEObjectMapper()
            { }
        }

        /// <summary>
        /// Thrown at the end of SerializeGenData when the context has failed, so the calling
        /// generation run fails too.
        /// </summary>
        public class SerializerException : ApplicationException
        {
            public SerializerException()
            {
            }
            public SerializerException(string message)
                : base(message)
            { }
            public SerializerException(string message, Exception inner)
                : base(message, inner)
            { }
        }

        /// <summary>
        /// Returns the short names of the variants an element belongs to. Invariant elements get
        /// every predefined variant. Others get only the variants they are active in.
        /// </summary>
        private static string[] GetVariantList(SerializationContext context, Interop.DVGenAPILibAR4.IGenVariantInfo variantInfo)
        {
            List<string> variantList = new List<string>();
            if (variantInfo.IsInvariant())
            {
                // The AR4 object API comes from an `as` cast of the service API's GenObjectAPI.
                Interop.DVGenAPILibAR4.IGenObjectAPI genObjAPI = context.serviceapi.GenObjectAPI as Interop.DVGenAPILibAR4.IGenObjectAPI;
                Interop.DVGenAPILibAR4.IGenItemSet predefinedSet = genObjAPI.GetPredefinedVariants();
                if (predefinedSet.Count > 0)
                {
                    // The item sets are indexed from 1 up to Count inclusive, so the loop starts
                    // at 1.
                    for (var i = 1; i <= predefinedSet.Count; i++)
                    {
                        variantList.Add(predefinedSet[i].ShortName);
                    }
                }
                else
                {
                    // With no predefined variants, an invariant element still gets one empty
                    // entry, so the returned array is never empty on this path.
                    variantList.Add("");
                }                
            }
            else
            {
                // Non-invariant path: the names come in the order of the ActiveInVariants set, and
                // an empty set gives an empty array.
                Interop.DVGenAPILibAR4.IGenItemSet set = variantInfo.ActiveInVariants();
                for (var i = 1; i <= set.Count; i++)
                {
                    variantList.Add(set[i].ShortName);
                }
            }
            return variantList.ToArray();
        }

        /// <summary>
        /// Entry point: obj must be the generator's service API. The method returns normally only
        /// when reading and serializing both finished with no error reported; otherwise it throws
        /// and leaves no output file behind.
        /// </summary>
        public void SerializeGenData(object obj, string outputfile)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");  //This language setting is used to ensure english texts to be used in VelroNo.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            // The code pages used for string constants are only served on .NET once this provider is
            // registered.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            // An `as` cast, so an object that is not an IGenServiceAPI leaves serviceapi null.
            IGenServiceAPI serviceapi = obj as IGenServiceAPI;
            SystemInfo sysInfo = null;
            // The context must exist before SystemInfo is built, because errors found while
            // reading are reported through it and set its Failed flag.
            SerializationContext context = new SerializationContext(serviceapi);
            try
            {
                sysInfo = new SystemInfo(context, serviceapi);
            }
            catch (Exception ex)
            {
                // The context's error stack is appended to this message, and Failed is set before
                // the exception is thrown again.
                context.reportError("Could not read GenAPI data.\n" + ex.Message + ex.StackTrace);
                sysInfo = null;
                context = null;
                serviceapi = null;
                // References are dropped and a collection is forced, with a wait for pending
                // finalizers, so objects no longer reachable are finalized before the exception
                // leaves the method.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                throw ex;
            }
            // Reading can report errors without throwing; in that case nothing is written, and the
            // failure check below throws instead.
            if (!context.Failed)
            {
                try
                {
                    // PreserveReferencesHandling.Objects makes Json.NET write an object reached
                    // twice in full once, then refer to it by $id/$ref. NullValueHandling.Ignore
                    // drops null members from the output.
                    JsonSerializerSettings settings = new JsonSerializerSettings() { PreserveReferencesHandling = PreserveReferencesHandling.Objects, NullValueHandling = NullValueHandling.Ignore };
                    JsonSerializer serializer = JsonSerializer.Create(settings);
                    // Creates the target folder first, because StreamWriter does not create
                    // missing directories.
                    Directory.CreateDirectory(Path.GetDirectoryName(outputfile));
                    using StreamWriter sw = new StreamWriter(outputfile);
                    JsonTextWriter writer = new JsonTextWriter(sw);
                    writer.Formatting = Formatting.Indented; //for easier reading
                    // Serializing reads the SystemInfo graph again, so errors reported through the
                    // context during this step also set Failed.
                    serializer.Serialize(writer, sysInfo);
                    writer.Close();
                }
                catch (Exception ex)
                {
                    context.reportError("Could not serialize.\n" + ex.Message + ex.StackTrace);
                    sysInfo = null;
                    context = null;
                    serviceapi = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    throw ex;
                }
            }
            try
            {
                // Failed stays set once any error is reported, so a file written before a later
                // error is still removed here.
                if (context.Failed)
                {
                    if (File.Exists(outputfile))
                    {
                        File.Delete(outputfile);
                        if (IsAr3)
                        {
                            context.reportError("Removing JSON file due to previous errors.\n");
                        }
                    }
                    if (IsAr3)
                    {
                        context.reportError("Serialization error. See output for details.\n");
                    }
                    // An exception with no message, since the errors have already been sent to the
                    // service API.
                    throw new SerializerException();    //make sure generation fails
                }
            }
            catch (SerializerException se)
            {
                throw se;
            }
            finally
            {
                // Runs on success and on the failure path alike, releasing the references and
                // waiting for finalizers before the method ends.
                sysInfo = null;
                context = null;
                serviceapi = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

        }

        /// <summary>
        /// Shared state for one serialization run: string-keyed lookup tables, a stack of context
        /// labels used in error text, and the Failed flag that SerializeGenData checks.
        /// </summary>
        private class SerializationContext : IReportError
        {
            public IGenServiceAPI serviceapi;

            /// <summary>
            /// SortedDictionary keeps entries in key order, so anything that walks these tables
            /// sees the same order for the same keys.
            /// </summary>
            public SortedDictionary<string, Constant> constants;
            public SortedDictionary<string, DataType> dataTypes;
            public SortedDictionary<string, ApplicationDataType> applicationDataTypes;
            public SortedDictionary<string, ModeGroup> modeDeclarationGroups;
            public SortedDictionary<string, PortDataElement> portDataElements;

            public SortedDictionary<string, PortOperation> portOperations;

            public SortedDictionary<string, PortModeGroup> portModeGroups;

            public SortedDictionary<string, ComponentType> componentTypes;
            public SortedDictionary<string, OsApplication> osApplications;
            public SortedDictionary<string, ExclusiveArea> exclusiveAreas;
            public SortedDictionary<string, InterRunnableVariable> interRunnableVariables;
            public SortedDictionary<string, Task> tasks;
            public SortedDictionary<string, LdComPdu> ldComPdus;
            public SortedDictionary<string, ComSignal> comSignals;
            public SortedDictionary<string, ComSignalGroup> comSignalGroups;
            public SortedDictionary<string, bool> activeSignalPorts;
            public SortedDictionary<string, SystemSignalInternal> systemSignals;
            public SortedDictionary<string, bool> activeModeAccessPoints;
            public SortedDictionary<string, CyclicTrigger> cyclicTriggers;
            public Dictionary<string, int> constantvaluetoidmap;
            public Dictionary<string, int> constantidcounters;

            /// <summary>
            /// Used as a stack through push and pop. Each push needs a matching pop, or later
            /// errors carry stale context.
            /// </summary>
            public LinkedList<string> contextInfo = new LinkedList<string>();

            /// <summary>
            /// Set only by reportError and never cleared here, so one error marks the whole run as
            /// failed.
            /// </summary>
            public bool Failed;

            public SerializationContext(IGenServiceAPI s)
            {
                serviceapi = s;

                constants = new SortedDictionary<string, Constant>();
                dataTypes = new SortedDictionary<string, DataType>();
                applicationDataTypes = new SortedDictionary<string, ApplicationDataType>();
                modeDeclarationGroups = new SortedDictionary<string, ModeGroup>();
                portDataElements = new SortedDictionary<string, PortDataElement>();
                componentTypes = new SortedDictionary<string, ComponentType>();
                osApplications = new SortedDictionary<string, OsApplication>();
                portOperations = new SortedDictionary<string, PortOperation>();
                portModeGroups = new SortedDictionary<string, PortModeGroup>();
                exclusiveAreas = new SortedDictionary<string, ExclusiveArea>();
                interRunnableVariables = new SortedDictionary<string, InterRunnableVariable>();
                tasks = new SortedDictionary<string, Task>();
                ldComPdus = new SortedDictionary<string, LdComPdu>();
                comSignals = new SortedDictionary<string, ComSignal>();
                comSignalGroups = new SortedDictionary<string, ComSignalGroup>();
                activeSignalPorts = new SortedDictionary<string, bool>();
                systemSignals = new SortedDictionary<string, SystemSignalInternal>();
                activeModeAccessPoints = new SortedDictionary<string, bool>();
                cyclicTriggers = new SortedDictionary<string, CyclicTrigger>();

                constantvaluetoidmap = new Dictionary<string, int>();
                constantidcounters = new Dictionary<string, int>();
            }

            public void push(string s) { contextInfo.AddLast(s); }

            public void pop() { contextInfo.RemoveLast(); }

            /// <summary>
            /// Appends the context stack from oldest to newest entry. With "A" then "B" pushed, the
            /// text ends in " (A B )" and a newline. An empty stack adds nothing.
            /// </summary>
            public void reportError(string text)
            {
                string loginfo = "";
                if (contextInfo.Count > 0)
                {
                    loginfo += " (";
                    foreach (var item in contextInfo)
                        loginfo += item + " ";
                    loginfo += ")\n";
                }
                // The message is sent to the service API first, and only then is Failed set.
                serviceapi.ReportErrorText("[Internal Error] RTE - " + text + loginfo, true);
                Failed = true;
            }
        }

        /// <summary>
        /// Copies the service API's generation settings into plain fields, taking VerboseLevel from
        /// the API's DetailLevel.
        /// </summary>
        private class GenerationParameters
        {
            public string License;
            public string LicenseKey;
            public int VerboseLevel;
            public bool ShortNamesRestricted;
            public string[] GenerationModes;
            public string FileName;
            public string WorkspacePath;
            public string GeneratorBasePath;
            public string OutputDirectory;
            public string ContractPhaseOutputDirectory;
            public string CompTemplateOutputDirectory;
            public string RTEOutputDirectory;
            public string ECUTemplateOutputDirectory;
            public string ComponentsOutputDirectory;
            public string A2LOutputDirectory;

            public GenerationParameters(IGenServiceAPI serviceAPI)
            {
                License = serviceAPI.GenerationParameters.License;
                LicenseKey = serviceAPI.GenerationParameters.LicenseKey;
                VerboseLevel = serviceAPI.DetailLevel;
                ShortNamesRestricted = serviceAPI.GenerationParameters.ShortNamesRestricted;
                // Split on commas with no trimming: "A,B" gives ["A","B"], while "A, B" keeps the
                // leading space in " B".
                GenerationModes = serviceAPI.GenerationParameters.GenerationType.Split(',');
                FileName = serviceAPI.GenerationParameters.FileName;
                WorkspacePath = serviceAPI.GenerationParameters.WorkspacePath;
                GeneratorBasePath = serviceAPI.GenerationParameters.GeneratorBasePath;
                OutputDirectory = serviceAPI.GenerationParameters.OutputDirectory;
                ContractPhaseOutputDirectory = serviceAPI.GenerationParameters.ContractPhaseOutputDirectory;
                CompTemplateOutputDirectory = serviceAPI.GenerationParameters.CompTemplateOutputDirectory;
                RTEOutputDirectory = serviceAPI.GenerationParameters.RTEOutputDirectory;
                ECUTemplateOutputDirectory = serviceAPI.GenerationParameters.ECUTemplateOutputDirectory;
                ComponentsOutputDirectory = serviceAPI.GenerationParameters.ComponentsOutputDirectory;
                A2LOutputDirectory = serviceAPI.GenerationParameters.A2LOutputDirectory;
            }
        }

        partial class ConstantElement
        {
            public string ConstantValue;
            public ConstantElement[] ElementList;
            /// <summary>
            /// Converts a value with the implementation type's conversion data when that type is
            /// primitive and allows it. A second conversion with the application type runs when the
            /// implementation type is not primitive or does not use scaling. A primitive type that
            /// converts without scaling therefore goes through both steps.
            /// </summary>
            public static string PhysicalToInternal(SerializationContext context, DataType contextDataType, ApplicationDataType contextApplicationDataType, string value)
            {
                PrimitiveDataType primitiveDataType = contextDataType as PrimitiveDataType;
                // The last argument is false only when the implementation type's class equals the
                // real characteristic, compared through the enum's GetHashCode, which returns its
                // underlying value.
                if (primitiveDataType != null && primitiveDataType.canConvertPhysicalToInternal())
                {
                    value = Conversion<GenCompuScaleDirection>.ConvertToInternal(context,
                            value,
                            primitiveDataType.EnumerationRangeList,
                            primitiveDataType.UseScaling,
                            primitiveDataType.Factor,
                            primitiveDataType.Offset,
                            !(primitiveDataType.DataTypeClass == GenDataTypeCharacteristic.GenDataTypeCharacteristicReal.GetHashCode()));
                }
                // This step reads contextApplicationDataType, so the caller must supply it
                // whenever this condition holds.
                if (primitiveDataType is null || (false == primitiveDataType.UseScaling))
                {
                    value = Conversion<GenCompuScaleDirection>.ConvertToInternal(context,
                        value,
                        contextApplicationDataType.EnumerationRangeList,
                        contextApplicationDataType.UseScaling,
                        contextApplicationDataType.Factor,
                        contextApplicationDataType.Offset,
                        !(contextDataType.DataTypeClass == GenDataTypeCharacteristic.GenDataTypeCharacteristicReal.GetHashCode()));
                }
                return value;
            }
            public ConstantElement(string value)
            {
                ConstantValue = value;
            }
            /// <summary>
            /// Fills one size entry per dimension into array. Slot array.Length - dimension gets
            /// the element count of this level, and the recursion then descends into the first
            /// inner constant only. For 3 rows of 4 with a two-slot array, the result is ["3","4"].
            /// Only the first element's count is sampled at each deeper level.
            /// </summary>
            private ConstantElement[] createDynamicArraySizeList(ConstantElement[] array, IGenItemSet composConstants, int dimension)
            {
                if (dimension > 0)
                {
                    ConstantElement sizeItem = new ConstantElement(null);
                    sizeItem.ConstantValue = composConstants.Count.ToString();
                    array[array.Length - dimension] = sizeItem;
                    foreach (IGenComposElementConstant innerConstant in composConstants)
                    {
                        createDynamicArraySizeList(array, innerConstant.ComposElementConstants, dimension - 1);
                        // The break stops after the first child. An empty level leaves the deeper
                        // slots null.
                        break;
                    }
                }
                return array;
            }

            /// <summary>
            /// Builds the nested element tree for a dynamic array. Leaves are built from the
            /// constants at dimension 1, and each higher level becomes a container with a null
            /// value whose ElementList holds the next level. A dimension of 0 or less yields an
            /// empty array.
            /// </summary>
            private ConstantElement[] createDynamicArrayElementList(SerializationContext context, IGenItemSet composConstants, DataType implementationBaseType, ApplicationDataType applicationBaseType, int dimension)
            {
                // Keyed by ArrayIndex, so elements come out in index order whatever order the set
                // enumerates them in. A repeated ArrayIndex makes Add throw.
                SortedList<int, ConstantElement> elements = new SortedList<int, ConstantElement>();
                if (dimension > 0)
                {
                    foreach (IGenComposElementConstant innerConstant in composConstants)
                    {
                        ConstantElement element;
                        if (dimension == 1)
                        {
                            element = new ConstantElement(context, "", (IGenConstant)innerConstant, implementationBaseType, applicationBaseType);
                        }
                        else
                        {
                            element = new ConstantElement(null);
                            element.ElementList = createDynamicArrayElementList(context, innerConstant.ComposElementConstants, implementationBaseType, applicationBaseType, dimension - 1);
                        }
                        elements.Add(innerConstant.ArrayIndex, element);
                    }
                }
                return new List<ConstantElement>(elements.Values).ToArray();
            }

            /// <summary>
            /// Like createDynamicArrayElementList, but each sub-array above the last dimension
            /// stores its own length, so rows may differ in size.
            /// </summary>
            private ConstantElement[] createFullyFlexibleDynamicArrayElementList(SerializationContext context, IGenItemSet composConstants, DataType implementationBaseType, ApplicationDataType applicationBaseType, int dimension)
            {
                SortedList<int, ConstantElement> elements = new SortedList<int, ConstantElement>();
                // The innermost dimension has no size wrapper and is built by the plain element
                // list builder.
                if (dimension == 1)
                {
                    return createDynamicArrayElementList(context, composConstants, implementationBaseType, applicationBaseType, dimension);
                }
                else if (dimension > 1)
                {
                    foreach (IGenComposElementConstant innerConstant in composConstants)
                    {
                        var element = new ConstantElement(null);
                        // Every entry becomes a pair. Slot 0 holds this row's child count as text,
                        // and slot 1 is a container with the row's elements. Rows of 2 and 3 items
                        // give ["2",[a,b]] and ["3",[c,d,e]].
                        element.ElementList = new ConstantElement[2];
                        element.ElementList[0] = new ConstantElement(innerConstant.ComposElementConstants.Count.ToString());
                        element.ElementList[1] = new ConstantElement(null);
                        element.ElementList[1].ElementList = createFullyFlexibleDynamicArrayElementList(context, innerConstant.ComposElementConstants, implementationBaseType, applicationBaseType, dimension - 1);
                        elements.Add(innerConstant.ArrayIndex, element);
                    }
                }
                return new List<ConstantElement>(elements.Values).ToArray();
            }

        }

        /// <summary>
        /// A mutable static shared by all instances. When it is false, createLink returns arrays of
        /// nulls and SerializeGenData skips its extra error messages.
        /// </summary>
        public static bool IsAr3 = true;
    }
}
