// Tests of QmtoString_library: Init with a .qm that lrelease makes from data/qm/Sample.ts, then FindTrans.
using System;
using System.Diagnostics;
using System.IO;
using QmtoString_library;
using Xunit;

/// <summary>
/// Compiles data/qm/Sample.ts into Sample.qm beside the test binaries with lrelease, loads it
/// through Qm2String.Init, then checks FindTrans lookups.
/// </summary>
public class QmtoStringTests
{
    [Fact]
    public void FindTransJoinsRepeatedSourceAndReportsUnknown()
    {
        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "qm");
        string qm = Path.Combine(dir, "Sample.qm");
        ProcessStartInfo lrelease = new ProcessStartInfo("lrelease", "\"" + Path.Combine(dir, "Sample.ts") + "\" -qm \"" + qm + "\"");
        lrelease.UseShellExecute = false;
        // Waits for lrelease to exit so Init reads a finished .qm file.
        Process.Start(lrelease).WaitForExit();

        Qm2String.Init(qm);

        Assert.Equal("开启打开", Qm2String.FindTrans("Open"));
        Assert.Equal("保存", Qm2String.FindTrans("Save"));
        Assert.Equal("保存 <并关闭>", Qm2String.FindTrans("Save & Close"));
        // An unknown source text gives the fixed string "no match translation", not null or an
        // exception.
        Assert.Equal("no match translation", Qm2String.FindTrans("Nope"));
    }
}
