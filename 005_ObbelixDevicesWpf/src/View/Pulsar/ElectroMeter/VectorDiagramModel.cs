/*
 * A view model for a three-phase vector diagram of voltages and currents, with a table of values
 * and a list of extra parameters beside it. The refresh command collects the parameters of the
 * vectors, table cells and parameter cells and reads them in one batch through the provider. It
 * then turns the results into vector angles, scales and visibility, and writes them into the
 * cells. The save command binds a new off-screen view to this model and renders it to a PNG file.
 * The section collapse state and the diagram height are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter
{
	public sealed class VectorDiagramModel : BaseViewModel, IDisposable
	{
		public enum ValueState
		{
			Normal,
			Changed,
			Error
		}

		public enum VectorKind
		{
			Voltage,
			Current
		}

		public enum VectorPhase
		{
			A,
			B,
			C
		}

		public abstract class SectionViewModel : BaseViewModel<VectorDiagramModel>
		{
			/// <summary>
			/// Holds the types of collapsed sections. A type missing from the set counts as
			/// expanded, so each section starts expanded and keeps its state across all models of
			/// that type.
			/// </summary>
			private static readonly HashSet<Type> isExpanded = new HashSet<Type>();

			public bool IsExpanded
			{
				get
				{
					return !isExpanded.Contains(GetType());
				}
				set
				{
					if (IsExpanded != value)
					{
						if (value)
						{
							isExpanded.Remove(GetType());
						}
						else
						{
							isExpanded.Add(GetType());
						}
						DoPropertyChanged("IsExpanded");
					}
				}
			}

			protected internal SectionViewModel(VectorDiagramModel parent)
				: base(parent)
			{
				if (parent == null)
				{
					throw new ArgumentNullException("parent");
				}
			}
		}

		public sealed class DiagramModel : SectionViewModel
		{
			/// <summary>
			/// Static, so the height is shared by every diagram. The setter ignores negative
			/// values, accepts zero and raises no change notification.
			/// </summary>
			private static double height = 350.0;

			private bool isShowLabels;

			private bool isScaleVoltage;

			private bool isScaleCurrent;

			public IList<VectorModel> Vectors { get; private set; }

			public bool IsShowLabels
			{
				get
				{
					return isShowLabels;
				}
				set
				{
					if (isShowLabels != value)
					{
						isShowLabels = value;
						DoPropertyChanged("IsShowLabels");
					}
				}
			}

			public bool IsScaleVoltage
			{
				get
				{
					return isScaleVoltage;
				}
				set
				{
					if (isScaleVoltage != value)
					{
						isScaleVoltage = value;
						DoPropertyChanged("IsScaleVoltage");
						// Toggling scaling changes ScaleFinally for every vector of that kind, so
						// those vectors are notified.
						DoScaleChanged(VectorKind.Voltage);
					}
				}
			}

			public bool IsScaleCurrent
			{
				get
				{
					return isScaleCurrent;
				}
				set
				{
					if (isScaleCurrent != value)
					{
						isScaleCurrent = value;
						DoPropertyChanged("IsScaleCurrent");
						DoScaleChanged(VectorKind.Current);
					}
				}
			}

			public double Height
			{
				get
				{
					return height;
				}
				set
				{
					if (!(value < 0.0))
					{
						height = value;
					}
				}
			}

			internal DiagramModel(VectorDiagramModel parent)
				: base(parent)
			{
				Vectors = new ObservableCollection<VectorModel>();
				// Labels and both kinds of scaling start enabled.
				isShowLabels = (isScaleVoltage = (isScaleCurrent = true));
			}

			private void DoScaleChanged(VectorKind kind)
			{
				VectorModel[] array = Vectors.Where((VectorModel v) => v.Kind == kind).ToArray();
				foreach (VectorModel vectorModel in array)
				{
					vectorModel.DoScaleChanged();
				}
			}
		}

		public sealed class VectorModel : BaseViewModel<DiagramModel>
		{
			/// <summary>
			/// A shared empty default that keeps AngleParams non-null, which the refresh code
			/// relies on when it reads Count.
			/// </summary>
			private static readonly ParamKindInfo[] angleParamsEmpty = new ParamKindInfo[0];

			private bool isVisible;

			private double scale;

			private double angle;

			private double amplitudeMaximum = 1.0;

			private IList<ParamKindInfo> angleParams = angleParamsEmpty;

			public IList<ParamKindInfo> AngleParams
			{
				get
				{
					return angleParams;
				}
				set
				{
					if (value == null)
					{
						throw new ArgumentNullException("value");
					}
					angleParams = value;
				}
			}

			public ParamKindInfo AmplitudeParam { get; set; }

			public double AmplitudeMaximum
			{
				get
				{
					return amplitudeMaximum;
				}
				set
				{
					// Refresh divides by this value, so NaN, zero and negative values are
					// rejected. For example, an amplitude of 115 with a maximum of 230 gives a
					// scale of 0.5.
					if (double.IsNaN(value) || value <= 0.0)
					{
						throw new ArgumentOutOfRangeException("value");
					}
					amplitudeMaximum = value;
				}
			}

			public string LabelText { get; private set; }

			public string LabelSuffix { get; private set; }

			public string LegendText { get; private set; }

			public bool IsVisible
			{
				get
				{
					return isVisible;
				}
				set
				{
					if (isVisible != value)
					{
						isVisible = value;
						DoPropertyChanged("IsVisible");
					}
				}
			}

			public VectorKind Kind { get; private set; }

			public VectorPhase Phase { get; private set; }

			public double Angle
			{
				get
				{
					return angle;
				}
				set
				{
					if (angle != value)
					{
						angle = value;
						DoPropertyChanged("Angle");
						// AngleNeg is derived from Angle, so it must be notified as well.
						DoPropertyChanged(() => AngleNeg);
					}
				}
			}

			public double AngleNeg
			{
				get
				{
					return -Angle;
				}
			}

			public double Scale
			{
				get
				{
					return scale;
				}
				set
				{
					// Clamps the value to the range 0 to 1. For example, 1.3 becomes 1.0 and -0.2
					// becomes 0.0.
					value = Math.Min(value, 1.0);
					value = Math.Max(value, 0.0);
					if (scale != value)
					{
						scale = value;
						// ScaleFinally depends on Scale, so it is notified first.
						DoScaleChanged();
						DoPropertyChanged("Scale");
					}
				}
			}

			public double ScaleFinally
			{
				get
				{
					// Uses Scale only while the parent's flag for this vector's kind is on;
					// otherwise it returns full length. For example, a current vector with Scale
					// 0.5 and IsScaleCurrent false yields 1.0.
					bool flag;
					switch (Kind)
					{
					case VectorKind.Voltage:
						flag = base.Parent.IsScaleVoltage;
						break;
					case VectorKind.Current:
						flag = base.Parent.IsScaleCurrent;
						break;
					default:
						throw new ArgumentOutOfRangeException();
					}
					return flag ? Scale : 1.0;
				}
			}

			public VectorModel(DiagramModel parent, VectorKind kind, VectorPhase phase, string legendText, string labelText = null, string labelSuffix = null)
				: base(parent)
			{
				if (parent == null)
				{
					throw new ArgumentNullException("parent");
				}
				// An empty legend is rejected the same way as a null one.
				if (string.IsNullOrEmpty(legendText))
				{
					throw new ArgumentNullException("legendText");
				}
				Kind = kind;
				Phase = phase;
				LabelText = labelText;
				LegendText = legendText;
				LabelSuffix = labelSuffix;
			}

			internal void DoScaleChanged()
			{
				DoPropertyChanged(() => ScaleFinally);
			}
		}

		public abstract class ParamViewModel : BaseViewModel
		{
			public ParamKindInfo ParamKind { get; private set; }

			public string Name
			{
				get
				{
					return ParamKind.Parent.Name;
				}
			}

			public string Unit
			{
				get
				{
					return ParamKind.Parent.Unit.Name;
				}
			}

			protected internal ParamViewModel(ParamKindInfo paramKind)
			{
				if (paramKind == null)
				{
					throw new ArgumentNullException("paramKind");
				}
				ParamKind = paramKind;
			}
		}

		public sealed class CellModel : ParamViewModel
		{
			private ValueState state;

			private Obbelix.Devices.Wpf.Value.ValueData? currentValue;

			public ValueState State
			{
				get
				{
					return state;
				}
				set
				{
					if (state != value)
					{
						state = value;
						DoPropertyChanged("State");
					}
				}
			}

			public Obbelix.Devices.Wpf.Value.ValueData? Value
			{
				get
				{
					return currentValue;
				}
				set
				{
					// A null value sets Error but keeps the last value shown. The first real value
					// sets Normal. A value equal under the parameter's format sets Normal without
					// a change notification. A different value is stored and marked Changed.
					if (!value.HasValue)
					{
						State = ValueState.Error;
					}
					else if (!this.Value.HasValue)
					{
						State = ValueState.Normal;
						currentValue = value;
						DoPropertyChanged("Value");
						DoPropertyChanged(() => ValueText);
					}
					else if (Obbelix.Devices.Wpf.Value.ValueFormatHelper.EqualsNullable(ParamKind.Parent.Format, value, currentValue))
					{
						State = ValueState.Normal;
					}
					else
					{
						State = ValueState.Changed;
						currentValue = value;
						DoPropertyChanged("Value");
						DoPropertyChanged(() => ValueText);
					}
				}
			}

			public string ValueText
			{
				get
				{
					// Falls back to a fixed placeholder text when there is no value.
					return Value.HasValue ? ParamKind.Parent.Format.ToString(Value.Value) : "н/д";
				}
			}

			public double MinWidth
			{
				get
				{
					// Converts the parameter's table column width into a minimum width by
					// multiplying it by 100.
					return ParamKind.Parent.VisualInfo.TableColumnWidth * 100.0;
				}
			}

			public CellModel(ParamKindInfo paramKind)
				: base(paramKind)
			{
			}
		}

		public sealed class RowModel : ParamViewModel
		{
			public IList<CellModel> Cells { get; private set; }

			public RowModel(ParamKindInfo paramKind, params CellModel[] cells)
				: base(paramKind)
			{
				// The cells array is copied into an observable collection. Null entries are
				// allowed here; refresh skips them.
				Cells = new ObservableCollection<CellModel>(cells);
			}
		}

		public sealed class TableModel : SectionViewModel
		{
			public IList<string> Columns { get; private set; }

			public IList<RowModel> Rows { get; private set; }

			public TableModel(VectorDiagramModel parent)
				: base(parent)
			{
				Rows = new ObservableCollection<RowModel>();
				Columns = new ObservableCollection<string>();
			}
		}

		public sealed class ParamsModel : SectionViewModel
		{
			public IList<CellModel> Cells { get; private set; }

			public ParamsModel(VectorDiagramModel parent)
				: base(parent)
			{
				Cells = new ObservableCollection<CellModel>();
			}
		}

		private readonly ITaskJobBase taskJob;

		public DiagramModel Diagram { get; private set; }

		public TableModel Table { get; private set; }

		public ParamsModel Params { get; private set; }

		public ICommand RefreshCommand { get; private set; }

		public ICommand SaveToImageCommand { get; private set; }

		public bool IsHasData
		{
			get
			{
				// True once the diagram has at least one vector. No change notification is raised
				// for it.
				return Diagram.Vectors.Count > 0;
			}
		}

		public VectorDiagramModel(IParamProvider provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException("provider");
			}
			taskJob = new TaskJobBase();
			Table = new TableModel(this);
			Diagram = new DiagramModel(this);
			Params = new ParamsModel(this);
			RefreshCommand = new AsyncCommand(async delegate
			{
				// A snapshot of the non-null table cells, reused after the read to write their
				// values.
				CellModel[] cells = Table.Rows.SelectMany((RowModel r) => r.Cells).Where((CellModel c) => c != null)
					.ToArray();
				// Creates one read task per parameter, in order: each vector's angle parameters
				// and amplitude with nulls dropped, then the table cells, then the parameter
				// cells. A parameter used in several places gets one task per use.
				ReadCurrentParamTaskInfo[] array = Diagram.Vectors.SelectMany((VectorModel v) => v.AngleParams.Concat(new ParamKindInfo[1] { v.AmplitudeParam }))
					.Where((ParamKindInfo p) => p != null)
					.Concat(cells.Select((CellModel c) => c.ParamKind))
					.Concat(Params.Cells.Select((CellModel p) => p.ParamKind))
					.Select((ParamKindInfo p) => new ReadCurrentParamTaskInfo(p))
					.ToArray();
				Dictionary<ParamTaskInfo, ParamTaskResult> results = new Dictionary<ParamTaskInfo, ParamTaskResult>();
				foreach (ReadCurrentParamTaskInfo taskInfo in array)
				{
					// Each task reports its result into the shared dictionary, keyed by the task
					// info.
					taskInfo.ResultReceived += delegate(IParamProvider p, ParamTaskInfo s, ParamTaskResult result)
					{
						results.Add(s, result);
					};
				}
				await provider.CreateParamTask(taskJob, array);
				// Finalizes the async command once the batch read has completed, before the
				// results are applied.
				AsyncCommandHelper.AsyncFinalize(RefreshCommand);
				// Finds the first task whose ParamKind equals the parameter. It returns null when
				// no task matches, when that task reports an error or when it has no values;
				// otherwise it returns the data of the first value.
				Func<ParamKindInfo, Obbelix.Devices.Wpf.Value.ValueData?> findResult = delegate(ParamKindInfo param)
				{
					foreach (ParamTaskInfo key in results.Keys)
					{
						if (!key.ParamKind.Equals(param))
						{
							continue;
						}
						ParamTaskResult paramTaskResult = results[key];
						Obbelix.Devices.Wpf.Value.ValueData? result2;
						if (paramTaskResult.Error != null)
						{
							result2 = default(Obbelix.Devices.Wpf.Value.ValueData?);
							return result2;
						}
						ParamTaskValue paramTaskValue = paramTaskResult.Values.FirstOrDefault();
						if (paramTaskValue == null)
						{
							result2 = default(Obbelix.Devices.Wpf.Value.ValueData?);
							return result2;
						}
						result2 = paramTaskValue.Data;
						return result2;
					}
					return default(Obbelix.Devices.Wpf.Value.ValueData?);
				};
				Func<ParamKindInfo, double?> findDoubleResult = delegate(ParamKindInfo param)
				{
					Obbelix.Devices.Wpf.Value.ValueData? data = findResult(param);
					if (!data.HasValue)
					{
						return null;
					}
					// The format is cast to NumericValueFormat, so angle and amplitude parameters
					// must use a numeric format.
					return ((Obbelix.Devices.Wpf.Value.NumericValueFormat)param.Parent.Format).ToDouble(data.Value);
				};
				VectorModel[] array2 = Diagram.Vectors.ToArray();
				foreach (VectorModel vectorModel in array2)
				{
					// A vector with neither angle nor amplitude parameters is left as it is,
					// visibility included.
					if (vectorModel.AngleParams.Count <= 0 && vectorModel.AmplitudeParam == null)
					{
						continue;
					}
					// The vector is hidden first, so any missing or failed value that reaches a
					// continue leaves it hidden.
					vectorModel.IsVisible = false;
					if (vectorModel.AngleParams.Count > 0)
					{
						double?[] array3 = vectorModel.AngleParams.Select(findDoubleResult).ToArray();
						if (array3.Any((double? v) => !v.HasValue))
						{
							continue;
						}
						// The angle is the sum of all angle parameters; for example, 120 and 0.5
						// give 120.5. It is stored even if the amplitude check below later hides
						// the vector.
						vectorModel.Angle = array3.Sum((double? s) => s.Value);
					}
					if (vectorModel.AmplitudeParam != null)
					{
						double? num = findDoubleResult(vectorModel.AmplitudeParam);
						// A missing, zero or negative amplitude hides the vector. Otherwise the
						// scale is amplitude divided by maximum; for example, 300 over 230 is
						// clamped to 1.0.
						if (!num.HasValue || (!(num.Value > 0.0)))
						{
							continue;
						}
						vectorModel.Scale = num.Value / vectorModel.AmplitudeMaximum;
					}
					vectorModel.IsVisible = true;
				}
				CellModel[] array4 = cells;
				foreach (CellModel cellModel in array4)
				{
					// Cells with no result receive null, which marks them Error while keeping
					// their previous value.
					cellModel.Value = findResult(cellModel.ParamKind);
				}
				array4 = Params.Cells.ToArray();
				foreach (CellModel cellModel2 in array4)
				{
					cellModel2.Value = findResult(cellModel2.ParamKind);
				}
			});
			SaveToImageCommand = new RelayCommand(delegate
			{
				// The default file name comes from provider.ToString(); null means the dialog was
				// cancelled.
				string text = AppHelper.ShowSaveFileDialog("Изображение PNG (*.png)|*.png", provider.ToString());
				if (text != null)
				{
					// A separate view bound to this model, with its save button collapsed so the
					// button does not appear in the image.
					VectorDiagramView view = new VectorDiagramView
					{
						Model = this,
						SaveToImageButton = 
						{
							Visibility = Visibility.Collapsed
						}
					};
					// Measures at a width of 800 with unbounded height, arranges at the desired
					// size and waits for rendering before the pixels are saved.
					view.Measure(new Size(800.0, double.MaxValue));
					UIElementHelper.Arrange(view, view.DesiredSize);
					AppHelper.WaitRender();
					if (!UIElementHelper.SaveToPngFile(view, view.DesiredSize, text))
					{
						AppHelper.ShowMessage("Не удалось сохранить файл!", true);
					}
				}
			});
		}

		public void Dispose()
		{
			// Cancels any parameter read still running in this model's task job.
			taskJob.Cancel();
		}
	}
}
