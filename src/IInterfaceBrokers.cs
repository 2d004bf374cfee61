namespace Ixvera.IFace.Telemetryalerteri
{
    /// <summary>
    /// The brokers the marshallers make proxies and stubs through.
    /// </summary>
    public interface IInterfaceBrokers
    {
        InterfaceBroker Telemetryalerteri { get; }
    }
}
