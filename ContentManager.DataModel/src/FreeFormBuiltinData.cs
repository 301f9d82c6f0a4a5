/*
 * A free-form item that carries a FieldDataBuiltin value. It shows the value's description,
 * compares and copies it, and lists it as a persistence dependency beside the base item data.
 */
using System;
using System.Collections.Generic;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Dynamic data element we use for the template.
    /// This can be overridden by viewer to make it live
    /// </summary>
    [Serializable]
    public class FreeFormBuiltinData : FreeFormItemData
    {        
        #region Non-generated Code        

        public FreeFormBuiltinData()
        {

        }        

        protected FieldDataBuiltin _builtin;

        [ExternalProperty("property_builtInData")]
        public virtual FieldDataBuiltin Builtin
        {
            get { return _builtin; }
            set
            {
                // Goes through ProcessChange with relation BaseLevel.Changed, the same way the
                // region's TextFormat and EffectData setters do.
                ProcessChange(ref _builtin, value, "Builtin", relation: BaseLevel.Changed);
            }
        }

        public override String ToString()
        {
            // A null Builtin yields an empty string rather than null, so
            // FreeFormEventListLayout.ToString shows a blank entry for this item.
            if (Builtin != null)
            {
                return Builtin.Description;
            }
            else
            {
                return String.Empty;
            }
        }

        public override bool Equals(Object obj)
        {
            // Anything that is not a FreeFormBuiltinData, including null, is unequal. Otherwise
            // the base members and the Builtin values must both match.
            FreeFormBuiltinData item = obj as FreeFormBuiltinData;
            if (item == null)
            {
                return false;
            }

            return base.Equals(obj)
                && EqualsHelpers.ObjectEquals(Builtin, item.Builtin);

        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ EqualsHelpers.ObjectGetHashCode(Builtin);
        }        

        #region Assign and Copy Stuff

        public override void Assign(Object source)
        {
            if (this != source)
            {
                base.Assign(source);
                FreeFormBuiltinData temp = (FreeFormBuiltinData)source;
                // When cloning, this item gets its own copy of Builtin; otherwise both items share
                // one instance.
                Builtin = this.Cloning ? this.Clone(temp.Builtin) : temp.Builtin;
            }
        }

        #endregion

        /// <summary>
        /// Used to setup dependencies for persistency - do not alter unless you know what you are doing!
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> rval = new List<ILevel>(base.DependentPersistentItems);
                // A null Builtin adds nothing, so the list is then just the base dependencies.
                if (Builtin != null)
                {
                    rval.Add(Builtin);
                }
                return rval;
            }
        }

        #endregion
    }
}
