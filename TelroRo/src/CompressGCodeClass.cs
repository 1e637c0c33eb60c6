// Program compression: a G-code file becomes a zlib-compressed <name>.DCF beside it.
using System;
using System.IO;
using CNCNetLib;

namespace CompressGCode
{
    public class CompressGCodeClass
    {
        /// <summary>
        /// Writes the file as zlib (CommonClass.CompressData) to its folder under its name up to
        /// the first dot + ".DCF". Returns 0, or -1 on an error.
        /// </summary>
        public int CompressFileToCPRS(string strPath)
        {
            try
            {
                byte[] data;
                new CommonClass().CompressData(File.ReadAllBytes(strPath), out data);
                File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(strPath), Path.GetFileName(strPath).Split('.')[0] + ".DCF"), data);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
