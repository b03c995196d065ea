/*
 * Checks a planned mission before it is used and returns a list of MissionCheckerResult entries,
 * one for each failed rule, tagged with the waypoint index. CheckMission flattens the mission with
 * GeneratePlainMission and checks the order of takeoff and landing. It then walks each pair of
 * consecutive navigation waypoints and runs the distance, loiter-radius, terrain-clearance,
 * geofence, return-altitude and climb-angle checks on them. Mission-wide results come last.
 * Terrain checks sample SRTM heights and treat waypoint altitudes as relative to HomePosition.
 * HomePosition, ReturnActionSet and ReturnAltitude live on one shared instance, and the latest
 * GetInstance call sets them.
 */
using torsaFen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using torsaFen.MissionStorage;

namespace MissionCheckerPlugin
{
    public sealed class MissionCheckerLogic
    {
        /// <summary>
        /// One finding. WaypointID is an index into the flattened mission, or 0 for mission-wide
        /// findings. LandStartID is set only for MISSION_FAIL_WP_LOW_RTH and keeps its default of 0
        /// otherwise.
        /// </summary>
        public struct MissionCheckerResult
        {
            private int _WaypointID;
            public int WaypointID
            {
                get { return _WaypointID; }
                set { _WaypointID = value; }
            }
            public MissionCheckerStatus status;
            private int _LandStartID;
            public int LandStartID
            {
                get { return _LandStartID; }
                set { _LandStartID = value; }
            }
        }

        public enum MissionCheckerStatus
        {
            MISSION_OK = 0,
            MISSION_FAIL_NO_TAKEOFF = 1,
            MISSION_FAIL_NO_LAND = 2,
            MISSION_FAIL_NOT_ENOUGH_WAYPOINTS = 3,
            MISSION_FAIL_GROUND_CROSSING = 4,
            MISSION_FAIL_LOITER_GROUND_CROSSING = 5,
            MISSION_FAIL_LOITER_RADIUS = 6,
            MISSION_FAIL_TOTAL_DISTANCE = 7,
            MISSION_FAIL_WP_DISTANCE = 8,
            MISSION_FAIL_TAKEOFF_DISTANCE = 9,
            MISSION_FAIL_LAND_DISTANCE = 10,
            MISSION_FAIL_NO_DO_LAND = 11,
            MISSION_FAIL_WP_LOW_RTH = 12,
            MISSION_FAIL_STALL = 13,
            MISSION_FAIL_GF_BREACH = 14,
            MISSION_FAIL_GF_BREACH_VECTOR = 15,
        }

        private Utilities.Locationwp HomePosition;
        private bool ReturnActionSet;
        private float ReturnAltitude;

        /// <summary>
        /// Minimum clearance above terrain for points whose distance from home is under
        /// MISSION_BVLOS_MIN_DISTANCE; getMinimalAltitude picks this value or the BVLOS value.
        /// </summary>
        const int MISSION_MIN_ALTITUDE = 34;
        const int MISSION_BVLOS_MIN_ALTITUDE = 59;
        const int MISSION_BVLOS_MIN_DISTANCE = 1000;

        const float ALT_CLIMB_MAX = 5; // m/s
        const float ALT_DESCENT_MAX = 3;
        const int ALT_ANGLE_MAX = 17; // degrees
        const int ALT_ANGLE_MIN = -10; // degrees

        /// <summary>
        /// Upper bound on the sum of floored leg lengths that CheckMission adds up over navigation
        /// legs.
        /// </summary>
        public const int MISSION_MAX_DISTANCE = 60000;
        public const int TAKEOFF_MIN_DISTANCE = 50;
        public const int LOITER_MIN_RADIUS = 100;

        static MissionCheckerLogic missionChecker;

