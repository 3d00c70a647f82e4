/*
 * Carries out one exam transfer request between archive resources, each with a database and file
 * storage, in separate stages. ProcessRequest tests the connections, loads the exam from the
 * source archive and runs the stages of the job's transfer type in a fixed order. It stores each
 * stage's result on the request, so a request that returns false and is processed again resumes
 * after its last completed stage. Copy stages stage files in a temp folder, add the exam inside a
 * destination database transaction, move the files into place and commit. Move stages hand off to
 * TransferProcessor. All file operations block and share one cancellation token, which Dispose
 * cancels.
 */
using Zendeza.Data.Archive;
using Zendeza.Domain.Core.Archive;
using Zendeza.Domain.Transfer;
using Zendeza.Domain.Transfer.Types;
using Zendeza.Services.Archive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

/// <summary>
/// Responsible for managing the background transfer of exams from one resource 
/// to another resource and in separate stages.
/// </summary>
internal sealed class ExamTransferWorker : IDisposable
{
    #region Fields
    private bool _disposed;
    private static readonly Common.Logging.ILog Log = Common.Logging.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// One token source serves every file operation this worker starts, so cancelling it in Dispose
    /// reaches whichever copy or move is in progress.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    /// <summary>
    /// Performs the actual file system copies, moves and deletes for the copy and move stages.
    /// </summary>
    private readonly Zendeza.Services.Archive.TransferProcessor _actionHandler = new Zendeza.Services.Archive.TransferProcessor();
    #endregion

    #region Ctor
    #endregion

