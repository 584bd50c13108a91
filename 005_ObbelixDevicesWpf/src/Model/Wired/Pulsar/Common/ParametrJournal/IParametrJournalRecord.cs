using System;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal
{
    /// <summary>
    /// Интерфейс записи журнала
    /// </summary>
    public interface IParametrJournalRecord
    {
        /// <summary>
        /// Номер записи
        /// </summary>
        int Number { get; }

        /// <summary>
        /// Дата события
        /// </summary>
        DateTime DateTime { get; }      
    }


    /// <summary>
    /// Тип данных параметра
    /// </summary>
    public enum ParameterDataType
    {
        /// <summary>
        /// Неизвестно
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 8-битное беззнаковое целое
        /// </summary>
        UInt8,

        /// <summary>
        /// 16-битное беззнаковое целое (little endian)
        /// </summary>
        UInt16,

        /// <summary>
        /// 32-битное беззнаковое целое (little endian)
        /// </summary>
        UInt32,

        /// <summary>
        /// 64-битное беззнаковое целое (little endian)
        /// </summary>   
        UInt64,

        /// <summary>
        /// 8-битное знаковое целое
        /// </summary>
        Int8,

        /// <summary>
        /// 16-битное знаковое целое (little endian)
        /// </summary>
        Int16,

        /// <summary>
        /// 32-битное знаковое целое (little endian)
        /// </summary>
        Int32,

        /// <summary>
        /// 64-битное знаковое целое (little endian)
        /// </summary>
        Int64,

        /// <summary>
        /// Булево значение (8-бит)
        /// </summary>
        Bool,

        /// <summary>
        /// Строка
        /// </summary>
        Bytes,

        /// <summary>
        /// Вещественное число 32-битное
        /// </summary>
        Float32,

        /// <summary>
        /// Вещественное число 64-битное
        /// </summary>
        Float64
    }
}
