/*
 * Runs the serializer on JSON models loaded by GenModel.Load and checks the JSON it writes,
 * including the $id/$ref links that tie an entry in one table to an entry in another. Tests that
 * expect failure write an altered model to a temporary file, capture Console.Error, require a
 * SerializerException and require that no output file remains. ConversionTests call the static
 * Conversion helpers directly with fixed numbers, so each expected value can be traced by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Interop.DVGenAPILib;
using Newtonsoft.Json.Linq;
using Vector.Velrono.MicrosarRteGenSerializer;
using Vector.Velrono.Source.Utilities;
using Xunit;

namespace VectorVelrono.Tests
{
    /// <summary>
    /// Serializes the models in Models/ as the host does. IsAr3 is static and set by each run, so
    /// these tests stay in one class and do not run in parallel with each other.
    /// </summary>
    public class MicrosarRteGenSerializerTests
    {
        private static JObject Serialize(string model)
        {
            // The random name becomes a folder that does not exist yet, so the test only passes if
            // SerializeGenData creates that folder for rte.json.
            string output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "rte.json");
            new MicrosarRteGenSerializer().SerializeGenData(GenModel.Load(model), output);
            JObject json = JObject.Parse(File.ReadAllText(output));
            // The JSON is fully parsed into memory first, so deleting the folder and its contents
            // does not affect the returned object.
            Directory.Delete(Path.GetDirectoryName(output), true);
            return json;
        }

        [Fact]
        public void Ar3EcuProject()
        {
            JObject json = Serialize("Models/ar3-ecu.json");

            Assert.True((bool)json["IsAUTOSAR3Rte"]);
            Assert.Equal("BodyEcu", (string)json["ECUName"]);
            Assert.Equal(new[] { "RTE", "Contract" }, json["GenerationParameters"]["GenerationModes"].Values<string>());
            Assert.Equal(1, (int)json["PlatformSettings"]["MaxAtomicMemoryAccess"]);
            JToken speed = json["DataTypeTable"]["Speed_T"];
            Assert.Equal("0", (string)speed["LowerLimit"]);
            Assert.Equal("499", (string)speed["UpperLimit"]);
            Assert.Equal(0.5, (double)speed["Factor"]);
            Assert.Equal("0", (string)speed["ReferencingConstantsList"][0]["ConstantValue"]);
            Assert.Equal(new[] { "SpeedSensor" }, speed["IsUsedByComponentNameList"].Values<string>());
            JToken task = json["TaskTable"]["Task_10ms"];
            Assert.True((bool)task["Preemptive"]);
            JToken component = json["Components"][0];
            Assert.Equal("SpeedSensor_Inst", (string)component["ComponentInstanceName"]);
            JToken trigger = component["ComponentType"]["Runnables"][0]["TriggerList"][0];
            Assert.Equal("TimingEvent", (string)trigger["TriggerType"]);
            // The trigger holds a reference rather than a copy of the task, so its $ref must equal
            // the $id given to Task_10ms in TaskTable.
            Assert.Equal((string)task["$id"], (string)trigger["TaskRef"]["$ref"]);
            Assert.Equal(1, (int)trigger["PositionInTask"]);
            JToken port = component["SignalPorts"][0];
            Assert.Equal("Sig_VehicleSpeed", (string)port["ComSignalList"][0]["ComSignalName"]);
            Assert.False((bool)port["WasConnected"]);
        }

        [Fact]
        public void Ar4EcuProjectResolvesTheApplicationDataTypeThroughTheMapping()
        {
            JObject json = Serialize("Models/ar4-ecu.json");

            Assert.False((bool)json["IsAUTOSAR3Rte"]);
            JToken temperature = json["ApplicationDataTypeTable"]["/ApplicationTypes/Temperature_T"];
            Assert.True((bool)temperature["UseScaling"]);
            Assert.Equal("0", (string)temperature["LowerLimit"]);
            Assert.Equal("250", (string)temperature["UpperLimit"]);
            JToken implementation = json["DataTypeTable"]["/ImplementationTypes/uint8"];
            // The mapping table is keyed by component name, and its value is a reference to the
            // implementation type's entry in DataTypeTable, not a copy of it.
            Assert.Equal((string)implementation["$id"], (string)temperature["ApplicationToImplementationMappingTable"]["DoorCtrl"]["$ref"]);
            // The recursive-descent path takes the first DataReadAccessList found anywhere in the
            // output.
            JToken element = json.SelectToken("$..DataReadAccessList[0].PortDataElementRef");
            Assert.Equal("uint8_C_TemperatureInit", (string)element["InitValueRef"]["ConstantName"]);
            Assert.Equal("130", (string)element["InitValueRef"]["ConstantValue"]);
        }

        [Fact]
        public void InvertedOneWayTextTableIsKeyedByTheSendingPort()
        {
            JObject json = Serialize("Models/text-table-mapping.json");

            string sendingType = (string)json["DataTypeTable"]["/I/uint8"]["$id"];
            // The trailing .* selects every value of each port's mapping table, and OfType keeps
            // only objects; exactly two are expected across all signal ports together.
            JObject[] mappings = json.SelectTokens("Components[0].SignalPorts[*].DataPrototypeMappingTable.*").OfType<JObject>().ToArray();
            Assert.Equal(2, mappings.Length);
            foreach (JObject mapping in mappings)
            {
                Assert.Equal(sendingType, (string)mapping["DataTypeFirstRef"]["$ref"]);
                // Both value lists are compared in order, so each first value must stay paired
                // with its second value: 10 with 2 and 20 with 1.
                Assert.Equal(new[] { "10", "20" }, mapping["ValuePairList"].Select(p => (string)p["FirstValue"]));
                Assert.Equal(new[] { "2", "1" }, mapping["ValuePairList"].Select(p => (string)p["SecondValue"]));
            }
        }

        [Fact]
        public void ComponentTypeNamesTheEcu()
        {
            JObject json = Serialize("Models/component-type.json");

            Assert.Equal("WiperCtrl", (string)json["ECUName"]);
            // For a model of a single component type, the ECU takes the type's name, and the first
            // trigger of the first runnable lists the init event by name.
            Assert.Equal("InitEvent_WiperCtrl", (string)json.SelectToken("Components[0].ComponentType.Runnables[0].TriggerList[0].RTEEventList[0]"));
        }

        /// <summary>
        /// Serializes a model that must fail: asserts SerializerException and that no file is
        /// left, and returns what was reported.
        /// </summary>
        private static string ReportedErrors(string modelText)
        {
            // GetTempFileName creates an empty file that is then overwritten with the model text;
            // the output path sits beside it with a .json suffix.
            string model = Path.GetTempFileName();
            File.WriteAllText(model, modelText);
            string output = model + ".json";
            var errors = new StringWriter();
            TextWriter standardError = Console.Error;
            // Console.Error is swapped for a StringWriter so that the serializer's reports can be
            // returned; the original writer is put back after the call.
            Console.SetError(errors);

            Assert.Throws<MicrosarRteGenSerializer.SerializerException>(() => new MicrosarRteGenSerializer().SerializeGenData(GenModel.Load(model), output));

            Console.SetError(standardError);
            File.Delete(model);
            // A run that reports an error must not leave a partial output file behind.
            Assert.False(File.Exists(output));
            return errors.ToString();
        }

        [Fact]
        public void ReportedErrorLeavesNoFileAndThrows()
        {
            // Every "Value": "25" in the model becomes a non-number. StartsWith requires the
            // CompuMethod report to come first with nothing before it, and the init value report
            // must also appear, so the altered value gives at least two reports.
            string errors = ReportedErrors(File.ReadAllText("Models/ar4-ecu.json").Replace("\"Value\": \"25\"", "\"Value\": \"warm\""));

            Assert.StartsWith("[Internal Error] RTE - Invalid value in CompuMethod.\nThe value 'warm' is not a number.", errors);
            Assert.Contains("[Internal Error] RTE - Invalid init value.", errors);
        }

        [Theory]
        [InlineData("Models/text-table-mapping.json", "IGenDataTypeNumericImpl4", "AR4.IGenDataTypeReference4", "Primitive", "IntRef", "Missing data reference.\nReference DataType uint16")]
        [InlineData("Models/string-constant.json", "ENCODING", "GEN_BASE_TYPE_ENCODING_UTF8", "\\u20ac", "\\u20ac\\u20ac", "Invalid init value.\nThe init value C_Label of string data type Text_T needs 6 bytes")]
        public void ModellingErrorIsReportedAndThrows(string source, string from1, string to1, string from2, string to2, string error)
        {
            string errors = ReportedErrors(File.ReadAllText(source).Replace(from1, to1).Replace(from2, to2));

            Assert.Contains("[Internal Error] RTE - " + error, errors);
        }

        /// <summary>
        /// ENCODING in the model is replaced by the encoding under test. The first entry of the
        /// constant's ElementList holds the encoded length, and the second holds a list of four
        /// bytes, padded with zeros after the encoded ones; the UTF16BE and UTF16LE rows hold the
        /// same two bytes in swapped order.
        /// </summary>
        [Theory]
        [InlineData("GEN_BASE_TYPE_ENCODING_UTF8", new[] { 226, 130, 172, 0 }, 3)]
        [InlineData("GEN_BASE_TYPE_ENCODING_UTF16BE", new[] { 32, 172, 0, 0 }, 2)]
        [InlineData("GEN_BASE_TYPE_ENCODING_UTF16LE", new[] { 172, 32, 0, 0 }, 2)]
        [InlineData("GEN_BASE_TYPE_ENCODING_ASCII", new[] { 128, 0, 0, 0 }, 1)]
        [InlineData("GEN_BASE_TYPE_ENCODING_ISO_8859_15", new[] { 164, 0, 0, 0 }, 1)]
        [InlineData("GEN_BASE_TYPE_ENCODING_ISO_8859_2", new[] { 63, 0, 0, 0 }, 1)]
        public void StringConstantIsEncodedAsTheTypeDeclares(string encoding, int[] bytes, int length)
        {
            string model = Path.GetTempFileName();
            File.WriteAllText(model, File.ReadAllText("Models/string-constant.json").Replace("ENCODING", encoding));

            JObject json = Serialize(model);

            File.Delete(model);
            JToken value = json.SelectToken("Components[0].ComponentType.CalibrationParameters[0].InitValueRef.ElementList");
            Assert.Equal(length.ToString(), (string)value[0]["ConstantValue"]);
            Assert.Equal(bytes.Select(b => b.ToString()), value[1]["ElementList"].Select(e => (string)e["ConstantValue"]));
        }
    }

    /// <summary>
    /// Calls the generic Conversion helpers with GenCompuScaleDirection as the direction type,
    /// passing null for the first argument throughout.
    /// </summary>
    public class ConversionTests
    {
        /// <summary>
        /// Passes 0 for both numeric arguments and false for most flags; the assertions below show
        /// that with these arguments the limit is treated as open.
        /// </summary>
        private static string Limit(string limit, bool isUpperLimit)
        {
            return Conversion<GenCompuScaleDirection>.getLimit(null, limit, false, false, false, isUpperLimit, false, null, false, 0, 0, true);
        }

        [Fact]
        public void PhysicalToInternalScaleIsInverted()
        {
            bool useScaling;
            string unit;
            double factor, offset;
            // The selectors answer per direction, and only physical_to_internal reports scaling,
            // so the result shows that this direction is read and inverted: inverting y = 2x + 10
            // gives x = 0.5y - 5, so factor 0.5 and offset -5.
            Conversion<GenCompuScaleDirection>.SetScalingInformation(false, d => d,
                d => d == GenCompuScaleDirection.direction_physical_to_internal, out useScaling, d => "mm", out unit,
                d => 2, out factor, d => 10, out offset);

            Assert.True(useScaling);
            Assert.Equal("mm", unit);
            Assert.Equal(0.5, factor);
            Assert.Equal(-5, offset);
        }

        [Fact]
        public void OpenLimitsMoveOneStepInward()
        {
            // Each open limit moves one integer step inward: as upper bounds 10 becomes 9 and 0
            // becomes -1, as lower bounds 10 becomes 11 and -5 becomes -4.
            Assert.Equal("9", Limit("10", true));
            Assert.Equal("11", Limit("10", false));
            Assert.Equal("-1", Limit("0", true));
            Assert.Equal("-4", Limit("-5", false));
        }

        [Fact]
        public void OpenPhysicalLimitMovesOneInternalStep()
        {
            // With 0.1, the limit 10 corresponds to 100 internal steps, and the open upper limit
            // moves one step inward to 99; with -0.1 and one flag changed, the quotient is -100
            // and the result is -99.
            Assert.Equal("99", Conversion<GenCompuScaleDirection>.getLimit(null, "10", false, false, false, true, true, null, true, 0.1, 0, true));
            Assert.Equal("-99", Conversion<GenCompuScaleDirection>.getLimit(null, "10", false, false, true, true, true, null, true, -0.1, 0, true));
        }

        [Fact]
        public void NumbersRoundHalfAwayFromZero()
        {
            // The true flag rounds to an integer with midpoints going away from zero, so 2.5 gives
            // 3 and -2.5 gives -3, where banker's rounding would give 2 and -2; false keeps the
            // fraction.
            Assert.Equal("3", Conversion<GenCompuScaleDirection>.numberAsString(2.5, true));
            Assert.Equal("-3", Conversion<GenCompuScaleDirection>.numberAsString(-2.5, true));
            Assert.Equal("2.5", Conversion<GenCompuScaleDirection>.numberAsString(2.5, false));
        }

        [Fact]
        public void EnumerationNameIsConvertedToItsValueUnscaled()
        {
            // GetUninitializedObject creates the element without running any constructor, so only
            // Name and Value are set and all other fields keep their default values.
            var hot = (MicrosarRteGenSerializer.EnumerationElement)RuntimeHelpers.GetUninitializedObject(typeof(MicrosarRteGenSerializer.EnumerationElement));
            hot.Name = "HOT";
            hot.Value = "3";
            var literals = new List<MicrosarRteGenSerializer.EnumerationElement> { hot };

            // A text that matches a literal's Name returns that literal's Value as is, ignoring
            // factor 0.5 and offset 10, while 15, which matches no literal, is scaled: (15 - 10) /
            // 0.5 = 10.
            Assert.Equal("3", Conversion<GenCompuScaleDirection>.ConvertToInternal(null, "HOT", literals, true, 0.5, 10, true));
            Assert.Equal("10", Conversion<GenCompuScaleDirection>.ConvertToInternal(null, "15", literals, true, 0.5, 10, true));
        }
    }
}
