namespace Ixvera.IFace.Telemetryalerteri
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A settings server, sent by reference.
    /// </summary>
    public interface ISettings
    {
        List<SettingItem> GetSetting(List<String> keys);

        void SetSetting(List<SettingItem> items);

        PossibleValues GetPossibleValues(String key);
    }
}
