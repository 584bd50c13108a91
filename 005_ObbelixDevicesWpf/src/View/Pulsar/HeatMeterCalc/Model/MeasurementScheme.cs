/*
 * View models for a heat-meter calculator's measurement scheme: per-pipe sensor settings
 * (pressure, volume, temperature) and the mass and energy formulas assembled from enum-valued
 * summands. Every model is a SelectableParentViewModel that lists its sub-models in Children, so
 * selection can walk the tree from SettingsMeasurementSchemeModel down to each Summand. XmlElement
 * and XmlAttribute mark the parts written to XML. Each CopyTo pushes values into a target of the
 * same shape, recursing child by child, and it assumes the target was built by the same
 * constructors.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Devices.Wpf.Value;

/// <summary>
/// Groups the settings of one pressure sensor: a contractual pressure shown in the current pressure
/// unit and the connector it is wired to.
/// </summary>
public class PressureSensor : SelectableParentViewModel,
	ICopyTo<PressureSensor>
{
	#region Private fields

	/// <summary>
	/// Kept so the instance holds the same normalizer it handed to ContractualPressure.
	/// </summary>
	private readonly INormalizeService<double, RealValueFormat> normalizeService;
	private readonly IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> pressureFormatter;
	/// <summary>
	/// Backing field for PressureUnit; the setter raises notifications for both PressureUnit and
	/// the derived Unit text.
	/// </summary>
	private HeatMeterCalcDriver.PressureUnit pressureUnit;
	#endregion Private fields

	/// <summary>
	/// Built without a parent (base(null)), so the ancestor link comes only from whoever lists this
	/// object in its Children.
	/// </summary>
	public PressureSensor(
		HeatMeterCalcDriver.PressureUnit pressureUnit,
		INormalizeService<double, RealValueFormat> normalizeService,
		IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> pressureFormatter)
		: base(null)
	{
		// Assigned through the property, so change notifications fire here even though no view is
		// bound yet.
		PressureUnit = pressureUnit;
		this.normalizeService = normalizeService;
		this.pressureFormatter = pressureFormatter;
		// The formatted model receives the constructor's unit argument; the PressureUnit setter
		// below only raises notifications and does not hand a new unit to this model.
		ContractualPressure = new FormattedValueModelBase<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit>(normalizeService, pressureFormatter, pressureUnit, this);
		NumberPressureSensorConnector = new EnumValueModel<HeatMeterCalcDriver.PressureSensorConnector>(this);

		// The order here is the order in which the sub-models appear as children.
		Children = new List<ISelectable>
		{
			ContractualPressure,
			NumberPressureSensorConnector,
		};
	}

	#region Public fields

	public override IEnumerable<ISelectable> Children { get; }

	public HeatMeterCalcDriver.PressureUnit PressureUnit
	{
		get => pressureUnit;
		// No equality check, so assigning the current unit again still raises both notifications.
		set
		{
			pressureUnit = value;
			DoPropertyChanged(nameof(PressureUnit));
			// Unit is computed from PressureUnit, so it has no change event of its own and depends
			// on this call.
			DoPropertyChanged(nameof(Unit));
		}
	}

	/// <summary>
	/// The display text comes from EnumHelper.FriendlyName for the current enum value.
	/// </summary>
	public string Unit => EnumHelper.FriendlyName(PressureUnit);

	[XmlElement]
	public FormattedValueModelBase<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> ContractualPressure { get; }
	[XmlElement]
	public EnumValueModel<HeatMeterCalcDriver.PressureSensorConnector> NumberPressureSensorConnector { get; }

	#endregion Public fields

	/// <summary>
	/// Copies only the two child values; PressureUnit is left unchanged on the target.
	/// </summary>
	public void CopyTo(PressureSensor target)
	{
		target.ContractualPressure.Value = ContractualPressure.Value;
		target.NumberPressureSensorConnector.Value = NumberPressureSensorConnector.Value;
	}
}

/// <summary>
/// Holds a volume sensor's contractual, maximum and minimum flow values and the two connector
/// choices for the sensor and its power monitoring.
/// </summary>
public class VolumeSensor : SelectableParentViewModel,
	ICopyTo<VolumeSensor>
{
	public VolumeSensor(
		INormalizeService<double, RealValueFormat> normalizeService) : base(null)
	{
		// All three flow values share the static Format and display with two decimals, e.g. 12.5
		// becomes "12.50" (the decimal separator follows the current culture).
		ContractualExpense = new SimpleValueModelBase<double, RealValueFormat>(normalizeService, Format, v => v.ToString("F2"), this);
		MaximumExpense = new SimpleValueModelBase<double, RealValueFormat>(normalizeService, Format, v => v.ToString("F2"), this);
		MinimumExpense = new SimpleValueModelBase<double, RealValueFormat>(normalizeService, Format, v => v.ToString("F2"), this);
		VolumeSensorConnector = new EnumValueModel<HeatMeterCalcDriver.VolumeSensorConnector>(this);
		VolumeMonitoringPowerSensorConnector = new EnumValueModel<HeatMeterCalcDriver.VolumeMonitoringPowerSensorConnector>(this);

		Children = new List<ISelectable>
		{
			ContractualExpense,
			MaximumExpense,
			MinimumExpense,
			VolumeSensorConnector,
			VolumeMonitoringPowerSensorConnector,
		};
	}

	/// <summary>
	/// A single static instance is shared by every VolumeSensor: two decimal places, with values
	/// limited to the range 0 to 99999.99.
	/// </summary>
	public static RealValueFormat Format { get; } = new RealValueFormat(2, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(99999.99)));

	public override IEnumerable<ISelectable> Children { get; }

	[XmlElement]
	public SimpleValueModelBase<double, RealValueFormat> ContractualExpense { get; }
	[XmlElement]
	public SimpleValueModelBase<double, RealValueFormat> MaximumExpense { get; }
	[XmlElement]
	public SimpleValueModelBase<double, RealValueFormat> MinimumExpense { get; }
	[XmlElement]
	public EnumValueModel<HeatMeterCalcDriver.VolumeSensorConnector> VolumeSensorConnector { get; }
	[XmlElement]
	public EnumValueModel<HeatMeterCalcDriver.VolumeMonitoringPowerSensorConnector> VolumeMonitoringPowerSensorConnector { get; }

	/// <summary>
	/// Copies all five child values; the target keeps its own instances and only their Value
	/// properties change.
	/// </summary>
	public void CopyTo(VolumeSensor target)
	{
		target.ContractualExpense.Value = ContractualExpense.Value;
		target.MaximumExpense.Value = MaximumExpense.Value;
		target.MinimumExpense.Value = MinimumExpense.Value;
		target.VolumeMonitoringPowerSensorConnector.Value = VolumeMonitoringPowerSensorConnector.Value;
		target.VolumeSensorConnector.Value = VolumeSensorConnector.Value;
	}
}

/// <summary>
/// Combines the pressure, volume and temperature sensors of one pipe into a single selectable node.
/// </summary>
public class PipeModel : SelectableParentViewModel,
	ICopyTo<PipeModel>
{
	/// <summary>
	/// The concrete normalizer and pressure formatter are passed on to sensors that accept them as
	/// interfaces, so every sensor of one pipe shares the same service instances.
	/// </summary>
	public PipeModel(
		HeatMeterCalcDriver.PressureUnit pressureUnit,
		RealNormalizeService normalizeService,
		PressureFormatter pressureFormatter,
		ISelectableParent parent = null) : base(parent)
	{
		// Each pipe builds fresh sensor objects; PressureSensor receives the starting unit here.
		PressureSensor = new PressureSensor(pressureUnit, normalizeService, pressureFormatter);
		VolumeSensor = new VolumeSensor(normalizeService);
		TemperatureSensor = new TemperatureSensor(normalizeService);

		Children = new List<ISelectable>
		{
			PressureSensor,
			VolumeSensor,
			TemperatureSensor,
		};
	}

	/// <summary>
	/// Number is serialized as an attribute but is not part of CopyTo.
	/// </summary>
	[XmlAttribute] public int Number { get; set; }
	[XmlElement] public PressureSensor PressureSensor { get; private set; }
	[XmlElement] public VolumeSensor VolumeSensor { get; private set; }
	[XmlElement] public TemperatureSensor TemperatureSensor { get; private set; }

	public override IEnumerable<ISelectable> Children { get; }

	/// <summary>
	/// Recurses into the three sensors in the same order as Children; Number is not copied.
	/// </summary>
	public void CopyTo(PipeModel target)
	{
		PressureSensor.CopyTo(target.PressureSensor);
		VolumeSensor.CopyTo(target.VolumeSensor);
		TemperatureSensor.CopyTo(target.TemperatureSensor);
	}
}

/// <summary>
/// Builds the whole formula tree for the measurement scheme: three coolant-mass formulas, a
/// mass-difference formula and two thermal-energy formulas. The constants below are the symbols,
/// labels and help texts given to each summand slot.
/// </summary>
public class SettingsMeasurementSchemeModel : SelectableParentViewModel,
	ICopyTo<SettingsMeasurementSchemeModel>
{
	#region MassCoolant1

	/// <summary>
	/// Each coolant formula gets a display symbol and a number; the number passes through unchanged
	/// to MassCoolantModel.
	/// </summary>
	private const string massCoolant1Name = "M₁";
	private const int massCoolant1Number = 1;

	#endregion MassCoolant1

	#region MassCoolant2

	private const string massCoolant2Name = "M₂";
	private const int massCoolant2Number = 2;

	#endregion MassCoolant2

	#region MassCoolant3

	private const string massCoolant3Name = "M₃";
	private const int massCoolant3Number = 3;

	#endregion MassCoolant3

	#region DifferenceMass

	/// <summary>
	/// Symbol of the mass-difference formula; its summands reuse the m₁ to m₃ names and the sign
	/// constants defined for the coolant summands.
	/// </summary>
	private const string differenceMassName = "ΔM";

	#region MassSummand1
	
	private const string massSummand1Name = "m₁";
	// Sign
	private const string signName = "s";

	private const string signLabel = "Знак";
	/// <summary>
	/// Help text lists the three sign choices, one bullet per line.
	/// </summary>
	private const string signDescription = "• «Не исп.» - не участвует в расчётах (=0)\n" +
	                                       "• «−» - учитывается со знаком минус\n" +
	                                       "• «+» - учитывается со знаком плюс";

	// Density
	private const string densityName = "ρ";

	private const string densityLabel = "Плотность";
	private const string densityDescription = "• «ρ₁» - плотность теплоносителя в трубопроводе 1\n" +
	                                          "• «ρ₂» - плотность теплоносителя в трубопроводе 2\n" +
	                                          "• «ρ₃» - плотность теплоносителя в трубопроводе 3\n" +
	                                          "• «ρх» - плотность холодной воды";

	// Volume
	private const string volumeName = "V";

	private const string volumeLabel = "Объем";
	private const string volumeDescription = "• «V₁» - объём теплоносителя по трубопроводу 1\n" +
	                                         "• «V₂» - объём теплоносителя по трубопроводу 2\n" +
	                                         "• «V₃» - объём теплоносителя по трубопроводу 3";

	// Mass

	private const string massName = "M";

	private const string massLabel = "Масса";
	private const string massDescription = "• «M₁» - итоговая масса теплоносителя по\nтрубопроводу 1\n" +
	                                       "• «M₂» - итоговая масса теплоносителя по трубопроводу 2\n" +
	                                       "• «M₃» - итоговая масса теплоносителя по трубопроводу 3";

	#endregion MassSummand1

	#region MassSummand2
	
	private const string massSummand2Name = "m₂";

	#endregion MassSummand2
	
	#region MassSummand3

	private const string massSummand3Name = "m₃";

	#endregion MassSummand3
	
	#endregion DifferenceMass
	
	
	#region EnergyFormula

	/// <summary>
	/// E₁ and E₂ name the two energy formulas; each holds two of the e₁ to e₄ summands.
	/// </summary>
	private const string energyFormula1Name = "E₁";
	private const string energyFormula2Name = "E₂";

	#region ThermalEnergy1

	private const string thermalEnergy1Name = "e₁";
	private const string thermalEnergy1Description = "";

	#region MassEnergy
	private const string massEnergyName = "M";
	private const string massEnergyLabel = "Масса";
	private const string massEnergyDescription = "• «M1» - итоговая масса теплоносителя по\nтрубопроводу 1\n" +
	                                             "• «M2» - итоговая масса теплоносителя по трубопроводу 2\n" +
	                                             "• «M3» - итоговая масса теплоносителя по трубопроводу 3\n" +
	                                             "• «ΔM» - разность масс, полученная из формулы";
	// Enthalpy
	private const string energy1Name = "h";
	private const string energy1Label = "Энтальпия";
	private const string energy1Description = "• «h1» - энтальпия теплоносителя в трубопроводе 1\n" +
	                                          "• «h2» - энтальпия теплоносителя в трубопроводе 2\n" +
	                                          "• «h3» - энтальпия теплоносителя в трубопроводе 3\n" +
	                                          "• «hх» - энтальпия холодной воды\n" +
	                                          "• «Не исп.» - не участвует в расчётах (=0)";
	#endregion MassEnergy
	
	#endregion ThermalEnergy1

	#region ThermalEnergy2

	private const string thermalEnergy2Name = "e₂";
	private const string thermalEnergy2Description = "";
	
	#endregion ThermalEnergy2

	#region ThermalEnergy3

	private const string thermalEnergy3Name = "e₃";
	private const string thermalEnergy3Description = "";
	
	#endregion ThermalEnergy3

	#region ThermalEnergy4

	private const string thermalEnergy4Name = "e₄";
	private const string thermalEnergy4Description = "";
	
	#endregion ThermalEnergy4

	#region ThermalEnergy2

	// Enthalpy
	private const string energy2Name = "h";
	private const string energy2Label = "Энтальпия";
	private const string energy2Description = "• «h1» - энтальпия теплоносителя в трубопроводе 1\n" +
	                                          "• «h2» - энтальпия теплоносителя в трубопроводе 2\n" +
	                                          "• «h3» - энтальпия теплоносителя в трубопроводе 3\n" +
	                                          "• «hх» - энтальпия холодной воды\n" +
	                                          "• «Не исп.» - не участвует в расчётах (=0)";

	#endregion ThermalEnergy2
	#endregion EnergyFormula
	/// <summary>
	/// Order matters: every summand and formula is built first, then MassFormula and EnergyFormula
	/// take ownership by resetting each child's Parent to themselves.
	/// </summary>
	public SettingsMeasurementSchemeModel(ISelectableParent parent = null) : base(parent)
	{
		// Each coolant formula has three summands, each with sign, density and volume slots; the
		// three coolant blocks differ only in name and number.
		var massCoolant1 = new MassCoolantModel(massCoolant1Name, massCoolant1Number, "", new MassSummand[]
		{
			new(massSummand1Name,
				new(signName,
					signLabel,
					signDescription),
				new(densityName,
					densityLabel,
					densityDescription),
				new(volumeName,
					volumeLabel,
					volumeDescription)),
			new(massSummand2Name,
				new(signName,
					signLabel,
					signDescription),
				new(densityName,
					densityLabel,
					densityDescription),
				new(volumeName,
					volumeLabel,
					volumeDescription)),
			new(massSummand3Name,
				new(signName,
					signLabel,
					signDescription),
				new(densityName,
					densityLabel,
					densityDescription),
				new(volumeName,
					volumeLabel,
					volumeDescription)),
		});
		
		var massCoolant2 = new MassCoolantModel(massCoolant2Name, massCoolant2Number, "", new MassSummand[]
		{
			new(massSummand1Name,
				new(signName,
					signLabel,
					signDescription),
				new(densityName,
					densityLabel,
					densityDescription),
				new(volumeName,
					volumeLabel,
					volumeDescription)),
			new(massSummand2Name,
				new(signName,
					signLabel,
					signDescription),
				new(densityName,
					densityLabel,
					densityDescription),
				new(volumeName,
					volumeLabel,
					volumeDescription)),
			new(massSummand3Name,
				new(signName,
					signLabel,
					signDescription),
				new(densityName,
					densityLabel,
					densityDescription),
				new(volumeName,
					volumeLabel,
					volumeDescription)),
		});

		var massCoolant3 = new MassCoolantModel(massCoolant3Name, massCoolant3Number, "", new MassSummand[]
		{
			new(massSummand1Name,
				new(signName,
					signLabel,
					signDescription),
				new(densityName,
					densityLabel,
					densityDescription),
				new(volumeName,
					volumeLabel,
					volumeDescription)),
			new(massSummand2Name,
				new(signName,
					signLabel,
					signDescription),
				new(densityName,
					densityLabel,
					densityDescription),
				new(volumeName,
					volumeLabel,
					volumeDescription)),
			new(massSummand3Name,
				new(signName,
					signLabel,
					signDescription),
				new(densityName,
					densityLabel,
					densityDescription),
				new(volumeName,
					volumeLabel,
					volumeDescription)),
		});

		// The difference formula's summands have a sign and a mass slot but no density or volume.
		var differenceMass = new DifferenceMass(differenceMassName, "", new DifferenceMassSummand[]
		{
			new(massSummand1Name,
				new(signName,
					signLabel,
					signDescription),
				new(massName,
					massLabel,
					massDescription)),
			new(massSummand2Name,
				new(signName,
					signLabel,
					signDescription),
				new(massName,
					massLabel,
					massDescription)),
			new(massSummand3Name,
				new(signName,
					signLabel,
					signDescription),
				new(massName,
					massLabel,
					massDescription)),
		});

		// One shared list of four mass sources (three coolants and the difference) is handed to
		// every energy summand, so they all see the same instances.
		var massCoolants = new List<IMassSignProvider>
		{
			massCoolant1,
			massCoolant2,
			massCoolant3,
			differenceMass,
		};
		
		// E₁'s summands use the energy1 constants for both enthalpy slots; E₂'s summands use
		// energy2Name for the second slot with the energy1 label and description.
		var thermalEnergies = new[]
		{
			new ThermalEnergy(energyFormula1Name, 
				new ThermalEnergySummand(thermalEnergy1Name,
					thermalEnergy1Description,
					new(massEnergyName,
						massEnergyLabel,
						massEnergyDescription),
					new(energy1Name,
						energy1Label,
						energy1Description),
					new(energy1Name,
						energy1Label,
						energy1Description),
					massCoolants),
				new ThermalEnergySummand(thermalEnergy2Name,
					thermalEnergy2Description,
					new(massEnergyName,
						massEnergyLabel,
						massEnergyDescription),
					new(energy1Name,
						energy1Label,
						energy1Description),
					new(energy1Name,
						energy1Label,
						energy1Description),
					massCoolants)),
			new ThermalEnergy(energyFormula2Name, 
				new ThermalEnergySummand(thermalEnergy3Name,
					thermalEnergy3Description,
					new(massEnergyName,
						massEnergyLabel,
						massEnergyDescription),
					new(energy1Name,
						energy1Label,
						energy1Description),
					new(energy2Name,
						energy1Label,
						energy1Description),
					massCoolants),
				new ThermalEnergySummand(thermalEnergy4Name,
					thermalEnergy4Description,
					new(massEnergyName,
						massEnergyLabel,
						massEnergyDescription),
					new(energy1Name,
						energy1Label,
						energy1Description),
					new(energy2Name,
						energy1Label,
						energy1Description),
					massCoolants)),
		};

		// The MassFormulasModel constructor makes itself Parent of the four mass models and marks
		// M₁ as the active coolant.
		MassFormula = new(massCoolant1, massCoolant2, massCoolant3, differenceMass, this);
		// The EnergyFormulasModel constructor selects the first thermal energy, so the array must
		// not be empty.
		EnergyFormula = new(thermalEnergies, this);
		Children = new List<ISelectable>
		{
			MassFormula,
			EnergyFormula,
		};
	}

	public override IEnumerable<ISelectable> Children { get; }
	
	#region Public fields
	[XmlElement] public MassFormulasModel MassFormula { get; set; }
	
	[XmlElement] public EnergyFormulasModel EnergyFormula { get; set; }
	#endregion Public fields

	/// <summary>
	/// Delegates to the two formula models; the target must hold formula trees of the same shape.
	/// </summary>
	public void CopyTo(SettingsMeasurementSchemeModel target)
	{
		MassFormula.CopyTo(target.MassFormula);
		EnergyFormula.CopyTo(target.EnergyFormula);
	}
}

/// <summary>
/// Holds the three coolant-mass formulas and the difference formula, and tracks which coolant
/// formula is the active one.
/// </summary>
public class MassFormulasModel : SelectableParentViewModel,
	ICopyTo<MassFormulasModel>
{
	/// <summary>
	/// The passed models are reparented to this object, replacing any parent they had.
	/// </summary>
	public MassFormulasModel(
		MassCoolantModel massCoolant1,
		MassCoolantModel massCoolant2,
		MassCoolantModel massCoolant3,
		DifferenceMass differenceMass,
		ISelectableParent parent = null) : base(parent)
	{
		MassCoolant1 = massCoolant1;
		MassCoolant2 = massCoolant2;
		MassCoolant3 = massCoolant3;
		DifferenceMass = differenceMass;
		
		MassCoolant1.Parent = this;
		MassCoolant2.Parent = this;
		MassCoolant3.Parent = this;
		DifferenceMass.Parent = this;
		
		// Flagging M₁ before the command runs below makes ActiveMassCoolant start as massCoolant1.
		MassCoolant1.IsSelectedOperand = true;

		// The lambda captures the constructor arguments, so it checks those three instances even
		// if the MassCoolant properties are later reassigned; DifferenceMass is never a candidate.
		SetActiveMassFormulaCommand = new RelayCommand(() =>
		{
			List<MassCoolantModel> massCoolants = new()
			{
				massCoolant1,
				massCoolant2,
				massCoolant3,
			};
			// Takes the first flagged coolant in order M₁, M₂, M₃; if none is flagged,
			// ActiveMassCoolant becomes null.
			ActiveMassCoolant = massCoolants.FirstOrDefault(massCoolant => massCoolant.IsSelectedOperand);
		});
		// Run once here so ActiveMassCoolant is set before any view binds to it.
		SetActiveMassFormulaCommand.Execute(null);

		Children = new List<ISelectable>
		{
			MassCoolant1,
			MassCoolant2,
			MassCoolant3,
			DifferenceMass,
		};
	}

	public override IEnumerable<ISelectable> Children { get; }

	public ICommand SetActiveMassFormulaCommand { get; set; }

	#region Public fields
	[XmlElement] public MassCoolantModel MassCoolant1 { get; set; }
	[XmlElement] public MassCoolantModel MassCoolant2 { get; set; }
	[XmlElement] public MassCoolantModel MassCoolant3 { get; set; }
	[XmlElement] public DifferenceMass DifferenceMass { get; set; }

	/// <summary>
	/// Backing field for ActiveMassCoolant; it changes only through the setter or
	/// SetActiveMassFormulaCommand.
	/// </summary>
	private MassCoolantModel activeMassCoolant;

	public MassCoolantModel ActiveMassCoolant
	{
		get => activeMassCoolant;
		set
		{
			activeMassCoolant = value;
			DoPropertyChanged(nameof(ActiveMassCoolant));
		}
	}
	#endregion Public fields

	/// <summary>
	/// Copies the four formulas pairwise; ActiveMassCoolant is not copied.
	/// </summary>
	public void CopyTo(MassFormulasModel target)
	{
		MassCoolant1.CopyTo(target.MassCoolant1);
		MassCoolant2.CopyTo(target.MassCoolant2);
		MassCoolant3.CopyTo(target.MassCoolant3);
		DifferenceMass.CopyTo(target.DifferenceMass);
	}
}

/// <summary>
/// Holds the thermal-energy formulas and keeps exactly one of them marked as selected.
/// </summary>
public class EnergyFormulasModel : SelectableParentViewModel,
	ICopyTo<EnergyFormulasModel>
{
	/// <summary>
	/// Precondition: thermalEnergies is non-null and has at least one element, or indexing [0]
	/// throws.
	/// </summary>
	public EnergyFormulasModel(ThermalEnergy[] thermalEnergies, ISelectableParent parent = null) : base(parent)
	{
		ThermalEnergies = thermalEnergies;
		// ThermalEnergies must already be assigned, because the setter walks the array to clear
		// the other flags.
		SelectedThermalEnergy = ThermalEnergies[0];
		// Reparenting happens after selection; the selection setter does not read Parent.
		foreach (var thermalEnergy in ThermalEnergies)
			thermalEnergy.Parent = this;
		// Children is a copy of the array taken now, so a later reassignment of ThermalEnergies
		// does not change it.
		Children = new List<ISelectable>(ThermalEnergies);
	}

	/// <summary>
	/// Serialized as an XML array; XmlAllowNull lets a null array be written as a nil element.
	/// </summary>
	[XmlArray]
	[XmlAllowNull]
	public ThermalEnergy[] ThermalEnergies { get; set; }

	private ThermalEnergy selectedThermalEnergy;

	/// <summary>
	/// Keeps IsSelectedOperand in step: after a set, only the chosen formula has it true, provided
	/// it belongs to ThermalEnergies.
	/// </summary>
	public ThermalEnergy SelectedThermalEnergy
	{
		get => selectedThermalEnergy;
		set
		{
			selectedThermalEnergy = value;
			// Every flag is cleared first, so the previous selection loses its mark before the new
			// one gets it.
			foreach (var thermalEnergy in ThermalEnergies)
				thermalEnergy.IsSelectedOperand = false;
			// A null value throws here, after the flags have already been cleared.
			selectedThermalEnergy.IsSelectedOperand = true;
			DoPropertyChanged(nameof(SelectedThermalEnergy));
		}
	}

	public override IEnumerable<ISelectable> Children { get; }

	public void CopyTo(EnergyFormulasModel target)
	{
		// Iterates over the target's length while indexing the source, so the source must have at
		// least as many formulas as the target.
		for (int i = 0; i < target.ThermalEnergies.Length; i++)
		{
			ThermalEnergies[i].CopyTo(target.ThermalEnergies[i]);
		}
	}
}

/// <summary>
/// One editable slot of a formula, holding an enum choice plus the name, label and help text shown
/// for it.
/// </summary>
public class Summand<TEnum> : SelectableViewModel
	where TEnum : Enum
{
	/// <summary>
	/// Starts as default(TEnum), the enum's zero value, without raising any event.
	/// </summary>
	private TEnum value;
	/// <summary>
	/// Raised from the Value setter with the new value, before the property notifications.
	/// </summary>
	public event EventHandler<TEnum> OnValueChanged;
	
	[XmlAttribute]
	public string Name { get; set; }
	public string Label { get; set; }
	public string Description { get; set; }
	/// <summary>
	/// Serialized as an attribute; the setter always raises OnValueChanged and both notifications,
	/// even when the value is unchanged.
	/// </summary>
	[XmlAttribute]
	public TEnum Value
	{
		get => value;
		set
		{
			this.value = value;
			// Listeners run before bindings refresh, so they see the new value before Value and
			// ValueIndex notifications go out.
			OnValueChanged?.Invoke(this, value);
			DoPropertyChanged(nameof(Value));
			DoPropertyChanged(nameof(ValueIndex));
		}
	}

	/// <summary>
	/// The enum's underlying number, e.g. a member declared as 2 gives 2; an underlying value
	/// outside the int range makes Convert.ToInt32 throw OverflowException.
	/// </summary>
	public int ValueIndex => Convert.ToInt32(Value);

	/// <summary>
	/// Sets only the texts; Value stays at its default until assigned.
	/// </summary>
	public Summand(
		string name,
		string label,
		string description,
		ISelectableParent parent = null) : base(parent)
	{
		Name = name;
		Label = label;
		Description = description;
	}
}
