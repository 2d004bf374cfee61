namespace Ixvera.IFace.Telemetryalerteri
{
    using System.Collections.Generic;

    /// <summary>
    /// The values one setting key may take, sent by value.
    /// </summary>
    public class PossibleValues
    {
        public List<string> Values { get; set; } = new List<string>();
    }
}
