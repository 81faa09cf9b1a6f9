namespace Melvitia.Exceptions
{
  /// <summary>
  /// How ExcExplorer classifies an exception; exactly the keys of ExcExplorer.EXCTYPE_SENSE_REFS.
  /// </summary>
  public enum ExcTypeEnum
  {
    CommServiceDevCommExc,
    CommServiceOperationExc,
    CommServiceExc,
    ServiceModelUnhandledExc,
    ServiceModelCommExc,
    ServiceModelExc,
    Exc,
    Null
  }
}
