namespace Melvitia.Setup.Common
{
    /** <summary>
     *  What ServiceHelper.StartStopService does with a service.
     *  </summary>
     */
    public enum ServiceControlEnum
    {
        Start,
        Stop
    }

    /** <summary>
     *  Service state as ServiceHelper.GetServiceState reports it.
     *  </summary>
     */
    public enum ServiceBaseState
    {
        Stopped,
        Running,
        Other
    }
}
