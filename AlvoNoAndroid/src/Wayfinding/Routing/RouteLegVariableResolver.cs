/*
 * Applies appearance overrides from labeled variables to a route leg component, and applies them
 * again when a watched value changes. When the leg label is not blank, the constructor builds
 * prefixed variable names and maps each one to a resolver. ResolveVariables runs each resolver
 * once and watches every variable whose lookup returned an event; a later change calls
 * ResolveLabeledVariable for that one name. Color resolvers cache the colors they find in
 * _ColorVariables, and the appearance resolvers lay those colors over parsed or default
 * appearances. Arrowheads follow the path or egress color unless their own color or appearance
 * comes from a variable.
 */
using System;
using System.Collections.Generic;
using Common.DataManagement;
using Common.Component.Labeling;
using Common.Engine;
using AlvoNo.Labeling;
using RENRORIX.Contracts;

namespace AlvoNo.Wayfinding.Routing
{
    public class RouteLegVariableResolver : VariableResolver<RouteLegComponent>
    {
        /// <summary>
        /// Created only when the leg has a non-blank label; otherwise it stays null. Dispose
        /// releases it.
        /// </summary>
        private WayfindingLabelSet _WayfindingLabelSet;

        /// <summary>
        /// Prefixed names of the six color variables. They stay null when the leg has no label. The
        /// appearance resolvers use them as keys into _ColorVariables.
        /// </summary>
        private readonly string _LabeledPathColorVariable;
        private readonly string _LabeledPathElbowColorVariable;
        private readonly string _LabledPathPointColorVariable;
        private readonly string _LabeledPathArrowheadColorVariable;
        private readonly string _LabeledEgressColorVariable;
        private readonly string _LabeledEgressArrowheadColorVariable;

        /// <summary>
        /// Maps each prefixed variable name to the method that applies it. It is empty when the leg
        /// has no label, and then ResolveVariables does nothing.
        /// </summary>
        private readonly Dictionary<string, Func<string, IMCPSystemEvent>> _LabeledVariableResolvers = new Dictionary<string, Func<string, IMCPSystemEvent>>();
        /// <summary>
        /// Holds a color only while its variable currently resolves. The color resolvers add and
        /// remove entries, the appearance resolvers read them, and CanOverrideArrowheadColor checks
        /// whether a key is present.
        /// </summary>
        private readonly Dictionary<string, System.Drawing.Color> _ColorVariables = new Dictionary<string, System.Drawing.Color>();
        /// <summary>
        /// Set by the arrowhead appearance resolver when the arrowhead appearance came from a
        /// variable. While set, the path color does not replace the arrowhead color.
        /// </summary>
        private bool _IsPathArrowheadFromVariable;
        private bool _IsEgressArrowheadFromVariable;

        public RouteLegVariableResolver(RouteLegComponent visitor, IVariableContainer variableContainer, EventCollectionHelper eventCollectionHelper) : base(visitor, variableContainer, eventCollectionHelper)
        {
            // A blank label skips all setup, so this resolver then neither reads variables nor
            // watches for changes.
            if (!string.IsNullOrWhiteSpace(visitor.RouteLegData.WayfindingLabel))
            {
                // The change callback applies only the variable whose value changed, and it adds
                // no new watcher.
                _WayfindingLabelSet = new WayfindingLabelSet(visitor.RouteLegData.WayfindingLabel, (BaseLabelSet.OnLabelValueChangedDelegate)((labeledVarName) => { ResolveLabeledVariable(labeledVarName); }), eventCollectionHelper);
                
                _LabeledPathColorVariable = _WayfindingLabelSet.GetNameWithLabelPrefix("PathColor");
                _LabeledPathElbowColorVariable = _WayfindingLabelSet.GetNameWithLabelPrefix("PathElbowColor");
                _LabledPathPointColorVariable = _WayfindingLabelSet.GetNameWithLabelPrefix("PathPointColor");
                _LabeledPathArrowheadColorVariable = _WayfindingLabelSet.GetNameWithLabelPrefix("PathArrowheadColor");
                _LabeledEgressColorVariable = _WayfindingLabelSet.GetNameWithLabelPrefix("EgressColor");
                _LabeledEgressArrowheadColorVariable = _WayfindingLabelSet.GetNameWithLabelPrefix("EgressArrowheadColor");
                
                // Must run after the name assignments above, because registration uses those names
                // as keys. Dictionary.Add throws if two prefixed names come out equal.
                RegisterLabeledVariableResolvers();
            }
        }

