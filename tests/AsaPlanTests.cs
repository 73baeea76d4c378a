/*
 * Checks how XmlSerializer maps plan XML onto AsaPlan: the root attribute, the original query
 * text, repeated query elements as an array, and operator elements nested to any depth as child
 * arrays. It also checks that wrong roots are rejected. Each test parses an inline string through
 * Read.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using QBDotNET;
using Xunit;

namespace Tests
{
    public class AsaPlanTests
    {
        /// <summary>
        /// Reads from a string so the tests need no files; the example program makes the same call
        /// on a file stream.
        /// </summary>
        private static AsaPlan Read(string xml)
        {
            return (AsaPlan)new XmlSerializer(typeof(AsaPlan)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void ReadsQueriesAndNestedOperatorTree()
        {
            // Tree shape: JH has children a and F, F has one child b, and a second query holds
            // only W. The name and ptype attributes map to Name and Type.
            AsaPlan plan = Read(
                "<asaPlan ASAversion='17.0.10'>" +
                "<originalquery>SELECT 1</originalquery>" +
                "<query>" +
                "<operator name='JH' ptype='Hash Join'>" +
                "<tooltip>tip</tooltip><details>det</details><advanceddetails>adv</advanceddetails>" +
                "<operator name='a' ptype='Table Scan'/>" +
                "<operator name='F' ptype='Filter'><operator name='b' ptype='Index Scan'/></operator>" +
                "</operator>" +
                "</query>" +
                "<query><operator name='W' ptype='Work Table'/></query>" +
                "</asaPlan>");

            Assert.Equal("17.0.10", plan.AsaVersion);
            Assert.Equal("SELECT 1", plan.OriginalQuery);
            Assert.Equal(2, plan.asaQuery.Length);

            AsaOperator root = Assert.Single(plan.asaQuery[0].asaOperator);
            Assert.Equal("JH", root.Name);
            Assert.Equal("Hash Join", root.Type);
            Assert.Equal("tip", root.ToolTip);
            Assert.Equal("det", root.Details);
            Assert.Equal("adv", root.AdvancedDetails);
            Assert.Equal(new[] { "a", "F" }, Array.ConvertAll(root.asaOperator, o => o.Name));
            // Operators with no nested elements, such as a and b, come back with a null child
            // array, which is the case PrintOperators checks for.
            Assert.Null(root.asaOperator[0].asaOperator);

            AsaOperator leaf = Assert.Single(root.asaOperator[1].asaOperator);
            Assert.Equal("b", leaf.Name);
            Assert.Equal("Index Scan", leaf.Type);
            Assert.Null(leaf.asaOperator);

            Assert.Equal("W", Assert.Single(plan.asaQuery[1].asaOperator).Name);
        }

        [Theory]
        [InlineData("<plan ASAversion='17'/>")]
        [InlineData("<asaPlan xmlns='urn:other' ASAversion='17'/>")]
        public void RejectsOtherRootElement(string xml)
        {
            // XmlSerializer throws when the root's name or namespace differs; the second case
            // keeps the name but changes the namespace.
            Assert.Throws<InvalidOperationException>(() => Read(xml));
        }
    }
}
