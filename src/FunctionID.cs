namespace Ixvera.IFace.Telemetryalerteri
{
    /// <summary>
    /// The function ids a request carries after the stub id and module id.
    /// </summary>
    public enum FunctionID
    {
        TELEMETRYALERTERI__CONNECT = 0,
        TELEMETRYALERTERI__REMOVE_REF = 1,
        TELEMETRYALERTERI_GET_SETTINGS_SERVER = 2,
        SETTINGS__REMOVE_REF = 3,
        SETTINGS_GET_SETTING = 4,
        SETTINGS_SET_SETTING = 5,
        SETTINGS_GET_POSSIBLE_VALUES = 6
    }
}
