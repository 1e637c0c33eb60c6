// One account record of Permission_Account_List.
namespace CNCNetLib
{
    internal class CAccount
    {
        public ushort Level;
        public string AccountID;
        public string AccountPWD;
    }
}