        /// <summary>
        /// Keeps a single instance and overwrites its three settings on every call. CheckMission
        /// therefore runs with the values from the most recent GetInstance call, so call it first
        /// with the current home and return settings.
        /// </summary>
        public static MissionCheckerLogic GetInstance(Utilities.Locationwp HomePosition, bool ReturnActionSet, float ReturnAltitude)
        {
            if (missionChecker == null)
            {
                missionChecker = new MissionCheckerLogic();
            }
            missionChecker.HomePosition = HomePosition;
            missionChecker.ReturnActionSet = ReturnActionSet;
            missionChecker.ReturnAltitude = ReturnAltitude;
            return missionChecker;
        }

        /// <summary>
        /// The flattened mission is indexed as a whole, and result WaypointIDs use those indices,
        /// including non-navigation entries. If the mission has fewer than 3 entries, the method
        /// returns only NOT_ENOUGH_WAYPOINTS. Otherwise the list always ends with a MISSION_OK
        /// entry, so a list holding just that entry means no rule failed.
        /// </summary>
        public List<MissionCheckerResult> CheckMission(Mission plannedMission, bool isPositionFixed = false)
        {
            const int errorLimit = 9999;
            List<MissionCheckerResult> results = new List<MissionCheckerResult>();
            List<Utilities.Locationwp> mission = plannedMission.GeneratePlainMission();

            if (mission.Count < 3)
            {
                results.Add(new MissionCheckerResult() { WaypointID = 0, status = MissionCheckerStatus.MISSION_FAIL_NOT_ENOUGH_WAYPOINTS });
                return results;
            }

            // Only the first navigation command is inspected; it must be VTOL_TAKEOFF or
            // NO_TAKEOFF is reported.
            foreach (Utilities.Locationwp wp in mission)
            {
                if (Common.isNavigationCommand(wp))
                {
                    if (wp.id != (int)MAVLink.MAV_CMD.VTOL_TAKEOFF)
                    {
                        results.Add(new MissionCheckerResult() { WaypointID = 0, status = MissionCheckerStatus.MISSION_FAIL_NO_TAKEOFF });
                    }
                    break;
                }
            }

            // Tests mission[0], the first entry whatever its command, and only when the caller
            // says the position is fixed.
            if (isPositionFixed && CheckTakeoffDistanceMin(mission[0]) != MissionCheckerStatus.MISSION_OK)
            {
                results.Add(new MissionCheckerResult() { WaypointID = 0, status = MissionCheckerStatus.MISSION_FAIL_TAKEOFF_DISTANCE });
            }

            bool hasDoLand = mission.Exists(wp => wp.id == (int)MAVLink.MAV_CMD.DO_LAND_START);
            // These land-start entries are consumed in order: doLandIndex picks the next land
            // start still ahead of the current leg.
            List<Utilities.Locationwp> doLandWps = mission.FindAll(wp => wp.id == (int)MAVLink.MAV_CMD.DO_LAND_START);
            int doLandIndex = 0;
            bool hasLand = mission.Exists(wp => wp.id == (int)MAVLink.MAV_CMD.VTOL_LAND);

            int index = 0;

            int PlannedMissionDistance = 0;

            foreach (Utilities.Locationwp wp in mission)
            {
                // Stops adding leg findings once more than 9999 results exist; the mission-wide
                // checks after the loop still run.
                if (results.Count() > errorLimit)
                {
                    break;
                }

                if (index > 0)
                {
                    Utilities.Locationwp wp2 = wp;
                    Utilities.Locationwp wp1 = mission[index - 1];

                    // A land start is never a leg end. It advances doLandIndex, so later legs
                    // check their return path against the next land start, or against home once
                    // none are left.
                    if (wp2.id == (int)MAVLink.MAV_CMD.DO_LAND_START)
                    {
                        doLandIndex++;
                        index++;
                        continue;
                    }

                    // Legs involving a non-navigation entry are skipped entirely, including the
                    // distance total.
                    if (!Common.isNavigationCommand(wp2) || !Common.isNavigationCommand(wp1))
                    {
                        index++;
                        continue;
                    }

                    if (wp2.id == (int)MAVLink.MAV_CMD.LAND || wp2.id == (int)MAVLink.MAV_CMD.VTOL_LAND)
                    {
                        // Only VTOL_LAND gets the minimum approach distance check; a plain LAND
                        // leg has no distance check at all, and other legs get the maximum
                        // distance check instead.
                        if (wp2.id != (int)MAVLink.MAV_CMD.LAND)
                        {
                            if (CheckWaypointDistanceMin(wp1, wp2, (float)MissionChecker.MissionCheckerLimits["wp_min_distance"]) != MissionCheckerStatus.MISSION_OK)
                            {
                                results.Add(new MissionCheckerResult() { WaypointID = index, status = MissionCheckerStatus.MISSION_FAIL_LAND_DISTANCE });

                            }
                        }
                    }
                    else
                    {
                        if (CheckWaypointDistanceMax(wp1, wp2, (float)MissionChecker.MissionCheckerLimits["wp_max_distance"]) != MissionCheckerStatus.MISSION_OK)
                        {
                            results.Add(new MissionCheckerResult() { WaypointID = index, status = MissionCheckerStatus.MISSION_FAIL_WP_DISTANCE });
                        }
                    }

                    MissionCheckerStatus CheckRadiusStatus = CheckLoiterRadius(wp2);
                    if (CheckRadiusStatus != MissionCheckerStatus.MISSION_OK)
                    {
                        results.Add(new MissionCheckerResult() { WaypointID = index, status = CheckRadiusStatus });
                    }

                    // Distance from home to the leg end picks the clearance: below 1000 the
                    // minimum is 34, otherwise 59. For example, a leg ending 1200 from home needs
                    // 59.
                    int uavDistance = (int)Math.Round(getDistance(HomePosition, wp2));
                    MissionCheckerStatus CheckCrossingStatus = CheckGroundCrossing(wp1, wp2, uavDistance);
                    if (CheckCrossingStatus != MissionCheckerStatus.MISSION_OK)
                    {
                        results.Add(new MissionCheckerResult() { WaypointID = index, status = CheckCrossingStatus });
                    }

                    try
                    {
                        // Any exception while reading or testing the geofences is swallowed, and
                        // the leg then gets no geofence finding.
                        MissionCheckerStatus CheckGeofenceCrossing = CheckPointInGeofence(plannedMission.GetGeoFences(), wp1, wp2);
                        if (CheckGeofenceCrossing == MissionCheckerStatus.MISSION_FAIL_GF_BREACH)
                        {
                            results.Add(new MissionCheckerResult() { WaypointID = index, status = MissionCheckerStatus.MISSION_FAIL_GF_BREACH });
                        }
                        else if (CheckGeofenceCrossing == MissionCheckerStatus.MISSION_FAIL_GF_BREACH_VECTOR)
                        {
                            results.Add(new MissionCheckerResult() { WaypointID = index, status = MissionCheckerStatus.MISSION_FAIL_GF_BREACH_VECTOR });
                        }
                    }
                    catch (Exception) { }

                    // The return path for this leg goes from wp1 to the entry right after the
                    // current land start, or to the land start itself when it is the last entry.
                    // uavDistance 0 fixes the clearance at 34. LandStartID records that entry's
                    // index.
                    if (doLandWps.Count > 0 && doLandIndex < doLandWps.Count)
                    {
                        Utilities.Locationwp doLandWp = doLandWps[doLandIndex];
                        int landIndex = mission.IndexOf(doLandWps[doLandIndex]);
                        if (landIndex + 1 < mission.Count)
                        {
                            doLandWp = mission[landIndex + 1];
                        }
                        if (CheckGroundCrossing(wp1, doLandWp, 0) != MissionCheckerStatus.MISSION_OK
                                            && wp1.id != (int)MAVLink.MAV_CMD.LAND && wp1.id != (int)MAVLink.MAV_CMD.VTOL_LAND
                                            && wp1.id != (int)MAVLink.MAV_CMD.TAKEOFF && wp1.id != (int)MAVLink.MAV_CMD.VTOL_TAKEOFF)
                        {
                            results.Add(new MissionCheckerResult() { WaypointID = index, LandStartID = landIndex + 1, status = MissionCheckerStatus.MISSION_FAIL_WP_LOW_RTH });
                        }
                    }
                    else
                    {
                        // Past the last land start, the return runs level from wp1 to home. wp1 is
                        // raised to ReturnAltitude when it is below it; CheckGroundCrossing adds
                        // home altitude. Legs ending at a takeoff or landing are exempt.
                        float height_alt = (wp1.alt < ReturnAltitude) ? ReturnAltitude : wp1.alt;
                        Utilities.Locationwp modifiedWaypoint = new Utilities.Locationwp() { lat = wp1.lat, lng = wp1.lng, alt = height_alt };
                        if (CheckGroundCrossing(modifiedWaypoint, new Utilities.Locationwp() { lat = HomePosition.lat, lng = HomePosition.lng, alt = height_alt }, 0) != MissionCheckerStatus.MISSION_OK
                                            && wp2.id != (int)MAVLink.MAV_CMD.LAND && wp2.id != (int)MAVLink.MAV_CMD.VTOL_LAND
                                            && wp2.id != (int)MAVLink.MAV_CMD.TAKEOFF && wp2.id != (int)MAVLink.MAV_CMD.VTOL_TAKEOFF)
                        {
                            results.Add(new MissionCheckerResult() { WaypointID = index, LandStartID = -1, status = MissionCheckerStatus.MISSION_FAIL_WP_LOW_RTH });
                        }
                    }

                    if (CheckStall(wp1, wp2) != MissionCheckerStatus.MISSION_OK)
                    {
                        results.Add(new MissionCheckerResult() { WaypointID = index, status = MissionCheckerStatus.MISSION_FAIL_STALL });
                    }

                    // Each leg is floored before summing. For example, legs of 99.9 and 100.9 add
                    // 99 + 100 = 199.
                    PlannedMissionDistance += (int)Math.Floor(getDistance(wp1, wp2));
                }
                index++;
            }

            // Mission distance
            if (PlannedMissionDistance > MISSION_MAX_DISTANCE)
            {
                results.Add(new MissionCheckerResult() { WaypointID = 0, status = MissionCheckerStatus.MISSION_FAIL_TOTAL_DISTANCE });
            }

            // A missing land start counts only when a return action is configured.
            if (!hasDoLand && ReturnActionSet)
            {
                results.Add(new MissionCheckerResult() { WaypointID = 0, status = MissionCheckerStatus.MISSION_FAIL_NO_DO_LAND });
            }

            if (!hasLand)
            {
                results.Add(new MissionCheckerResult() { WaypointID = 0, status = MissionCheckerStatus.MISSION_FAIL_NO_LAND });
            }

            results.Add(new MissionCheckerResult() { WaypointID = 0, status = MissionCheckerStatus.MISSION_OK });

            return results;
        }

