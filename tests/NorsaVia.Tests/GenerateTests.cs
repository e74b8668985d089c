/*
 * Runs the project-wide generation step on four element files held in memory: a library, a
 * behavior, an external file and a native file. The constructor passes each file to
 * Generate.Gather, which records the kind of each file and the info for each variable and
 * function, keyed by the strings Normalize builds. The tests read those keys and run
 * Generate.Build once per platform. xUnit makes a new instance for each test, so the three
 * dictionaries are gathered afresh each time, while Elements is static and shared by all tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NorsaVia.Utils;
using Xunit;

namespace NorsaVia.Tests
{
    public class GenerateTests
    {
        /// <summary>
        /// Lib's F calls the native Do, which takes one Text, through the scope Nat Functions with
        /// the arguments P and L; the build turns that into P.Do(L), with the first argument
        /// becoming the object called on.
        /// </summary>
        static readonly Dictionary<string, XElement> Elements = new Dictionary<string, XElement>
        {
            ["Lib"] = XElement.Parse(@"<Library>
  <Variables><Variable ID='V' Type='Integer32' Public='True'/><Constant ID='C' Type='Text' Public='False' Value='x'/></Variables>
  <Initialization><Variables><Variable ID='Start' Type='Integer32'/></Variables><Code/></Initialization>
  <Functions>
    <Function ID='F' ReturnType='Nothing' Public='False'>
      <Parameters><Parameter ID='P' Type='Nat'/></Parameters>
      <Variables><Variable ID='L' Type='Text'/></Variables>
      <Code><CallFunction Description='' Scope='Nat Functions' Function='Do'><GetVariable Scope='' Variable='P'/><GetVariable Scope='' Variable='L'/></CallFunction></Code>
    </Function>
  </Functions>
</Library>"),
            ["Beh"] = XElement.Parse(@"<Behavior>
  <Bindings><Binding ID='Show' ReturnType='Nothing'><Parameter ID='Value' Type='Text'/></Binding></Bindings>
  <Variables><Variable ID='Count' Type='Integer32'/></Variables>
  <Initialization><Variables><Variable ID='I' Type='Integer32'/></Variables><Code/></Initialization>
  <Functions><Function ID='Click' ReturnType='Nothing' Public='True'><Parameters/><Variables/><Code/></Function></Functions>
</Behavior>"),
            ["Ext"] = XElement.Parse(@"<External>
  <Variables><Variable ID='EV' Type='Text'/></Variables>
  <Functions><Function ID='EF' ReturnType='Text'><Parameter ID='A' Type='Text'/><Parameter ID='B' Type='Text'/></Function></Functions>
</External>"),
            ["Nat"] = XElement.Parse("<Native><Function ID='Do' ReturnType='Nothing'><Parameter ID='Text' Type='Text'/></Function></Native>"),
        };

        Dictionary<string, ElementType> ElementsType = new Dictionary<string, ElementType>();
        Dictionary<string, VariableInfo> VariablesInfo = new Dictionary<string, VariableInfo>();
        Dictionary<string, FunctionInfo> FunctionsInfo = new Dictionary<string, FunctionInfo>();

        public GenerateTests()
        {
            foreach (var E in Elements) Generate.Gather(E.Key, E.Value, ElementsType, VariablesInfo, FunctionsInfo);
        }

        [Fact]
        public void BuildsWriteCSharpOrJavaIntoTheirOwnFolders()
        {
            string Root = Directory.CreateTempSubdirectory("NorsaVia").FullName;
            // The Windows folder has no trailing separator and the Android one has one, so Build
            // is run with both forms.
            string Windows = Path.Combine(Root, "win"), Android = Path.Combine(Root, "android") + Path.DirectorySeparatorChar;
            Generate.Build(new XElement("Build", new XAttribute("ID", "W"), new XAttribute("Folder", Windows), new XAttribute("Platform", "Windows (WPF)"), new XAttribute("Namespace", "App")), Elements, ElementsType, VariablesInfo);
            Generate.Build(new XElement("Build", new XAttribute("ID", "A"), new XAttribute("Folder", Android), new XAttribute("Platform", "Android 2.1 Or Later"), new XAttribute("Namespace", "app")), Elements, ElementsType, VariablesInfo);

            // Each platform writes the same four files under its own extension: the external file
            // gives none, the native file gives an interface INat, and the behavior gives an
            // interface IBeh beside Beh. Sorting ordinally makes the check independent of the
            // order GetFiles returns.
            Assert.Equal(new[] { "Beh.cs", "IBeh.cs", "INat.cs", "Lib.cs" }, Directory.GetFiles(Windows).Select(Path.GetFileName).OrderBy(N => N, System.StringComparer.Ordinal));
            Assert.Equal(new[] { "Beh.java", "IBeh.java", "INat.java", "Lib.java" }, Directory.GetFiles(Android).Select(Path.GetFileName).OrderBy(N => N, System.StringComparer.Ordinal));
            Assert.Contains("P.Do(L);", File.ReadAllText(Path.Combine(Windows, "Lib.cs")).Replace("\r", ""));
            Directory.Delete(Root, true);
        }

        [Fact]
        public void GatherKeysEachKindAsValidateLooksItUp()
        {
            // Native files are recorded as ElementType.UserType.
            Assert.Equal(new[] { ElementType.Library, ElementType.Behavior, ElementType.External, ElementType.UserType }, new[] { "Lib", "Beh", "Ext", "Nat" }.Select(N => ElementsType[N]));

            // Globals by their file (with their Public), locals by file and function.
            Assert.True(VariablesInfo[Normalize.VariablePathRequest("Beh", "Click", "Lib", "V")].Public);
            // A global's key names its own file, not the requester: Lib's C is found from Lib's F,
            // and Lib's V from Beh's Click. Behavior variables carry no Public attribute and come
            // out not public; external variables come out public.
            Assert.False(VariablesInfo[Normalize.VariablePathRequest("Lib", "F", "Lib", "C")].Public);
            Assert.False(VariablesInfo[Normalize.VariablePathRequest("Lib", "Click", "Beh", "Count")].Public);
            Assert.True(VariablesInfo[Normalize.VariablePathRequest("Lib", "F", "Ext", "EV")].Public);
            // Locals are keyed by the empty scope together with their file and function.
            // Parameters count as locals, and initialization variables sit under the function name
            // Initialization.
            Assert.True(VariablesInfo.ContainsKey(Normalize.VariablePathRequest("Lib", "F", "", "P")));
            Assert.True(VariablesInfo.ContainsKey(Normalize.VariablePathRequest("Lib", "F", "", "L")));
            Assert.True(VariablesInfo.ContainsKey(Normalize.VariablePathRequest("Lib", "Initialization", "", "Start")));
            Assert.True(VariablesInfo.ContainsKey(Normalize.VariablePathRequest("Beh", "Initialization", "", "I")));
            // The same local name asked for from another file's function finds nothing.
            Assert.False(VariablesInfo.ContainsKey(Normalize.VariablePathRequest("Beh", "Click", "", "L")));

            // Function keys take the requesting file, the scope and the name. A binding is reached
            // only through View from its own behavior. Bindings, external functions and native
            // functions all come out public, and EF has two parameters listed directly under the
            // function, without a Parameters element.
            var Functions = new[] { ("Lib", "Lib", "F"), ("Beh", "Beh", "Click"), ("Beh", "View", "Show"), ("Lib", "Ext", "EF"), ("Lib", "Nat", "Do") }
                .Select(K => FunctionsInfo[Normalize.FunctionPathRequest(K.Item1, K.Item2, K.Item3)]);
            Assert.Equal(new[] { (false, 1), (true, 0), (true, 1), (true, 2), (true, 1) }, Functions.Select(F => (F.Public, F.ParameterCount)));
            Assert.False(FunctionsInfo.ContainsKey(Normalize.FunctionPathRequest("Lib", "View", "Show")));
        }
    }
}
