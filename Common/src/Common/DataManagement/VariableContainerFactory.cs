/*
 * Creates plain variable containers, or system variable containers bound to a data store, behind
 * the factory interface.
 */
#region

using RENRORIX.Contracts;

#endregion


namespace Common.DataManagement
{
    public class VariableContainerFactory : IVariableContainerFactory
    {
        #region IVariableContainerFactory

        public IVariableContainer CreateVarContainer()
        {
            return new VariableContainer();
        }

        public IVariableContainer CreateSystemVarContainer(IDataStore store)
        {
            return new SystemVariableContainer(store);
        }

        #endregion
    }
}
