// Jobs of the battle itself, played through input, buttons and frames: units, economy,
// construction, structures, the enemy director, objectives and outcome.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static SovereignStorm.Tests.Game;

namespace SovereignStorm.Tests
{
    /// <summary>
    /// Each fact builds a fresh Game and, with one exception, leaves the briefing with Deploy. It
    /// then drives the session through button clicks, key taps, direct calls and warps, and checks
    /// credits, counters and drawn labels after fixed spans of 60-per-second frames. Many facts
    /// first switch off AutoEngage, or park units far away, so that only the units under test can
    /// fight. Every Game starts from Engine.Reset and its own prefs file, so no fact relies on
    /// another's saved state.
    /// </summary>
    public class BattleTests
    {

        [Fact]
        public void UnitsEngageInRangeFireAtTheirIntervalAndAKillPays80()
        {
            var game = new Game().Deploy();
            // Parks every unit at x 80, spaced 3 apart in z by its list index, with engagement
            // off, so only the shooter and the target placed next can fight.
            foreach (var u in RtsUnit.Active) { u.AutoEngage = false; Warp(u, new Vector3(80, 0, 10 + RtsUnit.Active.ToList().IndexOf(u) * 3)); }
            var shooter = Player(); var target = Enemy();
            Warp(shooter, new Vector3(40, 0, 30)); Warp(target, new Vector3(40, 0, 38));
            shooter.AutoEngage = true; game.Step();
            int credits = game.Session.Credits;
            // 2.45 s rounds to 147 frames. In that time four shots must land, leaving health at
            // max minus four times the shooter's damage, compared to 3 decimals.
            game.Seconds(2.45f);
            Assert.Equal(target, shooter.Target);
            Assert.Equal(4, shooter.ShotsFired);
            Assert.Equal(target.maxHealth - 4 * shooter.damage, target.health, 3);
            // Seven more seconds finish the target. Credits are compared with >= because income
            // keeps arriving meanwhile, so only the 80 kill payment is certain.
            game.Seconds(7);
            Assert.False(target.gameObject.activeSelf); Assert.Equal(1, game.Session.Kills);
            Assert.True(game.Session.Credits >= credits + 80);
        }

        [Fact]
        public void IncomeRecruitmentQueuePowerAndDeployment()
        {
            var game = new Game().Deploy();
            // 5.1 s is 306 frames, over which the balance must rise by exactly 60.
            int credits = game.Session.Credits; game.Seconds(5.1f);
            Assert.Equal(credits + 60, game.Session.Credits);
            for (int i = 0; i < 4; i++) Assert.True(game.Session.Recruit(false));
            // Waiting a second lets the session's first audio source fall silent, so any sound
            // after the refused fifth recruit comes from that refusal.
            credits = game.Session.Credits; var ui = game.Session.GetComponents<AudioSource>()[0]; game.Seconds(1);
            Assert.False(ui.isPlaying);
            Assert.False(game.Session.Recruit(false)); Assert.Equal(credits, game.Session.Credits); Assert.Equal(4, game.Session.QueuedCount);
            Assert.True(ui.isPlaying);
            Structure("reactor", true).ReceiveDamage(100000); game.Step(2);
            float progress = game.Session.Progress; game.Seconds(1);
            Assert.False(game.Session.Base.Online); Assert.Equal(progress, game.Session.Progress);
            Assert.Equal("Paused / need power", GUI.LastFrame.First(i => i.text != null && i.text.StartsWith("Paused")).text);
            // After the reactor is destroyed, the base is offline and progress stays frozen under
            // the paused label. Cancelling then returns all four payments: 4 × 180 = 720 on top of
            // the post-recruit balance.
            game.ClickButton("Cancel queue"); Assert.Equal(credits + 4 * 180, game.Session.Credits);
        }

