/*
 * Names the ways communication with a device can fail: opening and closing the interface,
 * encoding, sending and receiving packets, missing responses and timeouts, and states the device
 * reports, such as an active setup or record read, full memory, a failed RTC check or a failed
 * reset.
 */
namespace Melvitia.Exceptions
{
  /// <summary>
  /// Device communication errors; exactly the keys of ExcExplorer.DEVCOMMERR_SENSE_REFS.
  /// </summary>
  public enum DevCommErrorEnum
  {
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so a default value reads as
    /// NotAvailable and inserting a member shifts every later value.
    /// </summary>
    NotAvailable,
    CannotOpenCommIntf,
    UnexpectedResponseData,
    UnexpectedResponse,
    BadResponseEncodedCobsContainsFrameDetectChar,
    BadResponseDecodingCobsErrorNotSpecified,
    BadResponseGetDataLengthErrorNotSpecified,
    BadResponseCRC,
    BadResponseParsePacketErrorNotSpecified,
    BadResponseSender,
    BadResponseBadPacketNumber,
    ReceiveResponseFailedErrorNotSpecified,
    DevNotRespondFrameDetectNoCharTimeouted,
    DevNotRespondFrameDetectCharToCharTimeouted,
    DevNotRespondFrameDetectTooManyIllegallCharsArrived,
    DevNotRespondInFrameTimeouted,
    SendRequestFailedErrorNotSpecified,
    SendRequestFailedEncodingCobsErrorNotSpecified,
    SendRequestFailedBuildPacketErrorNotSpecified,
    CannotCloseCommIntf,
    Unspecified,
    DeviceRespondedError,
    StartOfCommunicationDetectedDifferentDeviceThenExpected,
    KeyboardSetupActiveDetected,
    PCSetupActiveDetected,
    WebSetupActiveDetected,
    RecordReadActiveDetected,
    NConfChangedDuringKeepingMode,
    UnableToDisableFlagRecordReadActive,
    UnableToDisableFlagPCSetupActive,
    DeviceSignalsFullMemButNotFullMemDownloaded,
    AfterWriteToRtcVerifFailed,
    DevNotRespondTimeouted,
    FailedToResetDevice,
    CommOkButUnknownDeviceDetected
  }
}
