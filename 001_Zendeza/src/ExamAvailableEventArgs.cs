/*
 * Immutable event payload that pairs the transfer job being watched with the exam a TransferWorker
 * poll found ready to transfer.
 */
using System;

using Zendeza.Domain.Core.Archive;
using Zendeza.Domain.Transfer;

sealed class ExamAvailableEventArgs : EventArgs
{
    private readonly TransferJob _job;
    private readonly Exam _exam;

    public TransferJob Job
    {
        get { return _job; }
    }

    public Exam Exam
    {
        get { return _exam; }
    }

    public ExamAvailableEventArgs(TransferJob job, Exam exam)
    {
        _job = job;
        _exam = exam;
    }
}
