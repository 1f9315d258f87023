// Jobs reached the way the game reaches them: sound moods and UI sounds, combat presentation,
// ground marks and the wetland water drift.
using System.Linq;
using UnityEngine;
using Xunit;
using static SovereignStorm.Tests.Game;

namespace SovereignStorm.Tests
{
    public class PresentationTests
    {

        [Fact]
        public void MusicTurnsToCombatOnShotsAndBackAfterEightSecondsAndUiSoundsPlay()
        {
            // Quiet comes from the Game helpers through the static using, and it is called
            // straight after Deploy in each test that counts sounds, effects or marks.
            var game = new Game().Deploy(); Quiet();
            // The first AudioSource on the session object serves as the UI source; clicking
            // "Select all" must set it playing, apart from the music the audio director plays.
            var session = game.Session; var sfx = session.GetComponents<AudioSource>()[0];
            game.Step(2);
            Assert.Equal("Tactical", session.AudioDirector.Mood); Assert.True(session.AudioDirector.IsPlaying(session.music));
            game.ClickButton("Select all"); Assert.True(sfx.isPlaying);
            var shooter = Player(); var target = Enemy();
            // The two units stand six metres apart along z before the attack order, and at least
            // one shot must be fired within the 1.5 seconds that follow, which is what turns the
            // mood to Combat.
            Warp(shooter, new Vector3(40, 0, 30)); Warp(target, new Vector3(40, 0, 36)); shooter.Attack(target);
            game.Seconds(1.5f);
            Assert.True(shooter.ShotsFired > 0); Assert.Equal("Combat", session.AudioDirector.Mood);
            Assert.True(session.CombatSound.ActiveVoices > 0);
            // Nine seconds are run after Stop, one more than the eight-second return in the test's
            // name, so the mood must be back to Tactical with the music playing again.
            shooter.Stop(); game.Seconds(9);
            Assert.Equal("Tactical", session.AudioDirector.Mood); Assert.True(session.AudioDirector.IsPlaying(session.music));
        }

        [Fact]
        public void ShotsShowPooledEffectsAndATankDeathLeavesAWreckThatExpires()
        {
            var game = new Game().Deploy(); Quiet();
            var show = game.Session.Presentation;
            // One Fire call must present one shot with three effects live at once, and all three
            // must be gone after 0.4 seconds.
            game.Session.Fire(Player(), Enemy());
            Assert.Equal(1, show.ShotsPresented); Assert.Equal(3, show.ActiveEffects);
            game.Seconds(.4f); Assert.Equal(0, show.ActiveEffects);
            // The damage of 100000 is far past any health in these tests; one Step lets the death
            // be presented, and the tank must leave one wreck, one voice and one light, with the
            // wreck gone after 61 seconds.
            Enemy(true).ReceiveDamage(100000); game.Step();
            Assert.Equal(1, show.DestructionsPresented); Assert.Equal(1, show.WreckCount);
            Assert.Equal(1, show.VoiceCount); Assert.Equal(1, show.LightCount);
            game.Seconds(61); Assert.Equal(0, show.WreckCount);
        }

        [Fact]
        public void MovingUnitsLeaveBootPrintsAndTreadMarksThatExpire()
        {
            var game = new Game().Deploy(); Quiet();
            // The enemy director is switched off so that only the two ordered units move, and it
            // cannot send orders into the marking area.
            game.Session.GetComponent<EnemyDirector>().enabled = false;
            var marks = GroundMarks.Active; Assert.True(marks.Ready);
            var rifle = Player(); var tank = Player(true);
            // The rifle and the tank start eight metres apart in x and each moves 20 metres along
            // z, so their paths stay apart; five seconds must leave boot prints and more than 20
            // tread marks, and 45 more seconds must clear all of them.
            Warp(rifle, new Vector3(44, 0, 20)); Warp(tank, new Vector3(52, 0, 20)); game.Step();
            rifle.MoveTo(new Vector3(44, 0, 40)); tank.MoveTo(new Vector3(52, 0, 40));
            game.Seconds(5);
            Assert.True(marks.BootCount > 0); Assert.True(marks.TreadCount > 20);
            game.Seconds(45); Assert.Equal(0, marks.BootCount + marks.TreadCount);
        }

        [Fact]
        public void WetlandWaterDriftsWithGameTimeAndHoldsWhenMotionIsOff()
        {
            // Game(2) deploys the map whose wetland water object is found by its name below; Quiet
            // is not called here, since no sound or effect is counted.
            var game = new Game(2).Deploy();
            var water = GameObject.Find("Wetland water / depth-faded artwork V15");
            var block = new MaterialPropertyBlock(); var renderer = water.GetComponent<Renderer>();
            game.Seconds(1); renderer.GetPropertyBlock(block);
            // After one second the renderer's property block must carry _WaterTime equal to
            // Time.time, so the drift runs on game time.
            Assert.Equal(Time.time, block.GetFloat("_WaterTime"));
            water.GetComponent<ArtWaterMotion>().motionEnabled = false;
            // With motionEnabled off, _WaterTime must keep the value held when motion stopped, to
            // three decimal places, even though another second passes.
            float held = Time.time; game.Seconds(1); renderer.GetPropertyBlock(block);
            Assert.Equal(held, block.GetFloat("_WaterTime"), 3);
        }
    }
}
