/*
 * Names the errors of an operation in the communication service: unsupported or conflicting
 * operations, unknown tickets, results queried too early, and the ways a chained operation can
 * fail against its ancestor.
 */
namespace Melvitia.Exceptions
{
  /// <summary>
  /// Operation errors of the communication service; exactly the keys of ExcExplorer.OPERR_SENSE_REFS.
  /// </summary>
  public enum OperationErrorEnum
  {
    NotAvailable,
    Unspecified,
    OpNotSupportedByDevice,
    OpOnSameConnInProgressButDiffDevType,
    SameOpInProgress,
    SameOpInProgressWithDiffDevButOnlyOneOpPerIntfAllowed,
    OpInProgressWithNotAllowedConcurency,
    OpNotFndByTicket,
    OpQueriedForResultButIsNotInDoneState,
    /// <summary>
    /// The OpIsChainSuccessor members are the checks a successor operation can fail against its
    /// ancestor operation.
    /// </summary>
    OpIsChainSuccessorButInvalidRequestDataType,
    OpIsChainSuccessorButAncestorOpNotFoundByTicket,
    OpIsChainSuccessorButAncestorIsNotOfSameDevType,
    OpIsChainSuccessorButAncestorIsNotOfDemandedOpType,
    OpIsChainSuccessorButAncestorDevIdentHasDiffSN,
    OpIsChainSuccessorButAncestorDevConnNotEquals,
    OpIsChainSuccessorButAncestorOpNotDoneYet,
    OpIsChainSuccessorButAncestorOpFailed,
    CannotCancelChainAncestorOpAlreadyUndertakenBySuccessorOp
  }
}
