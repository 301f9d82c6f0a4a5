/*
 * Pairs a recurrence pattern with a recurrence range and keeps them consistent: a NoRange range
 * goes with no pattern, and any other range goes with a pattern. A new instance starts with a
 * daily pattern and an eternal range. Both children are re-owned on assignment and listed as
 * dependent persistent items, and a company id drives IsCompanyItem.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    public class RangePattern : BaseLevel, ICompanyItem
    {
        private RecurrencePattern _pattern;
        private RecurrenceRange _range;

        public RangePattern()
            : base()
        {
            this._pattern = new DailyRecurrencePattern();
            this._pattern.Owner = this;
            this._range = new EternalRange();
            this._range.Owner = this;
        }

        public virtual RecurrencePattern Pattern
        {
            get { return _pattern; }
            set
            {
                this.ProcessChange(ref _pattern, value);
                // Clearing the pattern switches the range to NoRange.
                if (_pattern == null && !(_range is NoRange))
                    this.Range = new NoRange();
                if (_pattern != null)
                    _pattern.Owner = this;
            }
        }

        public virtual RecurrenceRange Range
        {
            get { return _range; }
            set
            {
                if (value == null)
                    throw new ArgumentException("Can't set a null range. Use NoRange instead.");
                this.ProcessChange(ref _range, value);
                // Clears the field directly, not through Pattern, so the Pattern setter does not
                // set Range again. A real range with no pattern gets a daily one.
                if (_range is NoRange)
                    _pattern = null;
                else if (_pattern == null)
                    this.Pattern = new DailyRecurrencePattern();
                if (_range != null)
                    _range.Owner = this;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> list = new List<ILevel>(base.DependentPersistentItems);
                if (this.Pattern != null)
                    list.Add(this.Pattern);
                if (this.Range != null)
                    list.Add(this.Range);
                return list;
            }
        }

        #region ILevel Members

        public override void Assign(object source)
        {
            base.Assign(source);
            if (source != null && source != this && source is RangePattern)
            {
                RangePattern that = (RangePattern)source;
                this.CompanyId = that.CompanyId;
                // Copied after CompanyId, so the source's flag overrides the one derived from the
                // id.
                this.IsCompanyItem = that.IsCompanyItem;
            }
        }

        #endregion

        #region ICompanyItem Members

        private Guid? _companyId;

        [System.Xml.Serialization.XmlIgnore]
        public virtual Guid? CompanyId
        {
            get { return _companyId; }
            set
            {
                _companyId = value;
                // A null id or Guid.Empty makes this false; any other id makes it true.
                this.IsCompanyItem = value.HasValue && value != Guid.Empty;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public virtual bool IsCompanyItem
        {
            get;
            set;
        }

        #endregion
    }
}
