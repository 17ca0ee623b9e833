using System;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>A test on a newly started stand-in game, after which no script may have ended in an error.</summary>
	public abstract class HostTest : IDisposable
	{
		protected HostTest() => Host.Game.NewSession();

		// A script's error is logged, not thrown, as in the game.
		public void Dispose() => Assert.DoesNotContain(UnityEngine.Debug.Lines, l => l.StartsWith("error"));

		protected static T Add<T>(string name, float x = 0, float y = 0) where T : Component => (T)Host.Game.Add(typeof(T), name, x, y);

		// A spawner of rewards: it spawns a pickup.
		protected static void AddReward(string name, float x = 0) => Host.Game.Add(typeof(Butcher.Game.Level.Spawner), name, x, 0, true);
	}
}
