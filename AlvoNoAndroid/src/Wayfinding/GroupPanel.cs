/*
 * Extends a panel with a list of member components that it disposes. Members are added and removed
 * explicitly and enumerated through a snapshot. When the panel's component is removed, every
 * member is disposed before the base removal runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RENRORIX;
using RENRORIX.Engine;
using RENRORIX.Contracts;


namespace AlvoNo.Wayfinding
{
	/// <summary>
	/// A PanelScaler that contains a collection of group members.
	/// </summary>
	public class GroupPanel : PanelScaler
	{
		#region Public Properties

		/// <summary>
		/// A read-only IEnumerable of group members.
		/// </summary>
		public IEnumerable<ScreenComponent> GroupMembers { get { return _GroupMembers.ToArray(); } }

		#endregion // Public Properties



		#region Protected Fields

		/// <summary>
		/// Holds each member at most once; GroupMembers copies it to an array, so callers can
		/// enumerate while members are added or removed.
		/// </summary>
		protected readonly List<ScreenComponent> _GroupMembers = new List<ScreenComponent>();

		#endregion // Protected Fields


		#region Constructor

		public GroupPanel(RENRORIXGameEngine engine,
						  IMCPContentMgr contentManager, 
						  PanelScaler parent, 
						  string name, 
						  int startingwidth, 
						  int startingheight)
			: base(engine, contentManager, parent, name, startingwidth, startingheight)
		{
		}

		public GroupPanel(IGameScreen parentScreen,
						  IMCPContentMgr contentManager, 
						  PanelScaler parent, 
						  string name, 
						  int startingwidth, 
						  int startingheight)
			: base(parentScreen, contentManager, parent, name, startingwidth, startingheight)
		{
		}

		#endregion // Constructor


		#region Public Methods

		/// <summary>
		/// Returns false only for a null member; adding one already in the list leaves the list
		/// unchanged and still returns true.
		/// </summary>
		public virtual bool AddGroupMember(ScreenComponent member)
		{
			if (member == null) { return false; }

			if (!_GroupMembers.Contains(member))
			{
				_GroupMembers.Add(member);
			}

			return true;
		}

		public virtual void RemoveGroupMember(ScreenComponent member)
		{
			if(member == null) { return; }

			_GroupMembers.Remove(member);
		}

		#endregion // Public Methods


		#region Overrides

		public override void RemoveComponent()
		{
			// Members are disposed first, while the panel is still in place.
			DisposeGroupMembers();

			base.RemoveComponent();
		}

		#endregion //Overrides
		
		/// <summary>
		/// Does not clear the list itself; a member stays listed unless its own Dispose removes it.
		/// </summary>
		public void DisposeGroupMembers()
		{
			// Loop backwards as they could remove themselves from this collection as we go
			for (int i = _GroupMembers.Count - 1; i >= 0; i--)
			{
				_GroupMembers[i].Dispose();
			}
		}
	}
}
