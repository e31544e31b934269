/*
 * A WPF control that exposes the joints of one mechanism, plus the joints of the external axes
 * sharing its task, as bindable VmJoint view models and keeps the two in sync in both directions.
 * Assigning Mech detaches the old event handlers, rebuilds both joint collections and subscribes
 * to JointValuesChanged on every mechanism it lists. When a VmJoint value changes, the new value
 * is written back into its mechanism. When a mechanism reports new joint values, the values and
 * current limits are pushed back into the view models and the configuration and TCP texts are
 * refreshed. Up and Down keys move focus between the main joint sliders.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleTia.ObjectToolControls
{

	public partial class JointJogControl : UserControl, INotifyPropertyChanged
	{
		#region Constructors

		public JointJogControl()
		{
			InitializeComponent();
		}

		#endregion

		#region Fields

		/// <summary>
		/// External-axis mechanisms found for the current _mech, kept so their handlers can be
		/// detached when Mech is reassigned.
		/// </summary>
		List<Mechanism> _extMechs = new List<Mechanism>();
		Mechanism _mech;
		/// <summary>
		/// Each VmJoint records its owning mechanism and joint index, so one handler can serve both
		/// collections.
		/// </summary>
		ObservableCollection<VmJoint> _joints = new ObservableCollection<VmJoint>();
		ObservableCollection<VmJoint> _extJoints = new ObservableCollection<VmJoint>();

		#endregion

		#region


		public Mechanism Mech
		{
			get { return _mech; }
			// Handlers are removed before the old mechanisms are replaced; otherwise they would
			// keep updating view models that no longer belong to this control.
			set
			{
				if (_mech != null)
				{
					_mech.JointValuesChanged -= Mech_JointValuesChanged;
				}

				foreach (var mech in _extMechs)
				{
					mech.JointValuesChanged -= ExtMech_JointValuesChanged;
				}

				_joints.Clear();
				_extJoints.Clear();

				_mech = value;

				// Cleared only here because the unsubscribe loop above still needs the old list.
				_extMechs.Clear();

				if (_mech != null)
				{
					_mech.JointValuesChanged += Mech_JointValuesChanged;
					AddJoints(_joints, _mech);

					// Gathers mechanisms from the mechanical units of every controller that are
					// not the main one, share its task, are not robots and have at least one
					// joint. Distinct stops one mechanism from being subscribed twice. If
					// _mech.Task is null, mechanisms whose task is also null match.
					foreach (var mech in Station.ActiveStation
						.Irc5Controllers
						.SelectMany(m => m.MechanicalUnits)
						.Select(mu => mu.Mechanism)
						.Where(m => m != null && m != _mech && m.Task == _mech.Task && m.MechanismType != MechanismType.Robot && m.GetJointTypes().Length > 0)
						.Distinct())
					{
						_extMechs.Add(mech);
						mech.JointValuesChanged += ExtMech_JointValuesChanged;
						AddJoints(_extJoints, mech);
					}


				}

				// Raised even when Mech is set to null, so the bound texts and visibilities reset.
				OnPropertyChanged(nameof(ConfigStr));
				OnPropertyChanged(nameof(ConfigVis));
				OnPropertyChanged(nameof(TcpStr));
				OnPropertyChanged(nameof(ExtAxisVis));

			}

		}

		/// <summary>
		/// Creates one VmJoint per joint type, using index i into the parallel arrays of values,
		/// static limits and current limits. Rotational joints are shown as angles and all other
		/// joints as lengths. Only the current limits are refreshed later by the change handlers.
		/// </summary>
		void AddJoints(ObservableCollection<VmJoint> joints, Mechanism mech)
		{
			var types = mech.GetJointTypes();
			var values = mech.GetJointValues();
			double[] min, max;
			mech.GetStaticJointLimits(out min, out max);

			double[] innerMin, innerMax;
			mech.GetJointLimits(out innerMin, out innerMax);

			for (int i = 0; i < types.Length; i++)
			{
				var x = new VmJoint
				{
					Mech = mech,
					Index = i,
					StaticMin = min[i],
					StaticMax = max[i],
					InnerMin = innerMin[i],
					InnerMax = innerMax[i],
					JointValue = values[i],
					Quantity = (types[i] == JointType.Rotational ? BuiltinQuantity.Angle : BuiltinQuantity.Length)
				};
				x.PropertyChanged += JointVm_PropertyChanged;
				joints.Add(x);
			}
		}

		/// <summary>
		/// The mechanism takes a full value vector, so the handler reads all values, replaces the
		/// one at vm.Index and writes the whole vector back.
		/// </summary>
		private void JointVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(VmJoint.JointValue))
			{
				var vm = (VmJoint)sender;

				var vals = vm.Mech.GetJointValues();
				vals[vm.Index] = vm.JointValue;
				vm.Mech.SetJointValues(vals, false);

			}
		}

		/// <summary>
		/// The values and the current limits are both re-read on every change. A value that already
		/// matches raises no notification, so nothing is written back for it.
		/// </summary>
		private void Mech_JointValuesChanged(object sender, EventArgs e)
		{
			var vals = _mech.GetJointValues();
			double[] min, max;
			_mech.GetJointLimits(out min, out max);

			foreach (var j in _joints)
			{
				j.JointValue = vals[j.Index];
				j.InnerMin = min[j.Index];
				j.InnerMax = max[j.Index];
			}

			OnPropertyChanged(nameof(ConfigStr));
			OnPropertyChanged(nameof(TcpStr));
		}

		/// <summary>
		/// The sender identifies which external mechanism moved, and only that mechanism's joints
		/// are updated.
		/// </summary>
		private void ExtMech_JointValuesChanged(object sender, EventArgs e)
		{
			var mech = (Mechanism)sender;

			var vals = mech.GetJointValues();
			double[] min, max;
			mech.GetJointLimits(out min, out max);

			foreach (var j in _extJoints.Where(m => m.Mech == mech))
			{
				j.JointValue = vals[j.Index];
				j.InnerMin = min[j.Index];
				j.InnerMax = max[j.Index];
			}
		}

		public ObservableCollection<VmJoint> Joints { get { return _joints; } }

		public ObservableCollection<VmJoint> ExtJoints { get { return _extJoints; } }


		public bool LockTCP { get; set; }

		public Visibility ExtAxisVis
		{
			get
			{
				// Hides the external-axis area when no external mechanism was found.
				return _extJoints.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public Visibility ConfigVis
		{
			get
			{
				// The configuration row is shown only for robot mechanisms.
				if (_mech == null || _mech.MechanismType != MechanismType.Robot)
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}

		public string ConfigStr
		{
			get
			{
				if (_mech == null)
				{
					return string.Empty;

				}

				var configData = _mech.GetConfiguration();
				return $"{configData.Cf1} {configData.Cf4} {configData.Cf6} {configData.Cfx}";
			}
		}

		/// <summary>
		/// If the task has an active tool, the text uses that tool's global frame. Otherwise a tool
		/// mechanism uses its first tool data frame, and any other mechanism uses its first flange
		/// link matrix times the flange offset. That matrix is then premultiplied by the
		/// mechanism's global matrix, and identity remains when neither source exists. The x, y and
		/// z values are converted to the active length unit.
		/// </summary>
		public string TcpStr
		{
			get
			{
				if (_mech == null)
				{
					return string.Empty;

				}

				Matrix4 m;
				if (_mech.Task != null && _mech.Task.ActiveTool != null)
				{
					m = _mech.Task.ActiveTool.Frame.GlobalMatrix;
				}
				else
				{
					var mtx = Matrix4.Identity;
					if (_mech.MechanismType == MechanismType.Tool)
					{
						var data = _mech.GetToolDataInfo();
						if (data.Length > 0)
						{
							mtx = data[0].ToolFrame;
						}
					}
					else
					{
						var flanges = _mech.GetFlanges();
						if (flanges.Length > 0)
						{
							var flange = _mech.GetFlanges()[0];
							mtx = flange.Link.Transform.Matrix * flange.Offset;
						}
					}
					m = _mech.Transform.GlobalMatrix * mtx;
				}

				var mu = Quantity.Length.ActiveMeasuringUnit;

				return $"{mu.ConvertFromSIToDisplayString(m.Translation.x)} {mu.ConvertFromSIToDisplayString(m.Translation.y)} {mu.ConvertFromSIToDisplayString(m.Translation.z)}";
			}
		}

		#endregion

		/// <summary>
		/// A Down key on the slider of joint 2 focuses joint 3, and Up focuses joint 1. An external
		/// joint is not in _joints, so IndexOf gives -1: Down then focuses joint 0 and Up does
		/// nothing. The key is marked handled even at either end, so it never reaches the slider.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Down || e.Key == Key.Up)
			{
				var element = e.OriginalSource as UIElement;
				var slider = RobotStudio.API.Internal.WpfUtils.FindVisualParent<RobotStudio.API.Internal.SliderEx>(element);
				if (slider != null)
				{
					var vm = slider.DataContext as VmJoint;
					var index = _joints.IndexOf(vm) + (e.Key == Key.Down ? 1 : -1);
					if (index >= 0 && index < _joints.Count)
					{
						var slider2 = RobotStudio.API.Internal.WpfUtils.FindVisualChild<RobotStudio.API.Internal.SliderEx>(this, s => s.DataContext == _joints[index]);
						if (slider2 != null)
						{
							slider2.Focus();
						}
					}

					e.Handled = true;
				}
			}
			base.OnPreviewKeyDown(e);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		internal void OnPropertyChanged([CallerMemberName]string prop = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(prop));
			}
		}
	}


	public class VmJoint : INotifyPropertyChanged
	{
		internal Mechanism Mech { get; set; }

		internal int Index { get; set; }

		public override string ToString()
		{
			// Produces "mechanism:index" text.
			return Mech.ToString() + ":" + Index;
		}

		double _jointValue;
		public double JointValue
		{
			get { return _jointValue; }
			set
			{
				// Notifies only on an actual change, unlike InnerMin and InnerMax, which notify on
				// every assignment.
				if (value != _jointValue)
				{
					_jointValue = value;
					OnPropertyChanged();
				}
			}
		}

		public BuiltinQuantity Quantity { get; set; }

		public double StaticMin { get; set; }

		public double StaticMax { get; set; }

		double _innerMin = 0;
		public double InnerMin
		{
			get { return _innerMin; }
			set
			{
				_innerMin = value;
				OnPropertyChanged();
			}
		}

		double _innerMax = 0;
		public double InnerMax
		{
			get { return _innerMax; }
			set
			{
				_innerMax = value;
				OnPropertyChanged();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		internal void OnPropertyChanged([CallerMemberName]string prop = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(prop));
			}
		}

	}
}
