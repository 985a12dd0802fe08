/*
 * Checks the game's views against running rounds. It covers the coefficient text and line, the
 * trick slider, the bet timer and messages, the footballer and field movement, and the quality
 * togglers. Views are added through the Game harness, mostly in the start callback so they exist
 * before the first round, and their private fields are read or set by name. The last tests run
 * without a server: they set the model's State directly and step the engine loop. Shown text is
 * compared after rich-text tags are stripped.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketFootball.Gameplay;
using RocketFootball.Gameplay.Quality;
using RocketFootball.UI;
using RocketFootball.UI.KfLine;
using RocketFootball.UI.MaterialAnim;
using RocketFootball.UI.State;
using RocketGame.KfLine;
using RocketGame.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;
using ZalmeNo.Internal.Proto.Stellar;

public class ViewTests {
	/// <summary>
	/// Removes everything between angle brackets, so "&lt;b&gt;1.50&lt;/b&gt;x" is compared as
	/// "1.50x".
	/// </summary>
	private static string Shown(object view, string field) => Regex.Replace(Game.Get<TMP_Text>(view, field).text, "<[^>]+>", "");

	[Fact]
	public void TheCoefficientCountsUpInPlayShowsTheLoseKfAndResetsInTheBetPhase() {
		MainKfFootball kf = null;
		Game.Start(Game.Rounds(300), () => kf = Game.Add<MainKfFootball>());

		Game.RunUntil(() => Game.MainState == "Play" && Game.Model.GetLong("MainKfView") > 150);
		// The view value is in hundredths: 155 shows as 1.55x.
		Assert.Equal($"{Game.Model.GetLong("MainKfView") / 100m:0.00}x", Shown(kf, "_tbKf"));

		Game.RunUntil("Lose");
		// A short run lets the lose label appear after the state change.
		Game.Run(0.2f);
		Assert.True(Game.Get<TMP_Text>(kf, "_tbLoseKf").gameObject.activeSelf);
		Assert.Equal("3.00x", Shown(kf, "_tbLoseKf"));

		Game.RunUntil("Ready");
		// In the next bet phase the view value goes back to 100, that is 1.00x, and the lose label
		// is hidden again.
		Assert.Equal(100, Game.Model.GetLong("MainKfView"));
		Assert.False(Game.Get<TMP_Text>(kf, "_tbLoseKf").gameObject.activeSelf);
	}

	[Fact]
	public void TheKfLineMovesItsScaleDuringPlayAndStopsAtTheDrop() {
		KfLineControllerFootball line = null;
		var settings = Game.Rounds(300);
		settings.WinTime = 3000;
		Game.Start(settings, () => {
			line = Game.Add<KfLineControllerFootball>();
			Game.Set(line, "_accelCurve", Game.Curve(1, 1));
		});
		// Gives the y positions of all line items; comparing these arrays shows whether the line
		// moved.
		float[] Positions() => Game.Get<System.Collections.Generic.List<KfLineItem>>(line, "_items").Select(i => i.transform.localPosition.y).ToArray();

		Game.RunUntil("Play");
		var before = Positions();
		Game.Run(0.3f);
		Assert.NotEqual(before, Positions());

		Game.RunUntil("Lose");
		// After Lose, a one-second run lets the line settle; it must then stay still for another
		// half second.
		Game.Run(1f);
		before = Positions();
		Game.Run(0.5f);
		Assert.Equal(before, Positions());
	}

	[Fact]
	public void TheTrickSliderShowsTheFreestyleWindowAndRaisesTrickTime() {
		TrickSliderView slider = null;
		MainKfFootball kf = null;
		bool started = false, success = false;
		var stopped = 0;
		Game.Start(Game.Rounds(2000), () => {
			slider = Game.Add<TrickSliderView>();
			kf = Game.Add<MainKfFootball>();
			// The trick events are subscribed before the first round, so both the start and the
			// stop with its success flag are caught.
			Game.Model.EventManager.Add("OnStartTrickTime", new Action(() => started = true));
			Game.Model.EventManager.Add("OnStopTrickTime", new Action<bool>(s => (stopped, success) = (stopped + 1, s)));
		});

		Game.RunUntil(() => started);
		var left = Game.Get<Slider>(slider, "_slider").value;
		// When the window opens the slider holds a fraction above zero, and 0.3 seconds later it
		// is lower.
		Assert.InRange(left, 0.01f, 1f);
		// During the window the coefficient text uses the trick material; after the stop it is
		// back on the regular one.
		Assert.Same(Game.Get<Material>(kf, "_kfTrickMaterial"), Game.Get<TMP_Text>(kf, "_tbKf").fontSharedMaterial);
		Game.Run(0.3f);
		Assert.True(Game.Get<Slider>(slider, "_slider").value < left);

		Game.RunUntil(() => stopped > 0);
		// The window closes with success and the round is still in Play.
		Assert.True(success);
		Assert.Equal("Play", Game.MainState);
		Assert.Same(Game.Get<Material>(kf, "_kfRegularMaterial"), Game.Get<TMP_Text>(kf, "_tbKf").fontSharedMaterial);
	}

	[Fact]
	public void TheBetTimerCountsDownOncePerBetPhaseAndTheMessagesCycle() {
		FootballBetStateTimer timer = null;
		GameMessagesFootball messages = null;
		var settings = Game.Rounds();
		settings.BetTime = 3000;
		Game.Start(settings, () => {
			timer = Game.Add<FootballBetStateTimer>();
			messages = Game.Add<GameMessagesFootball>();
		});
		// The timer text is parsed as whole seconds.
		int Seconds() => int.Parse(Game.Get<SimpleTimer>(timer, "timer").text);

		Game.RunUntil("Ready");
		var first = Seconds();
		Game.Run(1.1f);
		Assert.True(Seconds() < first);
		Game.RunUntil("Play");
		// The open animation has played once for the first bet phase and plays a second time only
		// in round 2's bet phase.
		Assert.Equal(1, Game.Get<AxAnim>(timer, "open").PlayCount);

		Game.RunUntil(() => Game.State.Id == 2);
		Game.Run(0.5f);
		Assert.Equal(2, Game.Get<AxAnim>(timer, "open").PlayCount);
		// Round 2 shows the first message and round 3 the second, so the message advances once per
		// round.
		Assert.Equal(settings.Messages[0], Shown(messages, "_tMessage"));
		Game.RunUntil(() => Game.State.Id == 3);
		Game.Run(0.5f);
		Assert.Equal(settings.Messages[1], Shown(messages, "_tMessage"));
	}

	[Fact]
	public void TheGameplayRunsSpeedsUpAndStopsWithTheRound() {
		FootballCharView footballer = null;
		MovingGameplayObjectsView field = null;
		Game.Start(Game.Rounds(500), () => {
			var gameplay = new GameObject("Gameplay");
			footballer = new GameObject("Footballer", gameplay.transform).AddComponent<FootballCharView>();
			field = new GameObject("Field", gameplay.transform).AddComponent<MovingGameplayObjectsView>();
			// The behaviour goes on the common parent, after both children are created.
			gameplay.AddComponent<FootballGameplayBehavior>();
			Game.Set(footballer, "_speedCurve", Game.Curve(0, 1));
			Game.Set(field, "_speedCurve", Game.Curve(0.2f, 0.2f));
			Game.Set(field, "_endLocalPosition", new Vector3(0, 0, 10));
		});
		var animator = Game.Get<Animator>(footballer, "_charAnimator");

		Game.RunUntil("Play");
		Game.Run(0.5f);
		// Half a second into Play the footballer is chasing; another half second raises the
		// animator speed and moves the field forward along z.
		Assert.Equal("Idle_Chasing", animator.LastTrigger);
		var (speed, position) = (animator.speed, field.transform.localPosition.z);
		Game.Run(0.5f);
		Assert.True(animator.speed > speed);
		Assert.True(field.transform.localPosition.z > position);

		Game.RunUntil("Lose");
		Game.Run(0.1f);
		// After the drop the footballer switches to the mistake trigger and the field stops
		// moving.
		Assert.Equal("To_Mistake", animator.LastTrigger);
		position = field.transform.localPosition.z;
		Game.Run(0.5f);
		Assert.Equal(position, field.transform.localPosition.z);
	}

	[Fact]
	public void TheQualityTogglersFollowTheQualityLevelAndTheMaterialValueAnimates() {
		Game.StartWithoutServer();
		// Quality starts at 0, and both togglers follow each later SetQualityLevel call.
		QualitySettings.SetQualityLevel(0);
		var toggler = Game.Add<QualitySettingsGOToggler>();
		// The object toggler compares against level 2: level 1 turns its object off and level 3
		// turns it back on.
		Game.Set(toggler, "_checkLowerQuality", true);
		Game.Set(toggler, "_lowerQualityLevel", 2);
		var volume = Game.Add<QualitySettingsVolumeToggler>();
		// The options type is private and nested, so one option is built by reflection and maps
		// level 3 to a new profile; level 1 has no option and uses the default profile.
		var options = volume.GetType().GetNestedType("VolumeOptions", BindingFlags.NonPublic);
		var option = Activator.CreateInstance(options);
		options.GetField("QualityLevel").SetValue(option, 3);
		options.GetField("VolumeProfile").SetValue(option, new VolumeProfile());
		var volumes = Array.CreateInstance(options, 1);
		volumes.SetValue(option, 0);
		Game.Set(volume, "_qualityVolumes", volumes);

		QualitySettings.SetQualityLevel(1);
		Assert.False(toggler.gameObject.activeSelf);
		Assert.Same(Game.Get<VolumeProfile>(volume, "_defaultProfile"), volume.GetComponent<Volume>().profile);
		QualitySettings.SetQualityLevel(3);
		Assert.True(toggler.gameObject.activeSelf);
		Assert.Same(options.GetField("VolumeProfile").GetValue(option), volume.GetComponent<Volume>().profile);

		var glow = Game.Add<UIMaterialFloatFieldAnimator>();
		Game.Set(glow, "_curve", Game.Curve(0, 1));
		Game.Set(glow, "_endValue", 10f);
		// Half a second in, the material value lies between 4 and 6 of its end value of 10.
		Game.Run(0.5f);
		Assert.InRange(glow.GetComponent<Image>().material.GetFloat(""), 4f, 6f);
	}

	[Fact]
	public void TheKfNeverShowsBelowOne() {
		var model = Game.StartWithoutServer();
		var kf = Game.Add<MainKfFootball>();
		// One engine step lets the view start before any state is set.
		EngineLoop.Step(0.05f);

		// A Play value of 50 is below 1x, yet the view holds at 100 and shows 1.00x.
		model.Set("State", new PFootballState {GameState = PEventGameState.Play, Value = 50, CurrentTime = 1});
		Game.Run(0.5f);

		Assert.Equal(100, model.GetLong("MainKfView"));
		Assert.Equal("1.00x", Shown(kf, "_tbKf"));
	}

	[Fact]
	public void AFreestyleWindowIsClosedOnceTheServerTimeIsPastItsEnd() {
		var model = Game.StartWithoutServer();
		var slider = Game.Add<TrickSliderView>();
		EngineLoop.Step(0.05f);
		var started = false;
		bool? success = null;
		model.EventManager.Add("OnStartTrickTime", new Action(() => started = true));
		model.EventManager.Add("OnStopTrickTime", new Action<bool>(s => success = s));

		// Server time 5000 is already past the window's end of 1000, so the window never opens and
		// the slider stays at 0.
		model.Set("State", new PFootballState {
			GameState = PEventGameState.Play, CurrentTime = 5000, Freestyle = new PFootballFreestyle {StartTime = 0, EndTime = 1000}
		});
		Game.Run(0.2f);

		Assert.False(started);
		Assert.Equal(0f, Game.Get<Slider>(slider, "_slider").value);

		// The slider's own countdown still runs when the server says the window is over.
		var freestyle = new PFootballFreestyle {StartTime = 6000, EndTime = 9000};
		// Server time 6000 equals the window start, so the window opens.
		model.Set("State", new PFootballState {GameState = PEventGameState.Play, CurrentTime = 6000, Freestyle = freestyle});
		Game.Run(0.2f);
		Assert.True(started);
		// No run follows this set, so the close happens within the model change itself: time 9100
		// is past the 9000 end, the slider is emptied and the stop reports success.
		model.Set("State", new PFootballState {GameState = PEventGameState.Play, CurrentTime = 9100, Freestyle = freestyle});

		Assert.Equal(0f, Game.Get<Slider>(slider, "_slider").value);
		Assert.True(success);
	}
}
