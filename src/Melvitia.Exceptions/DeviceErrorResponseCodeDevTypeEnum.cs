namespace Melvitia.Exceptions
{
  /// <summary>
  /// Which device's table ExcExplorer.DeviceErrorResponseCodeToMsg reads a response code from.
  /// </summary>
  public enum DeviceErrorResponseCodeDevTypeEnum
  {
    Multilogger,
    RSLogger
  }
}
