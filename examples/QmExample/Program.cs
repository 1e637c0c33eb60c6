// Example for QmtoString_library: QmExample file.qm source... prints the translation of each source.
using System;
using QmtoString_library;

namespace QmExample
{
    class Program
    {
        static void Main(string[] args)
        {
            Qm2String.Init(args[0]);
            for (int i = 1; i < args.Length; i++)
            {
                Console.WriteLine(args[i] + ": " + Qm2String.FindTrans(args[i]));
            }
        }
    }
}
