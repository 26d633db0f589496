using UXDivers.Xaml;
using Xunit;

namespace Gorilla.Tests
{
    public class ValueAnalysisTests
    {
        // G7: a markup value is taken apart into its binding parts and written back.
        [Fact]
        public void BindingIsAnalyzedAndPrintedBack()
        {
            var a = ValueAnalysis.Analyze("{Binding Name, Mode=TwoWay, StringFormat='{0:N2}, x'}");

            Assert.True(a.IsBinding);
            Assert.Equal("Name", a.Binding.Path);
            Assert.Equal("TwoWay", a.Binding.Mode);
            Assert.Equal("{0:N2}, x", a.Binding.StringFormat);
            Assert.Equal("{Binding Path=Name, StringFormat='{0:N2}, x', Mode=TwoWay}", a.ToString());
        }

        // G7: a custom markup extension without parameters, its brace closed right after the type name.
        [Fact]
        public void MarkupExtensionWithoutParametersIsAnalyzed()
        {
            var a = ValueAnalysis.Analyze("{local:Icon}");

            Assert.True(a.IsMarkupExtension);
            Assert.Equal("{local:Icon}", a.ToString());
        }
    }
}
