/*
 * Bundles progressive rules, scheduled content and format content; TranslateParseData queues these
 * in _RuleSetsToParse.
 */
using ContentManager.DataModel;

namespace RENRORIX.RENRORIXDownload
{
	internal class ParseRuleSets
	{

		public ProgressiveRules ProgressiveRulesList { get; set; }

		public ScheduledContent Scheduled { get; set; }

		public Content FormatContent { get; set; }

	}
}
