// File-transfer calls of CNCInfoClass against the controller stand-in's disk: list, download/upload, rename, delete, folders, quotas, code preview; the local program split.
using System;
using System.IO;
using System.Linq;
using CNCNetLib;
using Xunit;

public class CncFileTransferTests
{
    [Fact]
    public void DownloadUploadRoundTripAndList()
    {
        using (CncTestHost host = new CncTestHost())
        {
            // The controller's drive D: is the folder D under Root; the requests below name files
            // in lower case and still reach O1.NC and O2.NC.
            string nc = Path.Combine(host.Root, "D", "NC");
            Directory.CreateDirectory(Path.Combine(nc, "SUB"));
            // 7000 bytes of a repeating pattern (i*7 wrapping at 256) need more than one data
            // packet, so the upload reaches the packet with id 2 that the log check looks for.
            byte[] bytes = Enumerable.Range(0, 7000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(nc, "O1.NC"), bytes);
            // The local copy lies in the host's temp folder beside Root, so it never shows in the
            // controller's listing and is removed on Dispose.
            string local = Path.Combine(host.Root, "..", "local.nc");
            CNCInfoClass cnc = host.Connect();
            uint percent = 0;

            Assert.Equal(0, cnc.DOWNLOAD_file("D:\\NC\\o1.nc", local, ref percent));
            Assert.Equal(100u, percent);
            Assert.Equal(0, cnc.UPLOAD_file(local, "D:\\NC\\o2.nc", ref percent));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(nc, "O2.NC")));
            // The upload's first packet, id 0 with total 0, carries only the header payload the
            // log shows as hex; the file bytes follow in later packets whose total is the file
            // size, 7000.
            Assert.Contains("STOR total=0 id=0 data=443A5C4E435C4F322E4E432C37303030 ", host.Log);
            Assert.Contains("STOR total=7000 id=2 ", host.Log);

