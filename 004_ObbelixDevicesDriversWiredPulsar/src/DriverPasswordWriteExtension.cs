/*
 * Runs a device action and, if the device refuses it, enters the password once and runs the action
 * again. A refusal is either a write-failed exception or protocol error code 5. The handler lambda
 * closes over attemptsCount, so the loop makes at most two runs. A second refusal, a rejected
 * password, or a driver that cannot set passwords all end by rethrowing the exception the action
 * raised.
 */
using System;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Threads;

namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
    public static class DriverPasswordWriteExtension
    {
        public static void DriverProcessingWithPassword(this PulsarDeviceDriver driver, uint password, Action action)
        {
            var attemptsCount = 1;

            while (attemptsCount <= 2)
            {
                var handler = new Action<Exception>(e =>
                {
                    if (attemptsCount == 2)
                    {
                        Log.Message("Попытки ввода пароля исчерпаны!", LoggerLevel.Error);
                        throw e;
                    }

                    Log.Message("Пробуем ввести пароль для устройства «{0}»...", LoggerLevel.Info, driver);

                    try
                    {
                        // The same value is passed as both the current and the next password. The
                        // base driver's NetSetPassword throws the not-supported exception, so only
                        // subclasses that override it can succeed here.
                        if (driver.NetSetPassword(password, password))
                        {
                            Log.Message("Пароль введен успешно, попытка {0}", LoggerLevel.Info, attemptsCount + 1);
                            // This return leaves only the lambda. Control falls through to
                            // attemptsCount++ and the action runs a second time.
                            return;
                        }
                    }
                    catch (PulsarDeviceNotSupportedException)
                    {
                        Log.Message("Ввод пароля не поддерживается!", LoggerLevel.Error);
                        throw e;
                    }

                    Log.Message("Указанный пароль не подходит!", LoggerLevel.Error);
                    throw e;
                });

                // This is checked before each run. A break request ends the loop without running
                // the action and without throwing.
                if (ThreadHelper.IsBreak) return;

                try
                {
                    action();
                    break;
                }
                catch (PulsarDeviceWriteFailedException e)
                {
                    handler(e);
                }
                catch (PulsarDeviceProtocolException e)
                {
                    // если ошибка «Операция заблокирована», то пробуем ввести пароль
                    if (e.Code != 5) throw;
                    handler(e);
                }

                attemptsCount++;
            }
        }
    }
}
