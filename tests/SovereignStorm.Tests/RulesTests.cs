// The rules the played jobs rest on, case by case: HUD hit areas, formation slots, selection,
// placement, economy and power, repair cost, attack rules, the unlock rule, the gunfire mix, effect
// pool recycling and ground-mark placement.
using System.Linq;
using UnityEngine;
using Xunit;
using static SovereignStorm.Tests.Game;

namespace SovereignStorm.Tests
{
    public class RulesTests
    {

        [Fact]
        public void HudHitAreasCoverTheBarsPanelsAndTacticalMapOnly()
        {
            // s scales positions laid out for a 1600-pixel-wide screen to the real width; at 1920
            // wide s is 1.2, so 1450 * s is 1740. Some points, such as (800, 50) and (960, 540),
            // stay in raw pixels.
            var game = new Game().Deploy(); float s = Screen.width / 1600f;
            Assert.True(RtsOrders.OverHud(new Vector2(800, Screen.height - 10)));
            Assert.True(RtsOrders.OverHud(new Vector2(800, 50)));
            Assert.True(RtsOrders.OverHud(new Vector2(1450 * s, Screen.height - 200 * s)));
            Assert.True(RtsOrders.OverHud(new Vector2(100 * s, Screen.height - 150 * s)));
            // Screen y counts up from the bottom, so this point lies 300 scaled pixels below the
            // top; it is outside the HUD until TogglePanel, after which the same point counts as
            // HUD.
            Assert.False(RtsOrders.OverHud(new Vector2(100 * s, Screen.height - 300 * s)));
            game.Session.Base.TogglePanel();
            Assert.True(RtsOrders.OverHud(new Vector2(100 * s, Screen.height - 300 * s)));
            Assert.False(RtsOrders.OverHud(new Vector2(960, 540)));
            // This point is open ground until a depot is inspected, and then it counts as HUD, so
            // the inspected structure adds a hit area of its own.
            Assert.False(RtsOrders.OverHud(new Vector2(1000 * s, 200 * s)));
            game.Session.orders.InspectStructure(Structure("depot", true));
            Assert.True(RtsOrders.OverHud(new Vector2(1000 * s, 200 * s)));
        }

        [Fact]
        public void FormationGivesEachUnitItsOwnSlotAndSelectionTakesOnlyLivePlayerUnits()
        {
            var game = new Game().Deploy(); var orders = game.Session.orders;
            // With nothing selected, MoveFormation returns 0; after SelectAll it returns the
            // selected count, so its return is the number of units ordered.
            Assert.Equal(0, orders.MoveFormation(new Vector3(48, 0, 30)));
            orders.SelectAll();
            Assert.All(orders.selected, u => Assert.True(u.playerControlled));
            Assert.Equal(orders.selected.Count, orders.MoveFormation(new Vector3(48, 0, 30)));
            game.Seconds(10);
            var at = orders.selected.Select(u => u.transform.position).ToArray();
            // Every position is compared with each later one, and the smallest pairwise distance
            // must be at least formationSpacing less 0.3, so no two units may end up sharing a
            // slot.
            Assert.True(at.SelectMany((a, i) => at.Skip(i + 1).Select(b => Vector3.Distance(a, b))).Min() >= orders.formationSpacing - .3f);
            // A destroyed unit must leave the selection within one step, and inspecting a
            // structure must clear the unit selection entirely.
            var lost = orders.selected[0]; lost.ReceiveDamage(100000); game.Step();
            Assert.DoesNotContain(lost, orders.selected);
            orders.InspectStructure(Structure("depot", true)); Assert.Empty(orders.selected);
        }

