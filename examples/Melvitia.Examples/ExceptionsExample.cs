using Melvitia.Exceptions;

// Melvitia.Exceptions: device-communication errors, turned into a WCF fault and explained for the user and a log.
static class ExceptionsExample
{
    public static void Run(string[] args)
    {
        var exc = DevCommException.CreateErrorResponse(129, DeviceErrorResponseCodeDevTypeEnum.Multilogger);
        exc.AddRelatedException(DevCommException.Create("Port COM3 busy", DevCommErrorEnum.CannotOpenCommIntf));
        var fault = ExcHelper.ExceptionToFault(exc);
        var explorer = new ExcExplorer(fault);
        Console.WriteLine($"{explorer.ExcType} {explorer.DevCommExcError}");
        Console.Write(explorer.UserAndAllMsgs);

        var op = OperationException.Create("busy", null, OperationErrorEnum.SameOpInProgress);
        Console.WriteLine("Operation: " + new ExcExplorer(op).UserMessage);
    }
}
