using System;
using System.Windows.Threading;
using Obbelix.Helpers.Model.View;
using Obbelix.Helpers.Model.Interactions;
namespace Obbelix.Wpf.Model.Interactions {
	using MVB = BaseViewModel;
	/// <summary>
	/// Источник отображений, заставляющий выбранный источником таймер вызывать событие OnClockTick
	/// </summary>
	public sealed class InteractionConsoleShowClockSource: MVB {
		/// <summary>
		/// Таймер источника интерактивности
		/// </summary>
		private readonly DispatcherTimer timer;
		/// <summary>
		/// Выбранное отображение
		/// </summary>
		private IInteractionConsole? selectedConsole;
		/// <summary>
		/// Создает источник таймера графического интерфейса пользователя
		/// </summary>
		public InteractionConsoleShowClockSource() {
			timer = new();
			// Ticks go only to the selected console, and only when it implements the clock
			// interface.
			timer.Tick += (s, e) => (selectedConsole as IInteractionConsoleShowClock)?.OnClockTick();
		}
		/// <summary>
		/// Останавливает таймер
		/// </summary>
		private void Stop() {
			if (timer.IsEnabled) timer.Stop();
		}
		/// <summary>
		/// Запускает таймер
		/// </summary>
		private void Start() {
			if (!timer.IsEnabled) timer.Start();
		}
		/// <summary>
		/// Конфигурирует таймер 
		/// </summary>
		/// <param name="interval">интервал таймера: TimeSpan.Zero останавливает таймер</param>
		private void TimerConfig(TimeSpan interval) {
			// An interval of zero means the console wants no timer, so the timer is stopped.
			if (interval == TimeSpan.Zero) {
				Stop();
				return;
			}
			if (timer.Interval == interval) {
				Start();
				return;
			}
			// The timer is stopped before the interval changes and started again afterwards.
			Stop();
			timer.Interval = interval;
			Start();
		}
		/// <summary>
		/// Выбранное отображение
		/// </summary>
		public IInteractionConsole? SelectedConsole {
			get => selectedConsole;
			set {
				// Setting the same console again does nothing, so the old console is not stopped
				// and restarted.
				if (ReferenceEquals(selectedConsole, value)) return;
				// The timer stops and the old console is told before the new one starts, so the
				// old console gets no tick after OnClockStop.
				Stop();
				if (selectedConsole is IInteractionConsoleShowClock clock1) clock1.OnClockStop();
				selectedConsole = value;
				if (selectedConsole is IInteractionConsoleShowClock clock2) clock2.OnClockStart(TimerConfig);
				DoPropertyChanged(nameof(SelectedConsole));
			}
		}
	}
}
