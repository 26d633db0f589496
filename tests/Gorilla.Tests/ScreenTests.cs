using System.IO;
using FormsHost;
using Xamarin.Forms;
using Xunit;

namespace Gorilla.Tests
{
    // The platform stand-in's check until a page of the project comes into the build.
    public class ScreenTests
    {
        [Fact]
        public void TypingAndTappingReachThePageAndTheScreenPrintsTheResult()
        {
            Host.Init(Path.Combine(Path.GetTempPath(), "gorilla-tests-screen"));
            var screen = Screen.Show(() =>
            {
                var label = new Label { Text = "Welcome" };
                var entry = new Entry { Placeholder = "Name" };
                var button = new Button { Text = "Greet" };
                button.Clicked += (s, e) =>
                {
                    label.Text = "Hello " + entry.Text;
                    entry.Text = "";
                };
                var page = new ContentPage { Title = "Greeting", Content = new StackLayout { Children = { label, entry, button } } };
                return new Application { MainPage = new NavigationPage(page) };
            });
            Assert.Equal("== NavigationPage > ContentPage \"Greeting\" ==\n    Label \"Welcome\"\n[1] Entry \"Name\" = \"\"\n[2] Button \"Greet\"", screen.Text);

            Assert.Contains("[1] Entry \"Name\" = \"Ada\"", screen.Do("type Name Ada"));
            var text = screen.Do("tap Greet");

            Assert.Contains("    Label \"Hello Ada\"\n[1] Entry \"Name\" = \"\"", text);
        }
    }
}
