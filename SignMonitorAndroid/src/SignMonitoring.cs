/*
 * Wraps a SignMonitorStateMachine. The constructor checks the plugin service container, fetches
 * the debug logger and writes a platform name into the shared
 * GameInterface.SignMonitorConfiguration, reporting 0 on success or -1 through its out parameter.
 * StartSignMonitor creates and starts the state machine. Stop calls ShutDown on it, while Dispose
 * calls the machine's Stop; both then drop the reference, so after Stop, Dispose only sets the
 * flag. GetUniqueHardwareIDAsString forwards to the machine while one exists.
 */
using System;
using SignMonitor;
using log4net;
using System.Resources;
using RENRORIX.Contracts;
using RENRORIX;

namespace SignMonitor
{
	/// <summary>
	/// Sign monitoring.
	/// 
	/// Creates, starts and stops the sign monitor state machine that reports the device's state.
	/// </summary>
	public class SignMonitoring
    {
	    protected bool _Disposed;
	    private log4net.ILog _Log;
        private IPluginServices _PluginServices;
        private SignMonitorStateMachine _SignMonitorStateMachine;
	    protected IMCPServiceContainer _GlobalServiceContainer;

        public SignMonitoring (IPluginServices pluginServices, out int startReturnCode)
        {
            _PluginServices = pluginServices;
            
            IMCPServiceContainer serviceContainer = pluginServices.GlobalServiceContainer;

            // Stays -1 unless every step below succeeds. Any exception is caught, so a failure
            // shows only through this code.
            startReturnCode = -1;

            try
            {
                if (serviceContainer != null)
                {
                    _GlobalServiceContainer = serviceContainer;
                     _Log = serviceContainer.GetService(typeof(log4net.ILog),"DebugLog") as log4net.ILog;
                    var platformName = Enum.GetName (typeof(SignMonitorCommon.SignMonitorMessagePackets.PlatformType),
                                                     SignMonitorCommon.SignMonitorMessagePackets.PlatformType.Linux_RENRORIX);
                    // GameInterface.SignMonitorConfiguration must already be set; if it is null,
                    // the exception is caught and the return code stays -1.
                    GameInterface.SignMonitorConfiguration.Configuration.PlatformType = platformName;
                    startReturnCode = 0;
                }
                else
                {
                    // A null container is routed into the catch. Because _Log is still null there,
                    // the message goes to the console.
                    throw new ArgumentNullException ();
                }


            }
            catch (Exception ex)
            {
                if (_Log != null)
                    _Log.Error("problem with SignMonitor constructor", ex);
                else
                {
                    Console.WriteLine(String.Format("Problem with SignMonitoring constructor. Exception: {0}",ex.Message));
                }
            }
            _Disposed = false;

        }

        public void StartSignMonitor()
        {
            try
            {
                _SignMonitorStateMachine = new SignMonitorStateMachine(_PluginServices);
                _SignMonitorStateMachine.Start();
            }
            catch (Exception ex)
            {
                // The logger comes from the constructor and may be null if the container has no
                // "DebugLog" service.
                _Log.Error("failed to start SignMonitor. Exception:", ex);
            }
        }

    	public void Stop()
		{
            if(_SignMonitorStateMachine != null)
            {
                _SignMonitorStateMachine.ShutDown();
                _SignMonitorStateMachine = null;
            }
		}
		
		public void Dispose()
		{
			if (!_Disposed)
			{
                if (_SignMonitorStateMachine != null)
                {
                    _SignMonitorStateMachine.Stop();
                    _SignMonitorStateMachine = null;
                }

				_Disposed = true;
			}
		}

        public string GetUniqueHardwareIDAsString()
        {
            if(_SignMonitorStateMachine != null)
            {
                return _SignMonitorStateMachine.GetUniqueHardwareIdAsString();
            }
            // Returns empty when the machine was never started, failed to start, or has been
            // stopped.
            return string.Empty;
        }
    }
}
