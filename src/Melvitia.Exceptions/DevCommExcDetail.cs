/*
 * Serializable detail for a DevCommException that copies its error kind, device error response
 * code and device type, and turns its related exceptions into a nested list of the same detail
 * type.
 */
namespace Melvitia.Exceptions
{
  using System.Collections.Generic;
  using System.Runtime.Serialization;

  [DataContract]
  public class DevCommExcDetail : CommServiceFaultDetail
  {
    public DevCommExcDetail(DevCommException exception)
      : base(exception)
    {
      this.Error = exception.Error;
      this.DeviceErrorResponseCode = exception.DeviceErrorResponseCode;
      this.DeviceErrorResponseCodeDevType = exception.DeviceErrorResponseCodeDevType;

      // RelatedExceptions stays null, not empty, when nothing is attached. Each related exception
      // is converted recursively, so its own related list is carried along too.
      if (exception.RelatedExceptionsCount() > 0)
      {
        this.RelatedExceptions = new List<DevCommExcDetail>();
        for (int i = 0; i < exception.RelatedExceptionsCount(); i++)
        {
          this.RelatedExceptions.Add(new DevCommExcDetail(exception.GetRelatedException(i)));
        }
      }
    }

    [DataMember]
    public DevCommErrorEnum Error { get; private set; }

    [DataMember]
    public byte DeviceErrorResponseCode { get; private set; }

    [DataMember]
    public DeviceErrorResponseCodeDevTypeEnum DeviceErrorResponseCodeDevType { get; private set; }

    [DataMember]
    public List<DevCommExcDetail> RelatedExceptions;
  }
}
