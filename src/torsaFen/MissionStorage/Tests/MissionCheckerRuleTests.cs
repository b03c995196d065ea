using Microsoft.VisualStudio.TestTools.UnitTesting;
using MissionCheckerPlugin;
using static MissionCheckerPlugin.MissionCheckerLogic;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace torsaFen.MissionStorage.Tests
{
    /// <summary>The rules that the reference plans do not reach, checked on plans made for each.</summary>
    [TestClass]
    public class MissionCheckerRuleTests
    {
        static Mission Load(string name)
        {
            Mission mission = new Mission();
            mission.LoadFromFile(@"Assets\" + name + ".plan");
            return mission;
        }

        static string Check(Mission mission, Locationwp home, bool returnActionSet = false, float returnAltitude = 100f, bool positionFixed = false)
        {
            List<MissionCheckerResult> results = MissionCheckerLogic.GetInstance(home, returnActionSet, returnAltitude).CheckMission(mission, positionFixed);
            return string.Join(", ", results.Select(r => r.status + "@" + r.WaypointID + (r.status == MissionCheckerStatus.MISSION_FAIL_WP_LOW_RTH ? ">" + r.LandStartID : "")));
        }

        static string Check(string name, bool returnActionSet = false, float returnAltitude = 100f)
        {
            Mission mission = Load(name);
            return Check(mission, mission.HomePosition, returnActionSet, returnAltitude);
        }

        [TestMethod]
        public void MissionWideRules()
        {
            Assert.AreEqual("MISSION_FAIL_NOT_ENOUGH_WAYPOINTS@0", Check("MissionTooShort"));
            Assert.AreEqual("MISSION_FAIL_NO_TAKEOFF@0, MISSION_FAIL_NO_LAND@0, MISSION_OK@0", Check("MissionNoTakeoffNoLand"));

            // With a fixed position, the takeoff must lie at least 50 m from home.
            Mission mission = Load("MissionShouldPass");
            Locationwp takeoff = mission.GeneratePlainMission()[0];
            Assert.AreEqual("MISSION_FAIL_TAKEOFF_DISTANCE@0, MISSION_OK@0", Check(mission, new Locationwp { lat = takeoff.lat, lng = takeoff.lng, alt = mission.HomePosition.alt }, positionFixed: true));
            Assert.AreEqual("MISSION_OK@0", Check(mission, mission.HomePosition, positionFixed: true));
        }

        [TestMethod]
        public void LegRules()
        {
            // The leg from 1 to 2 crosses the hill; the loiter at 3 has an 80 m radius.
            StringAssert.StartsWith(Check("MissionTerrainCrossing"), "MISSION_FAIL_GROUND_CROSSING@2, MISSION_FAIL_LOITER_RADIUS@3,");
            // The leg from 1 to 2 crosses an exclusion fence that neither end is in, inside an
            // inclusion fence that holds the whole mission.
            Assert.AreEqual("MISSION_FAIL_GF_BREACH_VECTOR@2, MISSION_OK@0", Check("MissionGeofenceLegBreach"));
        }

        [TestMethod]
        public void LowReturnRules()
        {
            // From waypoint 4, north of the hill, the straight return home crosses it.
            Assert.AreEqual("MISSION_FAIL_WP_LOW_RTH@5>-1, MISSION_OK@0", Check("MissionLowReturn"));
            // The return altitude is above home (400 m): 300 m stays below the 910 m ridge on the
            // way home, 600 m clears it, but a return action needs a land start.
            Assert.AreEqual("MISSION_FAIL_WP_LOW_RTH@5>-1, MISSION_FAIL_NO_DO_LAND@0, MISSION_OK@0", Check("MissionLowReturn", true, 300f));
            Assert.AreEqual("MISSION_FAIL_NO_DO_LAND@0, MISSION_OK@0", Check("MissionLowReturn", true, 600f));
            // Before a land start, the return runs to the item after it, here across the hill.
            Assert.AreEqual("MISSION_FAIL_WP_LOW_RTH@2>5, MISSION_OK@0", Check("MissionLowReturnLandStart", true, 300f));
        }
    }
}
