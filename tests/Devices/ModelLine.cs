using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obbelix.Connections;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model;
using Obbelix.Devices.Wpf.Search.Pulsar;
using Obbelix.Helpers.Tasks.Schedulers;
using Obbelix.Stubs.DeviceSimulator;
using Obbelix.Tests.Drivers;
using Xunit;

namespace Obbelix.Tests.Devices
{
    /// <summary>
    /// Simulated devices on 127.0.0.1 and 005's device models over TCP, joined as 001 joins them:
    /// TCP connection, one-job task queue, packet service; a synchronization context stands for the
    /// interface thread.
    /// </summary>
    sealed class ModelLine : IDisposable
    {
        readonly DeviceSimulator simulator;
        readonly TcpClientConnection connection;

        public ModelLine(params SimulatedDevice[] devices)
        {
            simulator = new DeviceSimulator(0, devices);
            simulator.Start();
            connection = new TcpClientConnection { HostName = "127.0.0.1", Port = simulator.Port };
            connection.Stream.ReadTimeout = 300;
            var provider = connection.AppendService<IConnectionTaskService>(new TaskQueue(connection));
            Provider = provider.AppendService<IConnectionPacketService>(ConnectionPacketServiceFactory.Create(provider));
        }

        public IConnectionProvider Provider { get; }

        /// <summary>Searches the line as the tools tree's "Поиск устройств на линии связи" does.</summary>
        public IList<PropertyDeviceInfoStorage> Search()
        {
            IList<PropertyDeviceInfoStorage> storages = null;
            Provider.CreateTask(() => storages = new PulsarIotDeviceSearcher { Connection = Provider }.SearchDevices()).Wait();
            return storages;
        }

        /// <summary>
        /// Identifies the found devices as a device node's identification does: the storage of each
        /// identified device, in the order found (null where identification failed).
        /// </summary>
        public PropertyDeviceInfoStorage[] Identify(IEnumerable<PropertyDeviceInfoStorage> storages)
        {
            var devices = storages.Select(s => Connect(s.CreateDevice())).ToArray();
            var result = NetworkDeviceModel.IdentifyDevices(null, null, devices).Result;
            return devices.Select(d => result.TryGetValue(d, out var storage) ? storage : null).ToArray();
        }

        /// <summary>The device of a storage on this line, as a device node creates it.</summary>
        public NetworkDeviceModel Connect(BaseDeviceModel model)
        {
            var device = (NetworkDeviceModel)model;
            device.Connection = Provider;
            return device;
        }

        public void Dispose()
        {
            connection.Dispose();
            simulator.Dispose();
        }

        /// <summary>The one-job queue of 001's connection model: connects, then runs the job.</summary>
        sealed class TaskQueue : IConnectionTaskService
        {
            readonly IConnectionProvider connection;
            readonly TaskFactory factory = new TaskFactory(CancellationToken.None, TaskCreationOptions.HideScheduler,
                TaskContinuationOptions.None, new LimitedThreadTasksScheduler(1));

            public TaskQueue(IConnectionProvider connection) => this.connection = connection;

            public Task CreateTask(Action action) => factory.StartNew(() =>
            {
                if (!connection.Connected())
                    connection.Connect();
                action();
            });
        }
    }
}