    #region Methods
    /// <summary>
    /// Processes the exam transfer request
    /// </summary>
    /// <param name="transferRequest"></param>
    /// <returns></returns>
    public bool ProcessRequest(TransferRequest transferRequest)
    {
        Log.DebugFormat("Request to process exam transfer, {0} for exam {1}.", transferRequest.Job.Name, transferRequest.ExamSourceId);
        //Test the connecion strings

        if (!ArchiveContext.TestConnection(transferRequest.Job.SourceResource.ConnectionString))
        {
            Log.DebugFormat("Cannot connect to source server {0}, database {1}. Check settings.", 
                transferRequest.Job.SourceResource.ServerName, 
                transferRequest.Job.SourceResource.DatabaseName);
            // A false result tells the caller the request is not done, so it can be tried again
            // later once the server is reachable.
            return false;
        }
        // The copy destination is tested for the two transfer types that write to DestResourceCopy.
        if (transferRequest.Job.TransferType == TransferType.CopyToWorkingAreaMoveToSecurity ||
            transferRequest.Job.TransferType == TransferType.CopyToSecurityMoveToWorkingArea)
        {
            if (!ArchiveContext.TestConnection(transferRequest.Job.DestResourceCopy.ConnectionString))
            {
                Log.DebugFormat("Cannot connect to copy destination server {0}, database {1}. Check settings.", 
                    transferRequest.Job.DestResourceCopy.ServerName,
                    transferRequest.Job.DestResourceCopy.DatabaseName);
                return false;
            }
        }
        // Exceptions from any stage end up in the catch below. This includes the
        // AggregateException that Wait throws for a faulted file task.
        try
        {
            using (var srcarchive = new ArchiveContext(transferRequest.Job.SourceResource.ConnectionString))
            {
                var source = srcarchive.Exams.Find(transferRequest.ExamSourceId);
                if (source == null)
                {
                    Log.ErrorFormat("Exam {0} no longer exists in source resource {1}. Cannot continue transfer.", 
                        transferRequest.ExamSourceId, 
                        transferRequest.Job.SourceResource.Description);
                    // Returns true because there is nothing left to transfer, so the request is
                    // dropped and not retried. No exam is left to unlock.
                    return true;
                }

                // Each stage runs only while its completion flag on the request is false, and its
                // result is written back to that flag. Example: copy succeeds and move fails, so
                // false is returned with CopyToSecurityCompleted set; the next attempt with the
                // same request skips straight to the move.
                switch (transferRequest.Job.TransferType)
                {
                    case TransferType.CopyToSecurityMoveToWorkingArea:
                        {
                            //1. Transfer to copy location if needed
                            if (!transferRequest.CopyToSecurityCompleted)
                            {
                                // The copy stage writes to DestResourceCopy and the move stage
                                // writes to DestResourceMove; both read from SourceResource.
                                transferRequest.CopyToSecurityCompleted = ProcessCopyToSecurity(
                                    source,
                                    transferRequest.Job.SourceResource,
                                    transferRequest.Job.DestResourceCopy,
                                    srcarchive);

                                if (!transferRequest.CopyToSecurityCompleted)
                                {
                                    Log.InfoFormat("Copy of {0} from source {1} to copy {2} stopped.", 
                                        source, 
                                        transferRequest.Job.SourceResource.Description, 
                                        transferRequest.Job.DestResourceCopy.Description);
                                    // Returning here keeps the move stage from running until the
                                    // copy has completed.
                                    return false;
                                }
                                Log.DebugFormat("Copy of {0} from source {1} to copy {2} terminated.", 
                                    source, 
                                    transferRequest.Job.SourceResource.Description, 
                                    transferRequest.Job.DestResourceCopy.Description);
                            }
                            if (!transferRequest.MoveToWorkingAreaStageCompleted)
                            {
                                transferRequest.MoveToWorkingAreaStageCompleted = ProcessMoveToWorkingArea(
                                    source,
                                    transferRequest.Job.SourceResource,
                                    transferRequest.Job.DestResourceMove,
                                    srcarchive);

                                if (!transferRequest.MoveToWorkingAreaStageCompleted)
                                {
                                   
                                    Log.InfoFormat("Move of {0} from source {1} to  working resource {2} stopped.", 
                                        source, 
                                        transferRequest.Job.SourceResource.Description, 
                                        transferRequest.Job.DestResourceMove.Description);

                                    return false;
                                }
                                Log.DebugFormat("Move of {0} from source {1} to working resource {2} terminated.", 
                                    source, 
                                    transferRequest.Job.SourceResource.Description, 
                                    transferRequest.Job.DestResourceMove.Description);
                            }
                            break;
                        }
                    case TransferType.CopyToWorkingAreaMoveToSecurity:
                        {
                            if (!transferRequest.CopyToWorkingAreaStageCompleted)
                            {
                                transferRequest.CopyToWorkingAreaStageCompleted = ProcessCopyToWorkingArea(
                                    source,
                                    transferRequest.Job.SourceResource,
                                    transferRequest.Job.DestResourceCopy,
                                    srcarchive);

                                if (!transferRequest.CopyToWorkingAreaStageCompleted)
                                {
                                  
                                    Log.InfoFormat("Copy of {0} from source {1} to working resource {2} stopped.", 
                                        source, 
                                        transferRequest.Job.SourceResource.Description, 
                                        transferRequest.Job.DestResourceCopy.Description);
                                 
                                    return false;
                                }
                                Log.DebugFormat("Copy of {0} from source {1} to working resource {2} terminated.", 
                                    source, 
                                    transferRequest.Job.SourceResource.Description, 
                                    transferRequest.Job.DestResourceCopy.Description);
                            }

                            if (!transferRequest.MoveToWorkingAreaStageCompleted)
                            {
                                // The move stage of this type records its completion in
                                // MoveToWorkingAreaStageCompleted, the same flag the other types
                                // use for their move stage.
                                transferRequest.MoveToWorkingAreaStageCompleted = ProcessMoveToSecurity(
                                    source,
                                    transferRequest.Job.SourceResource,
                                    transferRequest.Job.DestResourceMove,
                                    srcarchive);

                                if (!transferRequest.MoveToWorkingAreaStageCompleted)
                                {
                                    
                                    Log.InfoFormat("Move of {0} from copy {1} to final destination  {2} stopped.", 
                                        source, 
                                        transferRequest.Job.SourceResource.Description, 
                                        transferRequest.Job.DestResourceMove.Description);
                               
                                    return false;
                                }
                                Log.DebugFormat("Move of {0} from copy {1} to final destination {2} terminated.", 
                                    source, 
                                    transferRequest.Job.SourceResource.Description, 
                                    transferRequest.Job.DestResourceMove.Description);
                            }
                            break;
                        }
                    // Single-stage type: only the move runs, so only one flag is consulted.
                    case TransferType.MoveToWorkingArea:
                        {
                            if (!transferRequest.MoveToWorkingAreaStageCompleted)
                            {
                                transferRequest.MoveToWorkingAreaStageCompleted = ProcessMoveToWorkingArea(
                                    source,
                                    transferRequest.Job.SourceResource,
                                    transferRequest.Job.DestResourceMove,
                                    srcarchive);

                                if (!transferRequest.MoveToWorkingAreaStageCompleted)
                                {
                                    
                                    Log.InfoFormat("Move of {0} from source {1} to final destination {2} stopped.", 
                                        source, 
                                        transferRequest.Job.SourceResource.Description, 
                                        transferRequest.Job.DestResourceMove.Description);
                                
                                    return false;
                                }
                                Log.DebugFormat("Move of {0} from source {1} to final destination {2} terminated.", 
                                    source, 
                                    transferRequest.Job.SourceResource.Description, 
                                    transferRequest.Job.DestResourceMove.Description);
                            }
                            break;
                        }
                    // For any other type no stage runs, but the exam is still unlocked
                    // below and the request counts as done.
                    default:
                        {
                            break;
                        }
                }

                // The unlock is reached only after every stage of the type has completed, because
                // any failed stage returns earlier and leaves the exam locked. SaveChanges
                // persists the unlock through the source context.
                source.BackgroundTransferUnlock();
                srcarchive.SaveChanges();
                Log.InfoFormat("Transfer of job request {0} and exam {1} terminated.", transferRequest.Job.Name, source);
            }
            return true;
        }
        catch (Exception ex)
        {
            Log.ErrorFormat("Exam transfer terminated for request {0} with error : {1}.", transferRequest.Job.Description, ex.ToString());
            // Any unexpected error counts as not done, so the request can be processed again
            // later.
            return false;
        }
    }

