using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Xunit;

namespace Obbelix.Tests.Devices
{
    [Collection(Drivers.DriverCollection.Name)]
    public class HeatMeterCalcTests
    {
        const HeatMeterCalcDriver.PressureUnit Unit = HeatMeterCalcDriver.PressureUnit.MegaPascal;

        /// <summary>The configuration and formula that the database write sends for a heat input.</summary>
        static (int, int) Written(HeatInputModel input)
        {
            var pipeline = input.SelectedMeasurementScheme.SelectedPipelineConfiguration;
            return (pipeline.DriverValue, pipeline.SelectedHeatCalculationFormula.DriverValue);
        }

        static void Choose(HeatInputModel input, int configuration, int formula)
        {
            var scheme = input.SelectedMeasurementScheme;
            scheme.SelectedPipelineConfiguration = scheme.PipelineConfigurations[configuration - 1];
            scheme.SelectedPipelineConfiguration.SelectedHeatCalculationFormula = scheme.SelectedPipelineConfiguration.HeatCalculationFormulas[formula];
        }

        [Fact]
        public void EachHeatInputKeepsItsOwnPipelineConfigurationAndFormula()
        {
            var db1 = new DatabaseModel("База данных 1", Unit);
            var db2 = new DatabaseModel("База данных 2", Unit);
            Choose(db1.HeatInputs[0], 2, 3);
            Choose(db1.HeatInputs[1], 2, 1);
            Choose(db2.HeatInputs[0], 1, 2);

            Assert.Equal((2, 3), Written(db1.HeatInputs[0]));
            Assert.Equal((2, 1), Written(db1.HeatInputs[1]));
            Assert.Equal((1, 2), Written(db2.HeatInputs[0]));
        }
    }
}
