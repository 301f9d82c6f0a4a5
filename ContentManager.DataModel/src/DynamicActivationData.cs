/*
 * Decides whether a channel should be active by comparing a returned value against a configured
 * activation value. The channel constructor copies the activation URL, XPath, operator, expected
 * value and Implies flag from a Channel. ReturnedValue is filled in separately. IsActive then runs
 * the comparison through EventListFilterRule.Result with the private player context and maps the
 * outcome through Implies. Equals and GetHashCode cover the configured fields and ReturnedValue,
 * but not the player context.
 */
using System;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Indicates activation data which regulates when a channel is played.
    /// </summary>
    [Serializable]
    public class DynamicActivationData
    {
        public DynamicActivationData()
        {
            // a workaround to avoid null PlayerContext when Activation.IsActive() is called w/ null DataLookupHelper:
            // if there is no DataHelper given, init PlayerContext to BasicContext()
            PlayerContext = new BasicContext();
        }

        /// <summary>
        /// A null channel throws NullReferenceException on the first member read. ReturnedValue is
        /// not taken from the channel and stays null until it is set.
        /// </summary>
        public DynamicActivationData(Channel channel, TimeSource timeSource)
        {
            PlayerContext = new BasicContext(channel, null, timeSource);
            Implies = channel.ActivationImplies;
            Url = channel.ActivationUrl;
            XPath = channel.ActivationXPath;
            ActivationValue = channel.ActivationValue;
            Operator = channel.ActivationOperator;
        }

        private DynamicUrl _url;
        public virtual DynamicUrl Url
        {
            get { return _url; }
            set { _url = value; }
        }

        private string _xPath;
        public virtual string XPath
        {
            get { return _xPath; }
            set { _xPath = value; }
        }

        /// <summary>
        /// Returns whether a feed match indicates that the corresponding channel should be two or not to be active/played.
        /// In the implies case the match implies activation (or vice versa in other case).
        /// </summary>
        private bool _implies = true;
        /// <summary>
        /// Defaults to true, so an instance built with the parameterless constructor treats a
        /// successful comparison as active.
        /// </summary>
        public virtual bool Implies
        {
            get { return _implies; }
            set { _implies = value; }
        }

        private EventListFilterOperator _operator;
        public virtual EventListFilterOperator Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }

        private string _activationValue;
        public virtual string ActivationValue
        {
            get { return _activationValue; }
            set { _activationValue = value; }
        }

        private string _returnedValue;
        public virtual string ReturnedValue
        {
            get { return _returnedValue; }
            set { _returnedValue = value; }
        }

        public bool ComparisonResult()
        {
            // PlayerContext is passed along so the rule can use the channel and time source given
            // at construction. The parameterless constructor also sets it, so it is never null
            // here.
            return EventListFilterRule.Result(ReturnedValue, Operator, ActivationValue, PlayerContext);
        }

        public bool IsActive()
        {
            // The result equals ComparisonResult() == Implies. With Implies true, a match gives
            // true and a miss gives false. With Implies false, a match gives false and a miss
            // gives true.
            if (!ComparisonResult())
            {
                return !Implies;
            }
            else
            {
                return Implies;
            }
        }

        public override bool Equals(object obj)
        {
            // The type test runs before the cast, so a null or foreign argument returns false
            // instead of throwing.
            if (!(obj is DynamicActivationData)) return false;
            if (this == obj) return true;

            DynamicActivationData _obj = ((DynamicActivationData)obj);

            bool booleanEquals = ActivationValue == _obj.ActivationValue &&
                                 Implies == _obj.Implies &&
                                 Operator == _obj.Operator &&
                                 ReturnedValue == _obj.ReturnedValue &&
                                 XPath == _obj.XPath;

            // compare objects only if everything else is equal
            if (booleanEquals)
            {
                // Url is compared only when every other field matches. Two nulls count as equal,
                // exactly one null counts as unequal, and otherwise DynamicUrl.Equals decides.
                if ((Url == null) && (_obj.Url == null))
                {
                    booleanEquals = true;
                }
                else
                {
                    if ((Url != null) && (_obj.Url != null))
                    {
                        booleanEquals = Url.Equals(_obj.Url);
                    }
                    else
                    {
                        booleanEquals = false;
                    }
                }
            }

            return booleanEquals;
        }

        public override int GetHashCode()
        {
            // Member hashes are combined with bitwise OR, and null fields add nothing. For
            // example, with all strings and Url null, Implies true and an Operator whose
            // underlying value is 0, the result is 1.
            int result = 0;

            if (ActivationValue != null) result |= ActivationValue.GetHashCode();
            result |= Implies.GetHashCode();
            result |= Operator.GetHashCode();
            if (ReturnedValue != null) result |= ReturnedValue.GetHashCode();
            if (XPath != null) result |= XPath.GetHashCode();
            if (Url != null) result |= Url.GetHashCode();

            return result;
        }

        /// <summary>
        /// Left out of Equals and GetHashCode, so instances built against different channels or
        /// time sources can still compare equal.
        /// </summary>
        private IPlayerContext PlayerContext { get; set; }
    }
}
