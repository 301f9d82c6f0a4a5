// Stand-in for Android.Text.InputTypes, ITextWatcher and IEditable: kinds of text input and edit notifications.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        TextVariationUri = 16,
        TextVariationEmailAddress = 32,
        NumberVariationPassword = 16,
        TextVariationPassword = 128,
        TextVariationVisiblePassword = 144,
        TextVariationWebEmailAddress = 208,
    }

    public partial interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public partial interface IEditable : Java.Lang.ICharSequence, IEnumerable<char>
    {
    }
}
