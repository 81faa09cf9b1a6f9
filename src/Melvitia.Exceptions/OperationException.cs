namespace Melvitia.Exceptions
{
  using System;

  /// <summary>
  /// Sibling of DevCommException for operation errors; instances come only from Create.
  /// </summary>
  public class OperationException : CommServiceException
  {
    public OperationErrorEnum Error { get; private set; }

    private OperationException(string message, Exception innerException)
      : base(message, innerException)
    {

    }

    public static OperationException Create(string message, Exception innerException, OperationErrorEnum error)
    {
      OperationException exc = new OperationException(message, innerException);
      exc.Error = error;
      return exc;
    }
  }
}