    private bool ProcessMoveToWorkingArea(Exam exam, Resource src, Resource dest, ArchiveContext srcarchive)
    {
        // This stage uses the asynchronous cross-server move.
        return ProcessMoveDifferentServer(exam, src, dest, srcarchive);
    }

    private bool ProcessCopyToSecurity(Exam exam, Resource src, Resource dest, ArchiveContext srcarchive)
    {
        // A destination context is opened for each copy and disposed when it ends. The source
        // context stays owned by ProcessRequest.
        using (var destarchive = new ArchiveContext(dest.ConnectionString))
        {
            return ProcessCopyDifferentServer(exam, src, dest, srcarchive, destarchive);
        }
    }

    private bool ProcessCopyToWorkingArea(Exam exam, Resource src, Resource dest, ArchiveContext srcarchive)
    {
        using (var destarchive = new ArchiveContext(dest.ConnectionString))
        {
            // Both copy stages share the same cross-server copy; they differ only in which
            // resource the caller passes as destination.
            return ProcessCopyDifferentServer(exam, src, dest, srcarchive, destarchive);
        }
    }

    private bool ProcessMoveToSecurity(Exam exam, Resource src, Resource dest, ArchiveContext srcarchive)
    {
        // This stage uses the synchronous same-drive move of TransferProcessor.
        return ProcessMoveSameServer(exam, src, dest, srcarchive);
    }