        [Fact]
        public void PlacementNeedsRangeFlatGroundClearanceAndCredits()
        {
            var game = new Game().Deploy(); var bases = game.Session.Base;
            // Type 1 at (18, 0, 12) is accepted, and the snapped point's y must equal the terrain
            // height sampled at that point.
            Assert.True(bases.CanConstruct(1, new Vector3(18, 0, 12), out var snapped));
            Assert.Equal(Terrain.activeTerrain.SampleHeight(snapped), snapped.y, 3);
            // Each rejected call changes one thing from the accepted one: the position, a spot
            // three metres from the player's depot, or type 3 at the same point.
            Assert.False(bases.CanConstruct(1, new Vector3(70, 0, 30), out _));
            Assert.False(bases.CanConstruct(1, new Vector3(18, 0, 3), out _));
            Assert.False(bases.CanConstruct(1, new Vector3(20, 0, 55), out _));
            Assert.False(bases.CanConstruct(1, Structure("depot", true).transform.position + Vector3.right * 3, out _));
            Assert.False(bases.CanConstruct(3, new Vector3(18, 0, 12), out _));
            // Raising the terrain by 3 must raise snapped.y by the same 3, so the terrain's own
            // position counts in the height; the position is reset straight after so later checks
            // see the first heights again.
            Terrain.activeTerrain.transform.position = Vector3.up * 3;
            Assert.True(bases.CanConstruct(1, new Vector3(18, 0, 12), out snapped));
            Assert.Equal(Terrain.activeTerrain.SampleHeight(snapped) + 3, snapped.y, 3);
            Terrain.activeTerrain.transform.position = Vector3.zero;
            // Spending all but 100 credits leaves exactly 100, which is not enough for type 1
            // here; Construct must then fail and charge nothing, leaving the 100 untouched.
            game.Session.TrySpend(game.Session.Credits - 100);
            Assert.False(bases.CanConstruct(1, new Vector3(18, 0, 12), out _));
            Assert.False(bases.Construct(1, new Vector3(18, 0, 12))); Assert.Equal(100, game.Session.Credits);
        }

        [Fact]
        public void EconomyNeedsADepotAndEnoughPowerAndRepairCostFollowsDamage()
        {
            var game = new Game().Deploy(); var bases = game.Session.Base;
            // With supply 100 against demand 55 the base is online and earns 60 per tick.
            Assert.Equal(100, bases.Supply); Assert.Equal(55, bases.Demand); Assert.True(bases.Online); Assert.Equal(60, bases.IncomePerTick);
            var reactor = Structure("reactor", true);
            Assert.Equal(0, reactor.RepairCost); Assert.False(reactor.TryRepair());
            // An undamaged reactor costs 0 to repair and TryRepair refuses it; 200 damage makes
            // the cost 40.
            reactor.ReceiveDamage(200); Assert.Equal(40, reactor.RepairCost);
            // Marking the reactor incomplete turns the base offline with no income and "Need
            // power", and both recruiting and repair are refused while it stays so.
            reactor.Complete = false;
            Assert.False(bases.Online); Assert.Equal(0, bases.IncomePerTick); Assert.Equal("Need power", bases.OfflineReason);
            Assert.False(game.Session.Recruit(false)); Assert.False(reactor.TryRepair());
            // With the reactor complete again but the depot no longer player-owned, the reason
            // changes to "Need depot"; an enemy reactor must also refuse repair.
            reactor.Complete = true; Structure("depot", true).PlayerOwned = false;
            Assert.False(bases.Online); Assert.Equal("Need depot", bases.OfflineReason);
            Assert.False(Structure("reactor", false).TryRepair());
            // A negative spend is refused, and adding negative credits must never leave the
            // balance below zero.
            Assert.False(game.Session.TrySpend(-5)); game.Session.AddCredits(-5); Assert.True(game.Session.Credits >= 0);
        }

