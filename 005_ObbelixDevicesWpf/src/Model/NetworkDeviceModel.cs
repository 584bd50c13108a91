/*
 * Runs device work on tasks owned by each device's connection. Devices are split into groups by
 * their Connection value, and each group becomes one task created by the first member's
 * connection; the devices in a group are handled one after another. Each device is switched to a
 * working state before its action runs through DriverProcessing, and back to idle afterwards. The
 * instance overloads and the parameter-task override all lead into the static IEnumerable
 * overload, and IdentifyDevices uses it to gather identification results from many devices into
 * one dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Connections.Model;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Helpers.Model;
using System.Threading.Tasks;
using Obbelix.Helpers;
using Log = Obbelix.Helpers.Model.Log;

namespace Obbelix.Devices.Wpf.Model
{
    /// <summary>
    /// Базовый класс устройств, работающих локально или по проводной сети
    /// </summary>
    public abstract class NetworkDeviceModel : BaseDeviceModel
    {
        protected NetworkDeviceModel(PropertyDeviceInfoStorage storage) : base(storage)
        {

        }

        /// <summary>
        /// !!! Необходимо для сериализации
        /// </summary>
        public virtual IConnectionProvider Connection { get; set; }

        /// <summary>
        /// Sealed so every parameter task of a wired device takes the connection path; all taskInfo
        /// entries are executed inside one action for this device.
        /// </summary>
        protected sealed override Task CreateParamTask(ITaskJobBase taskJob, params ParamTaskInfo[] taskInfo)
        {
            return CreateConnectionTask(() =>
            {
                ExecuteParamTask(taskInfo.ToList());
            }, taskJob);
        }

        public Task CreateConnectionTask(Action action, ITaskJobBase taskJob = null)
        {
            // The device argument is ignored because the only device passed is this instance.
            return CreateConnectionTask(device =>
            {
                action();
            }, new[] { this }, taskJob);
        }

        public static Task CreateConnectionTask<T>(Action<T> action, ITaskJobBase taskJob = null, params T[] devices) where T : NetworkDeviceModel
        {
            return CreateConnectionTask(action, devices, taskJob);
        }

        public static Task CreateConnectionTask<T>(Action<T> action, IEnumerable<T> devices, ITaskJobBase taskJob = null) where T : NetworkDeviceModel
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // Devices that share a Connection land in one group, so their work runs in sequence
            // inside one task, while different connections get separate tasks.
            var groups = DataHelper.Split(devices.ToArray(), a => a.Connection);
            var tasks = new List<Task>();

            foreach (var group in groups)
            {
                var task = group.First().Connection.CreateTask(() =>
                {
                    foreach (var device in group)
                    {
                        device.DoWorkingState();

                        try
                        {
                            device.DriverProcessing(() => action(device));
                        }
                        catch (TaskJobInterruptException)
                        {
                            // An interruption ends the whole group. The finally block still
                            // returns the current device to idle, but the remaining devices of the
                            // group are skipped.
                            return;
                        }
                        finally
                        {
                            device.DoIdleStateSafe();
                        }
                    }
                }, taskJob);

                // CreateTask may return null, and such groups are left out; with no tasks at all,
                // Task.WhenAll returns an already completed task.
                if (task != null)
                    tasks.Add(task);
            }

            return Task.WhenAll(tasks.ToArray());
        }

        public static Task<IDictionary<NetworkDeviceModel, PropertyDeviceInfoStorage>> IdentifyDevices(
            ITaskJobBase taskJob = null, Action progress = null, params NetworkDeviceModel[] devices)
        {
            if (progress == null)
                progress = () => { };

            var result = new Dictionary<NetworkDeviceModel, PropertyDeviceInfoStorage>();

            var task = CreateConnectionTask((NetworkDeviceModel device) =>
            {
                var storage = IdentifyDeviceInfoHelper.IdentifyDevice(device);

                if (storage != null)
                {
                    // Locked because groups on different connections run as separate tasks and may
                    // add at the same time. A device listed twice would make Add throw. Progress
                    // runs once per device even when identification returns null.
                    lock (result)
                        result.Add(device, storage);
                }

                progress();
            }, devices, taskJob);

            // ContinueWith runs whether the task succeeded, faulted or was cancelled. Callers
            // therefore receive the entries collected so far, and the exceptions from the group
            // tasks are not passed on.
            return task.ContinueWith(t => result as IDictionary<NetworkDeviceModel, PropertyDeviceInfoStorage>);
        }
    }
}
