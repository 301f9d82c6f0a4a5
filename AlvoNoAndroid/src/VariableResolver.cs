/*
 * Base for resolvers that bind a visitor object to named variables. A subclass implements
 * ResolveVariables using the TryResolve helpers. Each helper looks a name up in the variable
 * container and parses its string into a color, float, int or bool. It also hands back the event
 * the container pairs with that variable. Dispose only drops the three references and disposes
 * none of them.
 */
using System;
using System.Drawing;
using Common.DataManagement;
using CommonShared;
using RENRORIX.Contracts;

namespace AlvoNo
{
    public abstract class VariableResolver<T> : IDisposable where T : class
    {
        public T Visitor { get; private set; }
        public IVariableContainer VariableContainer { get; private set; }
        public EventCollectionHelper EventCollectionHelper { get; private set; }

        public abstract void ResolveVariables();

        public virtual void Dispose()
        {
            Visitor = null;
            VariableContainer = null;
            EventCollectionHelper = null;
        }

        /// <summary>
        /// Rejects null for all three arguments, so every property is non-null until Dispose.
        /// </summary>
        protected VariableResolver(T visitor, IVariableContainer variableContainer, EventCollectionHelper eventCollectionHelper)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            if (variableContainer == null)
                throw new ArgumentNullException("variableContainer");

            if (eventCollectionHelper == null)
                throw new ArgumentNullException("eventCollectionHelper");

            Visitor = visitor;
            VariableContainer = variableContainer;
            EventCollectionHelper = eventCollectionHelper;
        }

        protected bool TryResolveColorVariable(string varName, out Color varValue, out IMCPSystemEvent varEvent)
        {
            varValue = Color.Empty;
            varEvent = null;
            // Null, empty or blank names return false with the defaults above, without touching
            // the container.
            if (String.IsNullOrWhiteSpace(varName))
                return false;

            string varValueStr;
            // If the lookup succeeds but parsing fails, false is returned while varEvent keeps the
            // event TryGet supplied.
            if (VariableContainer.TryGet(varName, out varValueStr, out varEvent))
                return MiscUtilityFunctions.TryParseColor(varValueStr, out varValue);

            return false;
        }

        protected bool TryResolveFloatVariable(string varName, out float varValue, out IMCPSystemEvent varEvent)
        {
            varValue = 0.0f;
            varEvent = null;
            if (String.IsNullOrWhiteSpace(varName))
                return false;

            string varValueStr;
            // Single.TryParse uses the current culture, so "1.5" can fail where the decimal
            // separator is a comma.
            if (VariableContainer.TryGet(varName, out varValueStr, out varEvent))
                return Single.TryParse(varValueStr, out varValue);

            return false;
        }

        protected bool TryResolveIntVariable(string varName, out int varValue, out IMCPSystemEvent varEvent)
        {
            varValue = 0;
            varEvent = null;
            if (String.IsNullOrWhiteSpace(varName))
                return false;

            string varValueStr;
            // Whole numbers only: "12" gives 12, while "12.5" or "3000000000" fails and returns
            // false.
            if (VariableContainer.TryGet(varName, out varValueStr, out varEvent))
                return Int32.TryParse(varValueStr, out varValue);

            return false;
        }

        protected bool TryResolveBoolVariable(string varName, out bool varValue, out IMCPSystemEvent varEvent)
        {
            varValue = false;
            varEvent = null;
            if (String.IsNullOrWhiteSpace(varName))
                return false;

            string varValueStr;
            // Boolean.TryParse accepts "true" or "false" in any letter case, ignoring surrounding
            // whitespace; "1" or "yes" fails.
            if (VariableContainer.TryGet(varName, out varValueStr, out varEvent))
                return Boolean.TryParse(varValueStr, out varValue);

            return false;
        }
    }
}
