/*
 * Models a Pulsar network device in the WPF layer. It holds the device's network address and
 * password, mirrors both into a summary view model, and offers interaction factories for the
 * summary console, the journals, and the address, password and clock actions. Each device
 * operation builds a fresh driver, bound to the current Address and Connection, through
 * CreatePulsarDriver. It runs that driver inside DriverProcessingPrivileged, which retries once
 * after sending the stored password when the device reports an access problem. ExecuteParamTask
 * takes out the address, channel read, channel write and archive tasks it understands and hands
 * the rest to the base class. Device date and time are kept in storage as two values: the reading
 * and the local time it was taken. The dashboard extrapolates the current device time from that
 * pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.Data;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.Password;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Helpers.Threads;
using Obbelix.Protocols.Adapters.Generic.Pulsar;
using static Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.EventJournalConsole;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar
{
	/// <summary>
	/// Представляет модель устройства производства фирмы «Пульсар».
	/// </summary>
	public abstract partial class PulsarDeviceModel : NetworkDeviceModel
	{
		#region Свойства (общие)

		/// <summary>
		/// Общая группа параметров.
		/// </summary>
		protected static ParamGroupInfo SharedParamGroup
		{
			get
			{
				// Created on first access. SharedSerialNumberData and the static constructor both
				// add children to it, so they share this one instance.
				if (sharedParamGroup is null)
				{
					sharedParamGroup = new ParamGroupInfo(
						"0c718327-99ab-4495-9ba8-abf62bb8c0f3",
						"Общие");
				}
				return sharedParamGroup;
			}
		}

		/// <summary>
		/// Общий параметр «Заводской номер» (в общей группе) семейств, которые читают его сами.
		/// </summary>
		protected static ParamDataInfo SharedSerialNumberData
		{
			get
			{
				// Built once on first access and registered in the shared group at that moment, so
				// the group gains this parameter only when some model family asks for it.
				if (sharedSerialNumberData is null)
				{
					sharedSerialNumberData = new ParamDataInfo(
						"3133224b-4561-48f3-a8ea-2f1f3188e160",
						"Заводской номер",
						InfoValueGroup.Default,
						UnsignedValueFormat.Rank8,
						ValueUnit.Empty,
						new ParamVisualInfo(1.2));
					SharedParamGroup.AddChilds(sharedSerialNumberData);
				}
				return sharedSerialNumberData;
			}
		}

		#endregion

		#region Статические свойства

		/// <summary>
		/// Поле для хранения информации о сетевом адресе.
		/// </summary>
		protected static readonly UintPropertyDeviceInfo AddressProperty = new UintPropertyDeviceInfo("4d5d4f5e-5a7c-4938-b2eb-3d53f441a695", 1);

		/// <summary>
		/// Поле для хранения информации о пароле.
		/// </summary>
		protected static readonly UintPropertyDeviceInfo PasswordProperty = new UintPropertyDeviceInfo("3a258beb-6d09-4836-8779-9d9a3f4ebf5b", 0);

		/// <summary>
		/// Поле для хранения информации о текущей дате и времени.
		/// </summary>
		protected static readonly NullableDateTimePropertyDeviceInfo DateTimeProperty = new NullableDateTimePropertyDeviceInfo("d36a5d3b-94c7-4ab5-a7ab-2d46e8d8c9aa");

		/// <summary>
		/// Поле для хранения информации о локальной дате и времени (считается, что дата и время устройства — это дата и время <see cref="DateTimeProperty"/> + (локальное текущее время — локальное время <see cref="LocalDateTimeProperty"/>)).
		/// </summary>
		protected static readonly NullableDateTimePropertyDeviceInfo LocalDateTimeProperty = new NullableDateTimePropertyDeviceInfo("5cf37fcd-7de1-4b7d-82ed-6134ce810934");

		/// <summary>
		/// Информация о классе.
		/// </summary>
		public static new readonly ClassDeviceInfo Info = new IdentifyClassDeviceInfo(
			"1d575ed9-0262-487a-b0b7-7c9250b8c0f9",
			PulsarIotDeviceModel.Info,
			PulsarLegacyDeviceModel.Info,
			PulsarUnknownDeviceModel.Info,
			AddressProperty,
			PasswordProperty,
			DateTimeProperty,
			LocalDateTimeProperty);

		#endregion

		#region Вложенные типы

		/// <summary>
		/// Представляет информацию о параметре канала.
		/// </summary>
		protected sealed class ChannelParamDataInfo : ParamDataInfo
		{
			#region Конструктор

			/// <summary>
			/// Создаёт объект.
			/// </summary>
			/// <param name="id">Идентификатор данных.</param>
			/// <param name="name">Название.</param>
			/// <param name="group">Группа.</param>
			/// <param name="format">Формат значения.</param>
			/// <param name="unit">Единица измерения.</param>
			/// <param name="visual">Отображаемая информация о параметре.</param>
			/// <param name="channel">Информация о канале.</param>
			/// <exception cref="ArgumentNullException">
			/// <paramref name="id"/> — <see langword="null"/>.
			/// <para>— или —</para>
			/// <para><paramref name="name"/> — <see langword="null"/>.</para>
			/// <para>— или —</para>
			/// <para><paramref name="group"/> — <see langword="null"/>.</para>
			/// <para>— или —</para>
			/// <para><paramref name="format"/> — <see langword="null"/>.</para>
			/// <para>— или —</para>
			/// <para><paramref name="unit"/> — <see langword="null"/>.</para>
			/// <para>— или —</para>
			/// <para><paramref name="visual"/> — <see langword="null"/>.</para>
			/// <para>— или —</para>
			/// <para><paramref name="channel"/> — <see langword="null"/>.</para>
			/// </exception>
			public ChannelParamDataInfo(
				string id,
				string name,
				ValueGroup group,
				ValueFormat format,
				ValueUnit unit,
				ParamVisualInfo visual,
				PulsarDeviceDriver.ChannelInfo channel) : base(id, name, group, format, unit, visual)
			{
				// The base constructor has already run when this check happens, so a null channel
				// is rejected only after it.
				if (channel is null)
				{
					throw new ArgumentNullException(nameof(channel));
				}

				ChannelInfo = channel;
			}

			#endregion

			#region Свойства (общие)

			/// <summary>
			/// Driver-side channel description. ExecuteParamTask casts a task's parent data to this
			/// type and uses this value for channel reads, writes and archive reads.
			/// </summary>
			public PulsarDeviceDriver.ChannelInfo ChannelInfo { get; private set; }

			#endregion
		}

		/// <summary>
		/// Конструктор параметров канала.
		/// </summary>
		public class ChannelParamDataInfoFactory : CustomParamDataInfoFactory
		{
			#region Свойства (общие)

			/// <summary>
			/// Must be set before the factory builds its data, because BuildDataInfo passes it on
			/// and a null value makes the ChannelParamDataInfo constructor throw.
			/// </summary>
			public PulsarDeviceDriver.ChannelInfo ChannelInfo { get; set; }

			#endregion

			#region Методы (protected) (override)

			protected override ParamDataInfo BuildDataInfo() =>
				new ChannelParamDataInfo(
					IdText,
					Name,
					Group,
					Format,
					Unit,
					VisualInfo,
					ChannelInfo);

			#endregion
		}

		#endregion

		#region Статические поля

		#region Свойства (общие)

		/// <summary>
		/// Backing fields for the lazily created shared group and serial-number parameter. They
		/// stay null until their property is first read.
		/// </summary>
		private static ParamGroupInfo sharedParamGroup;
		private static ParamDataInfo sharedSerialNumberData;

		#endregion

		#region Параметры

		/// <summary>
		/// Информация о значении «Дата и время».
		/// </summary>
		public static readonly ParamKindInfo dateTimeParamKind;

		/// <summary>
		/// Информация о значении «Сетевой адрес».
		/// </summary>
		private static readonly ParamKindInfo networkAddressParamKind;

		#endregion

		#region Информация о рабочей области

		/// <summary>
		/// Хранит информацию о рабочей области.
		/// </summary>
		protected readonly Wpf.View.Pulsar.SummaryInfoModel summaryInfo = new Wpf.View.Pulsar.SummaryInfoModel();

		/// <summary>
		/// Визуализатор.
		/// </summary>
		private static readonly IInteractionFactory summaryInfoFactory = InteractionFactory.Default(
			context =>
			{
				// The interaction is single-target, so only the first model in the context is
				// used. DoSummaryInfoRequired refreshes the summary data before the console is
				// built around it.
				PulsarDeviceModel model = context.Cast<PulsarDeviceModel>().First();
				model.DoSummaryInfoRequired();
				return new SummaryInfoConsole(summaryInfoFactory, model);
			},
			InteractionInfo<SummaryInfoConsole, PulsarDeviceModel>.Single);

		#endregion

		#region Действия

		#region Пароль

		/// <summary>
		/// Группа действий «Управление паролем».
		/// </summary>
		private static readonly IInteractionActionAppearance passwordActionGroup = new InteractionActionAppearance(
			new IconicHeader("Управление паролем", "Device.Basic.Password.Group"),
			false,
			typeof(PulsarDeviceModel));

		/// <summary>
		/// Действие «Ввести».
		/// </summary>
		private static readonly InteractionActionFactory setPasswordAction = new InteractionActionFactory(
			InteractionInfo<IInteractionAction, PulsarDeviceModel>.Multiple,
			new IconicHeader("Ввести", "Device.Basic.Password.Change"),
			context =>
			{
				// The current password is offered as the starting value only when exactly one
				// device is selected. With several devices it starts at zero.
				uint oldPassword = 0;
				PulsarDeviceModel[] devices = context.Cast<PulsarDeviceModel>().ToArray();
				if (devices.Length == 1)
				{
					oldPassword = devices[0].Password;
				}
				// Declared before assignment so the callback below can reach the dialog, to attach
				// the progress job and to read the entered password.
				InputPasswordDialog dialog = null;
				dialog = new InputPasswordDialog(
					oldPassword,
					$"Устройств выбрано: {devices.Length}",
					async newPassword =>
					{
						HashSet<PulsarDeviceModel> success = new HashSet<PulsarDeviceModel>();
						List<PasswordDialogResult> results = new List<PasswordDialogResult>();

						// One progress step per selected device. Each worker advances it once,
						// whether its attempt succeeded or not.
						TaskJobVisual job = new TaskJobVisual(
							new IconicHeader("Ввод паролей", changePasswordAction.Header.IconKey),
							context.Count);
						dialog.Job = job;
						await CreateConnectionTask<PulsarDeviceModel>(
							device =>
							{
								// After cancellation the remaining devices are skipped. They never
								// reach the success set, so the loop below counts them as
								// failures.
								if (job.IsCanceled)
								{
									return;
								}
								PulsarDeviceDriver driver = device.CreatePulsarDriver();
								Log.Message("Ввод пароля на устройстве «{0}»...", LoggerLevel.Progress, device);
								// The same value is passed as old and new password, so the device
								// is only asked to accept it, not to change it.
								if (driver.NetSetPassword(dialog.Password, dialog.Password))
								{
									success.Add(device);
									Log.Message("Пароль успешно введён", LoggerLevel.Success);
								}
								else
								{
									Log.Message("Ввести пароль не удалось!", LoggerLevel.Failure);
								}
								job.ProgressBar.Progress++;
							},
							devices,
							job);
						// Results are applied only after every connection has finished. Devices
						// that succeeded take the new password. The others are counted and moved
						// to the error state with the wrong-password message, unless they are
						// already in error.
						int badCount = 0;
						foreach (PulsarDeviceModel device in devices)
						{
							if (success.Contains(device))
							{
								device.Password = newPassword;
							}
							else
							{
								badCount++;
								if (device.State != DataStateEnum.Error)
								{
									device.State = DataStateEnum.Error;
									device.StateMessage = "Неверный пароль";
								}
							}
						}
						if (badCount > 0)
						{
							results.Add(new PasswordDialogResult(
								false,
								$"Не удалось ввести пароль на устройствах: {badCount}"));
						}
						else
						{
							results.Add(new PasswordDialogResult(
								true,
								"Пароль успешно введён на всех устройствах"));
						}

						// A single summary result is returned, and it is positive only when
						// badCount is zero.
						return results.ToArray();
					});
				dialog.ShowDialog();
			});

		/// <summary>
		/// Действие «Сменить».
		/// </summary>
		private static readonly InteractionActionFactory changePasswordAction = new InteractionActionFactory(
			InteractionInfo<IInteractionAction, PulsarDeviceModel>.Multiple,
			new IconicHeader("Сменить", "Device.Basic.Password.Change"),
			context =>
			{
				// Offered only when every selected model's type carries
				// PulsarDeviceSupportPassword, as checked by the predicate passed after the
				// handler.
				PulsarDeviceModel[] devices = context.Cast<PulsarDeviceModel>().ToArray();
				ChangePasswordDialog dialog = null;
				dialog = new ChangePasswordDialog(
					$"Перезаписать пароли устройств.\nУстройств выбрано: {devices.Length}",
					async (oldPassword, newPassword) =>
					{
						HashSet<PulsarDeviceModel> success = new HashSet<PulsarDeviceModel>();
						List<PasswordDialogResult> results = new List<PasswordDialogResult>();

						TaskJobVisual job = new TaskJobVisual(
							new IconicHeader("Смена паролей", changePasswordAction.Header.IconKey),
							context.Count);
						dialog.Job = job;
						await CreateConnectionTask<PulsarDeviceModel>(
							device =>
							{
								if (job.IsCanceled)
								{
									return;
								}
								PulsarDeviceDriver driver = device.CreatePulsarDriver();
								Log.Message("Смена пароля на устройстве «{0}»...", LoggerLevel.Progress, device);
								// Unlike entering, this asks the device to replace oldPassword
								// with newPassword. Only devices that accept it have their model
								// Password updated below.
								if (driver.NetSetPassword(oldPassword, newPassword))
								{
									success.Add(device);
									Log.Message("Пароль успешно изменен", LoggerLevel.Success);
								}
								else
								{
									Log.Message("Пароль изменить не удалось!", LoggerLevel.Failure);
								}
								job.ProgressBar.Progress++;
							},
							devices,
							job);
						// Same bookkeeping as in setPasswordAction: successful devices keep
						// newPassword, and the rest are counted and flagged with the
						// wrong-password error.
						int badCount = 0;
						foreach (PulsarDeviceModel device in devices)
						{
							if (success.Contains(device))
							{
								device.Password = newPassword;
							}
							else
							{
								badCount++;
								if (device.State != DataStateEnum.Error)
								{
									device.State = DataStateEnum.Error;
									device.StateMessage = "Неверный пароль";
								}
							}
						}
						if (badCount > 0)
						{
							results.Add(new PasswordDialogResult(
								false,
								$"Не удалось изменить пароль на устройствах: {badCount}"));
						}
						else
						{
							results.Add(new PasswordDialogResult(
								true,
								"Пароль успешно изменён на всех устройствах"));
						}

						return results.ToArray();
					});
				dialog.ShowDialog();
			},
			context => context.Cast<PulsarDeviceModel>().All(
				p => p.GetType().GetAttribute<PulsarDeviceSupportPassword>() is not null));

		#endregion

		#region Адрес

		/// <summary>
		/// Группа действий «Управление адресом».
		/// </summary>
		private static readonly IInteractionActionAppearance addressActionGroup = new InteractionActionAppearance(
			new IconicHeader("Управление адресом", "Device.Basic.Address.Group"),
			false,
			typeof(PulsarDeviceModel));

		/// <summary>
		/// Действие «Задать адрес».
		/// </summary>
		private static readonly InteractionActionFactory setAddressAction = new InteractionActionFactory(
			InteractionInfo<IInteractionAction, PulsarDeviceModel>.Multiple,
			new IconicHeader("Задать", "Device.Basic.Address.Change"),
			context =>
			{
				// When FromTextFile returns null, no device is touched.
				AddressPairs pairs = AddressPairs.FromTextFile();
				if (pairs is null)
				{
					return;
				}
				// Only the model's Address is replaced here and nothing is written to the device.
				// DoIdleState runs only for devices that received a new address.
				foreach (PulsarDeviceModel device in context.Cast<PulsarDeviceModel>())
				{
					Log.Message("Задание нового адреса для устройства «{0}»...", LoggerLevel.Progress, device);
					uint? next = FindNextAddress(device, pairs);
					if (!next.HasValue)
					{
						continue;
					}

					Log.Message("Новый адрес «{0:D8}» успешно задан", LoggerLevel.Success, next.Value);
					device.Address = next.Value;
					device.DoIdleState();
				}
			}
		);

		/// <summary>
		/// Действие «Сменить адрес».
		/// </summary>
		private static readonly InteractionActionFactory changeAddressAction = new InteractionActionFactory(
			InteractionInfo<IInteractionAction, PulsarDeviceModel>.Multiple,
			new IconicHeader("Сменить", "Device.Basic.Address.Change"),
			async context =>
			{
				// Unlike setAddressAction, this writes the new address into each device through
				// the privileged driver call. It is offered only when every selected type carries
				// PulsarDeviceSupportNetAddress.
				AddressPairs pairs = AddressPairs.FromTextFile();
				if (pairs is null)
				{
					return;
				}
				var success = new Dictionary<PulsarDeviceModel, uint>();
				TaskJobVisual job = new TaskJobVisual(
					new IconicHeader("Смена адресов", changeAddressAction.Header.IconKey),
					context.Count);
				await NetworkDeviceModel.CreateConnectionTask(
					(PulsarDeviceModel device) =>
					{
						Log.Message("Смена адреса на устройстве «{0}»...", LoggerLevel.Progress, device);
						uint? next = FindNextAddress(device, pairs);
						if (next.HasValue)
						{
							// The driver is created inside the privileged action, so a retry after
							// password entry builds it again.
							device.DriverProcessingPrivileged(
								() => device.CreatePulsarDriver().NetAddress = next.Value);
							Log.Message("Адрес успешно изменен на «{0:D8}»", LoggerLevel.Success, next.Value);
							success.Add(device, next.Value);
						}
						job.ProgressBar.Progress++;
					},
					context.Cast<PulsarDeviceModel>(),
					job);
				// Models are updated only after all connections finish, and only those that
				// reached success.Add. A device whose write threw keeps its old Address.
				foreach (PulsarDeviceModel device in success.Keys)
				{
					device.Address = success[device];
				}
			},
			context => context.Cast<PulsarDeviceModel>().All(
				p => p.GetType().GetAttribute<PulsarDeviceSupportNetAddress>() is not null));

		#endregion

		#region Дата и время

		/// <summary>
		/// Группа действий «Системная дата и время».
		/// </summary>
		protected static IInteractionActionAppearance DateTimeActionGroup
		{
			get
			{
				// Created lazily on first access and then reused by every caller.
				if (dateTimeActionGroup is null)
				{
					dateTimeActionGroup = new InteractionActionAppearance(
						new IconicHeader("Системная дата и время", "Device.Basic.Date.Group"),
						false,
						typeof(PulsarDeviceModel));
				}
				return dateTimeActionGroup;
			}
		}
		private static IInteractionActionAppearance dateTimeActionGroup;

		/// <summary>
		/// Действие «Записать дату и время».
		/// </summary>
		private static readonly InteractionActionFactory setDateTimeAction = new InteractionActionFactory(
			InteractionInfo<IInteractionAction, PulsarDeviceModel>.Multiple,
			new IconicHeader("Запись даты и времени", "Device.Basic.Date.Setup"),
			async context =>
			{
				// Each device gets the local time captured just before its own write. That same
				// value is then stored as its reading through SetDateTimeProperty, so the
				// dashboard starts from the written time. Offered only when every selected type
				// carries PulsarDeviceSupportDateTime.
				var success = new Dictionary<PulsarDeviceModel, DateTime>();
				await CreateConnectionTask<PulsarDeviceModel>(
					device =>
					{
						DateTime date = DateTime.Now;
						PulsarDeviceDriver driver = device.CreateDriver();
						device.DriverProcessingPrivileged(() => device.WriteDateTime(driver, date));
						// Reached only when the write returned without throwing.
						success.Add(device, date);
					},
					context.Cast<PulsarDeviceModel>());
				foreach (var pair in success)
				{
					pair.Key.SetDateTimeProperty(pair.Value);
				}
			},
			context => context.Cast<PulsarDeviceModel>().All(
				p => p.GetType().GetAttribute<PulsarDeviceSupportDateTime>() is not null));
		#endregion

		#region Журнал нового формата

		/// <summary>
		/// Визуализатор.
		/// </summary>
		private static readonly IInteractionFactory eventJournalFactory = InteractionFactory.Default(
			context =>
				new EventJournalConsole(
					eventJournalFactory,
					context.OfType<PulsarDeviceModel>().First(),
					 context.OfType<PulsarDeviceModel>().First().GetEvents()
					),
			InteractionInfo<EventJournalConsole, PulsarDeviceModel>.Single);
		#endregion

		#region Журнал параметров

		/// <summary>
		/// Визуализатор.
		/// </summary>
		private static readonly IInteractionFactory parametrJournalFactory = InteractionFactory.Default(
			context =>
				new ParametrJournalConsole(
					parametrJournalFactory,
					context.OfType<PulsarDeviceModel>().First()),
			InteractionInfo<ParametrJournalConsole, PulsarDeviceModel>.Single);
		#endregion

		#endregion

		#endregion

		#region Статический конструктор

		/// <summary>
		/// Runs after all static field initializers above, so the action factories and groups
		/// already exist when InitializeActionGroups links them.
		/// </summary>
		static PulsarDeviceModel()
		{
			InitializeActionGroups();

			// Дата и время
			DriverPropertyParamDataInfo dateTimeData = new DriverPropertyParamDataInfo(
				"73a4a616-ab86-49a2-9693-08718ae831b6",
				"Дата и время",
				SharedValueGroup.Default,
				DateTimeValueFormat.Default,
				ValueUnit.Empty,
				new ParamVisualInfo(1, null),
				new[] { "NetDateTime" });
			SharedParamGroup.AddChilds(dateTimeData);
			// The date and time parameter is read-write and is bound by name to the driver
			// property NetDateTime. ParamSet offers it only when the model's dashboard is visible.
			dateTimeParamKind = new ParamKindInfo(dateTimeData, CurrentValueKind.ReadWrite);

			// Сетевой адрес
			ParamDataInfo networkAddressData = new ParamDataInfo(
				"9f7144d6-5ff8-4994-ba56-a36dbed84095",
				"Сетевой адрес",
				InfoValueGroup.Default,
				UnsignedValueFormat.Rank8,
				ValueUnit.Empty,
				new ParamVisualInfo(1.1, null));
			SharedParamGroup.AddChilds(networkAddressData);
			// The network address parameter is read-only. ExecuteParamTask answers its reads from
			// the model's Address without contacting the device.
			networkAddressParamKind = new ParamKindInfo(networkAddressData, CurrentValueKind.ReadOnly);
		}

		#endregion

		#region События

		/// <summary>
		/// Событие «Требуется открыть информацию о рабочей области».
		/// </summary>
		protected event Action SummaryInfoRequired;

		#endregion

		#region Поля

		/// <summary>
		/// Сетевой адрес.
		/// </summary>
		private uint address;

		/// <summary>
		/// Password.
		/// </summary>
		private uint password;

		/// <summary>
		/// Dashboard that shows the extrapolated device time and its offset. Its IsVisible flag
		/// also decides whether ParamSet includes the date and time parameter.
		/// </summary>
		private Wpf.View.Pulsar.SummaryInfoModel.DashboardModel dateTimeDashboard;

		#endregion

		#region Конструктор

		/// <summary>
		/// Создает объект.
		/// </summary>
		/// <param name="storage">Хранилище свойств устройства.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="storage"/> — <see langword="null"/>.
		/// </exception>
		protected internal PulsarDeviceModel(PropertyDeviceInfoStorage storage) : base(storage)
		{
			// Password edits made in the summary view are copied into Password, whose setter
			// writes the value back to summaryInfo.
			summaryInfo.PropertyChanged +=
				(s, e) =>
				{
					if (e.PropertyName == nameof(summaryInfo.Password))
					{
						Password = summaryInfo.Password;
					}
				};

			// The dashboard is built before the address handlers are attached and before the
			// stored values are loaded.
			InitializeDateTimeDashboard();

			// Types that carry PulsarDeviceSupportNetAddress get an upload command that writes the
			// summary's address into the device. For other types, a summary edit changes only the
			// model.
			if (GetType().GetAttribute<PulsarDeviceSupportNetAddress>() is not null)
			{
				summaryInfo.UploadAddressCommand = new AsyncCommand(
					async () =>
					{
						bool success = false;
						// Captured before connecting, so later edits in the summary do not change
						// what is written.
						uint newAddress = summaryInfo.Address;
						await CreateConnectionTask(() =>
						{
							Log.Message(
								"Запись нового сетевого адреса в устройство «{0}»...",
								LoggerLevel.Progress,
								this);

							DriverProcessingPrivileged(() => CreatePulsarDriver().NetAddress = newAddress);

							Log.Message("Успешно записан новый сетевой адрес", LoggerLevel.Success);
							success = true;
						});
						AsyncCommandHelper.AsyncFinalize(summaryInfo.UploadAddressCommand);
						// The model and storage take the new address only if the whole write
						// completed. On failure success stays false and both keep the old value.
						if (success)
						{
							Address = newAddress;
							Storage.Set(
								AddressProperty,
								newAddress);
						}
					});
			}
			else
			{
				// При изменении полей:
				//
				// ↲              ↱
				//  Adress →  » → Summary
				//
				summaryInfo.PropertyChanged +=
					(s, e) =>
					{
						// Here an edit of the summary address updates the model directly, and the
						// Address setter mirrors it back to summaryInfo.
						if (e.PropertyName == nameof(summaryInfo.Address))
						{
							Address = summaryInfo.Address;
						}
					};

			}
			// Stored values are loaded last, after the handlers are attached, and the setters push
			// them into summaryInfo.
			Address = Storage.Get(AddressProperty);
			Password = Storage.Get(PasswordProperty);
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Сетевой адрес.
		/// </summary>
		public uint Address
		{
			get
			{
				return address;
			}
			set
			{
				// Every assignment is mirrored into summaryInfo, so the summary view shows the
				// model's address.
				Set(ref address, value, nameof(Address));
				summaryInfo.Address = value;
			}
		}

		/// <summary>
		/// Пароль.
		/// </summary>
		public uint Password
		{
			get
			{
				return password;
			}
			set
			{
				// Mirrored into summaryInfo the same way as Address.
				Set(ref password, value, nameof(Password));
				summaryInfo.Password = value;
			}
		}

		#endregion

		#region Свойства (переопределяемые)

		public override IEnumerable<ParamKindInfo> ParamSet
		{
			get
			{
				// The base parameters come first. The date and time parameter follows only when
				// the dashboard is visible, and the network address parameter is always last.
				foreach (ParamKindInfo paramKind in base.ParamSet)
				{
					yield return paramKind;
				}
				if (dateTimeDashboard.IsVisible)
				{
					yield return dateTimeParamKind;
				}

				yield return networkAddressParamKind;
			}
		}

		public override IEnumerable<IInteractionFactory> Factories
		{
			get
			{
				// The summary console comes first, then the base factories, then the journals
				// (only when the subclass reports support), then the address, password and date
				// actions. Some of these actions carry their own availability predicates.
				yield return summaryInfoFactory;

				foreach (IInteractionFactory factory in base.Factories)
				{
					yield return factory;
				}

				if (CheckEventJournalSupported())
				{
					yield return eventJournalFactory;
				}

				if (CheckParametrJournalSupported())
				{
					yield return parametrJournalFactory;
				}

				yield return setAddressAction;
				yield return changeAddressAction;
				yield return setPasswordAction;
				yield return changePasswordAction;
				yield return setDateTimeAction;
			}
		}

		#endregion

		#region Методы

		protected virtual void DoSummaryInfoRequired()
		{
			summaryInfo.Name = FriendlyName;
			// When no stored reading exists, RefreshDateTimeDashboard returns false and the
			// refresh command is run to read the clock from the device. The event is raised
			// afterwards in either case.
			if (!RefreshDateTimeDashboard())
			{
				RelayCommandHelper.SafeExecute(dateTimeDashboard.RefreshCommand);
			}
			SummaryInfoRequired?.Invoke();
		}

		/// <summary>
		/// Ищет новый адрес.
		/// </summary>
		/// <param name="device">Модель устройства.</param>
		/// <param name="pairs">Список пар адресов.</param>
		/// <returns>Новый адрес.</returns>
		private static uint? FindNextAddress(PulsarDeviceModel device, AddressPairs pairs)
		{
			// Finds the pair whose Current equals the model's address. With pairs 5→12 and
			// 7→(empty), a device at 5 gets 12. A device at 7 gets null with the "not specified"
			// warning, and a device at 9 gets null with the "not found" warning.
			AddressPairs.Pair pair = pairs.FirstOrDefault(p => p.Current == device.Address);
			if (pair is null)
			{
				Log.Message("Для устройства «{0}» не найден адрес замены!", LoggerLevel.Failure, device);
				device.DoWarningState("Адрес не найден");
				return default;
			}
			uint? result = pair.Next;
			if (!result.HasValue)
			{
				Log.Message("Для устройства «{0}» не указан адрес замены!", LoggerLevel.Failure, device);
				device.DoWarningState("Адрес не указан");
			}

			return pair.Next;
		}

		/// <summary>
		/// Читает текущую дату/время.
		/// </summary>
		/// <param name="driver">Драйвер оборудования.</param>
		/// <returns>Текущее показание даты/времени.</returns>
		protected DateTime ReadDateTime(PulsarDeviceDriver driver)
		{
			Log.Message("Чтение текущей даты/времени из устройства «{0}»...", LoggerLevel.Progress, this);
			DateTime readed = driver.NetDateTime;
			Log.Message("Успешно прочитана дата/время «{0}»", LoggerLevel.Success, readed);
			return readed;
		}

		/// <summary>
		/// Записывает текущую дату/время.
		/// </summary>
		/// <param name="driver">Драйвер оборудования.</param>
		/// <param name="value">Текущее показание даты/времени.</param>
		protected void WriteDateTime(PulsarDeviceDriver driver, DateTime value)
		{
			Log.Message("Запись текущей даты/времени в устройство «{0}»...", LoggerLevel.Progress, this);
			driver.NetDateTime = value;
			Log.Message("Успешно записана дата/время «{0}»", LoggerLevel.Success, value);
		}

		/// <summary>
		/// Инициализация групп действий.
		/// </summary>
		private static void InitializeActionGroups()
		{
			// Links each action to its menu group. Both password actions share one group and both
			// address actions share another.
			setPasswordAction.NestedGroups.Add(passwordActionGroup);
			setDateTimeAction.NestedGroups.Add(DateTimeActionGroup);
			changePasswordAction.NestedGroups.Add(passwordActionGroup);

			setAddressAction.NestedGroups.Add(addressActionGroup);
			changeAddressAction.NestedGroups.Add(addressActionGroup);
		}

		/// <summary>
		/// Создаёт драйвер.
		/// </summary>
		/// <returns>Драйвер.</returns>
		public T CreateDriver<T>() where T : PulsarDeviceDriver, new() =>
			new()
			{
				// A new driver is built on every call, bound to the model's current Address and
				// Connection, so a changed address applies to the next driver created.
				Address = Address,
				Connection = Connection
			};
		/// <summary>
		/// Создаёт драйвер.
		/// </summary>
		/// <returns>Драйвер.</returns>
		public PulsarDeviceDriver CreateDriver() => CreateDriver<PulsarDeviceDriver>();

		/// <summary>
		/// Создаёт драйвер.
		/// </summary>
		/// <param name="adapter">Адаптер устройства.</param>
		/// <returns>Драйвер.</returns>
		public PulsarDeviceDriver CreateDriver(PulsarAdapter adapter) =>
			new(adapter)
			{
				Address = Address,
				Connection = Connection
			};

		/// <summary>
		/// Создаёт драйвер Пульсар.
		/// </summary>
		/// <returns>Драйвер.</returns>
		protected virtual PulsarDeviceDriver CreatePulsarDriver() => CreateDriver();

		/// <summary>
		/// Sealed so the base class always obtains its driver through CreatePulsarDriver, which
		/// subclasses may override.
		/// </summary>
		protected sealed override object CreateBaseDriver() => CreatePulsarDriver();

		public sealed override void DriverProcessingPrivileged(Action action)
		{
			// Замыкание
			PulsarDeviceDriver driver = null;

			// Попытки ввода пароля
			// = Проверка доступа
			//   + Ввод пароля (если нужно)
			for (int tryCount = 1; tryCount <= 2; tryCount++)
			{
				// Access-failure handler. On the first pass it sends the stored Password as both
				// old and new, and returns if the device accepts it, which lets the loop run the
				// action again. Otherwise, or on the second pass, it rethrows the original
				// exception.
				Action<Exception> badAccess = (e) =>
				{
					// Если была попытка ввести пароль, а действие выполнить не удалось — генерируется ошибка
					if (tryCount == 2)
					{
						Log.Message("Попытки ввода пароля исчерпаны!", LoggerLevel.Failure);
						throw e;
					}
					Log.Message("Пробуем ввести пароль для устройства «{0}»...", LoggerLevel.Progress, this);
					try
					{
						// One driver is created lazily and reused for password entry.
						driver ??= CreatePulsarDriver();
						if (driver.NetSetPassword(Password, Password))
						{
							Log.Message("Пароль введен успешно, попытка {0}", LoggerLevel.Progress, tryCount + 1);
							return;
						}
					}
					catch (PulsarDeviceNotSupportedException)
					{
						Log.Message("Ввод пароля не поддерживается!", LoggerLevel.Failure);
						throw e;
					}
					Log.Message("Указанный пароль {0:D8} не подходит!", LoggerLevel.Failure, Password);
					throw e;
				};
				// When ThreadHelper.IsBreak is set, the action is not run and the method returns
				// normally.
				if (ThreadHelper.IsBreak)
				{
					return;
				}
				try
				{
					// Trace: pass 1 fails with a write-failed exception, the password is accepted,
					// and pass 2 runs the action again. If pass 2 fails the same way, the
					// exception propagates.
					base.DriverProcessingPrivileged(action);
				}
				catch (PulsarDeviceWriteFailedException e)
				{
					badAccess(e);
					continue;
				}
				catch (PulsarDeviceProtocolException e)
				{
					// Only protocol error code 5 is handled as an access problem. Any other code
					// is rethrown at once, with no password attempt.
					if (e.Code != 5) // Недостаточный уровень доступа 
					{
						throw;
					}
					badAccess(e);
					continue;
				}
				// Reached only when the action completed, which ends the retries.
				break;
			}
		}

		#endregion

		#region Методы (общие)

		private void InitializeDateTimeDashboard()
		{
			// Two items are added in a fixed order: index 0 holds the reading and index 1 the
			// offset, as RefreshDateTimeDashboard expects.
			dateTimeDashboard = new()
			{
				Name = "Дата и время"
			};
			summaryInfo.Dashboards.Add(dateTimeDashboard);
			dateTimeDashboard.Add("Показание", null);
			dateTimeDashboard.Add("Смещение", null);

			// Признак доступности информации о дате/времени устройства
			dateTimeDashboard.IsVisible = GetType().GetAttribute<PulsarDeviceSupportDateTime>() is not null;
			if (dateTimeDashboard.IsVisible)
			{
				dateTimeDashboard.RefreshCommand = new AsyncCommand(
					async () =>
					{
						DateTime? readed = default;
						// Stored times are cleared before reading, so the dashboard shows blanks
						// while the request runs and stays blank if the read fails.
						ResetDateTimeDashboard();

						await CreateConnectionTask(() =>
						{
							readed = ReadDateTime(CreatePulsarDriver());
						});

						// The command is finalized whether or not the read succeeded. A reading is
						// stored only if one was obtained.
						AsyncCommandHelper.AsyncFinalize(dateTimeDashboard.RefreshCommand);

						if (readed.HasValue)
						{
							SetDateTimeProperty(readed.Value);
						}
					});
			}
			else
			{
				// Types without date and time support get blank items and no refresh command.
				ResetDateTimeDashboard();
			}
		}

        private bool RefreshDateTimeDashboard()
		{
			if (!dateTimeDashboard.IsVisible)
			{
				// Если параметр отключен — немедленно возвращается истена, потому что
				// ожидание обновления невозможно (обновление не запускается)
				return true;
			}
			DateTime? dt = Storage.Get(DateTimeProperty);
			DateTime? lt = Storage.Get(LocalDateTimeProperty);
			string timeString = null;
			string offsetString = null;
			bool refreshed = dt.HasValue && lt.HasValue;
			if (refreshed)
			{
				// The current device time is the stored reading plus the local time elapsed since
				// it was taken. Example: a reading of 10:00:00 taken at local 10:00:05 shows
				// 10:01:00 when it is 10:01:05 locally, with offset lt − dt = 5 s.
				timeString = (dt.Value + (DateTime.Now - lt.Value)).ToString("dd.MM.yy HH:mm:ss");
				offsetString = StringHelper.TimeSpanToString(lt.Value - dt.Value);
			}
			// Both items are written even when nothing is stored, so they are cleared to null.
			dateTimeDashboard.Items[0].Content = timeString;
			dateTimeDashboard.Items[1].Content = offsetString;

			return refreshed;
		}

        private void ResetDateTimeDashboard()
		{
			// Clears both halves of the time pair together and redraws, leaving the dashboard
			// blank.
			Storage.Set(DateTimeProperty, default(DateTime?));
			Storage.Set(LocalDateTimeProperty, default(DateTime?));
			RefreshDateTimeDashboard();
		}

		/// <summary>
		/// The default returns an empty list. The event journal console gets whatever an overriding
		/// model supplies.
		/// </summary>
		protected virtual List<EventModel> GetEvents()
		{
			return new List<EventModel>() { };
		}

		/// <summary>
		/// Subclasses return true to make Factories offer the event journal console.
		/// </summary>
		protected virtual bool CheckEventJournalSupported()
		{
			return false;
		}
		protected virtual bool UseNewEventJournalRead => false;

		/// <summary>
		/// Reads 30 records from the given offset. The new-format command is used only when
		/// UseNewEventJournalRead is overridden to return true.
		/// </summary>
		internal virtual GenericEventJournalPulsarAdapter.JournalRecord[] ReadEventJournalRecords(PulsarDeviceDriver driver, int offset)
		{
			if (driver is null)
			{
				throw new ArgumentNullException(nameof(driver));
			}

			if (!UseNewEventJournalRead)
			{
				return driver.NetReadEventJournal(offset, 30);
			}
			else
			{
				return driver.NetReadEventNewJournal(offset, 30);
			}
		}


		/// <summary>
		/// Subclasses return true to make Factories offer the parameter journal console.
		/// </summary>
		protected virtual bool CheckParametrJournalSupported()
		{
			return false;
		}

		/// <summary>
		/// Отчет журнала параметров интерфейса.
		/// </summary>
		internal ParametrJournalViewModel ParametrJournalViewModel { get; set; }

		/// <summary>
		/// Версия прошивки для журнала параметров.
		/// </summary>
		internal virtual FirmwareVersion ParameterJournalFirmwareVersion => new(0, 0);

		/// <summary>
		/// Возвращает название параметра по коду для журнала событий.
		/// </summary>
		/// <param name="parameterCode">Код параметра.</param>
		/// <returns>Название для журнала событий.</returns>
		internal virtual string GetEventJournalParameterName(ushort parameterCode) => null;

		/// <summary>
		/// Читает записи о параметрах устройства в указанном смещении.
		/// </summary>
		/// <param name="driver">Драйвер оборудования.</param>
		/// <param name="offset">Смещение для чтения записей.</param>
		/// <returns>Записи о параметрах.</returns>
		internal virtual GenericEventJournalPulsarAdapter.ParameterHistoryRecord[] ReadParameterHistoryRecords(PulsarDeviceDriver driver, int offset)
		{
			if (driver is null)
			{
				throw new ArgumentNullException(nameof(driver));
			}

			// Parameter history is read 13 records per request.
			return driver.NetReadParameterHistory(offset, 13);
		}

		/// <summary>
		/// Читает записи о конфигурации радиомодуля устройства в указанном смещении.
		/// </summary>
		/// <param name="driver">Драйвер оборудования.</param>
		/// <param name="offset">Смещение для чтения записей.</param>
		/// <returns>Записи о конфигурации радиомодуля.</returns>
		internal virtual GenericEventJournalPulsarAdapter.RadioConfigurationHistoryRecord[] ReadRadioConfigurationHistoryRecords(PulsarDeviceDriver driver, int offset)
		{
			if (driver is null)
			{
				throw new ArgumentNullException(nameof(driver));
			}
			// Radio configuration history is read one record per request.
			return driver.NetReadRadioConfigurationHistory(offset, 1);
		}


		/// <summary>
		/// Записывает указанную информацию о сетевом адресе.
		/// </summary>
		public override void FlushStorage()
		{
			// Base storage is flushed first, then the current address and password are saved, so
			// values changed only in the model are also persisted.
			base.FlushStorage();
			Storage.Set(
				AddressProperty,
				Address);
			Storage.Set(
				PasswordProperty,
				Password);
		}

		private void SetDateTimeProperty(DateTime time)
		{
			// The device reading and the local time of capture are stored as a pair, which
			// RefreshDateTimeDashboard extrapolates from.
			Storage.Set(DateTimeProperty, time);
			Storage.Set(LocalDateTimeProperty, DateTime.Now);
			RefreshDateTimeDashboard();
		}

		/// <summary>
		/// Each section removes the tasks it handles from source before running them, so
		/// base.ExecuteParamTask at the end sees only the rest. All sections share one driver.
		/// </summary>
		protected override void ExecuteParamTask(IList<ParamTaskInfo> source)
		{
			// Замыкание
			PulsarDeviceDriver driver = CreatePulsarDriver();

			// Сетевой адрес устройства
			{
				// Only the first read task for the network address is taken, and it is answered
				// from Address with no device exchange.
				ReadCurrentParamTaskInfo task = source.OfType<ReadCurrentParamTaskInfo>().FirstOrDefault(
					t => Equals(t.ParamKind, networkAddressParamKind));
				if (task is not null)
				{
					source.Remove(task);
					ParamTaskInfoHelper.Execute(
						task,
						this,
						() => task.ResultReceive(
							this,
							new ParamTaskValue(ValueData.FromUnsigned(Address))));
				}
			}

			// Каналы
			{
				Func<ParamTaskInfo, PulsarDeviceDriver.ChannelInfo> infoGetter = t =>
					((ChannelParamDataInfo)t.ParamKind.Parent).ChannelInfo;
				List<ReadCurrentParamTaskInfo> localTasks = source.
				OfType<ReadCurrentParamTaskInfo>().
				Where(t =>
					t.ParamKind.Parent is ChannelParamDataInfo).
				ToList();
				source.RemoveRange(localTasks);

				while (localTasks.Count > 0)
				{
					List<ReadCurrentParamTaskInfo> taskGroup = new();
					// Reads are packed in order into groups whose channel sizes add up to at most
					// 245. With sizes 100, 100 and 100, the first group takes two channels (45
					// left) and the third channel starts a new group.
					int remainingSize = 245;
					while (localTasks.Count > 0 && remainingSize > 0)
					{
						ReadCurrentParamTaskInfo task = localTasks[0];
						int size = infoGetter(task).Size;
						if (size > remainingSize)
						{
							break;
						}
						remainingSize -= size;
						taskGroup.Add(task);
						localTasks.RemoveAt(0);
					}
					PulsarDeviceDriver.ChannelInfo[] channels = taskGroup.Select(infoGetter).ToArray();

					Log.Message("Чтение каналов {0} из устройства «{1}»...", LoggerLevel.Progress, ParamTaskInfoHelper.GetFriendlyName(taskGroup), this);
					ParamTaskInfoHelper.Execute(
						taskGroup,
						this,
						() =>
						{
                            PulsarDeviceDriver.ChannelStorage storage = null;
							// One exchange reads the whole group. A failure from it is delivered
							// to every task in that group.
							DeviceException failure = DriverProcessing(
								() => DriverProcessingPrivileged(()=> storage = driver.NetReadChannels(channels)
								));

							for (int i = 0; i < channels.Length; i++)
							{
								ReadCurrentParamTaskInfo task = taskGroup[i];
								PulsarDeviceDriver.ChannelInfo channel = channels[i];
								if (!(failure is null))
								{
									task.ResultReceive(this, failure);
									continue;
								}

								// The storage returned by NetReadChannels is indexed by channel.
								// The raw value is turned into value data with the parameter's
								// format.
								object raw = storage[channel];
								ValueFormat format = task.ParamKind.Parent.Format;

								var valueData = ValueData.FromValue(task.ParamKind.Parent.Format, raw);
								Log.Message(
									"Успешно прочитан канал «{0}» со значением «{1}»",
									LoggerLevel.Success,
									task.ParamKind.Parent.FullName,
									format.ToString(raw));

								task.ResultReceive(
									this,
									new ParamTaskValue(valueData));
							}
						});
				}
			}


			// Запись в каналы
			{
				// Writes go one channel at a time, each in its own privileged call, so a failure
				// affects only its own task and the loop moves on.
				List<WriteCurrentParamTaskInfo> tasks;
				tasks = source.OfType<WriteCurrentParamTaskInfo>().Where(
							t => t.ParamKind.Parent is ChannelParamDataInfo).ToList();
				source.RemoveRange(tasks);
				// An empty list becomes null, so Execute is not called when there is nothing to
				// write.
				if (!tasks.Any())
				{
					tasks = null;
				}

				if (!(tasks is null))
				{
					Func<ParamTaskInfo, PulsarDeviceDriver.ChannelInfo> infoGetter = (t) =>
						((ChannelParamDataInfo)t.ParamKind.Parent).ChannelInfo;

					ParamTaskInfoHelper.Execute(
						tasks,
						this,
						() =>
						{
							foreach (WriteCurrentParamTaskInfo task in tasks)
							{
								Log.Message(
									"Запись в канал {0} устройства «{1}»...",
									LoggerLevel.Progress,
									ParamTaskInfoHelper.GetFriendlyName(task),
									this);

								var channel = infoGetter(task);

								DeviceException failure = DriverProcessing(() =>
								{
									DriverProcessingPrivileged(() =>
									{
										// Конвертация значения в сырое
										object converted = task.ParamKind.Parent.Format.ToValue(task.Data);
										// The value is first converted from task data by the
										// parameter's format, then to raw form by the channel,
										// before it is sent.
										driver.NetWriteChannel(channel, channel.ConvertToRaw(converted));
									});
								});
								if (failure is not null)
								{
									task.ResultReceive(this, failure);
									continue;
								}

								Log.Message(
									"Запись в канал «{0}» устройства «{1}» прошла успешно",
									LoggerLevel.Success,
									ParamTaskInfoHelper.GetFriendlyName(task),
									this);

								task.ResultReceive(this);
							}
						});
				}
			}

			// Чтение архивов
			{
				// Archives are read one task at a time, and only for channel parameters. The
				// archive type comes from the task's ArchiveValueKind.
				List<ReadArchiveParamTaskInfo> tasks = source.
				OfType<ReadArchiveParamTaskInfo>().
				Where(t =>
					t.ParamKind.Parent is ChannelParamDataInfo).
				ToList();
				source.RemoveRange(tasks);

				// Чтение архивов по одиночке
				foreach (ReadArchiveParamTaskInfo task in tasks)
				{
					PulsarDeviceDriver.ChannelInfo channel = ((ChannelParamDataInfo)task.ParamKind.Parent).ChannelInfo;
					DateTime endTime = task.EndDateTime;
					ArchiveType archiveType = ((ArchiveValueKind)task.ParamKind.ValueKind).Type;
					Log.Message(
						"Чтение архива «{0}» по каналу «{1}» из устройства «{2}»...",
						LoggerLevel.Progress,
						archiveType.GetDescription(),
						task.ParamKind.Parent.FullName,
						this);
					ParamTaskInfoHelper.Execute(
						task,
						this,
						() =>
						{
							DateTime time = task.StartDateTime;
							// The archive is read in pages. Each returned value advances time by
							// one archive step, and the next request starts where the last value
							// ended. The loop ends on a failure, on an empty result, or once
							// time passes endTime.
							while (time <= endTime)
							{
								Log.Message(
									"Запрос с «{0}» по «{1}»...",
									LoggerLevel.Progress,
									time.ToString("dd.MM.yy HH:mm:ss"),
									endTime.ToString("dd.MM.yy HH:mm:ss"));
								IList<object> values = null;
								DeviceException failure = DriverProcessing(() =>
								{
									DriverProcessingPrivileged(() =>
									{
										values = driver.NetReadArchive(channel, archiveType, time, endTime);
									});
								});
								if (failure is not null)
								{
									task.ResultReceive(this, failure);
									break;
								}
								Log.Message("Успешно прочитано «{0}» показаний", LoggerLevel.Success, values.Count);
								List<ParamTaskValue> result = new List<ParamTaskValue>();
								foreach (object raw in values)
								{
									result.Add(
										new ParamTaskValue(ValueData.FromValue(task.ParamKind.Parent.Format, raw), time));
									// Timestamps come from stepping. For an archive whose
									// Increment adds one hour, three values starting at 10:00 are
									// stamped 10:00, 11:00 and 12:00, and the next request starts
									// at 13:00.
									time = archiveType.Increment(time);
								}
								// Each page is delivered as it arrives, including an empty page,
								// which then ends the loop.
								task.ResultReceive(this, result);
								if (values.Count == 0)
								{
									break;
								}
							}
						});
				}
			}

			base.ExecuteParamTask(source);
		}

		protected sealed override bool EqualsInternal(BaseDeviceModel model)
		{
			// Two models match when they share any identity value. With address 5 and serial 100
			// on one side and address 7 and serial 100 on the other, the serial matches and the
			// result is true. Models without IPulsarSerialResponsible contribute only their
			// address.
			if (model is not PulsarDeviceModel device)
			{
				return false;
			}

			Func<PulsarDeviceModel, uint[]> toIdentities = m =>
				m is IPulsarSerialResponsible serial
					? new uint[] { m.Address, serial.SerialNumber }
					: new uint[] { m.Address };

			uint[] deviceIdentities = toIdentities(device);
			foreach (uint identity in toIdentities(this))
			{
				if (deviceIdentities.Contains(identity))
				{
					return true;
				}
			}
			return false;
		}

		public override int CompareTo(BaseDeviceModel other)
		{
			// The base ordering decides first, and only ties are broken by network address.
			int result = base.CompareTo(other);
			if (result != 0)
			{
				return result;
			}
			var otherModel = (PulsarDeviceModel)other;
			return Address.CompareTo(otherModel.Address);
		}

		/// <summary>
		/// Appends the address as eight zero-padded digits, so address 42 prints as 00000042.
		/// </summary>
		public sealed override string ToString() =>
			$"{base.ToString()} {Address.ToString("D8")}";

		#endregion
	}
}
