using Britetec.RcpPlus;

namespace Britetec.SystemData
{
    /// <summary>
    /// Progress of a LUN format (CMD_NotifyFormatStatus): iSCSI address, target, LUN, step,
    /// status and percent.
    /// </summary>
    public class FormatStatus
    {
        public string IP { get; }
        public string TargetID { get; }
        public string LunID { get; }
        public Format_Step Step { get; }
        public Format_Status Status { get; }
        public int Progress { get; }

        public FormatStatus(object state, RcpHeader hdr, RcpInputStream payload)
        {
            IP = payload.readWString();
            TargetID = payload.readInt().ToString();
            LunID = payload.readInt().ToString();
            Step = (Format_Step)payload.readOctet();
            Status = (Format_Status)payload.readOctet();
            Progress = payload.readOctet();
        }
    }

    /// <summary>
    /// State of a backup job (CMD_NotifyBackupStatus); its listeners read nothing from it yet.
    /// </summary>
    public class BackupStatus
    {
        public BackupStatus(RcpHeader hdr, RcpInputStream payload)
        {
        }
    }
}
