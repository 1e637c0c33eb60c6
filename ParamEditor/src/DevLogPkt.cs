using System;
namespace ParamEditor
{
    public class DevLogPkt
    {
        public UInt16 payloadLen;

        public UInt16 evtSubType;

        public byte evtType;

        public UInt32 year;
        public UInt32 month;
        public UInt32 date;

        public UInt32 hour;
        public UInt32 minute;
        public UInt32 second;

        public byte chksum;

        /// <summary>
        /// Starts null and stays null until a caller assigns it, unlike dataCRC.
        /// </summary>
        public byte[] data;
        /// <summary>
        /// Created with each instance as four zero bytes, so it is never null unless reassigned.
        /// </summary>
        public byte[] dataCRC = new byte[4];

    }
}
