using System;

namespace Obbelix.Helpers
{
    public static class VersionInfoHelper
    {
        #region Methods
        /// <summary>
        /// Inverse of VersionInfo.Parse(byte[]); each value is cut to its byte width, so a legacy
        /// product of 0 is written as 0 and reads back as null.
        /// </summary>
        public static byte[] ToBinary(this VersionInfo version)
        {
            // буфер
            byte[] result = new byte[VersionInfo.BINARY_SIZE];

            // метод для вывода числа в формат 8 бит в порядке LSB
            void U8(int offset, int value)
            {
                result[offset] = (byte)(value & 0xFF);
            }

            // метод для формата 16 бит в порядке LSB
            void U16(int lsb, int msb, int value)
            {
                U8(lsb, value);
                U8(msb, value >> 8);
            }

            // запись
            U16(0, 1, version.Product);
            U8(2, version.Hardware);
            U16(4, 5, version.Software);
            U8(6, version.Revision);
            // Low byte goes to 7 and high byte to 3, matching the reader's split layout.
            U16(7, 3, version.Modification);

            // вывод
            return result;
        }


        /// <summary>
        /// Product must match; hardware and modification are compared only when given.
        /// </summary>
        public static bool IsHardwareEquals(this VersionInfo version, int product,
            int? hardware = null, int? modification = null)
        {
            // обязательная проверка
            if (product != version.Product)
                return false;

            // конкретное аппаратное исполнение
            if (hardware.HasValue && hardware.Value != version.Hardware)
                return false;

            // конкретное исполнение конструкции
            if (modification.HasValue && modification.Value != version.Modification)
                return false;

            return true;
        }

        public static bool IsHardwareEquals(this VersionInfo version, VersionInfo other)
        {
            return version.IsHardwareEquals(other.Product, other.Hardware, other.Modification);
        }

        /// <summary>
        /// Compares software first, then revision only when given; a positive result means this
        /// version is newer.
        /// </summary>
        public static int SoftwareCompare(this VersionInfo version, int software,
            int? revision = null)
        {
            // проверка однопрограммного исполнения
            int result = version.Software.CompareTo(software);

            // проверка не нужна или требуется полная проверка
            if (result != 0 || !revision.HasValue)
                return result;

            // проверка версии программы
            return version.Revision.CompareTo(revision.Value);
        }

        public static int SoftwareCompare(this VersionInfo version, VersionInfo other)
        {
            // проверки соответствия
            return version.SoftwareCompare(other.Software, other.Revision);
        }

        /// <summary>
        /// Returns null when products, hardware or modification differ; otherwise the software
        /// comparison.
        /// </summary>
        public static int? Compare(this VersionInfo a, VersionInfo b)
        {
            // оборудование прошло проверку
            if (a.IsHardwareEquals(b))
                return a.SoftwareCompare(b);

            // оборудование не подходит по типу
            return null;
        }
        #endregion
    }
}
