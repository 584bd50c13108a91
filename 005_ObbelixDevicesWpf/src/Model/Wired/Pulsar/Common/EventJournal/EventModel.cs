using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal
{
	/// <summary>
	/// Описание события журнала устройства: одиночное (один код) или парное (код начала и код окончания).
	/// </summary>
	public sealed class EventModel
	{
		/// <summary>Код начала ошибки с номером бита 0.</summary>
		private const int ERROR_START_CODE = 0xF800;

		/// <summary>Код окончания ошибки с номером бита 0.</summary>
		private const int ERROR_END_CODE = 0xFC00;

		private EventModel(CategoryKind category, string group, string name, int startCode, int? endCode, string description, string shortName)
		{
			Category = category;
			Group = group;
			Name = name;
			StartCode = (ushort)startCode;
			EndCode = (ushort?)endCode;
			Description = description;
			ShortName = shortName;
		}

		public CategoryKind Category { get; }

		/// <summary>Группа (например, «Прибор», «Датчики»).</summary>
		public string Group { get; }

		public string Name { get; }

		/// <summary>Код события (для парного — код начала).</summary>
		public ushort StartCode { get; }

		/// <summary>Код окончания парного события.</summary>
		public ushort? EndCode { get; }

		public bool IsPaired => EndCode.HasValue;

		public string Description { get; }

		/// <summary>Краткое обозначение (например, «П0»).</summary>
		public string ShortName { get; }

		public static EventModel CreateSingle(string group, string name, int code, string description, CategoryKind category, string shortName = null) =>
			new EventModel(category, group, name, code, null, description, shortName);

		public static EventModel CreatePaired(CategoryKind category, string group, string name, int startCode, int endCode, string description = null, string shortName = null) =>
			new EventModel(category, group, name, startCode, endCode, description, shortName);

		/// <summary>
		/// Ошибка с номером бита: начинается кодом 0xF800 + бит, заканчивается кодом 0xFC00 + бит.
		/// </summary>
		public static EventModel CreateError(string group, string name, int bit, CategoryKind category, string description = null, string shortName = null) =>
			CreatePaired(category, group, name, ERROR_START_CODE + bit, ERROR_END_CODE + bit, description, shortName);
	}
}
