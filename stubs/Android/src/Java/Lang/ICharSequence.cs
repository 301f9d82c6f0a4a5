// Stand-in for Java.Lang.ICharSequence: a readable run of characters.
namespace Java.Lang
{
    public partial interface ICharSequence
    {
        int Length();
        char CharAt(int index);
    }
}
