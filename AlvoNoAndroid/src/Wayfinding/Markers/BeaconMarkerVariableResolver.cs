/*
 * Supplies the beacon's begin and end ring colours. Without a label, the colours come straight
 * from the marker properties. With a label, they are read from label-prefixed variables and fall
 * back to the properties when resolution fails. Change listeners are registered on the first pass,
 * so later changes re-run the resolution through the label set's callback.
 */
using System;
using System.Drawing;
using Common.DataManagement;
using Common.Engine;
using RENRORIX.Contracts;
using AlvoNo.Labeling;

namespace AlvoNo.Wayfinding.Markers
{
    public class BeaconMarkerVariableResolver : VariableResolver<BeaconMarkerComponent>
    {
        private WayfindingLabelSet _WayfindingLabelSet;

        private readonly string _LabeledBeginRingColorVariable;
        private readonly string _LabeledEndRingColorVariable;

        public BeaconMarkerVariableResolver(
            BeaconMarkerComponent visitor,
            IVariableContainer variableContainer,
            EventCollectionHelper eventCollectionHelper) : base(visitor, variableContainer, eventCollectionHelper)
        {
            // Both labeled names stay null when the label is blank, which sends ResolveVariables
            // down the unlabeled path.
            var labelName = visitor.MarkerData.MarkerProperties.Label;
            if (!string.IsNullOrWhiteSpace(labelName))
            {
                _WayfindingLabelSet = new WayfindingLabelSet(labelName,
                   new Common.Component.Labeling.BaseLabelSet.OnLabelValueChangedDelegate(labeledVarName =>
                   {
                       ResolveLabeledVariable(labeledVarName);
                   }), eventCollectionHelper);

                _LabeledBeginRingColorVariable = _WayfindingLabelSet.GetNameWithLabelPrefix("BeginRingColor");
                _LabeledEndRingColorVariable = _WayfindingLabelSet.GetNameWithLabelPrefix("EndRingColor");
            }
        }

        public override void ResolveVariables()
        {
            if (_WayfindingLabelSet == null)
            {
                Visitor.BeginColor = Visitor.MarkerData.MarkerProperties.BeginRingColor;
                Visitor.EndColor = Visitor.MarkerData.MarkerProperties.EndRingColor;

                return;
            }

            // Only this initial pass asks for watchers.
            ResolveLabeledVariable(_LabeledBeginRingColorVariable, true);
            ResolveLabeledVariable(_LabeledEndRingColorVariable, true);
        }

        public override void Dispose()
        {
            _WayfindingLabelSet?.Dispose();
            _WayfindingLabelSet = null;

            base.Dispose();
        }

        protected virtual void ResolveLabeledVariable(string labeledVarName, bool addWatcher = false)
        {
            if (_WayfindingLabelSet == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(labeledVarName))
            {
                return;
            }

            IMCPSystemEvent changedEvent = null;

            // Names match case-insensitively. A name that matches neither variable changes no
            // colour and, having no event, returns below.
            if (labeledVarName.Equals(_LabeledBeginRingColorVariable, StringComparison.OrdinalIgnoreCase))
            {
                Color resolvedColor;
                Visitor.BeginColor = TryResolveColorVariable(labeledVarName, out resolvedColor, out changedEvent)
                    ? resolvedColor
                    : Visitor.MarkerData.MarkerProperties.BeginRingColor;
            }
            else if (labeledVarName.Equals(_LabeledEndRingColorVariable, StringComparison.OrdinalIgnoreCase))
            {
                Color resolvedColor;
                Visitor.EndColor = TryResolveColorVariable(labeledVarName, out resolvedColor, out changedEvent)
                    ? resolvedColor
                    : Visitor.MarkerData.MarkerProperties.EndRingColor;
            }

            // A listener is added only on a watcher pass whose resolution produced a change event.
            if (!addWatcher || changedEvent == null)
            {
                return;
            }

            var events = new RENRORIXSystemEventCollection();
            events.Add(changedEvent);

            _WayfindingLabelSet.ListenForCollectionChanges(labeledVarName, events);
        }
    }
}
