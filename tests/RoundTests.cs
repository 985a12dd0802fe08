/*
 * Checks round flow through the Game harness. It covers the order of main states across a round,
 * that the football module keeps only the newest server tick, and that a refused request surfaces
 * its status as an exception. The first and third tests run against a FootballServer; the second
 * feeds responses straight into the module with no server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools.Internal;
using RocketFootball.InternalFootball;
using SolreTec.Common;
using Xunit;
using ZalmeNo.Internal.Proto.Stellar;

public class RoundTests {
	[Fact]
	public void TheMainFsmFollowsTheServersRounds() {
		Game.Start();
		var states = new List<string>();
		var kfInPlay = new List<ulong>();
		Game.RunUntil(() => {
			// Only changes of MainState are recorded, so the list is the sequence of states, not
			// one entry per step; stopping at five spans one full round into the next bet phase.
			if (states.LastOrDefault() != Game.MainState) states.Add(Game.MainState);
			if (Game.MainState == "Play") kfInPlay.Add(Game.State.Value);
			return states.Count == 5;
		});

		Assert.Equal(new[] {"Init", "Ready", "Play", "Lose", "Ready"}, states);
		// More than three distinct values in non-decreasing order show that the coefficient
		// climbed during Play rather than staying fixed or jumping back.
		Assert.True(kfInPlay.Distinct().Count() > 3 && kfInPlay.SequenceEqual(kfInPlay.OrderBy(k => k)));
		// After the loss the second round is already in its bet phase.
		Assert.Equal(2UL, Game.State.Id);
		Assert.Equal(PEventGameState.Bet, Game.State.GameState);
	}

	[Fact]
	public void ATickOlderThanTheCurrentStateIsIgnored() {
		var model = new DynamicModel();
		var module = new GameClientFootballModule(model);
		PClientResponse Tick(long time, ulong kf) => new PClientResponse {
			Football = new PFootballGameResponse {State = new PFootballState {GameState = PEventGameState.Play, CurrentTime = time, Value = kf}}
		};

		module.OnResponseHandler(Tick(2000, 150));
		// This tick has an earlier CurrentTime, so its lower value must not replace the stored
		// state; ticks are ordered by CurrentTime, not by arrival.
		module.OnResponseHandler(Tick(1000, 120));
		Assert.Equal(150UL, model.Get<PFootballState>("State").Value);

		module.OnResponseHandler(Tick(3000, 180));
		Assert.Equal(180UL, model.Get<PFootballState>("State").Value);
	}

	[Fact]
	public void AServerErrorStatusBecomesAGameTcpException() {
		var client = new FootballGameClient(new DynamicModel(), new GamePilotClient(new FootballServer(Game.Rounds())));
		Exception error = null;

		// A take on bet 42 with no bet placed is refused, and the failure arrives through the
		// observable's error callback rather than being thrown.
		client.Request(new PFootballGameRequest {Take = new PFootballBet {Id = 42}}).Subscribe(_ => { }, e => error = e);

		Assert.Equal(PFootballStatus.WrongBetState, Assert.IsType<GameTcpException<PFootballStatus>>(error).Status);
	}
}
