/*
 * Stores a single value of any supported kind in one 8-byte slot, read back as bool, double,
 * unsigned, signed or DateTime, plus a separate reference slot for arbitrary objects. A non-null
 * reference switches the value into object mode; otherwise it is a primitive, so a default
 * instance is a primitive whose bits are all zero. The object-taking From methods convert boxed
 * CLR numbers into one view and report failure through their return value, while FromValue hands
 * conversion to a ValueFormat.
 */
using System;
using System.Runtime.InteropServices;

namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>Структура, хранящая данные любого формата.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct ValueData
    {
        /// <summary>Булево данное.</summary>
        [FieldOffset(0)] private bool @bool;

        /// <summary>Данное вещественного типа.</summary>
        [FieldOffset(0)] private double real;

        /// <summary>Данное беззнакового типа.</summary>
        [FieldOffset(0)] private UInt64 unsigned;

        /// <summary>Данное знакового типа.</summary>
        [FieldOffset(0)] private Int64 signed;

        /// <summary>Данное отметки времени.</summary>
        [FieldOffset(0)] private DateTime datetime;

        /// <summary>Объект.</summary>
        [FieldOffset(8)] private object obj;

        private void CheckObject()
        {
            if (!IsObjectReady) throw new InvalidOperationException("object is not assigned");
        }

        /// <summary>
        /// Primitive getters check only that no object is stored; which view was last written is
        /// not tracked. So FromUnsigned(1).Real returns the double whose bit pattern is 1, a tiny
        /// subnormal, not 1.0.
        /// </summary>
        private void CheckPrimitive()
        {
            if (!IsPrimitiveReady) throw new InvalidOperationException("primitive is not assigned");
        }

        public override bool Equals(object other)
        {
            if (!(other is ValueData)) return false;
            var value = (ValueData)other;
            // Values of different modes are never equal. Primitives compare by their raw 8 bytes
            // through the unsigned view, so a real and an unsigned with the same bit pattern are
            // equal. Objects compare with the stored object's Equals.
            if (IsPrimitiveReady != value.IsPrimitiveReady) return false;
            if (IsPrimitiveReady) return Unsigned == value.Unsigned;
            return Object.Equals(value.Object);
        }

        public override int GetHashCode()
        {
            // Hashes the raw bits in primitive mode, matching the bitwise equality above.
            if (IsPrimitiveReady) return Unsigned.GetHashCode();
            return Object.GetHashCode();
        }

        public override string ToString()
        {
            // Primitive values always print as the unsigned view, whatever kind was stored:
            // FromReal(1.0) prints 4607182418800017408.
            if (IsPrimitiveReady) return Unsigned.ToString();
            return Object.ToString();
        }

        /// <summary>Готов ли объект.</summary>
        public bool IsObjectReady
        {
            // The mode comes from obj alone; there is no separate tag.
            get { return obj != null; }
        }

        /// <summary>Готов ли примитив.</summary>
        public bool IsPrimitiveReady
        {
            get { return obj == null; }
        }

        /// <summary>Объект.</summary>
        /// <exception cref="System.InvalidOperationException">Не задан объект.</exception>
        public object Object
        {
            get
            {
                CheckObject();
                return obj;
            }
        }

        /// <summary>Булево данное.</summary>
        /// <exception cref="System.InvalidOperationException">Не задан примитивный тип.</exception>
        public bool Bool
        {
            get
            {
                CheckPrimitive();
                return @bool;
            }
        }

        /// <summary>Вещественное данное.</summary>
        /// <exception cref="System.InvalidOperationException">Не задан примитивный тип.</exception>
        public Double Real
        {
            get
            {
                CheckPrimitive();
                return real;
            }
        }

        /// <summary>Беззнаковое данное.</summary>
        /// <exception cref="System.InvalidOperationException">Не задан примитивный тип.</exception>
        public UInt64 Unsigned
        {
            get
            {
                CheckPrimitive();
                return unsigned;
            }
        }

        /// <summary>Знаковое данное.</summary>
        /// <exception cref="System.InvalidOperationException">Не задан примитивный тип.</exception>
        public Int64 Signed
        {
            get
            {
                CheckPrimitive();
                return signed;
            }
        }

        /// <summary>Данное отметки времени.</summary>
        /// <exception cref="System.InvalidOperationException">Не задан примитивный тип.</exception>
        public DateTime DateTime
        {
            get
            {
                CheckPrimitive();
                return datetime;
            }
        }

        /// <summary>Создать объектные данные.</summary>
        /// <param name="value">Значение.</param>
        /// <returns>Объектные данные.</returns>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="value"/> равно <see langword="null"/>.</exception>
        public static ValueData FromObject(object value)
        {
            // A null would leave the value in primitive mode, so it is refused.
            if (value == null) throw new ArgumentNullException("value");
            return new ValueData() { obj = value };
        }

        /// <summary>Создать булевы данные.</summary>
        /// <param name="value">Значение.</param>
        /// <returns>Булевы данные.</returns>
        public static ValueData FromBool(bool value)
        {
            // Only the bool byte is written; the other bytes of the slot stay zero from the fresh
            // struct, and the bitwise Equals and GetHashCode depend on that.
            return new ValueData() { @bool = value };
        }

        /// <summary>Создать булевы данные из значения.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="dest">Данные назначения.</param>
        /// <returns><see langword="true"/> - успешно; <see langword="false"/> - ошибка.</returns>
        public static bool FromBool(object value, out ValueData dest)
        {
            // Goes through the real conversion, so any supported numeric input is accepted and
            // nonzero means true: byte 2 gives true, 0.0 gives false, and a string fails with a
            // default dest.
            bool success = FromReal(value, out dest);
            if (!success) return false;
            // Rebuilds dest as a bool, so its bytes match FromBool(true) or FromBool(false) rather
            // than the double.
            dest = FromBool(dest.Real != 0);
            return true;
        }

        /// <summary>Создать вещественные данные.</summary>
        /// <param name="value">Значение.</param>
        /// <returns>Вещественные данные.</returns>
        public static ValueData FromReal(double value)
        {
            return new ValueData() { real = value };
        }

        /// <summary>Создать вещественные данные из значения.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="dest">Данные назначения.</param>
        /// <returns><see langword="true"/> - успешно; <see langword="false"/> - ошибка.</returns>
        public static bool FromReal(object value, out ValueData dest)
        {
            double real;
            // Accepts every signed and unsigned integer type, both floating types, bool and enums,
            // widening each to double; anything else, including null, returns false with a default
            // dest.
            if (value is SByte) { SByte v = (SByte)value; real = v; }
            else if (value is Byte) { Byte v = (Byte)value; real = v; }
            else if (value is Boolean) { Boolean v = (Boolean)value; real = BoolValueFormat.BoolToUnsigned(v); }
            else if (value is Int16) { Int16 v = (Int16)value; real = v; }
            else if (value is UInt16) { UInt16 v = (UInt16)value; real = v; }
            else if (value is Int32) { Int32 v = (Int32)value; real = v; }
            else if (value is UInt32) { UInt32 v = (UInt32)value; real = v; }
            else if (value is Int64) { Int64 v = (Int64)value; real = v; }
            else if (value is UInt64) { UInt64 v = (UInt64)value; real = v; }
            else if (value is Single) { Single v = (Single)value; real = v; }
            else if (value is Double) { Double v = (Double)value; real = v; }
            else if (value is Enum) { Enum v = value as Enum; real = global::Obbelix.Helpers.DataHelper.ChangeType<double>(global::Obbelix.Helpers.EnumHelper.ToNumber(v)); }
            else { dest = new ValueData(); return false; }
            dest = FromReal(real);
            return true;
        }

        /// <summary>Создать беззнаковые данные.</summary>
        /// <param name="value">Значение.</param>
        /// <returns>Беззнаковые данные.</returns>
        public static ValueData FromUnsigned(UInt64 value)
        {
            return new ValueData() { unsigned = value };
        }

        /// <summary>Создать беззнаковые данные из значения.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="dest">Данные назначения.</param>
        /// <returns><see langword="true"/> - успешно; <see langword="false"/> - ошибка.</returns>
        public static bool FromUnsigned(object value, out ValueData dest)
        {
            UInt64 unsigned;
            // Only unsigned integer types and bool are taken directly; signed types such as Int32
            // fail even when positive. An enum is turned into a number by EnumHelper.ToNumber and
            // tried again, so it succeeds only when that number's type is one of these.
            if (value is Byte) { Byte v = (Byte)value; unsigned = v; }
            else if (value is Boolean) { Boolean v = (Boolean)value; unsigned = BoolValueFormat.BoolToUnsigned(v); }
            else if (value is UInt16) { UInt16 v = (UInt16)value; unsigned = v; }
            else if (value is UInt32) { UInt32 v = (UInt32)value; unsigned = v; }
            else if (value is UInt64) { UInt64 v = (UInt64)value; unsigned = v; }
            else { Enum v = value as Enum; if (v != null) return FromUnsigned(global::Obbelix.Helpers.EnumHelper.ToNumber(v), out dest); else dest = new ValueData(); return false; }
            dest = FromUnsigned(unsigned);
            return true;
        }

        /// <summary>Создать знаковые данные.</summary>
        /// <param name="value">Значение.</param>
        /// <returns>Знаковые данные.</returns>
        public static ValueData FromSigned(Int64 value)
        {
            return new ValueData() { signed = value };
        }

        /// <summary>Создать знаковые данные из значения.</summary>
        /// <param name="value">Значение.</param>
        /// <param name="dest">Данные назначения.</param>
        /// <returns><see langword="true"/> - успешно; <see langword="false"/> - ошибка.</returns>
        public static bool FromSigned(object value, out ValueData dest)
        {
            Int64 signed;
            // Takes the signed types and the unsigned types up to 32 bits, all of which fit in
            // Int64; UInt64 is not accepted, and enums are converted and retried as in
            // FromUnsigned. UInt32 4294967295 stays 4294967295, not -1.
            if (value is SByte) { SByte v = (SByte)value; signed = v; }
            else if (value is Byte) { Byte v = (Byte)value; signed = v; }
            else if (value is Boolean) { Boolean v = (Boolean)value; signed = BoolValueFormat.BoolToUnsigned(v); }
            else if (value is Int16) { Int16 v = (Int16)value; signed = v; }
            else if (value is UInt16) { UInt16 v = (UInt16)value; signed = v; }
            else if (value is Int32) { Int32 v = (Int32)value; signed = v; }
            else if (value is UInt32) { UInt32 v = (UInt32)value; signed = v; }
            else if (value is Int64) { Int64 v = (Int64)value; signed = v; }
            else { Enum v = value as Enum; if (v != null) return FromSigned(global::Obbelix.Helpers.EnumHelper.ToNumber(v), out dest); else dest = new ValueData(); return false; }
            dest = FromSigned(signed);
            return true;
        }

        /// <summary>Создать данные отметки времени.</summary>
        /// <param name="value">Значение.</param>
        /// <returns>Данные отметки времени.</returns>
        public static ValueData FromDateTime(DateTime value)
        {
            // DateTime fits the 8-byte slot, so its whole internal value is kept, and Unsigned
            // then exposes those raw bits.
            return new ValueData() { datetime = value };
        }

        /// <summary>Создать данные из значения с заданным форматом.</summary>
        /// <param name="format">Формат данных.</param>
        /// <param name="value">Значение.</param>
        /// <returns>Данные.</returns>
        public static ValueData? FromValue(ValueFormat format, object value = null)
        {
            // A missing value gives null rather than an error, unlike
            // ValueFormat.FromValue(object), which throws on null.
            if (value == null) return null;
            ValueData dest;
            // A value the format cannot convert throws here, whereas the ValueFormat overload
            // returns null instead.
            if (!format.FromValue(value, out dest)) throw new InvalidOperationException("unknown type");
            return dest;
        }
    }
}
