/*
 * Defines the model layer's exception, which carries a message together with the exception that
 * caused it.
 */
using System;

namespace Melvitia.ObtaZa
{
  public class CdbModelException:Exception
  {
    public CdbModelException(string message, Exception inner): base(message, inner)
    {
    }
  }
}
