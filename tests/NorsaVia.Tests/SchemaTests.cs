/*
 * Validates small documents against the schemas in the Resources folder and counts the messages;
 * zero means the file is accepted. Errors passes a handler to Validate, so every message is
 * counted instead of the first one ending the run.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Xunit;

namespace NorsaVia.Tests
{
    /// <summary>
    /// The schemas decide which files the window lists and which project file it loads, as
    /// FileBroker.Validate and ValidateProjectFile count their messages.
    /// </summary>
    public class SchemaTests
    {
        static int Errors(string Schema, string Xml)
        {
            XmlDocument Document = new XmlDocument();
            Document.LoadXml(Xml);
            Document.Schemas.Add(XmlSchema.Read(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Resources", Schema)), null));
            int Count = 0;
            Document.Validate((object o, ValidationEventArgs e) => Count++);
            return Count;
        }

        static string Resource(string Name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", Name));

        [Fact]
        public void NewExternalIsListed()
        {
            Assert.Equal(0, Errors("Schema.xsd", Resource("External.xml")));
        }

        [Theory]
        [InlineData("<Native><Open ID=\"Open\" ReturnType=\"TrueFalse\"><Path ID=\"Path\" Type=\"Text\"/></Open></Native>", 0)]
        [InlineData("<Library><Variables/><Functions/></Library>", 1)]
        [InlineData("<Project/>", 1)]
        public void OnlyElementFilesWithTheirSectionsAreListed(string Xml, int Expected)
        {
            // Rejected documents are reduced to 1 because their number of messages is not fixed. A
            // native file that names each function by its element passes, while a library without
            // Initialization and a bare Project do not.
            Assert.Equal(Expected, Errors("Schema.xsd", Xml) == 0 ? 0 : 1);
        }

        [Fact]
        public void ProjectFileHoldsBuilds()
        {
            // The Build template is accepted inside a project, while a Build with only an ID is
            // not.
            Assert.Equal(0, Errors("ProjectFileSchema.xsd", "<Project>" + Resource("Build.xml") + "</Project>"));
            Assert.NotEqual(0, Errors("ProjectFileSchema.xsd", "<Project><Build ID=\"A\"/></Project>"));
        }
    }
}
