using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.Model
{
	/// <summary>
	/// Состояние устройства. Порядок значим: состояния сравниваются по возрастанию серьёзности.
	/// </summary>
	public enum DataStateEnum
	{
		/// <summary>Ожидание.</summary>
		Idle,

		/// <summary>Идёт работа с устройством.</summary>
		Progress,

		/// <summary>Предупреждение.</summary>
		Warning,

		/// <summary>Ошибка.</summary>
		Error,
	}

	/// <summary>
	/// Базовая модель устройства.
	/// </summary>
	public abstract partial class BaseDeviceModel : BaseViewModel, IVisualParamProvider, IComparable<BaseDeviceModel>
	{
		#region Реестр

		/// <summary>
		/// Корень дерева информации об устройствах. Задаётся в <see cref="BuildInfoTree"/>.
		/// </summary>
		public static ClassDeviceInfo Info { get; private set; }

		/// <summary>
		/// Строит дерево информации об устройствах (один раз, до загрузки устройств): при этом
		/// каждый узел получает своего родителя.
		/// </summary>
		public static void BuildInfoTree()
		{
			if (Info == null)
			{
				Info = new ClassDeviceInfo("6a0d3b35-1f64-4c55-9a6b-0c5f0b7d2e41", PulsarDeviceModel.Info);
			}
		}

		/// <summary>
		/// Дружественное имя по группе, производителю и модификации, например «Электросчетчик Пульсар 1Ф4Т».
		/// </summary>
		protected static string GetFriendlyName(DeviceGroup group, Manufacturer manufacturer, string modification = null)
		{
			return string.Join(" ", new[] { group.GetFriendlyName(), manufacturer.GetFriendlyName(), modification }
				.Where(s => !string.IsNullOrEmpty(s)));
		}

		#endregion

		#region Конструктор

		protected BaseDeviceModel(PropertyDeviceInfoStorage storage)
		{
			if (storage is null)
			{
				throw new ArgumentNullException(nameof(storage));
			}

			Storage = storage;
		}

		/// <summary>
		/// Вызывается фабрикой после конструктора: модель уже собрана, и её значения переносятся в хранилище.
		/// </summary>
		protected internal void AfterConstruct()
		{
			FlushStorage();
		}

		#endregion

		#region Хранилище

		/// <summary>
		/// Хранилище свойств устройства.
		/// </summary>
		public PropertyDeviceInfoStorage Storage { get; }

		/// <summary>
		/// Записывает значения модели в хранилище.
		/// </summary>
		public virtual void FlushStorage()
		{
		}

		#endregion

		#region Описание

		/// <summary>
		/// Дружественное имя.
		/// </summary>
		public abstract string FriendlyName { get; }

		/// <summary>
		/// Ключ иконки.
		/// </summary>
		public abstract string SmallIconKey { get; }

		/// <summary>
		/// Взаимодействия, которые предлагает устройство.
		/// </summary>
		public virtual IEnumerable<IInteractionFactory> Factories => BaseFactories;

		/// <summary>
		/// Параметры устройства.
		/// </summary>
		public virtual IEnumerable<ParamKindInfo> ParamSet => Enumerable.Empty<ParamKindInfo>();

		public override string ToString() => FriendlyName;

		#endregion

		#region Состояние

		private DataStateEnum state;
		private string stateMessage;

		/// <summary>
		/// Состояние.
		/// </summary>
		public DataStateEnum State
		{
			get => state;
			set => Set(ref state, value, nameof(State));
		}

		/// <summary>
		/// Сообщение о состоянии.
		/// </summary>
		public string StateMessage
		{
			get => stateMessage;
			set => Set(ref stateMessage, value, nameof(StateMessage));
		}

		private void DoState(DataStateEnum newState, string message)
		{
			State = newState;
			StateMessage = message;
		}

		public void DoWorkingState() => DoState(DataStateEnum.Progress, null);

		public void DoIdleState() => DoState(DataStateEnum.Idle, null);

		/// <summary>
		/// Возвращает в ожидание только из работы: предупреждение или ошибка остаются видны.
		/// </summary>
		public void DoIdleStateSafe()
		{
			if (State == DataStateEnum.Progress)
			{
				DoIdleState();
			}
		}

		public void DoWarningState(string message) => DoState(DataStateEnum.Warning, message);

		public void DoErrorState(string message) => DoState(DataStateEnum.Error, message);

		#endregion

		#region Сравнение

		public sealed override bool Equals(object obj)
		{
			if (obj is not BaseDeviceModel model)
			{
				return false;
			}

			return ReferenceEquals(model, this) || EqualsInternal(model);
		}

		public override int GetHashCode() => base.GetHashCode();

		/// <summary>
		/// Одно ли это устройство.
		/// </summary>
		protected abstract bool EqualsInternal(BaseDeviceModel model);

		/// <summary>
		/// Упорядочивает по дружественному имени.
		/// </summary>
		public virtual int CompareTo(BaseDeviceModel other)
		{
			if (other is null)
			{
				return 1;
			}

			return string.Compare(FriendlyName, other.FriendlyName, StringComparison.CurrentCulture);
		}

		#endregion

		#region Драйвер

		/// <summary>
		/// Создаёт драйвер устройства.
		/// </summary>
		protected abstract object CreateBaseDriver();

		/// <summary>
		/// Выполняет работу с драйвером: ошибка устройства записывается в журнал и в состояние и
		/// возвращается; прочие исключения (в том числе прерывание задачи) проходят дальше.
		/// </summary>
		public DeviceException DriverProcessing(Action action)
		{
			if (action is null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			try
			{
				action();
				return null;
			}
			catch (DeviceException e)
			{
				Log.Message("Ошибка при работе с устройством «{0}»: {1}", e.Level, this, e.Message);
				DoState(e.Level == LoggerLevel.Error ? DataStateEnum.Error : DataStateEnum.Warning, e.Message);
				return e;
			}
		}

		/// <summary>
		/// Выполняет действие, требующее прав доступа к устройству.
		/// </summary>
		public virtual void DriverProcessingPrivileged(Action action)
		{
			action();
		}

		#endregion

		#region Параметры

		private bool isParamProviderAccessible = true;

		/// <summary>
		/// Имя устройства в заголовках читателей.
		/// </summary>
		public virtual string ParamProviderName => ToString();

		/// <summary>
		/// Отображение устройства в читателях.
		/// </summary>
		public virtual ParamVisualInfo ParamProviderVisualInfo => new ParamVisualInfo();

		/// <summary>
		/// Устройство выбрано для чтения/записи.
		/// </summary>
		public bool IsParamProviderAccessible
		{
			get => isParamProviderAccessible;
			set => Set(ref isParamProviderAccessible, value, nameof(IsParamProviderAccessible));
		}

		/// <summary>
		/// Создаёт задачу чтения/записи параметров.
		/// </summary>
		protected abstract Task CreateParamTask(ITaskJobBase taskJob, params ParamTaskInfo[] taskInfo);

		Task IParamProvider.CreateParamTask(ITaskJobBase taskJob, params ParamTaskInfo[] taskInfo) => CreateParamTask(taskJob, taskInfo);

		/// <summary>
		/// Выполняет задания, которые не забрали наследники: параметры-свойства драйвера
		/// читаются и пишутся по пути свойств, остальные задания закрываются.
		/// </summary>
		protected virtual void ExecuteParamTask(IList<ParamTaskInfo> source)
		{
			List<CurrentParamTaskInfo> tasks = source.OfType<CurrentParamTaskInfo>()
				.Where(t => t.ParamKind.Parent is DriverPropertyParamDataInfo).ToList();
			if (tasks.Count > 0)
			{
				object driver = CreateBaseDriver();
				// Промежуточные объекты пути (например, NetPhase) читаются из устройства один раз на пакет
				var cache = new Dictionary<string, object>();
				foreach (CurrentParamTaskInfo task in tasks)
				{
					source.Remove(task);
					var info = (DriverPropertyParamDataInfo)task.ParamKind.Parent;
					task.Execute(this, () =>
					{
						DeviceException failure;
						if (task is WriteCurrentParamTaskInfo write)
						{
							Log.Message("Запись параметра {0} в устройство «{1}»...", LoggerLevel.Progress, task.GetFriendlyName(), this);
							failure = DriverProcessing(() => DriverProcessingPrivileged(() =>
								info.SetValue(driver, info.Format.ToValue(write.Data), cache)));
							if (failure is null)
							{
								Log.Message("Параметр {0} успешно записан", LoggerLevel.Success, task.GetFriendlyName());
								task.ResultReceive(this);
							}
						}
						else
						{
							object raw = null;
							Log.Message("Чтение параметра {0} из устройства «{1}»...", LoggerLevel.Progress, task.GetFriendlyName(), this);
							failure = DriverProcessing(() => DriverProcessingPrivileged(() =>
								raw = info.GetValue(driver, cache)));
							if (failure is null)
							{
								Log.Message("Успешно прочитан параметр {0} со значением «{1}»", LoggerLevel.Success, task.GetFriendlyName(), raw);
								task.ResultReceive(this, new ParamTaskValue(ValueData.FromValue(info.Format, raw)));
							}
						}

						if (failure is not null)
						{
							task.ResultReceive(this, failure);
						}
					});
				}
			}

			// Задания, которые никто не выполнил
			foreach (ParamTaskInfo task in source.ToList())
			{
				source.Remove(task);
				Log.Message("Параметр {0} не поддерживается устройством «{1}»", LoggerLevel.Warning, task.GetFriendlyName(), this);
				task.Execute(this, () => { });
			}
		}

		#endregion

		#region Вложенные типы

		/// <summary>
		/// Параметр, значение которого — свойство драйвера, найденное по пути имён свойств
		/// (например, «NetPhase», «Current»: driver.NetPhase.Current).
		/// </summary>
		public sealed class DriverPropertyParamDataInfo : ParamDataInfo
		{
			public DriverPropertyParamDataInfo(
				string id,
				string name,
				ValueGroup group,
				ValueFormat format,
				ValueUnit unit,
				ParamVisualInfo visual,
				params string[] driverPropertyName) : base(id, name, group, format, unit, visual)
			{
				if (driverPropertyName is null || driverPropertyName.Length == 0)
				{
					throw new ArgumentNullException(nameof(driverPropertyName));
				}

				PropertyNames = driverPropertyName;
			}

			/// <summary>
			/// Путь свойств драйвера.
			/// </summary>
			public string[] PropertyNames { get; }

			private static object GetProperty(object source, string name)
			{
				PropertyInfo property = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)
					?? throw new MissingMemberException(source.GetType().Name, name);
				try
				{
					return property.GetValue(source);
				}
				catch (TargetInvocationException e) when (e.InnerException != null)
				{
					// Ошибка устройства должна дойти до DriverProcessing как есть
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					throw;
				}
			}

			/// <summary>
			/// Объект, которому принадлежит последнее свойство пути.
			/// </summary>
			private object GetOwner(object driver, IDictionary<string, object> cache)
			{
				object current = driver;
				for (int i = 0; i < PropertyNames.Length - 1 && current != null; i++)
				{
					string key = string.Join(".", PropertyNames, 0, i + 1);
					if (cache == null || !cache.TryGetValue(key, out object next))
					{
						next = GetProperty(current, PropertyNames[i]);
						cache?.Add(key, next);
					}
					current = next;
				}
				return current;
			}

			/// <summary>
			/// Читает значение из драйвера.
			/// </summary>
			public object GetValue(object driver, IDictionary<string, object> cache = null)
			{
				object owner = GetOwner(driver, cache);
				return owner is null ? null : GetProperty(owner, PropertyNames[PropertyNames.Length - 1]);
			}

			/// <summary>
			/// Записывает значение в драйвер, приводя его к типу свойства.
			/// </summary>
			public void SetValue(object driver, object value, IDictionary<string, object> cache = null)
			{
				object owner = GetOwner(driver, cache) ?? throw new InvalidOperationException(FullName);
				string name = PropertyNames[PropertyNames.Length - 1];
				PropertyInfo property = owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)
					?? throw new MissingMemberException(owner.GetType().Name, name);
				Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
				if (value != null && !type.IsInstanceOfType(value))
				{
					value = type.IsEnum
						? Enum.ToObject(type, Convert.ToInt64(value))
						: Convert.ChangeType(value, type);
				}
				try
				{
					property.SetValue(owner, value);
				}
				catch (TargetInvocationException e) when (e.InnerException != null)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

		/// <summary>
		/// Фабрика параметров-свойств драйвера.
		/// </summary>
		public class DriverPropertyParamDataInfoFactory : CustomParamDataInfoFactory
		{
			/// <summary>
			/// Путь свойств драйвера.
			/// </summary>
			public string[] PropertyNames { get; set; }

			protected override ParamDataInfo BuildDataInfo() =>
				new DriverPropertyParamDataInfo(IdText, Name, Group, Format, Unit, VisualInfo, PropertyNames);
		}

		#endregion
	}
}
