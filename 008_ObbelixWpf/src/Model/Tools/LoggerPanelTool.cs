using System;
using System.Linq;
using System.Collections.Generic;
using Obbelix.Helpers;
using MVB = Obbelix.Helpers.Model.View.BaseViewModel;
using static Obbelix.Wpf.View.LoggerPanelModel;
using Obbelix.Wpf.View;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Helpers.Model;
namespace Obbelix.Wpf.Model.Tools {
	/// <summary>
	/// Интерфейс панели журнала
	/// </summary>
	public sealed class LoggerPanelTool: VisualTool, ILogger {
		#region ActionFactories
		/// <summary>
		/// Источник панели журнала
		/// </summary>
		private readonly ConsoleImpl console;
		/// <summary>
		/// Фабрика действия для очистки журнала 
		/// </summary>
		private readonly IInteractionFactory clearLogActionFactory = new InteractionActionFactory(
			InteractionInfo<IInteractionAction, LoggerPanelTool>.Single,
			new IconicHeader("Очистить журнал", "Helpers.Tool.Logger.Clear"),
			(context) => {
				// для каждого выбранного...
				foreach (var editor in context)
					// очищаем журнал
					((LoggerPanelTool)editor).console.Clear();
			});
		#endregion
		/// <summary>
		/// Счетчики журнала
		/// </summary>
		public sealed class CountersModel : MVB {
			/// <summary>
			/// Количество предупреждений в журнале
			/// </summary>
			private int warnings;
			/// <summary>
			/// Количество ошибок в журнале
			/// </summary>
			private int errors;
			/// <summary>
			/// Internal constructor: only the logger panel creates these counters.
			/// </summary>
			internal CountersModel() { }
			/// <summary>
			/// Количество предупреждений в журнале
			/// </summary>
			public int Warnings {
				get => warnings;
				internal set {
					// Negative values are clamped to 0, so extra decrements cannot push a counter
					// below zero.
					if (value < 0) value = 0;
					// An unchanged value raises no change notification.
					if (warnings == value) return;
					warnings = value;
					DoPropertyChanged(nameof(Warnings));
				}
			}
			/// <summary>
			/// Количество ошибок в журнале
			/// </summary>
			public int Errors {
				get => errors;
				internal set {
					// Negative values are clamped to 0, so extra decrements cannot push a counter
					// below zero.
					if (value < 0) value = 0;
					if (errors == value) return;
					errors = value;
					DoPropertyChanged(nameof(Errors));
				}
			}
		}
		/// <summary>
		/// Создает интерфейс панели журнала
		/// </summary>
		public LoggerPanelTool(): base(new IconicHeader("Журнал программы", "Helpers.Tool.Logger")) {
			// Counters are created before console because the console keeps a reference to this
			// tool.
			Counters = new();
			console = new(this);
		}
		/// <summary>
		/// Счетчики журнала
		/// </summary>
		public LoggerPanelTool.CountersModel Counters { get; private set; }
		/// <summary>
		/// Перечисление фабрик действия
		/// </summary>
		protected override IEnumerable<IInteractionFactory> InteractionFactories {
			get {
				// Yields the console source first and the clear action second. This is the order
				// in which the interactions are enumerated.
				yield return console.SourceFactory;
				yield return clearLogActionFactory;
			}
		}
		/// <summary>
		/// Пишет сообщение в панель журнала
		/// </summary>
		/// <param name="message">сообщение</param>
		/// <param name="level">тип сообщения</param>
		void ILogger.Message(string message, LoggerLevel level) =>
			console.SendMessage(message, level);
		/// <summary>
		/// Представляет отображение в панели журнала
		/// </summary>
		private sealed class ConsoleImpl: InteractionConsoleShowClock {
			/// <summary>
			/// Максимальное количество одновременного отображения элементов
			/// </summary>
			private const int MAX_ITEMS = 100;
			/// <summary>
			/// Интерфейс панели журнала
			/// </summary>
			private readonly LoggerPanelTool tool;
			/// <summary>
			/// Модель отображения журнала
			/// </summary>
			private readonly LoggerPanelModel model;
			/// <summary>
			/// Визуальный компонент представления журнала
			/// </summary>
			private readonly LoggerPanelView loggerPanel;
			/// <summary>
			/// Очередь отображаемых сообщений
			/// </summary>
			private readonly LinkedList<Item> queue;
			/// <summary>
			/// Создает отображение в панели журнала
			/// </summary>
			public ConsoleImpl(LoggerPanelTool tool): 
				base(InteractionFactory.Default((_) => tool.console,
					InteractionInfo<ConsoleImpl, LoggerPanelTool>.Single), tool.Header) {
				this.tool = tool;
				model = new LoggerPanelModel();
				loggerPanel = new LoggerPanelView { DataContext = model };
				queue = new();
			}
			/// <summary>
			/// Часть интерфейса отображения информации в панели журнала
			/// </summary>
			public override object Content => loggerPanel;
			/// <summary>
			/// Применить список элементов
			/// </summary>
			private void CheckQueue() {
				// The same lock as SendMessage, because messages can be queued from any thread
				// while this runs on the timer.
				lock (queue) {
					foreach (var item in queue) {
						// Keeps at most MAX_ITEMS rows displayed by dropping the oldest one first.
						if (model.Items.Count >= MAX_ITEMS) model.Items.RemoveAt(0);
						model.Items.Add(item);
					}
					queue.Clear();
					// Once queued items are shown they count as seen, so both counters go back to
					// zero.
					tool.Counters.Errors = tool.Counters.Warnings = 0;
				}
			}
			/// <summary>
			/// Очищает список элементов
			/// </summary>
			public void Clear() => model.Items.Clear();
			/// <summary>
			/// Пишет сообщение в панель журнала
			/// </summary>
			/// <param name="message">сообщение</param>
			/// <param name="level">тип сообщения</param>
			public void SendMessage(string message, LoggerLevel level) {
				lock (queue) {
					// The pending queue is capped at MAX_ITEMS. The oldest entry is dropped, and
					// its warning or error is taken off the counters.
					if (queue.Count >= MAX_ITEMS) {
						switch (queue.First().Level) {
							case LoggerLevel.Warning: {
								// Counter changes are sent through Caller.Async rather than made
								// here under the lock.
								Caller.Async(() => tool.Counters.Warnings--);
								break;
							}
							case LoggerLevel.Error: {
								Caller.Async(() => tool.Counters.Errors--);
								break;
							}
						}
						queue.RemoveFirst();
					}
					// The sending thread's id and name are stored with each message.
					var thread = System.Threading.Thread.CurrentThread;
					queue.AddLast(new Item(message, level, thread.ManagedThreadId, thread.Name));
				}
				// Counters only grow while the panel is not shown. While it is shown, the next
				// check of the queue resets them.
				if (IsShowm == false) {
					switch (level) {
						case LoggerLevel.Warning:
							Caller.Async(() => tool.Counters.Warnings++);
							break;
						case LoggerLevel.Error:
							Caller.Async(() => tool.Counters.Errors++);
							break;
					}
				}
			}
			/// <summary>
			/// Событие старта таймера
			/// </summary>
			/// <param name="config">функция для конфигурирования таймера: TimeSpan.Zero не использовать таймер</param>
			public override void OnClockStart(Action<TimeSpan> config) {
				// Asks for a 250 ms tick through config, then flushes the queue at once so
				// messages that built up while hidden show right away.
				base.OnClockStart(config);
				// проверять очередь раз в четверть секунды
				config(new TimeSpan(0, 0, 0, 0, 250));
				CheckQueue();
			}
			/// <summary>
			/// Событие таймера
			/// </summary>
			public override void OnClockTick() {
				base.OnClockTick();
				CheckQueue();
			}
		}
	}
}
