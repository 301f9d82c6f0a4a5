/*
 * Resolves a floor's coordinate system from a labeled variable and keeps it up to date. The
 * constructor builds the variable name from the floor's wayfinding label and floor index. It also
 * routes the label set's change callback to ResolveLabeledVariable. ResolveVariables runs the
 * first resolution and registers the variable's event for watching. Each later change re-resolves
 * the value and pushes the new definition, or null, into the floor component.
 */
using System;

using RENRORIX.Contracts;
using RENRORIX.Engine;

using Common.Engine;
using Common.DataManagement;

using ZalvaTro.Wayfinding;

using AlvoNo.Labeling;

using Signage.Wayfinding;
using Common.Component.Labeling;

namespace AlvoNo.Wayfinding
{
	public class FloorVariableResolver : VariableResolver<FloorComponent>
	{
		#region Private Fields

		/// <summary>
		/// Created only when the floor has a non-blank wayfinding label; Dispose sets it back to
		/// null.
		/// </summary>
		private WayfindingLabelSet _WayfindingLabelSet;

		/// <summary>
		/// Last parsed definition, or null when the variable was missing, empty or failed to parse;
		/// the floor component is refreshed with this value.
		/// </summary>
		private CoordinateSystemDefinition _VariableCoordinateSystemDefinition;

		private readonly string _LabeledCoordinateSystemVariable;

		#endregion // Private Fields


		#region Constructor

		public FloorVariableResolver(FloorComponent visitor,
									 IVariableContainer variableContainer,
									 EventCollectionHelper eventCollectionHelper
									 )
			: base(visitor, variableContainer, eventCollectionHelper)
		{
			if (!String.IsNullOrWhiteSpace(visitor.FloorData.WayfindingLabel))
			{
				// We have a label to search for, create the label set
				_WayfindingLabelSet = new WayfindingLabelSet(visitor.FloorData.WayfindingLabel,
															 new BaseLabelSet.OnLabelValueChangedDelegate(
																 (labeledVarName) => this.ResolveLabeledVariable(labeledVarName)
																),
															 eventCollectionHelper
															 );

				// Format the variables for lookup
				_LabeledCoordinateSystemVariable = _WayfindingLabelSet.GetNameWithLabelPrefix("ScaleSystem") + visitor.FloorIndex;
			}
		}

		#endregion // Constructor


		#region Public Methods

		public override void ResolveVariables()
		{
			// Resolve each labeled variable on this floor
			ResolveLabeledVariable(_LabeledCoordinateSystemVariable, true);
		}

		public override void Dispose()
		{
			_WayfindingLabelSet?.Dispose();
			_WayfindingLabelSet = null;

			base.Dispose();
		}

		#endregion // Public Methods

		#region Protected Methods

		/// <summary>
		/// ResolveVariables passes addWatcher as true; the label set's callback uses the default
		/// false, so a change re-resolves without registering the event again.
		/// </summary>
		protected virtual void ResolveLabeledVariable(string labeledVarName, bool addWatcher = false)
		{
			if (String.IsNullOrWhiteSpace(labeledVarName)) { return; }

			// A variable attached to an event, or null
			IMCPSystemEvent varEvent = null;

			// All the variables resolved
			if (labeledVarName.Equals(_LabeledCoordinateSystemVariable, StringComparison.CurrentCultureIgnoreCase))
			{
				varEvent = this.ResolveCoordinateSystemVariable(labeledVarName);
				// Runs even when resolution failed, so the floor is refreshed with null and drops
				// its old coordinate system.
				base.Visitor.RefreshCoordinateSystem(_VariableCoordinateSystemDefinition);
			}

			// No watcher is added when the container gave no event for the name.
			if (addWatcher && varEvent != null)
			{
				RENRORIXSystemEventCollection collection = new RENRORIXSystemEventCollection();
				collection.Add(varEvent);

				// So we can respond to changes to wayfinding labels
				_WayfindingLabelSet.ListenForCollectionChanges(labeledVarName,
															   collection);
			}
		}

		protected bool TryResolveCoordinateSystemVariable(string                varName, out 
														  CoordinateSystemDefinition varValue,
														  out IMCPSystemEvent         varEvent)
		{
			bool isResolved = false;

			varValue = null;
			varEvent = null;

			if (String.IsNullOrWhiteSpace(varName))
			{
				return false;
			}

			string varAsString;
			// TryGet can fill varEvent even when the value is empty or unparsable; the event is
			// still returned, so a bad value is watched and re-read when it changes.
			if (base.VariableContainer.TryGet(varName, out varAsString, out varEvent))
			{
				if (!String.IsNullOrEmpty(varAsString))
				{
					// Any exception from parsing or building the definition makes the result
					// unresolved instead of propagating.
					try
					{
						var expression = new CoordinateSystemExpression(varAsString);
						varValue = expression.CreateDefinition();
						isResolved = true;
					}
					catch
					{
						isResolved = false;
						varValue = null;
					}
				}
			}

			return isResolved;
		}

		private IMCPSystemEvent ResolveCoordinateSystemVariable(string varName)
		{
			IMCPSystemEvent varEvent;
			CoordinateSystemDefinition varResolved;

			// Attempt resolution
			if (TryResolveCoordinateSystemVariable(varName, out varResolved, out varEvent))
			{
				_VariableCoordinateSystemDefinition = varResolved; // Update local
			}
			else
			{
				_VariableCoordinateSystemDefinition = null; // Unload local
			}

			return varEvent;
		}

		#endregion // Protected Methods
	}
}
