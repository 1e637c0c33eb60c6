// TelroRo program compression (btnEncryption's job): a G-code file becomes a zlib <name>.DCF beside it.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using CompressGCode;
using TelroRo;
using Xunit;

public class TelroRoCompressTests : TelroRoFormTest
{
    [Fact]
    public void GCodeFileBecomesDcfThatInflatesBack()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        FormMain form = Start();
        try
        {
            // The file is chosen in the open dialog; the message names the result by the file name
            // up to its first dot (the folder has a dot too).
            string src = Path.Combine(dir, "part.A.NC");
            File.WriteAllText(src, "O1000\r\nG00 X0 Y0\r\nG01 X10. F100\r\nM30\r\n");
            string[] shown = { null };
            OnDialogs(f => f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = src, Message(shown));
            Call(form, "btnEncryption_Click", null, EventArgs.Empty);
            Assert.Equal("part.DCF " + CLangGlobal.m_dictLanguage["101"], shown[0]);
            byte[] dcf = File.ReadAllBytes(Path.Combine(dir, "part.DCF"));
            Assert.Equal(new byte[] { 0x78, 0x9C }, new byte[] { dcf[0], dcf[1] });
            MemoryStream plain = new MemoryStream();
            using (DeflateStream ds = new DeflateStream(new MemoryStream(dcf, 2, dcf.Length - 6), CompressionMode.Decompress))
                ds.CopyTo(plain);
            Assert.Equal(File.ReadAllBytes(src), plain.ToArray());
            uint a = 1, b = 0;
            foreach (byte c in plain.ToArray())
            {
                a = (a + c) % 65521;
                b = (b + a) % 65521;
            }
            Assert.Equal((b << 16) | a, (uint)(dcf[dcf.Length - 4] << 24 | dcf[dcf.Length - 3] << 16 | dcf[dcf.Length - 2] << 8 | dcf[dcf.Length - 1]));
            Assert.Equal(-1, new CompressGCodeClass().CompressFileToCPRS(Path.Combine(dir, "missing.NC")));
        }
        finally
        {
            form.Close();
            Directory.Delete(dir, true);
        }
    }
}
