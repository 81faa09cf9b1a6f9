/*
 * Communication exception carrying a device error classification, which can only be built through
 * the static factories because both constructors are private. The Create overloads all funnel into
 * the three-argument one, which rejects DeviceRespondedError. Device error replies go through
 * CreateErrorResponse instead, which sets the response code and device type rather than a message.
 * Related exceptions can be attached afterwards and are read back by count and index.
 */
namespace Melvitia.Exceptions
{
  using System;
  using System.Collections.Generic;

  public class DevCommException : CommServiceException
  {
    /// <summary>
    /// Created on the first AddRelatedException call, so it is null until then; the count and
    /// lookup methods treat null as no entries.
    /// </summary>
    private List<DevCommException> relatedExceptions;

    public DevCommErrorEnum Error { get; private set; }
    public byte DeviceErrorResponseCode { get; private set; }
    public DeviceErrorResponseCodeDevTypeEnum DeviceErrorResponseCodeDevType { get; private set; }

    public void AddRelatedException(DevCommException exc)
    {
      if (this.relatedExceptions == null)
      {
        this.relatedExceptions = new List<DevCommException>();
      }
      this.relatedExceptions.Add(exc);
    }

    public int RelatedExceptionsCount()
    {
      if (this.relatedExceptions == null)
        return 0;
      else
        return this.relatedExceptions.Count;
    }

    public DevCommException GetRelatedException(int index)
    {
      // With nothing added yet, this throws InvalidOperationException even for index 0, before the
      // range check runs.
      if (this.relatedExceptions == null)
        throw new InvalidOperationException("No related exception exists.");

      if (index < 0 || index >= this.relatedExceptions.Count)
        throw new ArgumentOutOfRangeException("index");

      return this.relatedExceptions[index];
    }
    private DevCommException()
      : base()
    {

    }
    private DevCommException(string message, Exception innerException)
      : base(message, innerException)
    {

    }
    public static DevCommException Create(string message)
    {
      return DevCommException.Create(message, null, DevCommErrorEnum.Unspecified);
    }

    public static DevCommException Create(DevCommErrorEnum error)
    {
      return DevCommException.Create(string.Empty, null, error);
    }

    public static DevCommException Create(string message, DevCommErrorEnum error)
    {
      return DevCommException.Create(message, null, error);
    }

    public static DevCommException Create(Exception innerException, DevCommErrorEnum error)
    {
      return DevCommException.Create(string.Empty, innerException, error);
    }



    public static DevCommException Create(string message, Exception innerException, DevCommErrorEnum error)
    {
      // DeviceRespondedError is reserved for CreateErrorResponse, which fills in the response code
      // fields that this path would leave at their defaults.
      if (error == DevCommErrorEnum.DeviceRespondedError)
        throw new ArgumentException("When parameter error==ErrorResponseFromDevice call CreateErrorResponse instead of Create.");

      DevCommException exc = new DevCommException(message, innerException);
      exc.Error = error;
      return exc;
    }

    public static DevCommException CreateErrorResponse(byte deviceErrorResponseCode, DeviceErrorResponseCodeDevTypeEnum deviceErrorResponseCodeDevType)
    {
      // The parameterless constructor is used, so there is no custom message and no inner
      // exception; only the device fields describe the error.
      DevCommException exc = new DevCommException();
      exc.Error = DevCommErrorEnum.DeviceRespondedError;
      exc.DeviceErrorResponseCode = deviceErrorResponseCode;
      exc.DeviceErrorResponseCodeDevType = deviceErrorResponseCodeDevType;
      return exc;
    }
  }
}
