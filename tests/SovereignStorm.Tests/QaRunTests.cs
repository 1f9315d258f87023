// One test per QA switch: the built example runs it to its end in a folder of its own, and the
// report's fields that the game's own logic decides (not the art checks) must hold. The landmark
// review also runs in this process, paused and with a material missing its texture.
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;

namespace SovereignStorm.Tests
{
    /// <summary>
    /// Each report is produced by Game.RunQa from the given path and switches, and the test passes
    /// only when every listed field in it is true.
    /// </summary>
    public class QaRunTests
    {
        /// <summary>
        /// Fields are split on single spaces, and each field name is passed as the assertion
        /// message, so a failing run names the field that failed; GetProperty throws on a missing
        /// field and GetBoolean on a value that is not a boolean, so either one also fails the
        /// test.
        /// </summary>
        static void True(JsonElement report, string fields)
        {
            foreach (var field in fields.Split(' ')) Assert.True(report.GetProperty(field).GetBoolean(), field);
        }

        /// <summary>
        /// Each row gives the report path, the switches as one space-separated string and the
        /// fields to check; "-campaign-qa -mission 0" splits into three arguments, the switch,
        /// "-mission" and "0", so a mission number reaches RunQa as its own argument. The report
        /// path names a folder under QA, as the landmark test below shows for landmarks-v27-0, so
        /// each switch set writes to a folder of its own.
        /// </summary>
        [Theory]
        [InlineData("runtime-results.json", "-sovereign-qa", "completeRoute rampTraversed stopHeld recruitmentCharged recruitmentCompleted combatDamage formationRoutes pauseHeld cameraEdgesContained flankRoutesComplete holdDoesNotChase holdFiresInRange attackMoveEngages attackMoveResumes attackMoveResumesAfterTargetGone queueCancelRefunded queueCancelPreventsSpawn keyboardSelectAll keyboardHold attackMoveClick muteKeyboard buildUiToggle shiftClickAddsUnit shiftClickRemovesUnit hudReleasePreservesSelection cameraRecenterStopsInertia finishedMissionRejectsOrders placementRejectsOverlap placementRejectsEdgeDepression placementRestoresAfterTerrainProbe constructionCharged constructionRefunded constructionCompleted constructionBlocksRoute pauseFreezesConstruction powerGatesProduction incomeRequiresDepot battleResolved outcomeStopsUnits battleAttackMoveOrders effectPoolBounded")]
        [InlineData("combat-audio/results.json", "-combat-audio-qa", "fixedPool spatialConfiguration uiSourceSeparate riflePlaysAtSource cannonPlaysAtSource poolBounded overflowDropsWithoutSteal gunfireHeadroomBounded tailsFinish pauseFreezesVoice pauseRejectsNewShots muteKeepsSilentTransport disableStopsAndRejects reenableWorks reconfigureReusesPool missingClipsSilent engineMixMeasured")]
        [InlineData("music-v18/results.json", "-music-qa", "twoVoicesOnly tacticalCrossfadesAtEnd combatEnters pauseFreezesPlayback mutePreservesTransport combatReturnsToTactical victoryEnters victorySettlesOnce duplicateOutcomeDoesNotRestart disableStopsVoices reenableResumes reconfigureReusesVoices")]
        [InlineData("enemy-v11/results.json", "-enemy-qa", "logisticsConfigured enemyTeamReadable pauseFreezesAI productionUsesOwnCredits powerOutageHoldsProduction powerRestoresTraining deployedEnemyRig armyCapRespected factoryLossRefundsQueue factoryLossStopsIncomeAndTraining raidsUseAttackMove defendersRemain playerOrdersUntouched alertAssigned alertPlayed outcomeStopsAI")]
        [InlineData("structures-v11/results.json", "-structure-qa", "rifleDamagesEnemyStructure friendlyFireRejected protectedArchiveRejected enemyRepairRejected cannonDamagesFriendlyStructure repairChargedOnce repairHealsOverTime pauseFreezesRepair repairCompletes damageDuringRepairPersists insufficientCreditsRejectRepair destroyedRepairStops lostPowerStopsEconomy selectionClearsOnDestruction constructionDestructionNoRefund constructionJobCleared dynamicFootprintBlocks destroyedFootprintReopens unitsCrossFormerFootprint wreckPoolBounded")]
        [InlineData("grip-v10/results.json", "-grip-qa", "bothFactions")]
        [InlineData("recoil-v9/results.json", "-recoil-qa", "allFourModels noUncommandedKicks allReturnToRest allFreezePaused")]
        [InlineData("locomotion-v8/results.json", "-locomotion-qa", "antialiasingConfigured bothFactionsJog bothFactionsTravel calibratedGait pauseFreezesPose resumePreservesAnimationState musicLoopCrossfades musicPauseFreezesFade reversalFixturesValid infantryTurnBeforeTravel tankTurnBeforeTravel reversalRoutesFinish")]
        [InlineData("armour-v7/results.json", "-armour-qa", "turretAssigned hullStaysStill turretTracksSide sideTargetDamaged turretReturnsForward rearTargetDamaged pauseFreezesTurret muzzleTracksTurret slopeFixtureValid parkedHullFitsSlope slopeSettlementBounded parkedSlopeHoldsPosition pauseFreezesHull")]
        [InlineData("effects-v6/results.json", "-effects-qa", "realDeathCreatesWreck deathNotDuplicated infantryHasNoVehicleBlast wreckRetainsOriginalRig pauseFreezesEffects pauseStopsAudio effectAndWreckCaps voiceAndLightCaps visualStressPreservesUnit transientsExpire wrecksExpire")]
        [InlineData("ground-marks-v30/results.json", "-sovereign-qa -ground-marks-review", "rendererReady ordersAccepted bootsRegistered treadsRegistered noMarksWhileStopped cachedProjectionReused")]
        [InlineData("campaign-0/results.json", "-campaign-qa -mission 0", "sceneMatches briefingPauses deployResumes structureIntegrityReady opponentConfigured routeComplete routeTraversed objectiveBlocksPrematureVictory objectiveWins progressionMonotonic fixturePlacementsValid")]
        [InlineData("campaign-1/results.json", "-campaign-qa -mission 1", "sceneMatches briefingPauses deployResumes structureIntegrityReady protectedArchiveSafe opponentConfigured routeComplete routeTraversed objectiveBlocksPrematureVictory contestedBlocksProgress objectiveWins fixturePlacementsValid")]
        [InlineData("campaign-2/results.json", "-campaign-qa -mission 2", "sceneMatches briefingPauses deployResumes routeComplete routeTraversed objectiveBlocksPrematureVictory contestedBlocksProgress objectiveWins fixturePlacementsValid")]
        [InlineData("landmarks-v27-0/results.json", "-campaign-qa -mission 0 -landmark-review", "twelveAuthoredLandmarks twoDistinctSources collidersPresent lodLevelsBounded navExcludesCentres placementRejectsScenery unitTraversesDetour settingsRestored frameBudget")]
        [InlineData("surface-v13/results.json", "-campaign-qa -mission 2 -surface-review", "boundedTextureMemory heightPreserved settingsRestored steadyFrameBudget")]
        [InlineData("shoreline-v14/results.json", "-campaign-qa -mission 2 -shoreline-review", "fineSettingApplied heightPreserved cameraRestored settingsRestored frameBudget highResolution terrainDimensions")]
        [InlineData("water-v15/results.json", "-campaign-qa -mission 2 -water-review", "noWaterCollider edgeTransparent deepOpaque geometryMatchesDepth stateRestored frameBudget")]
        public void QaSwitchRunsToItsReport(string report, string switches, string fields) => True(Game.RunQa(report, switches.Split(' ')), fields);

