using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;

namespace ZalvaTro.Download
{
	/// <summary>
	/// Contains methods to evaluate LiveData objects and expressions.
	/// </summary>
	/// <remarks>
	/// All methods are static in order to emphasize that objects being evaluated are not modified
	/// as a result of the evaluation.
	/// </remarks>
	public static class LiveDataEvaluator
	{
		//* BooleanResult
		/// <summary>
		/// Returns the result of evaluating the specified <see cref="BooleanValue"/>.
		/// </summary>
		/// <param name="value">
		/// The value to be evaluated.
		/// </param>
		/// <param name="textResolver"></param>
		/// <returns>
		/// <c>true</c> if the result of the evaluation is <c>true</c>. <c>false</c> if the value does not
		/// evaluate to <c>true</c> and on error.
		/// </returns>
		public static Boolean BooleanResult(
			BooleanValue value,
			ITextResolver textResolver
			)
		{
			// Dispatch is by runtime type; any other BooleanValue subtype is logged and treated as
			// false rather than thrown.
			if(value is BinaryOperation)
			{
				return BinaryOperationResult((BinaryOperation)value, textResolver); 
			}
			if(value is EventListFilterRule)
			{
				return EventListFilterRuleResult((EventListFilterRule)value, textResolver);
			}
			Logging.Logger.Error("LiveDataEvaluator: did not understand BooleanValue type " + value.GetType());
			return false;
		}
				
		#region Private Methods
		/// <summary>
		/// Returns the result of evaluating the specified <see cref="BinaryOperation"/>.
		/// </summary>
		/// <param name="bo">
		/// The value to be evaluated.
		/// </param>
		/// <param name="textResolver"></param>
		/// <returns>
		/// <c>true</c> if the result of the evaluation is <c>true</c>. <c>false</c> if the value does not
		/// evaluate to <c>true</c> and on error.
		/// </returns>
		private static Boolean BinaryOperationResult(
			BinaryOperation bo,
			ITextResolver textResolver
			)
		{
			Boolean result;

			//* A BinaryOperation may contain a single value and NOT.
			if(bo.Right == null)
			{
				// With only one side present the operator is ignored and that side's result is
				// used, so a lone operand can still carry NOT.
				result = BooleanResult(bo.Left, textResolver);
			}
			else if(bo.Left == null)
			{
				result = BooleanResult(bo.Right, textResolver);
			}
			else
			{
				//* Short-circuiting is highly desirable.
				result = BooleanResult(bo.Left, textResolver);

				//* Only evaluate the right-side value if necessary.
				if(bo.Operator == BinaryOperator.And)
				{
					// The && operator skips evaluating the right side when the left is already
					// false, so side effects of the right side only happen when needed.
					result = result && BooleanResult(bo.Right, textResolver);
				}
				else if(bo.Operator == BinaryOperator.Or)
				{
					result = result || BooleanResult(bo.Right, textResolver);
				}
				else
				{
					// An unknown operator throws instead of returning false, so the caller sees
					// the failure; inside a filter rule it is caught and logged as false.
					throw new ApplicationException("Unknown BinaryOperator: " + bo.Operator);
				}
			}
			//* Account for NOTs.
			if(bo.Not)
			{
				// NOT applies after the operator, so it negates the whole combined result, not
				// just the left side.
				result = !result;
			}
			//* All done.
			return result;
		}
		/// <summary>
		/// Returns the result of evaluating the specified <see cref="EventListFilterRule"/>.
		/// </summary>
		/// <param name="elfr">
		/// The value to be evaluated.
		/// </param>
		/// <param name="textResolver"></param>
		private static Boolean EventListFilterRuleResult(
			EventListFilterRule elfr, 
			ITextResolver textResolver)
		{
			// Any exception while resolving either side or comparing makes the rule fail (false)
			// instead of stopping the evaluation of the whole list.
			try
			{
				String fieldValue = EventListFilterRuleFieldValue(elfr, textResolver);

				String elfrValue = FilterRuleValue(elfr.Value, textResolver);

				Boolean result = EventListFilterRule.Result(
					fieldValue, 
					elfr.Operator, 
					elfrValue, 
					textResolver.Container.Context);
				return result;
			}
			catch(Exception x)
			{
				Logging.Logger.Error("Exception evaluating expression.", x);
				return false;
			}
		}
		#endregion
		#region Field Retrieval
		/// <summary>
		/// Returns the field value for a FilterRuleFieldValue
		/// </summary>
		/// <param name="elfr">
		/// The <see cref="EventListFilterRule"/>
		/// </param>
		/// <param name="textResolver"></param>
		/// <returns>
		/// <c>string</c> containing the value of the field.
		/// </returns>
		private static String EventListFilterRuleFieldValue(
			EventListFilterRule elfr, 
			ITextResolver textResolver)
		{
			String value;

			IMCPSystemEventCollection evtCollection = null;

			// Markup data takes precedence over builtin data, which takes precedence over the
			// plain field name; only the first non-null source is used.
			if(elfr.MarkupData != null)
			{
				value = FieldDataValue(elfr.MarkupData, textResolver, out evtCollection);
			}
			else if (elfr.BuiltinData != null)
			{
				value = FieldDataValue(elfr.BuiltinData, textResolver, out evtCollection);
			}
			else
			{
				LiveDataContainer container = textResolver.Container;
				value = container.Event.ValueI18n(elfr.FieldName, container.Context);
			}

			return value;
		}
		#endregion

