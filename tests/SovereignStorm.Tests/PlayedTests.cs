// Jobs played as a player plays them: Input System devices, GUI buttons, stepped frames.
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.SceneManagement;
using Xunit;
using static SovereignStorm.Tests.Game;

namespace SovereignStorm.Tests
{
    /// <summary>
    /// Each fact starts a new Game, mostly after Deploy, and acts only through devices, GUI buttons
    /// and the lookups in Game. It then reads session, order and camera state, or labels from the
    /// last GUI frame. Click targets come from projecting world points through the main camera, so
    /// several facts fix or move the camera first.
    /// </summary>
    public class PlayedTests
    {

        [Fact]
        public void BriefingOpensPausedLocksLaterMissionsAndDeployResumes()
        {
            var game = new Game();
            // Without Deploy the briefing is open and time is stopped, with timeScale 0.
            Assert.True(game.Session.campaign.BriefingOpen); Assert.True(game.Session.Paused); Assert.Equal(0f, Time.timeScale);
            var locked = GUI.FindButton("03 / LAST LIGHT");
            // The third mission's button is drawn with LOCKED and disabled. Clicking it leaves the
            // first mission's scene, RidgeAssault, loaded.
            Assert.Contains("LOCKED", locked.text); Assert.False(locked.enabled);
            game.ClickButton("03 / LAST LIGHT"); game.Step(2);
            Assert.Equal("RidgeAssault", SceneManager.GetActiveScene().name);
            game.Deploy();
            Assert.False(game.Session.campaign.BriefingOpen); Assert.False(game.Session.Paused); Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void AnUnlockedMissionButtonAndTheDemoSwitchLoadTheirScenes()
        {
            // One saved unlock makes the second mission's button usable. It loads GlassFront as
            // mission index 1, opening on its briefing.
            var game = new Game(0, unlocked: 1);
            Assert.True(game.ClickButton("02 / GLASS FRONT")); game.Step(2);
            Assert.Equal("GlassFront", SceneManager.GetActiveScene().name);
            Assert.Equal(1, game.Session.campaign.mission); Assert.True(game.Session.campaign.BriefingOpen);
            // A separate process run with the demo switch for 30 frames must report the LastLight
            // scene.
            Assert.Contains("in scene LastLight", Game.RunHost("-last-light-demo", "-frames", "30"));
        }

        [Fact]
        public void HudShowsCreditsAndObjectiveAndItsButtonsAct()
        {
            var game = new Game().Deploy();
            // Only the start of the formatted credit amount is matched, so the exact balance is
            // not pinned.
            Assert.True(Drawn("Credits  1,2")); Assert.True(Drawn("Open the ridge"));
            game.ClickButton("Sound on"); Assert.True(game.Session.Muted); Assert.Equal(0f, AudioListener.volume);
            game.ClickButton("Sound off"); Assert.False(game.Session.Muted);
            int credits = game.Session.Credits;
            game.ClickButton("Rifleman  /  180"); Assert.Equal(credits - 180, game.Session.Credits);
            game.ClickButton("Battle tank  /  600"); Assert.Equal(2, game.Session.QueuedCount);
            game.ClickButton("Cancel queue"); Assert.Equal(credits, game.Session.Credits); Assert.Equal(0, game.Session.QueuedCount);
            game.ClickButton("Select all"); Assert.Equal(RtsUnit.Active.Count(u => u.playerControlled), game.Orders.selected.Count);
            game.ClickButton("Pause / Guide"); Assert.True(game.Session.Paused); Assert.True(Drawn("FIELD GUIDE"));
            // While paused, 30 frames pass without Time.time moving.
            float clock = Time.time; game.Step(30); Assert.Equal(clock, Time.time);
            game.ClickButton("Resume [P]"); Assert.False(game.Session.Paused);
        }

        [Fact]
        public void DragBoxClickShiftAndStructureInspection()
        {
            var game = new Game().Deploy();
            var team = RtsUnit.Active.Where(u => u.playerControlled && InView(Game.OnScreen(u.transform.position))).ToArray();
            Assert.True(team.Length > 1);
            var points = team.Select(u => Game.OnScreen(u.transform.position)).ToArray();
            // The box is padded 30 pixels around the projected units. Only units passing InView
            // are used, so the box stays inside those screen bounds.
            game.Drag(new Vector2(points.Min(p => p.x) - 30, points.Min(p => p.y) - 30), new Vector2(points.Max(p => p.x) + 30, points.Max(p => p.y) + 30));
            Assert.True(team.Length == game.Orders.selected.Count, string.Join(";", points) + " sel " + game.Orders.selected.Count + " " + game.Orders.Feedback);
            var one = team[0]; var two = team[1];
            game.Click(Game.OnScreen(one.GetComponent<Collider>().bounds.center));
            Assert.Equal(new[] { one }, game.Orders.selected);
            // Shift stays held until Keys() below. A shift-click adds the second unit, and a
            // shift-click on the first removes it.
            game.Keys(Key.LeftShift); game.Click(Game.OnScreen(two.GetComponent<Collider>().bounds.center));
            Assert.Equal(new[] { one, two }, game.Orders.selected);
            game.Click(Game.OnScreen(one.GetComponent<Collider>().bounds.center)); game.Keys();
            Assert.Equal(new[] { two }, game.Orders.selected);
            var reactor = Structure("reactor", true);
            // Clicking a structure selects it and empties the unit selection.
            game.Click(Game.OnScreen(reactor.GetComponent<Collider>().bounds.center));
            Assert.Equal(reactor, game.Orders.SelectedStructure); Assert.Empty(game.Orders.selected);
            Assert.True(Drawn("Reactor / FRIENDLY"));
        }

        [Fact]
        public void OrdersFromMouseAndKeys()
        {
            var game = new Game().Deploy();
            game.ClickButton("Select all");
            var enemy = Enemy(); Warp(enemy, new Vector3(30, 0, 34)); game.Step(2);
            game.Click(Game.OnScreen(enemy.GetComponent<Collider>().bounds.center), MouseButton.Right);
            Assert.All(game.Orders.selected, u => Assert.Equal(enemy, u.Target));
            var depot = Structure("depot", false); Look(depot.transform.position); game.Step();
            game.Click(Game.OnScreen(depot.GetComponent<Collider>().bounds.center), MouseButton.Right);
            Assert.All(game.Orders.selected, u => Assert.Equal(depot, u.StructureTarget));
            Assert.Equal("Attacking enemy Vehicle depot", game.Orders.Feedback);
            // Look disabled RtsCamera, so it is switched back on before the keyboard orders.
            Camera.main.GetComponent<RtsCamera>().enabled = true; game.Step();
            game.Tap(Key.F); Assert.True(game.Orders.AttackMoveArmed);
            game.Tap(Key.Escape); Assert.False(game.Orders.AttackMoveArmed);
            // F arms attack-move and the next left click at (960, 540) spends it on every selected
            // unit.
            game.Tap(Key.F); game.Click(new Vector2(960, 540));
            Assert.All(game.Orders.selected, u => Assert.Equal(RtsUnit.OrderMode.AttackMove, u.CurrentOrder));
            game.Tap(Key.H); Assert.All(game.Orders.selected, u => Assert.Equal(RtsUnit.OrderMode.Hold, u.CurrentOrder));
            // A right-click move followed by X must leave no destination and report that the squad
            // is holding.
            game.Click(new Vector2(960, 540), MouseButton.Right); game.Tap(Key.X);
            Assert.Equal("Squad holding position", game.Orders.Feedback);
            Assert.All(game.Orders.selected, u => Assert.False(u.HasDestination));
        }

        [Fact]
        public void AProtectedStructureRefusesTheAttackOrder()
        {
            var game = new Game(1).Deploy();
            var relay = MissionStructure.Active.First(s => s.ObjectiveProtected);
            game.ClickButton("Select all");
            Camera.main.GetComponent<RtsCamera>().enabled = false;
            // The camera is fixed 14 up and 12 back from the relay so the right-click lands on its
            // collider.
            Camera.main.transform.SetPositionAndRotation(relay.transform.position + new Vector3(0, 14, -12), Quaternion.Euler(50, 0, 0));
            game.Click(Game.OnScreen(relay.GetComponent<Collider>().bounds.center), MouseButton.Right);
            Assert.Equal("Protected archive / occupy the objective zone", game.Orders.Feedback);
            Assert.All(game.Orders.selected, u => Assert.Null(u.StructureTarget));
        }

        [Fact]
        public void CameraPansWithKeysEdgesAndMiddleDragAndStaysInsideTheMap()
        {
            var game = new Game().Deploy();
            var rts = Camera.main.GetComponent<RtsCamera>();
            // One wheel notch back zooms out 3 m once; the distance then holds.
            float distance = rts.distance;
            // A scroll of -120 is one notch back. One second later the distance is 3 more to one
            // decimal, and it then holds to three.
            InputSystem.QueueStateEvent(game.mouse, new MouseState { position = new Vector2(960, 540), scroll = new Vector2(0, -120) }); game.Step();
            game.Seconds(1); Assert.Equal(distance + 3, rts.distance, 1);
            distance = rts.distance; game.Seconds(1); Assert.Equal(distance, rts.distance, 3);
            Vector3 start = rts.focus;
            game.Keys(Key.LeftArrow); game.Seconds(.5f); game.Keys();
            Assert.True((rts.focus - start).magnitude > .3f); Assert.True(rts.FootprintInsideMap());
            start = rts.focus; game.Keys(Key.D); game.Seconds(.5f); game.Keys();
            Assert.True((rts.focus - start).magnitude > .3f); Assert.True(rts.FootprintInsideMap());
            // Resting the pointer at x 3, at the left edge, pans by edge scrolling.
            start = rts.focus; game.Point(new Vector2(3, 540)); game.Seconds(.5f);
            Assert.True((rts.focus - start).magnitude > .3f); Assert.True(rts.FootprintInsideMap());
            game.Point(new Vector2(900, 500)); start = rts.focus;
            // Moves the pointer first so the drag starts from a settled position. The middle
            // button is then held from (900, 500) to (500, 300) and released.
            game.Point(new Vector2(900, 500), MouseButton.Middle); game.Point(new Vector2(500, 300), MouseButton.Middle); game.Point(new Vector2(500, 300));
            Assert.True((rts.focus - start).magnitude > .1f); Assert.True(rts.FootprintInsideMap());
        }

        [Fact]
        public void TacticalMapDrawsReliefAndAClickMovesTheCamera()
        {
            var game = new Game(1).Deploy();
            var relief = GUI.LastFrame.FirstOrDefault(i => i.texture && i.texture.name == "Tactical terrain relief");
            Assert.NotNull(relief);
            var outline = GUI.LastFrame.Where(i => i.color == new Color(.8f, .95f, 1, .85f)).ToArray();
            // Exactly four items are drawn in that colour, each within 3 pixels of the relief's
            // rectangle.
            Assert.Equal(4, outline.Length);
            Assert.All(outline, e => Assert.True(e.rect.xMin > relief.rect.xMin - 3 && e.rect.xMax < relief.rect.xMax + 3 && e.rect.yMin > relief.rect.yMin - 3 && e.rect.yMax < relief.rect.yMax + 3));
            var rts = Camera.main.GetComponent<RtsCamera>();
            Vector3 before = rts.focus;
            // The field's lower-left corner is the map's south-west: the focus moves that way.
            game.Click(new Vector2(relief.rect.xMin + 4, Screen.height - relief.rect.yMax + 4));
            Assert.True(rts.focus.x < before.x - .3f || rts.focus.z < before.z - .3f);
            Assert.True(RtsOrders.OverHud(new Vector2(relief.rect.center.x, Screen.height - relief.rect.center.y)));
            // A click on the north of the field brings the objective zone and its relay into view,
            // and a right-click on the ground there sends the force into the zone.
            var flow = game.Session.campaign; var relay = MissionStructure.Active.First(s => s.ObjectiveProtected);
            // Clicks 55% across and 80% up from the bottom of the relief, which must move the
            // focus beyond z 50.
            game.Click(new Vector2(relief.rect.xMin + relief.rect.width * .55f, Screen.height - relief.rect.yMax + relief.rect.height * .8f));
            Assert.True(rts.focus.z > 50);
            Vector2 zone = Game.OnScreen(flow.Objective);
            Assert.True(InView(zone) && !RtsOrders.OverHud(zone)); Assert.True(InView(Game.OnScreen(relay.GetComponent<Collider>().bounds.center)));
            Quiet(); game.ClickButton("Select all");
            // 18 s is 1080 frames, by which every selected unit must be within 10 of the
            // objective.
            game.Click(zone, MouseButton.Right); game.Seconds(18);
            Assert.All(game.Orders.selected, u => Assert.True(Vector3.Distance(u.transform.position, flow.Objective) < 10));
        }

        [Fact]
        public void PauseKeyFreezesAndMuteKeyIsSaved()
        {
            var game = new Game().Deploy();
            game.Tap(Key.P); Assert.True(game.Session.Paused); Assert.True(AudioListener.pause); Assert.True(Drawn("FIELD GUIDE"));
            // With the game paused, a player unit stays exactly where it was for 60 frames.
            var unit = Player(); Vector3 at = unit.transform.position; game.Seconds(1); Assert.Equal(at, unit.transform.position);
            game.Tap(Key.P); Assert.False(game.Session.Paused);
            game.Tap(Key.M); Assert.True(game.Session.Muted);
            PlayerPrefs.EngineReload(); Assert.Equal(1, PlayerPrefs.GetInt("SovereignStorm.Muted"));
        }

        [Fact]
        public void CtrlASelectsTheForceAndRightClickMovesItInFormationToArrival()
        {
            var game = new Game().Deploy();
            // Ctrl+A is held for one frame and then released.
            game.Keys(Key.LeftCtrl, Key.A); game.Keys();
            Assert.Equal(RtsUnit.Active.Count(u => u.playerControlled), game.Orders.selected.Count);
            var rts = Camera.main.GetComponent<RtsCamera>();
            game.Click(Game.OnScreen(rts.focus + Vector3.right * 6), MouseButton.Right);
            Assert.All(game.Orders.selected, u => Assert.Equal(RtsUnit.OrderMode.Move, u.CurrentOrder));
            Assert.True(game.Session.GetComponents<AudioSource>()[0].isPlaying);
            game.Seconds(8);
            Assert.All(game.Orders.selected, u => { Assert.False(u.HasDestination); Assert.Equal(RtsUnit.OrderMode.Guard, u.CurrentOrder); });
            var slots = game.Orders.selected.Select(u => u.transform.position).ToArray();
            // Compares every pair once, with i before j. The smallest gap above 1.5 shows each
            // unit ended in its own formation slot.
            Assert.True(slots.SelectMany((a, i) => slots.Skip(i + 1).Select(b => Vector3.Distance(a, b))).Min() > 1.5f);
        }
    }
}
