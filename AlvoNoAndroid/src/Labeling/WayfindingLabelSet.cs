/*
 * Label set for wayfinding, adding no behaviour of its own. It names the variables used for paths,
 * elbows, points, arrowheads, egress routes, the you-are-here location and begin and end rings,
 * and passes all construction to BaseLabelSet.
 */
using Common.Component.Labeling;
using Common.DataManagement;

namespace AlvoNo.Labeling
{
	public class WayfindingLabelSet : BaseLabelSet
	{
		#region -  Constants  -

		/// <summary>
		/// Variable names as they appear to scripts; ScaleSystemVariablePrefix begins a name
		/// instead of being a full one.
		/// </summary>
		public const string PathColorVariable = "PathColor";
		public const string PathElbowColorVariable = "PathElbowColor";
		public const string PathPointColorVariable = "PathPointColor";
		public const string PathArrowheadColorVariable = "PathArrowheadColor";
		public const string PathVariable = "Path";
		public const string PathElbowVariable = "PathElbow";
		public const string PathPointVariable = "PathPoint";
		public const string PathArrowheadVariable = "PathArrowhead";
		public const string EgressColorVariable = "EgressColor";
		public const string EgressArrowheadColorVariable = "EgressArrowheadColor";
		public const string EgressVariable = "Egress";
		public const string EgressArrowheadVariable = "EgressArrowhead";
		public const string YouAreHereLocationVariable = "YouAreHereLocation";
		public const string BeginRingColorVariable = "BeginRingColor";
		public const string EndRingColorVariable = "EndRingColor";
		public const string ScaleSystemVariablePrefix = "ScaleSystem";

		#endregion

		#region -  Constructors  -

		/// <summary>
		/// Passes the label name, change callback and shared event helper straight through.
		/// </summary>
		public WayfindingLabelSet(string labelName, OnLabelValueChangedDelegate callbackOnChanged, EventCollectionHelper externalHelper) : base(labelName, callbackOnChanged, externalHelper)
		{
		}
		#endregion
	}
}
