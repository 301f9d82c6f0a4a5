/*
 * Tracks parse state during translation as a stack of regions linked through ParentRegion. The
 * first region pushed becomes the master, and the most recent one is the current RegionData.
 * Popped regions are kept in _RegionList, where FindOldRegioninList can look them up.
 * ClearOldRegionList pops their variables and empties the list. GetVariableContainer returns the
 * innermost region's container, or the main one when no region is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using Common.DataManagement;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload
{
	internal class TranslateParseData
	{
		/// <summary>
		/// Current Schedule Template pointer--do not allocate as part of class creation.
		/// </summary>
		public ScheduledFormatTemplate ScheduledTemplate { get; set; }
		/// <summary>
		/// Index of scheduled template from the start.
		/// </summary>
		public int ScheduledTemplateIndex { get; set; }
		/// <summary>
		/// Format template field.
		/// </summary>
		public FormatTemplate TemplateFormat { get; set; }

		/// <summary>
		/// Both fields are null whenever the stack is empty.
		/// </summary>
		private TranslateParseRegionData _MasterRegion;
		private TranslateParseRegionData _LastRegion;


		protected VariableContainer _TranslateVariables;

		public string SequenceRegionName { get; set; }
		public double Depth { get; set; }
		public TranslateParseRegionData MasterRegion { get { return _MasterRegion; } }

		public TranslateParseRegionData RegionData { get { return _LastRegion; } }

		protected List<TranslateParseRegionData> _RegionList = new List<TranslateParseRegionData>();

		public List<ParseRuleSets> _RuleSetsToParse = new List<ParseRuleSets>();

		protected Object _VarLock = new Object();


		private readonly TranslateQualifications _Qualifications = new TranslateQualifications();

		public TranslateParseData()
		{
			// The main container and every region made by PushNewRegion share _VarLock.
			_TranslateVariables = new VariableContainer(_VarLock);
		}


		public TranslateParseRegionData PushNewRegion()
		{
			// Built from the current innermost container: with region A on top it receives A's
			// container, and with none open, the main one.
			TranslateParseRegionData newRegion = new TranslateParseRegionData(GetVariableContainer(), _VarLock);

			PushRegion(newRegion);

			return newRegion;
		}

		public void PushRegion(TranslateParseRegionData rgn)
		{
			if(null == _MasterRegion)
			{
				_MasterRegion = rgn;
			}

			if(null != _LastRegion)
			{
				rgn.ParentRegion = _LastRegion;
			}
			_LastRegion = rgn;
		}

		public void PopRegion()
		{
			if(null != _LastRegion)
			{
				TranslateParseRegionData poppedRegion = _LastRegion;
				// The Contains check keeps a region that is pushed and popped again from being
				// listed twice.
				if(null != poppedRegion && (!_RegionList.Contains(poppedRegion)))
				{
					_RegionList.Add(poppedRegion);
				}
				_LastRegion = _LastRegion.ParentRegion;

				// Make sure to not clear out its members until cleanup
				poppedRegion.ParentRegion = null;
				
				// For example, push A, push B, pop, pop: the stack ends empty, the master is
				// cleared and the list is [B, A].
				if(null == _LastRegion)
				{
					_MasterRegion = null;
				}
			}
		}

		public void PushMainVariables(System.Collections.Generic.IDictionary<String, String> variableCollection)
		{
			if(null != variableCollection)
			{
				foreach(KeyValuePair<String, String> temp in variableCollection)
				{
					// A null dictionary is ignored, and a repeated key keeps the later value.
					_TranslateVariables.AddorUpdateVariable(temp.Key, temp.Value);
				}
			}
		}

		public TranslateQualifications Qualifications
		{
			get
			{
				return _Qualifications;
			}
		}

		public Channel CurrentChannel { get; set; }

		public void ClearOldRegionList()
		{
			Exception lastDisposalException = null;
			
			// After the example above, the list becomes [A, B], so A's variables are popped before
			// B's.
			_RegionList.Reverse();

			foreach(TranslateParseRegionData rgn in _RegionList)
			{
				rgn.PopVariables();
			}

			_RegionList.Clear();
			_RuleSetsToParse.Clear();

			if(null != lastDisposalException)
			{
				throw lastDisposalException;
			}
		}

		public TranslateParseRegionData FindOldRegioninList(Guid idGuid)
		{
			if(_RegionList.Any())
			{
				// Only popped regions are searched; a region still on the stack is not found.
				return _RegionList.FirstOrDefault(regionData => regionData.ScheduledRegion.UniqueId == idGuid);
			}
			return null;
		}

		public bool ParsingRules { get; set; }

		public IVariableContainer GetVariableContainer()
		{
			if(RegionData != null)
			{
				return RegionData.GetVariableContainer();
			}

			return _TranslateVariables;
		}
	}
}