		#region FieldDataEvaluator
		/// <summary>
		/// Returns the value of the specified <see cref="FieldData"/> value.
		/// </summary>
		/// <param name="data">
		/// The <see cref="FieldData"/> whose value is to be returned.
		/// </param>
		/// <param name="textResolver"></param>
		/// <returns>
		/// A <c>string</c> containing the value of
		/// the FieldData expression.
		/// </returns>
		public static String FieldDataValue(
			FieldData data,
			ITextResolver textResolver
			)
		{
			Int32 index = -1;
			IMCPSystemEventCollection evts;
			return FieldDataValue(data, textResolver, ref index, out evts);
		}
		public static String FieldDataValue(FieldData data, 
			ITextResolver textResolver, 
			out IMCPSystemEventCollection evtCollection)
		{
			Int32 index = -1;
			return FieldDataValue(data, textResolver, ref index, out evtCollection);
		}
		public static string FieldDataValue(FieldData data, 
			ITextResolver textResolver, 
			ref Int32 index, 
			out IMCPSystemEventCollection evtCollection)
		{
			//
			// Preprocessing DataConverters
			//
			DateTextConverter dtConverter = null;
			// The check uses the Converters list, but the converter actually applied is
			// data.Converter, so it is null unless that single converter is the DateTextConverter.
			if (data.Converters.OfType<DateTextConverter>().Any())
			{
				dtConverter = data.Converter as DateTextConverter;
			}

			evtCollection = null;

			if(data is FreeFormBuiltinData)
			{
				FreeFormBuiltinData ffbd = (FreeFormBuiltinData) data;
				// Values that are not taken from a record field set index to 0, so callers that
				// step through multi-valued fields see a single value.
				index = 0;
				string result = ffbd.Builtin == null ? String.Empty : FieldDataBuiltinText(ffbd.Builtin, textResolver, out evtCollection);
				
				//
				// Convert result to a DateTime with DateTextConverter Format.
				//
				result = ConvertToDateTime(dtConverter, result);

				return result;
			}
			else if(data is FreeFormFieldData)
			{
				//* Evaluate Event and ParentEvent data.
				FreeFormFieldData ffld = (FreeFormFieldData)data;
				LiveDataContainer container = textResolver.Container;
				String result = null;
				// UseMasterRecord reads from the parent record of a join or master/detail pair
				// instead of the current row.
				Event evt = ffld.UseMasterRecord ? container.ParentEvent : container.Event;
				if(evt == null)
				{
					index = 0;
				}
				else
				{
					result = evt.ValueI18n(ffld.FieldName, container.Context, ref index);
				}

				//
				// Handles returning record specific variables (Current_Page)
				//
				if (result == null && container.Context != null)
				{
					if (container.Context is BasicContextRENRORIX)
					{
						IMCPSystemEvent systemEvent;
						((BasicContextRENRORIX)container.Context).
							TryGetVariableValue(ffld.FieldName, out result, out systemEvent);

						if (systemEvent != null)
						{
							// The system event is handed back so the caller can refresh the text
							// when that variable changes.
							evtCollection = new Common.Engine.RENRORIXSystemEventCollection();
							evtCollection.Add(systemEvent);
						}
					}
					else
					{
						container.Context.TryGetVariableValue(
							ffld.FieldName, out result);
					}
					
				}

				//
				// Convert result to a DateTime with DateTextConverter Format.
				//
				result = ConvertToDateTime(dtConverter, result);

				return result;
			}
			else if(data is FreeFormMarkupData)
			{
				FreeFormMarkupData ffmd = (FreeFormMarkupData)data;

				String result = String.Empty;
				try
				{
					// Markup failures are logged as warnings and yield an empty string, so one bad
					// expression does not blank the whole screen.
					result = textResolver.MarkupParser.Value(
							ffmd.Text,
							textResolver,
							ref index,
							out evtCollection,
							data.Converters);
				}
				catch (Exception x)
				{
					Logging.Logger.Warn("Unable to evaluate dynamic event data: \"" + ffmd.Text + "\".", x);
				}

				return result;
			}
			else if(data is PaginationData)
			{
				PaginationData ffmd = (PaginationData) data;

				//
				// Returns blank string if currently printing
				//
				if (textResolver.Container.IsPrinting)
				{
					index = 0;
					return String.Empty;
				}

				return textResolver.MarkupParser.Value(ffmd.Text, textResolver, ref index, out evtCollection);
			}
			else if(data is FreeFormTextData)
			{
				FreeFormTextData fftd = (FreeFormTextData) data;
				index = 0;
				return fftd.Text;
			}
			else if(data is TabularEventListColumnData)
			{
				TabularEventListColumnData tecd = (TabularEventListColumnData) data;
				LiveDataContainer container = textResolver.Container;
				if(container.Event == null)
				{
					index = 0;
					return String.Empty;
				}
				return container.Event.ValueI18n(tecd.FieldName, container.Context, ref index);
			}
			else if (data is ContentManager.DataModel.Wayfinding.MapMarkerData)
			{
				ContentManager.DataModel.Wayfinding.MapMarkerData mmd = (ContentManager.DataModel.Wayfinding.MapMarkerData)data;
				LiveDataContainer container = textResolver.Container;
				// A static value overrides the record field, so the marker does not need the
				// current event.
				if (mmd.StaticValue == null)
				{
					if(container.Event == null)
					{
						index = 0;
						return String.Empty;
					}
					return container.Event.ValueI18n(mmd.FieldName, container.Context, ref index);
				}
				else
				{
					index = 0;
					return mmd.StaticValue;
				}
			}

			Logging.Logger.Error("LiveDataEvaluator: did not understand FieldData type " + data.GetType());
			index = 0;
			return String.Empty;
		}
		private static String ConvertToDateTime(DateTextConverter dtc, String result)
		{
			// Null, empty or unparseable input is returned unchanged; only text that parses as a
			// date is reformatted, for example with format "HH:mm".
			if (dtc != null && !String.IsNullOrEmpty(result))
			{
				try
				{
					result = Convert.ToDateTime(result).ToString(dtc.Format);
				}
				catch
				{
					Logging.Logger.DebugFormat("unable to convert: {0}, to format: {1}", result, dtc.Format);
				}
			}
			return result;
		}
		/// <summary>
		/// Returns all values of the specified <see cref="FreeFormFieldData"/>.
		/// </summary>
		/// <param name="fffd">
		/// The <see cref="FreeFormFieldData"/> whose values are to be returned.
		/// </param>
		/// <param name="container"></param>
		/// <returns>
		/// A <c>string</c> containing all the values of
		/// the FreeFormFieldData expression.
		/// </returns>
		public static IEnumerable<String> FieldDataAllValues(
			FreeFormFieldData fffd,
			LiveDataContainer container
			)
		{
			// With no record, one empty string is yielded so callers always get at least one
			// value.
			Event evt = fffd.UseMasterRecord ? container.ParentEvent : container.Event;
			if(evt != null)
			{
				return evt.AllValues(fffd.FieldName);
			}
			return Enumerable.Repeat(String.Empty, 1);
		}

