// Stand-in for the MAVLink library: the command and frame ids (MAVLink common message set values)
// that the plug-in and the stand-ins use.
public static class MAVLink
{
    public enum MAV_CMD : ushort
    {
        WAYPOINT = 16,
        LOITER_UNLIM = 17,
        LOITER_TURNS = 18,
        LOITER_TIME = 19,
        LAND = 21,
        TAKEOFF = 22,
        LOITER_TO_ALT = 31,
        VTOL_TAKEOFF = 84,
        VTOL_LAND = 85,
        DO_LAND_START = 189,
    }

    public enum MAV_FRAME : byte
    {
        GLOBAL = 0,
        GLOBAL_RELATIVE_ALT = 3,
    }
}
