/*
 * Provides a request for one parameter kind that a provider carries through a small state machine,
 * plus a helper that finds the parameter kinds offered by every provider in a set. A provider
 * reports progress with StateChange and data with the ResultReceive overloads. Each of these
 * raises the matching event synchronously to subscribers and passes the provider along. Results
 * are accepted only while the task is Running, and the error overload also finishes the task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    /// <summary>Вспомогательные функции.</summary>
    public static class ParamProviderHelper
    {
        /// <summary>Найти совпадающие параметры.</summary>
        /// <param name="providers">Провайдеры параметров.</param>
        /// <returns>Параметры.</returns>
        public static IEnumerable<ParamKindInfo> FindSameParams(IParamProvider[] providers)
        {
            // Counts how often each parameter kind appears across all provider sets, matching by
            // ParamKindInfo equality (value kind Id plus parent). It keeps the kinds seen exactly
            // providers.Length times. With three providers, a kind listed by all three is returned
            // and one listed by two is not. An empty provider array gives an empty result.
            var sameParams = new Dictionary<ParamKindInfo, int>();
            foreach (var param in providers.SelectMany(pm => pm.ParamSet))
                if (sameParams.ContainsKey(param)) sameParams[param]++;
                else sameParams.Add(param, 1);
            return from pair in sameParams where pair.Value == providers.Length select pair.Key;
        }
    }

    /// <summary>Задание на получение параметра провайдером.</summary>
    public abstract class ParamTaskInfo
    {
        public delegate void ResultReceivedDelegate(IParamProvider sender, ParamTaskInfo taskInfo, ParamTaskResult result);
        public delegate void StateChangedDelegate(IParamProvider sender, ParamTaskInfo taskInfo, ParamTaskState state);

        private ParamTaskState state;

        protected ParamTaskInfo(ParamKindInfo paramKind)
        {
            if (paramKind == null) throw new ArgumentNullException("paramKind");
            ParamKind = paramKind;
        }

        /// <summary>Вызывается при изменении состояния.</summary>
        public event StateChangedDelegate StateChanged;

        /// <summary>Вызывается при получении результата.</summary>
        public event ResultReceivedDelegate ResultReceived;

        /// <summary>Состояние задания.</summary>
        public ParamTaskState State { get { return state; } }

        /// <summary>Описание запрашиваемого параметра.</summary>
        public ParamKindInfo ParamKind { get; private set; }

        /// <summary>Вид запрашиваемого параметра.</summary>
        public ValueKind ValueKind { get { return ParamKind.ValueKind; } }

        /// <summary>Изменить состояние.</summary>
        /// <param name="sender">Провайдер, осуществивший вызов.</param>
        /// <param name="newState">Новое состояние.</param>
        public void StateChange(IParamProvider sender, ParamTaskState newState)
        {
            if (sender == null) throw new ArgumentNullException("sender");
            // Repeating the current state returns quietly, with no checks and no event, so
            // Complete to Complete is a no-op rather than an error.
            if (state == newState) return;
            // The allowed moves are Initial to Running and Running to Complete or Interrupted. A
            // return to Initial, a move out of a finished state or an undefined value throws
            // ArgumentOutOfRangeException before anything changes.
            switch (newState)
            {
                case ParamTaskState.Initial: throw new ArgumentOutOfRangeException("newState", "initial");
                case ParamTaskState.Running:
                    if (State != ParamTaskState.Initial) throw new ArgumentOutOfRangeException("newState", "running");
                    break;
                case ParamTaskState.Complete:
                    if (State != ParamTaskState.Running) throw new ArgumentOutOfRangeException("newState", "complete");
                    break;
                case ParamTaskState.Interrupted:
                    if (State != ParamTaskState.Running) throw new ArgumentOutOfRangeException("newState", "interrupted");
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
            this.state = newState;
            // The state is stored before the event fires, so handlers already read the new State.
            if (StateChanged != null) StateChanged(sender, this, newState);
        }

        /// <summary>Получить результат.</summary>
        /// <param name="sender">Провайдер, осуществивший вызов.</param>
        /// <param name="result">Результат.</param>
        public void ResultReceive(IParamProvider sender, ParamTaskResult result)
        {
            if (sender == null) throw new ArgumentNullException("sender");
            if (result == null) throw new ArgumentNullException("result");
            // Results are refused outside the Running state, for example before StateChange to
            // Running or after completion.
            if (State != ParamTaskState.Running) throw new InvalidOperationException("invalid state");
            if (ResultReceived != null) ResultReceived(sender, this, result);
        }

        /// <summary>Получить результат.</summary>
        /// <param name="sender">Провайдер, осуществивший вызов.</param>
        /// <param name="values">Значения параметра.</param>
        public void ResultReceive(IParamProvider sender, IList<ParamTaskValue> values)
        {
            ResultReceive(sender, new ParamTaskResult(values));
        }

        /// <summary>Получить результат.</summary>
        /// <param name="sender">Провайдер, осуществивший вызов.</param>
        /// <param name="values">Значения параметра.</param>
        public void ResultReceive(IParamProvider sender, params ParamTaskValue[] values)
        {
            ResultReceive(sender, new ParamTaskResult(values));
        }

        /// <summary>Получить результат.</summary>
        /// <param name="sender">Провайдер, осуществивший вызов.</param>
        public void ResultReceive(IParamProvider sender)
        {
            // Reports a result with no values, using the shared ParamTaskResult.Empty.
            ResultReceive(sender, ParamTaskResult.Empty);
        }

        /// <summary>Получить неверный результат.</summary>
        /// <param name="sender">Провайдер, осуществивший вызов.</param>
        /// <param name="error">Ошибка устройства.</param>
        public void ResultReceive(IParamProvider sender, Drivers.DeviceException error)
        {
            // The error result is delivered first and the task then moves to Complete, so
            // subscribers see ResultReceived before StateChanged. If a result handler has already
            // completed the task, the later StateChange finds the same state and does nothing.
            ResultReceive(sender, new ParamTaskResult(error));
            // status change complete
            StateChange(sender, ParamTaskState.Complete);
        }
    }
}