        [Fact]
        public void ARecruitDeploysAtTheRallyPoint()
        {
            var game = new Game().Deploy();
            var before = RtsUnit.Active.ToArray();
            game.ClickButton("Battle tank"); game.Seconds(6.2f);
            var recruit = Assert.Single(RtsUnit.Active.Except(before));
            Assert.True(game.Session.GetComponents<AudioSource>()[0].isPlaying);
            Assert.True(recruit.vehicle && recruit.playerControlled);
            // ProjectOnPlane drops the height, so only the horizontal distance from the rally
            // point must be under 5.
            Assert.True(Vector3.ProjectOnPlane(recruit.transform.position - game.Session.rally, Vector3.up).magnitude < 5);
            // On ground raised 3 above the world origin, a recruit stands on it and takes orders.
            Terrain.activeTerrain.transform.position = Vector3.up * 3; before = RtsUnit.Active.ToArray();
            game.ClickButton("Battle tank"); game.Seconds(6.2f);
            recruit = Assert.Single(RtsUnit.Active.Except(before));
            // SampleHeight measures from the terrain's own position. The recruit's world height
            // must therefore be that value plus the 3 of the lift, to two decimals.
            Assert.Equal(Terrain.activeTerrain.SampleHeight(recruit.transform.position) + 3, recruit.transform.position.y, 2);
            game.Orders.SelectAll(); game.Orders.MoveFormation(new Vector3(48, 0, 30)); Assert.True(recruit.HasDestination);
        }

        [Fact]
        public void BuildAReactorFromThePanelWithItsOutlineTimerAndPower()
        {
            var game = new Game().Deploy();
            // Look fixes the camera over the site and one frame applies it, so OnScreen projects
            // through the settled view.
            var site = new Vector3(18, 0, 12); Look(site); game.Step();
            game.Tap(Key.B); Assert.True(game.Session.Base.PanelOpen);
            Assert.True(game.ClickButton("Reactor / 450"));
            Assert.True(game.Session.Base.Placing);
            game.Point(Game.OnScreen(site)); game.Step();
            var outline = Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None).First(l => l.name.StartsWith("Construction footprint"));
            Assert.True(outline.enabled);
            int credits = game.Session.Credits, supply = game.Session.Base.Supply;
            game.Click(Game.OnScreen(site));
            var building = game.Session.Base.Building;
            Assert.True(building); Assert.False(building.Complete); Assert.Equal(credits - 450, game.Session.Credits);
            // After 4 s, progress is about half of the reactor build. A further 4.2 s, 8.2 s in
            // all, completes it and adds 100 supply.
            game.Seconds(4); Assert.InRange(game.Session.Base.ConstructionProgress, .45f, .55f);
            game.Seconds(4.2f); Assert.True(building.Complete); Assert.Equal(supply + 100, game.Session.Base.Supply);
            // A command relay on the now occupied site must be refused: no building starts and the
            // feedback begins "Cannot build here".
            game.ClickButton("Command relay / 800"); game.Point(Game.OnScreen(site)); game.Click(Game.OnScreen(site));
            Assert.Null(game.Session.Base.Building);
            Assert.StartsWith("Cannot build here", game.Session.Base.Feedback);
        }

        [Fact]
        public void CancellingAConstructionRefundsIt()
        {
            var game = new Game().Deploy();
            int credits = game.Session.Credits;
            // Construct is called directly with entry 0 and the site, skipping placement. The
            // panel then offers Cancel build, which must return the full price.
            Assert.True(game.Session.Base.Construct(0, new Vector3(18, 0, 12)));
            game.Tap(Key.B); game.Seconds(1);
            Assert.True(game.ClickButton("Cancel build"));
            Assert.Equal(credits, game.Session.Credits); Assert.Null(game.Session.Base.Building);
        }

