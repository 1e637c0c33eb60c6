// Example for CNCNetLib: CncExample localIP controllerIP [folder] prints the controller's status, position and a folder list.
using System;
using CNCNetLib;

namespace CncExample
{
    class Program
    {
        static int Main(string[] args)
        {
            CNCInfoClass cnc = new CNCInfoClass();
            cnc.SetConnectInfo(args[0], args[1], 3000);
            int ret = cnc.Connect();
            // Only the connect result decides the exit code: a non-zero value is printed and the
            // program returns 1, while failures of the later reads are just printed and the run
            // still ends with 0.
            if (ret != 0)
            {
                Console.WriteLine("Connect: " + ret);
                return 1;
            }
            string mainProg, curProg, progPath;
            int curSeq, mdiCur, mode, status;
            bool isAlarm, isWorking;
            byte restartAct;
            ret = cnc.READ_status(0, out mainProg, out curProg, out progPath, out curSeq, out mdiCur, out mode, out status, out isAlarm, out isWorking, out restartAct);
            Console.WriteLine("READ_status: " + ret + " main " + mainProg + " mode " + mode + " status " + status + " alarm " + isAlarm + " working " + isWorking);
            string[] axes;
            double[] mach, abs, rel, res, offset;
            ret = cnc.READ_POSITION(0, 0, out axes, out mach, out abs, out rel, out res, out offset);
            Console.WriteLine("READ_POSITION: " + ret);
            // The null test keeps the loop from running when no axis names came back; each axis
            // prints its mach and abs values taken at the same index.
            for (int i = 0; axes != null && i < axes.Length; i++)
            {
                Console.WriteLine("  " + axes[i] + " mach " + mach[i] + " abs " + abs[i]);
            }
            string[,] files;
            // Lists the folder given as the third argument, or C:\ when only two arguments were
            // passed.
            ret = cnc.READ_dir_list(args.Length > 2 ? args[2] : "C:\\", out files);
            Console.WriteLine("READ_dir_list: " + ret);
            for (int i = 0; files != null && i < files.GetLength(0); i++)
            {
                // Prints the first four columns of each row, joined by two spaces.
                Console.WriteLine("  " + string.Join("  ", new string[] { files[i, 0], files[i, 1], files[i, 2], files[i, 3] }));
            }
            cnc.Disconnect();
            return 0;
        }
    }
}
