/*
 * Drives the cloud backup screen: each command sets IsReady to false, runs one cloud operation on
 * a lazily built CloudOperations instance, and reports the outcome with an alert. The instance is
 * cached in _cloudOperations and dropped whenever UseOneDrive changes, so the next command builds
 * one for the newly chosen provider. Database archives are uploaded, downloaded into a temporary
 * directory and moved to a path the user picks, or deleted. Operation logs are uploaded and then
 * reset locally, or downloaded and replayed oldest first; the application restarts if any replayed
 * operation succeeded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using LorsaRix.JalreZoCloudServices;
using LorsaRix.MelveRio;
using BeldaZa.Properties;
using AlviMex;
using Microsoft.Win32;
using Forms = System.Windows.Forms;
using MsgBox = LorsaRix.MelveRio.Alerts;

namespace BeldaZa.ViewModels
{
	class CloudSyncViewModel : ViewModelBase
	{
		CloudOperations _cloudOperations;
		public bool IsReady { get => Get(true); set => Set(value); }

		/// <summary>
		/// Built on first use: UseOneDrive true selects CloudType.Microsoft and false selects
		/// Google, and a null AppGuid is passed as Guid.Empty.
		/// </summary>
		CloudOperations CloudOperations => _cloudOperations ??= new CloudOperations(Settings.Default.UseOneDrive ? CloudType.Microsoft : CloudType.Google, App.Operations.DbGuid, AppInfo.GetInstance().AppGuid ?? Guid.Empty);

		public bool UseOneDrive
		{
			get => Get(Settings.Default.UseOneDrive);
			set
			{
				if (Set(value))
				{
					Settings.Default.UseOneDrive = value;
					Settings.Default.Save();
					// Clearing the cache makes the next CloudOperations access build an instance
					// for the new provider; without it, commands would keep using the old one.
					_cloudOperations = null;
				}
			}
		}

		public RelayCommand TestConnectionCommand => Get(TestConnection);

		async void TestConnection()
		{
			IsReady = false;
			string result = await CloudOperations.TestConnectionAsync();
			// TestConnectionAsync signals success with a null or empty string; any other text is
			// shown as the error.
			if (string.IsNullOrEmpty(result))
			{
				MsgBox.Info("Connection successful");
			}
			else
			{
				MsgBox.Error(result);
			}
			IsReady = true;
		}

		public RelayCommand UploadDbCommand => Get(UploadDb);

		async void UploadDb()
		{
			IsReady = false;

			try
			{
				// CloudBackupsToKeep is passed with this upload, while the operation log upload
				// below passes 0.
				CommonFileInfo fileInfo = await CloudOperations.UploadAsync(App.DbPath, App.DbPassword, Settings.Default.CloudBackupsToKeep);
				MsgBox.Info($"'{fileInfo.Path}' uploaded");
			}
			catch (Exception xcp)
			{
				MsgBox.Error(xcp);
			}

			IsReady = true;
		}

		public RelayCommand DownloadDbCommand => Get(DownloadDb);

		void DownloadDb()
		{
			// The work runs in an async local function that is called without being awaited, so
			// DownloadDb returns at once while the dialog and download go on.
			async void DownloadDbImpl()
			{
				IsReady = false;
				string tmpDir = null;
				try
				{
					var sfd = new SaveFileDialog
					{
						ValidateNames = true,
						FileName = System.IO.Path.GetFileName(App.DbPath),
					};
					if (sfd.ShowDialog() == true)
					{
						// The temp directory is created only after the user confirms; if the
						// dialog is cancelled, tmpDir stays null and the finally block's check
						// skips the delete.
						tmpDir = ExtensionMethods.CreateTempDir();
						(string tmpFile, _, DateTime modifiedTime) = await CloudOperations.DownloadLatestFileAsync(AlviMex.CloudOperations.DbFilePattern, tmpDir, App.DbPassword);
						if (tmpFile == null)
						{
							MsgBox.Warning("No suitable file found");
							// Returning here still runs the finally block, which removes the temp
							// directory and sets IsReady back to true.
							return;
						}

						// File.Move throws when the target already exists, so a file already at
						// the chosen path is removed first.
						if (System.IO.File.Exists(sfd.FileName))
						{
							System.IO.File.Delete(sfd.FileName);
						}

						System.IO.File.Move(tmpFile, sfd.FileName);
						// The moved file is given App.DbPassword, with an empty string passed as
						// its current password.
						App.Operations.ChangePassword(sfd.FileName, "", App.DbPassword);
						MsgBox.Info($"'{sfd.FileName}' ({modifiedTime:G}) downloaded");
					}
				}
				catch (Exception xcp)
				{
					MsgBox.Error(xcp);
				}
				finally
				{
					try
					{
						if (!string.IsNullOrEmpty(tmpDir) && System.IO.Directory.Exists(tmpDir))
						{
							System.IO.Directory.Delete(tmpDir, true);
						}
					}
					catch (Exception xcp)
					{
						MsgBox.Debug(xcp);
					}

					IsReady = true;
				}
			}

			DownloadDbImpl();
		}

		public RelayCommand DeleteDbCommand => Get(DeleteDb);

		async void DeleteDb()
		{
			if (MsgBox.Ask("Do you want to delete all uploaded database archives from the cloud?"))
			{
				IsReady = false;

				try
				{
					MsgBox.Info($"{await CloudOperations.DeleteFilesAsync(AlviMex.CloudOperations.DbFilePattern)} file(s) deleted");
				}
				catch (Exception xcp)
				{
					MsgBox.Error(xcp);
				}

				IsReady = true;
			}
		}

		public RelayCommand UploadOpLogCommand => Get(UploadOpLog);

		async void UploadOpLog()
		{
			string filePath = App.Operations.OperationLog?.Path;
			if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
			{
				MsgBox.Warning("Local operation log not found");
				return;
			}

			IsReady = false;

			try
			{
				CommonFileInfo fileInfo = await CloudOperations.UploadAsync(filePath, App.DbPassword, 0);
				// ResetFile runs only after UploadAsync returns; if the upload throws, the local
				// log is left untouched.
				App.Operations.OperationLog.ResetFile();

				MsgBox.Info($"'{fileInfo.Path}' uploaded");
			}
			catch (Exception xcp)
			{
				MsgBox.Error(xcp);
			}

			IsReady = true;
		}

		public RelayCommand SyncWithOpLogCommand => Get(SyncWithOpLog);

		async void SyncWithOpLog()
		{
			IsReady = false;

			string workDir = ExtensionMethods.CreateTempDir();
			var anyChange = false;

			try
			{
				// GetSyncData is passed to the download, and SetSyncData below records each
				// replayed file, so the stored sync data changes as files are applied.
				var files = await CloudOperations.DownloadFilesAsync(AlviMex.CloudOperations.OpLogPattern, workDir, App.DbPassword, App.Operations.GetSyncData());
				if (!files.Any())
				{
					MsgBox.Warning("No suitable file found");
					// IsReady is reset here because this return skips the assignment at the end of
					// the method; the finally block still deletes the work directory.
					IsReady = true;
					return;
				}

				// Files are replayed in order of modified time, oldest first: logs stamped t1 < t2
				// apply t1's operations before t2's.
				foreach ((string filePath, string guidString, DateTime modifiedTime) in files.OrderBy(x => x.Item3))
				{
					(int succCount, List<string> errorMessages) = App.Operations.ReplayOperationList(filePath);
					App.Operations.SetSyncData(guidString, modifiedTime, succCount, errorMessages.Count);

					// One file with succCount 3 is enough to make anyChange true; files with zero
					// successes leave it unchanged.
					anyChange = anyChange || succCount > 0;

					if (errorMessages.Any())
					{
						MsgBox.Warning($"{succCount} successful operation(s){Environment.NewLine}Errors:{Environment.NewLine}{string.Join(Environment.NewLine, errorMessages)}");
					}
					else
					{
						MsgBox.Info($"{succCount} successful operation(s)");
					}
				}
			}
			catch (Exception xcp)
			{
				MsgBox.Error(xcp);
			}
			finally
			{
				try
				{
					System.IO.Directory.Delete(workDir, true);
				}
				catch (Exception xcp)
				{
					MsgBox.Debug(xcp);
				}

				// Because this check sits in finally, the restart still happens when a later file
				// throws after an earlier one has applied changes.
				if (anyChange)
				{
					MsgBox.Info("BeldaZa will restart to load new data");
					// Restart launches a new process and Shutdown ends the current WPF
					// application, so the replayed data is loaded fresh.
					Forms.Application.Restart();
					Application.Current.Shutdown();
				}
			}

			IsReady = true;
		}

		public RelayCommand DeleteOpLogCommand => Get(DeleteOpLog);

		async void DeleteOpLog()
		{
			if (MsgBox.Ask("Do you want to delete all uploaded operation logs from the cloud?"))
			{
				IsReady = false;

				try
				{
					MsgBox.Info($"{await CloudOperations.DeleteFilesAsync(AlviMex.CloudOperations.OpLogPattern)} file(s) deleted");
				}
				catch (Exception xcp)
				{
					MsgBox.Error(xcp);
				}

				IsReady = true;
			}
		}
	}
}