		#region Builtin Implementations
		public static String FieldDataBuiltinText(FieldDataBuiltin builtin,
												  ITextResolver textResolver,
												  out IMCPSystemEventCollection evtCollection)
		{
			// A fresh collection is always returned, empty unless some variable reports a change
			// event.
			evtCollection = new Common.Engine.RENRORIXSystemEventCollection();
			if(builtin is DateBuiltin)
			{
				DateBuiltin db = (DateBuiltin)builtin;
				

				LiveDataContainer container = textResolver != null ? textResolver.Container : null;
				if (container != null && container.Context != null)
				{
					IMCPSystemEvent systemEvent;
					String tmp = String.Empty;

					// Subscribing to the time-change variable lets date text refresh when the
					// clock is changed.
					container.Context.TryGetVariableValue("MainAppTimeChangedEvent", out tmp, out systemEvent);

					if (systemEvent != null)
					{
						evtCollection.Add(systemEvent);
					}
				}

				return db.Now(container?.Context).ToString();
			}
			else if(builtin is MachineVariableBuiltin)
			{
				MachineVariableBuiltin mvb = (MachineVariableBuiltin)builtin;

				LiveDataContainer container = textResolver.Container;
				if (container == null || container.Context == null)
				{
					return String.Empty;
				}

				IMCPSystemEvent systemEvent;
				String result;
				container.Context.TryGetVariableValue(mvb.VariableName,
					out result, out systemEvent);

				if (systemEvent != null)
				{
					evtCollection.Add(systemEvent);
				}

				//
				// Result may be null if the context has no such variable. In such a 
				// situation assume that an empty field should be returned.
				//
				if (result == null)
				{
					result = String.Empty;
				}
				return result;
			}
			else if(builtin is RowNumberBuiltin)
			{
				RowNumberBuiltin rnb = (RowNumberBuiltin)builtin;

				String tmp;

				LiveDataContainer container = textResolver.Container;
				if(container != null && container.Event != null && container.EventList != null)
				{
					Int32 rowIndex =
						FieldDataBuiltinCurrentRowIndex(container);
					if (rnb.IsRelativeToCurrentIndex)
					{
						// Relative numbering counts from the container's current index, so the
						// first visible row becomes 1.
						rowIndex = rowIndex - container.CurrentIndex;
					}
					//* We want this to be 1-based, thus we add 1.

					Int32 firstRowNumber = (1 + rowIndex) + rnb.Offset;
					tmp = firstRowNumber.ToString();
				}
				else
				{
					tmp = String.Empty;
				}
				return tmp;
			}
			else if(builtin is EnvironmentVariableBuiltin)
			{
				EnvironmentVariableBuiltin evb = (EnvironmentVariableBuiltin)builtin;
				String result;
				try
				{
					result = Environment.GetEnvironmentVariable(evb.VariableName);
				}
				catch
				{
					result = String.Empty;
				}
				return result;
			}
			else if(builtin is ChannelResourceBuiltin)
			{
				LiveDataContainer container = textResolver.Container;
				if(container == null || container.Context == null)
				{
					return null;
				}
				String result = String.Empty;
				//*! We're obliged to return something.
				if(result == null)
				{
					result = String.Empty;
				}
				return result;
			}
			else if (builtin is PageNumberBuiltin)
			{
				PageNumberBuiltin pnb = (PageNumberBuiltin)builtin;

				String pageNumberText;
				LiveDataContainer container = textResolver.Container;
				if (container != null && container.Event != null && container.EventList != null)
				{
					Int32 pageIndex = (1 + container.PageIndex);
					pageIndex += pnb.Offset;

					// A stored _CurrentPage value replaces the computed page number and its offset
					// completely.
					if (container.Data.ContainsKey("_CurrentPage"))
					{
						pageIndex = (Int32)container.Data["_CurrentPage"];
					}

					pageNumberText = pageIndex.ToString();
				}
				else
				{
					pageNumberText = String.Empty;
				}
				return pageNumberText;
			}
			else if (builtin is TotalPagesBuiltin)
			{
				LiveDataContainer container = textResolver.Container;

				// Without a stored _TotalPages value, or without a container, this prints "0".
				Int32 totalPages = container != null && container.Data.ContainsKey("_TotalPages") ? (Int32)container.Data["_TotalPages"] : 0;

				return totalPages.ToString();
			}
			else if (builtin is TotalRowsBuiltin)
			{
				TotalRowsBuiltin trb = (TotalRowsBuiltin)builtin;

				LiveDataContainer container = textResolver.Container;
				if (container == null)
				{
					return "0";
				}

				return (trb.IsOnlyVisibleRows) ? container.VisibleRowCount.ToString() : container.EventList.Count.ToString();
			}
			else if (builtin is UrlBuiltin)
			{
				UrlBuiltin ub = (UrlBuiltin) builtin;

				//
				// Return the ChannelURL (a NetworkResource)
				//
				return textResolver.ResolveText(ub);

			}

			Logging.Logger.Error("LiveDataEvaluator: did not understand FieldDataBuiltin type " + builtin.GetType());
			return String.Empty;

		}

