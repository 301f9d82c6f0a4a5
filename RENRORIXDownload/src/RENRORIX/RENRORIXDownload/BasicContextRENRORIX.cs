/*
 * Connects the base content context to a variable container. Variable reads and runtime-variable
 * writes are forwarded to the optional VariableContainer, and formatting uses the current UI
 * culture. With no container, reads report false with an empty value and writes are dropped. As a
 * result, the parameterless constructor gives a context that resolves no variables.
 */
using System;
using System.Globalization;
using System.Collections.Concurrent;
using ContentManager.DataModel;
using ContentManager.Util;

namespace RENRORIX.RENRORIXDownload
{
    public class BasicContextRENRORIX : BasicContext
    {
        /// <summary>
        /// Settable after construction, and each member below checks it for null on every call, so
        /// a container can be attached or swapped later.
        /// </summary>
        public Contracts.IVariableContainer VariableContainer { get; set; }

        IFormatProvider _FormatProvider;

        public BasicContextRENRORIX()
        {
        }

        /// <summary>
        /// Delegates with a null data helper, leaving the channel and time source at their default
        /// null values.
        /// </summary>
        public BasicContextRENRORIX(Contracts.IVariableContainer vars)
            : this(vars, null)
        {
        }

        public BasicContextRENRORIX(Contracts.IVariableContainer vars, IDataLookupHelper dataHelper, Channel channel = null, TimeSource timeSource = null)
            : base(channel, dataHelper, timeSource)
        {
            VariableContainer = vars;
        }

        public override bool TryGetVariableValue(string name, out string value)
        {
            bool result = false;
            if (VariableContainer != null)
            {
                result = VariableContainer.TryGet(name, out value);
            }
            else
            {
                // Out parameters must be assigned on every path, so the no-container case still
                // yields an empty string alongside false.
                value = string.Empty;
            }
            return result;
        }

        public override bool TryGetVariableValue(string name, out string value, out Contracts.IMCPSystemEvent varEvent)
        {
            bool result = false;
            if (VariableContainer != null)
            {
                result = VariableContainer.TryGet(name, out value, out varEvent);
            }
            else
            {
                value = string.Empty;
                varEvent = null;
            }
            return result;
        }

        public override void SetRuntimeVariable(string name, string value)
        {
            if (VariableContainer != null)
            {
                VariableContainer.AddorUpdateRuntimeVariable(name, value, false);
            }
        }

        public override IFormatProvider FormatProvider
        {
            get
            {
                // Cached on first read, so a later change to the thread's UI culture is not picked
                // up by this instance.
                if (_FormatProvider == null)
                    _FormatProvider = System.Globalization.CultureInfo.CurrentUICulture;
                return _FormatProvider;
            }
            set { }
        }
    }
}
