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
	/// Moves, copies and renames an exam's files between resources and a temporary folder, keeping
	/// the archive database in step and undoing file work when a later step fails.
	/// </summary>
	public sealed class TransferProcessor
	{
		private static readonly ILog Log = LogManager.GetCurrentClassLogger();
		public async Task<bool> MoveExamAsync(Exam exam, Resource sourceResource, Resource destResource, ArchiveContext sourceContext, IProgress<int> progress, CancellationToken cancellationToken)
		{
			bool result;
			string fileFullPath;
			List<ExamFile> list = new List<ExamFile>();
			List<ExamFile> list2 = new List<ExamFile>();
			string fileFullPath2;
			foreach (ExamFile current in exam.ExamFiles)
			{
				if (current.CanPerformMoveTo(sourceResource))
				{
					list.Add(current);
				}
			}
			foreach (ExamFile current2 in list)
			{
				fileFullPath = current2.GetFileFullPath(sourceResource);
				fileFullPath2 = current2.GetFileFullPath(destResource);
				if (current2.IsFileIoLocked(sourceResource))
				{
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(29747), new object[]
					{
						fileFullPath
					});
					break;
				}
				else
				{
					if (await this.CopyFileAsync(fileFullPath, fileFullPath2, cancellationToken))
					{
						list2.Add(current2);
						if (progress != null)
						{
							// Percent of eligible files copied so far, for example 3 of 4 gives
							// 75. Integer division rounds down, and the divisor cannot be zero
							// inside this loop.
							progress.Report(list2.Count * 100 / list.Count);
						}
					}
					else
					{
						break;
					}
				}
			}
			// Success needs every eligible file copied; a locked file or a failed copy stops the
			// loop early and the counts differ. With no eligible files both counts are zero, so
			// the exam is still marked as moved.
			if (list2.Count == list.Count)
			{
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(29797), new object[0]);
				// Visibility and UsedByResource are changed in memory first and written by the
				// single SaveChanges call below.
				exam.Patient.SetVisibleInResource(destResource);
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27643), new object[0]);
				using (List<ExamFile>.Enumerator enumerator3 = list.GetEnumerator())
				{
					while (enumerator3.MoveNext())
					{
						ExamFile current3 = enumerator3.Current;
						current3.UsedByResource = destResource.Description;
					}
				}
				try
				{
					// The database is saved only after all copies exist, and the source files are
					// deleted only after the save succeeds, so a failure at any point still leaves
					// a full set of files that matches the database.
					sourceContext.SaveChanges();
				}
				catch (Exception e)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(27588), new object[]
					{
						e
					});
					this.DeleteExamFileSystem(list2, destResource);
					result = false;
					return result;
				}
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27494), new object[0]);
				this.DeleteExamFileSystem(list, sourceResource);
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27310), new object[0]);
				result = true;
				return result;
			}
			TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27380), new object[0]);
			this.DeleteExamFileSystem(list2, destResource);
			result = false;
			return result;
		}
		public async Task<List<ExamFile>> CopyExamFileSystemToTempAsync(List<ExamFile> examFilesToCopy, Resource sourceResource, string tempResourceFolder, IProgress<int> progress, CancellationToken cancellationToken)
		{
			List<ExamFile> result;
			TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(27246), new object[0]);
			List<ExamFile> list = new List<ExamFile>();
			using (List<ExamFile>.Enumerator enumerator = examFilesToCopy.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ExamFile current = enumerator.Current;
					if (current.CanPerformCopyTo(sourceResource))
					{
						bool flag = await this.CopyFileSystemFromResource(current, sourceResource, tempResourceFolder, cancellationToken);
						if (flag)
						{
							list.Add(current);
							if (progress != null)
							{
								// The divisor is the full input list, not just the files that pass
								// CanPerformCopyTo, so skipped files keep the reported value below
								// 100 even when the copy succeeds.
								progress.Report(list.Count * 100 / examFilesToCopy.Count);
							}
						}
						else
						{
							break;
						}
					}
				}
			}
			// Skipped files also count as missing here, so one ineligible file makes the whole
			// copy fail and clears what was copied to the temp folder.
			if (list.Count != examFilesToCopy.Count)
			{
				TransferProcessor.Log.TraceFormat(ResourceStrings.GetString(27062), new object[]
				{
					examFilesToCopy.Count,
					list.Count
				});
				this.DeleteExamFileSystem(list, tempResourceFolder);
				result = null;
			}
			else
			{
				result = list;
			}
			return result;
		}
		public bool DeleteExamFileSystem(ICollection<ExamFile> examFiles, Resource resource)
		{
			return this.DeleteExamFileSystem(examFiles, resource.PathResource);
		}
		/// <summary>
		/// Returns true when any delete failed, not when it succeeded; every failure is logged and
		/// the loop keeps going so as many files as possible are removed.
		/// </summary>
		public bool DeleteExamFileSystem(ICollection<ExamFile> examFiles, string resourceFolder)
		{
			bool result = false;
			string fullPath;
			foreach (ExamFile current in examFiles)
			{
				fullPath = current.GetFileFullPath(resourceFolder);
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
					result = true;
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
				result = true;
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(29025), new object[]
				{
					resourceFolder,
					e2
				});
			}
			return result;
		}
		public async Task<bool> MoveFileSystemToResource(ExamFile file, string sourceFullPath, Resource destResource, CancellationToken cancellationToken)
		{
			string destFullPath = string.Empty;
			bool result;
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
					result = true;
				}
				else
				{
					bool copyRes = await this.RenameFileAsync(sourceFullPath, destFullPath, cancellationToken);
					if (!copyRes)
					{
						FileOperation.DeleteDirectoryFromFullPath(destFullPath);
						result = false;
					}
					else
					{
						result = true;
					}
				}
			}
			catch (Exception e)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(26879), new object[]
				{
					e
				});
				FileOperation.DeleteDirectoryFromFullPath(destFullPath);
				result = false;
			}
			return result;
		}
		public async Task<bool> CopyFileSystemFromResource(ExamFile file, Resource sourceResource, string destFolder, CancellationToken cancellationToken)
		{
			bool result;
			if (file.IsFileIoLocked(sourceResource))
			{
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(26672), new object[]
				{
					file.GetFileFullPath(sourceResource)
				});
				result = false;
			}
			else
			{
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
					// Same-length check lets a rerun skip files already copied; the length is the
					// only thing compared.
					if (FileOperation.ExistSameLengthFile(sourceFullPath, destFullPath))
					{
						TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28555), new object[]
						{
							destFullPath
						});
						result = true;
					}
					else
					{
						bool copyRes = await this.CopyFileAsync(sourceFullPath, destFullPath, cancellationToken);
						if (!copyRes)
						{
							TransferProcessor.Log.Debug(ResourceStrings.GetString(28432));
							result = false;
						}
						else
						{
							TransferProcessor.Log.Debug(ResourceStrings.GetString(28410));
							result = true;
						}
					}
				}
				catch (Exception e)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(28487), new object[]
					{
						e
					});
					result = false;
				}
			}
			return result;
		}
		private async Task<bool> CopyFileAsync(string inSourcePath, string inDestPath, CancellationToken ct)
		{
			bool result;
			try
			{
				FileOperation.CreateDirectoryFromFullPath(inDestPath);
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28221), new object[]
				{
					inSourcePath,
					inDestPath
				});
				// FileShare.None opens the source exclusively, so a file still being written makes
				// the open throw and the copy report false instead of copying partial data.
				using (FileStream sourceStream = File.Open(inSourcePath, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					// File.Create truncates an existing destination; 81920 bytes is the buffer
					// size for both the stream and CopyToAsync.
					using (FileStream destinationStream = File.Create(inDestPath, 81920, FileOptions.SequentialScan))
					{
						await sourceStream.CopyToAsync(destinationStream, 81920, ct);
					}
				}
			}
			catch (OperationCanceledException)
			{
				TransferProcessor.Log.Debug(ResourceStrings.GetString(28163));
				// A cancelled copy leaves a partial destination file, which is deleted so it
				// cannot later pass the same-length check.
				try
				{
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
				result = false;
				return result;
			}
			catch (IOException e2)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(28148), new object[]
				{
					e2.Message
				});
				result = false;
				return result;
			}
			catch (Exception e3)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(27948), new object[]
				{
					e3
				});
				result = false;
				return result;
			}
			result = true;
			return result;
		}
		private async Task<bool> RenameFileAsync(string inSourcePath, string inDestPath, CancellationToken ct)
		{
			bool result;
			try
			{
				FileOperation.CreateDirectoryFromFullPath(inDestPath);
				TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28012), new object[]
				{
					inSourcePath,
					inDestPath
				});
				// The rename is synchronous, so the token is never checked and the cancel branch
				// below only handles a cancellation thrown by FileOperation itself.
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
				result = false;
				return result;
			}
			catch (Exception e2)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(27684), new object[]
				{
					e2.Message
				});
				try
				{
					FileOperation.DeleteDirectoryFromFullPath(inDestPath);
				}
				catch (Exception)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(27717), new object[]
					{
						e2.Message
					});
				}
				result = false;
				return result;
			}
			result = true;
			return result;
		}
		public async Task<bool> MoveExamFileSystemFromTempAsync(List<ExamFile> examFilesCopiedToDestination, string tempResourceFolder, Resource destResource, IProgress<int> progress, CancellationToken cancellationToken)
		{
			bool result;
			try
			{
				using (List<ExamFile>.Enumerator enumerator = examFilesCopiedToDestination.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ExamFile current = enumerator.Current;
						string fileFullPath = current.GetFileFullPath(tempResourceFolder);
						// The return value is discarded; MoveFileSystemToResource works out the
						// destination path itself.
						current.GetFileFullPath(destResource);
						bool flag = await this.MoveFileSystemToResource(current, fileFullPath, destResource, cancellationToken);
						if (!flag)
						{
							// One failed move drops the whole temp folder and every destination
							// file in the list, including files that were already moved.
							FileOperation.DeleteDirectory(tempResourceFolder, true);
							this.DeleteExamFileSystem(examFilesCopiedToDestination, destResource);
							result = false;
							return result;
						}
					}
				}
				result = true;
			}
			catch (Exception e)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(25576), new object[]
				{
					e
				});
				FileOperation.DeleteDirectory(tempResourceFolder, true);
				this.DeleteExamFileSystem(examFilesCopiedToDestination, destResource);
				result = false;
			}
			return result;
		}
		public List<ExamFile> ModifyExamFileSystem(List<ExamFile> examFileToModify, Exam examDest, string resourceFolder)
		{
			List<ExamFile> result;
			EegHeader4Helper eegHeader4Helper = new EegHeader4Helper();
			Dictionary<ExamFile, ExamFile> dictionary = new Dictionary<ExamFile, ExamFile>();
			foreach (ExamFile current in examFileToModify)
			{
				try
				{
					// Matching relies on ExamFile.Equals, so a source file with no equal file in
					// the destination exam gets no dictionary entry; the rename loop below then
					// throws KeyNotFoundException for it and the method returns null.
					ExamFile examFile = examDest.ExamFiles.Where((ExamFile t) => t.Equals(current)).FirstOrDefault<ExamFile>();
					if (examFile != null)
					{
						dictionary.Add(current, examFile);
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
				FileOperation.CreateDirectory(examFullPath);
				foreach (ExamFile current2 in examFileToModify)
				{
					string fileFullPath = current2.GetFileFullPath(resourceFolder);
					string fileFullPath2 = dictionary[current2].GetFileFullPath(resourceFolder);
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28808), new object[]
					{
						fileFullPath2
					});
					FileOperation.CreateDirectoryFromFullPath(fileFullPath2);
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28879), new object[]
					{
						fileFullPath,
						fileFullPath2
					});
					FileOperation.RenameFile(fileFullPath, fileFullPath2);
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(28690), new object[]
					{
						fileFullPath,
						fileFullPath2
					});
				}
			}
			catch (Exception e2)
			{
				TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(28749), new object[]
				{
					e2
				});
				result = null;
				return result;
			}
			result = dictionary.Values.ToList<ExamFile>();
			// Only EEG files carry video references; each listed source ID is swapped for the ID
			// of its renamed counterpart, so a header listing source IDs 5 and 9 whose pairs are
			// 12 and 20 is rewritten to 12 and 20.
			List<ExamFile> list = result.FindAll((ExamFile t) => t.IsEeg());
			using (List<ExamFile>.Enumerator enumerator3 = list.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					ExamFile current3 = enumerator3.Current;
					string fileFullPath3 = current3.GetFileFullPath(resourceFolder);
					try
					{
						List<int> list2 = eegHeader4Helper.ReadVideoFileNumbers(fileFullPath3);
						List<int> list3 = new List<int>();
						using (List<int>.Enumerator enumerator4 = list2.GetEnumerator())
						{
							while (enumerator4.MoveNext())
							{
								int current4 = enumerator4.Current;
								ExamFile examFile2 = (from t in examFileToModify
								where t.ID == current4
								select t).FirstOrDefault<ExamFile>();
								// An ID with no matching file being modified is dropped from the
								// rewritten list, so the header ends up with fewer entries than it
								// had.
								if (examFile2 != null)
								{
									list3.Add(dictionary[examFile2].ID);
								}
								else
								{
									TransferProcessor.Log.WarnFormat(ResourceStrings.GetString(30602), new object[]
									{
										current4
									});
								}
							}
						}
						eegHeader4Helper.WriteVideoFileNumbers(fileFullPath3, list3);
					}
					catch (Exception e)
					{
						TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(30658), new object[]
						{
							fileFullPath3,
							e
						});
						// Files already renamed and headers already rewritten are not reverted
						// here; a null result leaves cleanup to the caller.
						result = null;
						return result;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// For source and destination on the same drive files are renamed rather than copied, so a
		/// failure must rename files back to the source rather than delete them.
		/// </summary>
		public bool MoveExamSameDrive(Exam exam, Resource sourceResource, Resource destResource, ArchiveContext sourceContext)
		{
			List<ExamFile> list = new List<ExamFile>();
			List<ExamFile> list2 = new List<ExamFile>();
			foreach (ExamFile current in exam.ExamFiles)
			{
				if (current.CanPerformMoveTo(sourceResource))
				{
					list.Add(current);
				}
			}
			foreach (ExamFile current2 in list)
			{
				string fileFullPath = current2.GetFileFullPath(sourceResource);
				string fileFullPath2 = current2.GetFileFullPath(destResource);
				if (current2.IsFileIoLocked(sourceResource))
				{
					TransferProcessor.Log.DebugFormat(ResourceStrings.GetString(30571), new object[]
					{
						fileFullPath
					});
					break;
				}
				try
				{
					FileOperation.CreateDirectoryFromFullPath(fileFullPath2);
					FileOperation.RenameFile(fileFullPath, fileFullPath2);
				}
				catch (Exception ex)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(30376), new object[]
					{
						fileFullPath,
						fileFullPath2,
						ex.Message
					});
					break;
				}
				list2.Add(current2);
			}
			if (list2.Count == list.Count)
			{
				TransferProcessor.Log.Debug(ResourceStrings.GetString(30410));
				exam.Patient.SetVisibleInResource(destResource);
				TransferProcessor.Log.Debug(ResourceStrings.GetString(30292));
				using (List<ExamFile>.Enumerator enumerator3 = list.GetEnumerator())
				{
					while (enumerator3.MoveNext())
					{
						ExamFile current3 = enumerator3.Current;
						current3.UsedByResource = destResource.Description;
					}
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
					// Rollback after a failed save renames each moved file back; a failed rename
					// is logged and the loop goes on with the rest, and the method returns false
					// either way.
					foreach (ExamFile current4 in list2)
					{
						string fileFullPath3 = current4.GetFileFullPath(destResource);
						string fileFullPath4 = current4.GetFileFullPath(sourceResource);
						try
						{
							FileOperation.RenameFile(fileFullPath3, fileFullPath4);
							continue;
						}
						catch (Exception ex3)
						{
							TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(30003), new object[]
							{
								fileFullPath3,
								fileFullPath4,
								ex3.Message
							});
							continue;
						}
					}
					return false;
				}
				TransferProcessor.Log.Debug(ResourceStrings.GetString(30020));
				return true;
			}
			TransferProcessor.Log.Debug(ResourceStrings.GetString(29837));
			foreach (ExamFile current5 in list2)
			{
				string fileFullPath5 = current5.GetFileFullPath(destResource);
				string fileFullPath6 = current5.GetFileFullPath(sourceResource);
				try
				{
					FileOperation.RenameFile(fileFullPath5, fileFullPath6);
				}
				catch (Exception ex4)
				{
					TransferProcessor.Log.ErrorFormat(ResourceStrings.GetString(30003), new object[]
					{
						fileFullPath5,
						fileFullPath6,
						ex4.Message
					});
				}
			}
			return false;
		}
	}
}
