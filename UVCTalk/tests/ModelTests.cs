using System.Linq;
using UVCTalk.Properties;
using Xunit;

namespace UVCTalk.Tests
{
	[Collection("Camera")]
	public class ModelTests
	{
		[Fact]
		public void LogKeepsScrollBafferLinesAndHistoryHoldsEachCommandOnceNewestFirst()
		{
			var model = Model.Instance;
			var scrollBaffer = Settings.Default.ScrollBaffer;
			try
			{
				// Each entry takes two lines, "->cmd" and the result. With 4, only the last two
				// entries stay.
				Settings.Default.ScrollBaffer = 4;
				model.ClearLogData();
				model.AddLogData("a", "1");
				model.AddLogData("b", "2");
				model.AddLogData("a", "3");

				Assert.Equal("->b\n2\n->a\n3\n", model.LogData);
				// Repeating "a" moves it to the front instead of adding a second copy.
				Assert.Equal(new[] { "a", "b" }, model.Commands.Take(2));
				Assert.Single(model.Commands, "a");
			}
			finally
			{
				// Settings.Default is shared, so the old value goes back.
				Settings.Default.ScrollBaffer = scrollBaffer;
			}
		}
	}
}
