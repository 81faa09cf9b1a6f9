/*
 * Captures an exception as a data-contract object that can travel inside a service fault. It
 * copies the message, stack trace and runtime type name, and converts the inner exception through
 * ExcHelper so a derived detail type is picked for it. The KnownType attributes let the serializer
 * accept both derived detail types wherever this base type is declared.
 */
namespace Melvitia.Exceptions
{
  using System;
  using System.Runtime.Serialization;

  [DataContract]
  [KnownType(typeof(DevCommExcDetail))]
  [KnownType(typeof(OperationExcDetail))]
  public class CommServiceFaultDetail
  {
    public CommServiceFaultDetail(Exception exception)
    {
      if (exception == null)
        throw new ArgumentNullException("Parameter exception must not be null.");

      this.message = exception.Message;
      this.stackTrace = exception.StackTrace;
      this.type = exception.GetType().ToString();
      if (exception.InnerException != null)
      {
        // This recursion ends at the innermost exception, whose InnerException is null, so the
        // innermost detail keeps this field null.
        this.innerException = ExcHelper.ExceptionToDetail(exception.InnerException);
      }
    }

    private CommServiceFaultDetail innerException;

    [DataMember]
    public CommServiceFaultDetail InnerException
    {
      get { return this.innerException; }
      set { this.innerException = value; }
    }

    private string message;

    [DataMember]
    public string Message
    {
      get { return this.message; }
      set { this.message = value; }
    }

    private string stackTrace;

    [DataMember]
    public string StackTrace
    {
      get { return this.stackTrace; }
      set { this.stackTrace = value; }
    }

    private string type;

    [DataMember]
    public string Type
    {
      get { return this.type; }
      set { this.type = value; }
    }
  }
}