        /// <summary>
        /// The landmark review is started here in-process, as a coroutine on the session, rather
        /// than through RunQa, and it runs twice on the same deployed game: once running and once
        /// paused.
        /// </summary>
        [Fact]
        public void LandmarkReviewReportsAMaterialWithoutItsBaseMapAndFinishesWhilePaused()
        {
            var game = new Game().Deploy(); Game.Quiet();
            // This is the same report the landmarks-v27-0 row reads, in a QA folder beside the
            // project's data path.
            string path = Path.Combine(Application.dataPath, "..", "QA", "landmarks-v27-0", "results.json");
            // Clearing _BaseMap on the first landmark's shared material happens once, before both
            // passes, so native4kMaterials must come out false in each report.
            var landmark = Object.FindObjectsByType<EnvironmentLandmark>(FindObjectsSortMode.None)[0];
            landmark.GetComponentInChildren<MeshRenderer>().sharedMaterial.SetTexture("_BaseMap", null);
            foreach (bool paused in new[] { false, true })
            {
                // Deleting any earlier report lets the wait loop treat the file's appearance as
                // the review finishing; a report left from the first pass or an earlier run would
                // otherwise end the loop at once and be read in place of the new one.
                if (File.Exists(path)) File.Delete(path);
                // Pause is applied only on the second pass and is not undone afterwards; the
                // review must still write its report while the session is paused.
                if (paused) game.Session.Pause();
                game.Session.StartCoroutine(EnvironmentReviewV27.Run());
                // The loop steps at most 60 × 60 = 3600 times and stops as soon as the file
                // exists; if it never appears, ReadAllText throws and the test fails there.
                for (int i = 0; i < 60 * 60 && !File.Exists(path); i++) game.Step();
                var report = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
                Assert.False(report.GetProperty("native4kMaterials").GetBoolean());
                // unitTraversesDetour must be true on the running pass and false on the paused
                // one, so that check depends on game time advancing while the rest of the review
                // still finishes.
                Assert.Equal(!paused, report.GetProperty("unitTraversesDetour").GetBoolean());
            }
        }
    }
}
