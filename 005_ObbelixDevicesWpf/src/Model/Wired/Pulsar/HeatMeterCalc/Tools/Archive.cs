/*
 * Parses a heat meter archive file into header fields and three lists of dated records: hourly,
 * daily and monthly. Read drives every step in a fixed order through the shared pointer field, and
 * each reader method advances the pointer past what it consumes, so the calls cannot be reordered.
 * Most header values are length-prefixed, and two bytes are skipped between fields. Each archive
 * block is cut into 4-byte values, grouped countChannels per record, and dated by stepping from
 * LastDate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc.Tools
{
    public class Archive
    {
        /// <summary>
        /// Byte count of the signature at the file start. It must be at least 4 because it is read
        /// as a UInt32, and it is also the index ReadVersion reads from.
        /// </summary>
        private readonly int sizeSignature;
        private readonly int sizeVersion;
        /// <summary>
        /// Number of 4-byte values per record; a block whose value count is not a multiple of it
        /// ends with a shorter record.
        /// </summary>
        private readonly int countChannels;
        /// <summary>
        /// Read position into the file bytes, shared by all reader methods. It is never reset, so
        /// one instance reads one file.
        /// </summary>
        private int pointer = 0;

        public Archive(int sizeSignature, int sizeVersion, int countChannels)
        {
            this.sizeSignature = sizeSignature;
            this.sizeVersion = sizeVersion;
            this.countChannels = countChannels;
        }
        public int Signature { get; private set; }
        public int Version { get; private set; }
        public int SoftwareVersion { get; private set; }
        public int Address { get; private set; }
        public DateTime LastDate { get; private set; }
        public long Mask { get; private set; }
        public List<ArchiveRecord> HourRecords { get; set; }
        public List<ArchiveRecord> DayRecords { get; set; }
        public List<ArchiveRecord> MonthRecords { get; set; }

        /// <summary>
        /// The first chunk gets the date ArchiveTypeHelper.Floor gives for LastDate. Each later
        /// chunk gets the previous date passed through Decrement and then Floor, so dates step one
        /// archive period per chunk in stored order. source must hold at least one chunk, because
        /// First throws on an empty sequence.
        /// </summary>
        private List<ArchiveRecord> Build(ArchiveType archiveType
            , IEnumerable<IEnumerable<IEnumerable<byte>>> source
            , Func<IEnumerable<IEnumerable<byte>>, IEnumerable<object>> caster)
        {
            List<ArchiveRecord> records = new List<ArchiveRecord>();
            DateTime dt = ArchiveTypeHelper.Floor(archiveType, LastDate);
            records.Add(new ArchiveRecord(dt, caster(source.First())));
            DateTime startDateTime = dt;
            foreach (var data in source.Skip(1))
            {
                startDateTime = ArchiveTypeHelper.Floor(archiveType, ArchiveTypeHelper.Decrement(archiveType, startDateTime));
                records.Add(new ArchiveRecord(startDateTime, caster(data)));
            }

            return records;
        }

        /// <summary>
        /// Positions 14, 15 and 30 to 43 (errors and normal work time of both heat inputs, error
        /// time counters) are read as unsigned 32-bit integers, all others as 32-bit floats; every
        /// chunk needs at least 4 bytes.
        /// </summary>
        private IEnumerable<object> ToParameters(IEnumerable<IEnumerable<byte>> source)
        {
            var byteSource = source.ToList();
            object[] objects = new object[byteSource.Count];
            for (int i = 0; i < byteSource.Count; i++)
            {
                if (i == 14 || i == 15 || (i >= 30 && i <= 43))
                    objects[i] = BitConverter.ToUInt32(byteSource[i].ToArray(), 0);
                else
                    objects[i] = BitConverter.ToSingle(byteSource[i].ToArray(), 0);
            }

            return objects;
        }
        
        private int ReadSignature(byte[] source)
        {
            byte[] signature = CutArray(source, pointer, this.sizeSignature);
            pointer += this.sizeSignature;
            return (int)BitConverter.ToUInt32(signature, 0);
        }
        /// <summary>
        /// Skips sizeVersion bytes, but returns only the single byte at index sizeSignature,
        /// whatever the pointer was.
        /// </summary>
        private int ReadVersion(byte[] source)
        {
            pointer += this.sizeVersion;
            return source[sizeSignature];
        }
        private int ReadSoftwareVersion(byte[] source)
        {
            return BitConverter.ToUInt16(ReadValue(source), 0);
        }
        private int ReadAddress(byte[] source)
        {
            return BitConverter.ToUInt16(ReadValue(source), 0);
        }
        private DateTime ReadDate(byte[] source)
        {
            byte[] date = ReadValue(source);
            // Six bytes give the year offset from 2000, then month, day, hour, minute and second;
            // an out-of-range byte, such as a month of 0, makes the DateTime constructor throw.
            return new DateTime(date[0] + 2000, date[1], date[2], date[3], date[4], date[5]);
        }

        private long ReadMask(byte[] source)
        {
            // The unsigned 64-bit value is cast to long, so a mask with its top bit set comes out
            // negative.
            return (long)BitConverter.ToUInt64(ReadValue(source), 0);
        }

        /// <summary>
        /// The block is a 4-byte length followed by that many bytes; the first data byte is dropped
        /// and the rest is split into 4-byte values. For example, with countChannels 44 and length
        /// 353, 352 bytes remain, giving 88 values and two records of 44.
        /// </summary>
        private List<ArchiveRecord> ReadArchiveBlock(byte[] source, ArchiveType archiveType)
        {
            int length = ReadLength(source, ref this.pointer);
            byte[] data = CutArray(source, pointer, length);
            pointer += length;
            var first = data.First();
            var payload = data.Skip(1);
            var fourByteValues = this.Chunk(payload, 4);
            return Build(archiveType, this.Chunk(fourByteValues, countChannels), ToParameters);
        }

        private void ReverseBigEndian(byte[] source)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(source);
            }
        }
        
        private byte[] CutArray(byte[] source, int startIndex, int length)
        {
            byte[] destination = new byte[length];
            Array.Copy(source,startIndex,destination,0,length);
            return destination;
        }

        private List<List<T>> Chunk<T>(IEnumerable<T> source, int chunkSize)
        {
            var list = new List<List<T>>();
            using (var enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    list.Add(GetChunk(enumerator, chunkSize));
                }
            }

            return list;
        }

        /// <summary>
        /// Takes the current item first, then moves on only while fewer than chunkSize items have
        /// been taken, leaving the enumerator on its last taken item. Chunk's next MoveNext then
        /// starts the following chunk without skipping anything. With chunkSize 4 and nine items,
        /// the chunks hold 4, 4 and 1.
        /// </summary>
        private static List<T> GetChunk<T>(IEnumerator<T> enumerator, int chunkSize)
        {
            var list = new List<T>();
            do
            {
                list.Add(enumerator.Current);
            }
            while (--chunkSize > 0 && enumerator.MoveNext());
            return list;
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing path instead of returning false, and
        /// otherwise returns true. A file shorter than its lengths claim makes Array.Copy throw
        /// partway, leaving the earlier properties already set.
        /// </summary>
        public bool Read(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException();
            }
            var dataFile = File.ReadAllBytes(path);
            ReverseBigEndian(dataFile);
            this.Signature = this.ReadSignature(dataFile);
            this.Version = this.ReadVersion(dataFile);
            // Skips two unread bytes between fields; each step must match the file layout or every
            // later field is misread.
            this.pointer += 2;
            this.SoftwareVersion = this.ReadSoftwareVersion(dataFile);
            this.pointer += 2;
            this.Address = this.ReadAddress(dataFile);
            this.pointer += 2;
            this.LastDate = this.ReadDate(dataFile);
            this.pointer += 2;
            this.Mask = this.ReadMask(dataFile);
            this.pointer += 2;
            this.HourRecords = this.ReadArchiveBlock(dataFile, ArchiveType.Hourly);
            // The block is dated from LastDate in stored order, so after reversal the record dated
            // from LastDate itself comes last.
            this.HourRecords.Reverse();
            this.pointer += 2;
            this.DayRecords = this.ReadArchiveBlock(dataFile, ArchiveType.Daily);
            this.DayRecords.Reverse();
            this.pointer += 2;
            this.MonthRecords = this.ReadArchiveBlock(dataFile, ArchiveType.Monthly);
            this.MonthRecords.Reverse();
            return true;
        }

        private ushort ReadType(byte[] source, ref int startIndex)
        {
            var result = this.ConvertToUInt16(source, startIndex, 2);
            startIndex = startIndex + 2;
            return result;
        }

        /// <summary>
        /// Reads a 4-byte length and advances the caller's index; the unsigned value is cast to
        /// int, so lengths above int.MaxValue become negative.
        /// </summary>
        private int ReadLength(byte[] source, ref int startIndex)
        {
            var result = this.ConvertToUInt32(source, startIndex, 4);
            startIndex = startIndex + 4;
            return (int)result;
        }

        private byte[] ReadValue(byte[] source)
        {
            int length = ReadLength(source, ref this.pointer);
            byte[] value = CutArray(source, this.pointer, length);
            this.pointer += length;
            return value;
        }

        private ushort ConvertToUInt16(byte[] source, int startIndex, int length)
        {
            return BitConverter.ToUInt16(this.CutArray(source, startIndex, length), 0);
        }

        private uint ConvertToUInt32(byte[] source, int startIndex, int length)
        {
            return BitConverter.ToUInt32(this.CutArray(source, startIndex, length), 0);
        }

        private UInt64 ConvertToUInt64(byte[] source, int startIndex, int length)
        {
            var bytes = new byte[length <= 8 ? 8 : length];
            Array.Copy(source, startIndex, bytes, 0, length);
            return BitConverter.ToUInt64(bytes, 0);
        }
        
        public override string ToString()
        {
            return this.Address.ToString();
        }
        /// <summary>
        /// Two archives are equal when signature, version and address match, regardless of dates or
        /// records; GetHashCode XORs the same three values to stay consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            Archive other = obj as Archive;
            if (other == null)
            {
                return false;
            }

            return this.Signature == other.Signature
                && this.Version == other.Version
                && this.Address == other.Address;
        }

        public override int GetHashCode()
        {
            return this.Signature.GetHashCode() ^ this.Version.GetHashCode() ^ this.Address.GetHashCode();
        }
    }

    public class ArchiveRecord : IComparable<ArchiveRecord>
    {
        public ArchiveRecord(DateTime dateTime, IEnumerable<object> parameters)
        {
            DateTime = dateTime;
            Parameters = parameters.ToArray();
        }
        public DateTime DateTime { get; private set; }
        public object[] Parameters { get; private set; }

        public int CompareTo(ArchiveRecord other)
        {
            return DateTime.CompareTo(other.DateTime);
        }
    }

    /// <summary>
    /// Treats records with the same DateTime as equal whatever their parameters, so deduplicating
    /// with it keeps one record per timestamp.
    /// </summary>
    public class ArchiveRecordEqualityComparer : IEqualityComparer<ArchiveRecord>
    {
        public bool Equals(ArchiveRecord x, ArchiveRecord y)
        {
            return x.DateTime.Equals(y.DateTime);
        }

        public int GetHashCode(ArchiveRecord obj)
        {
            return obj.DateTime.GetHashCode();
        }
    }
}