        /// <summary>
        /// Uses reflection on each fence's runtime type. If the type has a
        /// CheckGeofenceViolationVector method, the whole A→B segment is tested and a hit reports
        /// BREACH_VECTOR. Otherwise only pointA is tested and a hit reports BREACH. The first fence
        /// that reports a violation decides the result, and an empty list passes.
        /// </summary>
        static MissionCheckerStatus CheckPointInGeofence(List<GeoFence> geofences, Utilities.Locationwp pointA, Utilities.Locationwp pointB)
        {
            if (geofences.Count == 0) return MissionCheckerStatus.MISSION_OK;

            foreach (GeoFence gf in geofences)
            {
                Type geofenceType = gf.GetType();
                bool isGeoVectorCrossing = false;

                if (geofenceType.GetMethod("CheckGeofenceViolationVector") != null)
                {
                    isGeoVectorCrossing = gf.CheckGeofenceViolationVector(pointA.toLatLonAlt(), pointB.toLatLonAlt());
                }
                else
                {
                    isGeoVectorCrossing = gf.CheckGeofenceViolation(pointA.toLatLonAlt());
                }
                if (isGeoVectorCrossing)
                {
                    return geofenceType.GetMethod("CheckGeofenceViolationVector") != null ? MissionCheckerStatus.MISSION_FAIL_GF_BREACH_VECTOR : MissionCheckerStatus.MISSION_FAIL_GF_BREACH;
                }
            }

            return MissionCheckerStatus.MISSION_OK;
        }

