/*
 * Resolves a system variable by name, first from the injected data store and then from the
 * preferences. The return value reports whether the variable was found, and value carries its
 * text.
 */
namespace Common.DataManagement
{
    using System;
    using RENRORIX.Contracts;
    public class SystemVariableContainer : VariableContainer
    {

        private readonly IDataStore _DataStore;
        /// <summary>
        /// A null store is accepted; lookups then go straight to the preferences.
        /// </summary>
        public SystemVariableContainer(IDataStore store)
        {
            _DataStore = store;
        }
        protected override bool GetSystemVariable(string name, out string value)
        {
            bool isFoundInDS = false;
            value = null;

            try
            {
                IDSItem item;

                // A store item counts as found even when its payload is null, and value then stays
                // null. Payloads that are not strings are returned through ToString.
                if (_DataStore != null && _DataStore.GetItem(name, out item, false) && item != null)
                {
                    string strValue = item.Payload as string;
                    if (strValue != null)
                    {
                        value = strValue;
                        isFoundInDS = true;
                    }
                    else
                    {
                        if (item.Payload != null)
                        {
                            value = item.Payload.ToString();
                        }
                        isFoundInDS = true;
                    }
                }

                // The preferences are consulted only when the store had no item and the
                // preferences editor is set.
                if (!isFoundInDS && _PreferencesEditor != null)
                {
                    isFoundInDS = _Preferences.Contains(name);
                    if (!isFoundInDS)
                    {
                        value = null;
                    }
                    else
                    {
                        value = _Preferences.GetString(name, null);
                    }
                }


            }
            catch (Exception)
            {
                // Any exception, whether from the store or from the preferences, is reported as
                // not found.
                isFoundInDS = false;
            }

            return isFoundInDS;
        }

    }
}
