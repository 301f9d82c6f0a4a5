/*
 * Holds an advertiser's address, campaign, pricing and billing details on top of the inherited
 * ExternallyReferencedLevel data. Every setter except AdvertiserName passes its field, the new
 * value and a readable label to ProcessChange, so each change goes through the same inherited
 * path. AdvertiserName keeps no field of its own and reuses the inherited Name. Assign overwrites
 * one instance from another: the base class copies its part first, then the advertiser-specific
 * values are copied through the public setters.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class Advertiser : ExternallyReferencedLevel
    {
        public virtual string Street1
        {
            get { return _street1; }
            set { ProcessChange( ref _street1, value, "Street 1" ); }
        }

        public virtual string Street2
        {
            get { return _street2; }
            set { ProcessChange( ref _street2, value, "Street 2" ); }
        }

        public virtual string City
        {
            get { return _city; }
            set { ProcessChange( ref _city, value, "City" ); }
        }

        public virtual string State
        {
            get { return _state; }
            set { ProcessChange( ref _state, value, "State" ); }
        }

        public virtual string ZIP
        {
            get { return _zIP; }
            set { ProcessChange( ref _zIP, value, "Zip code" ); }
        }

        /// <summary>
        /// XML serialization reads and writes this value under the element name CampaignName rather
        /// than the property name, so renaming either side breaks existing XML.
        /// </summary>
        [XmlElement( "CampaignName" )]
        public virtual string Campaign
        {
            get { return _campaign; }
            set { ProcessChange( ref _campaign, value, "Campaign name" ); }
        }

        public virtual string CampaignCode
        {
            get { return _campaignCode; }
            set { ProcessChange( ref _campaignCode, value, "Campaign code" ); }
        }

        /// <summary>
        /// Has no backing field: reads and writes go to the inherited Name, so the two always hold
        /// the same value.
        /// </summary>
        public virtual string AdvertiserName
        {
            get { return Name; }
            set { Name = value; }
        }

        public virtual string SalesRep
        {
            get { return _salesRep; }
            set { ProcessChange( ref _salesRep, value, "Sales rep" ); }
        }

        public virtual string PricingUnit
        {
            get { return _pricingUnit; }
            set { ProcessChange( ref _pricingUnit, value, "Pricing unit" ); }
        }

        public virtual decimal CostPerUnit
        {
            get { return _costPerUnit; }
            set { ProcessChange( ref _costPerUnit, value, "Cost per unit" ); }
        }

        public virtual decimal Discount
        {
            get { return _discount; }
            set { ProcessChange( ref _discount, value, "Discount" ); }
        }

        public virtual long QuotedPlays
        {
            get { return _quotedPlays; }
            set { ProcessChange( ref _quotedPlays, value, "Quoted plays" ); }
        }

        public virtual DateTime StartDate
        {
            get { return _startDate; }
            set { ProcessChange( ref _startDate, value, "Start date" ); }
        }

        public virtual DateTime EndDate
        {
            get { return _endDate; }
            set { ProcessChange( ref _endDate, value, "End date" ); }
        }

        public virtual DateTime? LastBillingDate
        {
            get { return _lastBillingDate; }
            set { ProcessChange( ref _lastBillingDate, value, "Last billed" ); }
        }

        public virtual string BillingPeriod
        {
            get { return _billingPeriod; }
            set { ProcessChange( ref _billingPeriod, value, "Billing period" ); }
        }

        /// <summary>
        /// Copies each advertiser-specific property through its public setter, so every copied
        /// value goes through ProcessChange just as an edit would.
        /// </summary>
        public override void Assign( object source )
        {
            // Assigning an instance to itself does nothing.
            if (this != source)
            {
                base.Assign(source);

                // Any source that is not an Advertiser makes this cast throw InvalidCastException,
                // and by then base.Assign has already copied the base part.
                Advertiser advertiser = (Advertiser)source;
                Campaign = advertiser.Campaign;
                CampaignCode = advertiser.CampaignCode;
                SalesRep = advertiser.SalesRep;
                PricingUnit = advertiser.PricingUnit;
                CostPerUnit = advertiser.CostPerUnit;
                Discount = advertiser.Discount;
                QuotedPlays = advertiser.QuotedPlays;
                StartDate = advertiser.StartDate;
                EndDate = advertiser.EndDate;
                LastBillingDate = advertiser.LastBillingDate;
                BillingPeriod = advertiser.BillingPeriod;
                Street1 = advertiser.Street1;
                Street2 = advertiser.Street2;
                City = advertiser.City;
                State = advertiser.State;
                ZIP = advertiser.ZIP;
            }
        }

        /// <summary>
        /// The address fields, pricing unit and billing period start as empty strings, while
        /// campaign, campaign code and sales rep start as null, so code reading those three must
        /// allow null.
        /// </summary>
        private string _street1 = string.Empty;
        private string _street2 = string.Empty;
        private string _city = string.Empty;
        private string _state = string.Empty;
        private string _zIP = string.Empty;
        private string _campaign;
        private string _campaignCode;
        private string _salesRep;
        private string _pricingUnit = string.Empty;
        private decimal _costPerUnit;
        private decimal _discount;
        private long _quotedPlays = 0;
        /// <summary>
        /// StartDate defaults far in the past and EndDate to the last day DateTime can represent,
        /// so a new advertiser starts with an effectively open-ended date range.
        /// </summary>
        private DateTime _startDate = new DateTime( 1900, 1, 1 );
        private DateTime _endDate = new DateTime( 9999, 12, 31 );
        /// <summary>
        /// Stays null until a billing date is assigned.
        /// </summary>
        private DateTime? _lastBillingDate;
        private string _billingPeriod = string.Empty;
    }
}
