using System;
using System.ServiceProcess;
using System.Threading;

namespace Melvitia.Setup.Common
{
    /** <summary>
     *  Contains service helper methods.
     *  </summary>
     */
    public static class ServiceHelper
    {
        #region Public methods
        /** <summary>
         *  Start / Stop service.
         *  </summary>
         *  <param name="svcProgName">Service program name.</param>
         *  <param name="svcFriendlyName">Service friendly name.</param>
         *  <param name="control">Start, stop, restart.</param>
         *  <remarks>Win XP does not supprt "Restart" option.</remarks>
         */
        public static void StartStopService(string svcProgName, string svcFriendlyName, 
            ServiceControlEnum control)
        {
            // Access related services.
            using (ServiceController svc = new ServiceController(svcProgName))
            {
                // Service status and action should match.
                ServiceControllerStatus checkCond;
                Action svcAction;
                string condStr;

                switch (control)
                {
                    case ServiceControlEnum.Start:
                        checkCond = ServiceControllerStatus.Running;
                        svcAction = svc.Start;
                        condStr = "start";
                        break;

                    case ServiceControlEnum.Stop:
                        checkCond = ServiceControllerStatus.Stopped;
                        svcAction = svc.Stop;
                        condStr = "stop";
                        break;

                    default:
                        throw new ArgumentException("Unknown ServiceControlEnum value.");
                }

                // Act accordingly. 
                if (svc.Status != checkCond)
                {
                    // Start / stop service.
                    svcAction();

                    // Wait until service is started / stopped.
                    DateTime startTime = DateTime.UtcNow;

                    do
                    {
                        Thread.Sleep(500);
                        svc.Refresh();

                        if (svc.Status == checkCond)
                        {
                            break;
                        }
                    }
                    while ((DateTime.UtcNow - startTime).TotalSeconds < Consts.MAX_WAIT_FOR_SVC_STARTSTOP);

                    if (svc.Status != checkCond)
                    {
                        // Failure.
                        throw new Exception(string.Format("Failed to {0} {1}.", condStr, svcFriendlyName));
                    }
                }
            }
        }

        /** <summary>
         *  Get state of service which exists or not.
         *  </summary>
         *  <param name="serviceName">Name of service.</param>
         *  <returns>Stopped, Running or Other service state.</returns>
         */
        public static ServiceBaseState GetServiceState(string serviceName)
        {
            using (ServiceController sc = new ServiceController(serviceName)) 
            {
                try
                {
                    switch(sc.Status) 
                    {
                        case ServiceControllerStatus.Stopped:
                            return ServiceBaseState.Stopped;

                        case ServiceControllerStatus.Running:
                            return ServiceBaseState.Running;
                    }
                }
                catch (InvalidOperationException)
                {
                    // The service is not installed.
                }

                return ServiceBaseState.Other;
            }
        }
        #endregion Public methods
    }
}
