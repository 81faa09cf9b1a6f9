/*
 * Lists what an exception means for the user, grouped by prefix: device communication errors,
 * operation errors, other service errors, service model errors, plain exceptions and a null one.
 */
namespace Melvitia.Exceptions
{
  /// <summary>
  /// Meaning of an exception for the user; exactly the keys of ExcExplorer.SENSE_MSGS.
  /// </summary>
  public enum ExcSenseEnum
  {
    NotAvailable,
    /// <summary>
    /// These CommServiceDevCommExc_ members are fewer than the members of DevCommErrorEnum: the
    /// packet, encoding and timeout errors have no member of their own here, while DevCommFailed
    /// has no counterpart there.
    /// </summary>
    CommServiceDevCommExc_CannotOpenCommIntf,
    CommServiceDevCommExc_DevCommFailed,
    CommServiceDevCommExc_DeviceRespondedError,
    CommServiceDevCommExc_DetectedDifferentDeviceThenExpected,
    CommServiceDevCommExc_KeyboardSetupActiveDetected,
    CommServiceDevCommExc_PCSetupActiveDetected,
    CommServiceDevCommExc_WebSetupActiveDetected,
    CommServiceDevCommExc_RecordReadActiveDetected,
    CommServiceDevCommExc_NConfChangedDuringKeepingMode,
    CommServiceDevCommExc_UnableToDisableFlagRecordReadActive,
    CommServiceDevCommExc_UnableToDisableFlagPCSetupActive,
    CommServiceDevCommExc_DeviceSignalsFullMemButNotFullMemDownloaded,
    CommServiceDevCommExc_AfterWriteToRtcVerifFailed,
    CommServiceDevCommExc_FailedToResetDevice,
    CommServiceDevCommExc_CommOkButUnknownDeviceDetected,
    CommServiceOpExc_Unspecified,
    CommServiceOpExc_OpNotSupportedByDevice,
    CommServiceOpExc_OpOnSameConnInProgressButDiffDevType,
    CommServiceOpExc_SameOpInProgress,
    CommServiceOpExc_SameOpInProgressWithDiffDevButOnlyOneOpPerIntfAllowed,
    CommServiceOpExc_OpInProgressWithNotAllowedConcurency,
    CommServiceOpExc_OpNotFndByTicket,
    CommServiceOpExc_OpQueriedForResultButIsNotInDoneState,
    /// <summary>
    /// The chain-successor errors of OperationErrorEnum have no members of their own here;
    /// JoinChainOpFailed is the only chain join member.
    /// </summary>
    CommServiceOpExc_JoinChainOpFailed,
    CommServiceOpExc_CannotCancelChainAncestorOpAlreadyUndertakenBySuccessorOp,
    CommService_Exc,
    ServiceModel_UnhandledExc,
    ServiceModel_CommExc,
    ServiceModel_Exc,
    Exc,
    Null
  }
}