        [Fact]
        public void AttackRulesFollowOwnershipProtectionAndLife()
        {
            // Game(1) is used because its map has a structure with ObjectiveProtected set; First
            // throws if none exists.
            var game = new Game(1).Deploy();
            var own = Structure("depot", true); var enemy = Structure("depot", false);
            var relay = MissionStructure.Active.First(s => s.ObjectiveProtected);
            // The argument to CanBeAttackedBy tells which side attacks: the enemy depot is open to
            // the player only, the own depot to the enemy only, and the protected structure to
            // neither, which must also ignore 500 damage.
            Assert.True(enemy.CanBeAttackedBy(true)); Assert.False(enemy.CanBeAttackedBy(false));
            Assert.True(own.CanBeAttackedBy(false)); Assert.False(own.CanBeAttackedBy(true));
            Assert.False(relay.CanBeAttackedBy(true)); Assert.False(relay.CanBeAttackedBy(false));
            float health = relay.health; relay.ReceiveDamage(500); Assert.Equal(health, relay.health);
            var rifle = RtsUnit.Active.First(u => u.playerControlled); var friend = RtsUnit.Active.Last(u => u.playerControlled);
            // Attack orders against a friendly unit or an own structure are dropped, leaving
            // Target and StructureTarget null.
            rifle.Attack(friend); Assert.Null(rifle.Target);
            rifle.Attack(own); Assert.Null(rifle.StructureTarget);
            // Once destroyed and stepped, the enemy depot can no longer be attacked by the player.
            enemy.ReceiveDamage(100000); game.Step();
            Assert.False(enemy.CanBeAttackedBy(true));
        }

        [Fact]
        public void UnlocksNeverGoBackAndStopAtTheLastMission()
        {
            // Traced cases: (0, 0) gives 1 and (1, 1) gives 2, while (2, 0) stays at 2 instead of
            // dropping back, and (2, 2) stays at 2 because mission 2 is the last.
            Assert.Equal(1, CampaignFlow.NextUnlocked(0, 0));
            Assert.Equal(2, CampaignFlow.NextUnlocked(1, 1));
            Assert.Equal(2, CampaignFlow.NextUnlocked(2, 0));
            Assert.Equal(2, CampaignFlow.NextUnlocked(2, 2));
        }

        [Fact]
        public void GunfireMixStaysUnderItsCapAndTheEffectPoolRecyclesAtCapacity()
        {
            var game = new Game().Deploy(); var sound = game.Session.CombatSound;
            // One voice alone sums to 0.16 volume; 40 more calls alternating the flag fill the
            // pool to CombatAudio.Capacity, and the summed volume must stay at or under 0.651, the
            // cap with a little room for float error.
            Assert.True(sound.Play(false, Vector3.zero)); Assert.Equal(.16f, sound.ActiveVolumeSum, 3);
            for (int i = 0; i < 40; i++) sound.Play(i % 2 == 0, Vector3.zero);
            Assert.Equal(CombatAudio.Capacity, sound.ActiveVoices); Assert.True(sound.ActiveVolumeSum <= .651f);
            var show = game.Session.Presentation; var shooter = RtsUnit.Active.First();
            // After 30 shots, Allocated must equal Capacity while all 30 count as presented, so
            // the effect pool reuses its entries instead of growing past its size.
            for (int i = 0; i < 30; i++) show.Shot(shooter, Vector3.forward * i);
            Assert.Equal(show.Capacity, show.Allocated); Assert.Equal(30, show.ShotsPresented);
        }

        [Fact]
        public void GroundMarksSkipEdgesMissingHeadingsAndWetlandWater()
        {
            var game = new Game().Deploy(); var marks = GroundMarks.Active;
            // Every unit is stopped and stepped first so that no unit's own movement changes
            // BootCount between the readings.
            foreach (var u in RtsUnit.Active) u.Stop();
            game.Step();
            int before = marks.BootCount;
            // A point 0.1 from the map edge and a heading straight up are both skipped; only the
            // flat forward heading at (40, 0, 40) adds one boot print.
            marks.Place(new Vector3(.1f, 0, 40), Vector3.forward, true);
            marks.Place(new Vector3(40, 0, 40), Vector3.up, true);
            Assert.Equal(before, marks.BootCount);
            marks.Place(new Vector3(40, 0, 40), Vector3.forward, true);
            Assert.Equal(before + 1, marks.BootCount);
            // A fresh mission-2 deploy starts with no treads; the tread at z 20 must be skipped
            // and the one at z 70 kept.
            game = new Game(2).Deploy(); marks = GroundMarks.Active;
            marks.Place(new Vector3(40, 0, 20), Vector3.forward, false);
            Assert.Equal(0, marks.TreadCount);
            marks.Place(new Vector3(40, 0, 70), Vector3.forward, false);
            Assert.Equal(1, marks.TreadCount);
        }
    }
}