        public override void ResolveVariables()
        {
            // Runs every registered resolver and asks it to add a watcher. On this first pass,
            // color resolvers can run before the component's appearances exist. In that case they
            // only fill _ColorVariables, and the appearance resolvers apply the cached color when
            // they create the appearances.
            foreach (var labeledVarName in _LabeledVariableResolvers.Keys)
            {
                ResolveLabeledVariable(labeledVarName, true);
            }
        }

        public override void Dispose()
        {
            // Setting the field to null lets a repeated Dispose skip the label set through the
            // null-conditional call.
            _WayfindingLabelSet?.Dispose();
            _WayfindingLabelSet = null;

            base.Dispose();
        }

        protected virtual void ResolveLabeledVariable(string labeledVarName, bool addWatcher = false)
        {
            // Blank names and names with no registered resolver both end with no event, so nothing
            // gets watched.
            if (string.IsNullOrWhiteSpace(labeledVarName))
            {
                return;
            }

            IMCPSystemEvent labeledVarEvent = null;

            Func<string, IMCPSystemEvent> labeledVarResolver;
            if (_LabeledVariableResolvers.TryGetValue(labeledVarName, out labeledVarResolver))
            {
                labeledVarEvent = labeledVarResolver(labeledVarName);
            }

            // Only the ResolveVariables pass adds watchers; change callbacks pass false. So each
            // variable gets one listener per ResolveVariables call. The event is wrapped in a
            // one-item collection because ListenForCollectionChanges takes a collection.
            if (addWatcher && (labeledVarEvent != null))
            {
                var labeledVarEventCollection = new RENRORIXSystemEventCollection();
                labeledVarEventCollection.Add(labeledVarEvent);

                _WayfindingLabelSet.ListenForCollectionChanges(labeledVarName, labeledVarEventCollection);
            }
        }

