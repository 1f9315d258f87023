// Jobs played as a player plays them: Input System devices, GUI buttons, stepped frames.
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace SovereignStorm.Tests
{
    public class PlayedTests
    {
        [Fact]
        public void BriefingOpensPausedLocksLaterMissionsAndDeployResumes()
        {
            var game = new Game();
            Assert.True(game.Session.campaign.BriefingOpen); Assert.True(game.Session.Paused); Assert.Equal(0f, Time.timeScale);
            var locked = GUI.FindButton("03 / LAST LIGHT");
            Assert.Contains("LOCKED", locked.text); Assert.False(locked.enabled);
            game.Deploy();
            Assert.False(game.Session.campaign.BriefingOpen); Assert.False(game.Session.Paused); Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void TacticalMapDrawsReliefAndAClickMovesTheCamera()
        {
            var game = new Game().Deploy();
            var relief = GUI.LastFrame.FirstOrDefault(i => i.texture && i.texture.name == "Tactical terrain relief");
            Assert.NotNull(relief);
            var rts = Camera.main.GetComponent<RtsCamera>();
            Vector3 before = rts.focus;
            // The field's lower-left corner is the map's south-west: the focus moves that way.
            game.Click(new Vector2(relief.rect.xMin + 4, Screen.height - relief.rect.yMax + 4));
            Assert.True(rts.focus.x < before.x - .5f || rts.focus.z < before.z - .5f);
            Assert.True(RtsOrders.OverHud(new Vector2(relief.rect.center.x, Screen.height - relief.rect.center.y)));
        }

        [Fact]
        public void CtrlASelectsTheForceAndRightClickMovesItInFormation()
        {
            var game = new Game().Deploy();
            game.Keys(Key.LeftCtrl, Key.A); game.Keys();
            int team = RtsUnit.Active.Count(u => u.playerControlled);
            Assert.Equal(team, game.Orders.selected.Count);
            var start = game.Orders.selected.Select(u => u.transform.position).ToArray();
            var rts = Camera.main.GetComponent<RtsCamera>();
            game.Click(Game.OnScreen(rts.focus + Vector3.right * 4), MouseButton.Right);
            Assert.All(game.Orders.selected, u => Assert.Equal(RtsUnit.OrderMode.Move, u.CurrentOrder));
            game.Seconds(3);
            Assert.True(game.Orders.selected.Select((u, i) => Vector3.Distance(u.transform.position, start[i])).Min() > 2);
        }
    }
}
