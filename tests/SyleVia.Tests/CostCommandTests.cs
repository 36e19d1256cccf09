/*
 * Runs the cost commands through ConsoleHost on JSON drawings and checks the report of five
 * component categories that they produce. The Plant drawing has groups whose block references
 * carry a plant-type xdata app, loose primitives, structural entities and one plain line.
 * SRCostCalculator prints the report after its "Command:" echo, and SRCostCalculatorBatch writes
 * the same text to a .cost file named after the drawing under AppData/SyleVia/Estimate. Plant is
 * public because FrontEndTests writes it into its .dwg files and expects these same figures per
 * drawing.
 */
using System.IO;
using Xunit;

namespace SyleVia.Tests
{
    /// <summary>
    /// Each test makes its own ConsoleHost, so drawings, output and AppData files do not carry over
    /// between tests.
    /// </summary>
    public class CostCommandTests
    {
        /// <summary>
        /// Two piping groups (2 and 1 primitives), an equipment group (3 primitives), two loose
        /// primitives, two known KS entities, one unknown KS class and a plain line.
        /// </summary>
        public const string Plant = @"{
  ""entities"": [
    { ""handle"": ""A1"", ""class"": ""AcDbBlockReference"", ""xdata"": [[1001,""AT_GRP""],[1000,""AT_P1""],[1001,""AT_COMP""],[1000,""PIPE""]] },
    { ""handle"": ""A2"", ""class"": ""AT_CYLINDER"", ""layer"": ""PIPE"", ""dxf"": [[10,[0,0,0]],[11,[0,0,100]],[40,5.0]] },
    { ""handle"": ""A3"", ""class"": ""AT_CYLINDER"", ""layer"": ""PIPE"", ""dxf"": [[10,[0,0,100]],[11,[0,0,200]],[40,5.0]] },
    { ""handle"": ""B1"", ""class"": ""AcDbBlockReference"", ""xdata"": [[1001,""AT_GRP""],[1000,""AT_P2""],[1001,""AT_COMP""],[1000,""ELBOW""]] },
    { ""handle"": ""B2"", ""class"": ""AT_TORUS"", ""layer"": ""PIPE"" },
    { ""handle"": ""C1"", ""class"": ""AcDbBlockReference"", ""xdata"": [[1001,""AT_GRP""],[1000,""AT_E1""],[1001,""AT_EQP""],[1000,""TANK""]] },
    { ""handle"": ""C2"", ""class"": ""AT_DOME"", ""layer"": ""EQP"" },
    { ""handle"": ""C3"", ""class"": ""AT_CYLINDER"", ""layer"": ""EQP"" },
    { ""handle"": ""C4"", ""class"": ""AT_CONE"", ""layer"": ""EQP"" },
    { ""handle"": ""D1"", ""class"": ""AT_CYLINDER"", ""layer"": ""PIPE"" },
    { ""handle"": ""D2"", ""class"": ""AT_BOX"", ""layer"": ""PIPE"" },
    { ""handle"": ""E1"", ""class"": ""KS_SHAPE"" },
    { ""handle"": ""E2"", ""class"": ""KS_PLATE"" },
    { ""handle"": ""E3"", ""class"": ""KS_WELD"" },
    { ""handle"": ""F1"", ""class"": ""AcDbLine"", ""start"": [0,0,0], ""end"": [1,0,0] }
  ],
  ""groups"": [ { ""name"": ""AT_P1"", ""members"": [""A1"",""A2"",""A3""] }, { ""name"": ""AT_P2"", ""members"": [""B1"",""B2""] },
              { ""name"": ""AT_E1"", ""members"": [""C1"",""C2"",""C3"",""C4""] } ]
}";

        /// <summary>
        /// The categories always come in this order, each on its own line ending in "\n", and empty
        /// ones still appear with zeros. Piping reports two converted groups at cost 5, Equipment
        /// one at cost 4, and Structural two converted and one failed (the unknown KS_WELD class)
        /// at cost 4.
        /// </summary>
        const string Expected =
            "CompType: Piping, Converted: 2, Failed: 0, Cost: 5\n" +
            "CompType: Equipment, Converted: 1, Failed: 0, Cost: 4\n" +
            "CompType: Nozzle, Converted: 0, Failed: 0, Cost: 0\n" +
            "CompType: NoGroup, Converted: 1, Failed: 0, Cost: 2\n" +
            "CompType: Structural, Converted: 2, Failed: 1, Cost: 4\n";

        [Fact]
        public void SRCostCalculator_PrintsTheFiveCategories()
        {
            var host = new ConsoleHost();
            // Drawing writes the JSON under the host's folder and gives its path, which Run opens
            // before running the named command.
            string output = host.Run(host.Drawing("plant.json", Plant), "SRCostCalculator");

            // Carriage returns are removed so that the "\n"-joined expectation also matches output
            // with Windows line endings.
            Assert.Contains("Command: SRCostCalculator\n" + Expected, output.Replace("\r", ""));
        }

        [Fact]
        public void SRCostCalculatorBatch_WritesTheCostFile()
        {
            var host = new ConsoleHost();
            host.Run(host.Drawing("plant.json", Plant), "SRCostCalculatorBatch");

            // The batch command is checked only through its file, whose name is the drawing's name
            // with a .cost extension (plant.json gives plant.cost).
            Assert.Equal(Expected, File.ReadAllText(Path.Combine(host.AppData, "SyleVia", "Estimate", "plant.cost")));
        }

        [Fact]
        public void SRCostCalculator_GroupWithoutPlantTypeCountsNeitherItNorItsMembers()
        {
            var host = new ConsoleHost();
            // The group's block reference has an AT_GRP entry but no AT_COMP or AT_EQP app, so
            // neither the group nor its cylinder falls in any category.
            string drawing = host.Drawing("empty.json", @"{ ""entities"": [
    { ""handle"": ""A1"", ""class"": ""AcDbBlockReference"", ""xdata"": [[1001,""AT_GRP""],[1000,""AT_X""]] },
    { ""handle"": ""A2"", ""class"": ""AT_CYLINDER"" } ],
  ""groups"": [ { ""name"": ""AT_X"", ""members"": [""A1"",""A2""] } ] }");

            string output = host.Run(drawing, "SRCostCalculator");

            // Every category still prints a zero line, so the report layout does not depend on
            // what the drawing holds.
            foreach (string type in new[] { "Piping", "Equipment", "Nozzle", "NoGroup", "Structural" })
                Assert.Contains("CompType: " + type + ", Converted: 0, Failed: 0, Cost: 0\n", output);
        }
    }
}