    /// <summary>
    /// Copy the files of the exam from the source to the destination 
    /// File System and adds the exam to the destination archive.
    /// </summary>
    /// <param name="exam">The exam to copy.</param>
    /// <param name="src">The source resource</param>
    /// <param name="dest">The destination resource </param>
    /// <param name="srcarchive">The source archive.</param>
    /// <param name="destarchive">The destination archive.</param>
    /// <returns>
    ///   <c>true</c> if ok; otherwise, <c>false</c>.
    /// </returns>
    private bool ProcessCopyDifferentServer(Exam exam, Resource src, Resource dest, ArchiveContext srcarchive, ArchiveContext destarchive)
    {
        Log.DebugFormat("Processing with destination {0}, source {1}, file transfer of exam {2}.", 
            exam, 
            src.Description, 
            dest.Description);
        // Progress<T> raises CopyProgress through the captured synchronization context, or on the
        // thread pool when there is none. The log lines are therefore written apart from the copy
        // itself.
        IProgress<int> progress = new Progress<int>(CopyProgress);
        //equal exams check
        try
        {
            // If the exam already exists unchanged in the destination, for example from an attempt
            // that committed earlier, the copy counts as done without moving any file.
            if (exam.IsEqualInArchive(destarchive))
            {
                Log.Debug("File transfer ssucceeded because exam is equal in source and destination.");
                return true;
            }
        }
        catch (InvalidOperationException ex)
        {
            Log.Error("File transfer failure because exam could not be compared with exam in destination. " + ex.ToString());
            // Only a failed comparison is turned into false here; other exceptions propagate to
            // ProcessRequest's catch.
            return false;
        }

        var filesToCopy = exam.GetFilesCanPerformCopyTo(src);
        // With no files eligible for copying the stage reports failure, so the request stays
        // pending.
        if (filesToCopy.Count() == 0) return false;

        // Files are staged in a temp folder under the destination first. Each failure path below,
        // and the success path after the commit, deletes that folder so no copy is left behind.
        string tempfolder = dest.GetTempResourceFolder(src.Description);
        // Files go to the temp folder first, and the thread blocks until the copy finishes.
        var fileOperationTask = _actionHandler.CopyExamFileSystemToTempAsync(filesToCopy, src, tempfolder, progress, _cancellationTokenSource.Token);

        fileOperationTask.Wait();

        var copiedFiles = fileOperationTask.Result;
        // A null list is the copy's failure signal; the partial temp content is removed before
        // returning.
        if (copiedFiles == null)
        {
            Log.TraceFormat("File system copy failed to path {0}.", tempfolder);
            Zendeza.Common.FileOperation.FileOperation.DeleteDirectory(tempfolder, true);//clean out
            return false;

        }

        // Declared outside the try so the commit block below can still reach the exam created
        // inside it.
        Exam destExam = null;

        // The transaction covers the exam rows added by AddExamToDestination and the unlock saved
        // before commit. The file moves are outside it.
        using (var tran = destarchive.Database.BeginTransaction())
        {
            //Add exam to database
            try
            {
                // AddExamToDestination saves inside this transaction and throws on error, which
                // leads to the rollback in the catch below.
                destExam = AddExamToDestination(copiedFiles, dest, destarchive);
                if (destExam == null)
                {
                    Zendeza.Common.FileOperation.FileOperation.DeleteDirectory(tempfolder, true);
                    // The early returns do not call Rollback; the transaction is left uncommitted
                    // when the using block disposes it.
                    return false;
                }

                // Adapts the copied files in the temp folder to the new destination exam and
                // returns the list to move; null means it failed.
                var examFiles = _actionHandler.ModifyExamFileSystem(copiedFiles, destExam, tempfolder);
                if (examFiles == null)
                {
                    Zendeza.Common.FileOperation.FileOperation.DeleteDirectory(tempfolder, true);
                    return false;
                }

                var fileOperationMove = _actionHandler.MoveExamFileSystemFromTempAsync
                  (examFiles, tempfolder, dest, progress, _cancellationTokenSource.Token);
                fileOperationMove.Wait();

                // A false result means the move out of temp did not finish, so the stage fails
                // before anything is committed.
                if (!fileOperationMove.Result)
                {
                    Zendeza.Common.FileOperation.FileOperation.DeleteDirectory(tempfolder, true);//clean out previous operation,
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Transfer of exam files to destination failed.{0}.", ex.ToString());
                // Rolling back removes the exam rows added in this transaction, and the temp
                // folder is deleted so no staged files remain.
                tran.Rollback();
                Zendeza.Common.FileOperation.FileOperation.DeleteDirectory(tempfolder, true);
                return false;
            }
            try
            {
                //DANGER! Some files might have been moved while some are not!Rollback is MANUALLY
                destExam.Patient.SetVisibleInResource(dest);
                destExam.BackgroundTransferUnlock();
                destarchive.SaveChanges();
                tran.Commit();
            }
            catch (Exception ex)
            {
                //Possible recovery strategy , to roll back files - moving the all back to 
                //src, better but potentially problematic,by not working at all - data inconsistency
                Log.ErrorFormat("Transfer of resources failed.{0}.", ex.ToString());
                tran.Rollback();
                // The exam rows are rolled back but its files were already moved into the
                // destination, so they are deleted using the exam's file list.
                _actionHandler.DeleteExamFileSystem(destExam.ExamFiles, dest);
                Zendeza.Common.FileOperation.FileOperation.DeleteDirectory(tempfolder, true);
                
                return false;
            }
            // The success path also removes the now emptied temp folder.
            Zendeza.Common.FileOperation.FileOperation.DeleteDirectory(tempfolder, true);
            return true;
        }
    }

    /// <summary>
    /// Adds the exam of the copied files to the destination archive.
    /// </summary>
    /// <param name="examFiles">The copied exam files.</param>
    /// <param name="dest">The destination resource.</param>
    /// <param name="archive">The destination archive.</param>
    /// <returns>The added exam or null.</returns>
    private Exam AddExamToDestination(List<ExamFile> examFiles, Resource dest, ArchiveContext archive)
    {
        // Violations throw inside the caller's try, so they lead to a rollback and a false result.
        // An empty list throws ArgumentException.
        if (examFiles == null) throw new ArgumentNullException("examFiles");
        if (examFiles.Count == 0) throw new ArgumentException("Exam file list is empty.");
        if (dest == null) throw new ArgumentNullException("dest");
        if (archive == null) throw new ArgumentNullException("archive");

        Exam destExam = null;
        try
        {
            Log.TraceFormat("Adding exam to destination archive.");
            // Builds the destination exam from the copied file list in the destination context; a
            // null result makes the caller clean up and fail.
            destExam = TransferDifferentContextHelper.AddExam(archive, examFiles);
            Log.TraceFormat("Add exam {0}.", destExam != null ? destExam.ToString() : "null" );
            if (destExam == null)
                return null;
            // Every file of the new exam gets a local path rebuilt from its internal ID and is
            // stamped with the destination's description.
            foreach (var f in destExam.ExamFiles)
            {
                f.PathLocal = f.GetModifiedLocalPathFromInternalID();
                f.UsedByResource = dest.Description;
            }
            // Saves inside the caller's open transaction, so these rows stay uncommitted until the
            // caller commits.
            archive.SaveChanges();
        }
        catch (Exception ex)
        {
            Log.ErrorFormat("Error while adding exam to database.{0}.", ex.ToString());
            // Rethrows with the original stack so the caller's catch can log, roll back and delete
            // the temp folder.
            throw;
        }
        return destExam;
    }

    private bool ProcessMoveDifferentServer(Exam exam, Resource src, Resource dest, ArchiveContext srcarchive)
    {
        
        Log.DebugFormat("Processing with destination {0}, source {1}, file transfer of exam {2}.",
            exam,
            src.Description,
            dest.Description);
        IProgress<int> progress = new Progress<int>(MoveProgress);
        
        // MoveExamAsync receives the source context owned by ProcessRequest; the thread blocks on
        // the task and returns its result.
        var moveTask = _actionHandler.MoveExamAsync(exam, src, dest, srcarchive, progress, _cancellationTokenSource.Token);

        moveTask.Wait();

        return moveTask.Result;
    } 

    /// <summary>
    /// Moves the exam from src to dest resource. The two resources exist on the file
    /// system.
    /// </summary>
    /// <param name="exam">Exam to move.</param>
    /// <param name="src">Source resource.</param>
    /// <param name="dest">Destination resource.</param>
    /// <returns></returns>
    private bool ProcessMoveSameServer(Exam exam, Resource src, Resource dest, ArchiveContext srcarchive)
    {
        Log.DebugFormat("Processing with destination {0}, source {1}, file transfer of exam {2}.",
            exam,
            src.Description,
            dest.Description);

        // Runs synchronously and returns the processor's success flag directly.
        return _actionHandler.MoveExamSameDrive(exam, src, dest, srcarchive);
    }
    #region IDisposable
    /// <summary>
    /// Execute in a using block to configure deterministic finalization
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// To detect redundant calls
    /// </summary>
    /// <param name="disposing"></param>
    private void Dispose(bool disposing)
    {
        // Repeated calls do nothing after the first.
        if (_disposed)
            return;

        if (disposing)
        {
            if (_cancellationTokenSource != null)
            {
                // Cancel comes before Dispose so any operation holding the shared token sees
                // cancellation.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }
        }
        _disposed = true;
    }
    #endregion
    /// <summary>
    /// Both progress handlers only log the reported value.
    /// </summary>
    private static void CopyProgress(int value)
    {
        Log.DebugFormat("Copy progress {0}.", value);
    }

    private static void MoveProgress(int value)
    {
        Log.DebugFormat("Move progress {0}.", value);
    }
    #endregion
}