        [Fact]
        public void StructuresShowTeamColoursRepairAndReopenTheirFootprintWhenDestroyed()
        {
            var game = new Game().Deploy();
            // The team colour is read from material slot 1 of the enemy depot's renderer.
            var enemy = Structure("depot", false); var block = new MaterialPropertyBlock();
            enemy.GetComponent<Renderer>().GetPropertyBlock(block, 1);
            Assert.Equal(new Color(1, .12f, .04f), block.GetColor("_BaseColor"));
            var reactor = Structure("reactor", true);
            reactor.ReceiveDamage(200); Look(reactor.transform.position); game.Step();
            game.Click(Game.OnScreen(reactor.GetComponent<Collider>().bounds.center));
            int credits = game.Session.Credits, cost = reactor.RepairCost;
            Assert.Equal(40, cost);
            Assert.True(game.ClickButton("Repair / 40 credits / 6s"));
            Assert.True(reactor.Repairing); Assert.Equal(credits - cost, game.Session.Credits);
            // After 3 s of repair the game is paused with P for one second, during which health
            // must not change. P then resumes it.
            game.Seconds(3); game.Tap(Key.P); float health = reactor.health; game.Seconds(1); Assert.Equal(health, reactor.health); game.Tap(Key.P);
            game.Seconds(3.2f); Assert.False(reactor.Repairing); Assert.Equal(reactor.maxHealth, reactor.health);
            var centre = reactor.transform.position;
            // While the reactor stands, no navmesh point lies within 0.2 of its centre. Once it is
            // destroyed, the point is reachable again and the structure selection is cleared.
            Assert.False(NavMesh.SamplePosition(centre, out _, .2f, NavMesh.AllAreas));
            reactor.ReceiveDamage(100000); game.Step(2);
            Assert.Null(game.Session.orders.SelectedStructure);
            Assert.True(NavMesh.SamplePosition(centre, out _, .2f, NavMesh.AllAreas));
        }

        [Fact]
        public void EnemyDirectorEarnsTrainsRaidsWithBannerAndHaltsAtTheOutcome()
        {
            var game = new Game().Deploy();
            var director = game.Session.GetComponent<EnemyDirector>();
            foreach (var u in RtsUnit.Active) u.AutoEngage = false;
            game.Seconds(16);
            // After 16 s the director has earned 180, the price of one rifleman elsewhere in these
            // tests, and has spent it on training.
            Assert.Equal(180, director.IncomeEarned); Assert.True(director.Training); Assert.Equal(180, director.Spent);
            game.Seconds(45);
            Assert.True(director.RaidsIssued > 0);
            Assert.All(director.LastRaid, u => Assert.Equal(RtsUnit.OrderMode.AttackMove, u.CurrentOrder));
            Assert.True(Drawn("ENEMY RAID INBOUND")); Assert.True(director.AlertPlaying);
            // Killing every player unit ends the battle. The director must then halt and spawn
            // nothing during the next 10 s.
            foreach (var u in RtsUnit.Active.Where(u => u.playerControlled).ToArray()) u.ReceiveDamage(100000);
            game.Step(2);
            Assert.True(game.Session.Finished && director.Halted);
            int spawned = director.Spawned; game.Seconds(10); Assert.Equal(spawned, director.Spawned); Assert.False(director.Training);
        }

        [Fact]
        public void EnemyTrainsEveryThirdUnitHeavyAndRalliesIt()
        {
            var game = new Game().Deploy(); Quiet();
            var director = game.Session.GetComponent<EnemyDirector>(); director.raidWarmup = 1000;
            // On raised ground the rally point must still be reachable.
            Terrain.activeTerrain.transform.position = Vector3.up * 3;
            var known = RtsUnit.Active.ToList(); var trained = new System.Collections.Generic.List<RtsUnit>();
            // Steps at most 150 × 60 = 9000 frames, about 150 s. Each unit not seen before is
            // recorded in the order it appears, and the loop stops after three.
            for (int i = 0; i < 150 * 60 && trained.Count < 3; i++)
            {
                game.Step();
                foreach (var u in RtsUnit.Active.Except(known).ToArray()) { known.Add(u); trained.Add(u); }
            }
            // The first two trained units are infantry and the third a vehicle, paid 180 + 180 +
            // 600. Ten frames later the vehicle is on attack-move, although the terrain is raised.
            Assert.Equal(new[] { false, false, true }, trained.Select(u => u.vehicle));
            Assert.All(trained, u => Assert.False(u.playerControlled));
            Assert.Equal(180 + 180 + 600, director.Spent);
            game.Step(10);
            Assert.Equal(RtsUnit.OrderMode.AttackMove, trained[2].CurrentOrder);
        }