        /// <summary>
        /// Skipped for VTOL land followed by VTOL takeoff, for any loiter-to-altitude end, and for
        /// legs ending in a landing. Other legs fail when the climb angle is at least 17° or at
        /// most -10°, or when the vertical speed at an assumed 15 per second ground speed is above
        /// 5 or below -3.
        /// </summary>
        MissionCheckerStatus CheckStall(Utilities.Locationwp wp1, Utilities.Locationwp wp2)
        {
            if (wp1.id == (int)MAVLink.MAV_CMD.VTOL_LAND && wp2.id == (int)MAVLink.MAV_CMD.VTOL_TAKEOFF)
            {
                return MissionCheckerStatus.MISSION_OK;
            }

            if (wp1.id == (int)MAVLink.MAV_CMD.LOITER_TO_ALT || wp2.id == (int)MAVLink.MAV_CMD.LOITER_TO_ALT)
            {
                return MissionCheckerStatus.MISSION_OK;
            }

            if (wp2.id == (int)MAVLink.MAV_CMD.VTOL_LAND || wp2.id == (int)MAVLink.MAV_CMD.LAND)
            {
                return MissionCheckerStatus.MISSION_OK;
            }

            // Clamped to at least 1 so stacked waypoints do not divide by zero.
            float deltaHorizontalDistance = Math.Max(getDistance(wp1, wp2), 1);
            float deltaHeight = 0;

            // Altitudes in the same frame compare directly. With mixed frames, the
            // relative-altitude one is raised by home altitude so both sit on the same base.
            if (wp2.frame == wp1.frame)
            {
                deltaHeight = wp2.alt - wp1.alt;
            }
            else
            {
                if (wp1.frame == (int)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT)
                {
                    wp1.alt += HomePosition.alt;
                }

                if (wp2.frame == (int)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT)
                {
                    wp2.alt += HomePosition.alt;
                }

                deltaHeight = wp2.alt - wp1.alt;
            }

            // Example: 40 up over 100 gives atan(0.4) = 21.8°, which fails the angle limit, and 40
            // / (100 / 15) = 6, which fails the climb speed limit. 20 up over 200 gives 5.7° and
            // 1.5, which passes. 20 down over 100 gives -11.3°, which fails.
            float PlaneClimbAngle = (float)(Math.Atan(deltaHeight / deltaHorizontalDistance) * (180 / Math.PI)); // Required climb angle to achieve
            float CruisingSpeed = 15; // We don't have the value so using a basic value
            float PlaneClimbSpeed = (deltaHeight / (deltaHorizontalDistance / CruisingSpeed)); // Required climb speed to achieve

            // Only check for climb rate and climb angle; the negate of it will use descend
            if (PlaneClimbAngle >= ALT_ANGLE_MAX || PlaneClimbAngle <= ALT_ANGLE_MIN || PlaneClimbSpeed > ALT_CLIMB_MAX || PlaneClimbSpeed < -ALT_DESCENT_MAX)
            {
                return MissionCheckerStatus.MISSION_FAIL_STALL;
            }

            return MissionCheckerStatus.MISSION_OK;
        }