		/// <summary>
		/// Helper for FieldDataBuiltinText.
		/// </summary>
		static Int32 FieldDataBuiltinCurrentRowIndex(LiveDataContainer container)
		{
			Int32 rowIndex;
			//
			// Finds the current index of the container's event
			//
			if (container != null && container.Event != null && container.EventList != null)
			{
				// Matching is by reference; -1 when the event is not in the list, which gives row
				// number 0 plus the offset.
				rowIndex =
					container.EventList.FindIndex(evt => evt == container.Event);
			}
			else
			{
				rowIndex = -1;
			}
			
			return rowIndex;
		}
		#endregion
		#endregion
		#region RuleValueEvaluator
		/// <summary>
		/// Returns the value of the specified <see cref="FilterRuleValue"/>.
		/// </summary>
		/// <param name="rule">
		/// The <see cref="FilterRuleValue"/> to be evaluated.
		/// </param>
		/// <param name="textResolver"></param>
		/// <returns>
		/// A <c>string</c> containing the value of the
		/// FilterRuleValue expression.
		/// </returns>
		public static String FilterRuleValue(
			FilterRuleValue rule,
			ITextResolver textResolver
			)
		{
			if(rule is FilterRuleLiteralValue)
			{
				return ((FilterRuleLiteralValue)rule).LiteralValue.ToString();
			}
			if(rule is FilterRuleFieldValue)
			{
				FilterRuleFieldValue frfv = (FilterRuleFieldValue)rule;
				LiveDataContainer container = textResolver.Container;
				if(container.Event != null)
				{
					return container.Event.ValueI18n(frfv.FieldName, container.Context);
				}
				return String.Empty;
			}
			if(rule is FilterRuleDateValue)
			{
				FilterRuleDateValue frdv = (FilterRuleDateValue)rule;
				// Date rules keep the time of day; day rules below truncate to the date and use
				// the short date format of the current culture.
				return
					(textResolver.Container.Context.TimeSource.Now + frdv.Offset).
						ToString();
			}
			if(rule is FilterRuleDayValue)
			{
				FilterRuleDayValue frdpv = (FilterRuleDayValue)rule;
				return
					textResolver.Container.Context.TimeSource.Now.AddDays(frdpv.Offset).Date.
						ToShortDateString();
			}
			if(rule is FilterRuleMachineVariableValue)
			{
				FilterRuleMachineVariableValue frmvv = (FilterRuleMachineVariableValue)rule;
				LiveDataContainer container = textResolver.Container;

				String result;
				if(container.Context == null)
				{
					result = String.Empty;
				}
				else
				{
					//* Result may be null if the context has no such variable, this is OK.
					String machineVariableValue;
					container.Context.TryGetVariableValue(frmvv.VariableName, out machineVariableValue);
					if(machineVariableValue == null)
					{
						result = String.Empty;
					}
					else
					{
						result = machineVariableValue;
					}
				}
				return result;
			}
			if(rule is FilterRuleBuiltinValue)
			{
				FilterRuleBuiltinValue frbv = (FilterRuleBuiltinValue)rule;
				IMCPSystemEventCollection evtCollection = null;
				return
					FieldDataBuiltinText(frbv.Builtin, textResolver, out evtCollection);
			}
			Logging.Logger.Error("LiveDataEvaluator: did not understand RuleValue type " + rule.GetType());
			return String.Empty;
		}
		#endregion
		#region Join Combiner
		public static void JoinCombine(Join join,
									   List<Event> left,
									   IEnumerable<Event> right,
                                       IPlayerContext context,
									   ITextResolver textResolver
		)
		{
			if (join is OuterJoin)
			{
				JoinCombineOuter((OuterJoin)join, left, right, context, textResolver);
			}
			else if (join is LookupJoin)
			{
				JoinCombineLookup((LookupJoin)join, left, right, context, textResolver);
			}
			else
			{
				JoinCombineInner(join, left, right, context, textResolver);
			}
		}