        [Fact]
        public void EliminatingTheEnemyWinsMissionZeroSavesTheUnlockAndOffersTheNextOperation()
        {
            var game = new Game().Deploy();
            foreach (var u in RtsUnit.Active.Where(u => !u.playerControlled).ToArray()) u.ReceiveDamage(100000);
            game.Step(2);
            Assert.True(game.Session.Finished); Assert.True(Drawn("OPERATION COMPLETE")); Assert.True(Drawn("01 / BROKEN HORIZON / COMPLETE") || game.Session.campaign.VictoryStatus.Length > 0);
            game.Seconds(1.5f); Assert.True(game.Session.AudioDirector.IsPlaying(game.Session.victoryMusic));
            // Reloading prefs from the file shows the unlock of 1 was written to disk, not only
            // held in memory.
            PlayerPrefs.EngineReload(); Assert.Equal(1, PlayerPrefs.GetInt("SovereignStorm.Campaign.Unlocked.v1"));
            Assert.True(game.ClickButton("Next operation")); game.Step(2);
            Assert.Equal("GlassFront", SceneManager.GetActiveScene().name); Assert.True(game.Session.campaign.BriefingOpen);
        }

        [Fact]
        public void HoldingTheRelayThirtySecondsWinsMissionOneAndContactPausesIt()
        {
            var game = new Game(1).Deploy();
            var flow = game.Session.campaign; game.Session.GetComponent<EnemyDirector>().enabled = false;
            foreach (var u in RtsUnit.Active) { u.AutoEngage = false; if (!u.playerControlled) Warp(u, new Vector3(85, 0, 20)); }
            Warp(Player(), flow.Objective + Vector3.left * 5);
            game.Seconds(10); Assert.InRange(flow.ObjectiveSeconds, 9.5f, 10.5f); Assert.True(Drawn("UPLINK ACTIVE"));
            Warp(Enemy(), flow.Objective + Vector3.left * 6); game.Seconds(3);
            Assert.True(flow.Contested); Assert.InRange(flow.ObjectiveSeconds, 9.5f, 10.5f); Assert.False(game.Session.Finished);
            // With the enemy gone, 21 more seconds take the held time past 30 (10 + 21 = 31), and
            // the mission is won.
            Warp(Enemy(), new Vector3(85, 0, 20)); game.Seconds(21);
            Assert.True(game.Session.Finished); Assert.True(Drawn("OPERATION COMPLETE"));
        }

        [Fact]
        public void ExtractingThreeUnitsForEightSecondsWinsMissionTwoAndLosingTheForceIsDefeat()
        {
            var game = new Game(2).Deploy();
            var flow = game.Session.campaign; game.Session.GetComponent<EnemyDirector>().enabled = false;
            foreach (var u in RtsUnit.Active) { u.AutoEngage = false; if (!u.playerControlled) Warp(u, new Vector3(85, 0, 20)); }
            var team = RtsUnit.Active.Where(u => u.playerControlled).Take(3).ToArray();
            // Two units in the zone do not start the counter: after 3 s it is still 0. With the
            // third added, 8.2 s finishes the mission and the saved unlock becomes 2.
            Warp(team[0], flow.Objective + Vector3.left * 3); Warp(team[1], flow.Objective); game.Seconds(3);
            Assert.Equal(0, flow.ObjectiveSeconds);
            Warp(team[2], flow.Objective + Vector3.right * 3); game.Seconds(8.2f);
            Assert.True(game.Session.Finished); Assert.True(Drawn("Campaign briefing"));
            PlayerPrefs.EngineReload(); Assert.Equal(2, PlayerPrefs.GetInt("SovereignStorm.Campaign.Unlocked.v1"));

            // A second game on mission zero with 2 already unlocked. Losing the whole force is a
            // defeat and must leave the saved value at 2.
            game = new Game(0, unlocked: 2).Deploy();
            foreach (var u in RtsUnit.Active.Where(u => u.playerControlled).ToArray()) u.ReceiveDamage(100000);
            game.Step(2);
            Assert.True(Drawn("TASK FORCE LOST"));
            PlayerPrefs.EngineReload(); Assert.Equal(2, PlayerPrefs.GetInt("SovereignStorm.Campaign.Unlocked.v1"));
            Assert.True(game.ClickButton("Retry operation")); game.Step(2);
            Assert.Equal("RidgeAssault", SceneManager.GetActiveScene().name); Assert.True(game.Session.campaign.BriefingOpen);
        }
    }
}
