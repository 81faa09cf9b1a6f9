/*
 * Base exception for the communication service; it adds nothing beyond forwarding the three
 * standard Exception constructors.
 */
namespace Melvitia.Exceptions
{
  using System;

  public class CommServiceException : Exception
  {
    public CommServiceException()
      : base()
    {
    }
    public CommServiceException(string message)
      : base(message)
    {
    }
    public CommServiceException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