		#region Private
		/// <summary>
		/// Helper for JoinCombine.
		/// </summary>
		private static void JoinCombineInner(Join join,
											  List<Event> left,
											  IEnumerable<Event> right,
                                              IPlayerContext context,
											  ITextResolver textResolver
		)
		{
			List<Event> events = new List<Event>();

			LiveDataContainer container = textResolver.Container;

            // The shared container's Context, ParentEvent and Event are overwritten during the
            // join and keep the last pair afterwards.
            container.Context = context;
            
            // Case-insensitive map to the left spelling, so a right field "NAME" overwrites the
            // left "Name" instead of adding a second column.
            var leftNames =
				Event.UniqueFieldNames(left).ToDictionary(f => f, f => f,
														  StringComparer.OrdinalIgnoreCase);
			foreach(Event leftEvent in left)
			{
				container.ParentEvent = leftEvent;
				foreach(Event rightEvent in right)
				{
					container.Event = rightEvent;
					if(JoinMatches(join, textResolver))
					{
						// Each match yields a clone of the left record; left records with no match
						// are dropped.
						Event @new = (Event)leftEvent.Clone();
						events.Add(@new);
						foreach(String fieldName in rightEvent.FieldNames)
						{
							String finalFieldName;
							if(!leftNames.TryGetValue(fieldName, out finalFieldName))
							{
								finalFieldName = fieldName;
							}
							@new.SetValue(finalFieldName, rightEvent.Value(fieldName));
						}
					}
				}
			}
			// The left list is replaced in place, so the caller's list reference now holds the
			// joined rows.
			left.Clear();
			left.AddRange(events);
		}
		/// <summary>
		/// Helper for JoinCombine.
		/// </summary>
		private static void JoinCombineOuter(OuterJoin join,
											  List<Event> left,
											  IEnumerable<Event> right,
                                              IPlayerContext context,
											  ITextResolver textResolver
		)
		{
			List<Event> events = new List<Event>();
			IEnumerable<String> rightNames = Event.UniqueFieldNames(right);
			Dictionary<String, String> leftNames =
				Event.UniqueFieldNames(left).ToDictionary(f => f, f => f,
														  StringComparer.OrdinalIgnoreCase);
			LiveDataContainer container = textResolver.Container;
            container.Context = context;

			foreach(Event leftEvent in left)
			{
				container.ParentEvent = leftEvent;
				Boolean first = true;
				foreach(Event rightEvent in right)
				{
					container.Event = rightEvent;
					if(JoinMatches(join, textResolver))
					{
						Event @new;
						if(first)
						{
							// The first match fills the original left record; further matches add
							// clones, which are appended after all original rows instead of next
							// to their source.
							@new = leftEvent;
						}
						else
						{
							@new = (Event)leftEvent.Clone();
							events.Add(@new);
						}
						foreach(String fieldName in rightEvent.FieldNames)
						{
							String finalFieldName;
							if(!leftNames.TryGetValue(fieldName, out finalFieldName))
							{
								finalFieldName = fieldName;
							}
							@new.SetValue(finalFieldName, rightEvent.Value(fieldName));
						}
						first = false;
					}
				}
				// Unmatched left records keep their data and get empty strings for right-only
				// fields, so every row has the same columns.
				if(first)
				{
					foreach(String fieldName in rightNames)
					{
						if(!leftNames.ContainsKey(fieldName))
						{
							leftEvent.SetValue(fieldName, String.Empty);
						}
					}
				}
			}
			left.AddRange(events);
		}
		/// <summary>
		/// Helper for JoinCombine.
		/// </summary>
		private static void JoinCombineLookup(LookupJoin join,
											   List<Event> left,
											   IEnumerable<Event> right,
                                               IPlayerContext context,
											   ITextResolver textResolver
		)
		{
			LiveDataContainer container = textResolver.Container;
            container.Context = context;

			Dictionary<String, String> leftNames =
				Event.UniqueFieldNames(left).ToDictionary(f => f, f => f,
														  StringComparer.OrdinalIgnoreCase);
			foreach(Event leftEvent in left)
			{
				container.ParentEvent = leftEvent;
				foreach(Event rightEvent in right)
				{
					container.Event = rightEvent;
					if(JoinMatches(join, textResolver))
					{
						foreach(String fieldName in rightEvent.FieldNames)
						{
							String finalFieldName;
							if(!leftNames.TryGetValue(fieldName, out finalFieldName))
							{
								finalFieldName = fieldName;
							}
							leftEvent.SetValue(finalFieldName, rightEvent.Value(fieldName));
						}
						// A lookup uses only the first matching right record; the row count never
						// changes.
						break;
					}
				}
			}
		}
		#endregion
		#endregion
		#region JoinMatches
		/// <summary>
		/// Returns whether or not the given fields satisfy the join field mapping rules.
		/// </summary>
		public static Boolean JoinMatches(Join join,
										  ITextResolver textResolver
		)
		{
			// With no field mappings every pair matches, giving a cross join.
			Boolean okay = true;
			foreach(FieldMapping fm in join.FieldMappings)
			{
				if(!FieldMappingMatches(fm, textResolver))
				{
					okay = false;
					break;
				}
			}
			return okay;
		}
		#region Private
		public static bool FieldMappingMatches(FieldMapping fm,
											   ITextResolver textResolver
		)
		{
			LiveDataContainer container = textResolver.Container;
			String masterValue =
				fm.MasterRule == null ? container.ParentEvent.Value(fm.MasterFieldName) : FilterRuleValue(fm.MasterRule, textResolver);
			String detailValue =
				fm.DetailRule == null ? container.Event.Value(fm.DetailFieldName) : FilterRuleValue(fm.DetailRule, textResolver);

			Boolean retVal = false;
			//* Two null values are considered equal.
			if(masterValue == null && detailValue == null)
			{
				retVal = true;
			}
			else if(masterValue != null && detailValue != null)
			{
				// Comparison is ordinal and case-sensitive, unlike the field-name matching.
				retVal = String.Equals(masterValue, detailValue);
			}
			return retVal;
		}
		#endregion
		#endregion
	}
}