        /// <summary>
        /// Samples 36 points on the loiter circle, at bearings 0 to 350 in steps of 10, and
        /// compares the loiter altitude plus home altitude with SRTM terrain at each point. It
        /// fails at the first point where the clearance is under the required minimum.
        /// </summary>
        MissionCheckerStatus CheckGroundCrossingLoiter(Utilities.PointLatLngAlt targetPosition, int radius, int uavDistance)
        {
            float targetPositionHeight = (float)(targetPosition.Alt + HomePosition.alt);
            for (int i = 0; i < 360; i += 10)
            {
                Utilities.PointLatLngAlt position = targetPosition.newpos(i, radius);
                float positionHeight = (float)Utilities.srtm.getAltitude(position.Lat, position.Lng, 16).alt;
                int minimalAltitude = getMinimalAltitude(uavDistance);
                if (targetPositionHeight - positionHeight < minimalAltitude)
                {
                    return MissionCheckerStatus.MISSION_FAIL_LOITER_GROUND_CROSSING;
                }
            }

            return MissionCheckerStatus.MISSION_OK;
        }

        /// <summary>
        /// Turns, time and unlimited loiters keep the radius in p3, while loiter-to-altitude keeps
        /// it in p2. The value is floored and its sign ignored. For example, 99.9 floors to 99 and
        /// fails, while -99.5 floors to -100 and passes.
        /// </summary>
        static MissionCheckerStatus CheckLoiterRadius(Utilities.Locationwp wp)
        {
            if (wp.id == (int)MAVLink.MAV_CMD.LOITER_TURNS || wp.id == (int)MAVLink.MAV_CMD.LOITER_TIME ||  wp.id == (int)MAVLink.MAV_CMD.LOITER_UNLIM)
            {
                if (Math.Abs((int)Math.Floor(wp.p3)) < LOITER_MIN_RADIUS)
                {
                    return MissionCheckerStatus.MISSION_FAIL_LOITER_RADIUS;
                }
            }
            if (wp.id == (int)MAVLink.MAV_CMD.LOITER_TO_ALT)
            {
                if (Math.Abs((int)Math.Floor(wp.p2)) < LOITER_MIN_RADIUS)
                {
                    return MissionCheckerStatus.MISSION_FAIL_LOITER_RADIUS;
                }
            }

            return MissionCheckerStatus.MISSION_OK;
        }

