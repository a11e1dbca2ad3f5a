/*
 * Declares lease ownership states and the step and status codes of a hard-disk format; the status
 * enum's default value is RUNNING.
 */
namespace Britetec.SystemData;

public enum LeaseState
{
    Free,
    Owner,
    Occupied
}

public enum Format_Step
{
    HD_STEP_FORMAT_FS = 0,
    HD_STEP_CLEAR_SPAN_HEADER = 2
}

public enum Format_Status
{
    HD_FORMAT_STATUS_FAILED = 0xFF,
    HD_FORMAT_STATUS_RUNNING = 0x00,
    HD_FORMAT_STATUS_FINISHED = 0x02
}
