/*
 * Pairs a TransferJob with an ExamSourceId and four stage flags, all false on construction, which
 * record whether each copy and move stage of the transfer has completed.
 */
using System;

namespace Zendeza.Domain.Transfer
{
    public sealed class TransferRequest
    {
        public int ExamSourceId { get; set; }
        public TransferJob Job { get; set; }
        public Boolean CopyToSecurityCompleted { get; set; }
        public Boolean MoveToSecurityCompleted { get; set; }
        public Boolean CopyToWorkingAreaStageCompleted { get; set; }
        public Boolean MoveToWorkingAreaStageCompleted { get; set; }

        public TransferRequest()
        {
            CopyToSecurityCompleted = false;
            MoveToSecurityCompleted = false;

            CopyToWorkingAreaStageCompleted = false;
            MoveToWorkingAreaStageCompleted = false;
        }

    }
}
