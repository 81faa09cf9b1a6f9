/*
 * Turns exceptions into fault details and typed WCF faults, picking the most specific detail type,
 * with the exception message as the fault reason.
 */
namespace Melvitia.Exceptions
{
  using System;
  using System.ServiceModel;

  public static class ExcHelper
  {
    public static FaultException ExceptionToFault(Exception e)
    {
      return new FaultException<CommServiceFaultDetail>(ExcHelper.ExceptionToDetail(e), e.Message);
    }

    public static CommServiceFaultDetail ExceptionToDetail(Exception e)
    {
      if (e is DevCommException)
        return new DevCommExcDetail((DevCommException)e);
      if (e is OperationException)
        return new OperationExcDetail((OperationException)e);

      return new CommServiceFaultDetail(e);

    }
  }
}
