/*
 * Declares two enums: what CSV parsing does with a missing field, and how it reacts to a parse
 * error.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;


namespace LumenWorks.Framework.IO.Csv {
    public enum MissingFieldAction {
        ParseError,
        ReplaceByEmpty,
        ReplaceByNull
    }

    public enum ParseErrorAction {
        RaiseEvent,
        AdvanceToNextLine,
        ThrowException
    }

}
