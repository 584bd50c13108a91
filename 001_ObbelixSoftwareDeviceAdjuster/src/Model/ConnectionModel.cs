/*
 * Keeps the state of one device link for the UI: whether it uses a serial port or a TCP client,
 * whether it is connected, and whether a connect or disconnect is in progress. The constructor
 * wraps a ConnectionProviderProxy with a task service and a packet service to form Provider. The
 * task service runs queued work on a single-thread scheduler. A concrete connection object is
 * built only in RebuildConnection, which ConnectInternal calls before each connect, so changes to
 * Kind, port, host or IsSlowLink take effect on the next connect. The phase flags
 * IsSwitchActionActive and IsConnectFailed decide whether SwitchStateCommand can run, and link
 * state changes pass through AppHelper.AsyncCall before they touch bindable properties.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbelix.Connections;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Obbelix.Connections.Wpf.Model;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers.Tasks.Schedulers;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Software.DeviceAdjuster.Model
{
    /// <summary>
    /// Представляет модель соединения.
    /// </summary>
    internal sealed class ConnectionModel : BaseViewModel
    {
        private LinkKind kind;
        private bool isSlowLink;
        private bool isConnected;
        private bool isConnectFailed;
        private bool isAutoConnect = true;
        private bool isSwitchStateEnabled = false;
        private bool isSwitchActionActive = false;
        /// <summary>
        /// Kept for the life of the model. RebuildConnection disposes it and assigns a new Original
        /// instead of replacing the proxy, so Provider, which is layered on it once, keeps pointing
        /// at the current link.
        /// </summary>
        private readonly ConnectionProviderProxy connectionProxy;
        private readonly ConnectionTaskServiceImpl connectionTaskAllocator;
        private ComPortNamesModel comPort;
        private TcpClientParamsModel tcpClient;
        private ICommand switchStateCommand;
        private IConnectionProvider provider;

        /// <summary>
        /// Создаёт предварительно сконфигурированный экземпляр типа
        /// <see cref="ConnectionModel"/>.
        /// </summary>
        public ConnectionModel()
        {
            // Создаёт объект порта связи.
            ComPort = new ComPortNamesModel()
                {
                    EmptyItem = "нет доступных портов",
                    IsAddEmptyItemIfSingle = true,
                };
            // Selecting another port can change IsSelectedItemValid, so command availability is
            // recomputed on every property change of the port model.
            ComPort.PropertyChanged += (s, e) => UpdateSwitchStateEnabled();
            // Создаёт модель TCP-клиента.
            TcpClient = new TcpClientParamsModel();
            TcpClient.PropertyChanged += (s, e) => UpdateSwitchStateEnabled();
            // Создаёт прокси соединения.
            connectionProxy = new ConnectionProviderProxy();
            connectionProxy.StateChanged +=
                () =>
                    {
                        // The state is read on the thread that raises StateChanged, and only the
                        // assignments are marshalled. Resetting the phase flags here ends the busy
                        // phase after a disconnect, because the disconnect branch of the command
                        // does not reset them itself.
                        var state = ConnectionProviderHelper.Connected(connectionProxy);
                        AppHelper.AsyncCall(() =>
                            {
                                IsConnected = state;
                                UpdatePhaseFlags(false);
                            });
                    };
            // Builds the initial connection for the field's default Kind, so the proxy has an
            // Original before services are layered on it. A Kind outside the two handled cases
            // throws here.
            RebuildConnection();
            // Создаём очередь заданий.
            connectionTaskAllocator = new ConnectionTaskServiceImpl(this);

            // Присоединяем к нему сервисы.
            Provider = ConnectionProviderHelper.AppendService<IConnectionTaskService>(connectionProxy, connectionTaskAllocator);
            // The packet service is created from the provider that already carries the task
            // service, and the result replaces Provider, so Provider ends up exposing both
            // services.
            Provider = ConnectionProviderHelper.AppendService<IConnectionPacketService>(Provider, ConnectionPacketServiceFactory.Create(Provider));

            // Команда переключения состояния.
            SwitchStateCommand = new RelayCommand(
                async () =>
                {
                    // Marking the action busy disables the command through
                    // UpdateSwitchStateEnabled, so a second click cannot queue another switch. In
                    // auto-connect mode an empty task is enough, because every task queued through
                    // ConnectionTaskServiceImpl runs its connect step first.
                    UpdatePhaseFlags(true);
                    // Если соединение открыто, закрываем его, иначе делаем попытку открытия.
                    if (IsConnected)
                        await ConnectionProviderHelper.CreateTask(Provider, () => ConnectionProviderHelper.Disconnect(Provider));
                    else if (IsAutoConnect)
                        await ConnectionProviderHelper.CreateTask(Provider, () => { });
                    else
                    {
                        // Manual mode: the result of the connect attempt is captured in failed.
                        // The finally block clears the busy flag and records the failure even if
                        // the task throws.
                        var failed = false;
                        try
                        {
                            await ConnectionProviderHelper.CreateTask(Provider, () => failed = !ConnectInternal());
                        }
                        finally
                        {
                            UpdatePhaseFlags(false, failed);
                        }
                    }
                },
                () => isSwitchStateEnabled);

            // Обновить флаги доступности элементов управления.
            UpdateSwitchStateEnabled();
        }

        /// <summary>
        /// Switches between the busy phase (clear the previous failure, set active) and the idle
        /// phase (record failed, clear active). Example: UpdatePhaseFlags(false, true) after a
        /// failed connect leaves IsConnectFailed true, and the IsSwitchActionActive setter
        /// re-enables the command.
        /// </summary>
        private void UpdatePhaseFlags(bool start, bool failed = false)
        {
            if (start)
            {
                IsConnectFailed = false;
                IsSwitchActionActive = true;
            }
            else
            {
                IsConnectFailed = failed;
                IsSwitchActionActive = false;
            }
        }

        /// <summary>
        /// The command may never run while an action is active. Otherwise a COM port needs a valid
        /// selected port and a TCP client is always allowed. CanExecuteChanged is raised only when
        /// the result differs from the cached isSwitchStateEnabled. Example: Kind is ComPort with
        /// no valid port, so enabled stays false, and nothing is raised if it was already false. An
        /// unhandled Kind throws only when no action is active, since the switch is skipped
        /// otherwise.
        /// </summary>
        private void UpdateSwitchStateEnabled()
        {
            var enabled = false;
            if (!IsSwitchActionActive)
                switch (Kind)
                {
                    case LinkKind.ComPort:
                        enabled = ComPort.IsSelectedItemValid;
                        break;

                    case LinkKind.TcpClient:
                        enabled = true;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            if (isSwitchStateEnabled == enabled)
                return;
            isSwitchStateEnabled = enabled;
            SwitchStateCommand.DoCanExecuteChanged();
        }

        /// <summary>
        /// Disposes the current link, then builds a connection object of the current Kind from the
        /// port or TCP parameters and hands it to the proxy. The read timeout is set afterwards on
        /// the proxy's stream: 30000 with IsSlowLink, otherwise 2500.
        /// </summary>
        private void RebuildConnection()
        {
            // Закрываем основное соединение и уничтожаем связанные с ним объекты.
            connectionProxy.Dispose();

            // Компонуем и открываем новое соединение.
            switch (Kind)
            {
                case LinkKind.ComPort:
                    var serial = new SerialPortConnection();
                    serial.FromStandartText("9600 8N1");
                    // Without a valid selection the port name is not assigned.
                    if (ComPort.IsSelectedItemValid)
                        serial.PortName = ComPort.SelectedItem;
                    connectionProxy.Original = serial;
                    break;

                case LinkKind.TcpClient:
                    var tcp = new TcpClientConnection();
                    tcp.HostName = TcpClient.HostName;
                    tcp.Port = TcpClient.Port;
                    connectionProxy.Original = tcp;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Настраиваем.
            connectionProxy.Stream.ReadTimeout = IsSlowLink ? 30000 : 2500;
        }

        /// <summary>
        /// Returns false when Connect reports failure, and callers turn that into IsConnectFailed.
        /// </summary>
        private bool ConnectInternal()
        {
            RebuildConnection();
            return (ConnectionProviderHelper.Connect(Provider));
        }

        /// <summary>
        /// Выполняет действия отключения.
        /// </summary>
        public Task Unload()
        {
            // Disconnects through the same command the UI uses, but only when connected and the
            // command is currently allowed, then stops the task service. Stop sets the stopping
            // flag, so tasks that are still queued no longer try to auto-connect after the
            // disconnect.
            return (AppHelper.AsyncCall(
                () =>
                {
                    AppHelper.InvokeCall(() =>
                    {
                        // Если соединение открыто, закрываем его.
                        if (IsConnected && SwitchStateCommand.CanExecute(null))
                            SwitchStateCommand.Execute(null);
                    });
                    // Гасим таск-менеджер, который обрабатывает соединения.
                    connectionTaskAllocator.Stop();
                }, false));
        }

        /// <summary>
        /// Возвращает или задаёт способ подключения.
        /// </summary>
        public LinkKind Kind
        {
            get { return (kind); }
            set
            {
                // Changing Kind only updates command availability; the link itself is rebuilt on
                // the next connect.
                if (kind == value)
                    return;
                kind = value;
                UpdateSwitchStateEnabled();
                DoPropertyChanged("Kind");
            }
        }

        /// <summary>
        /// Возвращает или задаёт флаг медленного соединения.
        /// </summary>
        public bool IsSlowLink
        {
            get { return (isSlowLink); }
            set
            {
                if (isSlowLink == value)
                    return;
                // The new value reaches the read timeout only at the next RebuildConnection.
                isSlowLink = value;
                DoPropertyChanged("IsSlowLink");
            }
        }

        /// <summary>
        /// Возвращает модель COM-порта.
        /// </summary>
        public ComPortNamesModel ComPort
        {
            get { return (comPort); }
            private set { comPort = value; }
        }

        /// <summary>
        /// Возвращает объект порта TCP-клиента.
        /// </summary>
        public TcpClientParamsModel TcpClient
        {
            get { return (tcpClient); }
            private set { tcpClient = value; }
        }

        /// <summary>
        /// Возвращает или задаёт флаг подключения.
        /// </summary>
        public bool IsConnected
        {
            get { return (isConnected); }
            private set
            {
                if (isConnected == value)
                    return;
                isConnected = value;
                DoPropertyChanged("IsConnected");
            }
        }

        /// <summary>
        /// Возвращает или задаёт флаг отказа подключения.
        /// </summary>
        public bool IsConnectFailed
        {
            get { return (isConnectFailed); }
            private set
            {
                if (isConnectFailed == value)
                    return;
                isConnectFailed = value;
                DoPropertyChanged("IsConnectFailed");
            }
        }

        /// <summary>
        /// Возвращает или задаёт флаг разрешения автоматического подключения.
        /// </summary>
        public bool IsAutoConnect
        {
            get { return (isAutoConnect); }
            set
            {
                if (isAutoConnect == value)
                    return;
                isAutoConnect = value;
                DoPropertyChanged("IsAutoConnect");
            }
        }

        /// <summary>
        /// Возвращает команду переключения состояния.
        /// </summary>
        public ICommand SwitchStateCommand
        {
            get { return (switchStateCommand); }
            private set { switchStateCommand = value; }
        }

        /// <summary>
        /// Возвращает или задаёт флаг активности действия по управлениею
        /// состоянием соединения.
        /// </summary>
        public bool IsSwitchActionActive
        {
            get { return (isSwitchActionActive); }
            set
            {
                if (isSwitchActionActive == value)
                    return;
                // Availability is updated before the notification, so the command stays disabled
                // for as long as the action is active.
                isSwitchActionActive = value;
                UpdateSwitchStateEnabled();
                DoPropertyChanged("IsSwitchActionActive");
            }
        }

        /// <summary>
        /// Возвращает объект поставляющий соединение.
        /// </summary>
        public IConnectionProvider Provider
        {
            get { return (provider); }
            private set { provider = value; }
        }

        /// <summary>
        /// Представляет сервис, реализующий интерфейс
        /// <see cref="IConnectionTaskService"/>.
        /// </summary>
        private sealed class ConnectionTaskServiceImpl : IConnectionTaskService
        {
            /// <summary>
            /// Set once by Stop and never cleared; queued tasks check it before trying to connect.
            /// </summary>
            private bool stopping = false;
            private readonly ConnectionModel parent;
            private readonly TaskFactory taskFactory;
            private readonly LimitedThreadTasksScheduler taskSheduler;

            /// <summary>
            /// Создаёт предварительно сконфигурированный экземпляр типа
            /// <see cref="ConnectionTaskServiceImpl"/>.
            /// </summary>
            public ConnectionTaskServiceImpl(ConnectionModel parent)
            {
                if (parent == null)
                    throw new ArgumentNullException("parent");
                this.parent = parent;

                // Создаём планировщик с такой политикой, чтобы параллельных
                // активностей было одновременно только одна.
                taskSheduler = new LimitedThreadTasksScheduler(1);
                // HideScheduler makes a queued action see the default scheduler as current. Tasks
                // it starts are therefore not queued behind it on the single-thread scheduler.
                taskFactory = new TaskFactory(System.Threading.CancellationToken.None,
                    TaskCreationOptions.HideScheduler, TaskContinuationOptions.None, taskSheduler);
            }

            /// <summary>
            /// Выполняет остановку.
            /// </summary>
            public void Stop()
            {
                // Repeated calls return at once.
                if (stopping)
                    return;
                stopping = true;
                taskSheduler.WaitIdle();
            }

            /// <summary>
            /// Each task runs the connect step first and then the given action, one task at a time
            /// on the scheduler. Example: with IsAutoConnect true and the link down, CreateTask(()
            /// =&gt; { }) tries to connect. With IsAutoConnect false or the link already up, only
            /// the action runs.
            /// </summary>
            Task IConnectionTaskService.CreateTask(Action action)
            {
                if (action == null)
                    throw new ArgumentNullException("action");
                Action connect = () =>
                {
                    if (stopping || parent.Provider.Connected() || !parent.IsAutoConnect)
                        return;
                    // Обращаться к визуальным свойствам только через Invoke,
                    // т.к. создание этого объекта может быть полностью отвязано
                    // от WPF.
                    bool failed = false;
                    // The phase flags are bindable, so they are updated through
                    // AppHelper.AsyncCall and not directly from the scheduler thread.
                    AppHelper.AsyncCall(() => parent.UpdatePhaseFlags(true));
                    try
                    {
                        failed = !parent.ConnectInternal();
                    }
                    finally
                    {
                        AppHelper.AsyncCall(() => parent.UpdatePhaseFlags(false, failed));
                    }
                };
                return (taskFactory.StartNew(() =>
                {
                    connect();
                    // The action runs whether or not the connect attempt succeeded. An exception
                    // from connect skips the action and faults the returned task.
                    action();
                }));
            }
        }
    }
}
