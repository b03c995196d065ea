/*
 * MSTest unit tests for MissionCheckerLogic.CheckMission on saved plan files, without the plugin
 * or a vehicle. Before each test, InitializeTests loads six .plan files from the Assets folder
 * into a dictionary keyed by scenario name. Each test builds the checker from the mission's own
 * home, with return action off, return altitude 100, and no position fix. It then asserts the
 * result count and the first result's status, and for some cases the waypoint ID. Cleanup empties
 * the dictionary after each test.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using MissionCheckerPlugin;
using static MissionCheckerPlugin.MissionCheckerLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace torsaFen.MissionStorage.Tests
{
    [TestClass]
    public class MissionCheckerTests
    {
        /// <summary>
        /// Rebuilt before each test by InitializeTests, so tests don't share loaded missions.
        /// </summary>
        private Dictionary<string, Mission> testMissions;

        [TestInitialize]
        public void InitializeTests()
        {
            testMissions = new Dictionary<string, Mission>();
            testMissions.Add("MissionShouldPass", new Mission());
            // The plan paths are relative, so the Assets files must be found from the test run's
            // working directory.
            testMissions.Last().Value.LoadFromFile(@"Assets\MissionShouldPass.plan");
            testMissions.Add("MissionLoiterGroundCollision", new Mission());
            testMissions.Last().Value.LoadFromFile(@"Assets\MissionLoiterGroundCollision.plan");
            testMissions.Add("MissionLandingApproachFail", new Mission());
            testMissions.Last().Value.LoadFromFile(@"Assets\MissionLandingApproachFail.plan");
            testMissions.Add("MissionLoiterRadiusGroundCollision", new Mission());
            testMissions.Last().Value.LoadFromFile(@"Assets\MissionLoiterRadiusGroundCollision.plan");
            testMissions.Add("MissionSlopeAngle56Fail", new Mission());
            testMissions.Last().Value.LoadFromFile(@"Assets\MissionSlopeAngle56Fail.plan");
            testMissions.Add("MissionWpDistanceFail", new Mission());
            testMissions.Last().Value.LoadFromFile(@"Assets\MissionWpDistanceFail.plan");
        }

        [TestMethod]
        public void CheckMissionTestExpectedPass()
        {

            // TryGetValue leaves the mission null if its key is missing, and the test then fails
            // with an exception rather than an assertion.
            testMissions.TryGetValue("MissionShouldPass", out Mission testMission);
            if(testMission == null)
            {
                throw new Exception("Reference mission not found");
            }
            // Exactly one MISSION_OK result is what PerformMissionCheck treats as a passed check.
            List <MissionCheckerResult> result = MissionCheckerLogic.GetInstance(testMission.HomePosition, false, 100f).CheckMission(testMission, false);
            Assert.IsTrue(result.Count == 1, "Result contains not 1 item.");
            Assert.IsTrue(result[0].status == MissionCheckerStatus.MISSION_OK, "Result status is not OK.");

        }

        [TestMethod]
        public void CheckMissionTestExpectedLoiterGroundCollision()
        {

            testMissions.TryGetValue("MissionLoiterGroundCollision", out Mission testMission);
            if (testMission == null)
            {
                throw new Exception("Reference mission not found");
            }
            List<MissionCheckerResult> result = MissionCheckerLogic.GetInstance(testMission.HomePosition, false, 100f).CheckMission(testMission, false);
            // Only checks that more than one result came back and that the loiter collision comes
            // first; the other results are not checked.
            Assert.IsTrue(result.Count > 1, "Result contains 1 item, test failed.");
            Assert.IsTrue(result[0].status == MissionCheckerStatus.MISSION_FAIL_LOITER_GROUND_CROSSING, "Result status is wrong.");

        }

        [TestMethod]
        public void CheckMissionLandingApproachFail()
        {
            testMissions.TryGetValue("MissionLandingApproachFail", out Mission testMission);
            if (testMission == null)
            {
                throw new Exception("Reference mission not found");
            }
            List<MissionCheckerResult> result = MissionCheckerLogic.GetInstance(testMission.HomePosition, false, 100f).CheckMission(testMission, false);
            // Two results, the first a landing-approach distance error; only the first result's
            // status is asserted.
            Assert.IsTrue(result.Count == 2, "Result contains not 2 items.");
            Assert.IsTrue(result[0].status == MissionCheckerStatus.MISSION_FAIL_LAND_DISTANCE, "Result status is wrong.");

        }

        [TestMethod]
        public void CheckMissionLoiterRadiusGroundCollision()
        {
            testMissions.TryGetValue("MissionLoiterRadiusGroundCollision", out Mission testMission);
            if (testMission == null)
            {
                throw new Exception("Reference mission not found");
            }
            List<MissionCheckerResult> result = MissionCheckerLogic.GetInstance(testMission.HomePosition, false, 100f).CheckMission(testMission, false);
            // Same assertions as the loiter collision case, here with a loiter-radius plan that
            // must also report ground crossing first.
            Assert.IsTrue(result.Count > 1, "Result contains 1 item, test failed.");
            Assert.IsTrue(result[0].status == MissionCheckerStatus.MISSION_FAIL_LOITER_GROUND_CROSSING, "Result status is wrong.");

        }

        [TestMethod]
        public void CheckMissionSlopeAngleTooSteep()
        {
            testMissions.TryGetValue("MissionSlopeAngle56Fail", out Mission testMission);
            if (testMission == null)
            {
                throw new Exception("Reference mission not found");
            }
            List<MissionCheckerResult> result = MissionCheckerLogic.GetInstance(testMission.HomePosition, false, 100f).CheckMission(testMission, false);
            Assert.IsTrue(result.Count == 2, "Result contains not 2 items.");
            // WaypointID 5 marks the segment start; PerformMissionCheck would show it as the slope
            // between waypoints 5 and 6.
            Assert.IsTrue(result[0].WaypointID == 5, "Wrong waypoint id");
            Assert.IsTrue(result[0].status == MissionCheckerStatus.MISSION_FAIL_STALL, "Result status is wrong.");

        }

        [TestMethod]
        public void CheckMissionWaypointDistanceTooBig()
        {
            testMissions.TryGetValue("MissionWpDistanceFail", out Mission testMission);
            if (testMission == null)
            {
                throw new Exception("Reference mission not found");
            }
            List<MissionCheckerResult> result = MissionCheckerLogic.GetInstance(testMission.HomePosition, false, 100f).CheckMission(testMission, false);
            Assert.IsTrue(result.Count == 2, "Result contains not 2 items.");
            // WaypointID 4 is shown to users as the distance between waypoints 4 and 5.
            Assert.IsTrue(result[0].WaypointID == 4, "Wrong waypoint id");
            Assert.IsTrue(result[0].status == MissionCheckerStatus.MISSION_FAIL_WP_DISTANCE, "Result status is wrong.");
        }

        [TestCleanup]
        public void Cleanup()
        {
            // Empties the dictionary so the next InitializeTests starts from scratch.
            testMissions.Clear();
        }
    }
}
