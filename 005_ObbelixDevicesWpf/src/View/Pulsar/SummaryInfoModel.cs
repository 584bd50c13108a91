/*
 * Models a device's "summary information" console: its details, reading panels, documents and
 * actions, all bindable from WPF. Version and VersionStringFormat together produce the computed
 * VersionString, and UploadAddressCommand drives the computed IsAddressUploadable. Each setter
 * raises the computed property's notification only when Set reports a real change. The nested
 * types describe the items in the three collections. Documents open from the application's base
 * folder through the shell, and actions wrap a plain delegate in a RelayCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar
{
	/// <summary>
	/// Модель консоли «Общая информация» устройства: реквизиты, панели показаний, документы и действия.
	/// </summary>
	public sealed class SummaryInfoModel : BaseViewModel
	{
		private string name;
		private uint address;
		private uint password;
		private VersionInfo version;
		private string friendlyComplexName;
		private Func<VersionInfo, string> versionStringFormat;
		private string iconName;
		private ICommand uploadAddressCommand;

		/// <summary>Название устройства.</summary>
		public string Name
		{
			get => name;
			set => Set(ref name, value);
		}

		/// <summary>Сетевой адрес.</summary>
		public uint Address
		{
			get => address;
			set => Set(ref address, value);
		}

		/// <summary>Пароль.</summary>
		public uint Password
		{
			get => password;
			set => Set(ref password, value);
		}

		/// <summary>Версия ПО.</summary>
		public VersionInfo Version
		{
			get => version;
			set
			{
				// VersionString has no setter of its own, so its change has to be announced here,
				// and only when the version actually differs.
				if (Set(ref version, value))
				{
					DoPropertyChanged(nameof(VersionString));
				}
			}
		}

		/// <summary>Идентификатор устройства.</summary>
		public string FriendlyComplexName
		{
			get => friendlyComplexName;
			set => Set(ref friendlyComplexName, value);
		}

		/// <summary>Представление версии ПО (по умолчанию — сама версия).</summary>
		public Func<VersionInfo, string> VersionStringFormat
		{
			get => versionStringFormat;
			set
			{
				if (Set(ref versionStringFormat, value))
				{
					DoPropertyChanged(nameof(VersionString));
				}
			}
		}

		/// <summary>Отображаемая версия ПО.</summary>
		public string VersionString => Version == null ? null : VersionStringFormat != null ? VersionStringFormat(Version) : Version.ToString();

		/// <summary>Имя изображения устройства.</summary>
		public string IconName
		{
			get => iconName;
			set => Set(ref iconName, value);
		}

		/// <summary>
		/// Запись адреса в устройство; <see langword="null"/>, если адрес меняется только в модели.
		/// </summary>
		public ICommand UploadAddressCommand
		{
			get => uploadAddressCommand;
			set
			{
				// The Boolean is derived from the command, so the view also needs a notification
				// for it whenever the command is swapped, for example from null to a command.
				if (Set(ref uploadAddressCommand, value))
				{
					DoPropertyChanged(nameof(IsAddressUploadable));
				}
			}
		}

		public bool IsAddressUploadable => UploadAddressCommand != null;

		/// <summary>Панели показаний.</summary>
		public ObservableCollection<DashboardModel> Dashboards { get; } = new ObservableCollection<DashboardModel>();

		/// <summary>Документы.</summary>
		public ObservableCollection<DocumentInfo> Documents { get; } = new ObservableCollection<DocumentInfo>();

		/// <summary>Действия.</summary>
		public ObservableCollection<ActionInfo> Actions { get; } = new ObservableCollection<ActionInfo>();

		/// <summary>
		/// Панель показаний: заголовок, строки «название — значение», обновление и действия.
		/// </summary>
		public class DashboardModel : BaseViewModel
		{
			private string name;
			/// <summary>
			/// Panels start visible, so a new panel appears until it is explicitly hidden.
			/// </summary>
			private bool isVisible = true;
			private ICommand refreshCommand;

			public string Name
			{
				get => name;
				set => Set(ref name, value);
			}

			public bool IsVisible
			{
				get => isVisible;
				set => Set(ref isVisible, value);
			}

			/// <summary>Обновление показаний панели (может отсутствовать).</summary>
			public ICommand RefreshCommand
			{
				get => refreshCommand;
				set => Set(ref refreshCommand, value);
			}

			public ObservableCollection<DashboardItem> Items { get; } = new ObservableCollection<DashboardItem>();

			public ObservableCollection<DashboardCommand> Actions { get; } = new ObservableCollection<DashboardCommand>();

			/// <summary>
			/// Добавляет строку и возвращает её.
			/// </summary>
			public DashboardItem Add(string header, object content = null)
			{
				// Returning the item lets the caller keep a reference and update Content later
				// without searching Items.
				var item = new DashboardItem { Header = header, Content = content };
				Items.Add(item);
				return item;
			}
		}

		/// <summary>
		/// Строка панели показаний.
		/// </summary>
		public sealed class DashboardItem : BaseViewModel
		{
			private string header;
			private object content;

			public string Header
			{
				get => header;
				set => Set(ref header, value);
			}

			public object Content
			{
				get => content;
				set => Set(ref content, value, nameof(Content), false);
			}
		}

		/// <summary>
		/// Действие панели показаний.
		/// </summary>
		public sealed class DashboardCommand
		{
			/// <summary>
			/// An immutable pairing of a label, a command and an optional description. It has no
			/// change notification, so a change means replacing the instance in the collection.
			/// </summary>
			public DashboardCommand(string name, ICommand command, string description = null)
			{
				Name = name;
				Command = command;
				Description = description;
			}

			public string Name { get; }

			public ICommand Command { get; }

			public string Description { get; }
		}

		/// <summary>
		/// Документ на устройство, открывается из папки программы.
		/// </summary>
		public sealed class DocumentInfo
		{
			public DocumentInfo(string name, string fileName)
			{
				Name = name;
				FileName = fileName;
				// Each document gets its own command bound to this instance's Open.
				OpenCommand = new RelayCommand(Open);
			}

			public string Name { get; }

			public string FileName { get; }

			public ICommand OpenCommand { get; }

			private void Open()
			{
				// The file name is resolved against the application's base folder. Per
				// Path.Combine, a rooted FileName replaces that folder entirely.
				string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
				// A missing file shows a message to the user instead of letting Process.Start
				// throw.
				if (!File.Exists(path))
				{
					AppHelper.ShowMessage($"Документ «{FileName}» не найден", true);
					return;
				}

				// UseShellExecute makes the system open the file with the application associated
				// with its type, rather than trying to run it as an executable.
				Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
			}
		}

		/// <summary>
		/// Действие над устройством.
		/// </summary>
		public sealed class ActionInfo
		{
			public ActionInfo(string name, Action action)
			{
				Name = name;
				// The delegate runs with no parameter, and whatever RelayCommand does about
				// CanExecute decides availability.
				Command = new RelayCommand(action);
			}

			public string Name { get; }

			public ICommand Command { get; }
		}
	}
}
