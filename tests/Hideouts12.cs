using Xunit;
namespace Tests
{
	[Collection("host")]
	public class TestHideouts12
	{
		public TestHideouts12() => Host.Game.NewSession();
	}
}