        /// <summary>
        /// Looks the name up in the variable container and parses its JSON text into a path
        /// appearance. If the value exists but fails to parse, the method returns false but
        /// varEvent still holds the event from TryGet. The caller then still watches it, so a later
        /// valid value gets applied.
        /// </summary>
        protected bool TryResolvePathAppearanceVariable(string varName, out RoutePathAppearance varValue, out IMCPSystemEvent varEvent)
        {
            varValue = null;
            varEvent = null;

            if (string.IsNullOrWhiteSpace(varName))
            {
                return false;
            }

            string varStrValue;
            if (!VariableContainer.TryGet(varName, out varStrValue, out varEvent))
            {
                // Variable isn't defined in the container yet
                return false;
            }

            // The same TryParseJson call is used for all three appearance types; the out
            // parameter's type selects the result.
            if (!RouteComponentAppearance.TryParseJson(varStrValue, out varValue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same steps as TryResolvePathAppearanceVariable, but it parses into a point appearance,
        /// used for both elbows and points.
        /// </summary>
        protected bool TryResolvePathPointAppearanceVariable(string varName, out RoutePathPointAppearance varValue, out IMCPSystemEvent varEvent)
        {
            varValue = null;
            varEvent = null;

            if (string.IsNullOrWhiteSpace(varName))
            {
                return false;
            }

            string varStrValue;
            if (!VariableContainer.TryGet(varName, out varStrValue, out varEvent))
            {
                // Variable isn't defined in the container yet
                return false;
            }

            if (!RouteComponentAppearance.TryParseJson(varStrValue, out varValue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same steps again for arrowhead appearances. Success here is what marks an arrowhead as
        /// coming from a variable.
        /// </summary>
        protected bool TryResolveArrowheadAppearanceVariable(string varName, out RouteArrowheadAppearance varValue, out IMCPSystemEvent varEvent)
        {
            varValue = null;
            varEvent = null;

            if (string.IsNullOrWhiteSpace(varName))
            {
                return false;
            }

            string varStrValue;
            if (!VariableContainer.TryGet(varName, out varStrValue, out varEvent))
            {
                // Variable isn't defined in the container yet
                return false;
            }

            if (!RouteComponentAppearance.TryParseJson(varStrValue, out varValue))
            {
                return false;
            }

            return true;
        }

        #region Variable Resolution

        /// <summary>
        /// Adds twelve entries: color and appearance variables for path, elbow, point and path
        /// arrowhead, then for egress and egress arrowhead. Each color key is added before the
        /// appearance key that reads its cached color.
        /// </summary>
        private void RegisterLabeledVariableResolvers()
        {
            // We have to explicitly track the color variables separately, because we need to know whether the variable
            // has an actual value.
            _LabeledVariableResolvers.Add(_LabeledPathColorVariable, ResolvePathColorVariable);
            _LabeledVariableResolvers.Add(_LabeledPathElbowColorVariable, ResolvePathElbowColorVariable);
            _LabeledVariableResolvers.Add(_LabledPathPointColorVariable, ResolvePathPointColorVariable);
            _LabeledVariableResolvers.Add(_LabeledPathArrowheadColorVariable, ResolvePathArrowheadColorVariable);
            _LabeledVariableResolvers.Add(_WayfindingLabelSet.GetNameWithLabelPrefix("Path"), ResolvePathVariable);
            _LabeledVariableResolvers.Add(_WayfindingLabelSet.GetNameWithLabelPrefix("PathElbow"), ResolvePathElbowVariable);
            _LabeledVariableResolvers.Add(_WayfindingLabelSet.GetNameWithLabelPrefix("PathPoint"), ResolvePathPointVariable);
            _LabeledVariableResolvers.Add(_WayfindingLabelSet.GetNameWithLabelPrefix("PathArrowhead"), ResolvePathArrowheadVariable);

            _LabeledVariableResolvers.Add(_LabeledEgressColorVariable, ResolveEgressColorVariable);
            _LabeledVariableResolvers.Add(_LabeledEgressArrowheadColorVariable, ResolveEgressArrowheadColorVariable);
            _LabeledVariableResolvers.Add(_WayfindingLabelSet.GetNameWithLabelPrefix("Egress"), ResolveEgressVariable);
            _LabeledVariableResolvers.Add(_WayfindingLabelSet.GetNameWithLabelPrefix("EgressArrowhead"), ResolveEgressArrowheadVariable);
        }

        /// <summary>
        /// A color that is found is cached and used. Otherwise the cache entry is dropped and the
        /// default path color from RouteLegData is used. The color goes into the current path
        /// appearance. It also goes into the arrowhead, as long as no arrowhead color or arrowhead
        /// appearance variable is in effect.
        /// </summary>
        private IMCPSystemEvent ResolvePathColorVariable(string varName)
        {
            IMCPSystemEvent varEvent;

            System.Drawing.Color varValue;
            if (TryResolveColorVariable(varName, out varValue, out varEvent))
            {
                _ColorVariables[varName] = varValue;
            }
            else
            {
                _ColorVariables.Remove(varName);
                varValue = Visitor.RouteLegData.RoutePathAppearance.PathAppearance.Color;
            }

            // This is null until the path appearance resolver has run; that resolver applies the
            // cached color instead.
            if (Visitor.PathAppearance != null)
            {
                Visitor.PathAppearance.Color = varValue;
            }
            if (Visitor.PathArrowheadAppearance != null && CanOverrideArrowheadColor())
            {
                Visitor.PathArrowheadAppearance.Color = varValue;
            }
            return varEvent;
        }

        /// <summary>
        /// Works like the path color resolver, but the default comes from the elbow appearance,
        /// which may be absent. Nothing is written when the component has no elbow appearance.
        /// </summary>
        private IMCPSystemEvent ResolvePathElbowColorVariable(string varName)
        {
            IMCPSystemEvent varEvent;

            System.Drawing.Color varValue;
            if (TryResolveColorVariable(varName, out varValue, out varEvent))
            {
                _ColorVariables[varName] = varValue;
            }
            else
            {
                _ColorVariables.Remove(varName);
                if (Visitor.RouteLegData.RoutePathAppearance.ElbowAppearance != null)
                {
                    varValue = Visitor.RouteLegData.RoutePathAppearance.ElbowAppearance.Color;
                }
            }

            if (Visitor.PathElbowAppearance != null)
            {
                Visitor.PathElbowAppearance.Color = varValue;
            }

            return varEvent;
        }

        /// <summary>
        /// Same pattern for path points, falling back to the default point color when a default
        /// point appearance exists.
        /// </summary>
        private IMCPSystemEvent ResolvePathPointColorVariable(string varName)
        {
            IMCPSystemEvent varEvent;

            System.Drawing.Color varValue;
            if (TryResolveColorVariable(varName, out varValue, out varEvent))
            {
                _ColorVariables[varName] = varValue;
            }
            else
            {
                _ColorVariables.Remove(varName);
                if (Visitor.RouteLegData.RoutePathAppearance.PointAppearance != null)
                {
                    varValue = Visitor.RouteLegData.RoutePathAppearance.PointAppearance.Color;
                }
            }
            if (Visitor.PathPointAppearance != null)
            {
                Visitor.PathPointAppearance.Color = varValue;
            }

            return varEvent;
        }

        /// <summary>
        /// The arrowhead first gets its own color or the default one. It then takes the path color
        /// if that color came from no variable and the arrowhead appearance did not come from a
        /// variable either. Example: with no arrowhead variables at all, a red path gives a red
        /// arrowhead, whatever the default arrowhead color is.
        /// </summary>
        private IMCPSystemEvent ResolvePathArrowheadColorVariable(string varName)
        {
            IMCPSystemEvent varEvent;

            System.Drawing.Color varValue;
            if (TryResolveColorVariable(varName, out varValue, out varEvent))
            {
                _ColorVariables[varName] = varValue;
            }
            else
            {
                _ColorVariables.Remove(varName);
                varValue = Visitor.RouteLegData.RoutePathAppearance.ArrowheadAppearance.Color;
            }

            if (Visitor.PathArrowheadAppearance != null)
            {
                Visitor.PathArrowheadAppearance.Color = varValue;
            }
            if (Visitor.PathArrowheadAppearance != null && Visitor.PathAppearance != null && CanOverrideArrowheadColor())
            {
                Visitor.PathArrowheadAppearance.Color = Visitor.PathAppearance.Color;
            }
            return varEvent;
        }

        /// <summary>
        /// Builds a fresh path appearance from the JSON variable, or from a clone of the default,
        /// then lays any cached path color over it. Example: with blue cached and a JSON appearance
        /// that says green, the path is drawn blue with the JSON style and thickness.
        /// </summary>
        private IMCPSystemEvent ResolvePathVariable(string varName)
        {
            System.Drawing.Color varValue;

            // Get the overriding color value, if any, before we get the default.
            if (!_ColorVariables.TryGetValue(_LabeledPathColorVariable, out varValue))
            {
                // Color.Empty means "no override" in the check below.
                varValue = System.Drawing.Color.Empty;
            }

            // If the variable container doesn't contain a valid value for this variable, we'll just use the default.
            IMCPSystemEvent varEvent;
            RoutePathAppearance pathAppearance;
            if (!TryResolvePathAppearanceVariable(varName, out pathAppearance, out varEvent))
            {
                // A clone is used so that changing its color does not alter the shared default
                // held by RouteLegData.
                pathAppearance = (RoutePathAppearance)Visitor.RouteLegData.RoutePathAppearance.PathAppearance.Clone();
            }

            if (varValue != System.Drawing.Color.Empty)
            {
                pathAppearance.Color = varValue;
            }
            Visitor.PathAppearance = pathAppearance;

            if (Visitor.PathArrowheadAppearance != null && CanOverrideArrowheadColor())
            {
                // Keeps the arrowhead in step with the path color that was just set.
                Visitor.PathArrowheadAppearance.Color = pathAppearance.Color;
            }

            return varEvent;
        }

        /// <summary>
        /// Same as ResolvePathVariable for elbows, except the default may be missing. In that case
        /// the component's elbow appearance becomes null and no color is applied.
        /// </summary>
        private IMCPSystemEvent ResolvePathElbowVariable(string varName)
        {
            System.Drawing.Color varValue;
            if (!_ColorVariables.TryGetValue(_LabeledPathElbowColorVariable, out varValue))
            {
                varValue = System.Drawing.Color.Empty;
            }

            IMCPSystemEvent varEvent;
            RoutePathPointAppearance pathElbowAppearance;
            if (!TryResolvePathPointAppearanceVariable(varName, out pathElbowAppearance, out varEvent))
            {
                pathElbowAppearance = (RoutePathPointAppearance)Visitor.RouteLegData.RoutePathAppearance.ElbowAppearance?.Clone();
            }

            if ((varValue != System.Drawing.Color.Empty) && (pathElbowAppearance != null))
            {
                pathElbowAppearance.Color = varValue;
            }
            Visitor.PathElbowAppearance = pathElbowAppearance;

            return varEvent;
        }

        /// <summary>
        /// Same for path points; a missing default leaves the point appearance null.
        /// </summary>
        private IMCPSystemEvent ResolvePathPointVariable(string varName)
        {
            System.Drawing.Color varValue;
            if (!_ColorVariables.TryGetValue(_LabledPathPointColorVariable, out varValue))
            {
                varValue = System.Drawing.Color.Empty;
            }

            IMCPSystemEvent varEvent;
            RoutePathPointAppearance pathPointAppearance;
            if (!TryResolvePathPointAppearanceVariable(varName, out pathPointAppearance, out varEvent))
            {
                pathPointAppearance = (RoutePathPointAppearance)Visitor.RouteLegData.RoutePathAppearance.PointAppearance?.Clone();
            }

            if ((varValue != System.Drawing.Color.Empty) && (pathPointAppearance != null))
            {
                pathPointAppearance.Color = varValue;
            }
            Visitor.PathPointAppearance = pathPointAppearance;

            return varEvent;
        }

        /// <summary>
        /// Takes the arrowhead appearance from its variable or from a clone of the default, and
        /// records which one was used. CanOverrideArrowheadColor reads that flag below.
        /// </summary>
        private IMCPSystemEvent ResolvePathArrowheadVariable(string varName)
        {
            System.Drawing.Color varValue;
            if (!_ColorVariables.TryGetValue(_LabeledPathArrowheadColorVariable, out varValue))
            {
                varValue = System.Drawing.Color.Empty;
            }

            IMCPSystemEvent varEvent;
            RouteArrowheadAppearance pathArrowheadAppearance;
            if (TryResolveArrowheadAppearanceVariable(varName, out pathArrowheadAppearance, out varEvent))
            {
                _IsPathArrowheadFromVariable = true;
            }
            else
            {
                pathArrowheadAppearance = (RouteArrowheadAppearance)Visitor.RouteLegData.RoutePathAppearance.ArrowheadAppearance.Clone();
                _IsPathArrowheadFromVariable = false;
            }

            // A cached arrowhead color wins over the appearance's own color. When one is cached,
            // CanOverrideArrowheadColor returns false, so the path color is not applied on top of
            // it.
            if (varValue != System.Drawing.Color.Empty)
            {
                pathArrowheadAppearance.Color = varValue;
            }
            if (Visitor.PathAppearance != null && CanOverrideArrowheadColor())
            {
                pathArrowheadAppearance.Color = Visitor.PathAppearance.Color;
            }
            Visitor.PathArrowheadAppearance = pathArrowheadAppearance;

            return varEvent;
        }

        /// <summary>
        /// Egress counterpart of ResolvePathColorVariable. Defaults come from
        /// RouteEgressAppearance, and the arrowhead checks use the egress flags.
        /// </summary>
        private IMCPSystemEvent ResolveEgressColorVariable(string varName)
        {
            IMCPSystemEvent varEvent;

            System.Drawing.Color varValue;
            if (TryResolveColorVariable(varName, out varValue, out varEvent))
            {
                _ColorVariables[varName] = varValue;
            }
            else
            {
                _ColorVariables.Remove(varName);
                varValue = Visitor.RouteLegData.RouteEgressAppearance.PathAppearance.Color;
            }
            if (Visitor.EgressAppearance != null)
            {
                Visitor.EgressAppearance.Color = varValue;
            }
            if (Visitor.EgressArrowheadAppearance != null && CanOverrideArrowheadColor(true))
            {
                Visitor.EgressArrowheadAppearance.Color = varValue;
            }

            return varEvent;
        }

        /// <summary>
        /// Egress counterpart of ResolvePathArrowheadColorVariable. The egress color replaces the
        /// arrowhead color unless an egress arrowhead color or appearance variable is in effect.
        /// </summary>
        private IMCPSystemEvent ResolveEgressArrowheadColorVariable(string varName)
        {
            IMCPSystemEvent varEvent;

            System.Drawing.Color varValue;
            if (TryResolveColorVariable(varName, out varValue, out varEvent))
            {
                _ColorVariables[varName] = varValue;
            }
            else
            {
                _ColorVariables.Remove(varName);
                varValue = Visitor.RouteLegData.RouteEgressAppearance.ArrowheadAppearance.Color;
            }
            if (Visitor.EgressArrowheadAppearance != null)
            {
                Visitor.EgressArrowheadAppearance.Color = varValue;
            }
            if (Visitor.EgressArrowheadAppearance != null && Visitor.EgressAppearance != null && CanOverrideArrowheadColor(true))
            {
                Visitor.EgressArrowheadAppearance.Color = Visitor.EgressAppearance.Color;
            }

            return varEvent;
        }

        /// <summary>
        /// Egress counterpart of ResolvePathVariable. The default is cloned from
        /// RouteEgressAppearance.PathAppearance.
        /// </summary>
        private IMCPSystemEvent ResolveEgressVariable(string varName)
        {
            System.Drawing.Color varValue;

            // Get the overriding color value, if any, before we get the default.
            if (!_ColorVariables.TryGetValue(_LabeledEgressColorVariable, out varValue))
            {
                varValue = System.Drawing.Color.Empty;
            }

            // If the variable container doesn't contain a valid value for this variable, we'll just use the default.
            IMCPSystemEvent varEvent;
            RoutePathAppearance egressAppearance;
            if (!TryResolvePathAppearanceVariable(varName, out egressAppearance, out varEvent))
            {
                egressAppearance = (RoutePathAppearance)Visitor.RouteLegData.RouteEgressAppearance.PathAppearance.Clone();
            }

            if (varValue != System.Drawing.Color.Empty)
            {
                egressAppearance.Color = varValue;
            }
            Visitor.EgressAppearance = egressAppearance;

            if (Visitor.EgressArrowheadAppearance != null && CanOverrideArrowheadColor(true))
            {
                Visitor.EgressArrowheadAppearance.Color = egressAppearance.Color;
            }

            return varEvent;
        }

        /// <summary>
        /// Egress counterpart of ResolvePathArrowheadVariable; it sets
        /// _IsEgressArrowheadFromVariable.
        /// </summary>
        private IMCPSystemEvent ResolveEgressArrowheadVariable(string varName)
        {
            System.Drawing.Color varValue;
            if (!_ColorVariables.TryGetValue(_LabeledEgressArrowheadColorVariable, out varValue))
            {
                varValue = System.Drawing.Color.Empty;
            }

            IMCPSystemEvent varEvent;
            RouteArrowheadAppearance egressArrowheadAppearance;
            if (TryResolveArrowheadAppearanceVariable(varName, out egressArrowheadAppearance, out varEvent))
            {
                _IsEgressArrowheadFromVariable = true;
            }
            else
            {
                egressArrowheadAppearance = (RouteArrowheadAppearance)Visitor.RouteLegData.RouteEgressAppearance.ArrowheadAppearance.Clone();
                _IsEgressArrowheadFromVariable = false;
            }

            if (varValue != System.Drawing.Color.Empty)
            {
                egressArrowheadAppearance.Color = varValue;
            }
            // The egress color is applied only when neither egress arrowhead variable applies, so
            // it never overrides the cached color set just above.
            if (Visitor.EgressAppearance != null && CanOverrideArrowheadColor(true))
            {
                egressArrowheadAppearance.Color = Visitor.EgressAppearance.Color;
            }
            Visitor.EgressArrowheadAppearance = egressArrowheadAppearance;

            return varEvent;
        }

        /// <summary>
        /// Returns true only when the arrowhead has neither a cached color nor an appearance from a
        /// variable. Path and egress are tracked separately.
        /// </summary>
        private bool CanOverrideArrowheadColor(bool isEgress = false)
        {
            if (isEgress)
            {
                // If the color variable exists, it takes precedence.
                // If the color is already set by the appearance variable, it takes precedence.
                return !_ColorVariables.ContainsKey(_LabeledEgressArrowheadColorVariable) && !_IsEgressArrowheadFromVariable;
            }
            else
            {
                return !_ColorVariables.ContainsKey(_LabeledPathArrowheadColorVariable) && !_IsPathArrowheadFromVariable;
            }
        }

        #endregion
    }
}
