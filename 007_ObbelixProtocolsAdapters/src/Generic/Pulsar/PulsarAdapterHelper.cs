/*
 * Enumerates device addresses on a shared line by sending a series of search requests and
 * classifying each outcome as success, silence, collision or cancel. Two request forms exist: a
 * parameter read sent to address 0, and an enhanced search packet sent once a device reports mode
 * 1, which then carries the last found address. A transfer-event handler records whether any
 * incoming bytes arrived during an exchange. That flag is what separates "nobody answered"
 * (silence, search ends) from "answers overlapped" (collision, retry). Connection settings, the
 * adapter address and the event subscription are saved before the loop and restored in finally.
 * The collected addresses are returned in ascending order.
 */
using System;
using System.Collections.Generic;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Threads;

namespace Obbelix.Protocols.Adapters.Generic.Pulsar {
    /// <summary>
    /// Класс расширения для <see cref="PulsarAdapter"/>.
    /// </summary>
    public static class PulsarAdapterHelper {
        /// <summary>
        /// Canceled is the zero value. Every result other than Success either stops the loop or
        /// switches the next command to Retry.
        /// </summary>
        private enum Feedback {
            Canceled = 0,
            Silence,
            Collision,
            Success
        }

        /// <summary>
        /// Поиск адресов устройств на линии.
        /// </summary>
        /// <param name="adapter">Адаптер.</param>
        /// <param name="transactor">Используемый метод обмена.</param>
        /// <returns>Список найденных устройств.</returns>
        public static List<uint> SearchDevices( this PulsarAdapter adapter, Func<PacketAdapter.BaseOutgoingPacket, PacketAdapter.BaseIncomingPacket> transactor = null ) {
            if ( adapter == null )
                throw new ArgumentNullException( "adapter" );
            // Without a custom transactor, the adapter's own Transaction method performs each
            // exchange.
            if ( transactor == null )
                transactor = ( request => adapter.Transaction( request ) );

            var provider = adapter.Connection;
            var packetService = provider.GetService<IConnectionPacketService>();
            if ( packetService == null )
                throw new InvalidOperationException( "packet service not found" );

            var wasIncomingData = false;
            var addreses = new List<uint>();
            uint? nsAddress = null;

            // A reply of the expected type T yields an address through addressExtract. Error
            // packets and unexpected types become Silence or Collision depending on whether any
            // bytes were seen. Cancellation and a closed connection both map to Canceled, and an
            // unlisted error code throws.
            Feedback processPacket<T>( PacketAdapter.BaseIncomingPacket packet, Func<T, uint> addressExtract ) where T : PacketAdapter.BaseIncomingPacket {
                switch ( packet ) {
                    case PacketAdapter.NetworkErrorPacket networkError:
                        switch ( networkError.Error ) {
                            case PacketTransferError.Canceled:
                                Log.Message( "Выполнение отменено!", LoggerLevel.Error );
                                return Feedback.Canceled;
                            case PacketTransferError.InvalidConnection:
                                Log.Message( "Интерфейс связи закрыт!", LoggerLevel.Error );
                                return Feedback.Canceled;
                            case PacketTransferError.NoResponse:
                            case PacketTransferError.BadSize:
                            case PacketTransferError.BadContent:
                                if ( wasIncomingData == false )
                                    return Feedback.Silence;
                                return Feedback.Collision;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                    // An address that fails IsAddressNormal stops the whole search as Canceled
                    // rather than being retried.
                    case T t: {
                        var address = addressExtract( t );
                        if ( PulsarAdapter.IsAddressNormal( address ) ) {
                            addreses.Add( address );
                            Log.Message( "Обнаружено устройство с адресом «{0:D8}»",
                                LoggerLevel.Silence,
                                address
                            );
                            return Feedback.Success;
                        }

                        Log.Message( "Получен не корректный адрес!", LoggerLevel.Error );
                        return Feedback.Canceled;
                    }

                    default:
                        if ( wasIncomingData == false )
                            return Feedback.Silence;
                        return Feedback.Collision;
                }
            }

            Feedback Process( PulsarAdapter.SearchAddressesCommand command ) {
                // The flag is cleared before each exchange so that only bytes received for this
                // request count toward a collision.
                wasIncomingData = false;

                // In enhanced mode the request is sent with adapter address 0xFFFFFF00. The
                // extractor stores each found address in nsAddress so the next request carries it.
                if ( nsAddress.HasValue ) {
                    adapter.Address = 0xFFFFFF00;
                    var responseBase = transactor( new PulsarAdapter.SearchAddressesOutgoingPacket( command, nsAddress ) );
                    return processPacket<PulsarAdapter.SearchAddressesIncomingPacket>( responseBase, rxsa => {
                        nsAddress = rxsa.Address;
                        return nsAddress.Value;
                    } );
                }

                adapter.Address = 0;
                // In normal mode, parameter 57600 plus the command's numeric value is read from
                // address 0.
                var response = transactor( new PulsarAdapter.ReadParameterOutgoingPacket( 57600 + (int) command ) );
                return processPacket<PulsarAdapter.ReadParameterIncomingPacket>( response, rxrp => {
                    // The reply data holds the device address in its first four bytes and a mode
                    // in the next four. Mode 1 sets nsAddress, which switches later iterations to
                    // the enhanced request.
                    var address = DataHelper.ConvertFrom<uint>( rxrp.Data );
                    var mode = DataHelper.ConvertFrom<uint>( rxrp.Data, 4 );
                    if ( mode == 1 ) {
                        Log.Message( "Обнаружена поддержка улучшенного поиска", LoggerLevel.Silence );
                        nsAddress = address;
                    }

                    return address;
                } );
            }

            // Outgoing traffic and empty chunks are ignored; any nonempty incoming chunk marks the
            // exchange as having received data.
            TransferEventHandler onTransferEvent = ( data, transferDirection ) => {
                if ( transferDirection != TransferDirection.Incoming )
                    return;
                if ( data.Length == 0 )
                    return;
                wasIncomingData = true;
            };
            provider.Stream.TransferEvent += onTransferEvent;

            // Settings are cached before RepeatCount is changed and loaded back in finally, along
            // with the original adapter address.
            var savedCache = provider.SaveSettingsToCache();
            var savedAddress = adapter.Address;
            var restarts = 0;
            try {
                packetService.RepeatCount = 1;
                Log.Message( "Поиск устройств на линии..." );

                var command = PulsarAdapter.SearchAddressesCommand.Start;
                // The loop starts with Start and moves to Next after each success, which also
                // resets the collision counter. Silence in enhanced mode drops back to normal mode
                // with Retry, while silence in normal mode ends the search.
                for ( ;; ) {
                    switch ( Process( command ) ) {
                        case Feedback.Success:
                            command = PulsarAdapter.SearchAddressesCommand.Next;
                            restarts = 0;
                            break;
                        case Feedback.Silence:
                            if ( nsAddress.HasValue ) {
                                nsAddress = null;
                                command = PulsarAdapter.SearchAddressesCommand.Retry;
                                Log.Message( "Переход в обычный поиск, повтор..." );
                                break;
                            }

                            Log.Message( "Поиск закончен! Найден: {0} устройств",
                                LoggerLevel.Warning,
                                addreses.Count
                            );
                            goto exit;
                        case Feedback.Collision:
                            // After ten consecutive collision retries the method returns null
                            // instead of a partial list; finally still restores the connection
                            // state.
                            if ( restarts >= 10 )
                                return null; // Что-то пошло не так...

                            Log.Message( "Обнаружена коллизия, повтор..." );
                            command = PulsarAdapter.SearchAddressesCommand.Retry;
                            restarts++;
                            break;
                        case Feedback.Canceled:
                            goto exit;
                        default:
                            throw new InvalidOperationException( "unknown feedback" );
                    }

                    // A 100 ms pause separates consecutive exchanges.
                    ThreadHelper.Sleep( 100 );
                }

                exit: ;
            }
            finally {
                provider.LoadSettingsFromCache( savedCache );
                provider.Stream.TransferEvent -= onTransferEvent;
                adapter.Address = savedAddress;
            }

            // Addresses are collected in discovery order and sorted ascending only on a normal
            // exit.
            addreses.Sort( ( a, b ) => a.CompareTo( b ) );
            return addreses;
        }
    }
}
