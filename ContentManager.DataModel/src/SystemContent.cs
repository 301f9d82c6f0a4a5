/*
 * Content type that carries only a player class name, stored and returned as is without change
 * tracking.
 */
namespace ContentManager.DataModel
{
    public sealed class SystemContent : Content, IClassBased
    {
        private string _playerClassName;

        public string PlayerClassName
        {
            get 
            {
                return _playerClassName;
            }

            set 
            {
                _playerClassName = value;
            }
        }
    }
}
