/*
 * Exposes one InterfaceBroker, through which the marshallers and the connector build proxies and
 * stubs.
 */
namespace Ixvera.IFace.Telemetryalerteri
{
    public class InterfaceBrokers : IInterfaceBrokers
    {
        public InterfaceBrokers()
        {
            this.Telemetryalerteri = new InterfaceBroker();
        }

        public InterfaceBroker Telemetryalerteri { get; }
    }
}
