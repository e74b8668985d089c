/*
 * Renames element files in a temporary folder with Rename.Element and checks which attribute
 * values change. Lib.xml mixes real references to the library Text and the native Nat with
 * look-alikes that must stay: the built-in Text type, the Text Functions scope, a variable and a
 * description named Text, and a parameter ID Nat. Broken.xml, which is not well-formed XML, and
 * Plain.xml, which refers to neither file, must not stop the renames and must stay in the folder.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NorsaVia.Utils;
using Xunit;

namespace NorsaVia.Tests
{
    public class RenameTests
    {
        [Fact]
        public void RenamingAFileRewritesEveryReferenceToItAndNoBuiltIn()
        {
            string Folder = Directory.CreateTempSubdirectory("NorsaVia").FullName;
            File.WriteAllText(Path.Combine(Folder, "Lib.xml"), @"<Library><Variables><Variable ID='Text' Type='Nat' Public='True'/><Variable ID='T' Type='Text' Public='True'/></Variables>
  <Initialization><Variables/><Code/></Initialization>
  <Functions><Function ID='F' ReturnType='Nat' Public='True'><Parameters/><Variables/><Code>
    <CallFunction Description='Text' Scope='Text' Function='Text'/>
    <CallFunction Description='' Scope='Text Functions' Function='Trim'/>
    <CallFunction Description='' Scope='Nat Functions' Function='Do'><GetVariable Scope='Lib' Variable='Text'/></CallFunction>
  </Code></Function></Functions></Library>");
            File.WriteAllText(Path.Combine(Folder, "Text.xml"), "<Library><Variables/><Initialization><Variables/><Code><CallFunction Description='' Scope='Text' Function='Text'/></Code></Initialization><Functions/></Library>");
            File.WriteAllText(Path.Combine(Folder, "Nat.xml"), "<Native><Function ID='Clone' ReturnType='Nat'><Parameter ID='Nat' Type='Text'/></Function></Native>");
            File.WriteAllText(Path.Combine(Folder, "Plain.xml"), "<Native><Function ID='Text' ReturnType='Text'/></Native>");
            File.WriteAllText(Path.Combine(Folder, "Broken.xml"), "Text <");

            // Text.xml becomes Renamed.xml and every Scope of Text becomes Renamed, inside the
            // renamed file too; Type Text stays, because it is the built-in type.
            Rename.Element(Folder, "Library", "Text", "Renamed");
            // Type and ReturnType Nat become Device, and the scope Nat Functions becomes Device
            // Functions.
            Rename.Element(Folder, "Native", "Nat", "Device");

            Assert.Equal(new[] { "Broken.xml", "Device.xml", "Lib.xml", "Plain.xml", "Renamed.xml" }, Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(N => N, System.StringComparer.Ordinal));
            // Each element with a Type, Scope or ReturnType attribute becomes its name followed by
            // all its attribute values in document order.
            string[] Lib = XElement.Load(Path.Combine(Folder, "Lib.xml")).Descendants().Where(E => E.Attribute("Type") != null || E.Attribute("Scope") != null || E.Attribute("ReturnType") != null)
                .Select(E => E.Name.LocalName + ":" + string.Join(",", E.Attributes().Select(A => A.Value))).ToArray();
            Assert.Equal(new[] { "Variable:Text,Device,True", "Variable:T,Text,True", "Function:F,Device,True", "CallFunction:Text,Renamed,Text",
                "CallFunction:,Text Functions,Trim", "CallFunction:,Device Functions,Do", "GetVariable:Lib,Text" }, Lib);
            Assert.Equal("Renamed", XElement.Load(Path.Combine(Folder, "Renamed.xml")).Descendants("CallFunction").Single().Attribute("Scope").Value);
            Assert.Equal("<Native><Function ID='Clone' ReturnType='Device'><Parameter ID='Nat' Type='Text' /></Function></Native>", XElement.Load(Path.Combine(Folder, "Device.xml")).ToString(SaveOptions.DisableFormatting).Replace('"', '\''));
            // Plain.xml is compared as raw text, so it must be left exactly as written.
            Assert.Equal("<Native><Function ID='Text' ReturnType='Text'/></Native>", File.ReadAllText(Path.Combine(Folder, "Plain.xml")));
            Directory.Delete(Folder, true);
        }
    }
}
