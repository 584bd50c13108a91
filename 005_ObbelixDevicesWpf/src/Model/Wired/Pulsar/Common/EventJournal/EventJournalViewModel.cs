/*
 * Reads a Pulsar device's event journal page by page and turns the records into event rows. Read
 * pages through the journal in a connection task and, when a date is chosen, stops once a page
 * reaches that date. It then drops the older records and passes the rest to Match, which pairs
 * start and end codes by the given descriptions and puts the newest rows first. The rows
 * collection is replaced only after reading finishes and is shown through EventsView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal
{
	/// <summary>
	/// Модель журнала событий: читает записи из устройства страницами и сопоставляет их с описаниями событий.
	/// </summary>
	public sealed class EventJournalViewModel : BaseViewModel
	{
		private readonly PulsarDeviceModel model;
		/// <summary>
		/// The global-qualified name is the namespace's description type; inside this class a plain
		/// EventModel means the nested row type.
		/// </summary>
		private readonly IList<global::Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.EventModel> events;
		private readonly ObservableCollection<EventModel> rows = new ObservableCollection<EventModel>();
		private bool isReadToDate;
		private DateTime readToDate = DateTime.Today.AddMonths(-1);

		public EventJournalViewModel(PulsarDeviceModel model, IList<global::Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.EventModel> events)
		{
			this.model = model ?? throw new ArgumentNullException(nameof(model));
			// A null list becomes empty, so every record then shows as an unknown event.
			this.events = events ?? new List<global::Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.EventModel>();
			// The view wraps rows itself, so clearing and refilling rows updates the view.
			EventsView = (ListCollectionView)CollectionViewSource.GetDefaultView(rows);
			ReadCommand = new AsyncCommand(Read);
		}

		/// <summary>События журнала (представление с группировкой).</summary>
		public ListCollectionView EventsView { get; }

		public ICommand ReadCommand { get; }

		/// <summary>Читать только до указанной даты.</summary>
		public bool IsReadToDate
		{
			get => isReadToDate;
			set => Set(ref isReadToDate, value);
		}

		public DateTime ReadToDate
		{
			get => readToDate;
			set => Set(ref readToDate, value);
		}

		private async System.Threading.Tasks.Task Read()
		{
			var records = new List<GenericEventJournalPulsarAdapter.JournalRecord>();
			// Only the date part counts; null means the whole journal is read.
			DateTime? stopDate = IsReadToDate ? ReadToDate.Date : (DateTime?)null;
			var job = new TaskJobVisual(new IconicHeader("Чтение журнала событий", "Device.Basic.Console.Journal"));
			TaskJobRegister.Add(job);
			try
			{
				// If the task throws, the finally block still unregisters the job, but rows keep
				// their previous content.
				await model.CreateConnectionTask(() =>
				{
					var driver = model.CreateDriver();
					Log.Message("Чтение журнала событий устройства «{0}»...", LoggerLevel.Progress, model);
					int offset = 0;
					while (!job.IsCanceled)
					{
						GenericEventJournalPulsarAdapter.JournalRecord[] page = null;
						// Reading stops on a non-null DriverProcessing result or on a null or
						// empty page.
						if (model.DriverProcessing(() => page = model.ReadEventJournalRecords(driver, offset)) != null || page == null || page.Length == 0)
						{
							break;
						}
						records.AddRange(page.Where(r => r != null));
						// The offset moves by the full page, nulls included, so the next page
						// follows this one; e.g. a 10-record page with 2 nulls adds 8 records and
						// moves the offset by 10.
						offset += page.Length;
						job.ProgressBar.Progress = records.Count;
						// Страница дошла до даты, раньше которой читать не нужно
						if (stopDate.HasValue && page.Any(r => r != null && r.DateTime < stopDate.Value))
						{
							break;
						}
					}
					Log.Message("Прочитано записей журнала событий: {0}", LoggerLevel.Success, records.Count);
				}, job);
			}
			finally
			{
				TaskJobRegister.Remove(job);
				AsyncCommandHelper.AsyncFinalize(ReadCommand);
			}

			rows.Clear();
			// A page that crossed the stop date can bring older records, and they are dropped
			// here.
			foreach (EventModel row in Match(records.Where(r => !stopDate.HasValue || r.DateTime >= stopDate.Value)))
			{
				rows.Add(row);
			}
		}

		/// <summary>
		/// Сопоставляет записи с описаниями: парное событие открывается кодом начала и закрывается кодом окончания.
		/// </summary>
		private IEnumerable<EventModel> Match(IEnumerable<GenericEventJournalPulsarAdapter.JournalRecord> records)
		{
			var result = new List<EventModel>();
			var opened = new Dictionary<ushort, EventModel>();
			// Oldest first, so each start code is seen before its end code.
			foreach (var record in records.OrderBy(r => r.DateTime))
			{
				var info = events.FirstOrDefault(e => e.StartCode == record.EventCode || e.EndCode == record.EventCode);
				if (info == null)
				{
					result.Add(new EventModel(CategoryKind.Info, null, $"Неизвестное событие 0x{record.EventCode:X4}", null, null) { StartDateTime = record.DateTime });
					continue;
				}

				if (!info.IsPaired)
				{
					result.Add(new EventModel(info) { StartDateTime = record.DateTime });
				}
				else if (info.StartCode == record.EventCode)
				{
					// A repeated start replaces the open entry; the earlier row stays in the
					// result with no end time.
					var row = new EventModel(info) { StartDateTime = record.DateTime };
					opened[info.StartCode] = row;
					result.Add(row);
				}
				else if (opened.TryGetValue(info.StartCode, out var row))
				{
					// Example: a start at 10:00 and an end at 10:05 give one row spanning both;
					// EndDateTime is set through Set, so a change notification is raised.
					row.EndDateTime = record.DateTime;
					opened.Remove(info.StartCode);
				}
				else
				{
					// Начало события раньше прочитанной части журнала
					result.Add(new EventModel(info) { EndDateTime = record.DateTime });
				}
			}

			// Reversed so the newest event comes first.
			result.Reverse();
			return result;
		}

		/// <summary>
		/// Строка журнала событий.
		/// </summary>
		public sealed class EventModel : BaseViewModel
		{
			private DateTime? endDateTime;

			internal EventModel(global::Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.EventModel info)
				: this(info.Category, info.Group, info.Name, info.Description, info.ShortName)
			{
			}

			internal EventModel(CategoryKind category, string group, string name, string description, string shortName)
			{
				Category = category;
				Group = group;
				Name = name;
				Description = description;
				ShortName = shortName;
			}

			public CategoryKind Category { get; }

			public string Group { get; }

			public string Name { get; }

			public string Description { get; }

			public string ShortName { get; }

			public DateTime? StartDateTime { get; internal set; }

			public DateTime? EndDateTime
			{
				get => endDateTime;
				internal set => Set(ref endDateTime, value);
			}
		}
	}
}
