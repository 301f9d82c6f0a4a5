/*
 * Abstract base for user-input screens holding a non-negative timeout, a background URL and a
 * transparency flag. Equality and hashing use the timeout, Name and background URL together, and
 * the background URL is reported both in Urls and among the dependent persistent items so that it
 * is tracked with the input.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    [XmlInclude(typeof(NumericUserInput))]
    public abstract class UserInput : BaseLevel
    {
        private int _timeoutSecs;
        private bool _isTransparent;
        private DynamicUrl _backgroundUrl;

        public virtual int TimeoutSecs
        {
            get { return _timeoutSecs; }
            set
            {
                // Throws before ProcessChange, so a rejected value leaves the timeout untouched.
                if (value < 0)
                    throw new ArgumentException("Time-out value cannot be negative.", "value");
                ProcessChange(ref _timeoutSecs, value, "Time out");
            }
        }

        public virtual DynamicUrl BackgroundUrl
        {
            get { return _backgroundUrl; }
            set
            {
                ProcessChange(ref _backgroundUrl, value, "Background location", Changed);
            }
        }

        public virtual bool IsTransparent
        {
            get { return _isTransparent; }
            set { ProcessChange(ref _isTransparent, value, "Transparent"); }
        }
  
        #region Object overrides
        public override bool Equals(object obj)
        {
            bool areEqual = false;
            // Any UserInput subtype can equal another when the timeout, name and background URL
            // match; IsTransparent takes no part.
            if (obj != null && obj is UserInput)
            {
                var ui = (UserInput) obj;
                areEqual = (TimeoutSecs == ui.TimeoutSecs) &&
                           EqualsHelpers.ObjectEquals(Name, ui.Name) &&
                           EqualsHelpers.ObjectEquals(BackgroundUrl, ui.BackgroundUrl);
            }
            return areEqual;
        }

        public override int GetHashCode()
        {
            // XORs the hashes of the same fields Equals compares, skipping nulls, so equal inputs
            // hash alike.
            int result = TimeoutSecs.GetHashCode();

            var b = BackgroundUrl;
            if (null != b)
                result ^= b.GetHashCode();
            if (null != Name)
                result ^= Name.GetHashCode();
            return result;
        }

        public override ICollection<DynamicUrl> Urls
        {
            get
            {
                // The background URL is added to the collection the base returns.
                var result = base.Urls;
                if (null != BackgroundUrl)
                    result.Add(BackgroundUrl);
                return result;
            }
        }

        #endregion

        #region DataModel Overrides
        public override void Assign(object source)
        {
            if (ReferenceEquals(this, source))
                return;

            base.Assign(source);
            UserInput sourceObj = (UserInput) source;
            TimeoutSecs = sourceObj.TimeoutSecs;
            // With Cloning set, the URL is copied through Clone; otherwise both inputs hold the
            // same DynamicUrl.
            BackgroundUrl = Cloning ? Clone(sourceObj.BackgroundUrl) : sourceObj.BackgroundUrl;
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Copies the base list into a new one before adding, so the URL goes only into the
                // copy.
                var items = new List<ILevel>(base.DependentPersistentItems);
                if (BackgroundUrl != null)
                {
                    items.Add(BackgroundUrl);
                }

                return items;
            }
        }
        #endregion
    }
}
