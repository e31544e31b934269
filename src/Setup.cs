/*
 * Registers the mechanism joint-jog and linear-jog tool commands with a tool host and decides when
 * toolbar commands are enabled. RegisterToolsFree registers each command ID with
 * ToolControlManager. RegisterToolControl records each button and its control type in a static
 * hashtable and hooks ExecuteCmdHandler, which looks that pairing up again to show the tool. The
 * UpdateCommandUI handlers inspect the active project and the current selection; most return early
 * without touching e.Enabled and set it to true only once every check passes.
 * FindDescendantMechanism and IsFrameOwnedByTool walk parent links to relate a selected object to
 * a mechanism.
 */
using System;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.Math;
using System.Collections;
using System.Runtime.CompilerServices;
using Microsoft.Licensing;

namespace ValleTia.ObjectToolControls
{
	public partial class Setup
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterTools(RobotStudio.API.Internal.Forms.ToolHostControl host)
		{
			object[] args = new object[]{host};
			SLMRuntime.ExecuteMethod(null, "FEAF192455F7409DABE796924C786C0A", "", args, null, null);
		}

		private static void cmdConveyorJog_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			// Enabled exactly when the one selected object is a conveyor; any other or multiple
			// selection disables it.
			if (Selection.SelectedObjects.SingleSelectedObject is Conveyor)
				e.Enabled = true;
			else
				e.Enabled = false;
			
		}

		
		/// <summary>
		/// Keyed by CommandBarButton and valued by the control Type; being static, the pairings are
		/// shared by every registration and live for the process.
		/// </summary>
		private static Hashtable m_hashCommandToControlType = new Hashtable();
		
		public static void RegisterToolsFree(RobotStudio.API.Internal.Forms.ToolHostControl host)
		{
			// The IDs are registered before CommandBarButton.FromID looks them up below.
			ToolControlManager.RegisterToolCommand("ToolMechanismJointJog", host);
			ToolControlManager.RegisterToolCommand("ToolMechanismLinearJog", host);

			CommandBarButton cmd;
			cmd = CommandBarButton.FromID("ToolMechanismJointJog");
			RegisterToolControl(cmd, typeof(MechanismJointJogTool));
			cmd.UpdateCommandUI+=new UpdateCommandUIEventHandler(cmdMechanismJointJog_UpdateCommandUI);

			cmd = CommandBarButton.FromID("ToolMechanismLinearJog");
			RegisterToolControl(cmd, typeof(MechanismLinearJogTool));
			cmd.UpdateCommandUI+=new UpdateCommandUIEventHandler(cmdMechanismLinearJog_UpdateCommandUI);
		}

		private static void RegisterToolControl(CommandBarButton cmd, Type ctlType)
		{
			// The key check stops a second registration of the same button from throwing in
			// Hashtable.Add and from hooking ExecuteCmdHandler twice, which would run it twice per
			// click.
			if (!m_hashCommandToControlType.ContainsKey(cmd))
			{
				m_hashCommandToControlType.Add(cmd, ctlType);
				cmd.ExecuteCommand+=new ExecuteCommandEventHandler(ExecuteCmdHandler);
			}		
		}
		private static void ExecuteCmdHandler(object sender, ExecuteCommandEventArgs e)
		{
			// sender is the button itself, so it yields the ID and also serves as the hashtable
			// key; for a button never passed to RegisterToolControl the looked-up Type is null.
			string idRegister = (sender as CommandBarButton).Id;
			ToolControlManager.ShowTool(m_hashCommandToControlType[sender] as Type, idRegister);
		}

		private static void cmdCollisionSet_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			// Without an active project the handler returns before reading the selection.
			if (Project.ActiveProject==null)
				return;

			e.Enabled = Selection.SelectedObjects.SingleSelectedObject is CollisionSet;
		}

		/// <summary>
		/// Climbs the Parent chain until it meets a Mechanism or an RsTask, returning the task's
		/// own Mechanism in the latter case. A non-ProjectObject, including null at the top of the
		/// chain, yields null.
		/// </summary>
		internal static Mechanism FindDescendantMechanism(object o)
		{
			ProjectObject po = o as ProjectObject;
			if (po == null)
				return null;

			if (po is Mechanism)
				return po as Mechanism;

			if (po is RsTask)
				return ((RsTask)po).Mechanism;

			return FindDescendantMechanism(po.Parent);
		}

		private static void cmdMechanismJointJog_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			if (Project.ActiveProject==null)
				return;

			Mechanism m = FindDescendantMechanism(Selection.SelectedObjects.SingleSelectedObject);
			if (m != null)
			{
				// A null joint list leaves e.Enabled unchanged.
				if (m.GetActiveJoints()!=null)
					e.Enabled=true;
			}	
		}

		private static void cmdMechanismLinearJog_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			if (Project.ActiveProject==null)
				return;

			Mechanism m = FindDescendantMechanism(Selection.SelectedObjects.SingleSelectedObject);
			// Linear jog needs a robot mechanism that belongs to a task.
			if (m == null || m.MechanismType != MechanismType.Robot || m.Task==null)
				return;

			// The controller is taken as the task's direct parent and must be in the Auto system
			// state.
			RsIrc5Controller controller = (m.Task as ProjectObject).Parent as RsIrc5Controller;
			if (controller == null || controller.SystemState != SystemState.Auto)
				return;

			e.Enabled = true;
		}

		private static void cmdCreateFrameOnePoint_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			e.Enabled = Project.ActiveProject is Station;
		}

		private static void cmdCreateFrameThreePoint_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			e.Enabled = Project.ActiveProject is Station;
		}

		private static void cmdFrameNormalToSurface_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			if (Project.ActiveProject == null)
				return;

			// The first selected object that is not an untooled frame disables the command and
			// stops; with an empty selection the loop never runs and e.Enabled is left as it was.
			foreach (object o in Selection.SelectedObjects)
			{
				if (o is Frame && !IsFrameOwnedByTool(o as Frame))
				{
					e.Enabled = true;
				}
				else
				{
					e.Enabled = false;
					return;
				}
			}
		}

		/// <summary>
		/// Checks every ancestor, not only the direct parent, so a frame nested anywhere under a
		/// TCPMover mechanism counts as tool-owned.
		/// </summary>
		private static bool IsFrameOwnedByTool(Frame frame)
		{
			ProjectObject po = frame.Parent;
			while (po != null)
			{
				if (po is Mechanism && ((Mechanism)po).MechanismType == MechanismType.TCPMover)
				{
					return true;
				}

				po = po.Parent;
			}

			return false;
		}

		private static void cmdPlaceObjectThreePoint_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			// All four place-object commands share one enabling rule.
			cmdPlaceObjects_Handler(e);
		}

		private static void cmdPlaceObjectTwoPoint_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			cmdPlaceObjects_Handler(e);
		}

		private static void cmdPlaceObjectOnePoint_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			cmdPlaceObjects_Handler(e);
		}

		private static void cmdPlaceObjectTwoFrames_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			cmdPlaceObjects_Handler(e);
		}

		

		/// <summary>
		/// Enabled when at least one object is selected and every selected object has a transform
		/// and is not a frame owned by a tool.
		/// </summary>
		private static void cmdPlaceObjects_Handler(UpdateCommandUIEventArgs e)
		{
			if (Project.ActiveProject == null)
				return;

			object[] objs = Selection.SelectedObjects.ToArray();
			if (objs.Length == 0)
				return;

			foreach (object o in objs)
			{
				// Example: two objects with transforms plus one tool-owned frame return here on
				// the frame, so the command is not enabled.
				if (!(o is IHasTransform) || (o is Frame && IsFrameOwnedByTool(o as Frame)))
					return;
			}

			e.Enabled = true;
		}

		private static void cmdAlignTargetsByFrame_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			if (Project.ActiveProject == null)
				return;

			object[] objs = Selection.SelectedObjects.ToArray();

			if (objs.Length == 0)
				return;

			// Unlike the place-object rule, only frames qualify, and none may be owned by a tool.
			foreach (object o in objs)
			{
				if (o is Frame)
				{
					if (IsFrameOwnedByTool(o as Frame))
					{
						return;
					}
				}
				else
				{
					return;
				}
			}

			e.Enabled = true;
		}

		private static void cmdModifyConveyor_UpdateUI(object sender, UpdateCommandUIEventArgs e)
		{
			Conveyor conv = Selection.SelectedObjects.SingleSelectedObject as Conveyor;
			if (conv==null)
				return;

			// A conveyor that has a Library is not enabled; only one whose Library is null
			// qualifies.
			if (conv.Library!=null)
				return;

			e.Enabled = true;
		}




	}

}
