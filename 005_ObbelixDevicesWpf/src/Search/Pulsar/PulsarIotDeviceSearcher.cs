#region Usings

using System.Collections.Generic;
using System.Linq;
using Obbelix.Connections.Model;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

#endregion

namespace Obbelix.Devices.Wpf.Search.Pulsar
{
    public sealed class PulsarIotDeviceSearcher : INetworkDeviceSearcher
    {
        public IConnectionProvider Connection { get; set; }

        /// <summary>
        /// Each found device becomes a storage entry through PulsarUnknownDeviceModel; the adapter
        /// gets this searcher's connection, so Connection must be set before calling. The adapter's
        /// null (a search given up after repeated collisions) is passed on as null.
        /// </summary>
        public IList<PropertyDeviceInfoStorage> SearchDevices() => new PulsarAdapter
        {
            Connection = Connection
        }.SearchDevices()?.Select(PulsarUnknownDeviceModel.CreateStorage).ToArray();
    }
}
