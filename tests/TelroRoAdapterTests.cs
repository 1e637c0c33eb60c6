// TelroRo's network adapter job (tab 1) through FormMain on Xvfb; the WMI stand-in keeps its record in a temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CNCNetLib;
using CNCNetwork.Properties;
using TelroRo;
using Xunit;

public class TelroRoAdapterTests : TelroRoFormTest
{
    [Fact]
    public void StaticIPIsKeptForALaterStartThenDHCPShowsTheHostsSettings()
    {
        string xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        string data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wmi" + Guid.NewGuid().ToString("N"))).FullName;
        // The stand-in's record lives under LocalApplicationData, $XDG_DATA_HOME on Mono; the
        // settings, loaded first, keep their place.
        _ = Settings.Default.FontSize;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        FormMain form = Start();
        try
        {
            Get<ComboBox>(form, "cmb_LocalIP").Text = "192.0.2.77";
            Get<TextBox>(form, "textBoxMask").Text = "255.255.0.0";
            Get<TextBox>(form, "textBoxGateway").Text = "192.0.2.254";
            Get<CheckBox>(form, "checkBoxDHCP").Checked = false;
            Call(form, "buttonBackupIP_Click", null, EventArgs.Empty);
            form.Close();

            form = Start();
            NET_ADAPTORS adaptor = Get<List<NET_ADAPTORS>>(form, "m_listNetAdaptors")[0];
            Assert.Equal(new[] { "192.0.2.77", "255.255.0.0", "192.0.2.254" }, new[] { adaptor.strIP, adaptor.strMask, adaptor.strGateway });
            Assert.False(adaptor.bDHCPEnabled);

            // The fields still hold the static settings; DHCP gives the adapter this host's again.
            Get<ComboBox>(form, "cmb_LocalIP").Text = "192.0.2.77";
            Get<TextBox>(form, "textBoxMask").Text = "255.255.0.0";
            Get<CheckBox>(form, "checkBoxDHCP").Checked = true;
            Call(form, "buttonBackupIP_Click", null, EventArgs.Empty);
            Assert.Contains(Get<ComboBox>(form, "cmb_LocalIP").Text, new CNCNetClass().GetCurrentIPAddress());
            Assert.NotEqual("255.255.0.0", Get<TextBox>(form, "textBoxMask").Text);
            Assert.True(Get<CheckBox>(form, "checkBoxDHCP").Checked);
        }
        finally
        {
            form.Close();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
            Directory.Delete(data, true);
        }
    }
}
