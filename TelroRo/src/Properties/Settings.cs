// User settings of the program (saved per user by the runtime's LocalFileSettingsProvider).
using System;
using System.Configuration;

namespace CNCNetwork.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        // Mono writes a setting still at its default as an empty value; each loaded value is
        // assigned again first, so a save keeps the settings a dialog did not change.
        public override void Save()
        {
            foreach (SettingsPropertyValue value in PropertyValues)
                value.PropertyValue = value.PropertyValue;
            base.Save();
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int m_nCurLanSel
        {
            get { return (int)this["m_nCurLanSel"]; }
            set { this["m_nCurLanSel"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Tahoma")]
        public string FontName
        {
            get { return (string)this["FontName"]; }
            set { this["FontName"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("9")]
        public int FontSize
        {
            get { return (int)this["FontSize"]; }
            set { this["FontSize"] = value; }
        }

        // Port the DNC share server listens on.
        [UserScopedSetting, DefaultSettingValue("6001")]
        public int SharePort
        {
            get { return (int)this["SharePort"]; }
            set { this["SharePort"] = value; }
        }

        // Local folder the controllers see as "N:\"; empty means the user's personal folder.
        [UserScopedSetting, DefaultSettingValue("")]
        public string SharedRoot
        {
            get { return (string)this["SharedRoot"] == "" ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : (string)this["SharedRoot"]; }
            set { this["SharedRoot"] = value; }
        }

        // Port of the controller's command service.
        [UserScopedSetting, DefaultSettingValue("6000")]
        public int CNCPort
        {
            get { return (int)this["CNCPort"]; }
            set { this["CNCPort"] = value; }
        }
    }
}
