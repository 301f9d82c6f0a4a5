using System;
using System.Collections.Generic;
using System.Text;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Download;
using static Logging;

namespace Signage {
  /// <summary>
  /// Runs a behaviour script on a script handler. A script is a list of calls such as
  /// <c>Player.SetVariable(Name, "a value"); Region.PlayContent(Logo)</c>, separated by semicolons
  /// or line breaks. The part before the last dot is the call's target, the rest its method;
  /// arguments are split on commas outside quotes and brackets, quotes are removed and each
  /// argument is resolved as markup text.
  /// </summary>
  public class ScriptExecutor {
    private readonly string _Script;
    private readonly IScriptHandler _Handler;

    public ScriptExecutor(string script, IScriptHandler handler) {
      _Script = script;
      _Handler = handler;
    }

    /// <summary>
    /// Executes every statement in order; returns true when the handler accepted all of them. A
    /// statement that cannot be read is logged and skipped.
    /// </summary>
    public bool Execute(ITextResolver resolver) {
      if (_Handler == null || string.IsNullOrWhiteSpace(_Script))
        return false;

      bool result = true;
      foreach (string text in SplitStatements(_Script)) {
        ScriptStatement statement = ScriptStatement.Parse(text);
        if (statement == null) {
          Logger.Warn($"ScriptExecutor: cannot read the script statement \"{text}\".");
          result = false;
          continue;
        }
        if (resolver != null)
          statement.ResolveArgs(resolver);
        try {
          result &= HandlerFor(statement.Target).Execute(statement);
        } catch (Exception e) {
          Logger.Error($"ScriptExecutor: statement \"{text}\" failed.", e);
          result = false;
        }
      }
      return result;
    }

    /// <summary>
    /// Splits the script on semicolons and line breaks outside quotes; blank parts and comment
    /// lines starting with // are dropped.
    /// </summary>
    /// <summary>
    /// The handler that the target's first name calls for, found upwards from the given handler:
    /// a content's region ("Region"), the region's template ("Template") and the template's
    /// playlist ("Player"). Other targets, and a chain that ends early, stay with the handler reached.
    /// </summary>
    private IScriptHandler HandlerFor(string target) {
      string level = target.Split('.')[0];
      bool region = level.Equals("Region", StringComparison.OrdinalIgnoreCase);
      bool template = level.Equals("Template", StringComparison.OrdinalIgnoreCase);
      bool player = level.Equals("Player", StringComparison.OrdinalIgnoreCase);
      IScriptHandler handler = _Handler;
      if ((region || template || player) && handler is Contents.ContentScriptHandler content && content.HostRegionPlayer != null)
        handler = content.HostRegionPlayer;
      if ((template || player) && handler is IRegionScriptHandler regionHandler && regionHandler.TemplatePlayer != null)
        handler = regionHandler.TemplatePlayer;
      if (player && handler is ITemplateScriptHandler templateHandler && templateHandler.PlaylistPlayer != null)
        handler = templateHandler.PlaylistPlayer;
      return handler;
    }

    internal static List<string> SplitStatements(string script) {
      var statements = new List<string>();
      var current = new StringBuilder();
      char quote = '\0';
      for (int i = 0; i < script.Length; i++) {
        char c = script[i];
        if (quote != '\0') {
          if (c == '\\' && i + 1 < script.Length) {
            current.Append(c).Append(script[++i]);
            continue;
          }
          if (c == quote)
            quote = '\0';
          current.Append(c);
        } else if (c == '"' || c == '\'') {
          quote = c;
          current.Append(c);
        } else if (c == ';' || c == '\n' || c == '\r') {
          AddStatement(statements, current.ToString());
          current.Clear();
        } else {
          current.Append(c);
        }
      }
      AddStatement(statements, current.ToString());
      return statements;
    }

    private static void AddStatement(List<string> statements, string text) {
      text = text.Trim();
      if (text.Length > 0 && !text.StartsWith("//", StringComparison.Ordinal))
        statements.Add(text);
    }
  }

  /// <summary>
  /// One call of a behaviour script: target, method and arguments.
  /// </summary>
  public class ScriptStatement : IScriptStatement {
    public string Target { get; private set; }
    public string Method { get; private set; }
    public string[] Args { get; private set; }

    public ScriptStatement(string target, string method, string[] args) {
      Target = target ?? string.Empty;
      Method = method ?? string.Empty;
      Args = args ?? new string[0];
    }

    public bool MethodEquals(string method) {
      return string.Equals(Method, method, StringComparison.OrdinalIgnoreCase);
    }

    public bool ArgCountEquals(int count) {
      return Args.Length == count;
    }

    public override string ToString() {
      return (Target.Length > 0 ? Target + "." : string.Empty) + Method + "(" + string.Join(", ", Args) + ")";
    }

    internal void ResolveArgs(ITextResolver resolver) {
      for (int i = 0; i < Args.Length; i++) {
        if (!string.IsNullOrEmpty(Args[i]))
          Args[i] = resolver.MarkupValue(Args[i]);
      }
    }

    /// <summary>
    /// Reads "Target.Method(arg, ...)"; the brackets may be left out when there are no arguments.
    /// Returns null when the text has no method name or its brackets do not close.
    /// </summary>
    public static ScriptStatement Parse(string text) {
      if (string.IsNullOrWhiteSpace(text))
        return null;
      text = text.Trim();

      string call = text;
      string argText = null;
      int open = text.IndexOf('(');
      if (open >= 0) {
        if (text[text.Length - 1] != ')')
          return null;
        call = text.Substring(0, open).Trim();
        argText = text.Substring(open + 1, text.Length - open - 2);
      }

      int dot = call.LastIndexOf('.');
      string target = dot >= 0 ? call.Substring(0, dot).Trim() : string.Empty;
      string method = dot >= 0 ? call.Substring(dot + 1).Trim() : call;
      if (method.Length == 0)
        return null;

      return new ScriptStatement(target, method, SplitArgs(argText));
    }

    /// <summary>
    /// Writes text as one quoted argument that Parse gives back unchanged: a "b", c is written as
    /// "a \"b\", c". Null is written as an empty argument.
    /// </summary>
    public static string QuoteArg(string text) {
      return "\"" + (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    private static string[] SplitArgs(string argText) {
      var args = new List<string>();
      if (string.IsNullOrWhiteSpace(argText))
        return args.ToArray();

      var current = new StringBuilder();
      char quote = '\0';
      bool quoted = false;
      int depth = 0;
      for (int i = 0; i < argText.Length; i++) {
        char c = argText[i];
        if (quote != '\0') {
          if (c == '\\' && i + 1 < argText.Length && (argText[i + 1] == quote || argText[i + 1] == '\\')) {
            current.Append(argText[++i]);
          } else if (c == quote) {
            quote = '\0';
          } else {
            current.Append(c);
          }
        } else if ((c == '"' || c == '\'') && current.ToString().Trim().Length == 0) {
          current.Clear();
          quote = c;
          quoted = true;
        } else if (c == '(' || c == '[' || c == '{') {
          depth++;
          current.Append(c);
        } else if ((c == ')' || c == ']' || c == '}') && depth > 0) {
          depth--;
          current.Append(c);
        } else if (c == ',' && depth == 0) {
          args.Add(quoted ? current.ToString() : current.ToString().Trim());
          current.Clear();
          quoted = false;
        } else if (!quoted) {
          current.Append(c);
        }
      }
      args.Add(quoted ? current.ToString() : current.ToString().Trim());
      return args.ToArray();
    }
  }
}
