/*
 * Checks how scopes are shown in the editors and how they are stored, and which variable and
 * function keys must differ or match.
 */
using NorsaVia.Utils;
using Xunit;

namespace NorsaVia.Tests
{
    public class NormalizeTests
    {
        [Theory]
        [InlineData("", "( Local )")]
        [InlineData("Lib", "( Global )")]
        [InlineData("View", "( View )")]
        [InlineData("Math Functions", "{ Math Functions }")]
        [InlineData("Other", "Other")]
        public void ScopeFormsGoToDisplayAndBack(string Stored, string Shown)
        {
            // With Lib as the current file, the empty scope shows as ( Local ), Lib as ( Global ),
            // View as ( View ), Math Functions in braces, and other names as they are; Denormalize
            // turns each one back.
            Assert.Equal(Shown, Normalize.Scope("Lib", Stored));
            Assert.Equal(Stored, Denormalize.Scope("Lib", Shown));
        }

        [Fact]
        public void LocalAndGlobalVariablesGetDifferentKeys()
        {
            Assert.NotEqual(Normalize.VariablePathRequest("Lib", "F", "", "X"), Normalize.VariablePathRequest("Lib", "F", "Lib", "X"));
            Assert.Equal(Normalize.VariablePathRequest("Lib", "F", "Other", "X"), Normalize.VariablePathRequest("Lib2", "G", "Other", "X"));
            Assert.NotEqual(Normalize.FunctionPathRequest("Beh", "View", "F"), Normalize.FunctionPathRequest("Beh", "Beh", "F"));
        }
    }
}
