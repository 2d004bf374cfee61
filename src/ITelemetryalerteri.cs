namespace Ixvera.IFace.Telemetryalerteri
{
    using System;

    /// <summary>
    /// The root service; a server registers an implementation and clients get a proxy of it.
    /// </summary>
    public interface ITelemetryalerteri
    {
        /// <summary>
        /// Returns the settings server with this name.
        /// </summary>
        ISettings GetSettingsServer(String name);
    }
}
