/*
 * Fault detail for an OperationException: adds its Error, as a DataMember, to what
 * CommServiceFaultDetail carries, so it travels in the serialized fault.
 */
namespace Melvitia.Exceptions
{
  using System.Runtime.Serialization;

  [DataContract]
  public class OperationExcDetail : CommServiceFaultDetail
  {
    public OperationExcDetail(OperationException exception)
      : base(exception)
    {
      this.Error = exception.Error;
    }

    [DataMember]
    public OperationErrorEnum Error { get; private set; }
  }
}
