/*
 * Describes typed device properties as leaves of the info tree. Each property knows its default
 * value and how to turn a value into text and back. The non-generic base exposes object-typed
 * DefaultValue, Seriaize and Deserialize for storage code. PropertyDeviceInfo<TValue> forwards
 * these to typed methods that each concrete class implements, using invariant-culture formatting.
 * Parsers fall back to the default on text they cannot read rather than throwing. The nullable
 * wrapper maps empty text to null and passes real values to an inner property.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

#nullable enable

namespace Obbelix.Devices.Wpf.Info
{
    /// <summary>
    /// Представляет информацию о свойстве для создания устройства.
    /// </summary>
    public abstract class PropertyDeviceInfo : BaseDeviceInfo
    {
        public new ClassDeviceInfo? Parent => (ClassDeviceInfo?)InternalParent;

        /// <summary>
        /// A property must hang under a class node. A property node or null throws.
        /// </summary>
        protected sealed override BaseDeviceInfo InternalParent
        {
            get => base.InternalParent;
            set
            {
                if (value is not ClassDeviceInfo)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                base.InternalParent = value;
            }
        }

        /// <summary>
        /// Properties are leaves and always report the shared empty child list.
        /// </summary>
        protected sealed override IList<BaseDeviceInfo> InternalChilds => TreeNodeHelper<BaseDeviceInfo>.EmptyChilds;

        /// <summary>
        /// Invariant culture keeps the stored text the same in every user locale, so 1.5 is always
        /// written with a dot.
        /// </summary>
        protected static readonly IFormatProvider FormatProvider = CultureInfo.InvariantCulture;

        protected internal PropertyDeviceInfo(string id) : base(id) { }

        /// <summary>
        /// Возвращает значение по умолчанию.
        /// </summary>
        public abstract object DefaultValue { get; }

        /// <summary>
        /// Сериализует значение свойства.
        /// </summary>
        /// <param name="value"> Значение свойства. </param>
        /// <returns> Сериализованное значение. </returns>
        public abstract string Seriaize(object value);

        /// <summary>
        /// Десериализует значение свойства.
        /// </summary>
        /// <param name="data"> Сериализованное значение. </param>
        /// <returns> Десериализованное значение. </returns>
        public abstract object Deserialize(string data);
    }

    /// <summary>
    /// Представляет информацию о свойстве с указанным типом, для создания устройства.
    /// </summary>
    /// <typeparam name="TValue"> Тип свойства. </typeparam>
    public abstract class PropertyDeviceInfo<TValue> : PropertyDeviceInfo, ITypeValue<TValue>
    {
        public TValue DefaultValueGeneric { get; private set; }
        /// <summary>
        /// The default is boxed here. The scope setter compares values against it with
        /// object.Equals to decide whether anything needs storing.
        /// </summary>
        public sealed override object DefaultValue => DefaultValueGeneric;

        /// <summary>
        /// Сериализует значение свойства.
        /// </summary>
        /// <param name="value"> Значение свойства. </param>
        /// <returns> Сериализованное значение. </returns>
        public abstract string SeriaizeGeneric(TValue value);

        /// <summary>
        /// Десериализует значение свойства.
        /// </summary>
        /// <param name="data"> Сериализованное значение. </param>
        /// <returns> Десериализованное значение. </returns>
        public abstract TValue DeserializeGeneric(string data);

        /// <summary>
        /// Unboxing throws when the value is not a TValue, or when it is null and TValue is a
        /// non-nullable value type.
        /// </summary>
        public sealed override string Seriaize(object value) => SeriaizeGeneric((TValue)value);

        /// <summary>
        /// Null text is rejected here, so typed parsers never see null. The scope passes empty text
        /// for missing entries instead.
        /// </summary>
        public sealed override object Deserialize(string data) => DeserializeGeneric(data ?? throw new ArgumentNullException(nameof(data)));

        protected internal PropertyDeviceInfo(string id, TValue defaultValue) : base(id)
        {
            DefaultValueGeneric = defaultValue;
        }

        /// <summary>
        /// default! leaves DefaultValueGeneric as default(TValue), which is null for reference
        /// types.
        /// </summary>
        protected internal PropertyDeviceInfo(string id) : this(id, default!)
        {
        }
    }

    /// <summary>
    /// Wraps a non-nullable property so that null can be stored. Its default is null, so the scope
    /// never stores a null value, and empty text reads back as null.
    /// </summary>
    public class NullablePropertyDeviceInfo<TValue> : PropertyDeviceInfo<TValue?> where TValue : struct
    {
        /// <summary>
        /// The wrapped property's Id is passed on as text, so the wrapper gets the same id as the
        /// inner property.
        /// </summary>
        public NullablePropertyDeviceInfo(PropertyDeviceInfo<TValue> realProperty) : base(realProperty.Id.ToString(), default)
        {
            this.realProperty = realProperty;
        }

        /// <summary>
        /// For example, "" gives null and "42" gives the inner property's value 42. Text the inner
        /// property cannot parse gives the inner default (such as 0), not null.
        /// </summary>
        public sealed override TValue? DeserializeGeneric(string data) => string.IsNullOrEmpty(data) ? DefaultValueGeneric : realProperty.DeserializeGeneric(data);
        /// <summary>
        /// Null becomes empty text, which the scope treats as absent.
        /// </summary>
        public sealed override string SeriaizeGeneric(TValue? value) => value == null ? string.Empty : realProperty.SeriaizeGeneric(value.Value);

        private readonly PropertyDeviceInfo<TValue> realProperty;
    }

    /// <summary>
    /// Представляет информацию о свойстве с типом int, для создания устройства.
    /// </summary>
    public sealed class IntPropertyDeviceInfo : PropertyDeviceInfo<int>
    {
        public IntPropertyDeviceInfo(string id, int defaultValue = default) : base(id, defaultValue)
        {
        }

        public override string SeriaizeGeneric(int value) => value.ToString(FormatProvider);
        /// <summary>
        /// Text that is not an int, such as "" or "1.5", yields the default.
        /// </summary>
        public override int DeserializeGeneric(string data) => int.TryParse(data, out var retval) ? retval : DefaultValueGeneric;
    }

    /// <summary>
    /// Представляет информацию о свойстве с типом uint, для создания устройства.
    /// </summary>
    public sealed class UintPropertyDeviceInfo : PropertyDeviceInfo<uint>
    {
        public UintPropertyDeviceInfo(string id, uint defaultValue = default) : base(id, defaultValue)
        {
        }

        public override string SeriaizeGeneric(uint value) => value.ToString(FormatProvider);
        /// <summary>
        /// Negative text such as "-1" fails to parse and yields the default.
        /// </summary>
        public override uint DeserializeGeneric(string data) => uint.TryParse(data, out var retval) ? retval : DefaultValueGeneric;
    }

    /// <summary>
    /// Представляет информацию о свойстве с типом ulong, для создания устройства.
    /// </summary>
    public sealed class UlongPropertyDeviceInfo : PropertyDeviceInfo<ulong>
    {
        public UlongPropertyDeviceInfo(string id, ulong defaultValue = default) : base(id, defaultValue)
        {
        }

        public override string SeriaizeGeneric(ulong value) => value.ToString(FormatProvider);
        public override ulong DeserializeGeneric(string data) => ulong.TryParse(data, out var retval) ? retval : DefaultValueGeneric;
    }

    /// <summary>
    /// Представляет информацию о свойстве с типом double, для создания устройства.
    /// </summary>
    public sealed class RealPropertyDeviceInfo : PropertyDeviceInfo<double>
    {
        /// <summary>
        /// A fraction rank selects the fixed-point "F" format with that many decimals, so rank 2
        /// writes 3.14159 as "3.14". Without a rank, "R" writes a round-trip form. Ranks outside
        /// 0..15 throw.
        /// </summary>
        public RealPropertyDeviceInfo(string id, int? fractionRank = null, double defaultValue = default) : base(id, defaultValue)
        {
            if(fractionRank != null)
            {
                if(fractionRank < 0 || fractionRank > 15)
                {
                    throw new ArgumentOutOfRangeException(nameof(fractionRank)); // see .net double formatter loose exact on bigger value
                }
            }

            format = fractionRank != null ? "F" : "R";
            if (fractionRank != null)
            {
                format += fractionRank;
            }
        }

        private readonly string format;

        public override string SeriaizeGeneric(double value) => value.ToString(format, FormatProvider);
        /// <summary>
        /// NumberStyles.Float accepts surrounding spaces, a sign, a decimal point and an exponent,
        /// but not thousands separators.
        /// </summary>
        public override double DeserializeGeneric(string data) => double.TryParse(data, NumberStyles.Float, FormatProvider, out var retval) ? retval : DefaultValueGeneric;
    }

    /// <summary>
    /// Представляет информацию о свойстве с типом bool, для создания устройства.
    /// </summary>
    public sealed class BoolPropertyDeviceInfo : PropertyDeviceInfo<bool>
    {
        public BoolPropertyDeviceInfo(string id, bool defaultValue = false) : base(id, defaultValue)
        {
        }

        /// <summary>
        /// Values are written as "True" or "False". bool.TryParse reads either back without regard
        /// to case.
        /// </summary>
        public override string SeriaizeGeneric(bool value) => value.ToString(FormatProvider);
        public override bool DeserializeGeneric(string data) => bool.TryParse(data, out var retval) ? retval : DefaultValueGeneric;
    }

    /// <summary>
    /// Представляет информацию о свойстве с типом string, для создания устройства.
    /// </summary>
    public sealed class StringPropertyDeviceInfo : PropertyDeviceInfo<string>
    {
        public StringPropertyDeviceInfo(string id, string? defaultValue = null) : base(id, defaultValue!)
        {
        }

        /// <summary>
        /// Strings are stored exactly as given, with no conversion.
        /// </summary>
        public override string SeriaizeGeneric(string value) => value;
        public override string DeserializeGeneric(string data) => data ?? DefaultValueGeneric;
    }

    /// <summary>
    /// Представляет информацию о свойстве с типом VersionInfo, для создания устройства.
    /// </summary>
    public sealed class VersionInfoPropertyDeviceInfo : PropertyDeviceInfo<VersionInfo>
    {
        public VersionInfoPropertyDeviceInfo(string id, VersionInfo? defaultValue = null) : base(id, defaultValue!)
        {
        }

        public override string SeriaizeGeneric(VersionInfo value) => value == null ? string.Empty : value.ToString();
        /// <summary>
        /// When VersionInfo.Parse returns null, the default is used.
        /// </summary>
        public override VersionInfo DeserializeGeneric(string data) => VersionInfo.Parse(data) ?? DefaultValueGeneric;
    }

    /// <summary>
    /// Представляет информацию о свойстве с типом TEnum, для создания устройства.
    /// </summary>
    public class EnumPropertyDeviceInfo<TEnum> : PropertyDeviceInfo<TEnum> where TEnum : struct
    {
        public EnumPropertyDeviceInfo(string id, TEnum defaultValue = default) : base(id, defaultValue)
        {
        }

        /// <summary>
        /// Written as the enum member name, or as the number for an undefined value. Reading
        /// ignores case and also accepts numeric text.
        /// </summary>
        public sealed override string SeriaizeGeneric(TEnum value) => value.ToString();
        public sealed override TEnum DeserializeGeneric(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return DefaultValueGeneric;
            }

            if (Enum.TryParse<TEnum>(data, true, out var value))
            {
                return value;
            }

            return DefaultValueGeneric;
        }
    }

    public sealed class ArchiveTypePropertyDeviceInfo : EnumPropertyDeviceInfo<ArchiveType>
    {
        public ArchiveTypePropertyDeviceInfo(string id) : base(id, default)
        {
        }
    }

    /// <summary>
    /// Wraps an ArchiveTypePropertyDeviceInfo with the same id, so a null archive type is stored as
    /// an absent entry.
    /// </summary>
    public sealed class NullableArchiveTypePropertyDeviceInfo : NullablePropertyDeviceInfo<ArchiveType>
    {
        public NullableArchiveTypePropertyDeviceInfo(string id) : base(new ArchiveTypePropertyDeviceInfo(id))
        { }
    }

    /// <summary>
    /// Представляет информацию о свойстве с типом DateTime, для создания устройства.
    /// </summary>
    public sealed class DateTimePropertyDeviceInfo : PropertyDeviceInfo<DateTime>
    {
        public DateTimePropertyDeviceInfo(string id, DateTime defaultValue = default) : base(id, defaultValue)
        {
        }

        /// <summary>
        /// The invariant general format keeps whole seconds only. Milliseconds and DateTimeKind are
        /// not written, so a round trip loses them.
        /// </summary>
        public override string SeriaizeGeneric(DateTime value) => value.ToString(FormatProvider);
        public override DateTime DeserializeGeneric(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return DefaultValueGeneric;
            }

            if (DateTime.TryParse(data, FormatProvider, DateTimeStyles.None, out var dateTime))
            {
                return dateTime;
            }

            return DefaultValueGeneric;
        }
    }

    public sealed class NullableDateTimePropertyDeviceInfo : NullablePropertyDeviceInfo<DateTime>
    {
        /// <summary>
        /// The inner default is default(DateTime), that is DateTime.MinValue. It is used when
        /// non-empty text fails to parse.
        /// </summary>
        public NullableDateTimePropertyDeviceInfo(string id) : base(new DateTimePropertyDeviceInfo(id, default))
        {
        }
    }
}
