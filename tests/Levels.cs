using System.Linq;
using Butcher.Game;
using Butcher.Game.Level.ScriptEnvironment;
using Xunit;

namespace Tests
{
	/// <summary>Level scripts, run through their own Run as the host calls them.</summary>
	[Collection("host")]
	public class TestLevels
	{
		public TestLevels() => Host.Game.NewSession();

		[Fact]
		public void CityTestPlaysTheCityMusic()
		{
			Host.Game.Load("city_test");
			Assert.Equal("levels/hideouts/city", MusicSystem.Instance.Track);
		}
	}
}