        /// <summary>
        /// Legs ending in a landing pass at once. A loiter end first has its circle checked, and
        /// the straight leg is still checked if the circle passes. The comparison `&gt; 0` catches
        /// any non-OK status, because MISSION_OK is 0.
        /// </summary>
        MissionCheckerStatus CheckGroundCrossing(Utilities.Locationwp wp1, Utilities.Locationwp wp2, int uavDistance)
        {
            if (wp2.id == (int)MAVLink.MAV_CMD.VTOL_LAND || wp2.id == (int)MAVLink.MAV_CMD.LAND)
            {
                return MissionCheckerStatus.MISSION_OK;
            }

            if (wp2.id == (int)MAVLink.MAV_CMD.LOITER_TURNS || wp2.id == (int)MAVLink.MAV_CMD.LOITER_TIME || wp2.id == (int)MAVLink.MAV_CMD.LOITER_UNLIM)
            {
                int radius = (int)Math.Floor(wp2.p3);
                if (CheckGroundCrossingLoiter(new Utilities.PointLatLngAlt(wp2), radius, uavDistance) > 0)
                {
                    return MissionCheckerStatus.MISSION_FAIL_LOITER_GROUND_CROSSING;
                }
            }

            if (wp2.id == (int)MAVLink.MAV_CMD.LOITER_TO_ALT)
            {
                int radius = (int)Math.Floor(wp2.p2);
                if (CheckGroundCrossingLoiter(new Utilities.PointLatLngAlt(wp2.lat, wp2.lng, wp2.alt), radius, uavDistance) > 0)
                {
                    return MissionCheckerStatus.MISSION_FAIL_LOITER_GROUND_CROSSING;
                }
            }

            Utilities.PointLatLngAlt Position1 = new Utilities.PointLatLngAlt(wp1);
            Utilities.PointLatLngAlt Position2 = new Utilities.PointLatLngAlt(wp2);

            // Samples every 50 along the leg, starting at wp1 and stopping before wp2. For
            // example, a 230 leg gives 4 intervals sampled at 0, 57.5, 115 and 172.5. A leg under
            // 50 gives 0 intervals, is not sampled and passes.
            int Intervals = (int)(Position1.GetDistance(Position2) / 50);

            float latStep, lonStep, heightStep;
            latStep = (float)(Position2.Lat - Position1.Lat) / Intervals;
            lonStep = (float)(Position2.Lng - Position1.Lng) / Intervals;
            heightStep = (float)(Position2.Alt - Position1.Alt) / Intervals;

            int minimalAltitude = getMinimalAltitude(uavDistance);

            for (int i = 0; i < Intervals; i++)
            {
                float groundHeight = (float)Utilities.srtm.getAltitude(Position1.Lat + (i * latStep), Position1.Lng + (i * lonStep), 16).alt;
                // The interpolated altitude is treated as relative to home, so home altitude is
                // added before subtracting terrain height.
                if ((Position1.Alt + (i * heightStep)) + HomePosition.alt - groundHeight < minimalAltitude)
                {
                    return MissionCheckerStatus.MISSION_FAIL_GROUND_CROSSING;
                }
            }

            return MissionCheckerStatus.MISSION_OK;
        }

