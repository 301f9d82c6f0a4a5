/*
 * Expands markup templates. One shared regex finds brace tags, each with an optional |format
 * suffix: ampersand directives such as &now or &row+1, &iif(...) conditionals, &exp: NCalc
 * expressions and plain field names. It also matches JSON-like blocks, which stay literal text.
 * Value scans the text and hands each tag to DirectiveValue, IifValue, ExpValue or FieldNameValue.
 * It resolves the result through LiveDataEvaluator and the caller's ITextResolver, then applies
 * FormattedText. NCalc handlers send the named functions to the Evaluate methods, and other
 * functions and identifiers back through DirectiveValue and Value, so evaluation recurses. Events
 * gathered on the way merge into one collection for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ContentManager.DataModel;
using ContentManager.Util;
using RENRORIX.Contracts;
using Common.Engine;
using Newtonsoft.Json;
using NCalc;
using System.Text;
using static Logging;
using System.Net;
using System.Globalization;
using System.IO;

namespace ZalvaTro.Download.Parsers
{
    /// <summary>
    /// Every field is a const or static readonly, so the single instance exposed by Parser keeps no
    /// state between calls. All per-call context arrives through the ITextResolver and event
    /// collection arguments.
    /// </summary>
    public class MarkupParser : IMarkupParser
    {
        /// <summary>
        /// Key in textResolver.Container.Data under which EvaluateHighlighted expects an
        /// IList&lt;int&gt; of row positions in Container.EventList. A value of any other type
        /// stored under this key makes the cast there throw.
        /// </summary>
        public const string HighlightedIndicesKey = "_HighlightedIndices";

        // Enumerate date specific parts for easy programmatic interpretation in evaluators.
        enum DatePartType
        {
            /// <summary>
            /// Year, Quarter and Month must stay the first three members. DateAdd tests datePart
            /// &lt;= Month to decide that these parts take a whole-number interval, so reordering
            /// the enum changes which intervals must parse as int.
            /// </summary>
            Year,
            Quarter,
            Month,
            Day,
            Week,
            WeekDay,
            Hour,
            Minute,
            Second,
            Millisecond
        }

        /// <summary>
        /// The private constructor leaves the static _markupParser as the only instance, reached
        /// through Parser.
        /// </summary>
        private MarkupParser()
        {
        }

        /// <summary>
        /// Returns the single shared instance. It can serve concurrent callers because the parser
        /// holds no mutable fields and TagMatcher is a Regex, which supports matching from several
        /// threads.
        /// </summary>
        public static MarkupParser Parser
        {
            get { return _markupParser; }
        }

        static readonly MarkupParser _markupParser = new MarkupParser();

        /// <summary>
        /// Matches &amp;iif( followed by any run of characters other than ')' and a closing paren.
        /// Branch text therefore cannot contain ')', so calls with parentheses inside an iif are
        /// not recognised as one tag.
        /// </summary>
        private static readonly string IifClause = "&(?<iif>iif\\([^\\)]+\\))";
        /// <summary>
        /// The expression runs up to the first '|' or '}'. An NCalc expression in a tag cannot
        /// contain either character, and anything after '|' becomes the format group.
        /// </summary>
        private static readonly string ExpClause = "&(?<exp>exp:[^\\|}]+)";
        /// <summary>
        /// Fallback alternative: any text without '|' or '}' is a field name. Because TagMatcher is
        /// case-sensitive, '{&amp;NOW}' fails every directive pattern and lands here, where it is
        /// looked up as a field literally named '&amp;NOW'.
        /// </summary>
        private static readonly string FieldClause = "(?<fieldname>[^|}]+)";

        /// <summary>
        /// Lower-case directive names only. The signed forms need digits after the sign. url: takes
        /// everything up to '}', including '|', so a url directive cannot carry a format suffix:
        /// '{&amp;url:a|_encode}' yields the directive text 'url:a|_encode'.
        /// </summary>
        private const string DirectiveClause = "&(?<directive>lb|rb|n|now|now\\+\\d+|now-\\d+|var:[\\w.]+|res:\\w+|row|row\\+\\d+|row-\\d+|rows|band|band\\+\\d+|band-\\d+|bands|pages|page|page\\+\\d+|page-\\d+|env:\\w+|url:[^}]+)";
        /// <summary>
        /// Alternation order matters. Directives are tried before iif and exp, and the catch-all
        /// field pattern comes last, so a tag starting with '&amp;' becomes a field only when no
        /// other form fits.
        /// </summary>
        private static readonly string DirectiveOrIifOrExpOrFieldJoinClause = "(" + DirectiveClause + "|" + IifClause + "|" + ExpClause + "|" + FieldClause + ")";
        /// <summary>
        /// Group names here must match the (?&lt;name&gt;...) groups in the clauses above. Value
        /// and FormattedText read the groups by these names.
        /// </summary>
        public const string GroupNameDirective = "directive";
        /// <summary>
        /// Optional '|' plus everything up to '}'. FormattedText interprets this text as a keyword,
        /// a _mid/_num call, an s/ substitution or a date format.
        /// </summary>
        private static readonly string FormatClause = "(\\|(?<format>[^}]+))?";
        private const string GroupNameIif = "iif";
        private const string GroupNameExp = "exp";
        private const string GroupNameFieldName = "fieldname";
        private const string GroupNameFormat = "format";
        /// <summary>
        /// A brace followed by a quoted key and a colon. The greedy (\s|.)+ runs to the last '}' it
        /// can reach, so one JSON match swallows every tag inside it. Those inner tags are
        /// evaluated only when Value is called with searchInnerMatches.
        /// </summary>
        private static readonly string JsonClause = "\\{\\s*\"[^\"]+\"\\s*:(\\s|.)+\\}";
        /// <summary>
        /// The JSON alternative comes first, so JSON-like text is claimed as a whole before any
        /// brace tag inside it can match. A JSON match sets none of the named groups, which is how
        /// Value recognises it.
        /// </summary>
        private static readonly string FullClause = JsonClause + "|\\{" + DirectiveOrIifOrExpOrFieldJoinClause + FormatClause + "\\}";

        /// <summary>
        /// Compiled once and shared by Value and FieldNames. Every scan in this class goes through
        /// this instance.
        /// </summary>
        public static readonly Regex TagMatcher = new Regex(FullClause, RegexOptions.Compiled);

        /// <summary>
        /// TryEvaluateFunction upper-cases the name NCalc reports before comparing with these
        /// constants, so markup may write addDays, AddDays or ADDDAYS alike. Names not listed here
        /// fall through to DirectiveValue.
        /// </summary>
        private const string FunctionNameRandom = "RANDOM";
        private const string FunctionNameRowCount = "ROWCOUNT";
        private const string FunctionNameLen = "LEN";
        private const string FunctionNameMid = "MID";
        private const string FunctionNameDateCompare = "DATECOMPARE";
        private const string FunctionNameDate = "DATE";
        private const string FunctionNameInt = "INT";
        private const string FunctionNameFloat = "FLOAT";
        private const string FunctionNameAddYears = "ADDYEARS";
        private const string FunctionNameAddQuarters = "ADDQUARTERS";
        private const string FunctionNameAddMonths = "ADDMONTHS";
        private const string FunctionNameAddWeeks = "ADDWEEKS";
        private const string FunctionNameAddWeekdays = "ADDWEEKDAYS";
        private const string FunctionNameAddDays = "ADDDAYS";
        private const string FunctionNameAddHours = "ADDHOURS";
        private const string FunctionNameAddMinutes = "ADDMINUTES";
        private const string FunctionNameAddSeconds = "ADDSECONDS";
        private const string FunctionNameAddMilliseconds = "ADDMILLISECONDS";
        private const string FunctionNameDateAdd = "DATEADD";
        private const string FunctionNameAddTime = "ADDTIME";

        private const string FunctionNameLower = "LOWER";
        private const string FunctionNameUpper = "UPPER";
        private const string FunctionNameTitle = "TITLE";
        private const string FunctionNameDecode = "DECODE";
        private const string FunctionNameEncode = "ENCODE";
        private const string FunctionNameHtmlDecode = "HTMLDECODE";
        private const string FunctionNameHtmlEncode = "HTMLENCODE";
        private const string FunctionNameFilename = "FILENAME";
        private const string FunctionNameMatch = "MATCH";
        private const string FunctionNameExpand = "EXPAND";
        private const string FunctionNameHighlighted = "HIGHLIGHTED";
        private const string FunctionNameFromUnixTime = "FROMUNIXTIME";
        private const string FunctionNameToUnixTime = "TOUNIXTIME";
        private const string FunctionNameTrim = "TRIM";
        private const string FunctionNameReplace = "REPLACE";
        private const string VarExp = "var:[\\w.]+";

        /// <summary>
        /// Maps a directive name and optional arguments to the FieldData that LiveDataEvaluator
        /// resolves later. Tag directives reach here through the string overload. Unknown NCalc
        /// function names reach here with their lazily evaluated parameters as args.
        /// </summary>
        private static FieldData DirectiveValue(string directive, IEnumerable<object> args)
        {
            // Empty or null names produce empty free-form text rather than a warning.
            if (String.IsNullOrEmpty(directive))
            {
                return new FreeFormTextData();
            }

            // Names are compared lower-cased because NCalc function names such as Now() or ROW(1)
            // also arrive here, not only lower-case tag directives.
            string lowerDirective = directive.ToLower();
            if (lowerDirective == "lb")
            {
                return new FreeFormTextData {Text = "{"};
            }
            if (lowerDirective == "rb")
            {
                return new FreeFormTextData {Text = "}"};
            }
            if (lowerDirective == "n")
            {
                return new FreeFormTextData {Text = Environment.NewLine};
            }
            if (lowerDirective == "now")
            {
                var dateBuiltin = new DateBuiltin();
                // No argument means the built-in reports the current time without shifting it.
                if (args == null || !args.Any())
                {
                    dateBuiltin.Offset = TimeSpan.Zero;
                }
                else 
                {
					var arg0 = args.First();
					// An NCalc caller may already hand over a TimeSpan. Anything else is turned
					// into text and parsed.
					if(arg0 is TimeSpan)
					{
						dateBuiltin.Offset = (TimeSpan)args.First();
					}
					else
					{
						TimeSpan result;
						var spanText = arg0.ToString();
						// The string overload passes '5' for now+5 and '-5' for now-5.
						// TimeSpan.TryParse reads a bare integer as whole days, so those become
						// plus or minus five days. Text like '01:30' gives ninety minutes.
						if (TimeSpan.TryParse(spanText, out result))
						{
							dateBuiltin.Offset = result;
						}
						else
						{
							Logger.Warn("Couldn't parse time span text '" + spanText + "'");
							// Unparseable offset text degrades to no offset instead of failing the
							// whole tag.
							dateBuiltin.Offset = TimeSpan.Zero;
						}
					}
                }
                return new FreeFormBuiltinData {Builtin = dateBuiltin};
            }
            if (lowerDirective == "var")
            {
                // var, url, env and res need at least one argument, since First() throws on an
                // empty sequence. The string overload always supplies one for these names because
                // it requires text after the colon.
                string varName = args.First().ToString();
                return new FreeFormBuiltinData {Builtin = new MachineVariableBuiltin(varName)};
            }
            if (lowerDirective == "url")
            {
                string urlText = args.First().ToString();
                return new FreeFormBuiltinData {Builtin = new UrlBuiltin(urlText)};
            }
            if (lowerDirective == "env")
            {
                string envVarName = args.First().ToString();
                return new FreeFormBuiltinData { Builtin = new EnvironmentVariableBuiltin(envVarName) };
            }
            // Convert.ToInt32 takes either the int produced by the string overload or numeric text
            // such as '2' from an expression like row(2). Non-numeric text there throws a
            // FormatException, which ExpValue catches.
            if (lowerDirective == "row" || lowerDirective == "band")
            {
                // The row offset is an int from DirectiveValue(string) or numeric text from an expression.
                // "band" is the row number relative to the current index, and "row" is not.
                return new FreeFormBuiltinData
                           {Builtin = new RowNumberBuiltin {Offset = (args != null && args.Any() ? Convert.ToInt32(args.First(), CultureInfo.CurrentCulture) : 0), IsRelativeToCurrentIndex = lowerDirective == "band"}};
            }
            if (lowerDirective == "rows" || lowerDirective == "bands")
            {
                // rows and bands share TotalRowsBuiltin; only 'bands' sets IsOnlyVisibleRows.
                return new FreeFormBuiltinData {Builtin = new TotalRowsBuiltin {IsOnlyVisibleRows = lowerDirective == "bands"}};
            }
            if (lowerDirective == "page")
            {
                // Same offset rule as row: no argument means offset 0.
                return new FreeFormBuiltinData { Builtin = new PageNumberBuiltin { Offset = (args != null && args.Any() ? Convert.ToInt32(args.First(), CultureInfo.CurrentCulture) : 0) } };
            }
            if (lowerDirective == "pages")
            {
                return new FreeFormBuiltinData { Builtin = new TotalPagesBuiltin() };
            }
            if (lowerDirective == "res")
            {
                string resName = args.First().ToString();
                return new FreeFormBuiltinData {Builtin = new ChannelResourceBuiltin(resName)};
            }

            // Unrecognised names are logged and become empty text, so a mistyped directive or
            // unknown NCalc function yields an empty string, not an exception.
            Logger.Warn("Did not understand directive '" + directive + "'");
            return new FreeFormTextData();
        }

        /// <summary>
        /// Splits tag text such as 'row+2', 'now-3' or 'var:name' into a directive name and
        /// argument list, then defers to the two-argument overload. The original casing of the
        /// argument text is kept; only the name test is case-insensitive.
        /// </summary>
        private static FieldData DirectiveValue(string directiveText)
        {
            directiveText = directiveText.Trim();
            if (String.IsNullOrEmpty(directiveText))
            {
                return new FreeFormTextData();
            }

            string lowerDirectiveText = directiveText.ToLower();
            string directiveName;
            object[] args;

            if (lowerDirectiveText == "lb" || lowerDirectiveText == "rb")
            {
                directiveName = lowerDirectiveText;
                args = null;
            }
            else if (lowerDirectiveText == "now" || lowerDirectiveText.StartsWith("now+") || lowerDirectiveText.StartsWith("now-"))
            {
                directiveName = "now";

                // 'now' alone has length 3, so any longer text carries an offset. For 'now+5',
                // index 3 is '+', pmIndex is 4 and rest is '5'. For 'now-5', pmIndex is 3 and rest
                // keeps the sign as '-5'.
                if (lowerDirectiveText.Length > 4)
                {
                    int pmIndex = (directiveText[3] == '-' ? 3 : 4);
                    string rest = directiveText.Substring(pmIndex);
                    args = new object[] { rest };
                }
                else
                {
                    args = null;
                }
            }
            else if (lowerDirectiveText.StartsWith("var:") && lowerDirectiveText.Length > 4)
            {
                directiveName = "var";
                string varValue = directiveText.Substring(4);
                args = new object[] { varValue };
            }
            else if (lowerDirectiveText.StartsWith("env:") && lowerDirectiveText.Length > 4)
            {
                directiveName = "env";
                string envValue = directiveText.Substring(4);
                args = new object[] { envValue };
            }
            else if (lowerDirectiveText == "row" ||
                     lowerDirectiveText.StartsWith("row+") || lowerDirectiveText.StartsWith("row-"))
            {
                directiveName = "row";

                // For 'row+2', index 3 is '+', so rest is '2' and the offset is 2. For 'row-2',
                // index 3 is '-', so rest is '-2' and the offset is -2. 'row+' has length 4 and
                // gets no offset.
                if (directiveText.Length > 4)
                {
                    int pmIndex = (directiveText[3] == '-' ? 3 : 4);
                    string rest = directiveText.Substring(pmIndex);
                    int i;
                    if (int.TryParse(rest, out i))
                    {
                        args = new object[] { i };
                    }
                    else
                    {
                        Logger.Warn("Couldn't parse row offset text '" + rest + "'");
                        args = null;
                    }
                }
                else
                {
                    args = null;
                }
            }
            else if (lowerDirectiveText == "band" ||
                     lowerDirectiveText.StartsWith("band+") || lowerDirectiveText.StartsWith("band-"))
            {
                directiveName = "band";

                // For band, index 3 is always 'd', so pmIndex is always 4 and rest keeps its sign:
                // 'band+2' gives '+2' and 'band-2' gives '-2', and int.TryParse accepts both.
                // 'band' alone has length 4 and takes no offset. The page branch below works the
                // same way.
                if (directiveText.Length > 4)
                {
                    int pmIndex = (directiveText[3] == '-' ? 3 : 4);
                    string rest = directiveText.Substring(pmIndex);
                    int i;
                    if (int.TryParse(rest, out i))
                    {
                        args = new object[] { i };
                    }
                    else
                    {
                        Logger.Warn("Couldn't parse band offset text '" + rest + "'");
                        args = null;
                    }
                }
                else
                {
                    args = null;
                }
            }
            else if (lowerDirectiveText == "page" ||
                     lowerDirectiveText.StartsWith("page+") || lowerDirectiveText.StartsWith("page-"))
            {
                directiveName = "page";

                if (directiveText.Length > 4)
                {
                    int pmIndex = (directiveText[3] == '-' ? 3 : 4);
                    string rest = directiveText.Substring(pmIndex);
                    int i;
                    if (int.TryParse(rest, out i))
                    {
                        args = new object[] { i };
                    }
                    else
                    {
                        Logger.Warn("Couldn't parse page offset text '" + rest + "'");
                        args = null;
                    }
                }
                else
                {
                    args = null;
                }
            }
            else if (lowerDirectiveText.StartsWith("res:") && lowerDirectiveText.Length > 4)
            {
                directiveName = "res";
                string resourceName = directiveText.Substring(4);
                args = new object[] { resourceName };
            }
            else if (lowerDirectiveText.StartsWith("url:") && lowerDirectiveText.Length > 4)
            {
                directiveName = "url";
                string url = directiveText.Substring(4);
                args = new object[] { url };
            }
            else
            {
                // Anything else, such as 'lb', 'rb', 'n', 'rows', 'bands' or 'pages', is passed
                // through as its own name with no arguments.
                directiveName = directiveText;
                args = null;
            }

            return DirectiveValue(directiveName, args);
        }


        /// <summary>
        /// Evaluates text of the form iif(condition,whenTrue,whenFalse) into free-form text holding
        /// the chosen branch. A malformed call, or a condition without an operator, yields empty
        /// text. Events from evaluating condition and branch are added to evtCollection.
        /// </summary>
        private FieldData IifValue(string directive, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            var iifValues = new FreeFormTextData();
            if (directive.StartsWith("iif(", StringComparison.OrdinalIgnoreCase) &&
                directive.EndsWith(")", StringComparison.OrdinalIgnoreCase))
            {
                // Drops the leading 'iif(' and the trailing ')': 'iif(a=b,x,y)' has length 12, so
                // the substring starts at 4 with length 7, giving 'a=b,x,y'.
                string expText = directive.Substring("iif".Length + 1, directive.Length - "iif".Length - 2);
                // The split is plain text, so a comma anywhere inside a branch gives more than
                // three parts. The whole iif then evaluates to empty text.
                string[] parts = expText.Split(',');
                if (parts.Length == 3)
                {
                    string expression = parts[0];
                    string eval1Text = parts[1];
                    string eval2Text = parts[2];
                    bool evaluation;
                    if (TryParseIifExpression(expression, textResolver, evtCollection, out evaluation))
                    {
				        // The chosen branch is run through Value itself, so a branch such as
				        // '{name}' is expanded as markup before it becomes the iif result.
				        var toEval = (evaluation ? eval1Text : eval2Text);
                        IMCPSystemEventCollection expressionEvtCollection;
                        iifValues.Text = Value(toEval, textResolver, out expressionEvtCollection);
				        CombineCollections(evtCollection, expressionEvtCollection);
                    }
                }
            }
            return iifValues;
        }

        /// <summary>
        /// Splits the condition at the first '=', '&lt;' or '&gt;', expands each side as markup,
        /// and compares the two results as text. Returns false only when no operator is present.
        /// Because the split is at one character, 'a&lt;=b' splits at '&lt;' and compares 'a' with
        /// the expansion of '=b'.
        /// </summary>
        private bool TryParseIifExpression(string expression, ITextResolver textResolver, IMCPSystemEventCollection evtCollection, out bool evaluation)
        {
            var operators = new[] { '=', '<', '>' };
            var opIndex = expression.IndexOfAny(operators);

            if (opIndex >= 0)
            {
                IMCPSystemEventCollection expressionEvtCollection;
                string leftSide = expression.Substring(0, opIndex);
                string rightSide = expression.Substring(opIndex + 1);
                string leftSideValue = Value(leftSide, textResolver, out expressionEvtCollection);
			    CombineCollections(evtCollection, expressionEvtCollection);
                string rightSideValue = Value(rightSide, textResolver, out expressionEvtCollection);
			    CombineCollections(evtCollection, expressionEvtCollection);
                // Only the right side is trimmed, and only at its end. Trailing spaces before the
                // comma are ignored there, but spaces on the left side still take part in the
                // comparison.
                if (rightSideValue != null)
                {
                    rightSideValue = rightSideValue.TrimEnd();                
                }
                char op = expression[opIndex];
                // string.Compare is a culture-aware text comparison, not a numeric one: '10' < '9'
                // evaluates true because '1' sorts before '9'.
                int compareResult = string.Compare(leftSideValue, rightSideValue);
                if (op == '=')
                {
                    evaluation = (compareResult == 0);
                }
                else if (op == '<')
                {
                    evaluation = (compareResult < 0);
                }
                else
                {
                    evaluation = (compareResult > 0);
                }
                return true;
            }

            evaluation = false;
            return false;
        }

        /// <summary>
        /// Evaluates text of the form exp:expression with NCalc. Any exception from parsing or
        /// evaluation, including one from the retry inside EvaluateExpression, is logged here and
        /// leaves the tag empty.
        /// </summary>
        private FieldData ExpValue(string directive, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            var expValue = new FreeFormTextData();
            if (directive.StartsWith("exp:", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Skips the four characters of 'exp:'. The ExpClause regex ensures the rest
                    // contains no '|' or '}'.
                    string expressionText = directive.Substring("exp".Length + 1);
                    var expression = new Expression(expressionText);
                    expValue.Text = EvaluateExpression(expression, textResolver, evtCollection);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Unable to evaluate expression directive: \"" + directive + "\".", ex);
                }
            }
            return expValue;
        }

        /// <summary>
        /// Evaluates an NCalc expression with this parser's functions and markup-aware identifiers
        /// and returns its result as text. A null result becomes the empty string. Nested function
        /// parameters are themselves Expressions and come back through this method, so every layer
        /// gets the same handlers and merges its events into evtCollection.
        /// </summary>
        private string EvaluateExpression(Expression expression, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            // Provide a handler for custom functions required by the app. 
            expression.EvaluateFunction += (name, args) =>
                {
                    if (!TryEvaluateFunction(name, args, textResolver, evtCollection))
                    {
                        // Default handling.
                        var parameters = args.Parameters.Select(x => EvaluateExpression(x, textResolver, evtCollection));
                        IMCPSystemEventCollection directiveEvtCollection;
                        var directiveValue = LiveDataEvaluator.FieldDataValue(DirectiveValue(name, parameters), textResolver, out directiveEvtCollection);
                        CombineCollections(evtCollection, directiveEvtCollection);
                        // Results are converted with ParsableValue so NCalc sees numbers as
                        // numbers. A row value of '12' becomes the long 12 and can be added or
                        // compared numerically.
                        args.Result = ParsableValue(directiveValue, textResolver.Container.Context);
                    }
                };

            // Default case for parameters. 
            // This also handles the contents of functions being passed in.
            var evaluateParameter = new EvaluateParameterHandler((name, args) =>
                                                                     {
                                                                         IMCPSystemEventCollection directiveEvtCollection;
                                                                         string value = Value("{" + name + "}", textResolver, out directiveEvtCollection);
                                                                         CombineCollections(evtCollection, directiveEvtCollection);
                                                                         args.Result = ParsableValue(value, textResolver.Container.Context);
                                                                     });

            expression.EvaluateParameter += evaluateParameter;
            // NCalc looks in its Parameters dictionary before raising EvaluateParameter. Clearing
            // it makes every identifier go through the handler above.
            expression.Parameters.Clear();
            try
            {
                object result = expression.Evaluate();
                if (result != null)
                {
                    return result.ToString();
                }
                return string.Empty;
            }
            catch (FormatException ex)
            {
                // This is a last ditch error measure intended to cope with incompatible types. 
                Logger.Debug("Error while evaluating original expression. Types are incompatible.", ex);

                // Use text parameters and then the library's default logic will handle it.
                expression.EvaluateParameter -= evaluateParameter; // Require built-in lib to handle.

                // Default case for parameters. 
                // This also handles the contents of functions being passed in, which could be things like addDays($[xx]).
                expression.EvaluateParameter += ((name, args) =>
                                                     {
												         IMCPSystemEventCollection directiveEvtCollection;
                                                         string value = Value("{" + name + "}", textResolver, out directiveEvtCollection);
        										         CombineCollections(evtCollection, directiveEvtCollection);

                                                         // Default to text parameter.
                                                         args.Result = value;
                                                     });
                return expression.Evaluate().ToString();
            }
        }

        /// <summary>
        /// Runs the handler for a recognised function name and returns true. It returns false for
        /// empty or unknown names, which EvaluateExpression then treats as directives. Each handler
        /// writes its own result, usually the empty string after logging when the argument count or
        /// parsing fails.
        /// </summary>
        private bool TryEvaluateFunction(string name, FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            // Upper-cased with the current culture before comparing with the constant names.
            switch (name.ToUpper(CultureInfo.CurrentCulture))
            {
                case FunctionNameRandom:
                    EvaluateRandom(args, textResolver, evtCollection);
                    return true;
                case FunctionNameRowCount:
                    // ROWCOUNT counts every entry in Container.EventList and ignores its
                    // arguments.
                    args.Result = textResolver.Container.EventList.Count;
                    return true;
                case FunctionNameLen:
                    EvaluateLen(args, textResolver, evtCollection);
                    return true;
                case FunctionNameMid:
                    EvaluateMid(args, textResolver, evtCollection);
                    return true;
                case FunctionNameDateCompare:
                    EvaluateDateCompare(args, textResolver, evtCollection);
                    return true;
                case FunctionNameDate:
                    EvaluateDate(args, textResolver, evtCollection);
                    return true;
                case FunctionNameInt:
                    EvaluateInt(args, textResolver, evtCollection);
                    return true;
                case FunctionNameFloat:
                    EvaluateFloat(args, textResolver, evtCollection);
                    return true;
                case FunctionNameAddYears:
                    DateAdd(DatePartType.Year, args, textResolver, "AddYears", false, evtCollection);
                    return true;
                case FunctionNameAddQuarters:
                    DateAdd(DatePartType.Quarter, args, textResolver, "AddQuarters", false, evtCollection);
                    return true;
                case FunctionNameAddMonths:
                    DateAdd(DatePartType.Month, args, textResolver, "AddMonths", false, evtCollection);
                    return true;
                case FunctionNameAddWeeks:
                    DateAdd(DatePartType.Week, args, textResolver, "AddWeeks", false, evtCollection);
                    return true;
                case FunctionNameAddWeekdays:
                    DateAdd(DatePartType.WeekDay, args, textResolver, "AddWeekDays", false, evtCollection);
                    return true;
                case FunctionNameAddDays:
                    DateAdd(DatePartType.Day, args, textResolver, "AddDays", false, evtCollection);
                    return true;
                case FunctionNameAddHours:
                    DateAdd(DatePartType.Hour, args, textResolver, "AddHours", false, evtCollection);
                    return true;
                case FunctionNameAddMinutes:
                    DateAdd(DatePartType.Minute, args, textResolver, "AddMinutes", false, evtCollection);
                    return true;
                case FunctionNameAddSeconds:
                    DateAdd(DatePartType.Second, args, textResolver, "AddSeconds", false, evtCollection);
                    return true;
                case FunctionNameAddMilliseconds:
                    DateAdd(DatePartType.Millisecond, args, textResolver, "AddMilliseconds", false, evtCollection);
                    return true;
                case FunctionNameDateAdd:
                    EvaluateDateAdd(args, textResolver, evtCollection);
                    return true;
                case FunctionNameAddTime:
                    EvaluateAddTime(args, textResolver, evtCollection);
                    return true;
                case FunctionNameLower:
                    EvaluateLower(args, textResolver, evtCollection);
                    return true;
                case FunctionNameUpper:
                    EvaluateUpper(args, textResolver, evtCollection);
                    return true;
                case FunctionNameTitle:
                    EvaluateTitle(args, textResolver, evtCollection);
                    return true;
                case FunctionNameDecode:
                    EvaluateDecode(args, textResolver, evtCollection);
                    return true;
                case FunctionNameEncode:
                    EvaluateEncode(args, textResolver, evtCollection);
                    return true;
                case FunctionNameHtmlDecode:
                    EvaluateHtmlDecode(args, textResolver, evtCollection);
                    return true;
                case FunctionNameHtmlEncode:
                    EvaluateHtmlEncode(args, textResolver, evtCollection);
                    return true;
                case FunctionNameFilename:
                    EvaluateFilename(args, textResolver, evtCollection);
                    return true;
                case FunctionNameMatch:
                    EvaluateMatch(args, textResolver, evtCollection);
                    return true;
                case FunctionNameExpand:
                    EvaluateExpand(args, textResolver, evtCollection);
                    return true;
                case FunctionNameHighlighted:
                    EvaluateHighlighted(args, textResolver, evtCollection); 
                    return true;
                case FunctionNameFromUnixTime:
                    EvaluateFromUnixTime(args, textResolver, evtCollection); 
                    return true;
                case FunctionNameToUnixTime:
                    EvaluateToUnixTime(args, textResolver, evtCollection); 
                    return true;
                case FunctionNameTrim:
                    EvaluateTrim(args, textResolver, evtCollection);
                    return true;
                case FunctionNameReplace:
                    EvaluateReplace(args, textResolver, evtCollection); 
                    return true;
            }
            return false;
        }

        /// <summary>
        /// HIGHLIGHTED(field[, delimiter]) joins one field's values across the highlighted rows.
        /// With indices [2, 5] and those rows holding 'a' and 'b', the result is 'a,b'. No
        /// parameters gives an empty result and a warning.
        /// </summary>
        private void EvaluateHighlighted(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            IMCPSystemEvent directiveEvtCollection;
            string systemVarName;
            // The lookup is made for the event it may yield, which is merged into evtCollection
            // when both are present.
            textResolver.Container.Context.TryGetVariableValue("LiveData_Highlight_bands", out systemVarName, out directiveEvtCollection);
            if (evtCollection != null && directiveEvtCollection != null)
            {
                evtCollection.Add(directiveEvtCollection);
            }

            string delimiter = ",";
            // The delimiter defaults to ',' and is evaluated before the field name when a second
            // parameter exists.
            if (args.Parameters.Length > 1)
            {
                delimiter = EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
            }

            if (args.Parameters.Length != 0)
            {
                string fieldName = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (string.IsNullOrEmpty(fieldName))
                {
                    args.Result = string.Empty;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();

                    object highlightedValue;
                    // A missing or null entry under HighlightedIndicesKey yields an empty string
                    // rather than an error. Each stored index is used directly as a position in
                    // EventList.
                    if (textResolver.Container.Data.TryGetValue(HighlightedIndicesKey, out highlightedValue) && highlightedValue != null)
                    {
                        var highlightedIndices = (IList<int>)highlightedValue;
                        // Despite its name, the flag becomes true after the first value is
                        // written, so the delimiter goes before every value but the first. Rows
                        // that lack the field add neither a value nor a delimiter.
                        bool first = false;
                        for (int i = 0; i < highlightedIndices.Count; i++)
                        {
                            string value;
                            if (textResolver.Container.EventList[highlightedIndices[i]].TryGetValue(fieldName, out value))
                            {
                                if (first)
                                {
                                    sb.Append(delimiter);
                                }
                                sb.Append(value);
                                first = true;
                            }
                        }
                    }
                    args.Result = sb.ToString();
                }
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to highlighted function.");
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// MATCH(text, pattern[, options]) returns a bool from Regex.IsMatch. The option text is
        /// turned into RegexOptions by Text.PerlStyleRegexOptions, and two parameters pass it empty
        /// text. Other parameter counts log a warning.
        /// </summary>
        private void EvaluateMatch(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 3 || args.Parameters.Length == 2)
            {
                // Set first so the early returns for empty text or an empty pattern leave an empty
                // string rather than a bool.
                args.Result = string.Empty;

                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (string.IsNullOrEmpty(text))
                    return;
                string expression = EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
                if (string.IsNullOrEmpty(expression))
                    return;

                var options = Text.PerlStyleRegexOptions( args.Parameters.Length == 3 ? EvaluateExpression(args.Parameters[2], textResolver, evtCollection) : string.Empty );

                args.Result = System.Text.RegularExpressions.Regex.IsMatch(text, expression, options);
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to match function.");
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// FILENAME(path) returns the last path segment. Backslashes become '/' first, so both
        /// separators split on any platform: 'C:\dir\a.txt' becomes 'C:/dir/a.txt' and then
        /// 'a.txt'.
        /// </summary>
        private void EvaluateFilename(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 1)
            {
                string path = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                path = path.Replace('\\', '/');
                if (!string.IsNullOrEmpty(path))
                    path = System.IO.Path.GetFileName(path);

                args.Result = path;
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to filename function.");
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// TITLE(text) lowers the text before title-casing it, because ToTitleCase leaves words
        /// written entirely in capitals unchanged. With the lowering, 'HELLO world' becomes 'Hello
        /// World'.
        /// </summary>
        private void EvaluateTitle(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 1)
            {
                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (!string.IsNullOrEmpty(text))
                    text = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());

                args.Result = text;
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to title function.");
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// UPPER(text) upper-cases using the current culture. A wrong parameter count gives an
        /// empty string and a warning; LOWER below mirrors it.
        /// </summary>
        private void EvaluateUpper(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 1)
            {
                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (!string.IsNullOrEmpty(text))
                    text = text.ToUpper();

                args.Result = text;
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to upper function.");
                args.Result = string.Empty;
            }
        }

        private void EvaluateLower(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 1)
            {
                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (!string.IsNullOrEmpty(text))
                    text = text.ToLower();

                args.Result = text;
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to lower function.");
                args.Result = string.Empty;
            }
        }


        /// <summary>
        /// EXPAND(field[, pre[, post[, join]]]) takes every value of the field from
        /// FieldDataAllValues, wraps each in pre and post, and joins them with join, which defaults
        /// to '|'. With values a and b, expand('name','&lt;','&gt;',';') gives
        /// '&lt;a&gt;;&lt;b&gt;'.
        /// </summary>
        private void EvaluateExpand(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length != 0)
            {
                var fieldData = new FreeFormFieldData { FieldName = EvaluateExpression(args.Parameters[0], textResolver, evtCollection) };
                string preText = (args.Parameters.Length > 1 ? EvaluateExpression(args.Parameters[1], textResolver, evtCollection) : string.Empty);
                string postText = (args.Parameters.Length > 2 ? EvaluateExpression(args.Parameters[2], textResolver, evtCollection) : string.Empty);
                string joinString = (args.Parameters.Length > 3 ? EvaluateExpression(args.Parameters[3], textResolver, evtCollection) : "|");

                IEnumerable<string> results = LiveDataEvaluator.FieldDataAllValues(fieldData, textResolver.Container).Select(value => preText + value + postText);
                args.Result = String.Join(joinString, results);
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to expand function.");
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// DECODE(text) undoes percent-encoding with Uri.UnescapeDataString; ENCODE below applies
        /// it with Uri.EscapeDataString, so a space becomes '%20'.
        /// </summary>
        private void EvaluateDecode(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 1)
            {
                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (!string.IsNullOrEmpty(text))
                    text = Uri.UnescapeDataString(text);

                args.Result = text;
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to decode function.");
                args.Result = string.Empty;
            }
        }

        private void EvaluateEncode(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 1)
            {
                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);       
                if (!string.IsNullOrEmpty(text))
                    text = Uri.EscapeDataString(text);

                args.Result = text;
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to encode function.");
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// HTMLDECODE(text) turns entities such as '&amp;amp;' back into characters; HTMLENCODE
        /// below does the reverse.
        /// </summary>
        private void EvaluateHtmlDecode(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 1)
            {
                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (!string.IsNullOrEmpty(text))
                    text = WebUtility.HtmlDecode(text);

                args.Result = text;
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to htmldecode function.");
                args.Result = string.Empty;
            }
        }

        private void EvaluateHtmlEncode(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 1)
            {
                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (!string.IsNullOrEmpty(text))
                    text = WebUtility.HtmlEncode(text);

                args.Result = text;
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to htmlencode function.");
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// RANDOM([lower,] upper) passes integer bounds to ThreadSafeRandom.Next. With no
        /// parameters the bounds are 0 and 100. With one parameter the lower bound is 0. With two,
        /// an unparseable upper bound becomes lower + 100. Parameters beyond the second are
        /// ignored.
        /// </summary>
        private void EvaluateRandom(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            int lower;
            int upper;

            if (args.Parameters.Length >= 2)
            {
                string paramText = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (!int.TryParse(paramText, out lower))
                {
                    Logger.Warn("random() function eval error: Couldn't parse parameter[0]: '" + paramText + "'");
                    lower = 0;
                }

                paramText = EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
                if (!int.TryParse(paramText, out upper))
                {
                    Logger.Warn("random() function eval error: Couldn't parse parameter[1]: '" + paramText + "'");
                    upper = lower + 100;
                }
            }
            else if (args.Parameters.Length == 1)
            {
                lower = 0;
                string paramText = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (!int.TryParse(paramText, out upper))
                {
                    Logger.Warn("random() function eval error: Couldn't parse parameter[0]: '" + paramText + "'");
                    upper = 100;
                }
            }
            else
            {
                lower = 0;
                upper = 100;
            }

            args.Result = ThreadSafeRandom.Next(lower, upper);
        }

        /// <summary>
        /// LEN(text) returns the character count as an int, 0 for empty text or a wrong parameter
        /// count.
        /// </summary>
        private void EvaluateLen(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 1)
            {
                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                args.Result = string.IsNullOrEmpty(text) ? 0 : text.Length;
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to len.");
                args.Result = 0;
            }
        }

        /// <summary>
        /// MID(text, start[, length]) takes a substring. A negative start counts back from the end
        /// and is clamped at 0. The three-parameter form shortens length to what remains, so it
        /// cannot overrun.
        /// </summary>
        private void EvaluateMid(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            int startIndex;
            int length;

            if (args.Parameters.Length == 3)
            {
                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                string paramText = EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
                string paramText2 = EvaluateExpression(args.Parameters[2], textResolver, evtCollection);
                if (int.TryParse(paramText, out startIndex) && int.TryParse(paramText2, out length))
                {
                    try
                    {
                        if (startIndex < 0)
                        {
                            startIndex = text.Length + startIndex;
                            if (startIndex < 0)
                            {
                                startIndex = 0;
                            }
                        }

                        // Example: text 'abcdef', start -2, length 5. Start becomes 6 - 2 = 4 and
                        // length becomes min(5, 2) = 2, giving 'ef'. A start past the end gives a
                        // negative length and an empty result.
                        length = Math.Min(length, text.Length - startIndex); // if startIndex + length exceeds the length of text just truncate to the end of text
                        if (length > 0)
                        {
                            args.Result = text.Substring(startIndex, length);
                        }
                        else
                        {
                            args.Result = string.Empty;
                        }
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        Logger.Warn(string.Format("Couldn't evaluate mid (3 params). start index text: {0}, length: {1}, text: {2}", paramText, paramText2, text), ex);
                        args.Result = string.Empty;
                    }
                }
                else
                {
                    Logger.Warn("Couldn't parse startIndex: " + paramText + " or length:" + paramText2);
                    args.Result = string.Empty;
                }
            }
            else if (args.Parameters.Length == 2)
            {
                // The two-parameter form returns everything from start. A start beyond the text
                // length makes Substring throw, and the catch turns that into an empty result.
                string text = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                string paramText = EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
                if (int.TryParse(paramText, out startIndex))
                {
                    try
                    {
                        if (startIndex < 0)
                        {
                            startIndex = text.Length + startIndex;
                            if (startIndex < 0)
                            {
                                startIndex = 0;
                            }
                        }

                        args.Result = text.Substring(startIndex);
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        Logger.Warn(string.Format("Couldn't evaluate mid (2 params). start index text: {0}, text: {1}", paramText, text), ex);
                        args.Result = string.Empty;
                    }
                }
                else
                {
                    Logger.Warn("Couldn't parse startIndex: " + paramText);
                    args.Result = string.Empty;
                }
            }
        }

        /// <summary>
        /// DATECOMPARE(a, b) returns '1', '-1' or '0' as text when the first date is later, earlier
        /// or equal. Both dates are parsed with DateTextConverter in the container's context. A
        /// wrong count, empty text or a parse failure leaves the preset empty string.
        /// </summary>
        private void EvaluateDateCompare(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            args.Result = string.Empty;

            if (args.Parameters.Length != 2)
            {
                Logger.Warn("Incorrect number of parameters passed to DateCompare function.");
                return;
            }

            string paramText = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
            if (string.IsNullOrEmpty(paramText))
            {
                return;
            }
            DateTime date1;
            if (!DateTextConverter.TryParse(paramText, true, textResolver.Container.Context, out date1))
            {
                Logger.Warn("DateCompare function couldn't parse text: " + paramText);
                return;
            }

            paramText = EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
            if (string.IsNullOrEmpty(paramText))
            {
                return;
            }
            DateTime date2;
            if (!DateTextConverter.TryParse(paramText, true, textResolver.Container.Context, out date2))
            {
                Logger.Warn("DateCompare function couldn't parse text: " + paramText);
                return;
            }

            int result;
            if (date1 > date2)
            {
                result = 1;
            }
            else if (date1 < date2)
            {
                result = -1;
            }
            else
            {
                result = 0;
            }

            args.Result = result.ToString();
        }

        /// <summary>
        /// ADDTIME(date, span) adds a TimeSpan to a parsed date and returns the sum as
        /// culture-formatted text. The span uses TimeSpan.TryParse, so '01:30' adds ninety minutes
        /// and a bare '2' adds two days.
        /// </summary>
        private void EvaluateAddTime(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            args.Result = string.Empty;

            if (args.Parameters.Length != 2)
            {
                Logger.Warn("Incorrect number of parameters passed to AddTime function.");
                return;
            }

            string paramText = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
            if (string.IsNullOrEmpty(paramText))
            {
                return;
            }
            DateTime date1;
            if (!DateTextConverter.TryParse(paramText, true, textResolver.Container.Context, out date1))
            {
                Logger.Warn("AddTime function couldn't parse text: " + paramText);
                return;
            }

            paramText = EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
            TimeSpan time;
            if (!TimeSpan.TryParse(paramText, out time))
            {
                Logger.Warn("AddTime function couldn't parse text: " + paramText);
                return;
            }

            args.Result = (date1 + time).ToString();
        }

        /// <summary>
        /// DATE(text[, format]) parses the text as a date and formats it, by default with the
        /// sortable 's' pattern yyyy-MM-ddTHH:mm:ss. Empty or unparseable text yields an empty
        /// string.
        /// </summary>
        private void EvaluateDate(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 1 || args.Parameters.Length == 2)
            {
                string paramText = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                if (string.IsNullOrEmpty(paramText))
                {
                    args.Result = string.Empty;
                    return;
                }
                DateTime date;
                if (DateTextConverter.TryParse(paramText, true, textResolver.Container.Context, out date))
                {
                    string format = args.Parameters.Length == 1 ? "s" : EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
                            args.Result = date.ToString(format);
                }
                else
                {
                    Logger.Warn("date function couldn't parse text: " + paramText);

                    // still call the evaluate method in the event a script relies on its side effects
                    args.Result = string.Empty;
                    EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                }
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to date function.");
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// DATEADD(part, date, interval) maps the part name, using SQL-style abbreviations such as
        /// 'yy', 'qq', 'mi' or 'ms', to a DatePartType, then defers to DateAdd with the date and
        /// interval in parameters 1 and 2. Unknown part names give an empty result.
        /// </summary>
        private void EvaluateDateAdd(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length == 3)
            {
                string datePart = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
                DatePartType type;
                switch (datePart.ToLower())
                {
                    case "year":
                    case "yy":
                    case "yyyy":
                        type = DatePartType.Year;
                        break;
                    case "quarter":
                    case "qq":
                    case "q":
                        type = DatePartType.Quarter;
                        break;
                    case "month":
                    case "mm":
                    case "m":
                        type = DatePartType.Month;
                        break;
                        // 'dayofyear', 'dy' and 'y' all add plain days, and 'n' is minutes, not
                        // months.
                        case "day":
                    case "dd":
                    case "dayofyear":
                    case "dy":
                    case "y":
                    case "d":
                        type = DatePartType.Day;
                        break;
                    case "week":
                    case "wk":
                    case "ww":
                        type = DatePartType.Week;
                        break;
                    case "weekday":
                    case "dw":
                    case "w":
                        type = DatePartType.WeekDay;
                        break;
                    case "hour":
                    case "hh":
                        type = DatePartType.Hour;
                        break;
                    case "minute":
                    case "mi":
                    case "n":
                        type = DatePartType.Minute;
                        break;
                    case "second":
                    case "ss":
                    case "s":
                        type = DatePartType.Second;
                        break;
                    case "millisecond":
                    case "ms":
                        type = DatePartType.Millisecond;
                        break;
                    default:
                        Logger.Warn("DateAdd function couldn't parse datePart text: " + datePart);
                        args.Result = string.Empty;
                        return;
                }

                DateAdd(type, args, textResolver, "DateAdd", true, evtCollection);
            }
            else
            {
                Logger.Warn("Incorrect number of parameters passed to DateAdd function.");
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// Shared by DATEADD and the ADDxxx functions. firstArgIsDatePart says whether parameter 0
        /// is the part name (three parameters) or the date (two parameters). Failures log and leave
        /// the preset empty string; success stores a DateTime.
        /// </summary>
        private void DateAdd(DatePartType datePart, FunctionArgs args, ITextResolver textResolver, string functionName, bool firstArgIsDatePart, IMCPSystemEventCollection evtCollection)
        {
            args.Result = string.Empty;

            if (args.Parameters.Length != (firstArgIsDatePart ? 3 : 2))
            {
                Logger.Warn("Incorrect number of parameters passed to " + functionName + " function.");
                return;
            }

            string paramText = EvaluateExpression(args.Parameters[firstArgIsDatePart ? 1 : 0], textResolver, evtCollection);
            if (string.IsNullOrEmpty(paramText))
            {
                return;
            }
            DateTime date;
            if (!DateTextConverter.TryParse(paramText, true, textResolver.Container.Context, out date))
            {
                Logger.Warn(functionName + " function couldn't parse date text: " + paramText);
                return;
            }

            string intervalText = EvaluateExpression(args.Parameters[firstArgIsDatePart ? 2 : 1], textResolver, evtCollection);
            int number;
            double numDays;
            // Year, Quarter, Month and WeekDay need an integer interval, so addMonths(date, 1.5)
            // fails the int parse and returns empty. The other parts accept fractions:
            // addDays(date, 1.5) moves 36 hours.
            if (datePart <= DatePartType.Month || datePart == DatePartType.WeekDay)
            {
                if (!int.TryParse(intervalText, out number))
                {
                    Logger.Warn(functionName + " function couldn't parse integer interval text: " + intervalText);
                    return;
                }
                numDays = 0;
            }
            else
            {
                if (!double.TryParse(intervalText, out numDays))
                {
                    Logger.Warn(functionName + " function couldn't parse double interval text: " + intervalText);
                    return;
                }
                number = 0;
            }

            DateTime result;
            switch (datePart)
            {
                case DatePartType.Year:
                    result = date.AddYears(number);
                    break;
                case DatePartType.Quarter:
                    // A quarter is three months, so an interval of 2 adds six months.
                    result = date.AddMonths(number * 3);
                    break;
                case DatePartType.Month:
                    result = date.AddMonths(number);
                    break;
                case DatePartType.Day:
                    result = date.AddDays(numDays);
                    break;
                case DatePartType.Week:
                    result = date.AddDays(numDays * 7);
                    break;
                case DatePartType.WeekDay:
                    result = AddWeekDays(date, number);
                    break;
                case DatePartType.Hour:
                    result = date.AddHours(numDays);
                    break;
                case DatePartType.Minute:
                    result = date.AddMinutes(numDays);
                    break;
                case DatePartType.Second:
                    result = date.AddSeconds(numDays);
                    break;
                case DatePartType.Millisecond:
                    result = date.AddMilliseconds(numDays);
                    break;
                default:
                    result = date;
                    Logger.Error("Unexpected DatePartType value: " + datePart + ". Ignoring.");
                    break;
            }

            // The result stays a DateTime. When it is the outermost value, EvaluateExpression
            // formats it with the current culture. Nested in another function, that text is parsed
            // again by DateTextConverter.
            args.Result = result;
        }

        /// <summary>
        /// Steps one calendar day at a time in the interval's direction and counts only days that
        /// are not Saturday, Sunday or IsHoliday. Adding 1 to a Friday passes Saturday and Sunday
        /// and stops on Monday. Subtracting 1 from a Monday reaches the previous Friday. An
        /// interval of 0 returns the date unchanged.
        /// </summary>
        static DateTime AddWeekDays(DateTime dt, int value)
        {
            var daysPerUnitSign = (value < 0 ? -1 : 1);

            while (value != 0)
            {
                dt = dt.AddDays(daysPerUnitSign);
                if (dt.DayOfWeek != DayOfWeek.Saturday && dt.DayOfWeek != DayOfWeek.Sunday && !IsHoliday(dt))
                {
                    value -= daysPerUnitSign;
                }
            }

            return dt;
        }

        /// <summary>
        /// Returns false for every date, so AddWeekDays skips only weekends.
        /// </summary>
        static bool IsHoliday(DateTime dt)
        {
            return false;
        }

        /// <summary>
        /// FROMUNIXTIME(seconds[, format]) converts whole seconds with TimeUtil.FromUnixTimeSeconds
        /// and formats the local time, using 's' by default. Non-integer text such as '1.5' fails
        /// the long parse and yields an empty string.
        /// </summary>
        private void EvaluateFromUnixTime(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length != 1 && args.Parameters.Length != 2)
            {
                Logger.Warn(" Incorrect parameter count in FromUnixTime");
                args.Result = string.Empty;
                return;
            }

            string seconds = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
            long time;
            if (long.TryParse(seconds, out time))
            {
                var result = TimeUtil.FromUnixTimeSeconds(time);
                string format = args.Parameters.Length == 1 ? "s" : EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
                args.Result = result.LocalDateTime.ToString(format);
            }
            else
            {
                LogParameterParseError("FromUnixTime", 0, seconds);
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// TOUNIXTIME(date) parses the text with DateTextConverter and returns
        /// TimeUtil.ToUnixTimeSeconds of it, or an empty string when parsing fails.
        /// </summary>
        private void EvaluateToUnixTime(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length != 1)
            {
                LogIncorrectParameterCount("ToUnixTime");
                args.Result = string.Empty;
                return;
            }

            string paramText = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);       
            DateTime date;
            if (DateTextConverter.TryParse(paramText, true, textResolver.Container.Context, out date))
            {
                args.Result = TimeUtil.ToUnixTimeSeconds(date);
            }
            else
            {
                LogParameterParseError("ToUnixTime", 0, paramText);
                args.Result = string.Empty;
            }
        }

        /// <summary>
        /// TRIM(text) removes leading and trailing white space, treating null as empty.
        /// </summary>
        private void EvaluateTrim(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length != 1)
            {
                LogIncorrectParameterCount("Trim");
                args.Result = string.Empty;
                return;
            }

            string originalText = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
            args.Result = (originalText ?? string.Empty).Trim();
        }

        /// <summary>
        /// REPLACE(text, pattern, replacement[, options]) performs a regex replace. Without a 'g'
        /// in the option text only the first match is replaced: replace('aaa','a','b') gives 'baa',
        /// while the options 'g' give 'bbb'. Other option letters go through
        /// Text.PerlStyleRegexOptions.
        /// </summary>
        private void EvaluateReplace(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length != 3 && args.Parameters.Length != 4)
            {
                LogIncorrectParameterCount("Replace");
                args.Result = string.Empty;
                return;
            }

            string originalText = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
            string pattern = EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
            string replacement = EvaluateExpression(args.Parameters[2], textResolver, evtCollection);
            RegexOptions options;
            bool globalReplace = false;
            if (args.Parameters.Length == 4)
            {
                var optionText = EvaluateExpression(args.Parameters[3], textResolver, evtCollection);
                options = Text.PerlStyleRegexOptions(optionText);
                globalReplace = optionText.Contains("g");
            }
            else
            {
                options = RegexOptions.None;
            }
            var regex = new Regex(pattern, options);
            args.Result = globalReplace ? regex.Replace(originalText, replacement) : regex.Replace(originalText, replacement, 1);
        }

        /// <summary>
        /// INT(text[, format]) pulls the first integer out of the text with ExtractInt. It returns
        /// a long, or the long formatted with the given .NET numeric format, so int('x42', '000')
        /// gives '042'.
        /// </summary>
        private void EvaluateInt(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length != 1 && args.Parameters.Length != 2)
            {
                LogIncorrectParameterCount("Int");
                args.Result = string.Empty;
                return;
            }

            string paramText = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
            long intValue = ExtractInt(paramText);
            if (args.Parameters.Length > 1)
            {
                string formatText = EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
                args.Result = intValue.ToString(formatText);
            }
            else
            {
                args.Result = intValue;
            }
        }

        /// <summary>
        /// Text without a usable integer, or one too large for a long, yields 0; only the overflow
        /// case logs a warning.
        /// </summary>
        static long ExtractInt(string text)
        {
            string extractedText = ExtractIntText(text);
            long result;
            if (string.IsNullOrEmpty(extractedText))
            {
                result = 0;
            }
            else if (!long.TryParse(extractedText, out result))
            {
                Logger.WarnFormat("Markup int function failed to parse integer from \"{0}\". Returning zero.", text);
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Returns the first signed run of digits in the text, or empty text. 'abc-42xyz' gives
        /// '-42' and '$12.9' gives '12', since '.' ends the run.
        /// </summary>
        static string ExtractIntText(string text)
        {
            // Only an upper-case 'E' followed by a sign triggers this path. The double is cast to
            // long, which drops the fraction, so '1.5E+3' gives '1500'. If the parse fails, the
            // plain digit scan below runs instead.
            if (text.Contains("E+") || text.Contains("E-"))
            {
                // Parse with scientific notation recognition.
                double doubleResult = 0;
                if (double.TryParse(text, out doubleResult))
                {
                    return ((long) doubleResult).ToString();
                }
            }

            char positiveSign = PositiveSign;
            char negativeSign = NegativeSign;

            // Advance to the beginning of the number.
            int startIndex = 0;
            // Stops at the first digit or sign of the current culture. With none present,
            // startIndex ends at text.Length.
            for (; startIndex < text.Length; startIndex++)
            {
                char c = text[startIndex];
                if (Char.IsDigit(c) || c == positiveSign || c == negativeSign)
                {
                    break;
                }
            }

            // The character at startIndex is always included, so a leading sign is kept and only
            // digits may follow it.
            int endIndex = startIndex + 1;
            for (; endIndex < text.Length && Char.IsDigit(text[endIndex]); endIndex++) ;
            // This clamp handles text without any digit or sign, where endIndex starts at
            // text.Length + 1. The Substring below then returns empty text instead of throwing.
            if (endIndex > text.Length)
            {
                endIndex = text.Length;
            }

            var extractedText = text.Substring(startIndex, endIndex - startIndex);
            // A sign with no digits after it, as in '-x5', counts as no number even if digits
            // appear later.
            if (extractedText.Length == 1 && !Char.IsDigit(extractedText[0]))
            {
                return string.Empty;
            }
            return extractedText;
        }

        /// <summary>
        /// FLOAT(text[, format]) extracts the first decimal number with ExtractFloat. It formats
        /// the double with the given format, or otherwise with DoubleConverter.ToExactString.
        /// </summary>
        private void EvaluateFloat(FunctionArgs args, ITextResolver textResolver, IMCPSystemEventCollection evtCollection)
        {
            if (args.Parameters.Length != 1 && args.Parameters.Length != 2)
            {
                LogIncorrectParameterCount("Float");
                args.Result = string.Empty;
                return;
            }

            string paramText = EvaluateExpression(args.Parameters[0], textResolver, evtCollection);
            double floatValue = ExtractFloat(paramText);
            if (args.Parameters.Length > 1)
            {
                string formatText = EvaluateExpression(args.Parameters[1], textResolver, evtCollection);
                args.Result = floatValue.ToString(formatText);
            }
            else
            {
                args.Result = DoubleConverter.ToExactString(floatValue);
            }
        }

        /// <summary>
        /// As ExtractInt, but with a double: no number gives 0, and text that double.TryParse
        /// rejects logs a warning and gives 0.
        /// </summary>
        static double ExtractFloat(string text)
        {
            string extractedText = ExtractFloatText(text);
            double result;
            if (string.IsNullOrEmpty(extractedText))
            {
                result = 0;
            }
            else if (!double.TryParse(extractedText, out result))
            {
                Logger.WarnFormat("Markup float function failed to parse double from \"{0}\". Returning zero.", text);
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Returns the first number in the text, with an optional sign and at most one decimal
        /// separator of the current culture. 'Price: 3.50 USD' gives '3.50', '.5' gives '.5', and
        /// '1.2.3' stops at the second separator, giving '1.2'.
        /// </summary>
        static string ExtractFloatText(string text)
        {
            if (text.Contains("E+") || text.Contains("E-"))
            {
                // Parse with scientific notation recognition.
                double doubleResult = 0;
                // Scientific notation is parsed whole and rewritten by
                // DoubleConverter.ToExactString, so the digit scan below never sees the exponent.
                if (double.TryParse(text, out doubleResult))
                {
                    return DoubleConverter.ToExactString(doubleResult);
                }
            }

            char positiveSign = PositiveSign;
            char negativeSign = NegativeSign;
            char decimalSeparator = DecimalSeparator;

            // Advance to the beginning of the number.
            int startIndex = 0;
            bool hasDecimalSeparator = false;
            for (; startIndex < text.Length; startIndex++)
            {
                char c = text[startIndex];
                // A leading separator starts the number and is remembered, so a second separator
                // later ends it.
                if (c == decimalSeparator)
                {
                    hasDecimalSeparator = true;
                    break;
                }
                if (Char.IsDigit(c) || c == positiveSign || c == negativeSign)
                {
                    break;
                }
            }

            // Digits and one separator extend the number; any other character, or a second
            // separator, ends it.
            int endIndex = startIndex + 1;
            for (; endIndex < text.Length; endIndex++)
            {
                char c = text[endIndex];
                if (c == decimalSeparator)
                {
                    if (hasDecimalSeparator)
                    {
                        break;
                    }
                    hasDecimalSeparator = true;
                }
                else if (Char.IsDigit(c))
                {
                    continue;
                }
                else
                {
                    break;
                }
            }
            if (endIndex > text.Length)
            {
                endIndex = text.Length;
            }

            var extractedText = text.Substring(startIndex, endIndex - startIndex);
            // A lone sign or separator counts as no number, so FLOAT('.') gives 0.
            if (extractedText.Length == 1 && !Char.IsDigit(extractedText[0]))
            {
                return string.Empty;
            }
            return extractedText;
        }

        /// <summary>
        /// The current culture's negative sign, or '-' when that sign is not a single character,
        /// since the scans compare single chars. PositiveSign and DecimalSeparator below fall back
        /// the same way, to '+' and '.'.
        /// </summary>
        private static char NegativeSign
        {
            get
            {
                string signText = CultureInfo.CurrentCulture.NumberFormat.NegativeSign;
                if (signText.Length != 1)
                {
                    return '-';
                }
                return signText[0];
            }
        }

        private static char PositiveSign
        {
            get
            {
                string signText = CultureInfo.CurrentCulture.NumberFormat.PositiveSign;
                if (signText.Length != 1)
                {
                    return '+';
                }
                return signText[0];
            }
        }

        private static char DecimalSeparator
        {
            get
            {
                string signText = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                if (signText.Length != 1)
                {
                    return '.';
                }
                return signText[0];
            }
        }

        /// <summary>
        /// Turns resolved text into the most specific value NCalc can compute with. Integer text
        /// becomes a long, so '007' arrives as 7. Other number text becomes a double. Date text
        /// becomes a sortable 's' string. Anything else stays text, and empty or null input becomes
        /// the empty string.
        /// </summary>
        private static object ParsableValue(string value, IPlayerContext context)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            DateTime dateTimeValue;
            double doubleValue;
            long longValue;

            if (long.TryParse(value, out longValue))
            {
                return longValue;
            }

            if (double.TryParse(value, out doubleValue))
            {
                return doubleValue;
            }

            if (DateTextConverter.TryParse(value, false, context, out dateTimeValue))
            {
                return dateTimeValue.ToString("s");
            }

            return value;
        }


        /// <summary>
        /// Lists the field names used in plain field tags, trimmed, in order of appearance and with
        /// duplicates kept. '{a} {b|_upper} {a}' gives a, b, a. Directive, iif, exp and JSON
        /// matches add nothing, and neither do tags inside a JSON block.
        /// </summary>
        public virtual IList<string> FieldNames(string text)
        {
            var fieldNames = new List<string>();
            for (var match = MarkupParser.TagMatcher.Match(text); 
                match.Success;
                match = match.NextMatch())
            {
                var fieldGroup = match.Groups[GroupNameFieldName];
                if (fieldGroup.Success)
                {
                    string fieldName = fieldGroup.Value.Trim();
                    fieldNames.Add(fieldName);
                }
            }
            return fieldNames;
        }

        /// <summary>
        /// Convenience overload that passes -1 as the starting row index and no converters, and
        /// returns the collected events.
        /// </summary>
        public string Value(string text, ITextResolver textResolver, out IMCPSystemEventCollection evtCollection, 
            bool searchInnerMatches = false) // searchInnerMatches allows the method to evaluate text inside of a {} match as a separate directive
        {
            int offset = -1;
            return Value(text, textResolver, ref offset, out evtCollection, null, searchInnerMatches);
        }


        /// <summary>
        /// As above but discards the event collection.
        /// </summary>
        public string Value(string text, ITextResolver textResolver,
            bool searchInnerMatches = false) // searchInnerMatches allows the method to evaluate text inside of a {} match as a separate directive
        {
            int offset = -1;
            IMCPSystemEventCollection evtCollection;
            return Value(text, textResolver, ref offset, out evtCollection, null, searchInnerMatches);
        }

        /// <summary>
        /// Lets the caller supply and read back the row index that LiveDataEvaluator updates.
        /// </summary>
        public string Value(string text, ITextResolver textResolver, ref int index,
            bool searchInnerMatches = false) // searchInnerMatches allows the method to evaluate text inside of a {} match as a separate directive
        {
            IMCPSystemEventCollection evtCollection;
            return Value(text, textResolver, ref index, out evtCollection, null, searchInnerMatches);
        }

        /// <summary>
        /// Main expansion loop. Text between tags is copied unchanged. Each tag's value is appended
        /// in its place, and events from every tag are merged into one collection returned through
        /// evtCollection. converters are attached to each FieldData so LiveDataEvaluator can apply
        /// them.
        /// </summary>
        public string Value(string text, ITextResolver textResolver, ref int index,
            out IMCPSystemEventCollection evtCollection, IEnumerable<TextConverter> converters = null,
            bool searchInnerMatches = false) // searchInnerMatches allows the method to evaluate text inside of a {} match as a separate directive
        {
            // For null or empty text the method returns before the assignment at the end, so
            // callers then receive a null collection. CombineCollections tolerates that.
            evtCollection = null;
            var eventCollection = new RENRORIXSystemEventCollection();
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            var result = new StringBuilder();
            int prevIndex = 0;
            Match match = TagMatcher.Match(text);
            var innerText = text;
            var matchedFields = false;
            while (match.Success)
            {
                matchedFields = true;
                // Copies the literal text between the previous tag and this one. It is read from
                // innerText because the search may have moved into a JSON block.
                result.Append(innerText.Substring(prevIndex, match.Index - prevIndex));
                prevIndex = match.Index + match.Length;

                bool matchProcessed = false;
                var dirGroup = match.Groups[GroupNameDirective];
                var iifGroup = match.Groups[GroupNameIif];
                var expGroup = match.Groups[GroupNameExp];
                var fieldGroup = match.Groups[GroupNameFieldName];
                string evaluationText;
                IMCPSystemEventCollection directiveEvtCollection = null;
                if (dirGroup.Success)
                {
                    FieldData fieldData = DirectiveValue(dirGroup.Value);
                    fieldData.Converters = converters;
                    // The row index is passed by reference, so each tag resolved here can move it
                    // for the tags after it.
                    string fieldValue = LiveDataEvaluator.FieldDataValue(fieldData, textResolver, ref index, out directiveEvtCollection);
                    evaluationText = FormattedText(match, fieldValue, textResolver.Container.Context);
                }
                else if (iifGroup.Success)
                {
                    // The iif and exp helpers add their own inner events straight into
                    // eventCollection. directiveEvtCollection holds only the events from resolving
                    // their result.
                    var fieldData = IifValue(iifGroup.Value, textResolver, eventCollection);
                    fieldData.Converters = converters;
                    string fieldValue = LiveDataEvaluator.FieldDataValue(fieldData, textResolver, ref index, out directiveEvtCollection);
                    evaluationText = FormattedText(match, fieldValue, textResolver.Container.Context);
                }
                else if (expGroup.Success)
                {
                    var fieldData = ExpValue(expGroup.Value, textResolver, eventCollection);
                    fieldData.Converters = converters;
                    string fieldValue = LiveDataEvaluator.FieldDataValue(fieldData, textResolver, ref index, out directiveEvtCollection);
                    evaluationText = FormattedText(match, fieldValue, textResolver.Container.Context);
                }
                else if (fieldGroup.Success)
                {
                    // Plain field tags, including the '*' all-values form, go through
                    // FieldNameValue, which also applies the format.
                    evaluationText = FieldNameValue(match, textResolver, ref index, out directiveEvtCollection, converters);
                }
                else
                {
                    // Only a JSON-like match sets no named group. Its text is kept literally.
                    evaluationText = innerText.Substring(match.Index, match.Length);
                    matchProcessed = true;
                }

                // With searchInnerMatches, the search restarts inside the JSON match, one
                // character past its opening brace. For '{"a": "{name}"}' the inner '{name}' is
                // expanded and the braces and key are kept, giving '{"a": "Bob"}' when name is
                // Bob.
                if (searchInnerMatches && matchProcessed)
                {
                    prevIndex = 0;
                    innerText = innerText.Substring(match.Index);
                    match = TagMatcher.Match(innerText, 1);
                }
                else
                {
                    if (directiveEvtCollection != null)
                    {
                        eventCollection.Add(directiveEvtCollection);
                    }
                
                    result.Append(evaluationText);
                    match = match.NextMatch();
                }
            }

            // When the text has no tags at all, the caller's index is reset to 0. Otherwise it
            // keeps the value LiveDataEvaluator left.
            if (!matchedFields)
            {
                index = 0;
            }
            result.Append(innerText.Substring(prevIndex));

            evtCollection = eventCollection;

            return result.ToString();
        }

        /// <summary>
        /// Resolves a plain field tag and applies its format. A name starting with '*' joins all of
        /// the field's values. Any other name yields one value for the current row index. A blank
        /// name yields empty text.
        /// </summary>
        private static string FieldNameValue(Match tagMatch, ITextResolver textResolver, ref int index, out IMCPSystemEventCollection evtCollection, IEnumerable<TextConverter> converters = null)
        {
            evtCollection = null;
            string fieldText;
            var fieldData = new FreeFormFieldData();
            if (converters != null)
            {
                fieldData.Converters = converters;
            }
            string fieldName = tagMatch.Groups[GroupNameFieldName].Value.Trim();
            if (fieldName.Length > 0)
            {
                // '{*tag}' joins every value with '|'. '{*tag(; )}' uses the text between the
                // parentheses, here '; ', as the separator. Without a closing paren the whole
                // remainder, '(' included, is taken as the field name.
                if (fieldName[0] == '*') // * means return all values separated by pipe char.
                {
                    string remainderName = fieldName.Substring(1);
                    string completeFieldName;
                    string separatorText;
                    int parenIndex = remainderName.IndexOf('(');
                    if (parenIndex >= 0)
                    {
                        // special case where user can pass in a separator like this field(_separatorText)
                        int closingParenIndex = remainderName.IndexOf(')', parenIndex);
                        if (closingParenIndex > parenIndex)
                        {
                            completeFieldName = remainderName.Substring(0, parenIndex);
                            separatorText = remainderName.Substring(parenIndex + 1, closingParenIndex - parenIndex - 1);
                        }
                        else
                        {
                            completeFieldName = remainderName;
                            separatorText = "|";
                        }
                    }
                    else
                    {
                        completeFieldName = remainderName;
                        separatorText = "|";
                    }

                    fieldData.FieldName = completeFieldName;
                    // This path reads all values from the container without the row index and
                    // leaves evtCollection null.
                    var values = LiveDataEvaluator.FieldDataAllValues(fieldData, textResolver.Container);
                    // The format is applied to each value before joining, so '{*tag|_upper}'
                    // upper-cases each item.
                    var formattedValues = values.Select(value => FormattedText(tagMatch, value, textResolver.Container.Context));
                    fieldText = String.Join(separatorText, formattedValues);
                }
                else
                {
                    fieldData.FieldName = fieldName;
                    string eventText = LiveDataEvaluator.FieldDataValue(fieldData, textResolver, ref index, out evtCollection);
                    // A missing value is formatted as empty text rather than passed on as null.
                    if (eventText == null)
                    {
                        eventText = string.Empty;
                    }
                    fieldText = FormattedText(tagMatch, eventText, textResolver.Container.Context);
                }
            }
            else
            {
                fieldText = string.Empty;
            }
            return fieldText;
        }

        /// <summary>
        /// Adds coll2Add into coll1 only when both exist, so null collections from empty input or
        /// unevaluated parts are ignored.
        /// </summary>
        public void CombineCollections(IMCPSystemEventCollection coll1, IMCPSystemEventCollection coll2Add)
        {
		    if (coll1 != null && coll2Add != null)
		    {
			    coll1.Add(coll2Add);
		    }
        }

        /// <summary>
        /// Applies a tag's '|format' text. Exact lower-case keywords such as _encode, _decode,
        /// _htmlencode, _htmldecode, _trim, _lower and _upper select fixed transforms. _mid(...),
        /// _num(...) and s/... take arguments. Any other text is tried as a date format. Without a
        /// format group the text is returned unchanged.
        /// </summary>
        private static string FormattedText(Match tagMatch, string text, IPlayerContext context)
        {
            var formatGroup = tagMatch.Groups[GroupNameFormat];
            if (formatGroup.Success)
            {
                if (formatGroup.Value == "_encode")
                {
                    text = Uri.EscapeDataString(text);
                }
                else if (formatGroup.Value == "_decode")
                {
                    text = Uri.UnescapeDataString(text);
                }

                else if (formatGroup.Value == "_htmlencode")
                {
                    text = WebUtility.HtmlEncode(text);
                }
                else if (formatGroup.Value == "_htmldecode")
                {
                    text = WebUtility.HtmlDecode(text);
                }

                else if (formatGroup.Value == "_trim")
                {
                    text = text.Trim();
                }

                else if (formatGroup.Value.StartsWith("_mid(") && formatGroup.Value[formatGroup.Value.Length - 1] == ')')
                {
                    string[] parts = formatGroup.Value.Substring(5, formatGroup.Value.Length - 6).Split(',');
                    if (parts.Length >= 2)
                    {
                        string startIndexText = parts[0];
                        string lengthText = parts[1];
                        int startIndex, length;
                        if (int.TryParse(startIndexText, out startIndex) && int.TryParse(lengthText, out length))
                        {
                            try
                            {
                                text = text.Substring(startIndex, length);
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                text = string.Empty;
                            }
                        }
                    }
                    else if (parts.Length == 1)
                    {
                        string startIndexText = parts[0];
                        int startIndex;
                        if (int.TryParse(startIndexText, out startIndex))
                        {
                            try
                            {
                                text = text.Substring(startIndex);
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                text = string.Empty;
                            }
                        }
                    }
                }
                else if (formatGroup.Value.StartsWith("_num(") && formatGroup.Value[formatGroup.Value.Length - 1] == ')')
                {
                    string numFormatText = formatGroup.Value.Substring("_num(".Length, formatGroup.Value.Length - "_num(".Length - 1);
                    double value;
                    if (double.TryParse(text, out value))
                    {
                        text = value.ToString(numFormatText);
                    }
                }
                else if (formatGroup.Value.StartsWith("s/"))
                {
                    string replaceWith;
                    var regex = Text.PerlStyleRegex(formatGroup.Value, out replaceWith);
                    if (regex == null)
                    {
                        Logger.Warn("Couldn't understand regular expression: " + formatGroup.Value);
                        text = string.Empty;
                    }
                    else
                    {
                        text = regex.Replace(text, replaceWith);
                    }
                }
                else if (formatGroup.Value == "_lower")
                {
                    text = text.ToLower();
                }
                else if (formatGroup.Value == "_upper")
                {
                    text = text.ToUpper();
                }
                else
                {
                    // Fallback: the format text is handed to DateTextConverter as a date format,
                    // as in '{when|yyyy}'. When conversion fails, the text passes through
                    // unchanged.
                    string convertedText;
                    var textConverter = new DateTextConverter { Format = formatGroup.Value };
                    if (textConverter.TryConvert(text, true, context, out convertedText))
                    {
                        text = convertedText;
                    }
				}
			}
            return text;
        }

        /// <summary>
        /// Warning helpers for function evaluation. The parse-error forms report the function name,
        /// the zero-based parameter index and the offending text, and optionally a parameter name.
        /// </summary>
        private static void LogIncorrectParameterCount(string functionName)
        {
            Logger.WarnFormat("Markup: Incorrect number of parameters passed to {0} function.", functionName);
        }

        private void LogParameterParseError(string functionName, int parameterIndex, string parameterText)
        {
            Logger.WarnFormat("Markup: {0} function couldn't parse parameter[{1}]: \"{2}\".", functionName, parameterIndex, parameterText);
        }

        private void LogParameterParseError(string functionName, int parameterIndex, string parameterText, string parameterName)
        {
            Logger.WarnFormat("Markup: {0} function couldn't parse {1} parameter[{2}]: \"{3}\".", functionName, parameterName, parameterIndex, parameterText);
        }

        private void LogEvaluationError(string functionName, Exception ex)
        {
            var message = string.Format("Markup: {0} function could not be evaluated.", functionName);
            Logger.Warn(message, ex);
        }
    }
}
