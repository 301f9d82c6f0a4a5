/*
 * Presents a named variable as asset storage. Data reads the variable's current value from the
 * container on every access. It falls back to a stored snapshot when the container is null or
 * lacks the name. Path is always empty and ignores writes.
 */
using System;
using System.IO;
using Java.IO;
using RENRORIX.Contracts;

namespace Common.DataManagement
{
    class VariableStorage : IAssetStorage
    {
        public AssetStorageMedium Medium { get; private set; }
        public string Path
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        protected IVariableContainer _Container;
        protected string _VariableName;
        protected string _Data;

        public string Data
        {
            get
            {
                string result = null;
                // Comparing with true makes a null container count as a miss.
                if (true == _Container?.TryGet(_VariableName, out result))
                {
                    return result;
                }
                else
                {
                    return _Data;
                }
            
            }
            set
            {
                _Data = value;
            }
        }

        public object ObjectData { get; set; }

        public int StatusCode { get; set; }

        public VariableStorage(IVariableContainer container, string variableName, AssetStorageMedium mediumStorage = AssetStorageMedium.Variable)
        {
            _Container = container;
            _VariableName = variableName;
            Medium = mediumStorage;
        }

        public bool EqualStorage(IAssetStorage other)
        {
            if (other == null)
                return false;
            if (other.GetType() != GetType())
                return false;
            if (Medium != other.Medium)
                return false;
            // Data is compared by its live value, and ObjectData by reference.
            return string.Equals(Path, other.Path, StringComparison.InvariantCulture) && string.Equals(Data, other.Data, StringComparison.InvariantCulture) && ObjectData == other.ObjectData;
        }

        public bool IsError()
        {
            return false;
        }
    }
}