        static MissionCheckerStatus CheckWaypointDistanceMin(Utilities.Locationwp wp1, Utilities.Locationwp wp2, float minDistance)
        {
            if (getDistance(wp1, wp2) < minDistance)
            {
                return MissionCheckerStatus.MISSION_FAIL_WP_DISTANCE;
            }
            return MissionCheckerStatus.MISSION_OK;
        }

        static MissionCheckerStatus CheckWaypointDistanceMax(Utilities.Locationwp wp1, Utilities.Locationwp wp2, float maxDistance)
        {
            if (getDistance(wp1, wp2) > maxDistance)
            {
                return MissionCheckerStatus.MISSION_FAIL_WP_DISTANCE;
            }
            return MissionCheckerStatus.MISSION_OK;
        }

        MissionCheckerStatus CheckTakeoffDistanceMin(Utilities.Locationwp wp)
        {
            if (wp.id == (int)MAVLink.MAV_CMD.TAKEOFF)
            {
                return MissionCheckerStatus.MISSION_OK;
            }

            // The distance is rounded before comparing, so 49.6 counts as 50 and passes. A plain
            // TAKEOFF entry skips the check.
            if ((int)Math.Round(getDistance(wp, HomePosition)) < TAKEOFF_MIN_DISTANCE)
            {
                return MissionCheckerStatus.MISSION_FAIL_TAKEOFF_DISTANCE;
            }

            return MissionCheckerStatus.MISSION_OK;
        }

        static float getDistance(Utilities.Locationwp wp1, Utilities.Locationwp wp2)
        {
            Utilities.PointLatLngAlt Position1 = new Utilities.PointLatLngAlt(wp1);
            Utilities.PointLatLngAlt Position2 = new Utilities.PointLatLngAlt(wp2);
            return (float)Position1.GetDistance(Position2);
        }

        int getMinimalAltitude(int uavDistance)
        {
            // The boundary itself counts as far: exactly 1000 already requires 59.
            return (uavDistance < MISSION_BVLOS_MIN_DISTANCE) ? MISSION_MIN_ALTITUDE : MISSION_BVLOS_MIN_ALTITUDE;
        }
    }
}
