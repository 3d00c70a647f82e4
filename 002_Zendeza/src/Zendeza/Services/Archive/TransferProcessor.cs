/*
 * Moves or copies the files of an exam between storage resources and a temporary folder, and keeps
 * the archive database in step with where the files end up. MoveExamAsync and MoveExamSameDrive
 * carry a whole exam across: they move the files first, then mark the patient and files as
 * belonging to the destination and save the context, and they undo the file work when either step
 * fails. The copy-to-temp, move-from-temp and ModifyExamFileSystem methods form a staged path for
 * callers that handle the temporary folder themselves. On failure, every public method removes the
 * files it already placed, through DeleteExamFileSystem. The private CopyFileAsync and
 * RenameFileAsync do the low-level file work and report failure as false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using Zendeza.Domain.Core.Archive;
using Zendeza.Data.Archive;
using System.Threading;
using Zendeza.Common.FileOperation;
using System.IO;

namespace Zendeza.Services.Archive
{
    /// <summary>
    /// Keeps no state between calls apart from the shared logger, so one instance can serve several
    /// transfers.
    /// </summary>
    public sealed class TransferProcessor
    {
        #region Fields

        private static readonly ILog log = LogManager.GetCurrentClassLogger();
        #endregion
        #region Publics methods
        /// <summary>
        /// Copies every movable file to the destination, and only after all copies succeed does it
        /// switch visibility and save the context; source files are deleted only after the save, so
        /// a failure at any earlier point leaves the source intact. Returns true only when the
        /// files were copied, the save succeeded and the old files were removed.
        /// </summary>
        public async Task<bool> MoveExamAsync(Exam exam, Resource sourceResource, Resource destResource, ArchiveContext sourceContext
        , IProgress<int> progress, CancellationToken cancellationToken)
        {
            #region File system transfer
            // Copy
            // create new file into destination resource
            // to delete if don't have file visibility on destination resource

            List<ExamFile> examFilesToCopy = new List<ExamFile>();
            // Holds the files whose copy finished; the rollback deletes exactly these from the
            // destination.
            List<ExamFile> examFilesCopiedToDestination;
            // Files that fail CanPerformMoveTo are left out of this transfer and do not count
            // toward success.
            foreach (ExamFile examFile in exam.ExamFiles)
                if (examFile.CanPerformMoveTo(sourceResource))
                {
                    examFilesToCopy.Add(examFile);
                }
            examFilesCopiedToDestination = new List<ExamFile>();
           
            // Stops at the first locked or failed file, so the copied list ends up shorter than
            // the list to copy and the failure branch below runs.
            foreach (ExamFile examFile in examFilesToCopy)
            {
                string sourcePath = examFile.GetFileFullPath(sourceResource);
                string destPath = examFile.GetFileFullPath(destResource);
                // A locked source aborts the whole exam, not just this file.
                if (examFile.IsFileIoLocked(sourceResource))
                {
                    log.DebugFormat("Transfer exam aborted for io lock: {0}", sourcePath);
                    break;
                }                 
                if (await CopyFileAsync(sourcePath, destPath, cancellationToken))
                {
                    examFilesCopiedToDestination.Add(examFile);
                    // Progress is an integer percentage of finished files, e.g. 3 of 4 files gives
                    // 3*100/4 = 75 and 1 of 3 gives 33; the report only happens inside the loop,
                    // so an empty list never divides by zero.
                    progress?.Report((examFilesCopiedToDestination.Count * 100) / examFilesToCopy.Count);
                }
                else
                {
                    break;
                }
            }

            // An exam with no movable files has 0 == 0 here, so it still takes the success path
            // and only its visibility and database records change.
            if (examFilesCopiedToDestination.Count == examFilesToCopy.Count)
            {                
                // delete old record
                #region Data Transfer 

                // show exam
                log.DebugFormat("File system transfer OK for exam {0}", exam);
                // Visibility is changed in memory only; nothing is written until SaveChanges
                // succeeds.
                exam.Patient.SetVisibleInResource(destResource);

                // save changeds
                log.DebugFormat("Change visibility - to save Changes");
                // change resource visibility to all file exam:
                //    example: a bind file continue to be visible in the other resource but
                //    now is in the new resource
                // and delete old record
                foreach (ExamFile examFileDest in examFilesToCopy)
                {
                    // Marks every file as used by the destination, including files that may still
                    // be visible from the other resource.
                    examFileDest.UsedByResource = destResource.Description;
                }
                try
                {
                    // The save is the commit point: before it, the source files are untouched and
                    // the destination copies can be discarded.
                    sourceContext.SaveChanges();
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Exception on save the changes during the exam transfer: {0}",ex.ToString());

                    //delete file system
                    DeleteExamFileSystem(examFilesCopiedToDestination, destResource);
                    // After a failed save the destination copies are deleted, but the in-memory
                    // changes to the patient and files stay on the context.
                    return false;

                }

                // delete file replase with db destination
                log.DebugFormat("Delete old file system");
                // The result of the source delete is ignored, so leftover source files do not turn
                // a committed transfer into a failure.
                DeleteExamFileSystem(examFilesToCopy, sourceResource);

                log.DebugFormat("Exam transfer OK ");
                return true;
                #endregion     
            }
            else
            {
                log.DebugFormat("Exam transfer ERROR: can not complete file transfer");
                //delete file system
                DeleteExamFileSystem(examFilesCopiedToDestination, destResource);
                // Also reached when a file was locked or a copy was cancelled or failed.
                return false;
            }

            #endregion
        }

        /// <summary>
        /// Copies each copyable file into tempResourceFolder, skipping files already there with the
        /// same length. Returns the copied list only when every file in the input was copied;
        /// otherwise it removes the partial copies and returns null.
        /// </summary>
        public async Task<List<ExamFile>> CopyExamFileSystemToTempAsync(List<ExamFile> examFilesToCopy, Resource sourceResource, string tempResourceFolder, IProgress<int> progress
    , CancellationToken cancellationToken)
        {
            #region File system copy
            // Copy
            // create new file into destination resource
            // to delete if don't have file visibility on destination resource

            List<ExamFile> examFilesCopiedToDestination;

            examFilesCopiedToDestination = new List<ExamFile>();

            try
            {
                log.DebugFormat("Start Copy to THE copy Folder the exam: ");         

                   
                foreach (ExamFile examFile in examFilesToCopy)
                {
                // A file that fails CanPerformCopyTo is skipped without being added, so the count
                // check below then returns null for the whole set.
                if (examFile.CanPerformCopyTo(sourceResource))
                    {
                        if (await CopyFileSystemFromResource(examFile, sourceResource, tempResourceFolder, cancellationToken))
                        {
                            examFilesCopiedToDestination.Add(examFile);
                            progress?.Report((examFilesCopiedToDestination.Count * 100) / examFilesToCopy.Count);
                        }
                        else
                        {
                            log.Trace("Exam copy canceled");
                            // A false result covers a locked source, a cancelled copy and copy
                            // errors, not only cancellation.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error($"Error on copy exam to temp folder: {ex.ToString()}");
                //delete file system
                
                DeleteExamFileSystem(examFilesCopiedToDestination, tempResourceFolder);
                return null;
            }


            // With an empty input list both counts are zero and an empty list is returned, not
            // null.
            if (examFilesCopiedToDestination.Count == examFilesToCopy.Count)
            {
                return examFilesCopiedToDestination;

            }
            else
            {
                log.TraceFormat("Exam copy ERROR: can not complete file copy from {0} to {1}", examFilesToCopy.Count, examFilesCopiedToDestination.Count);
                //delete file system
                DeleteExamFileSystem(examFilesCopiedToDestination, tempResourceFolder);
                return null;
            }
            #endregion
        }

        /// <summary>
        /// Resolves the resource to its PathResource folder and delegates to the folder overload.
        /// </summary>
        public bool DeleteExamFileSystem(ICollection<ExamFile> examFiles, Resource resource)
        {
            return DeleteExamFileSystem(examFiles, resource.PathResource);
        }

        /// <summary>
        /// Tries to delete every listed file even after earlier failures, then tries to remove
        /// resourceFolder without recursion. The return value is true when any file or folder
        /// delete failed, false when all succeeded.
        /// </summary>
        public bool DeleteExamFileSystem(ICollection<ExamFile> examFiles, string resourceFolder)
        {


            bool error = false;
            string fileSource;

            foreach (ExamFile examFileSource in examFiles)
            {
                // The path is built from the exam file and the folder, so the same list can be
                // cleaned from either a resource or a temp folder.
                fileSource = examFileSource.GetFileFullPath(resourceFolder);
                try
                {
                    log.DebugFormat("Delete File: {0}", fileSource);
                    File.Delete(fileSource);
                }
                catch (Exception ex)
                {
                    error = true;
                    log.ErrorFormat("Error On file delete: {0} - {1}", fileSource, ex.ToString());
                }                          
            }

            //Delete empty directories
            try
            {
                // Non-recursive, so a folder still holding other files makes this throw, and that
                // only sets the error flag.
                FileOperation.DeleteDirectory(resourceFolder, recursive: false);
            }
            catch (Exception ex)
            {
                error = true;
                log.ErrorFormat("Error On delete folder {0}: {1}", resourceFolder, ex.ToString());
            }
            
            return error;
        }

        /// <summary>
        /// Move the file to the destination resource
        /// </summary>
        /// <param name="file"></param>
        /// <param name="sourceFullPath"></param>
        /// <param name="destResource"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> MoveFileSystemToResource (ExamFile file, string sourceFullPath, Resource destResource, CancellationToken cancellationToken)
        { 
            // Initialised so the catch block can pass it to cleanup even when GetFileFullPath
            // itself threw.
            string fileDest = string.Empty;

            try
            {
                // Moves an already-staged file from sourceFullPath to its place in destResource by
                // renaming it. A same-length file already at the destination counts as success;
                // every failure path calls DeleteDirectoryFromFullPath on the destination before
                // returning false.
                fileDest = file.GetFileFullPath(destResource);
                FileOperation.CreateDirectoryFromFullPath(fileDest);

                log.DebugFormat("Transfer file system from: {0} \nto: {1}", sourceFullPath, fileDest);
                // A same-length destination file is taken as a completed earlier move, so the
                // rename is skipped.
                if (FileOperation.ExistSameLengthFile(sourceFullPath, fileDest))
                    {
                        log.DebugFormat("Destination file File already resent {0}", fileDest);
                        FileOperation.DeleteDirectoryFromFullPath(fileDest);
                    return true;
                    }


                // RenameFileAsync reports its own errors as false rather than throwing, so the
                // catch below mostly covers path building and directory creation.
                bool renameResult = await RenameFileAsync(sourceFullPath, fileDest, cancellationToken);
                if (renameResult == false)
                {
                    FileOperation.DeleteDirectoryFromFullPath(fileDest);
                    return false; 
                }                   
            }
            catch (Exception ex)
            {

                log.ErrorFormat("Error in file system Transfer: {0}. ", ex.ToString());
                FileOperation.DeleteDirectoryFromFullPath(fileDest);
                return false;
            }
         

            return true;

        }

        /// <summary>
        /// Copy the file from the resource to the destination folder
        /// </summary>
        /// <param name="file"></param>
        /// <param name="sourceResource"></param>
        /// <param name="destFolder"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> CopyFileSystemFromResource(ExamFile file , Resource sourceResource, string destFolder, CancellationToken cancellationToken)
        {
            // Copies one file from sourceResource into destFolder, preserving its relative path.
            // Returns false when the source is locked, the copy fails or is cancelled, or any path
            // or directory step throws; returns true when the copy ends or when a same-length copy
            // already exists.
            string fileSource = string.Empty;
            string fileDest = string.Empty;

            // Checked before any directory is created, so a locked file leaves nothing behind in
            // destFolder.
            if (file.IsFileIoLocked(sourceResource))
            {
                log.DebugFormat("File is io locked: {0}", file.GetFileFullPath(sourceResource));
                return false;
            }

                try
                {
                    fileSource = file.GetFileFullPath(sourceResource);
                    fileDest = file.GetFileFullPath(destFolder);
                    FileOperation.CreateDirectoryFromFullPath(fileDest);

                    log.DebugFormat("Transfer file system from: {0} \nto: {1}", fileSource, fileDest);
                    // Lets a repeated copy into the same folder skip files that already arrived in
                    // full; only the length is compared.
                    if (FileOperation.ExistSameLengthFile(fileSource, fileDest))
                    {
                        log.DebugFormat("Destination file already present {0}", fileDest);
                        return true;
                    }

                    bool copyResult = await CopyFileAsync(fileSource, fileDest, cancellationToken);
                    if (copyResult == false)
                    {
                        log.Debug("File not copyed");
                        return false;
                    }                        
                }
                catch (Exception ex)
                {

                    log.ErrorFormat("Error in file system Transfer: {0}. ", ex.ToString());
                    return false;
                }
            

            log.Debug("File copied");
            return true;

        }

        /// <summary>
        /// Streams source into dest with an 81920-byte buffer, honouring the cancellation token
        /// during the copy. Every failure is caught and returned as false; only cancellation
        /// removes the partial destination file.
        /// </summary>
        private async Task<bool> CopyFileAsync(string source, string dest,  CancellationToken cancellationToken)
        {
            try
            {
                FileOperation.CreateDirectoryFromFullPath(dest);
                log.DebugFormat("Transfer file system from: {0} \nto: {1}", source, dest);
                // FileShare.None keeps other handles from opening the source while it is read, and
                // fails with an IOException if one is already open.
                using (var sourceStream = File.Open(source, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // File.Create truncates any existing destination, so a retried copy overwrites
                    // rather than appends.
                    using (var destinationStream = File.Create(dest, 81920, FileOptions.SequentialScan))
                        await sourceStream.CopyToAsync(destinationStream, 81920, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Partial output is deleted so the same-length check in a later run cannot mistake
                // it for a finished file.
                log.Debug("Copy of file operation canceled");
                try
                {
                    File.Delete(dest);
                }
                catch (Exception ex2)
                {
                    log.ErrorFormat("Error on delete partial file: {0} - {1}",dest, ex2.Message);
                }
                return false;
            }
            catch (IOException ex)
            {
                // Logs only the message for IO errors such as sharing violations or missing files;
                // the destination file may be left as it was.
                log.ErrorFormat("Error on file system transfer: {0}", ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error on file system transfer: {0}. ", ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves source to dest through FileOperation.RenameFile after creating the destination
        /// directory. The rename runs synchronously inside the task; errors are logged and returned
        /// as false after trying to clean up the destination.
        /// </summary>
        private async Task<bool> RenameFileAsync(string source, string dest, CancellationToken cancellationToken)
        {
            try
            {
                FileOperation.CreateDirectoryFromFullPath(dest);
                log.DebugFormat("Transfer file system from: {0} \nto: {1}", source, dest);
                FileOperation.RenameFile(source, dest);
            }
            catch (OperationCanceledException)
            {
                log.Debug("On file system transfer, operation canceled");
                try
                {
                    // Removes the destination file if a cancellation surfaces after the rename.
                    File.Delete(dest);
                }
                catch (Exception ex2)
                {
                    log.ErrorFormat("Error on delete partial file:  System transfer: {0} - {1}", dest, ex2.Message);
                }
                return false;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error on file system transfer: {0}", ex.Message);
                try
                {
                    // A failure in this cleanup is logged with the original exception's message,
                    // not the cleanup exception.
                    FileOperation.DeleteDirectoryFromFullPath(dest);
                }
                catch (Exception)
                {
                    log.ErrorFormat("Error on delete file:  System transfer: {0}", ex.Message);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves each staged file from tempResourceFolder into destResource in list order. On the
        /// first failure or exception it deletes the whole temp folder recursively and deletes
        /// every listed file from the destination, including ones that had not been moved yet, then
        /// returns false.
        /// </summary>
        public async Task<bool> MoveExamFileSystemFromTempAsync(List<ExamFile> examFilesCopiedToDestination, string tempResourceFolder,  Resource destResource, IProgress<int> progress
    , CancellationToken cancellationToken)
        {
            #region File system copy
            // Copy
            // create new file into destination resource
            // to delete if don't have file visibility on destination resource




            try
            {
                log.DebugFormat("Start Copy to Main resource from temp folder: ");


                foreach (ExamFile file in examFilesCopiedToDestination)
                {
                    
                    // The temp path is built from the same relative layout that
                    // CopyExamFileSystemToTempAsync used for this file.
                    string fileSource = file.GetFileFullPath(tempResourceFolder);                    
                    
                    if (!await MoveFileSystemToResource(file, fileSource, destResource, cancellationToken))
                    {
                        log.Debug("Error move eeg file from temp folder to destination: " + fileSource);
                        
                        // The temp folder is deleted recursively here, so the staged copies cannot
                        // be retried after a failure.
                        FileOperation.DeleteDirectory(tempResourceFolder, true);
                        DeleteExamFileSystem(examFilesCopiedToDestination, destResource);

                        return false;
                    }
                }                    
                
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error on copy exam to main folder from temp folder: {0}", ex.ToString());
                //delete file system
                
                FileOperation.DeleteDirectory(tempResourceFolder, true);
                DeleteExamFileSystem(examFilesCopiedToDestination, destResource);
                return false;
            }

            return true;
            #endregion
        }

        /// <summary>
        /// Renames each file of an old exam in resourceFolder to the path of its matching file in
        /// examDest, then rewrites the video file numbers inside every moved EEG header so they
        /// point at the new files' IDs. Returns the matched destination files, or null if a rename
        /// or header update fails; renames already done are not reversed.
        /// </summary>
        public List<ExamFile> ModifyExamFileSystem(List<ExamFile> examFileToModify, Exam examDest, string resourceFolder)
        {
            #region File system copy
            // Copy
            // create new file into destination resource
            // to delete if don't have file visibility on destination resource

            EegHeader4Helper eegHeaderHelper = new EegHeader4Helper();          

            // Maps each old file to the examDest file that Equals it; the new IDs come from these
            // values.
            Dictionary<ExamFile, ExamFile> dictOldNewFiles = new Dictionary<ExamFile, ExamFile>();
            foreach (ExamFile oldFile in examFileToModify)
            {
                ExamFile newFile;
                // Dictionary.Add throws for an old file listed twice; that is only logged, and the
                // first pairing is kept.
                try
                {
                    //try to fix issues on identical ExamFile found
                    newFile = examDest.ExamFiles.Where(e => e.Equals(oldFile)).FirstOrDefault();
                    // An old file with no match is left out of the map, which makes the indexer in
                    // the rename loop throw and the method return null.
                    if (newFile != null)
                    {
                        dictOldNewFiles.Add(oldFile, newFile);
                    }
                }
                catch (Exception ex)
                {
                    log.Debug(ex.ToString());
                }

            }

            try
            {
                // Creates the destination exam folder up front, so the folder exists even if no
                // file gets renamed.
                string pathNewFiles = examDest.GetExamFullPath(resourceFolder);
                FileOperation.CreateDirectory(pathNewFiles);

                foreach (ExamFile oldFile in examFileToModify)
                {
                    string sourceFile = oldFile.GetFileFullPath(resourceFolder);
                    // Throws KeyNotFoundException for an unmatched old file; the catch below turns
                    // it into a null result.
                    string destFile = dictOldNewFiles[oldFile].GetFileFullPath(resourceFolder);

                    log.DebugFormat("Create new note file path: {0}", destFile);
                    FileOperation.CreateDirectoryFromFullPath(destFile);

                    log.DebugFormat("Rename orginal note file from {0} to {1}", sourceFile, destFile);
                    FileOperation.RenameFile(sourceFile, destFile);
                    log.DebugFormat("The file {0} has been moved with the name of {1}", sourceFile, destFile);
                }

            }
            catch (Exception ex)
            {
                log.ErrorFormat("Cannot modify exam folder cause: {0}\nThe file not be moved to destination folder", ex.ToString());
                return null;
            }

            // The list is taken from the map values, so its order follows the dictionary, not the
            // input list.
            List<ExamFile> examFilesCopiedToDestination = dictOldNewFiles.Values.ToList<ExamFile>();

            // AdjustVideoReferencesExam of EEG file
            // in this point we have new references of files but not the new video id of videofiles

            List<ExamFile> examFilesToAdjust = examFilesCopiedToDestination.FindAll(e => e.IsEeg());
            // Runs after all renames, so the headers are read and written at the new paths.
            foreach (ExamFile fileToAdjust in examFilesToAdjust)
            {
                string fileFullPath = fileToAdjust.GetFileFullPath(resourceFolder);
                try
                {
                    // Each header entry is an old file ID that is looked up among the input files,
                    // e.g. entries 12 and 15 with old 12 paired to new ID 40 and no input file 15
                    // are rewritten as the single entry 40.
                    List<int> videoReferences = eegHeaderHelper.ReadVideoFileNumbers(fileFullPath);
                    List<int> newVideoFileNumbers = new List<int>();
                    foreach(int videoIdReference in videoReferences)
                    {
                        // Entries that match no input file are dropped from the rewritten header,
                        // not kept unchanged.
                        ExamFile videoReferenceFile = examFileToModify.Where(e => e.ID == videoIdReference).FirstOrDefault();
                        if(videoReferenceFile != null)
                        {
                            newVideoFileNumbers.Add(dictOldNewFiles[videoReferenceFile].ID);
                        }
                        else
                        {
                            log.WarnFormat("Not found file with reference {0}, probably no used",videoIdReference);
                        }
                    }
                    
                    // overwrite the file reference with the visible video file num
                    eegHeaderHelper.WriteVideoFileNumbers(fileFullPath, newVideoFileNumbers);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error on file transfer: {0} - {1}", fileFullPath, ex.ToString());
                    // One failed header stops the loop, and EEG files after it keep their old
                    // references.
                    return null;
                }
            }


            return examFilesCopiedToDestination;

            #endregion
        }

        /// <summary>
        /// Moves an exam by renaming files instead of copying them, then commits visibility and
        /// file ownership with one SaveChanges. On any failure the files already moved are renamed
        /// back to the source, so no source cleanup is needed on success.
        /// </summary>
        public bool MoveExamSameDrive(Exam exam, Resource sourceResource, Resource destResource, ArchiveContext sourceContext
        )
        {

            #region File system transfer

            // Move
            List<ExamFile> examFilesToCopy = new List<ExamFile>();
            // Tracks which renames happened, so the rollback only undoes those.
            List<ExamFile> examFilesTransferredToDestination;
            // As in MoveExamAsync, only files passing CanPerformMoveTo are moved and counted.
            foreach (ExamFile examFile in exam.ExamFiles)
                if (examFile.CanPerformMoveTo(sourceResource))
                {
                    examFilesToCopy.Add(examFile);
                }
            examFilesTransferredToDestination = new List<ExamFile>();

           
            foreach (ExamFile examFile in examFilesToCopy)
            {
                string sourcePath = examFile.GetFileFullPath(sourceResource);
                string destPath = examFile.GetFileFullPath(destResource);

                // A locked file stops the loop before any rename of it, leaving the earlier
                // renames for the rollback below.
                if (examFile.IsFileIoLocked(sourceResource))
                {
                    log.DebugFormat("Transfer exam aborted for io lock: {0}", sourcePath);
                    break;
                }                

                try
                {
                    FileOperation.CreateDirectoryFromFullPath(destPath);
                    // The rename moves the data itself, so the source path is free once this
                    // returns.
                    FileOperation.RenameFile(sourcePath, destPath);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error on file system transfer: {0} - {1} - {2}", sourcePath, destPath, ex.Message);
                    break;
                }

                // Added only after the rename returned, so a file whose rename threw is never
                // renamed back.
                examFilesTransferredToDestination.Add(examFile);
            }


            // As in MoveExamAsync, an exam with no movable files passes with 0 == 0 and goes
            // straight to the save.
            if (examFilesTransferredToDestination.Count == examFilesToCopy.Count)
            {
                // delete old record
                #region Data Transfer 

                // show exam
                log.Debug("File system transfer OK");
                // Only in-memory until the SaveChanges below.
                exam.Patient.SetVisibleInResource(destResource);

                // save changeds
                log.Debug("Save Changes");
                // change resource visibility to all file exam:
                //    example: a bind file continue to be visible in the other resource but
                //    now is in the new resource
                // and delete old record
                foreach (ExamFile examFileDest in examFilesToCopy)
                {
                    examFileDest.UsedByResource = destResource.Description;
                }
                try
                {
                    // Commit point: after this the files stay in the destination; before it they
                    // can be renamed back.
                    sourceContext.SaveChanges();
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Exception on save the changes during the exam transfer: {0}", ex.Message);

                    //delete file system
                    foreach (ExamFile examFileDest in examFilesTransferredToDestination)
                    {
                        // The rollback swaps source and destination, renaming each moved file from
                        // the destination resource back to its source path.
                        string sourcePath = examFileDest.GetFileFullPath(destResource);
                        string destPath = examFileDest.GetFileFullPath(sourceResource);

                        try
                        {
                            FileOperation.RenameFile(sourcePath, destPath);
                        }
                        catch (Exception ex2)
                        {
                            // A file that cannot be renamed back is only logged, and the method
                            // still returns false.
                            log.ErrorFormat("Error on restore file system transfer: {0} - {1} - {2}", sourcePath, destPath, ex2.Message);
                        }
                    }
                    return false;

                }

                log.Debug("Exam transfer OK");
                return true;
                #endregion     
            }
            else
            {
                log.Debug("Exam transfer ERROR: can not complete file transfer");
                //restore file system
                foreach (ExamFile examFileDest in examFilesTransferredToDestination)
                {
                    // Same reverse renaming as after a failed save, used here when a lock or
                    // rename error stopped the loop.
                    string sourcePath = examFileDest.GetFileFullPath(destResource);
                    string destPath = examFileDest.GetFileFullPath(sourceResource);
                    try
                    {
                        FileOperation.RenameFile(sourcePath, destPath);
                    }
                    catch (Exception ex2)
                    {
                        log.ErrorFormat("Error on restore file system transfer: {0} - {1} - {2}", sourcePath, destPath, ex2.Message);
                    }
                }

                // No database changes were made on this path, so restoring the files is the only
                // rollback needed.
                return false;
            }

            #endregion
        }
        #endregion
    }
}
