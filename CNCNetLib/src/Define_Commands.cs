// Request tags of the file-service commands and the permission id they check.
namespace CNCNetLib.CommonCommands
{
    public class Define_Commands
    {
        public const string CLIENT_ACK = "ACK";
        public const string CLIENT_REQ_ERROR = "ERR";
        public const string CLIENT_REQ_READ_MDI_RUNCODE = "R_MDI_RUNCODE";
        // FTP-style verbs, like REMOVE_directory's "RMD".
        public const string CLIENT_REQ_LIST = "LIST";
        public const string CLIENT_REQ_READ = "RETR";
        public const string CLIENT_REQ_WRITE = "STOR";
        public const string CLIENT_REQ_DELETE = "DELE";
        public const string CLIENT_REQ_RENAME = "RNFR";
        public const string CLIENT_REQ_MKD = "MKD";
        public const string CLIENT_REQ_UL_REPLACE_NC_MAIN = "STOR_MAIN";

        public const ushort PERMISSON_TYPE_OP1 = 1;
    }
}