            // The listing shows seconds rounded down to an even number, so the 11 seconds set here
            // appear as 10 below.
            File.SetLastWriteTime(Path.Combine(nc, "O2.NC"), new DateTime(2024, 5, 6, 7, 8, 11));
            string[,] list;
            Assert.Equal(0, cnc.READ_dir_list("D:\\NC\\", out list));
            // Three rows: O1.NC, the uploaded O2.NC and the SUB folder, each row holding name,
            // size, kind and time in columns 0 to 3.
            Assert.Equal(3, list.GetLength(0));
            Assert.Equal(new[] { "O2.NC", "7000", "File", "2024/05/06 07:08:10" }, Enumerable.Range(0, 4).Select(i => list[1, i]));
            Assert.Equal("SUB", list[2, 0]);
            Assert.Equal("Directory", list[2, 2]);
            // The same folder without its trailing backslash is refused with -17.
            Assert.Equal(-17, cnc.READ_dir_list("D:\\NC", out list));
        }
    }

    [Fact]
    public void SmallDownloadRenameDeleteAndFolders()
    {
        using (CncTestHost host = new CncTestHost())
        {
            Directory.CreateDirectory(Path.Combine(host.Root, "D"));
            File.WriteAllText(Path.Combine(host.Root, "D", "A.NC"), "M30");
            CNCInfoClass cnc = host.Connect();
            uint percent = 0;
            // A 3-byte file, far under one packet, also ends with percent at 100.
            Assert.Equal(0, cnc.DOWNLOAD_file("D:\\A.NC", Path.Combine(host.Root, "..", "a.nc"), ref percent));
            Assert.Equal(100u, percent);

            // The rename names the file in lower case and still finds A.NC, the file written
            // above.
            Assert.Equal(0, cnc.RENAME_file("D:\\a.nc", "D:\\b.nc"));
            Assert.Equal("M30", File.ReadAllText(Path.Combine(host.Root, "D", "B.NC")));
            Assert.Equal(0, cnc.DELETE_file("D:\\B.NC"));
            Assert.False(File.Exists(Path.Combine(host.Root, "D", "B.NC")));
            // Deleting a file that is already gone gives -114, while removing a missing folder
            // below gives -15.
            Assert.Equal(-114, cnc.DELETE_file("D:\\B.NC"));

            Assert.Equal(0, cnc.MAKE_directory("D:\\NEW"));
            Assert.True(Directory.Exists(Path.Combine(host.Root, "D", "NEW")));
            // A folder inside the new one is refused with -17 even though its parent now exists.
            Assert.Equal(-17, cnc.MAKE_directory("D:\\NEW\\X"));
            Assert.Equal(0, cnc.REMOVE_directory("D:\\NEW"));
            Assert.False(Directory.Exists(Path.Combine(host.Root, "D", "NEW")));
            Assert.Equal(-15, cnc.REMOVE_directory("D:\\NEW"));
        }
    }

    [Fact]
    public void Quotas()
    {
        using (CncTestHost host = new CncTestHost())
        {
            CNCInfoClass cnc = host.Connect();
            // Free space in KiB, capped at int.MaxValue because the quota comes back as an int;
            // the 100000 KiB margin allows for other writes to the drive between the two readings.
            long free = Math.Min(int.MaxValue, new DriveInfo(host.Root).AvailableFreeSpace / 1024);
            int quota;
            uint inter;
            Assert.Equal(0, cnc.READ_disk_quota('d', out quota));
            Assert.InRange(quota, free - 100000, free + 100000);
            // The lower-case drive letter goes out as the 16-bit little-endian number 3, bytes 03
            // 00.
            Assert.Contains("S_DISKQUOTA total=0 id=0 data=0300 ", host.Log);
            Assert.Equal(0, cnc.READ_inter_disk_quota(out inter));
            Assert.InRange(inter, free - 100000, free + 100000);
            Assert.Equal(-17, cnc.READ_disk_quota('A', out quota));
        }
    }

    [Fact]
    public void SplitFileWritesEachProgramIntoTheFileFolder()
    {
        // SplitFile works on a local file only, so no host is needed; a fresh temp folder keeps
        // the output apart and is deleted in finally.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        try
        {
            string src = Path.Combine(dir, "prog.nc");
            // Each program, from its O-number line through its M99 or M30 line, becomes a file
            // named by that number (O10, O20) in the folder _prog.nc, an underscore plus the
            // source file's name, inside the target folder.
            File.WriteAllText(src, "O10\nG00 X1\nM99\nO20\nG01 X2\nM30\n");
            ushort count;
            Assert.Equal(0, new CNCInfoClass().SplitFile(src, dir, out count));
            Assert.Equal(2, count);
            Assert.Equal("O10\nG00 X1\nM99\n", File.ReadAllText(Path.Combine(dir, "_prog.nc", "O10")));
            Assert.Equal("O20\nG01 X2\nM30\n", File.ReadAllText(Path.Combine(dir, "_prog.nc", "O20")));

            // A header line may carry a comment after the program number.
            File.WriteAllText(src, "O100 (PART)\nG00 X1\nM30\n");
            Assert.Equal(0, new CNCInfoClass().SplitFile(src, dir, out count));
            Assert.Equal(1, count);
            // The output file is named by the program number alone, while its first line keeps the
            // comment.
            Assert.Equal("O100 (PART)\nG00 X1\nM30\n", File.ReadAllText(Path.Combine(dir, "_prog.nc", "O100")));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void PreviewCodeDecompressesChunkedReply()
    {
        // A 6-byte header with the line count 2 at offset 4, then one 260-byte record per line: a
        // 4-byte line number, then the text in the 256 bytes after it, so record 0 starts at 6
        // (text at 10) and record 1 at 266 (text at 270).
        byte[] plain = new byte[6 + 2 * 260];
        BitConverter.GetBytes((ushort)2).CopyTo(plain, 4);
        BitConverter.GetBytes(10u).CopyTo(plain, 6);
        System.Text.Encoding.ASCII.GetBytes("G01 X1").CopyTo(plain, 10);
        BitConverter.GetBytes(11u).CopyTo(plain, 266);
        System.Text.Encoding.ASCII.GetBytes("M30").CopyTo(plain, 270);
        byte[] z;
        new CommonClass().CompressData(plain, out z);
        string hex = BitConverter.ToString(z).Replace("-", "");
        // The compressed reply is cut after 20 hex digits (10 bytes) into two S_PREVIEW_CODE reply
        // lines, so lines and code come back right only if the client joins the pieces before
        // decompressing.
        using (CncTestHost host = new CncTestHost("S_PREVIEW_CODE " + hex.Substring(0, 20) + "\nS_PREVIEW_CODE " + hex.Substring(20)))
        {
            CNCInfoClass cnc = host.Connect();
            uint[] lines;
            string[] code;
            Assert.Equal(0, cnc.READ_preview_code(5, out lines, out code));
            Assert.Equal(new uint[] { 10, 11 }, lines);
            Assert.Equal(new[] { "G01 X1", "M30" }, code);
            // The first argument, 5, goes out as a 16-bit little-endian value, bytes 05 00.
            Assert.Contains("S_PREVIEW_CODE total=0 id=0 data=0500 ", host.Log);
        }
    }
}
