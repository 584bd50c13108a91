/*
 * Groups the parameters of a heat meter calculator and identifies such a device on the line. Split
 * sorts driver parameter factories into enum buckets by value unit, and EnumVariants builds an
 * int-to-name table for an enum. HeatInput and PulseInput hold the parameter infos of one input
 * and list them in a fixed order. The private factory node builds the model from stored properties
 * and, during identification, checks the product code, then reads units, address and serial number
 * into the property scope. The configurator console shows its view as content.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{

  public sealed partial class HeatMeterCalcModel : PulsarIotDeviceModel, IPulsarSerialResponsible, IVisualParamProvider, INotifyPropertyChanged
  {
    internal static partial class Params
    {
      /// <summary>
      /// Each factory's parameter kinds are paired with that factory's unit, and the bucket is
      /// chosen by looking the unit up in map. The indexer throws KeyNotFoundException for a unit
      /// that map lacks. Units that map to the same enum value are merged into one bucket. For
      /// example, a unit A with two kinds and a unit B with one kind, both mapped to X, give
      /// lookup[X] three infos. A key with no entries yields an empty sequence.
      /// </summary>
      internal static ILookup<TEnum, ParamKindInfo> Split<TEnum>(IEnumerable<DriverPropertyParamDataInfoFactory> parameters, IReadOnlyDictionary<ValueUnit, TEnum> map)
      {
        return parameters.
          SelectMany(p => p.ParamKinds.Select(i => new
          {
            Unit = p.Unit,
            Info = i.Instance
          })).
          ToLookup(p => map[p.Unit], p => p.Info);
      }

      /// <summary>
      /// Keys come from unboxing each enum value straight to int, which only works for enums whose
      /// underlying type is int. Dictionary.Add throws if two members share the same value.
      /// </summary>
      internal static Dictionary<int, string> EnumVariants<TEnum>() where TEnum : struct
      {
        var variants = new Dictionary<int, string>();
        foreach (var i in System.Enum.GetValues(typeof(TEnum)))
        {
          variants.Add((int)i, EnumHelper<TEnum>.FriendlyName((TEnum)i));
        }
        return variants;
      }

      /// <summary>
      /// Holds the parameter infos of one heat input: two single thermal power values, plus lists
      /// per pipe, per error kind and per sensor.
      /// </summary>
      public sealed class HeatInput
      {
        /// <summary>
        /// Empty slot: no parameters until CreateHeatInput puts a built input in its place.
        /// </summary>
        public HeatInput()
        {
        }

        /// <summary>
        /// Current values of the pulse inputs; the calculator keeps them with the first input.
        /// </summary>
        public PulseInput PulseInput { get; set; }

        /// <summary>
        /// Stores the given references as they are. Every list must be non-null before Parameters
        /// is enumerated.
        /// </summary>
        public HeatInput(
          ParamKindInfo thermalPowerHeating,
          ParamKindInfo thermalPowerGVS,
          IList<ParamKindInfo> massByPipes,
          IList<ParamKindInfo> volumeByPipes,
          IList<ParamKindInfo> temperatureByPipes,
          IList<ParamKindInfo> timeNormalWork,
          IList<ParamKindInfo> timeError,
          IList<ParamKindInfo> powerError,
          IList<ParamKindInfo> minError,
          IList<ParamKindInfo> maxError,
          IList<ParamKindInfo> deltaError,
          IList<ParamKindInfo> refusalError,
          IList<ParamKindInfo> volumesSensors,
          IList<ParamKindInfo> temperaturesSensors,
          IList<ParamKindInfo> errors)
        {
          ThermalPowerHeating = thermalPowerHeating;
          ThermalPowerGVS = thermalPowerGVS;
          MassByPipes = massByPipes;
          VolumeByPipes = volumeByPipes;
          TemperatureByPipes = temperatureByPipes;
          TimeNormalWork = timeNormalWork;
          TimeError = timeError;
          PowerError = powerError;
          MinError = minError;
          MaxError = maxError;
          DeltaError = deltaError;
          RefusalError = refusalError;
          VolumesSensors = volumesSensors;
          TemperaturesSensors = temperaturesSensors;
          Errors = errors;
        }

        public ParamKindInfo ThermalPowerHeating { get; }

        public ParamKindInfo ThermalPowerGVS { get; }

        public IList<ParamKindInfo> MassByPipes { get; }

        public IList<ParamKindInfo> VolumeByPipes { get; }

        public IList<ParamKindInfo> TemperatureByPipes { get; }

        public IList<ParamKindInfo> TimeNormalWork { get; }

        public IList<ParamKindInfo> TimeError { get; }

        public IList<ParamKindInfo> PowerError { get; }

        public IList<ParamKindInfo> MinError { get; }

        public IList<ParamKindInfo> MaxError { get; }

        public IList<ParamKindInfo> DeltaError { get; private set; }

        public IList<ParamKindInfo> RefusalError { get; }

        public IList<ParamKindInfo> Errors { get; }

        public IList<ParamKindInfo> VolumesSensors { get; }

        public IList<ParamKindInfo> TemperaturesSensors { get; }

        /// <summary>
        /// Yields lazily in a fixed order, which differs from the constructor's order: Errors come
        /// right after the pipe temperatures, and RefusalError comes before TimeError. On an
        /// instance made with the parameterless constructor, the lists are null, so enumeration
        /// throws once it reaches MassByPipes. The two thermal power entries are yielded even when
        /// null.
        /// </summary>
        public IEnumerable<ParamKindInfo> Parameters()
        {
          yield return ThermalPowerHeating;
          yield return ThermalPowerGVS;
          foreach (var i in MassByPipes)
          {
            yield return i;
          }
          foreach (var i in VolumeByPipes)
          {
            yield return i;
          }
          foreach (var i in TemperatureByPipes)
          {
            yield return i;
          }
          foreach (var i in Errors)
          {
            yield return i;
          }
          foreach (var i in TimeNormalWork)
          {
            yield return i;
          }
          foreach (var i in RefusalError)
          {
            yield return i;
          }
          foreach (var i in TimeError)
          {
            yield return i;
          }
          foreach (var i in PowerError)
          {
            yield return i;
          }
          foreach (var i in MinError)
          {
            yield return i;
          }
          foreach (var i in MaxError)
          {
            yield return i;
          }
          foreach (var i in DeltaError)
          {
            yield return i;
          }
          foreach (var i in VolumesSensors)
          {
            yield return i;
          }
          foreach (var i in TemperaturesSensors)
          {
            yield return i;
          }
        }
      }

      /// <summary>
      /// Holds three lists of current-value parameters for the pulse inputs.
      /// </summary>
      public sealed class PulseInput
      {
        public PulseInput(
          IList<ParamKindInfo> currentsValue1,
          IList<ParamKindInfo> currentsValue2,
          IList<ParamKindInfo> currentsValue3)
        {
          CurrentsValue1 = currentsValue1;
          CurrentsValue2 = currentsValue2;
          CurrentsValue3 = currentsValue3;
        }

        public IList<ParamKindInfo> CurrentsValue1 { get; }

        public IList<ParamKindInfo> CurrentsValue2 { get; }

        public IList<ParamKindInfo> CurrentsValue3 { get; }

        /// <summary>
        /// Yields the first list, then the second, then the third, lazily. Every list must be
        /// non-null.
        /// </summary>
        public IEnumerable<ParamKindInfo> Parameters()
        {
          foreach (var i in CurrentsValue1)
          {
            yield return i;
          }
          foreach (var i in CurrentsValue2)
          {
            yield return i;
          }
          foreach (var i in CurrentsValue3)
          {
            yield return i;
          }
        }
      }
    }

    /// <summary>
    /// Device-info node that creates HeatMeterCalcModel instances and identifies a connected
    /// calculator.
    /// </summary>
    private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
    {
      public PrivateFactoryInfoNode(string name, params PropertyDeviceInfo[] childs) :
        base(name, childs)
      {
      }

      protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage) =>
        new HeatMeterCalcModel(storage);

      /// <summary>
      /// Needs VersionProperty already in the scope, then reads device settings through the driver
      /// and stores them in that same scope.
      /// </summary>
      IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
      {
        // Without a version in the scope, nothing can be decided yet, so it returns a feedback
        // that names VersionProperty instead of identifying.
        if (!(propertyScope[VersionProperty] is VersionInfo version))
        {
          return new PropertyIdentifyDeviceFeedback(VersionProperty);
        }
        // A different product code means this node does not match, so it returns null and reads
        // nothing from the device.
        if (version.Product != HeatMeterCalcModel.PRODUCT_CODE)
        {
          return null;
        }
        // The cast throws if the context is not a PulsarDeviceModel.
        var device = (PulsarDeviceModel)context;
        var driver = device.CreateDriver<HeatMeterCalcDriver>();
        // The four reads run in sequence inside DriverProcessing. Each value is stored in the
        // scope right after it is read, so a failure partway leaves only the earlier values set.
        device.DriverProcessing(() =>
        {
          Log.Message("Чтение единиц измерения энергии устройства «{0}»...", LoggerLevel.Hard, device);
          var energyUnits = driver.NetCommon.EnergyMeasurementUnits;
          Log.Message("Успешно прочитан единицы измерения энергии «{0}»", LoggerLevel.Good, EnumHelper.FriendlyName(energyUnits));
          propertyScope.Set(energyUnitProperty, energyUnits);

          Log.Message("Чтение единиц измерения давления устройства «{0}»...", LoggerLevel.Hard, device);
          var pressureUnits = driver.NetCommon.PressureMeasurementUnits;
          Log.Message("Успешно прочитан единицы давления энергии «{0}»", LoggerLevel.Good, EnumHelper.FriendlyName(pressureUnits));
          propertyScope.Set(pressureUnitProperty, pressureUnits);

          Log.Message("Чтение сетевого адреса устройства «{0}»...", LoggerLevel.Hard, device);
          var address = driver.NetAddress;
          Log.Message("Успешно прочитан сетевой адрес «{0}»", LoggerLevel.Good, address);
          propertyScope.Set(PulsarDeviceModel.AddressProperty, address);

          Log.Message("Чтение заводского номера устройства «{0}»...", LoggerLevel.Hard, device);
          var serial = driver.NetSerialNumber;
          Log.Message("Успешно прочитан заводской номер «{0}»", LoggerLevel.Good, serial);
          propertyScope.Set(serialNumberProperty, serial);
        });

        // The product already matched at the earlier check, so this returns the success feedback.
        return version.Product == HeatMeterCalcModel.PRODUCT_CODE
          ? new SuccessIdentifyDeviceFeedback(Info)
          : null;
      }

      /// <summary>
      /// Identification of single properties is not offered by this node and always throws.
      /// </summary>
      IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property) =>
        throw new System.NotSupportedException();
    }

    public sealed partial class DataBaseConfiguratorConsole : InteractionConsole
    {
      /// <summary>
      /// The filter strings use the file dialog format of a description, a bar, then a file
      /// pattern.
      /// </summary>
      private const string DIALOG_FILTER_SAVE_BD = "XML файлы (*.xml)|*.xml";
      private const string DIALOG_FILTER_SAVE_REPORT = "Excel файлы (*.xlsx)|*.xlsx";

      private Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.DataBaseConfiguratorViewModel viewModel;
      private readonly Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.DataBaseConfiguratorView view;

      /// <summary>
      /// The console's displayed content is the view held in the field.
      /// </summary>
      public override object Content => view;
    }
  }
}
