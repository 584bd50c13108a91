/*
 * Defines the model for a three-phase electricity meter. A private factory node identifies a
 * connected device and writes properties into storage: the modification, the energy registration
 * type, pulse-input availability and the interval archive type. The model's constructor later
 * reads those properties back, together with the firmware version, and from them builds
 * dashboards, event-journal groups, relay criteria and a vector diagram. Static tables turn each
 * journal event's 4-byte payload into text, and the nested Params class builds every parameter
 * descriptor once. The FeatureN_53 and Feature_116 properties decide which events, relay groups,
 * parameters and menu items a device gets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Commands;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter;
using Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig.Components;
using MenuConfigModel = Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig.Components.MenuConfigModel;
using static Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.RelayConfigModel;
using static Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.VectorDiagramModel;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using EventJournalWpf = Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.EventJournalModel;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectroMeter
{
	/// <summary>
	/// Serves the product codes passed to identification (22, 53 and 116). Most optional behaviour
	/// is gated either on Version.Product or on the hardware-based feature properties near the end
	/// of the class, and the two checks are not interchangeable.
	/// </summary>
	public sealed class ThreePhaseElectroMeterModel : ElectroMeterModel, IVisualParamProvider
	{
		/// <summary>
		/// Static field initializers run in textual order. This field and
		/// isPulseInputAvailableProperty must therefore stay above Info, which passes both to its
		/// constructor. If they were declared below Info, Info would receive null for them.
		/// </summary>
		private static readonly ModificationPropertyInfoNode modificationProperty = new ModificationPropertyInfoNode("518de6ab-9161-42cb-a5a7-ac09934a1ad0");
		/// <summary>
		/// Defaults to false. Identification sets it only for products 53 and 116, from whether the
		/// telesignalization-input read returned a non-null result. The constructor reads it to
		/// decide whether the input dashboard is added.
		/// </summary>
		private static readonly BoolPropertyDeviceInfo isPulseInputAvailableProperty = new BoolPropertyDeviceInfo("ea6d571a-3903-4767-ad16-0ec4b7cce096", false);
		/// <summary>
		/// Registration point for this model. Its node creates instances from stored properties and
		/// runs both device and property identification.
		/// </summary>
		public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("b3824f70-be36-478b-b868-71110d3d5c17", modificationProperty, isPulseInputAvailableProperty);

		/// <summary>
		/// Every event decoder calls this first. A null payload throws ArgumentNullException and
		/// any length other than 4 throws ArgumentOutOfRangeException. Even decoders that ignore
		/// the bytes therefore reject a malformed record instead of silently showing only a name.
		/// </summary>
		private static void RawCheck(byte[] raw)
		{
			if (raw == null)
			{
				throw new ArgumentNullException(nameof(raw));
			}
			if (raw.Length != 4)
			{
				throw new ArgumentOutOfRangeException(nameof(raw));
			}
		}

		/// <summary>
		/// First event group, which the constructor always adds to the journal. Each entry pairs an
		/// event index with a display name, a category and a decoder that turns the 4-byte payload
		/// into detail text, or null when there is nothing to add. Across this array and
		/// eventJournalTypes2, 3 and 5, indices 0 to 59 each appear exactly once. Index 12 is the
		/// only one below 39 that is not here; it lives in eventJournalTypes2.
		/// </summary>
		private static readonly EventJournalWpf.EventInfo[] eventJournalTypes =
		{
			new EventJournalWpf.EventInfo(5, "Вскpытие счетчика", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(1, "Самодиагностика неуспешно", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				// All four bytes are read as one unsigned 32-bit flag word and expanded through
				// ErrorMask with ", " between names. An empty expansion becomes null, so the
				// journal shows no empty detail.
				string errors = ErrorsToString(BitConverter.ToUInt32(e, 0), ErrorMask, ", ");
				if (!string.IsNullOrEmpty(errors))
				{
					return errors;
				}
				return null;
			}),
			new EventJournalWpf.EventInfo(11, "Попытка несанкциониpованного доступа", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				// Byte 0 is shown as a two-digit hex code and bytes 1–2 as a 16-bit parameter;
				// byte 3 is ignored. BitConverter follows machine byte order. On a little-endian
				// machine, bytes 05 34 12 00 give "Код 0x05, параметр 0x1234".
				return $"Код 0x{e[0]:X2}, параметр 0x{BitConverter.ToUInt16(e, 1):X2}";
			}),
			new EventJournalWpf.EventInfo(0, "Воздействие магнитного поля", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(2, "Изменение схемы подключения", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				// Only byte 0 is used. The label array leaves positions 0–3 null and names phases
				// C, B and A at positions 4–6. An empty result string means no phase label was
				// produced, and the decoder then returns null rather than an empty direction
				// message.
				string phases = Bitmask.ToStringFriendly(e[0], 8, new[] { null, null, null, null, "Фаза C", "Фаза B", "Фаза A" });
				if (phases.Length > 0)
				{
					return $"Ошибка направления - {phases}";
				}
				return null;
			}),
			new EventJournalWpf.EventInfo(13, "Открытие клеммной колодки", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(36, "Фаза A. Ненулевой ток без напряжения", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				// Current is an unsigned 32-bit count of ten-thousandths of an ampere. A raw 12345
				// prints as 1.2345 А, with the decimal separator taken from the current culture.
				// Phases B and C below use the same scaling.
				return $"{BitConverter.ToUInt32(e, 0) / 10000f:F4} А";
			}),
			new EventJournalWpf.EventInfo(37, "Фаза B. Ненулевой ток без напряжения", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt32(e, 0) / 10000f:F4} А";
			}),
			new EventJournalWpf.EventInfo(38, "Фаза C. Ненулевой ток без напряжения", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt32(e, 0) / 10000f:F4} А";
			}),
			new EventJournalWpf.EventInfo(15, "Фаза A. Напряжение выше уставки НДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				// Voltage is an unsigned 16-bit count of hundredths of a volt in bytes 0–1; bytes
				// 2–3 are ignored. A raw 23012 prints as 230.12 В. The same decoding repeats for
				// every voltage-threshold event of phases A, B and C that follows.
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(14, "Фаза A. Напряжение выше уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(17, "Фаза A. Напряжение ниже уставки НДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(16, "Фаза A. Напряжение ниже уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(19, "Фаза B. Напряжение выше уставки НДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(18, "Фаза B. Напряжение выше уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(21, "Фаза B. Напряжение ниже уставки НДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(20, "Фаза B. Напряжение ниже уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(23, "Фаза C. Напряжение выше уставки НДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(22, "Фаза C. Напряжение выше уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(25, "Фаза C. Напряжение ниже уставки НДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(24, "Фаза C. Напряжение ниже уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(27, "Частота сети выше уставки НДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				// Frequency uses the same hundredths scaling as voltage: a raw 5012 prints as
				// 50.12 Гц.
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} Гц";
			}),
			new EventJournalWpf.EventInfo(26, "Частота сети выше уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} Гц";
			}),
			new EventJournalWpf.EventInfo(29, "Частота сети ниже уставки НДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} Гц";
			}),
			new EventJournalWpf.EventInfo(28, "Частота сети ниже уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} Гц";
			}),
			new EventJournalWpf.EventInfo(30, "Фаза A. Ток выше уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				// Current-threshold events reuse the ten-thousandths-of-an-ampere scaling of the
				// current-without-voltage events above.
				return $"{BitConverter.ToUInt32(e, 0) / 10000f:F4} А";
			}),
			new EventJournalWpf.EventInfo(31, "Фаза B. Ток выше уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt32(e, 0) / 10000f:F4} А";
			}),
			new EventJournalWpf.EventInfo(32, "Фаза C. Ток выше уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt32(e, 0) / 10000f:F4} А";
			}),
			new EventJournalWpf.EventInfo(33, "Фаза A. Мощность выше уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				// Power is read as a signed 32-bit count of thousandths of a watt, so its sign is
				// kept. A raw −1500 prints as −1.500 Вт, and 2500000 prints as 2500.000 Вт.
				return $"{BitConverter.ToInt32(e, 0) / 1000f:F3} Вт";
			}),
			new EventJournalWpf.EventInfo(34, "Фаза B. Мощность выше уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToInt32(e, 0) / 1000f:F3} Вт";
			}),
			new EventJournalWpf.EventInfo(35, "Фаза C. Мощность выше уставки ПДЗ", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToInt32(e, 0) / 1000f:F3} Вт";
			}),
			new EventJournalWpf.EventInfo(4, "Включение/выключение питания", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				// Byte 0 is passed with an 8-bit width but only two labels, one for the main
				// supply and one for the reserve supply.
				return Bitmask.ToStringFriendly(e[0], 8, new[] { "Основное питание", "Резервное питание" });
			}),
			new EventJournalWpf.EventInfo(9, "Смена даты/вpемени", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(8, "Коppекция вpемени", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				// Byte 0 is reinterpreted as signed so that a correction can be negative. Byte
				// 0xFE shows as −2 секунд and 0x05 as 5 секунд.
				return $"{(SByte)e[0]} секунд";
			}),
			new EventJournalWpf.EventInfo(7, "Пеpезагpузка", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				// Byte 0 holds restart-cause flags. The six labels are passed through exactly as
				// written.
				return Bitmask.ToStringFriendly(e[0], 8, new[] { "PORF", "IWDGF", "ILLOPF", "SWIMF", "WWDGF", "BORF" });
			}),
			new EventJournalWpf.EventInfo(6, "Самодиагностика успешно", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(10, "Перепрограммирование счетчика", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				// Uses the same layout as the unauthorized-access event: byte 0 as a hex code and
				// bytes 1–2 as a 16-bit parameter.
				return $"Код 0x{e[0]:X2}, параметр 0x{BitConverter.ToUInt16(e, 1):X2}";
			}),
			new EventJournalWpf.EventInfo(3, "Обнуление данных", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				// Byte 0 selects what was cleared. Values 0–3 name tariffs 1–4, so 2 gives "Тариф
				// 3". Value 4 means all journals, and values of 5 or more name a single journal
				// through the search below.
				byte idx = e[0];
				if (idx < 4)
				{
					return $"Тариф {idx + 1}";
				}
				else if (idx == 4)
				{
					return "Отчистка ЖС - Все журналы";
				}

				// Values below 5 have already returned above, so this byte subtraction cannot wrap
				// around.
				idx -= 5;
				// Clear-journal codes from 5 up name a journal by event index minus 5. For
				// example, code 8 maps to event index 3. The lookup searches every group and
				// returns null when no match is found.
				foreach (var evt in eventJournalTypes.Concat(eventJournalTypes2).Concat(eventJournalTypes3).Concat(eventJournalTypes5))
				{
					// The lambda runs only when an event is decoded, after every static array has
					// been initialized. That is why it can read eventJournalTypes2, 3 and 5, which
					// are declared below this array, without finding them null.
					if (evt.Index == idx)
					{
						return $"Отчистка ЖС - {evt.Name}";
					}
				}
				// Reached when the computed index matches no event in any group. Code 200 maps to
				// 195, for example, and no group defines that index.
				return null;
			})
		};

		/// <summary>
		/// Second group, added only when Feature1_53 or Feature_116 holds. It holds index 12 and
		/// indices 39 to 47.
		/// </summary>
		private static readonly EventJournalWpf.EventInfo[] eventJournalTypes2 =
		{
			new EventJournalWpf.EventInfo(39, "Снижение коэффициента мощности", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				// Bytes 0–1 are a signed 16-bit count of thousandths, shown without a unit. A raw
				// 850 prints as 0.850, and −200 prints as −0.200.
				return $"{BitConverter.ToInt16(e, 0) / 1000f:F3}";
			}),
			new EventJournalWpf.EventInfo(12, "Отключение потребителя", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				// The low 16 bits are read as one word and passed with ten labels covering the
				// disconnect reasons.
				return Bitmask.ToStringFriendly(BitConverter.ToUInt16(e, 0), 16, new[] { "REMOTE", "POWER", "ENERGY", "VOLTAGE", "CASE", "SOCKET", "MAGSW", "^I", "^T", "^ΔI" });
			}),
			new EventJournalWpf.EventInfo(40, "Фаза A. Пропадание напряжения", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				// Voltage-loss events use the hundredths-of-a-volt scaling of the threshold
				// events.
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(41, "Фаза B. Пропадание напряжения", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(42, "Фаза C. Пропадание напряжения", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				return $"{BitConverter.ToUInt16(e, 0) / 100f:F2} В";
			}),
			new EventJournalWpf.EventInfo(43, "Ошибка последовательности фаз", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				// Events whose payload carries no detail still pass through RawCheck and return
				// null, so only the event name is shown.
				return null;
			}),
			new EventJournalWpf.EventInfo(44, "Фаза A. Экспорт энергии", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(45, "Фаза B. Экспорт энергии", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(46, "Фаза C. Экспорт энергии", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(47, "Событие импульсных входов/реле", EventJournalWpf.EventInfo.CategoryKind.Critical, e =>
			{
				RawCheck(e);
				// The 16-bit word is labelled with inputs 1–2 at positions 0–1 and relays 1–2 at
				// positions 8–9. The six positions between them carry empty strings, not null.
				return Bitmask.ToStringFriendly(BitConverter.ToUInt16(e, 0), 16, new[] { "Вход 1", "Вход 2", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "Реле 1", "Реле 2" });
			})
		};

		/// <summary>
		/// Third group, added only with Feature4_53 or Feature_116. It holds the
		/// transformation-ratio change and the per-phase overvoltage and dip events, indices 48 to
		/// 54.
		/// </summary>
		private static readonly EventJournalWpf.EventInfo[] eventJournalTypes3 =
		{
			new EventJournalWpf.EventInfo(48, "Смена коэффициента трансформации", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				// Both ratios are unsigned 16-bit values shown unscaled: bytes 0–1 give the
				// voltage ratio and bytes 2–3 the current ratio.
				return $"Напряжение: {BitConverter.ToUInt16(e, 0)}, Ток: {BitConverter.ToUInt16(e, 2)}";
			}),
			new EventJournalWpf.EventInfo(49, "Фаза A. Перенапряжение", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(50, "Фаза B. Перенапряжение", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(51, "Фаза C. Перенапряжение", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(52, "Фаза A. Провал напряжения", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(53, "Фаза B. Провал напряжения", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(54, "Фаза C. Провал напряжения", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				return null;
			})
		};

		/// <summary>
		/// Fourth group, added only with Feature5_53 or Feature_116. It holds indices 55 to 59.
		/// </summary>
		private static readonly EventJournalWpf.EventInfo[] eventJournalTypes5 =
		{
			new EventJournalWpf.EventInfo(55, "Изменение пользовательского пароля", EventJournalWpf.EventInfo.CategoryKind.Other, e =>
			{
				RawCheck(e);
				return null;
			}),
			new EventJournalWpf.EventInfo(56, "Изменение качества сети", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				// Byte 0 is labelled with eight network-quality flags; two of the positions carry
				// the same "неизвестно" label.
				return Bitmask.ToStringFriendly(e[0], 8, new[] { "снижение напряжения более 10%", "неизвестно", "неизвестно", "повышение напряжения более 10%", "снижение частоты более 0.4 Гц", "снижение частоты более 0.2 Гц", "увеличение частоты более 0.2 Гц", "увеличение частоты более 0.4 Гц" });
			}),
			new EventJournalWpf.EventInfo(57, "Фаза A. Медленное изменение напряжения", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				// Signed 16-bit hundredths of a percent, rounded to two places and printed without
				// a fixed format. A raw −125 gives −1.25 % and 500 gives 5 %.
				double value = Math.Round(BitConverter.ToInt16(e, 0) / 100.0, 2);
				return $"{value} %";
			}),
			new EventJournalWpf.EventInfo(58, "Фаза B. Медленное изменение напряжения", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				double value = Math.Round(BitConverter.ToInt16(e, 0) / 100.0, 2);
				return $"{value} %";
			}),
			new EventJournalWpf.EventInfo(59, "Фаза C. Медленное изменение напряжения", EventJournalWpf.EventInfo.CategoryKind.Quality, e =>
			{
				RawCheck(e);
				double value = Math.Round(BitConverter.ToInt16(e, 0) / 100.0, 2);
				return $"{value} %";
			})
		};

		/// <summary>
		/// Stores the modification inside the device's property storage as text.
		/// </summary>
		private sealed class ModificationPropertyInfoNode : PropertyDeviceInfo<ThreePhaseElectroMeterDriver.ModificationInfo>
		{
			public ModificationPropertyInfoNode(string /*!*/ name) : base(name)
			{
				// Nop
			}

			/// <summary>
			/// A null modification serializes to an empty string.
			/// </summary>
			public override string SeriaizeGeneric(ThreePhaseElectroMeterDriver.ModificationInfo value) => value?.ToString() ?? string.Empty;

			/// <summary>
			/// When Parse returns null, the property's default is used instead. The model
			/// constructor throws if the stored value it later reads is still null.
			/// </summary>
			public override ThreePhaseElectroMeterDriver.ModificationInfo DeserializeGeneric(string data) => ThreePhaseElectroMeterDriver.ModificationInfo.Parse(data) ?? DefaultValueGeneric;
		}

		/// <summary>
		/// Keys 0 to 19 name the self-diagnostic error bits. GetErrorMask returns this same
		/// instance, and the failed self-diagnostic event expands its flag word through it.
		/// </summary>
		public static Dictionary<byte, string> ErrorMask = new Dictionary<byte, string>
		{
			[0] = "Сброс ОЗУ",
			[1] = "Батарея питания",
			[2] = "Ошибка памяти",
			[3] = "Ошибка калибровки",
			[4] = "Магнит",
			[5] = "Часовой резонатор",
			[6] = "Резонатор МК",
			[7] = "Ошибка измерителя",
			[8] = "Ошибка часов",
			[9] = "Время смены TP",
			[10] = "Ошибка тарифного накопителя",
			[11] = "Критическая ошибка показаний",
			[12] = "Вскрытие корпуса",
			[13] = "Ошибка подключения",
			[14] = "Ошибка реле",
			[15] = "Ошибка чередования фаз",
			[16] = "Вскрытие колодки",
			[17] = "Ошибка радио",
			[18] = "Качество сети",
			[19] = "Целостность ПО"
		};

		/// <summary>
		/// Factory node behind Info. It creates the model from stored properties and, through
		/// IIdentifyDeviceInfo, reads those properties from a connected device.
		/// </summary>
		private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
		{
			public PrivateFactoryInfoNode(string name, params PropertyDeviceInfo[] childs) : base(name, childs)
			{
				// Nop
			}

			/// <summary>
			/// The model's constructor is private, so this override is the only way an instance is
			/// created.
			/// </summary>
			protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage /*!*/ storage) => new ThreePhaseElectroMeterModel(storage);

			/// <summary>
			/// Runs the shared identification first; everything after that happens in one driver
			/// session. Products 53 and 116 additionally get their energy registration type and
			/// pulse-input availability. For every product the memory size is then read, and only
			/// memory of at least Megabyte1 leads on to reading the interval archive type. Each
			/// value read is written into propertyScope, where the constructor and ParamSet later
			/// find it.
			/// </summary>
			IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel /*!*/ context, PropertyDeviceInfoScope /*!*/ propertyScope)
			{
				// Базовая проверка
				var baseResult = IdentifyDevice(context, propertyScope, modificationProperty, Info, 22, 53, 116);
				if (!(baseResult is SuccessIdentifyDeviceFeedback))
				{
					return baseResult;
				}

				// Обнаружение изделия
				var device = (PulsarDeviceModel)context;
				// Created once outside the delegate, so every read below goes through the same
				// driver instance.
				var driver = device.CreateDriver<ThreePhaseElectroMeterDriver>();
				var result = device.DriverProcessing(delegate
				{
					// The product code is taken from the version that base identification has
					// already stored in propertyScope.
					var product = propertyScope.Get(PulsarIotDeviceModel.VersionProperty).Product;
					if (product == 53 || product == 116) // TRM-53
					{
						Log.Message("Чтение типа регистрации энергии устройства «{0}»...", LoggerLevel.Information, device);
						var energyRegistrationType = driver.NetEnergyRegistrationType;
						var energyRegistrationTypeText = EnumHelper<ElectroMeterDriver.EnergyRegistrationType>.FriendlyName(energyRegistrationType);
						Log.Message("Успешно прочитан тип регистрации энергии устройства «{0}»", LoggerLevel.Success, energyRegistrationTypeText);
						// Stored for later use. ParamSet and the menu builder compare it with
						// DualDirection to decide whether reverse-energy items are shown.
						propertyScope[energyRegistrationTypeProperty] = energyRegistrationType;

						try
						{
							// Чтение наличия входов телесигнализации
							Log.Message("Чтение состояния входов телесигнализации устройства «{0}»...", LoggerLevel.Information, device);
							// A non-null result marks the pulse inputs as present.
							var inputsInfo = driver.NetTelesignalizationInputs;
							Log.Message("Прочитано состояние входов телесигнализации устройства", LoggerLevel.Success);
							propertyScope[isPulseInputAvailableProperty] = inputsInfo != null;
						}
						catch
						{
							// Any exception from the input read is swallowed and recorded as no
							// pulse inputs. Identification therefore continues on devices that
							// lack this feature.
							propertyScope[isPulseInputAvailableProperty] = false;
						}
					}

					Log.Message("Чтение объёма памяти устройства «{0}»...", LoggerLevel.Information, device);
					var eepromSize = driver.NetEepromCapacity;
					Log.Message("Успешно прочитан объём памяти «{0}»", LoggerLevel.Success, eepromSize.FriendlyName());
					// Memory below Megabyte1 ends the delegate early, so no interval archive type
					// is written into propertyScope for such devices.
					if (eepromSize < ElectroMeterDriver.EepromCapacity.Megabyte1)
					{
						// не прочитался объем памяти, выходим
						return;
					}

					// Чтение типа архива
					Log.Message("Чтение типа интервального архива «{0}»...", LoggerLevel.Information, device);
					var intervalArchiveType = driver.NetIntervalArchiveType;
					Log.Message("Успешно прочитан тип интервального архива «{0}»", LoggerLevel.Success, intervalArchiveType.GetDescription());
					// Read later by the constructor and ParamSet through IntervalArchiveType to
					// add archive rows and archive parameter kinds.
					propertyScope[intervalArchiveTypeProperty] = intervalArchiveType;
				});

				// If DriverProcessing returns a non-null value, the method returns null feedback.
				// Otherwise it returns the successful base feedback.
				return result != null ? null : baseResult;
			}

			/// <summary>
			/// Only modificationProperty can be identified here; any other property throws
			/// NotSupportedException.
			/// </summary>
			IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
			{
				var device = (PulsarDeviceModel)context;
				var driver = device.CreateDriver<ThreePhaseElectroMeterDriver>();
				IdentifyPropertyFeedback feedback = null;

				if (ReferenceEquals(property, modificationProperty))
				{
					device.DriverProcessing(delegate
					{
						Log.Message("Чтение модификации устройства «{0}»...", LoggerLevel.Information, device);
						// A null reading logs an error and leaves feedback null, and that null is
						// what the caller receives.
						var result = driver.NetModification;
						if (result == null)
						{
							Log.Message("Не удалось определить модификацию устройства!", LoggerLevel.Error);
							return;
						}

						feedback = new SuccessIdentifyPropertyFeedback(result);
						Log.Message("Успешно прочитана модификация «{0}»", LoggerLevel.Success, result.FriendlyName);
					});

					return feedback;
				}

				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Builds every view from the stored modification and version. Every modification switch
		/// below throws ArgumentOutOfRangeException on an unlisted value, so an unknown variant
		/// fails construction instead of showing blank fields. Relay criteria and commands are set
		/// up only when the modification has a relay.
		/// </summary>
		private ThreePhaseElectroMeterModel(PropertyDeviceInfoStorage /*!*/ storage) : base(storage)
		{
			// The modification is required. A missing value throws InvalidOperationException
			// before any view is built.
			Modification = storage.Get(modificationProperty) ?? throw new InvalidOperationException();

			// Products 53 and 116 share one icon; every other product gets the other icon.
			int product = Version.Product;
			if (product == 53 || product == 116) // TRM-53
			{
				summaryInfo.IconName = "053";
			}
			else
			{
				summaryInfo.IconName = "022";
			}

			var dashboardSpec = new DashboardModel
			{
				Name = "Характеристики"
			};
			// Placed at index 1 of the summary dashboards, after the first one already present.
			summaryInfo.Dashboards.Insert(1, dashboardSpec);
			dashboardSpec.Add("Количество тарифов", "4");
			var item = dashboardSpec.Add("Напряжение");
			// The meter type chooses the printed nominal voltage. The same two variants also
			// decide nominalVoltage for the vector diagram further down.
			switch (Modification.Meter)
			{
				case ThreePhaseElectroMeterDriver.ModificationInfo.MeterType.R:
					item.Content = "3 • 230 / 400 В";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.MeterType.Rt:
					item.Content = "3 • 57,7 / 100 В";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			item = dashboardSpec.Add("Класс точности актив");
			switch (Modification.ActiveAccuracy)
			{
				case ThreePhaseElectroMeterDriver.ModificationInfo.ActiveAccuracyType.S02:
					item.Content = "0,2S";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.ActiveAccuracyType.S05:
					item.Content = "0,5S";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.ActiveAccuracyType.S10:
					item.Content = "1";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			item = dashboardSpec.Add("Класс точности реактив");
			switch (Modification.ReactiveAccuracy)
			{
				case ThreePhaseElectroMeterDriver.ModificationInfo.ReactiveAccuracyType.L05:
					item.Content = "0,5";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.ReactiveAccuracyType.L10:
					item.Content = "1";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.ReactiveAccuracyType.L20:
					item.Content = "2";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			item = dashboardSpec.Add("Базовый ток");
			var item2 = dashboardSpec.Add("Максимальный ток");
			// One enum value fills both the base-current row and the maximum-current row.
			// Is5Imax60, for example, shows 5 A and 60 A, and its maximum is reused as the current
			// scale of the vector diagram.
			switch (Modification.CurrentLimit)
			{
				case ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is1Imax1p5:
					item.Content = "1 A";
					item2.Content = "1,5 A";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is1Imax7p5:
					item.Content = "1 A";
					item2.Content = "7,5 A";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is1Imax10:
					item.Content = "1 A";
					item2.Content = "10 A";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax7p5:
					item.Content = "5 A";
					item2.Content = "7,5 A";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax10:
					item.Content = "5 A";
					item2.Content = "10 A";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax60:
					item.Content = "5 A";
					item2.Content = "60 A";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax80:
					item.Content = "5 A";
					item2.Content = "80 A";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax100:
					item.Content = "5 A";
					item2.Content = "100 A";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is10Imax80:
					item.Content = "10 A";
					item2.Content = "80 A";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is10Imax100:
					item.Content = "10 A";
					item2.Content = "100 A";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			item = dashboardSpec.Add("Интерфейс");
			switch (Modification.Interface)
			{
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.No:
					item.Content = "Нет";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.Rs485:
					item.Content = "RS-485";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.MBus:
					item.Content = "M-Bus";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.Iot:
					item.Content = "IoT";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.Plc:
					item.Content = "PLC";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.Optical:
					item.Content = "Оптопорт";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.GsmGprs:
					item.Content = "GSM/GPRS";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.Ethernet:
					item.Content = "Ethernet";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.Module:
					item.Content = "Модуль связи";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.PulseOutput:
					item.Content = "Импульсный выход";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.Rs485Integrated:
					item.Content = "RS-485 (внут. питание)";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.InterfaceType.LoRaWan:
					item.Content = "LoRa WAN";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			item = dashboardSpec.Add("Тип ЖКИ");
			switch (Modification.Lcd)
			{
				case ThreePhaseElectroMeterDriver.ModificationInfo.LcdType.WideTemperature:
					item.Content = "-40...+60 °C";
					break;
				case ThreePhaseElectroMeterDriver.ModificationInfo.LcdType.WideTemperatureWithDag:
					item.Content = "-20...+60 °C";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			// A boolean in the modification, so no switch is needed and no value can fail.
			dashboardSpec.Add("Наличие реле", Modification.Relay ? "Да" : "Нет");
			item = dashboardSpec.Add("Настраиваемый архив");
			// With no interval archive type stored, the row reads "Нет".
			item.Content = IntervalArchiveType is not null ? IntervalArchiveType.Value.GetDescription() : "Нет";
			item = dashboardSpec.Add("Поддержка DLMS/СПОДЭС");
			// IsDLMSSupport is derived from the version's modification number, not from
			// Modification.
			item.Content = IsDLMSSupport ? "Да" : "Нет";
			item = dashboardSpec.Add("Контроль нейтрали");
			// The same flag also decides whether neutral current appears in ParamSet and under the
			// vector diagram.
			item.Content = Modification.IsNeutralChannelMeterSupport ? "Да" : "Нет";

			// Входы с телесигнализацией (TRM-53)
			var inputDashboard = new DashboardModel
			{
				Name = "Входы телесигнализации"
			};
			inputDashboard.Add("Импульсный вход 1");
			inputDashboard.Add("Импульсный вход 2");
			// The refresh command rebuilds both rows before reading. A failed read therefore
			// leaves blank rows rather than the previous states.
			inputDashboard.RefreshCommand = new AsyncCommand(async () =>
			{
				// Очищаем дашборд в любом случае
				inputDashboard.Items.Clear();
				inputDashboard.Add("Импульсный вход 1");
				inputDashboard.Add("Импульсный вход 2");

				// Читаем состояния входов телесигнализации
				ThreePhaseElectroMeterDriver.TelesignalizationInputsInfo inputsInfo = null;
				// The delegate runs inside a connection task. inputsInfo stays null when the read
				// does not complete.
				await CreateConnectionTask(delegate
				{
					var driver = CreateDriver();
					Log.Message("Чтение состояния входов телесигнализации устройства «{0}»...", LoggerLevel.Information, this);
					inputsInfo = driver.NetTelesignalizationInputs;
					Log.Message("Успешно прочитано состояние входов телесигнализации устройства", LoggerLevel.Success);
				});

				// Обработка AsyncCommand
				inputDashboard.RefreshCommand.AsyncFinalize();
				// AsyncFinalize is called before this check, so the command is finalized on both
				// the success path and the early return.
				if (inputsInfo == null)
				{
					// нет кода ошибки, но ничего не понятно, выходим
					return;
				}

				// Items 0 and 1 are the two rows re-added at the start of the refresh, in the same
				// order.
				inputDashboard.Items[0].Content = inputsInfo.IsPulseInput1Closed ? "Замкнуто" : "Разомкнуто";
				inputDashboard.Items[1].Content = inputsInfo.IsPulseInput2Closed ? "Замкнуто" : "Разомкнуто";
			});

			// Наличие импульсных входов
			if (Version.Product == 53 || Version.Product == 116)
			{
				// The dashboard is built for every product but shown only for products 53 and 116,
				// and only when identification recorded pulse inputs.
				if (Storage.Get(isPulseInputAvailableProperty))
				{
					summaryInfo.Dashboards.Add(inputDashboard);
				}
			}

			// Журнал ошибок
			summaryInfo.Dashboards.Add(errorsInfoDashboard);

			// События (журнал событий)
			eventJournal.AddEvents(eventJournalTypes);
			// Journal groups are added cumulatively by firmware feature; hardware 116 gets all
			// four.
			if (Feature1_53 || Feature_116)
			{
				eventJournal.AddEvents(eventJournalTypes2);
			}
			if (Feature4_53 || Feature_116)
			{
				eventJournal.AddEvents(eventJournalTypes3);
			}
			if (Feature5_53 || Feature_116)
			{
				eventJournal.AddEvents(eventJournalTypes5);
			}

			// Критерии отключения потребителя и встроенное реле
			if (Modification.Relay)
			{
				// С отключением по датчикам
				if (Feature1_53 || Feature_116)
				{
					// The unlock option and sensor groups 4–6 need Feature1_53 or Feature_116.
					// These groups have no parameters, only an active flag.
					relayConfig.SupportUnlock = true;

					// Отключение при вскрытии корпуса
					var group = new CriteriaGroup(4)
					{
						Name = "Отключение при вскрытии корпуса"
					};
					relayConfig.Groups.Add(group);

					// Отключение при вскрытии клеммной колодки
					group = new CriteriaGroup(5)
					{
						Name = "Отключение при вскрытии клеммной колодки"
					};
					relayConfig.Groups.Add(group);

					// Отключение при детектировании воздействия магнитного поля
					group = new CriteriaGroup(6)
					{
						Name = "Отключение при детектировании воздействия магнитного поля"
					};
					relayConfig.Groups.Add(group);
				}

				// Базовые отключения всех приборов
				var powerGroup = new CriteriaGroup(3)
				{
					Name = "Ограничение по напряжению"
				};
				relayConfig.Groups.Add(powerGroup);
				// Read-only in the UI. The read command fills it from the device, and the write
				// command sends no value for it; only the group's active bit is written.
				powerGroup.Params.Add(new CriteriaParam("Напряжение отключения [В]", 265, 330, 3)
				{
					IsReadonly = true  // нам не дают его настраивать
				});

				// Each group index doubles as its bit position in the enabled-state mask used by
				// the read and write commands.
				var powerGroup1 = new CriteriaGroup(1)
				{
					Name = "Ограничение по мощности"
				};
				relayConfig.Groups.Add(powerGroup1);
				for (int i = 1; i <= 4; i++)
				{
					// Added in tariff order, so Params[0] to Params[3] map to tariffs 1 to 4 in
					// the read and write commands.
					powerGroup1.Params.Add(new CriteriaParam($"Активная мощность по тарифу {i} [Вт]", 0, 78000, 0));
				}

				powerGroup = new CriteriaGroup(2)
				{
					Name = "Ограничение по энергии"
				};
				relayConfig.Groups.Add(powerGroup);
				for (int i = 1; i <= 4; i++)
				{
					// The upper bound 42949672.95 equals the largest unsigned 32-bit value,
					// 4294967295, read as hundredths.
					powerGroup.Params.Add(new CriteriaParam($"Активная энергия по тарифу {i} [кВт•ч]", 0, 42949672.95, 2));
				}

				// Критерии доступные в новых версиях
				if (Feature7_53 || Feature_116)
				{
					// Отключение по превышению тока
					var group = new CriteriaGroup(7)
					{
						Name = "Отключение по превышению тока"
					};
					relayConfig.Groups.Add(group);

					// Groups 7 and 9 each carry one parameter, which the commands address as
					// Params[0]. Group 8 carries none.
					group.Params.Add(new CriteriaParam("Ток отключения реле [А]", 1, 100, 3));

					// Отключение по превышению температуры
					// Встроенная поддержка, ничего не настраивается
					group = new CriteriaGroup(8)
					{
						Name = "Отключение по превышению температуры"
					};
					relayConfig.Groups.Add(group);

					// Отключение по превышению тока небаланса
					group = new CriteriaGroup(9)
					{
						Name = "Отключение по превышению тока небаланса"
					};
					relayConfig.Groups.Add(group);

					group.Params.Add(new CriteriaParam("Порог разностного тока [%]", 2, 50, 0));
				}

				// Операции
				relayConfig.ReadCommand = new AsyncCommand(async () =>
				{
					// Cleared before reading so that values from an earlier read never mix with
					// the new ones.
					relayConfig.Clear();

					// Stays true unless the delegate reaches its last line. Any failure in between
					// keeps it true, and the criteria are then cleared again after finalization.
					bool error = true;
					var driver = CreateDriver();
					await CreateConnectionTask(delegate
					{
						Log.Message("Чтение критериев отключения потреблителя устройства «{0}»...", LoggerLevel.Information, this);

						// Ограничение по напряжению (базовое)
						var power = relayConfig.GroupByIndex(3);
						// GroupByIndex finds groups by the indices given at construction. Groups 7
						// and 9 are read under the same feature test that created them, so the
						// lookups match groups that exist.
						power.Params[0].Value = driver.NetRelayCriteriaVoltage;

						// Ограничение по мощности
						power = relayConfig.GroupByIndex(1);
						// маппинг тарифа на параметр 0= T1, 1 = T2, 2 = T3, 3 = T4
						power.Params[0].Value = driver.NetRelayCriteriaActivePowerTariff1;
						power.Params[1].Value = driver.NetRelayCriteriaActivePowerTariff2;
						power.Params[2].Value = driver.NetRelayCriteriaActivePowerTariff3;
						power.Params[3].Value = driver.NetRelayCriteriaActivePowerTariff4;

						// Ограничение по энергии
						power = relayConfig.GroupByIndex(2);
						// маппинг тарифа на параметр 0 = T1, 1 = T2, 2 = T3, 3 = T4
						power.Params[0].Value = driver.NetRelayCriteriaActiveEnergyTariff1;
						power.Params[1].Value = driver.NetRelayCriteriaActiveEnergyTariff2;
						power.Params[2].Value = driver.NetRelayCriteriaActiveEnergyTariff3;
						power.Params[3].Value = driver.NetRelayCriteriaActiveEnergyTariff4;

						// Отключение по превышению тока
						if (Feature7_53 || Feature_116)
						{
							power = relayConfig.GroupByIndex(7);
							// Read only where groups 7 and 9 were created, under the same feature
							// condition.
							power.Params[0].Value = driver.NetRelayCriteriaMaximumCurrent;
						}

						// Отключение по превышению тока небаланса
						if (Feature7_53 || Feature_116)
						{
							power = relayConfig.GroupByIndex(9);
							power.Params[0].Value = driver.NetRelayCriteriaMaximumDifferencedCurrent;
						}

						// Выбранные критерии
						ulong netRelayEnabledState = driver.NetRelayEnabledState;
						// Every group's active flag comes from its own bit of the device mask
						// through IndexTest, and its state is reset to Unknown.
						foreach (var pg in relayConfig.Groups)
						{
							pg.State = CriteriaState.Unknown;
							pg.IsActive = pg.IndexTest(netRelayEnabledState);
						}

						Log.Message("Успешно прочитаны критерии отключения потреблителя", LoggerLevel.Success);
						error = false;
					});

					// Обработка AsyncCommand
					relayConfig.ReadCommand.AsyncFinalize();
					if (error)
					{
						relayConfig.Clear();
					}
				});

				// Sends the tariff limits, the current limits and the enabled mask inside
				// DriverProcessingPrivileged, all within one connection task.
				relayConfig.WriteCommand = new AsyncCommand(async () =>
				{
					var driver = CreateDriver();
					await CreateConnectionTask(delegate
					{
						// Wraps every write, so each driver setter below runs through the
						// privileged processing path.
						DriverProcessingPrivileged(delegate
						{
							Log.Message("Запись критериев отключения потреблителя устройству «{0}»...", LoggerLevel.Information, this);

							// Ограничение по напряжению (базовое)
							var power = relayConfig.GroupByIndex(3);

							// Ограничение по мощности
							power = relayConfig.GroupByIndex(1);
							// маппинг тарифа на параметр 0 = T1, 1 = T2, 2 = T3, 3 = T4
							driver.NetRelayCriteriaActivePowerTariff1 = power.Params[0].Value;
							driver.NetRelayCriteriaActivePowerTariff2 = power.Params[1].Value;
							driver.NetRelayCriteriaActivePowerTariff3 = power.Params[2].Value;
							driver.NetRelayCriteriaActivePowerTariff4 = power.Params[3].Value;

							// Ограничение по энергии
							power = relayConfig.GroupByIndex(2);
							// маппинг тарифа на параметр 0 = T1, 1 = T2, 2 = T3, 3 = T4
							driver.NetRelayCriteriaActiveEnergyTariff1 = power.Params[0].Value;
							driver.NetRelayCriteriaActiveEnergyTariff2 = power.Params[1].Value;
							driver.NetRelayCriteriaActiveEnergyTariff3 = power.Params[2].Value;
							driver.NetRelayCriteriaActiveEnergyTariff4 = power.Params[3].Value;

							// Отключение по превышению тока
							if (Feature7_53 || Feature_116)
							{
								power = relayConfig.GroupByIndex(7);
								driver.NetRelayCriteriaMaximumCurrent = power.Params[0].Value;
							}

							// Отключение по превышению тока небаланса
							if (Feature7_53 || Feature_116)
							{
								power = relayConfig.GroupByIndex(9);
								// The unbalance threshold is narrowed to a byte; its parameter
								// range of 2 to 50 fits.
								driver.NetRelayCriteriaMaximumDifferencedCurrent = (Byte)power.Params[0].Value;
							}

							// The mask is rebuilt from the active groups only. With groups 1, 3
							// and 7 active it becomes 2 + 8 + 128 = 138.
							var enabled = (UInt64)0;
							foreach (var pg in relayConfig.Groups.Where(g => g.IsActive))
							{
								enabled |= ((UInt64)(1 << pg.Index));
							}
							// Written after all limits have been sent.
							driver.NetRelayEnabledState = enabled;

							Log.Message("Успешно записаны критерии отключения потреблителя", LoggerLevel.Success);
						});
					});

					// Обработка AsyncCommand
					relayConfig.WriteCommand.AsyncFinalize();
				});
			}

			// Amplitude maximum for the voltage vectors: 230 for R meters and 57 for Rt meters.
			var nominalVoltage = Modification.Meter switch
			{
				ThreePhaseElectroMeterDriver.ModificationInfo.MeterType.R => 230,
				ThreePhaseElectroMeterDriver.ModificationInfo.MeterType.Rt => 57,
				_ => throw new ArgumentOutOfRangeException()
			};

			// Amplitude maximum for the current vectors, taken from each variant's maximum
			// current; Is10Imax80 gives 80, for example.
			var nominalCurrent = Modification.CurrentLimit switch
			{
				ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is1Imax1p5 => 1.5,
				ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is1Imax7p5 => 7.5,
				ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is1Imax10 => 10,
				ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax7p5 => 7.5,
				ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax10 => 10,
				ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax60 => 60,
				ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax80 => 80,
				ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax100 => 100,
				ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is10Imax80 => 80,
				ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is10Imax100 => 100,
				_ => throw new ArgumentOutOfRangeException()
			};

			// Векторная диаграмма и таблица
			var diagram = vectorDiagram.Diagram;
			// Index i serves both as the VectorPhase value and as the index into Params.Phase, so
			// both must keep the A, B, C order.
			var vectorPhaseNames = new[] { "A", "B", "C" };
			for (var i = 0; i < vectorPhaseNames.Length; i++)
			{
				var phase = (VectorPhase)i;
				var vectors = diagram.Vectors;
				vectors.AddRange(new[]
				{
					new VectorModel(diagram, VectorKind.Voltage, phase, "Напряжение " + vectorPhaseNames[i], "U", vectorPhaseNames[i])
					{
						// The voltage vector takes only its own angle, while the current vector
						// receives both the voltage angle and the current angle.
						AmplitudeMaximum = nominalVoltage,
						AmplitudeParam = Params.Phase[i].Voltage,
						AngleParams = new[] { Params.Phase[i].VoltageAngle }
					},
					new VectorModel(diagram, VectorKind.Current, phase, "Ток " + vectorPhaseNames[i], "I", vectorPhaseNames[i])
					{
						AmplitudeMaximum = nominalCurrent,
						AmplitudeParam = Params.Phase[i].Current,
						AngleParams = new[] { Params.Phase[i].VoltageAngle, Params.Phase[i].CurrentAngle }
					}
				});
			}

			// The table gets one column per phase plus a sum column.
			var table = vectorDiagram.Table;
			foreach (var phaseName in vectorPhaseNames)
			{
				table.Columns.Add("Фаза " + phaseName);
			}
			table.Columns.Add("Сумма");
			var tableRows = table.Rows;
			// Each RowModel takes phase A's parameter as its row key, followed by cells for phases
			// A, B and C and a sum cell. Rows without a total pass null as the sum cell.
			tableRows.Add(new RowModel(Params.Phase[0].Voltage,
				new CellModel(Params.Phase[0].Voltage),
				new CellModel(Params.Phase[1].Voltage),
				new CellModel(Params.Phase[2].Voltage),
				null));
			// The linear-voltage row exists only when Feature2_53 or Feature_116 holds, matching
			// PhaseBlock.Parameters.
			if (Feature2_53 || Feature_116)
			{
				tableRows.Add(new RowModel(Params.Phase[0].VoltageLinear,
					new CellModel(Params.Phase[0].VoltageLinear),
					new CellModel(Params.Phase[1].VoltageLinear),
					new CellModel(Params.Phase[2].VoltageLinear),
					null));
			}
			tableRows.Add(new RowModel(Params.Phase[0].VoltageAngle,
				new CellModel(Params.Phase[0].VoltageAngle),
				new CellModel(Params.Phase[1].VoltageAngle),
				new CellModel(Params.Phase[2].VoltageAngle),
				null));
			tableRows.Add(new RowModel(Params.Phase[0].Current,
				new CellModel(Params.Phase[0].Current),
				new CellModel(Params.Phase[1].Current),
				new CellModel(Params.Phase[2].Current),
				null));
			tableRows.Add(new RowModel(Params.Phase[0].CurrentAngle,
				new CellModel(Params.Phase[0].CurrentAngle),
				new CellModel(Params.Phase[1].CurrentAngle),
				new CellModel(Params.Phase[2].CurrentAngle),
				null));
			// Only the four power rows have a sum cell, each backed by its Summ parameter.
			tableRows.Add(new RowModel(Params.Phase[0].ActivePower,
				new CellModel(Params.Phase[0].ActivePower),
				new CellModel(Params.Phase[1].ActivePower),
				new CellModel(Params.Phase[2].ActivePower),
				new CellModel(Params.ActivePowerSumm)));
			tableRows.Add(new RowModel(Params.Phase[0].ReactivePower,
				new CellModel(Params.Phase[0].ReactivePower),
				new CellModel(Params.Phase[1].ReactivePower),
				new CellModel(Params.Phase[2].ReactivePower),
				new CellModel(Params.ReactivePowerSumm)));
			tableRows.Add(new RowModel(Params.Phase[0].FullPower,
				new CellModel(Params.Phase[0].FullPower),
				new CellModel(Params.Phase[1].FullPower),
				new CellModel(Params.Phase[2].FullPower),
				new CellModel(Params.FullPowerSumm)));
			tableRows.Add(new RowModel(Params.Phase[0].CoeffPower,
				new CellModel(Params.Phase[0].CoeffPower),
				new CellModel(Params.Phase[1].CoeffPower),
				new CellModel(Params.Phase[2].CoeffPower),
				new CellModel(Params.CoeffPowerSumm)));

			// Extra cells under the diagram. Neutral current is added only when the modification
			// supports it, matching ParamSet.
			var cells = vectorDiagram.Params.Cells;
			cells.Add(new CellModel(Params.Frequency));
			if (Modification.IsNeutralChannelMeterSupport)
			{
				cells.Add(new CellModel(Params.NeturalCurrent));
			}
			cells.Add(new CellModel(ElectroMeterModel.Params.Temperature));
			cells.Add(new CellModel(ElectroMeterModel.Params.BatteryVoltage));
			cells.Add(new CellModel(ElectroMeterModel.Params.SerialNumber));
		}

		/// <summary>
		/// Set once in the constructor from storage and never null after construction succeeds.
		/// </summary>
		public ThreePhaseElectroMeterDriver.ModificationInfo Modification { get; private set; }

		/// <summary>
		/// Integer division: modification numbers 100 to 199 mean DLMS support. For example 105 /
		/// 100 = 1 is true, while 99 gives 0 and 205 gives 2, both false.
		/// </summary>
		private bool IsDLMSSupport => Version.Modification / 100 == 1;

		/// <summary>
		/// Chooses the power-profile reading path in ExecuteParamTask. Because &amp;&amp; binds
		/// before ||, this is true for hardware 53 when SoftwareCompare(3, 9) is not negative, or
		/// for any hardware 116.
		/// </summary>
		private bool IsPowerProfileFunctionSupport => Version.IsHardwareEquals(53) && Version.SoftwareCompare(3, 9) >= 0 || Version.IsHardwareEquals(116);

		/// <summary>
		/// Every FeatureN_53 test requires hardware 53 and a SoftwareCompare result that is not
		/// negative. Callers pair each of them with Feature_116, which holds for hardware 116
		/// whatever its software.
		/// </summary>
		private bool Feature1_53 => Version.IsHardwareEquals(53) && Version.SoftwareCompare(1) >= 0;

		private bool Feature2_53 => Version.IsHardwareEquals(53) && Version.SoftwareCompare(3, 8) >= 0;

		private bool Feature3_53 => Version.IsHardwareEquals(53) && Version.SoftwareCompare(4, 1) >= 0;

		private bool Feature4_53 => Version.IsHardwareEquals(53) && Version.SoftwareCompare(5, 3) >= 0;

		private bool Feature5_53 => Version.IsHardwareEquals(53) && Version.SoftwareCompare(7) >= 0;

		private bool Feature6_53 => Version.IsHardwareEquals(53) && Version.SoftwareCompare(8) >= 0;

		private bool Feature7_53 => Version.IsHardwareEquals(53) && Version.SoftwareCompare(9) >= 0;

		private bool Feature_116 => Version.IsHardwareEquals(116);

		/// <summary>
		/// Lists this device's parameters in a fixed order: base parameters, network values and
		/// sums, per-phase blocks, tariff energies, power profile, journal limits, then archive and
		/// feature-gated groups. The iterator is lazy, so each enumeration reads Modification,
		/// Version and Storage again.
		/// </summary>
		public override IEnumerable<ParamKindInfo> ParamSet
		{
			get
			{
				foreach (var pk in base.ParamSet)
				{
					yield return pk;
				}

				yield return Params.Frequency;

				if (Modification.IsNeutralChannelMeterSupport)
				{
					yield return Params.NeturalCurrent;
				}

				yield return Params.CoeffPowerSumm;
				yield return Params.ActivePowerSumm;
				yield return Params.ReactivePowerSumm;
				yield return Params.FullPowerSumm;

				// Each phase block yields its own list, filtered by this model's version.
				foreach (var pp in Params.Phase)
				{
					foreach (var pk in pp.Parameters(this))
					{
						yield return pk;
					}
				}

				foreach (var pk in ElectroMeterModel.Params.TariffParameters.EnergyActive)
				{
					yield return pk;
				}
				foreach (var pk in ElectroMeterModel.Params.TariffParameters.EnergyReactive)
				{
					yield return pk;
				}

				foreach (var pk in Params.PowerProfile)
				{
					yield return pk;
				}

				// Journal limits decide their own feature and meter-type filtering from the model
				// passed in.
				foreach (var pk in Params.JournalLimits.GetParameters(this))
				{
					yield return pk;
				}

				// Each archive parameter is paired with the ArchiveValueKind of the stored
				// interval archive type.
				if (IntervalArchiveType is not null)
				{
					var kind = ArchiveValueKind.All[IntervalArchiveType.Value];
					yield return new ParamKindInfo(ElectroMeterModel.Params.TariffParameters.ArchiveSummActiveParam, kind);
					yield return new ParamKindInfo(ElectroMeterModel.Params.TariffParameters.ArchiveSummReactiveQ1Param, kind);
					yield return new ParamKindInfo(ElectroMeterModel.Params.TariffParameters.ArchiveSummReactiveQ4Param, kind);
					yield return new ParamKindInfo(Params.PowerProfileActiveParam, kind);
					yield return new ParamKindInfo(Params.PowerProfileReactiveQ1Param, kind);
					yield return new ParamKindInfo(Params.PowerProfileReactiveQ4Param, kind);
				}

				if (Feature1_53 || Feature_116)
				{
					foreach (var pk in Params.BidirectionalAccountingParameters)
					{
						yield return pk;
					}
					foreach (var pk in Params.DisconnectingCriteria)
					{
						yield return pk;
					}
					// Reverse kinds and reverse profiles appear only when identification stored
					// DualDirection.
					if (Storage.Get(energyRegistrationTypeProperty) == ElectroMeterDriver.EnergyRegistrationType.DualDirection)
					{
						foreach (var pk in Params.BidirectionalAccountingKinds)
						{
							yield return pk;
						}
						foreach (var pk in Params.ReversePowerProfile)
						{
							yield return pk;
						}
					}
					if (IntervalArchiveType is not null)
					{
						var kind = ArchiveValueKind.All[IntervalArchiveType.Value];
						foreach (var param in Params.BidirectionalAccountingParams)
						{
							yield return new ParamKindInfo(param, kind);
						}
						yield return new ParamKindInfo(Params.ReversePowerProfileActiveParam, kind);
						yield return new ParamKindInfo(Params.ReversePowerProfileReactiveQ2Param, kind);
						yield return new ParamKindInfo(Params.ReversePowerProfileReactiveQ3Param, kind);
					}
				}

				if (Feature1_53 || Feature_116)
				{
					foreach (var pk in Params.DateTimeSettings)
					{
						yield return pk;
					}
				}

				if (Feature1_53 || Feature_116)
				{
					yield return Params.SpecialMonthDaySettings;
				}

				if (Feature1_53 || Feature_116)
				{
					yield return Params.AccumTimeAveragePowerKind;
				}

				// DLMS passwords need both a DLMS modification number and Feature1_53 or
				// Feature_116.
				if (IsDLMSSupport)
				{
					if (Feature1_53 || Feature_116)
					{
						foreach (var pk in Params.DlmsPasswords)
						{
							yield return pk;
						}
					}
				}

				if (Feature1_53 || Feature_116)
				{
					if (Modification.Meter == ThreePhaseElectroMeterDriver.ModificationInfo.MeterType.Rt)
					{
						foreach (var pk in Params.VoltageTransformCoefParamKinds)
						{
							yield return pk;
						}
					}
					// Compares the underlying enum values: every current limit whose value is not
					// above Is5Imax10 gets the current transformation ratios.
					if (Modification.CurrentLimit <= ThreePhaseElectroMeterDriver.ModificationInfo.CurrentLimitType.Is5Imax10)
					{
						foreach (var pk in Params.CurrentTransformCoefParamKinds)
						{
							yield return pk;
						}
					}
				}

				if (Feature5_53 || Feature_116)
				{
					foreach (var pk in Params.Feature5Parameters)
					{
						yield return pk;
					}
				}

				// The reactive coefficient and voltage asymmetry require Feature6_53 or
				// Feature_116.
				if (Feature6_53 || Feature_116)
				{
					yield return Params.CoeffReactPower;
					yield return Params.CoeffAsymmetriesVoltage;
				}

				// Reverse tariff parameters need product 53 with SoftwareCompare(7, 5) not
				// negative, or product 116. This test uses Version.Product rather than the
				// hardware check that the feature properties use.
				if (Version.Product == 53 && Version.SoftwareCompare(7, 5) >= 0 || Version.Product == 116)
				{
					foreach (var pk in ElectroMeterModel.Params.TariffParameters.Reverse)
					{
						yield return pk;
					}
				}
			}
		}

		ParamVisualInfo IVisualParamProvider.ParamProviderVisualInfo => new ParamVisualInfo(2.7);
		string IVisualParamProvider.ParamProviderName => ToString();

		/// <summary>
		/// Static descriptors shared by all instances and built once by the static constructor
		/// below; instance code only chooses among them.
		/// </summary>
		private static class Params
		{
			public static readonly ParamKindInfo Frequency;
			public static readonly ParamKindInfo NeturalCurrent;
			public static readonly ParamKindInfo CoeffPowerSumm;
			public static readonly ParamKindInfo ActivePowerSumm;
			public static readonly ParamKindInfo ReactivePowerSumm;
			public static readonly ParamKindInfo FullPowerSumm;
			public static readonly ParamKindInfo CoeffReactPower;
			public static readonly ParamKindInfo CoeffAsymmetriesVoltage;
			/// <summary>
			/// Three blocks, indices 0–2 for phases A, B and C, filled by buildPhase in the static
			/// constructor.
			/// </summary>
			public static readonly PhaseBlock[] Phase = new PhaseBlock[3];
			public static readonly ParamKindInfo[] PowerProfile;
			public static readonly ParamKindInfo[] ReversePowerProfile;
			public static readonly ParamDataInfo PowerProfileActiveParam;
			public static readonly ParamDataInfo PowerProfileReactiveQ1Param;
			public static readonly ParamDataInfo PowerProfileReactiveQ4Param;
			public static readonly ParamDataInfo ReversePowerProfileActiveParam;
			public static readonly ParamDataInfo ReversePowerProfileReactiveQ2Param;
			public static readonly ParamDataInfo ReversePowerProfileReactiveQ3Param;
			public static readonly ParamKindInfo SpecialMonthDaySettings;
			public static readonly IList<ParamKindInfo> BidirectionalAccountingKinds;
			public static readonly IList<ParamDataInfo> BidirectionalAccountingParams;
			public static readonly IList<ParamKindInfo> BidirectionalAccountingParameters;
			public static readonly IList<ParamKindInfo> DisconnectingCriteria;
			public static readonly ParamKindInfo AccumTimeAveragePowerKind;
			public static readonly IList<ParamKindInfo> DlmsPasswords;
			public static readonly IList<ParamKindInfo> VoltageTransformCoefParamKinds;
			public static readonly IList<ParamKindInfo> CurrentTransformCoefParamKinds;
			public static readonly IList<ParamKindInfo> DateTimeSettings;
			/// <summary>
			/// Initialized inline, so it exists before the static constructor body adds the relay
			/// polling interval to it.
			/// </summary>
			public static readonly IList<ParamKindInfo> Feature5Parameters = new List<ParamKindInfo>();

			/// <summary>
			/// Journal limit parameters: three common ones, plus a rated voltage and a deviation
			/// threshold that GetParameters adds by feature and meter type.
			/// </summary>
			public static class JournalLimits
			{
				public static List<ParamKindInfo> Common { get; } = new List<ParamKindInfo>();

				public static ParamKindInfo RatedVoltageKindInfo { get; }

				public static ParamKindInfo ThresholdDeviationRatedVoltage { get; }

				static JournalLimits()
				{
					// The group is attached to the base model's journal-limit visual group, so
					// these limits display alongside the shared ones.
					var group = new ParamGroupInfo("c98c62df-5639-4924-a358-9e57f187f3a5", "Остальные лимиты");
					ElectroMeterModel.Params.JournalLimits.VisualGroup.AddChilds(group);

					var param = new DriverPropertyParamDataInfo("96c7fdfe-b965-4102-a9ef-67b35f86144d", "Ток, максимум", ConfigValueGroup.Default, new RealValueFormat(3, (0, 100)), ValueUnit.Amp, new(), "NetCurrentJournalLimit");
					group.AddChilds(param);
					Common.Add(new(param, CurrentValueKind.ReadWrite));

					param = new DriverPropertyParamDataInfo("906000db-8810-4755-bf9e-660707dabbcf", "Мощность, максимум", ConfigValueGroup.Default, new RealValueFormat(3, (0, 78000)), ValueUnit.Watt, new(), "NetPowerJournalLimit");
					group.AddChilds(param);
					Common.Add(new(param, CurrentValueKind.ReadWrite));

					// Rated voltage accepts only the two listed values, 220 and 230.
					var rvFormat = new VariantValueFormat(new Dictionary<int, string>()
					{
						[220] = "220",
						[230] = "230",
					});
					param = new DriverPropertyParamDataInfo("6b7c31c8-c053-4624-aa84-b1ecbf4f279a", "Номинальное напряжение", ConfigValueGroup.Default, rvFormat, ValueUnit.Volt, new(), "NetRatedVoltage");
					group.AddChilds(param);
					RatedVoltageKindInfo = new(param, CurrentValueKind.ReadWrite);

					// Threshold deviation from the rated voltage, limited to 5–30 percent.
					param = new DriverPropertyParamDataInfo("4e14e45b-9904-4aef-92ba-bef533f70d97", "Порог от номинального напряжения", ConfigValueGroup.Default, new SignedValueFormat(null, (5, 30)), ValueUnit.Percent, new(), "NetThresholdDeviationRatedVoltage");
					group.AddChilds(param);
					ThresholdDeviationRatedVoltage = new(param, CurrentValueKind.ReadWrite);

					param = new DriverPropertyParamDataInfo("15c38154-f694-441e-aa37-d7c9b33c7636", "Порог коэффициента мощности", ConfigValueGroup.Default, new RealValueFormat(3, (0, 1)), ValueUnit.Empty, new(), "NetJournalPowerCoefficientLimit");
					group.AddChilds(param);
					Common.Add(new(param, CurrentValueKind.ReadWrite));
				}

				/// <summary>
				/// Yields the common limits first. Once Feature5_53 or Feature_116 holds, rated
				/// voltage is added only on R meters, while the deviation threshold is added for
				/// every meter type.
				/// </summary>
				public static IEnumerable<ParamKindInfo> GetParameters(ThreePhaseElectroMeterModel device)
				{
					foreach (var item in Common)
					{
						yield return item;
					}

					if (device.Feature5_53 || device.Feature_116)
					{
						if (device.Modification.Meter == ThreePhaseElectroMeterDriver.ModificationInfo.MeterType.R)
						{
							yield return RatedVoltageKindInfo;
						}

						yield return ThresholdDeviationRatedVoltage;
					}
				}
			}

			/// <summary>
			/// Holds one phase's parameter set; Parameters yields the subset that a given model's
			/// version supports.
			/// </summary>
			public sealed class PhaseBlock
			{
				public PhaseBlock(ParamKindInfo voltage, ParamKindInfo voltageLinear, ParamKindInfo voltageAngle, ParamKindInfo current, ParamKindInfo currentAngle, ParamKindInfo activePower, ParamKindInfo reactivePower, ParamKindInfo fullPower, ParamKindInfo coeffPower, ParamKindInfo coeffReactivePower, IList<ParamKindInfo> voltageDeviations)
				{
					Voltage = voltage;
					VoltageLinear = voltageLinear;
					VoltageAngle = voltageAngle;
					Current = current;
					CurrentAngle = currentAngle;
					ActivePower = activePower;
					ReactivePower = reactivePower;
					FullPower = fullPower;
					CoeffPower = coeffPower;
					CoeffReactivePower = coeffReactivePower;
					VoltageDeviation = voltageDeviations;
				}

				public ParamKindInfo Voltage { get; private set; }

				public ParamKindInfo VoltageLinear { get; private set; }

				public ParamKindInfo VoltageAngle { get; private set; }

				public ParamKindInfo Current { get; private set; }

				public ParamKindInfo CurrentAngle { get; private set; }

				public ParamKindInfo ActivePower { get; private set; }

				public ParamKindInfo ReactivePower { get; private set; }

				public ParamKindInfo FullPower { get; private set; }

				public ParamKindInfo CoeffPower { get; private set; }

				public ParamKindInfo CoeffReactivePower { get; private set; }

				public IList<ParamKindInfo> VoltageDeviation { get; private set; }

				/// <summary>
				/// Fixes the display order: voltage, optional linear voltage, voltage angle, power
				/// coefficient, current, current angle, the three powers, optional reactive
				/// coefficient, then the voltage deviations.
				/// </summary>
				public IEnumerable<ParamKindInfo> Parameters(ThreePhaseElectroMeterModel model)
				{
					yield return Voltage;
					if (model.Feature2_53 || model.Feature_116)
					{
						yield return VoltageLinear;
					}
					yield return VoltageAngle;
					yield return CoeffPower;
					yield return Current;
					yield return CurrentAngle;
					yield return ActivePower;
					yield return ReactivePower;
					yield return FullPower;
					if (model.Feature6_53 || model.Feature_116)
					{
						yield return CoeffReactivePower;
					}
					// Because && binds before ||, deviations appear for product 22 with Software
					// of 8 or more, or under Feature1_53 or Feature_116.
					if (model.Version.Product == 22 && model.Version.Software >= 8 || model.Feature1_53 || model.Feature_116)
					{
						foreach (var vd in VoltageDeviation)
						{
							yield return vd;
						}
					}
				}
			}

			/// <summary>
			/// Builds every descriptor: shared settings, the network group and sums, three phase
			/// blocks from one reusable template tree, reverse channels, power profiles, then
			/// configuration settings. Static readonly fields can be assigned only here, and the
			/// lists must exist before ParamSet enumerates them.
			/// </summary>
			static Params()
			{
				// The phase templates are declared once, configured once, and rebuilt for each
				// phase with new names and ids.
				BaseDeviceModel.DriverPropertyParamDataInfoFactory tvolatage, tvolatageLinear, tdeviationPositive, tdeviationNegative, tdeviationEstablished, tcurrent, tcurrentAngle, tvoltageAngle, tcoeff, tactive, treactive, tfull, tReactiveCoeff;
				PulsarDeviceModel.ChannelParamDataInfoFactory teactive, trQ2, trQ3;
				ParamGroupInfoFactory tgroup, tpower, tdeviation;

				// Relay polling interval, 1 to 60 seconds, added both to the shared group and to
				// Feature5Parameters.
				var tpollingInterval = new DriverPropertyParamDataInfo("0f118286-6301-4ab0-a9cd-4339590b3ddb", "Интервал проверки реле на включение", ConfigValueGroup.Default, new UnsignedValueFormat("D", (1, 60)), ValueUnit.Second, new(1), "NetCheckingIntervalForRelayActivation");
				PulsarDeviceModel.SharedParamGroup.AddChilds(tpollingInterval);
				Feature5Parameters.Add(new(tpollingInterval, CurrentValueKind.ReadWrite));

				var eGroup = new ParamGroupInfo("75e7c788-1b1f-46a1-bc72-6d34e3088c7e", "Сеть");

				// Network-wide instant values read through NetCommon property paths, all
				// read-only.
				var tfrequency = new DriverPropertyParamDataInfo("91cfd474-07d6-420d-b712-e352ab9fe4ab", "Частота", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Freq, new(), "NetCommon", "Frequency");
				eGroup.AddChilds(tfrequency);
				Frequency = new(tfrequency, CurrentValueKind.ReadOnly);

				var tneturalCurrent = new DriverPropertyParamDataInfo("9e2fdf1f-acf2-4c6a-8d98-d10db373b673", "Ток нейтрали", AccountValueGroup.Instant, RealValueFormat.Rank5, ValueUnit.Amp, new(1.2), "NetCommon", "NeturalCurrent");
				eGroup.AddChilds(tneturalCurrent);
				NeturalCurrent = new(tneturalCurrent, CurrentValueKind.ReadOnly);

				var tcoeffReactPower = new DriverPropertyParamDataInfo("8e7c89c3-0144-49fb-a5d1-26bf9412d398", "tg φ", AccountValueGroup.Instant, RealValueFormat.Rank3, ValueUnit.Empty, new(), "NetCommon", "CoeffReactPower");
				eGroup.AddChilds(tcoeffReactPower);
				CoeffReactPower = new(tcoeffReactPower, CurrentValueKind.ReadOnly);

				var tcoeffAsymmetriesVoltage = new DriverPropertyParamDataInfo("84c4bd7d-796f-44b0-ab70-baefbc96a5f7", "Коэф. несимметрии напр.", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Percent, new(), "NetCommon", "CoeffAsymmetriesVoltage");
				eGroup.AddChilds(tcoeffAsymmetriesVoltage);
				CoeffAsymmetriesVoltage = new(tcoeffAsymmetriesVoltage, CurrentValueKind.ReadOnly);

				// Totals across phases, placed under the network group as their own subgroup.
				var eFullPowerGroup = new ParamGroupInfo("121b7f57-c47e-47bf-a7d2-339f179b2ecf", "Сумма мощностей");
				eGroup.AddChilds(eFullPowerGroup);
				var sumCoeff = new DriverPropertyParamDataInfo("35ac5f6e-7d61-4001-9749-3c481d05403f", "Коэффициент", AccountValueGroup.Instant, RealValueFormat.Rank3, ValueUnit.Empty, new(), "NetCommon", "CoeffPowerSumm");
				eFullPowerGroup.AddChilds(sumCoeff);
				CoeffPowerSumm = new(sumCoeff, CurrentValueKind.ReadOnly);
				var sumActive = new DriverPropertyParamDataInfo("873e0f5d-4aa2-4cdf-b4fa-2d2259e0f61d", "Актив", AccountValueGroup.Instant, RealValueFormat.Rank3, ValueUnit.Watt, new(), "NetCommon", "ActivePowerSumm");
				eFullPowerGroup.AddChilds(sumActive);
				ActivePowerSumm = new(sumActive, CurrentValueKind.ReadOnly);
				var sumReactive = new DriverPropertyParamDataInfo("cb0d8bc6-5c32-4450-b040-44b3f6fcace6", "Реактив", AccountValueGroup.Instant, RealValueFormat.Rank3, ValueUnit.War, new(), "NetCommon", "ReactivePowerSumm");
				eFullPowerGroup.AddChilds(sumReactive);
				ReactivePowerSumm = new(sumReactive, CurrentValueKind.ReadOnly);
				var sumFull = new DriverPropertyParamDataInfo("c47f3a59-4b45-4583-b96c-65f7a3881079", "Полная", AccountValueGroup.Instant, RealValueFormat.Rank3, ValueUnit.WA, new(), "NetCommon", "FullPowerSumm");
				eFullPowerGroup.AddChilds(sumFull);
				FullPowerSumm = new(sumFull, CurrentValueKind.ReadOnly);

				string[] phases = { "A", "B", "C" };

				// Структура параметров фазы
				tgroup = new ParamGroupInfoFactory();
				// Template tree: the phase group holds voltage, linear voltage, a deviation
				// subgroup, current, both angles and a power subgroup. Per-phase PropertyNames and
				// IdText are set just before each build.
				tvolatage = new()
				{
					Name = "Действующее напряжение",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank2,
					Unit = ValueUnit.Volt,
					VisualInfo = new(1.9),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tgroup.Childs.Add(tvolatage);
				tvolatageLinear = new()
				{
					Name = "Линейное напряжение",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank2,
					Unit = ValueUnit.Volt,
					VisualInfo = new(1.7),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tgroup.Childs.Add(tvolatageLinear);
				tdeviation = new()
				{
					Name = "Отклонение напряжения",
				};
				tgroup.Childs.Add(tdeviation);
				tdeviationPositive = new()
				{
					Name = "Положительное",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank2,
					Unit = ValueUnit.Percent,
					VisualInfo = new(1.3),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tdeviation.Childs.Add(tdeviationPositive);
				tdeviationNegative = new()
				{
					Name = "Отрицательное",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank2,
					Unit = ValueUnit.Percent,
					VisualInfo = new(1.3),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tdeviation.Childs.Add(tdeviationNegative);
				tdeviationEstablished = new()
				{
					Name = "Установившееся",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank2,
					Unit = ValueUnit.Percent,
					VisualInfo = new(1.35),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tdeviation.Childs.Add(tdeviationEstablished);
				tcurrent = new()
				{
					Name = "Ток",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank5,
					Unit = ValueUnit.Amp,
					VisualInfo = new(1),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tgroup.Childs.Add(tcurrent);
				tcurrentAngle = new()
				{
					Name = "Угол тока",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank1,
					Unit = ValueUnit.Degree,
					VisualInfo = new(0.8),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tgroup.Childs.Add(tcurrentAngle);
				tvoltageAngle = new()
				{
					Name = "Угол напряжения",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank1,
					Unit = ValueUnit.Degree,
					VisualInfo = new(1.3),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tgroup.Childs.Add(tvoltageAngle);
				tpower = new()
				{
					Name = "Мощность",
				};
				tgroup.Childs.Add(tpower);
				tcoeff = new()
				{
					Name = "Коэффициент",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank3,
					Unit = ValueUnit.Empty,
					VisualInfo = new(1),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tpower.Childs.Add(tcoeff);
				tactive = new()
				{
					Name = "Актив",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank3,
					Unit = ValueUnit.Watt,
					VisualInfo = new(1),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tpower.Childs.Add(tactive);
				treactive = new()
				{
					Name = "Реактив",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank3,
					Unit = ValueUnit.War,
					VisualInfo = new(1),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tpower.Childs.Add(treactive);
				tfull = new()
				{
					Name = "Полная",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank3,
					Unit = ValueUnit.WA,
					VisualInfo = new(1),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tpower.Childs.Add(tfull);
				tReactiveCoeff = new()
				{
					Name = "Коэффициент реактивной мощности",
					Group = AccountValueGroup.Instant,
					Format = RealValueFormat.Rank3,
					Unit = ValueUnit.Empty,
					VisualInfo = new(2.5),
					ParamKinds = { new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly } },
				};
				tpower.Childs.Add(tReactiveCoeff);

				// Builds the template tree, then at once captures the instances it produced into
				// Phase[index], before the templates are reconfigured for the next phase.
				Action<int> buildPhase = delegate (int index)
				{
					tgroup.Build();

					Phase[index] = new(tvolatage.ParamKinds[0].Instance, tvolatageLinear.ParamKinds[0].Instance, tvoltageAngle.ParamKinds[0].Instance, tcurrent.ParamKinds[0].Instance,
						tcurrentAngle.ParamKinds[0].Instance, tactive.ParamKinds[0].Instance, treactive.ParamKinds[0].Instance, tfull.ParamKinds[0].Instance, tcoeff.ParamKinds[0].Instance, tReactiveCoeff.ParamKinds[0].Instance,
						new[] { tdeviationPositive.ParamKinds[0].Instance, tdeviationNegative.ParamKinds[0].Instance, tdeviationEstablished.ParamKinds[0].Instance });
				};

				// А
				tgroup.Name = "Фаза " + phases[0];
				tgroup.IdText = "312bd099-43b9-44e2-9b21-239b0a573876";
				// Phase values come from NetPhaseA, while the deviations come from NetCommon
				// through a per-phase VoltageDeviationA path.
				tvolatage.PropertyNames = new[] { "NetPhaseA", "Voltage" };
				tvolatage.IdText = "d77acb4a-48a3-4b5c-9241-022d6b91f10d";
				tvolatageLinear.PropertyNames = new[] { "NetPhaseA", "VoltageLinear" };
				tvolatageLinear.IdText = "a05df7a1-4dc5-408b-ba3f-cc9ee7574f89";
				tdeviation.IdText = "b30311cd-81c4-4e99-92b9-f0486ec24d0f";
				tdeviationPositive.PropertyNames = new[] { "NetCommon", "VoltageDeviationA", "Positive" };
				tdeviationPositive.IdText = "9159b796-b2fb-4fe3-9e6d-41d70d12fe40";
				tdeviationNegative.PropertyNames = new[] { "NetCommon", "VoltageDeviationA", "Negative" };
				tdeviationNegative.IdText = "d0b9e919-0f6d-41b5-87d8-4a54456a4050";
				tdeviationEstablished.PropertyNames = new[] { "NetCommon", "VoltageDeviationA", "Established" };
				tdeviationEstablished.IdText = "a7eb9ab1-0732-4d94-8578-91403e4deb2b";
				tcurrent.PropertyNames = new[] { "NetPhaseA", "Current" };
				tcurrent.IdText = "a11bbc6c-f685-472f-a2ee-4459dc1b5ae2";
				tcurrentAngle.PropertyNames = new[] { "NetPhaseA", "CurrentAngle" };
				tcurrentAngle.IdText = "c8d53c0e-d8df-4140-a26d-4ef3fc01798a";
				tvoltageAngle.PropertyNames = new[] { "NetPhaseA", "VoltageAngle" };
				tvoltageAngle.IdText = "39d5ea7c-0fe8-437c-a649-b3eb5b91069d";
				tpower.IdText = "f213f0bb-60d2-479c-8585-3b593f336782";
				tactive.PropertyNames = new[] { "NetPhaseA", "ActivePower" };
				tactive.IdText = "eb6cec24-c274-4095-bf72-c96c9f5f88ae";
				treactive.PropertyNames = new[] { "NetPhaseA", "ReactivePower" };
				treactive.IdText = "120c616b-0b1e-4ed0-93da-84b8e0f517d7";
				tfull.PropertyNames = new[] { "NetPhaseA", "FullPower" };
				tfull.IdText = "52252295-f855-45dc-9d71-181320dbfb96";
				tcoeff.PropertyNames = new[] { "NetPhaseA", "CoeffPower" };
				tcoeff.IdText = "42499cf7-4679-42d7-b4a6-9210480dbd24";
				tReactiveCoeff.PropertyNames = new[] { "NetPhaseA", "CoeffReactPower" };
				tReactiveCoeff.IdText = "9b5137db-1b9b-4eb5-a3f1-66434de1e0f3";
				// Every per-phase field must be set before this call. A field left unchanged would
				// carry phase A's id or path into the next build.
				buildPhase(0);

				// Б
				tgroup.Name = "Фаза " + phases[1];
				tgroup.IdText = "219b68f7-970b-4d55-9911-20190465aa26";
				tvolatage.PropertyNames = new[] { "NetPhaseB", "Voltage" };
				tvolatage.IdText = "ed59f0ee-a771-4b89-97c9-59c502fa6d31";
				tvolatageLinear.PropertyNames = new[] { "NetPhaseB", "VoltageLinear" };
				tvolatageLinear.IdText = "1361b819-f968-44d1-93c0-a5e9424174c2";
				tdeviation.IdText = "424d8447-50e5-4756-9ffb-52243f12b6fd";
				tdeviationPositive.PropertyNames = new[] { "NetCommon", "VoltageDeviationB", "Positive" };
				tdeviationPositive.IdText = "db28293b-cd51-433c-b382-6d50d05167ac";
				tdeviationNegative.PropertyNames = new[] { "NetCommon", "VoltageDeviationB", "Negative" };
				tdeviationNegative.IdText = "52ee2087-4aff-453d-9259-9bfd8d14804e";
				tdeviationEstablished.PropertyNames = new[] { "NetCommon", "VoltageDeviationB", "Established" };
				tdeviationEstablished.IdText = "3ac64540-685d-4755-98f3-a2810610cb08";
				tcurrent.PropertyNames = new[] { "NetPhaseB", "Current" };
				tcurrent.IdText = "7459a981-0869-480a-bcd0-77e99778bbb8";
				tcurrentAngle.PropertyNames = new[] { "NetPhaseB", "CurrentAngle" };
				tcurrentAngle.IdText = "6bcfa099-7c16-4e35-b829-3235dfc3a8e4";
				tvoltageAngle.PropertyNames = new[] { "NetPhaseB", "VoltageAngle" };
				tvoltageAngle.IdText = "d949135a-8d88-48be-a0fb-7f4b66bd0363";
				tpower.IdText = "22943fa4-eb94-456a-95ba-f5ce9be0e1af";
				tactive.PropertyNames = new[] { "NetPhaseB", "ActivePower" };
				tactive.IdText = "fc6796c0-9eba-49ba-b28a-ee69441d8d9c";
				treactive.PropertyNames = new[] { "NetPhaseB", "ReactivePower" };
				treactive.IdText = "6e6f9086-f9db-4b00-b7b1-bd05565b59f2";
				tfull.PropertyNames = new[] { "NetPhaseB", "FullPower" };
				tfull.IdText = "d9dfaa8e-1022-462f-a703-14a36d56b6f4";
				tcoeff.PropertyNames = new[] { "NetPhaseB", "CoeffPower" };
				tcoeff.IdText = "585a7e09-02f3-4943-96c8-52d6010d20eb";
				tReactiveCoeff.PropertyNames = new[] { "NetPhaseB", "CoeffReactPower" };
				tReactiveCoeff.IdText = "67aa4c4c-3db4-4fa3-b3ab-d940e9c15b45";
				buildPhase(1);

				// Ц
				tgroup.Name = "Фаза " + phases[2];
				tgroup.IdText = "f7b2ce97-51cf-46d4-a857-7cf54dbb1ef9";
				tvolatage.PropertyNames = new[] { "NetPhaseC", "Voltage" };
				tvolatage.IdText = "c7b70300-8ab1-4094-bb6a-f87313d288a6";
				tvolatageLinear.PropertyNames = new[] { "NetPhaseC", "VoltageLinear" };
				tvolatageLinear.IdText = "4c38d865-4049-4799-a87f-b483f1e0e3e5";
				tdeviation.IdText = "3035fc27-4dc1-4c49-8978-ba24a21779e8";
				tdeviationPositive.PropertyNames = new[] { "NetCommon", "VoltageDeviationC", "Positive" };
				tdeviationPositive.IdText = "802cdc8f-05cc-4f2f-ac18-56d40317019a";
				tdeviationNegative.PropertyNames = new[] { "NetCommon", "VoltageDeviationC", "Negative" };
				tdeviationNegative.IdText = "12c3589a-3d5b-4a4b-b0e1-59243b892af1";
				tdeviationEstablished.PropertyNames = new[] { "NetCommon", "VoltageDeviationC", "Established" };
				tdeviationEstablished.IdText = "8e9bd28b-4a7a-4cbe-8da9-63b1aa3ff61e";
				tcurrent.PropertyNames = new[] { "NetPhaseC", "Current" };
				tcurrent.IdText = "6b7b4dd0-363d-49ce-a028-daf90926a667";
				tcurrentAngle.PropertyNames = new[] { "NetPhaseC", "CurrentAngle" };
				tcurrentAngle.IdText = "ba1b2b15-1d9b-41aa-99a5-d3be76c55ad7";
				tvoltageAngle.PropertyNames = new[] { "NetPhaseC", "VoltageAngle" };
				tvoltageAngle.IdText = "093b4e17-cb9a-40f5-883a-960484dfe3ef";
				tpower.IdText = "e5a6ffff-a649-4a66-9d09-158fad69c499";
				tactive.PropertyNames = new[] { "NetPhaseC", "ActivePower" };
				tactive.IdText = "15919468-2d86-4e9b-a31e-2912d67efeab";
				treactive.PropertyNames = new[] { "NetPhaseC", "ReactivePower" };
				treactive.IdText = "046b70de-a921-4253-8057-f738951fbbc2";
				tfull.PropertyNames = new[] { "NetPhaseC", "FullPower" };
				tfull.IdText = "ef8aabc0-6fcf-4a0f-b9bd-fe3771026b4f";
				tcoeff.PropertyNames = new[] { "NetPhaseC", "CoeffPower" };
				tcoeff.IdText = "c0e1a0ec-a555-435c-85c2-d1416c5ef4be";
				tReactiveCoeff.PropertyNames = new[] { "NetPhaseC", "CoeffReactPower" };
				tReactiveCoeff.IdText = "08a6c2b7-2407-4120-ba57-2a235fc3577f";

				buildPhase(2);

				// Суммарные приращения
				teactive = new()
				{
					IdText = "813784c3-208f-4b55-99a1-0e78f4f9394a",
					ChannelInfo = ElectroMeterDriver.Channels.Reverse.Active,
					Name = "Актив",
					Group = AccountValueGroup.Integral,
					Format = RealValueFormat.Rank2,
					Unit = ValueUnit.KWattH,
					VisualInfo = new(1.3),
					ParamKinds =
					{
						new ParamKindInfoFactory{ValueKind = CurrentValueKind.ReadOnly},
						new ParamKindInfoFactory{ValueKind = ArchiveValueKind.Hour1},
						new ParamKindInfoFactory{ValueKind = ArchiveValueKind.Day1},
						new ParamKindInfoFactory{ValueKind = ArchiveValueKind.Month1},
					},
				};
				trQ2 = new()
				{
					IdText = "d064376c-0202-420c-ae03-fae8f23b2d4f",
					ChannelInfo = ElectroMeterDriver.Channels.Reverse.ReactiveQ2,
					Name = "Реактив Q2",
					Group = AccountValueGroup.Integral,
					Format = RealValueFormat.Rank2,
					Unit = ValueUnit.KWarH,
					VisualInfo = new(1.3),
					ParamKinds =
					{
						new ParamKindInfoFactory{ValueKind = CurrentValueKind.ReadOnly},
						new ParamKindInfoFactory{ValueKind = ArchiveValueKind.Hour1},
						new ParamKindInfoFactory{ValueKind = ArchiveValueKind.Day1},
						new ParamKindInfoFactory{ValueKind = ArchiveValueKind.Month1},
					},
				};
				trQ3 = new()
				{
					IdText = "01e5a4bd-4009-4462-84ac-60a741bf35e7",
					ChannelInfo = ElectroMeterDriver.Channels.Reverse.ReactiveQ3,
					Name = "Реактив Q3",
					Group = AccountValueGroup.Integral,
					Format = RealValueFormat.Rank2,
					Unit = ValueUnit.KWarH,
					VisualInfo = new(1.3),
					ParamKinds =
					{
						new ParamKindInfoFactory{ValueKind = CurrentValueKind.ReadOnly},
						new ParamKindInfoFactory{ValueKind = ArchiveValueKind.Hour1},
						new ParamKindInfoFactory{ValueKind = ArchiveValueKind.Day1},
						new ParamKindInfoFactory{ValueKind = ArchiveValueKind.Month1},
					},
				};

				// Each reverse channel gets a current value plus hourly, daily and monthly archive
				// kinds, four kinds apiece, all built under one group.
				var reverseGroup = new ParamGroupInfoFactory
				{
					IdText = "a1bc483e-4334-4e0a-8c81-5b7cd93deafa",
					Name = "Реверс",
				};
				reverseGroup.Childs.Add(teactive);
				reverseGroup.Childs.Add(trQ2);
				reverseGroup.Childs.Add(trQ3);
				// Instances exist only after Build, so the lists below are filled afterwards.
				reverseGroup.Build();

				BidirectionalAccountingParams = new ParamDataInfo[] {
					teactive.Instance,
					trQ2.Instance,
					trQ3.Instance,
				};

				// Flattened as 3 channels × 4 kinds = 12 entries, in channel order and then kind
				// order.
				BidirectionalAccountingKinds = new ParamKindInfo[] {
					teactive.ParamKinds[0].Instance,
					teactive.ParamKinds[1].Instance,
					teactive.ParamKinds[2].Instance,
					teactive.ParamKinds[3].Instance,
					trQ2.ParamKinds[0].Instance,
					trQ2.ParamKinds[1].Instance,
					trQ2.ParamKinds[2].Instance,
					trQ2.ParamKinds[3].Instance,
					trQ3.ParamKinds[0].Instance,
					trQ3.ParamKinds[1].Instance,
					trQ3.ParamKinds[2].Instance,
					trQ3.ParamKinds[3].Instance,
				};

				// Each profile parameter gets hourly, daily and monthly kinds: 3 parameters × 3
				// kinds = 9 entries in PowerProfile, and the same again in ReversePowerProfile.
				var powerProfiles = new List<ParamKindInfo>();
				PowerProfileActiveParam = new PulsarDeviceModel.ChannelParamDataInfo("7df86ed4-ace1-4fce-a610-6b497fc75bf3", "Актив", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.Watt, new(), ElectroMeterDriver.Channels.TariffSumm.Active);
				powerProfiles.AddRange(new[] { new ParamKindInfo(PowerProfileActiveParam, ArchiveValueKind.Hour1), new ParamKindInfo(PowerProfileActiveParam, ArchiveValueKind.Day1), new ParamKindInfo(PowerProfileActiveParam, ArchiveValueKind.Month1) });
				PowerProfileReactiveQ1Param = new PulsarDeviceModel.ChannelParamDataInfo("eaf3df47-e3a6-4609-adf0-fda6befda5c7", "Реактив Q1", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.War, new(1.2), ElectroMeterDriver.Channels.TariffSumm.ReactiveQ1);
				powerProfiles.AddRange(new[] { new ParamKindInfo(PowerProfileReactiveQ1Param, ArchiveValueKind.Hour1), new ParamKindInfo(PowerProfileReactiveQ1Param, ArchiveValueKind.Day1), new ParamKindInfo(PowerProfileReactiveQ1Param, ArchiveValueKind.Month1) });
				PowerProfileReactiveQ4Param = new PulsarDeviceModel.ChannelParamDataInfo("bb6e62a6-414e-42c1-9b74-841f6bd121d1", "Реактив Q4", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.War, new(1.2), ElectroMeterDriver.Channels.TariffSumm.ReactiveQ4);
				powerProfiles.AddRange(new[] { new ParamKindInfo(PowerProfileReactiveQ4Param, ArchiveValueKind.Hour1), new ParamKindInfo(PowerProfileReactiveQ4Param, ArchiveValueKind.Day1), new ParamKindInfo(PowerProfileReactiveQ4Param, ArchiveValueKind.Month1) });
				PowerProfile = powerProfiles.ToArray();
				var powerProfileGroup = new ParamGroupInfo("9fe00f55-3163-4ced-a822-038898bd436a", "Мощность");
				powerProfileGroup.AddChilds(PowerProfileActiveParam, PowerProfileReactiveQ1Param, PowerProfileReactiveQ4Param);

				var reversePowerProfiles = new List<ParamKindInfo>();
				ReversePowerProfileActiveParam = new PulsarDeviceModel.ChannelParamDataInfo("56795d4d-0913-446a-838c-78f29c4404f5", "Актив", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.Watt, new(), ElectroMeterDriver.Channels.Reverse.Active);
				reversePowerProfiles.AddRange(new[] { new ParamKindInfo(ReversePowerProfileActiveParam, ArchiveValueKind.Hour1), new ParamKindInfo(ReversePowerProfileActiveParam, ArchiveValueKind.Day1), new ParamKindInfo(ReversePowerProfileActiveParam, ArchiveValueKind.Month1) });
				ReversePowerProfileReactiveQ2Param = new PulsarDeviceModel.ChannelParamDataInfo("d32333ea-f796-4bf8-9df5-461c7ae10ac8", "Реактив Q2", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.War, new(1.2), ElectroMeterDriver.Channels.Reverse.ReactiveQ2);
				reversePowerProfiles.AddRange(new[] { new ParamKindInfo(ReversePowerProfileReactiveQ2Param, ArchiveValueKind.Hour1), new ParamKindInfo(ReversePowerProfileReactiveQ2Param, ArchiveValueKind.Day1), new ParamKindInfo(ReversePowerProfileReactiveQ2Param, ArchiveValueKind.Month1) });
				ReversePowerProfileReactiveQ3Param = new PulsarDeviceModel.ChannelParamDataInfo("e92fa3cf-7351-4963-8715-f4b9316f6b5a", "Реактив Q3", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.War, new(1.2), ElectroMeterDriver.Channels.Reverse.ReactiveQ3);
				reversePowerProfiles.AddRange(new[] { new ParamKindInfo(ReversePowerProfileReactiveQ3Param, ArchiveValueKind.Hour1), new ParamKindInfo(ReversePowerProfileReactiveQ3Param, ArchiveValueKind.Day1), new ParamKindInfo(ReversePowerProfileReactiveQ3Param, ArchiveValueKind.Month1) });
				ReversePowerProfile = reversePowerProfiles.ToArray();
				var reversePowerProfileGroup = new ParamGroupInfo("c555037f-0862-43f4-85c5-a78007ed55ed", "Мощность реверс");
				reversePowerProfileGroup.AddChilds(ReversePowerProfileActiveParam, ReversePowerProfileReactiveQ2Param, ReversePowerProfileReactiveQ3Param);

				// Настройка ЧРВ (TRM-53 + TRM-116)
				DateTimeSettings = new List<ParamKindInfo>();
				var clockSettingsGroup = new ParamGroupInfo("97c2de47-f697-4f57-a6ba-1965231c866f", "Настройка часов реального времени");
				var daylightSavingAutoSwitch = new DriverPropertyParamDataInfo("afe99073-18ed-43d5-858b-7c90e0deb19c", "Автоперехода на зимнее/летнее время", ConfigValueGroup.Default, BoolValueFormat.OnOff, ValueUnit.Empty, new(1), "NetDaylightSwitchEnable");
				clockSettingsGroup.AddChilds(daylightSavingAutoSwitch);
				DateTimeSettings.Add(new(daylightSavingAutoSwitch, CurrentValueKind.ReadWrite));
				// The summer shift ranges over 0–255 minutes, and the time zone spans the full
				// signed 16-bit range in minutes.
				var summerTimeShift = new DriverPropertyParamDataInfo("6594d633-5fe4-4c7d-ab3c-94394fdf63e1", "Сдвиг летнего времени", ConfigValueGroup.Default, new SignedValueFormat(null, (0, 255)), ValueUnit.Minute, new(1), "NetDaylightSummerTimeShift");
				clockSettingsGroup.AddChilds(summerTimeShift);
				DateTimeSettings.Add(new(summerTimeShift, CurrentValueKind.ReadWrite));
				var timeZone = new DriverPropertyParamDataInfo("ab3cbcf1-271f-4f2d-a580-05cadb0e55d6", "Часовой пояс", ConfigValueGroup.Default, new SignedValueFormat(null, (short.MinValue, short.MaxValue)), ValueUnit.Minute, new(1), "NetDaylightTimezone");
				clockSettingsGroup.AddChilds(timeZone);
				DateTimeSettings.Add(new(timeZone, CurrentValueKind.ReadWrite));

				//  Двунаправленность учета
				BidirectionalAccountingParameters = new List<ParamKindInfo>();
				// Shows the driver's NetEnergyRegistrationType as an on/off value.
				var tbidirectionalAccounting = new DriverPropertyParamDataInfo("dd074af7-3497-4d35-a62a-721e641c1e30", "Двунаправленный учет", ConfigValueGroup.Default, BoolValueFormat.OnOff, ValueUnit.Empty, new(1), "NetEnergyRegistrationType");
				PulsarDeviceModel.SharedParamGroup.AddChilds(tbidirectionalAccounting);
				BidirectionalAccountingParameters.Add(new(tbidirectionalAccounting, CurrentValueKind.ReadWrite));

				// Критерии отключения потребителя
				DisconnectingCriteria = new List<ParamKindInfo>();
				var tswitchingCustomerByUnlockButton = new DriverPropertyParamDataInfo("d332e891-ffb7-480b-bdbc-c5a1fd147c71", "Включение потребителя кнопкой", ConfigValueGroup.Default, BoolValueFormat.OnOff, ValueUnit.Empty, new(1), "NetSwitchingCustomerByUnlockButton");
				PulsarDeviceModel.SharedParamGroup.AddChilds(tswitchingCustomerByUnlockButton);
				DisconnectingCriteria.Add(new(tswitchingCustomerByUnlockButton, CurrentValueKind.ReadWrite));

				// День архивирования месячного архива
				var tmonthArchiveDay = new Dictionary<int, string>()
				{
					[0] = "Не используется"
				};
				// Day choices: 0 means unused, then 28 down to 1, added in that order. Days above
				// 28 are not offered.
				for (int day = 28; day > 0; day--)
				{
					tmonthArchiveDay.Add(day, day.ToString());
				}
				var monthArchiveDayParam = new DriverPropertyParamDataInfo("68f7580f-44fc-40ac-8d7a-ef8801667a3a", "День архивирования месячного архива", ConfigValueGroup.Default, new VariantValueFormat(tmonthArchiveDay), ValueUnit.Empty, new(1), "NetMonthArchiveDay");
				PulsarDeviceModel.SharedParamGroup.AddChilds(monthArchiveDayParam);
				SpecialMonthDaySettings = new(monthArchiveDayParam, CurrentValueKind.ReadWrite);

				// Время накопления средней мощности
				var taccumTimeAveragePower = new DriverPropertyParamDataInfo("89b34db5-2f7f-4bdd-abe3-833512eb4c1a", "Время накопления средней мощности", ConfigValueGroup.Default, new UnsignedValueFormat("D", (1, 600)), ValueUnit.Second, new(1), "NetAccumTimeAveragePower");
				PulsarDeviceModel.SharedParamGroup.AddChilds(taccumTimeAveragePower);
				AccumTimeAveragePowerKind = new(taccumTimeAveragePower, CurrentValueKind.ReadWrite);

				var dlmsGroup = new ParamGroupInfo("147aa167-0229-42ad-8862-6d28898a4b37", "DLMS/СПОДЭС");
				DlmsPasswords = new List<ParamKindInfo>();
				var tdlmsPasswordLls = new DriverPropertyParamDataInfo("b8e996ec-d2b2-408d-9010-86fcce4a1fc8", "Пароль LLS", ConfigValueGroup.Default, TextValueFormat.Default, ValueUnit.Empty, new(1), "NetDlmsLlsPassword");
				dlmsGroup.AddChilds(tdlmsPasswordLls);
				// Both DLMS passwords are write-only.
				DlmsPasswords.Add(new(tdlmsPasswordLls, CurrentValueKind.WriteOnly));
				var tdlmsPasswordHls = new DriverPropertyParamDataInfo("272f0080-b23f-4960-b2c7-ae95cb2178f9", "Пароль HLS", ConfigValueGroup.Default, TextValueFormat.Default, ValueUnit.Empty, new(1), "NetDlmsHlsPassword");
				dlmsGroup.AddChilds(tdlmsPasswordHls);
				DlmsPasswords.Add(new(tdlmsPasswordHls, CurrentValueKind.WriteOnly));

				//Коэффициенты трансформации
				var transformCoefGroup = new ParamGroupInfo("7e23be72-a9b4-4c07-b617-f7c3adaa5966", "Коэффициенты трансформации");
				// ParamSet offers the voltage ratios to Rt meters and the current ratios to the
				// lower current limits. Each ratio ranges over 1–10000 and has a matching LCD flag
				// under NetLcdUsingTransformCoef.
				VoltageTransformCoefParamKinds = new List<ParamKindInfo>();
				var tvoltageTransformCoef = new DriverPropertyParamDataInfo("e6588196-d4c7-4aa1-aed3-529bd70216cd", "По напряжению", ConfigValueGroup.Default, new UnsignedValueFormat("D", (1, 10000)), ValueUnit.Empty, new(1), "NetVoltageTransformCoef");
				transformCoefGroup.AddChilds(tvoltageTransformCoef);
				VoltageTransformCoefParamKinds.Add(new(tvoltageTransformCoef, CurrentValueKind.ReadWrite));
				var tmLcdUsingTransformCoefVoltage = new DriverPropertyParamDataInfo("5e3c6df2-8416-4142-b79e-068e11693937", "Учёт по напряжению на ЖКИ", ConfigValueGroup.Default, BoolValueFormat.OnOff, ValueUnit.Empty, new(1), "NetLcdUsingTransformCoef", "Voltage");
				transformCoefGroup.AddChilds(tmLcdUsingTransformCoefVoltage);
				VoltageTransformCoefParamKinds.Add(new(tmLcdUsingTransformCoefVoltage, CurrentValueKind.ReadWrite));
				CurrentTransformCoefParamKinds = new List<ParamKindInfo>();
				var tcurrentTransformCoef = new DriverPropertyParamDataInfo("b93e1655-c2de-44cb-b63b-79cb8ca86493", "По току", ConfigValueGroup.Default, new UnsignedValueFormat("D", (1, 10000)), ValueUnit.Empty, new(1), "NetCurrentTransformCoef");
				transformCoefGroup.AddChilds(tcurrentTransformCoef);
				CurrentTransformCoefParamKinds.Add(new(tcurrentTransformCoef, CurrentValueKind.ReadWrite));
				var tmLcdUsingTransformCoefCurrent = new DriverPropertyParamDataInfo("abb3e342-3e9b-49ec-8f94-de11bc448801", "Учёт по току на ЖКИ", ConfigValueGroup.Default, BoolValueFormat.OnOff, ValueUnit.Empty, new(1), "NetLcdUsingTransformCoef", "Current");
				transformCoefGroup.AddChilds(tmLcdUsingTransformCoefCurrent);
				CurrentTransformCoefParamKinds.Add(new(tmLcdUsingTransformCoefCurrent, CurrentValueKind.ReadWrite));
			}
		}

		/// <summary>
		/// Base code receives the typed three-phase driver through this override.
		/// </summary>
		protected override PulsarDeviceDriver CreatePulsarDriver() => CreateDriver();

		public ThreePhaseElectroMeterDriver CreateDriver() => CreateDriver<ThreePhaseElectroMeterDriver>();

		/// <summary>
		/// Runs the power-profile reader that suits the firmware first, then the special-month
		/// tasks where supported, and hands everything else to the base implementation last.
		/// </summary>
		protected override void ExecuteParamTask(IList<ParamTaskInfo> source)
		{
			// Чтение профиля мощности зависит от версии
			var powerProfiles = new ParamDataInfo[]
			{
				Params.PowerProfileActiveParam,
				Params.PowerProfileReactiveQ1Param,
				Params.PowerProfileReactiveQ4Param,
				Params.ReversePowerProfileActiveParam,
				Params.ReversePowerProfileReactiveQ2Param,
				Params.ReversePowerProfileReactiveQ3Param,
			};
			if (IsPowerProfileFunctionSupport)
			{
				// Both readers receive the same six profile parameters;
				// IsPowerProfileFunctionSupport decides which reader runs.
				ExecutePowerProfileFunctionReadingTasks(source, powerProfiles);
			}
			else
			{
				ExecutePowerProfileArchiveReadingTasks(source, powerProfiles);
			}

			// Особый день месяца
			if (Feature1_53 || Feature_116)
			{
				ExecuteSpecialMonthArchiveTasks(source);
			}

			// Всё остальное
			base.ExecuteParamTask(source);
		}

		protected override Dictionary<byte, string> GetErrorMask() => ErrorMask;

		/// <summary>
		/// Uses the DLMS tariff schedule when Feature3_53 or Feature_116 holds, and the legacy
		/// schedule otherwise.
		/// </summary>
		protected override TariffScheduleKind ScheduleKind => Feature3_53 || Feature_116 ? TariffScheduleKind.Dlms : TariffScheduleKind.Legacy;

		/// <summary>
		/// Packs the modification into two integers by bit position. serial = CurrentLimit |
		/// Interface &lt;&lt; 4, and version = ReactiveAccuracy | ActiveAccuracy &lt;&lt; 2 | Meter
		/// &lt;&lt; 4 | relay &lt;&lt; 6. With CurrentLimit 3 and Interface 1, serial is 3 + 16 =
		/// 19. The fields are ORed, so a value wider than its slot would overlap the next field.
		/// </summary>
		protected override LcdVersionInfo LcdVersion
		{
			get
			{
				int serial = 0;
				serial |= (int)Modification.CurrentLimit;
				serial |= ((int)Modification.Interface) << 4;
				int version = 0;
				version |= ((int)Modification.Meter) << 4;
				version |= Modification.Relay ? (1 << 6) : 0;
				version |= ((int)Modification.ActiveAccuracy) << 2;
				version |= (int)Modification.ReactiveAccuracy;
				return new(version, serial);
			}
		}

		public override string FriendlyName => GetFriendlyName(DeviceGroup.ElectroMeter, Manufacturer.Pulsar, "3Ф4Т");

		/// <summary>
		/// Builds the default display menu. When Feature7_53 or Feature_116 holds, it returns two
		/// copies of that menu, one for button switching and one for automatic switching, instead
		/// of the default itself.
		/// </summary>
		protected override MenuConfigModel[] BuildMenuConfigurations()
		{
			var defaultMenuConfiguration = new MenuConfigModel("Общая конфигурация");
			MenuGroup group;

			group = new MenuGroup("Системные");
			defaultMenuConfiguration.Groups.Add(group);
			// The numeric argument is the menu code. Codes do not follow group order: frequency is
			// 25 and GSM statistics is 57.
			new MenuItem(group, "Тест индикатора", 0, "01757826-497d-4202-b10b-8766168560cc", "Тест", true);
			new MenuItem(group, "Версия ПО", 1, "aebeb964-4692-4ce5-b954-b09e13dace17", "ПО", true);
			new MenuItem(group, "Текущая дата", 2, "fc2900ea-f894-42b8-8a23-de9cfd2c5cac", "Дт", false);
			new MenuItem(group, "Текущее время", 3, "5178e11c-61b2-4c16-b7a8-34626c4b6c63", "Вр", false);
			new MenuItem(group, "Температура в корпусе", 4, "36a58ee0-b789-4ffe-82e1-1a64d6ae6ae1", "Тмп", true);
			new MenuItem(group, "Коэффициент коррекции", 5, "7d1e69a7-dbe7-4207-8187-d4821e1c5239", "КК", true);
			new MenuItem(group, "Частота сети", 25, "a0aff1e4-d452-4bfb-8771-0867efe845e8", "F", false);
			if (Feature7_53 || Feature_116)
			{
				new MenuItem(group, "Статистика GSM", 57, "1dd61b96-d2c0-4806-bf98-cfdde36eae86", "GSM", false);
			}

			group = new MenuGroup("Ток");
			defaultMenuConfiguration.Groups.Add(group);
			new MenuItem(group, "Нейтраль", 6, "a3d60b79-9e1d-4e32-ab8b-0d604c326787", "In", false);
			new MenuItem(group, "Фаза A", 7, "b65c3c4e-dc3f-4612-b6d6-78d7ffbb46e1", "I1", false);
			new MenuItem(group, "Фаза B", 8, "4dd44d34-0cf7-459f-aec8-fc64b58b5ba2", "I2", false);
			new MenuItem(group, "Фаза C", 9, "95d644be-572a-45a3-8354-3542db633aee", "I3", false);

			group = new MenuGroup("Напряжение");
			defaultMenuConfiguration.Groups.Add(group);
			new MenuItem(group, "Фаза A", 10, "128aa913-f194-4b4a-adfb-cfb081f52346", "U1", false);
			new MenuItem(group, "Фаза B", 11, "955cb909-5a56-4cc1-971e-6c3c49f7b3cd", "U2", false);
			new MenuItem(group, "Фаза C", 12, "51c2321e-d695-408f-be6c-85bd190b2ee6", "U3", false);

			group = new MenuGroup("Активная мощность");
			defaultMenuConfiguration.Groups.Add(group);
			new MenuItem(group, "Сумма", 13, "d14528a0-6693-44b4-99e0-86f53995d12c", "PΣ", false);
			new MenuItem(group, "Фаза A", 14, "20bdb07c-b906-4466-b85a-841145e876f6", "P1", false);
			new MenuItem(group, "Фаза B", 15, "b2aa0215-d141-4658-bbed-71fa4cb4c5ed", "P2", false);
			new MenuItem(group, "Фаза C", 16, "be673096-419f-4e55-9fcc-0cde4b3347d7", "P3", false);

			group = new MenuGroup("Реактивная мощность");
			defaultMenuConfiguration.Groups.Add(group);
			new MenuItem(group, "Сумма", 17, "f6d757cb-308e-45dc-915a-2cef885799d2", "QΣ", false);
			new MenuItem(group, "Фаза A", 18, "9c693dd2-1537-473d-8f73-4c1cabd61f5c", "Q1", false);
			new MenuItem(group, "Фаза B", 19, "6c0e38a8-21cf-4749-b768-7d5b85384b8c", "Q2", false);
			new MenuItem(group, "Фаза C", 20, "9373ca68-c32e-4eea-be7a-20289bd12b6b", "Q3", false);

			group = new MenuGroup("Полная мощность");
			defaultMenuConfiguration.Groups.Add(group);
			new MenuItem(group, "Сумма", 21, "b5390f48-815e-4a07-805e-608bef26878f", "SΣ", false);
			new MenuItem(group, "Фаза A", 22, "983235cd-d0db-4191-8cd2-2ec2b31cad62", "S1", false);
			new MenuItem(group, "Фаза B", 23, "65fba439-2182-4ee2-8ce6-11bf6f90befe", "S2", false);
			new MenuItem(group, "Фаза C", 24, "573a46fa-b982-4b6f-8918-b4cc3a85bc5c", "S3", false);

			group = new MenuGroup("Коэффициент мощности");
			defaultMenuConfiguration.Groups.Add(group);
			new MenuItem(group, "Сумма", 26, "9336435a-1ee7-4e5e-b95d-5ac14a15c023", "COSΣ", false);
			new MenuItem(group, "Фаза A", 27, "f9a7c07b-8fc1-4cef-a2f0-43db6596ba26", "COS1", false);
			new MenuItem(group, "Фаза B", 28, "75720d02-f599-48ba-866e-6a8cc4955ce1", "COS2", false);
			new MenuItem(group, "Фаза C", 29, "974587e5-aae8-483e-81d3-d97619da3848", "COS3", false);

			// Each AddGroup uses three consecutive codes starting at its offset, giving 30–32,
			// 33–35 and so on up to 42–44. Month codes 48–52 and reverse codes 53–56 are passed
			// separately, and the sum group passes no reverse code.
			AddGroup(30, "Σ", "Сумма по тарифам", "6cb1838a-fa0c-458a-aff6-cbd2fe9cc246", "094c513a-973d-48ec-ae47-7f5a07659080", "ef61a83d-939e-4e22-9592-91911ad1732d", 48, "b15dc31a-7ee9-4a10-b60e-73f797234082");
			AddGroup(33, "T1", "Тариф 1", "2fce6ea0-ba1c-4dfd-afac-87229ddb7f3a", "6bf47f9d-85bd-47c7-a056-ed7536c4462c", "f3943e69-716e-4735-9892-a066fe66cbb2", 49, "bd63b874-8e7c-4cb1-8885-5f9573e24e08", 53, "8afb77ae-d866-4fbc-915f-b304ba3e8f84");
			AddGroup(36, "T2", "Тариф 2", "cde33db8-b800-45c2-8f6d-8f8bcb4f1fc8", "7262c676-986b-46dd-bd92-950d32a77411", "598532a3-76ae-479f-99b1-bc27641f54fb", 50, "351bc625-55b8-4a33-b447-9e21fca6fc88", 54, "132a9461-d831-4462-8c9f-54ac25c8b136");
			AddGroup(39, "T3", "Тариф 3", "8c0a5a23-1142-4e6f-81f3-5d85c28ab17c", "140b2fb4-212c-4e7a-980d-6f52152f3d54", "e0653b35-8905-4442-b29c-c2b832b8092a", 51, "5c4c2ed9-a27c-4af2-aeee-b0fc195d6b66", 55, "3190d966-667c-4cc3-aa0c-04ddb366ae73");
			AddGroup(42, "T4", "Тариф 4", "ff0b59a7-435d-4956-bf85-2765d2f1a250", "d96f9170-745c-4c4a-a0ad-1f11d0b615d6", "254c9272-18c7-42fb-b57a-ea64454eb0fc", 52, "0dc9123a-8f8f-48de-9986-17d62db4eff4", 56, "dae30d0f-f960-49be-91cd-52c1a12a4fab");

			if (Feature1_53 || Feature_116)
			{
				if (Storage.Get(energyRegistrationTypeProperty) == ElectroMeterDriver.EnergyRegistrationType.DualDirection)
				{
					// The reverse group uses codes 45–47 and exists only for DualDirection
					// registration. Its group and item labels change when Feature7_53 or
					// Feature_116 holds.
					group = new MenuGroup(Feature7_53 || Feature_116 ? "Генерация по сумме тарифов" : "Реверс");
					new MenuItem(group, Feature7_53 || Feature_116 ? "Активная энергия" : "Активная энергия генерация", 45, "e25a2377-e527-446a-8455-f989f1ceb8f2", "A-Σ", true);
					new MenuItem(group, "Реактивная энергия Q2", 46, "7abc2642-bbc6-427b-9ee7-2e213194908e", "Q2-Σ", true);
					new MenuItem(group, "Реактивная энергия Q3", 47, "1316aaa0-846a-4fb3-bdf0-224a9cd4d6f7", "Q3-Σ", true);
					defaultMenuConfiguration.Groups.Add(group);
				}
			}

			MenuConfigModel[] configs = new[]
			{
				defaultMenuConfiguration
			};

			if (Feature7_53 || Feature_116)
			{
				var buttonConfiguration = new MenuConfigModel("Переключение по кнопке");
				// Both new configurations are filled from the default configuration through
				// Assign.
				buttonConfiguration.Assign(defaultMenuConfiguration);
				var automaticConfiguration = new MenuConfigModel("Автоматическое переключение");
				automaticConfiguration.Assign(defaultMenuConfiguration);
				configs = new MenuConfigModel[]
				{
					buttonConfiguration,
					automaticConfiguration
				};
			}

			// Local function, declared after its calls, that captures defaultMenuConfiguration;
			// offset++ hands out three consecutive codes. Offset 33 gives codes 33, 34 and 35,
			// plus month code 49 and reverse code 53.
			void AddGroup(int offset, string /*!*/ shortName, string /*!*/ name, string /*!*/ g1, string /*!*/ g2, string /*!*/ g3, int monthIndex, string /*!*/ monthId, int reverseIndex = -1, string reverseId = "")
			{
				MenuGroup group = new MenuGroup(name);
				defaultMenuConfiguration.Groups.Add(group);
				new MenuItem(group, "Активная энергия потребление", offset++, g1, "A+" + shortName, true);
				// Labels and short names switch to consumption and generation wording when
				// Feature7_53 or Feature_116 holds.
				new MenuItem(group, "Реактивная энергия " + ((Feature7_53 || Feature_116) ? "потребление" : "Q1"), offset++, g2, ((Feature7_53 || Feature_116) ? "R+ " : "Q1+") + shortName, true);
				new MenuItem(group, "Реактивная энергия " + ((Feature7_53 || Feature_116) ? "генерация" : "Q4"), offset++, g3, ((Feature7_53 || Feature_116) ? "R- " : "Q4+") + shortName, true);
				if (Feature1_53 || Feature_116)
				{
					new MenuItem(group, "Активная энергия потребление за последний месяц", monthIndex, monthId, "МА+" + shortName, true);
				}
				// The default of −1 skips the generation item, which only tariff groups request;
				// it also needs Feature7_53 or Feature_116 and DualDirection registration.
				if (reverseIndex != -1)
				{
					if (Feature7_53 || Feature_116)
					{
						// Активная энергия генерация
						if (Storage.Get(energyRegistrationTypeProperty) == ElectroMeterDriver.EnergyRegistrationType.DualDirection)
						{
							new MenuItem(group, "Активная энергия генерация", reverseIndex, reverseId, "А-" + shortName, true);
						}
					}
				}
			}

			return configs;
		}
	}
}
