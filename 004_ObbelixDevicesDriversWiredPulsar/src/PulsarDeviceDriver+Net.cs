/*
 * Carries out device operations as single request and reply transactions. These cover the clock,
 * the current values of channels, archives and the event and history journals. Each method builds
 * an outgoing packet, sends it through Transaction and checks or decodes the typed reply. An error
 * reply has already been turned into a protocol exception by CheckIncomingPacket. NetAddress and
 * NetSetPassword always throw the not-supported exception at this level, so a device supports them
 * only through an override in a subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
    partial class PulsarDeviceDriver
    {
        public DateTime NetDateTime
        {
            get
            {
                return Transaction<PulsarAdapter.ReadDateTimeIncomingPacket>(new PulsarAdapter.ReadDateTimeOutgoingPacket()).DateTime;
            }

            set
            {
                if (!Transaction<PulsarAdapter.WriteDateTimeIncomingPacket>(new PulsarAdapter.WriteDateTimeOutgoingPacket(value)).Success)
                {
                    // The exception is a write-failed type, so DriverProcessingWithPassword treats
                    // a refused clock write as a reason to enter the password and retry.
                    throw new PulsarDeviceWriteDateTimeFailedException();
                }
            }
        }

        public virtual uint NetAddress
        {
            get
            {
                throw new PulsarDeviceNotSupportedException("Чтение сетевого адреса не поддерживается");
            }

            set
            {
                throw new PulsarDeviceNotSupportedException("Запись сетевого адреса не поддерживается");
            }
        }

        public virtual bool NetSetPassword(uint current, uint next)
        {
            throw new PulsarDeviceNotSupportedException("Запись пароля не поддерживается");
        }

        /// <summary>
        /// The channels are requested in one packet as a 64-bit mask, and their values are read
        /// back one after another in ascending index order. For example, a channel with index 3 and
        /// size 4 plus one with index 0 and size 8 give mask 0x9. Bytes 0 to 7 of the reply then go
        /// to channel 0 and bytes 8 to 11 to channel 3. Bytes left over after the last channel are
        /// ignored.
        /// </summary>
        public ChannelStorage NetReadChannels(params ChannelInfo[] channels)
        {
            // A request whose channel sizes add up to more than 245 bytes is refused before
            // anything is sent.
            if (channels.Sum(c => c.Size) > 245)
            {
                throw new InvalidOperationException("too many channels");
            }

            var result = new ChannelStorage();

            channels = DataHelper.Duplicate(channels);
            // The slicing loop below relies on this ordering to match the order of the bits in the
            // mask.
            SortHelper.Sort(channels, (a, b) => a.Index.CompareTo(b.Index));

            var mask = 0UL;

            foreach (var channel in channels)
            {
                mask |= Bitmask.MakeSingle64(channel.Index);
            }

            var resultIncomingPacket = Transaction<PulsarAdapter.ReadCurrentsIncomingPacket>(new PulsarAdapter.ReadCurrentsOutgoingPacket(mask));

            var offset = 0;

            foreach (var channel in channels)
            {
                var size = channel.Size;

                // A reply too short for the next channel's size ends the whole read with a
                // bad-content error instead of returning partial results.
                if (resultIncomingPacket.Data.Length - offset < size)
                {
                    throw new NetworkDeviceBadContentException();
                }

                result.Add(channel, channel.ConvertFromRaw(resultIncomingPacket.Data, offset));

                offset += size;
            }

            return result;
        }

        public void NetWriteChannel(ChannelInfo channel, byte[] data)
        {
            Transaction<PulsarAdapter.WriteCurrentIncomingPacket>(new PulsarAdapter.WriteCurrentOutgoingPacket(channel.Index, data));
        }

        public void NetWriteChannel<T>(ChannelInfo channel, T data)
        {
            // The bytes come from T's own conversion, not from the channel's ConvertToRaw. T
            // therefore decides the width and layout that are written.
            NetWriteChannel(channel, DataHelper.ConvertTo<T>(data));
        }

        /// <summary>
        /// The result has one entry per archive step from startDateTime onward, and null marks a
        /// step with no data. For example, for an hourly archive requested from 10:00 where the
        /// device starts at 12:00, the list begins with two nulls, for 10:00 and 11:00. The
        /// device's records follow, one per Size-byte chunk.
        /// </summary>
        public IList<Object> NetReadArchive(ChannelInfo channelInfo, ArchiveType archiveType, DateTime startDateTime, DateTime endDateTime)
        {
            var resultIncomingPacket = Transaction<PulsarAdapter.ReadArchiveIncomingPacket>(new PulsarAdapter.ReadArchiveOutgoingPacket(channelInfo.Index, archiveType, startDateTime, endDateTime));

            if (channelInfo.Index != resultIncomingPacket.ChannelIndex)
            {
                throw new NetworkDeviceBadContentException("Полученная маска каналов не соответствует запрашиваемой!");
            }

            var deviceStartDateTime = archiveType.Floor(resultIncomingPacket.StartDateTime);

            // The device's start time must already fall on a step boundary and lie within the
            // requested range. Otherwise the null padding would be misaligned.
            if ((deviceStartDateTime != resultIncomingPacket.StartDateTime) || (deviceStartDateTime < startDateTime) || (deviceStartDateTime > endDateTime))
            {
                throw new NetworkDeviceBadContentException("Полученная дата начала показаний не корректна!");
            }

            var result = new List<Object>();

            while (startDateTime < deviceStartDateTime)
            {
                result.Add(null);

                startDateTime = archiveType.Increment(startDateTime);
            }

            var data = resultIncomingPacket.Values;
            var supportedCount = channelInfo.Size;

            for (var offset = 0; offset < data.Length; offset += supportedCount)
            {
                // A trailing chunk shorter than one value is treated as corrupt data rather than
                // dropped.
                if ((data.Length - offset) < supportedCount)
                {
                    throw new NetworkDeviceBadContentException("Не верный размер полученных данных!");
                }

                result.Add(PulsarAdapter.IsEmptyValue(data, supportedCount, offset) ? null : channelInfo.ConvertFromRaw(data, offset));
            }

            return result;
        }

        public GenericEventJournalPulsarAdapter.JournalRecord[] NetReadEventJournal(int offset = 0, int count = 1)
        {
            // The reply is cast to the shared base type to reach its Records. The new-journal
            // method below does the same.
            return ((GenericEventJournalPulsarAdapter.ReadEventJournalIncomingPacketBase)Transaction<GenericEventJournalPulsarAdapter.ReadEventJournalIncomingPacket>(new GenericEventJournalPulsarAdapter.ReadEventJournalOutgoingPacket(offset, count))).Records;
        }

        public GenericEventJournalPulsarAdapter.JournalRecord[] NetReadEventNewJournal(int offset = 0, int count = 1)
        {
            return ((GenericEventJournalPulsarAdapter.ReadEventJournalIncomingPacketBase)Transaction<GenericEventJournalPulsarAdapter.ReadNewEventJournalIncomingPacket>(new GenericEventJournalPulsarAdapter.ReadNewEventJournalOutgoingPacket(offset, count))).Records;
        }

        public GenericEventJournalPulsarAdapter.ParameterHistoryRecord[] NetReadParameterHistory(int offset = 0, int count = 1)
        {
            return Transaction<GenericEventJournalPulsarAdapter.ReadParameterHistoryIncomingPacket>(new GenericEventJournalPulsarAdapter.ReadParameterHistoryOutgoingPacket(offset, count)).Records;
        }

        public GenericEventJournalPulsarAdapter.RadioConfigurationHistoryRecord[] NetReadRadioConfigurationHistory(int offset = 0, int count = 1)
        {
            return Transaction<GenericEventJournalPulsarAdapter.ReadRadioConfigurationHistoryIncomingPacket>(new GenericEventJournalPulsarAdapter.ReadRadioConfigurationHistoryOutgoingPacket(offset, count)).Records;
        }
    }
}
