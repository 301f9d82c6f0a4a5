/*
 * A free-form item that is bound to a record field by name, with a flag for reading from the
 * master record. The field name also serves as its display text.
 */
using System;
using ContentManager.Util;

namespace ContentManager.DataModel {
  public class FreeFormFieldData : FreeFormItemData {
    private string _fieldName;

    private bool _useMasterRecord;

    [ExternalProperty("property_fieldName")]
    public virtual string FieldName {
      get => _fieldName;
      set => _fieldName = value;
    }

    [ExternalProperty("property_useMasterRecord")]
    public virtual bool UseMasterRecord {
        get => _useMasterRecord;
        set => _useMasterRecord = value;
    }

    // ReSharper disable once NotNullMemberIsNotInitialized
    public FreeFormFieldData() { }

    public override Boolean Equals(Object obj)
    {
      // Anything that is not a FreeFormFieldData, including null, is unequal. Otherwise the base
      // members, FieldName and UseMasterRecord must all match.
      FreeFormFieldData item = obj as FreeFormFieldData;
      if (item == null) {
        return false;
      }

      return base.Equals(obj)
        && EqualsHelpers.ObjectEquals(FieldName, item.FieldName)
        && UseMasterRecord == item.UseMasterRecord;
    }

    public override Int32 GetHashCode()
    {
      return
        base.GetHashCode()
        ^ UseMasterRecord.GetHashCode()
        ^ EqualsHelpers.ObjectGetHashCode(FieldName);
    }

    #region Assign and Copy Stuff

    public override void Assign(Object source)
    {
      if (this != source) {
        base.Assign(source);
        FreeFormFieldData temp = (FreeFormFieldData)source;
        // Both values are a string and a bool, so a plain copy serves both cloning and assignment.
        FieldName = temp.FieldName;
        UseMasterRecord = temp.UseMasterRecord;
      }
    }

    #endregion

    #region Misc helper methods

    public override String ToString()
    {
      // Returns null when FieldName is unset.
      return FieldName;
    }

    #endregion

  }
}
