using ChartBuilder.XForms.Pages;
using Xunit;

namespace ChartBuilder.Tests
{
    [Collection("App")]
    public class StartTests
    {
        [Fact]
        public void AFirstStartThroughTheHostOpensTheFirstLaunchScreen()
        {
            _ = AppFixture.App;

            Assert.Equal("//firstlaunch", AppFixture.FirstLocation);
            Assert.IsType<FirstLaunchPage>(AppFixture.FirstPage);
        }
    }
}
