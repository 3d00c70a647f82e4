/*
 * Moves or copies an exam's files between storage resources and keeps the archive's records in
 * step with where the files end up. MoveExamAsync and MoveExamSameDrive follow the same order:
 * pick the files that may move, transfer them one at a time, and stop at the first locked or
 * failed file. Only when every file has arrived do they mark the patient visible in the
 * destination, set each file's UsedByResource and save the context, and otherwise they undo the
 * files already transferred. The staged path uses CopyExamFileSystemToTempAsync to copy files into
 * a temp folder, ModifyExamFileSystem to rename files inside a folder and rewrite EEG video
 * references, and MoveExamFileSystemFromTempAsync to move files from a temp folder into a
 * resource. Failures are logged and reported as false or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zendeza.Domain.Core.Archive;
using System.IO;
using Zendeza.Common.FileOperation;
using Zendeza.Data.Archive;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Zendeza.Domain.Core;

namespace Zendeza.Services.Archive
{
	/// <summary>
	/// Holds no instance state, so one instance can serve several transfers; only the logger is
	/// shared.
	/// </summary>
	public sealed class TransferProcessor
	{
		private static readonly ILog Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Copies rather than renames, so the source files stay in place until the database save
		/// has succeeded and only then are deleted. Returns false, with any partial copies removed
		/// from the destination, if a file is locked, a copy fails or the save throws.
		/// </summary>
		public async Task<bool> MoveExamAsync(Exam exam, Resource sourceResource, Resource destResource, ArchiveContext sourceContext, IProgress<int> progress, CancellationToken cancellationToken)
		{
			List<ExamFile> examFilesToCopy = new List<ExamFile>();
			List<ExamFile> examFilesCopiedToDestination = new List<ExamFile>();
			// Files that CanPerformMoveTo rejects are left out of both the transfer and the later
			// UsedByResource update.
			foreach (ExamFile examFile in exam.ExamFiles)
			{
				if (examFile.CanPerformMoveTo(sourceResource))
				{
					examFilesToCopy.Add(examFile);
				}
			}
			foreach (ExamFile examFile in examFilesToCopy)
			{
				string sourcePath = examFile.GetFileFullPath(sourceResource);
				string destPath = examFile.GetFileFullPath(destResource);
				// A locked file ends the whole loop, not just this file; the count check below
				// then sees a shortfall and rolls back.
				if (examFile.IsFileIoLocked(sourceResource))
				{
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(29747), new object[]
					{
						sourcePath
					});
					break;
				}
				else
				{
					if (await this.CopyFileAsync(sourcePath, destPath, cancellationToken))
					{
						examFilesCopiedToDestination.Add(examFile);
						if (progress != null)
						{
							// Integer percentage of the selected files done so far, e.g. 3 of 4
							// copied reports 75 and 1 of 3 reports 33. The division is reached
							// only when at least one file was selected.
							progress.Report(examFilesCopiedToDestination.Count * 100 / examFilesToCopy.Count);
						}
					}
					else
					{
						break;
					}
				}
			}
			// Equal counts mean no break happened, which includes the case where no file was
			// selected at all.
			if (examFilesCopiedToDestination.Count == examFilesToCopy.Count)
			{
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(29797));
				exam.Patient.SetVisibleInResource(destResource);
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27643));
				foreach (ExamFile examFileDest in examFilesToCopy)
				{
					examFileDest.UsedByResource = destResource.Description;
				}
				try
				{
					// On a failed save the source files are still intact, so deleting the
					// destination copies leaves the files where the records say they are.
					sourceContext.SaveChanges();
				}
				catch (Exception e)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(27588), new object[]
					{
						e
					});
					this.DeleteExamFileSystem(examFilesCopiedToDestination, destResource);
					return false;
				}
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27494));
				// Source deletion comes last, after the records point at the destination; its
				// result is not checked, so a leftover source file does not turn the move into a
				// failure.
				this.DeleteExamFileSystem(examFilesToCopy, sourceResource);
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27310));
				return true;
			}
			TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27380));
			this.DeleteExamFileSystem(examFilesCopiedToDestination, destResource);
			return false;
		}
		/// <summary>
		/// Returns the copied files, or null when fewer than all of the given files reached the
		/// temp folder; copies already made are then deleted again.
		/// </summary>
		public async Task<List<ExamFile>> CopyExamFileSystemToTempAsync(List<ExamFile> examFilesToCopy, Resource sourceResource, string tempResourceFolder, IProgress<int> progress, CancellationToken cancellationToken)
		{
			TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27246));
			List<ExamFile> examFilesCopiedToDestination = new List<ExamFile>();
			foreach (ExamFile examFile in examFilesToCopy)
			{
				// A file that CanPerformCopyTo rejects is not added, so it also makes the counts
				// below differ and the method returns null.
				if (examFile.CanPerformCopyTo(sourceResource))
				{
					if (await this.CopyFileSystemFromResource(examFile, sourceResource, tempResourceFolder, cancellationToken))
					{
						examFilesCopiedToDestination.Add(examFile);
						if (progress != null)
						{
							progress.Report(examFilesCopiedToDestination.Count * 100 / examFilesToCopy.Count);
						}
					}
					else
					{
						break;
					}
				}
			}
			if (examFilesCopiedToDestination.Count != examFilesToCopy.Count)
			{
				TransferProcessor.Log.TraceFormat(ResourceStrings.GetString(27062), new object[]
				{
					examFilesToCopy.Count,
					examFilesCopiedToDestination.Count
				});
				this.DeleteExamFileSystem(examFilesCopiedToDestination, tempResourceFolder);
				return null;
			}
			return examFilesCopiedToDestination;
		}
		public bool DeleteExamFileSystem(ICollection<ExamFile> examFiles, Resource resource)
		{
			return this.DeleteExamFileSystem(examFiles, resource.PathResource);
		}
		/// <summary>
		/// Returns true when at least one delete failed, false when everything was removed; the
		/// name of the flag carries that meaning. One failing file does not stop the rest from
		/// being attempted.
		/// </summary>
		public bool DeleteExamFileSystem(ICollection<ExamFile> examFiles, string resourceFolder)
		{
			bool error = false;
			foreach (ExamFile examFile in examFiles)
			{
				string fullPath = examFile.GetFileFullPath(resourceFolder);
				try
				{
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(29157), new object[]
					{
						fullPath
					});
					File.Delete(fullPath);
				}
				catch (Exception e)
				{
					error = true;
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(28968), new object[]
					{
						fullPath,
						e
					});
				}
			}
			try
			{
				// Then the folders left empty below the resource folder are removed; the resource
				// folder itself stays.
				FileOperation.DeleteDirectory(resourceFolder, false);
			}
			catch (Exception e2)
			{
				error = true;
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(29025), new object[]
				{
					resourceFolder,
					e2
				});
			}
			return error;
		}
		/// <summary>
		/// Moves one file from a full path, typically in a temp folder, to its place under the
		/// destination resource. On failure it removes the destination folder built for the file
		/// and returns false instead of throwing.
		/// </summary>
		public async Task<bool> MoveFileSystemToResource(ExamFile file, string sourceFullPath, Resource destResource, CancellationToken cancellationToken)
		{
			// Declared outside the try so the catch block can also clean up the destination
			// folder.
			string destFullPath = string.Empty;
			try
			{
				destFullPath = file.GetFileFullPath(destResource);
				FileOperation.CreateDirectoryFromFullPath(destFullPath);
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27111), new object[]
				{
					sourceFullPath,
					destFullPath
				});
				// A destination file of the same length is taken as already moved, so the temp
				// copy is deleted, the destination file kept and the rename skipped, which lets an
				// interrupted transfer be retried.
				if (FileOperation.ExistSameLengthFile(sourceFullPath, destFullPath))
				{
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(26906), new object[]
					{
						destFullPath
					});
					File.Delete(sourceFullPath);
					return true;
				}
				// When the rename fails the folder created for the destination is removed again;
				// the source file is left where it was.
				if (!await this.RenameFileAsync(sourceFullPath, destFullPath, cancellationToken))
				{
					FileOperation.DeleteDirectoryFromFullPath(destFullPath);
					return false;
				}
				return true;
			}
			catch (Exception e)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(26879), new object[]
				{
					e
				});
				FileOperation.DeleteDirectoryFromFullPath(destFullPath);
				return false;
			}
		}
		/// <summary>
		/// Copies one file from a resource into a plain folder, leaving the source untouched.
		/// Returns false for a locked source or any failure, true when the copy succeeded or an
		/// equal-length file is already there.
		/// </summary>
		public async Task<bool> CopyFileSystemFromResource(ExamFile file, Resource sourceResource, string destFolder, CancellationToken cancellationToken)
		{
			if (file.IsFileIoLocked(sourceResource))
			{
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(26672), new object[]
				{
					file.GetFileFullPath(sourceResource)
				});
				return false;
			}
			try
			{
				string sourceFullPath = file.GetFileFullPath(sourceResource);
				string destFullPath = file.GetFileFullPath(destFolder);
				FileOperation.CreateDirectoryFromFullPath(destFullPath);
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(26713), new object[]
				{
					sourceFullPath,
					destFullPath
				});
				// An existing destination of the same length counts as a finished copy, so a
				// repeated run skips work that is already done.
				if (FileOperation.ExistSameLengthFile(sourceFullPath, destFullPath))
				{
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28555), new object[]
					{
						destFullPath
					});
					return true;
				}
				if (!await this.CopyFileAsync(sourceFullPath, destFullPath, cancellationToken))
				{
					TransferProcessor.Log.Debug(ResourceStrings.GetString(28432));
					return false;
				}
				TransferProcessor.Log.Debug(ResourceStrings.GetString(28410));
				return true;
			}
			catch (Exception e)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(28487), new object[]
				{
					e
				});
				return false;
			}
		}
		/// <summary>
		/// Streams one file to its destination and returns false rather than throwing. The source
		/// is opened with FileShare.None so no other writer can change it mid-copy, and File.Create
		/// truncates any existing destination file.
		/// </summary>
		private async Task<bool> CopyFileAsync(string inSourcePath, string inDestPath, CancellationToken ct)
		{
			try
			{
				FileOperation.CreateDirectoryFromFullPath(inDestPath);
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28221), new object[]
				{
					inSourcePath,
					inDestPath
				});
				using (FileStream sourceStream = File.Open(inSourcePath, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					using (FileStream destinationStream = File.Create(inDestPath, 81920, FileOptions.SequentialScan))
					{
						// 81920-byte buffer, the same size as for the destination stream; the
						// token is checked between chunks, so cancellation can leave a partial
						// file.
						await sourceStream.CopyToAsync(destinationStream, 81920, ct);
					}
				}
			}
			catch (OperationCanceledException)
			{
				TransferProcessor.Log.Debug(ResourceStrings.GetString(28163));
				try
				{
					// Removes the partial file that cancellation leaves behind, so a half-written
					// destination is not taken for a complete one later.
					File.Delete(inDestPath);
				}
				catch (Exception e)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(28233), new object[]
					{
						inDestPath,
						e.Message
					});
				}
				return false;
			}
			catch (IOException e2)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(28148), new object[]
				{
					e2.Message
				});
				return false;
			}
			catch (Exception e3)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(27948), new object[]
				{
					e3
				});
				return false;
			}
			// True is reached only after both using blocks have closed the streams, so the
			// destination file is complete and released.
			return true;
		}
		/// <summary>
		/// Wraps FileOperation.RenameFile with logging and cleanup; it awaits nothing, so it
		/// completes synchronously.
		/// </summary>
		private async Task<bool> RenameFileAsync(string inSourcePath, string inDestPath, CancellationToken ct)
		{
			try
			{
				FileOperation.CreateDirectoryFromFullPath(inDestPath);
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28012), new object[]
				{
					inSourcePath,
					inDestPath
				});
				FileOperation.RenameFile(inSourcePath, inDestPath);
			}
			catch (OperationCanceledException)
			{
				TransferProcessor.Log.Debug(ResourceStrings.GetString(27827));
				try
				{
					File.Delete(inDestPath);
				}
				catch (Exception e)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(27897), new object[]
					{
						inDestPath,
						e.Message
					});
				}
				return false;
			}
			catch (Exception e2)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(27684), new object[]
				{
					e2.Message
				});
				try
				{
					// Removes the destination folder prepared above; a failure here is only
					// logged, and the original error's message is logged with it.
					FileOperation.DeleteDirectoryFromFullPath(inDestPath);
				}
				catch (Exception)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(27717), new object[]
					{
						e2.Message
					});
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// Moves each listed file from the temp folder into the destination resource. On the first
		/// failure the whole temp folder is deleted recursively and every listed file is deleted
		/// from the destination, including ones not yet moved, so a failed call leaves neither
		/// copy.
		/// </summary>
		public async Task<bool> MoveExamFileSystemFromTempAsync(List<ExamFile> examFilesCopiedToDestination, string tempResourceFolder, Resource destResource, IProgress<int> progress, CancellationToken cancellationToken)
		{
			try
			{
				foreach (ExamFile examFile in examFilesCopiedToDestination)
				{
					string sourcePath = examFile.GetFileFullPath(tempResourceFolder);
					examFile.GetFileFullPath(destResource);
					if (!await this.MoveFileSystemToResource(examFile, sourcePath, destResource, cancellationToken))
					{
						FileOperation.DeleteDirectory(tempResourceFolder, true);
						this.DeleteExamFileSystem(examFilesCopiedToDestination, destResource);
						return false;
					}
				}
				return true;
			}
			catch (Exception e)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(25576), new object[]
				{
					e
				});
				FileOperation.DeleteDirectory(tempResourceFolder, true);
				this.DeleteExamFileSystem(examFilesCopiedToDestination, destResource);
				return false;
			}
		}
		/// <summary>
		/// Renames each old file inside resourceFolder to the path of its matching file in
		/// examDest, then rewrites the video file numbers in EEG headers from old IDs to new IDs.
		/// Returns the new files, or null on any rename or header failure; renames done before a
		/// failure are not undone.
		/// </summary>
		public List<ExamFile> ModifyExamFileSystem(List<ExamFile> examFileToModify, Exam examDest, string resourceFolder)
		{
			EegHeader4Helper eegHeader4Helper = new EegHeader4Helper();
			Dictionary<ExamFile, ExamFile> dictOldNewFiles = new Dictionary<ExamFile, ExamFile>();
			foreach (ExamFile oldFile in examFileToModify)
			{
				try
				{
					// The match uses ExamFile.Equals. A file without a match gets no entry, and
					// the lookup below then throws, so the method returns null.
					ExamFile newFile = examDest.ExamFiles.Where(t => t.Equals(oldFile)).FirstOrDefault();
					if (newFile != null)
					{
						// Dictionary.Add throws on a repeated old file; the catch logs it and
						// keeps the first mapping.
						dictOldNewFiles.Add(oldFile, newFile);
					}
				}
				catch (Exception ex)
				{
					TransferProcessor.Log.Debug(ex.ToString());
				}
			}
			try
			{
				string examFullPath = examDest.GetExamFullPath(resourceFolder);
				// The exam folder is created once up front; each file's own folder is still
				// created before its rename.
				FileOperation.CreateDirectory(examFullPath);
				foreach (ExamFile oldFile in examFileToModify)
				{
					string sourceFile = oldFile.GetFileFullPath(resourceFolder);
					string destFile = dictOldNewFiles[oldFile].GetFileFullPath(resourceFolder);
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28808), new object[]
					{
						destFile
					});
					FileOperation.CreateDirectoryFromFullPath(destFile);
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28879), new object[]
					{
						sourceFile,
						destFile
					});
					FileOperation.RenameFile(sourceFile, destFile);
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28690), new object[]
					{
						sourceFile,
						destFile
					});
				}
			}
			catch (Exception e2)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(28749), new object[]
				{
					e2
				});
				return null;
			}
			List<ExamFile> examFilesCopiedToDestination = dictOldNewFiles.Values.ToList();
			// Only EEG files carry video references, so only their headers are rewritten.
			List<ExamFile> examFilesToAdjust = examFilesCopiedToDestination.FindAll(t => t.IsEeg());
			foreach (ExamFile fileToAdjust in examFilesToAdjust)
			{
				string fileFullPath = fileToAdjust.GetFileFullPath(resourceFolder);
				try
				{
					List<int> videoReferences = eegHeader4Helper.ReadVideoFileNumbers(fileFullPath);
					List<int> newVideoFileNumbers = new List<int>();
					foreach (int videoIdReference in videoReferences)
					{
						ExamFile videoReferenceFile = (from t in examFileToModify
						where t.ID == videoIdReference
						select t).FirstOrDefault();
						if (videoReferenceFile != null)
						{
							// Maps an old ID to the new file's ID, e.g. a header listing 12, where
							// old file 12 matches a new file with ID 40, is rewritten as 40.
							newVideoFileNumbers.Add(dictOldNewFiles[videoReferenceFile].ID);
						}
						else
						{
							// A reference to a file outside this batch is logged and dropped from
							// the rewritten list.
							TransferProcessor.Log.WarnFormat(ResourceStrings.GetString(30602), new object[]
							{
								videoIdReference
							});
						}
					}
					eegHeader4Helper.WriteVideoFileNumbers(fileFullPath, newVideoFileNumbers);
				}
				catch (Exception e)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(30658), new object[]
					{
						fileFullPath,
						e
					});
					return null;
				}
			}
			return examFilesCopiedToDestination;
		}
		/// <summary>
		/// Same-drive counterpart of MoveExamAsync: it renames each file instead of copying, so
		/// nothing needs deleting afterwards. If a file is locked, a rename fails or the save
		/// throws, files already moved are renamed back to the source.
		/// </summary>
		public bool MoveExamSameDrive(Exam exam, Resource sourceResource, Resource destResource, ArchiveContext sourceContext)
		{
			List<ExamFile> examFilesToCopy = new List<ExamFile>();
			List<ExamFile> examFilesTransferredToDestination = new List<ExamFile>();
			foreach (ExamFile examFile in exam.ExamFiles)
			{
				if (examFile.CanPerformMoveTo(sourceResource))
				{
					examFilesToCopy.Add(examFile);
				}
			}
			foreach (ExamFile examFile in examFilesToCopy)
			{
				string sourcePath = examFile.GetFileFullPath(sourceResource);
				string destPath = examFile.GetFileFullPath(destResource);
				if (examFile.IsFileIoLocked(sourceResource))
				{
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(30571), new object[]
					{
						sourcePath
					});
					break;
				}
				try
				{
					FileOperation.CreateDirectoryFromFullPath(destPath);
					FileOperation.RenameFile(sourcePath, destPath);
				}
				catch (Exception ex)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(30376), new object[]
					{
						sourcePath,
						destPath,
						ex.Message
					});
					break;
				}
				examFilesTransferredToDestination.Add(examFile);
			}
			if (examFilesTransferredToDestination.Count == examFilesToCopy.Count)
			{
				TransferProcessor.Log.Debug(ResourceStrings.GetString(30410));
				exam.Patient.SetVisibleInResource(destResource);
				TransferProcessor.Log.Debug(ResourceStrings.GetString(30292));
				foreach (ExamFile examFileDest in examFilesToCopy)
				{
					examFileDest.UsedByResource = destResource.Description;
				}
				try
				{
					sourceContext.SaveChanges();
				}
				catch (Exception ex2)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(30109), new object[]
					{
						ex2.Message
					});
					// Renames back each moved file; a failed rename-back is only logged and the
					// rest are still tried.
					foreach (ExamFile examFileDest in examFilesTransferredToDestination)
					{
						string sourcePath = examFileDest.GetFileFullPath(destResource);
						string destPath = examFileDest.GetFileFullPath(sourceResource);
						try
						{
							FileOperation.RenameFile(sourcePath, destPath);
						}
						catch (Exception ex3)
						{
							TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(30003), new object[]
							{
								sourcePath,
								destPath,
								ex3.Message
							});
						}
					}
					return false;
				}
				TransferProcessor.Log.Debug(ResourceStrings.GetString(30020));
				return true;
			}
			TransferProcessor.Log.Debug(ResourceStrings.GetString(29837));
			// Undoes the partial move the same way as a failed save, renaming each moved file back
			// to its source path.
			foreach (ExamFile examFileDest in examFilesTransferredToDestination)
			{
				string sourcePath = examFileDest.GetFileFullPath(destResource);
				string destPath = examFileDest.GetFileFullPath(sourceResource);
				try
				{
					FileOperation.RenameFile(sourcePath, destPath);
				}
				catch (Exception ex4)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(30003), new object[]
					{
						sourcePath,
						destPath,
						ex4.Message
					});
				}
			}
			return false;
		}
	}
}
