/*
 * Downloads an update file into the temp folder, shows its progress and speed, and lets it be run
 * only after a DSA signature check passes. The constructor starts the download and a one-second
 * timer. The timer and the progress handler share byte counts under a lock to work out the rate.
 * On completion the signature is checked and the install button is shown; in unattended mode the
 * installer is started at once with elevation.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Media;
using System.Timers;
using System.Collections.Concurrent;
using HHTools.Utils;

namespace HHTools.AutoUpdate
{
	public partial class AutoUpdaterDownloadProgress : Window
	{
		/// <summary>
		/// Elapsed fires every second on a thread-pool thread, so the fields it shares with the
		/// progress handler are guarded by _DlRateLock.
		/// </summary>
		private Timer		_DlRateTimer;
		private object		_DlRateLock = new object();
		private float		_DlAvgRate = 0;
		private long		_DlBytesPrev = 0;

		private long		_DlBytesCur = 0;
		/// <summary>
		/// Because the tick is one second, the bytes added since the last tick equal the rate in
		/// bytes per second. For example, 3,145,728 new bytes give 3,145,728, which is shown later
		/// as 3.0 Mb/s.
		/// </summary>
		private void			OnDlTimerTick(object source, ElapsedEventArgs e)
		{
			lock (_DlRateLock)
			{
				long		dlSize = _DlBytesCur - _DlBytesPrev;
				_DlBytesPrev = _DlBytesCur;
				_DlAvgRate = dlSize;
			}
		}

		private string			_tempName;
		private AutoUpdaterAppCastItem	_item;
		private string			_referencedAssembly;
		private Sparkle			_sparkle;
		private bool			_unattend;

		public AutoUpdaterDownloadProgress(Sparkle sparkle, AutoUpdaterAppCastItem item, string referencedAssembly, bool Unattend)
		{
			InitializeComponent();
			_sparkle = sparkle;
			_item = item;
			_referencedAssembly = referencedAssembly;
			_unattend = Unattend;
			_BtInstall.Visibility = Visibility.Hidden;
			Title = "Downloading : " + item.AppName + " " + item.Version;
			_Pg.Maximum = 100;
			_Pg.Minimum = 0;
			string[] downloadInfos = item.DownloadLink.Split('/');
			string name = downloadInfos[downloadInfos.Length - 1];
			// The file keeps the last path segment of the link, so a link ending in setup.exe is
			// saved as %temp%\setup.exe, replacing any file of that name already there.
			_tempName = Environment.ExpandEnvironmentVariables("%temp%\\" + name);
			WebClient client = new WebClient();
			client.DownloadProgressChanged += Client_DownloadProgressChanged;
			client.DownloadFileCompleted += Client_DownloadFileCompleted;
			_DlRateTimer = new Timer(1000);
			_DlRateTimer.Elapsed += new ElapsedEventHandler(OnDlTimerTick);
			_DlAvgRate = 0;
			_DlBytesPrev = 0;
			_DlBytesCur = 0;
			// The counters are reset before the timer starts, so the first tick measures from
			// zero.
			_DlRateTimer.Start();
			Uri uri = new Uri(item.DownloadLink);
			client.DownloadFileAsync(uri, _tempName);
			// Center the window on the Primary Screen
			Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left + (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
			Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top + (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
		}

		private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// The timer is stopped and disposed first on every outcome, so no rate tick runs after
			// the download ends.
			_DlRateTimer.Stop();
			_DlRateTimer.Dispose();
			_Pg.Visibility = Visibility.Hidden;
			if (e.Cancelled || e.Error != null)
			{
				_sparkle.ReportDiagnosticMessage("Download failed: " + (e.Error != null ? e.Error.Message : "cancelled"));
				_PgText.Text = "Download failed.";
				return;
			}
			_PgText.Text = "Download complete.";
			_sparkle.ReportDiagnosticMessage("Finished downloading file to: " + _tempName);
			if (_item.DSASignature == null || _item.DSASignature.Length == 0)
			{
				// An unsigned download is never offered or run.
				_sparkle.ReportDiagnosticMessage("No DSA signature, download refused");
				_PgText.Text = "The downloaded file could not be verified.";
				return;
			}
			else
			{
				bool verified = false;
				_sparkle.ReportDiagnosticMessage("Performing DSA check");
				if (System.IO.File.Exists(_tempName))
				{
					string filePath = System.IO.Path.GetFullPath(_tempName);
					if (!System.IO.File.Exists(filePath))
					{
						throw new FileNotFoundException();
					}
					System.Reflection.Assembly assemblyFile = System.Reflection.Assembly.GetEntryAssembly();
					// Verification needs both an entry assembly and the public key file. If either
					// is missing, verified stays false and the download is refused.
					if (assemblyFile != null && AutoUpdaterDSAVerificator.ExistsPublicKey("AutoUpdater_DSA.pub"))
					{
						AutoUpdaterDSAVerificator	verifier = new AutoUpdaterDSAVerificator("AutoUpdater_DSA.pub");
						verified = verifier.VerifyDSASignature(_item.DSASignature, _tempName);
					}
				}
				if (!verified)
				{
					_sparkle.ReportDiagnosticMessage("DSA check failed");
					_PgText.Text = "The downloaded file could not be verified.";
					return;
				}
				_sparkle.ReportDiagnosticMessage("DSA check passed");
			}
			// The install button appears only after the signature check has passed.
			_BtInstall.Visibility = Visibility.Visible;
			// install and relaunch
			if (_unattend)
			{
				// Unattended mode skips the button and runs the installer straight away.
				OnInstallAndRelaunch(null, null);
			}
		}

		private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			_Pg.Value = (double)e.ProgressPercentage;
			float		dlMb = (float)(e.BytesReceived * (1f / (1024f * 1024f)));
			float		totalMb = (float)(e.TotalBytesToReceive * (1f / (1024f * 1024f)));
			float		lAvgRate = 0;
			lock (_DlRateLock)
			{
				_DlBytesCur = e.BytesReceived;
				lAvgRate = _DlAvgRate;
			}
			// The stored rate is in bytes per second. Dividing by 1024 gives Kb/s, and values
			// above 1024 are divided again and labelled Mb/s. For example, 2,097,152 becomes 2048,
			// then 2.0 Mb/s.
			lAvgRate = lAvgRate / 1024.0f;
			string	rateUnit = " Kb/s";

			if (lAvgRate > 1024.0f)
			{
				lAvgRate = lAvgRate / 1024.0f;
				rateUnit = " Mb/s";
			}

			_PgText.Text = "Downloading: " + dlMb.ToString("0.0") + "Mb / " + totalMb.ToString("0.0") + "Mb, " + lAvgRate.ToString("0.0") + rateUnit;
		}

		private void OnInstallAndRelaunch(object sender, RoutedEventArgs e)
		{
			string		appDir = Utils.AppSettings.ApplicationDirectory;
			string		name = _tempName;
			System.Diagnostics.Process process = new System.Diagnostics.Process {
				StartInfo = {
					FileName = name,
					WorkingDirectory = appDir,
					// .NET runs the file itself unless told to go through the shell, which alone
					// honours the "runas" verb.
					UseShellExecute = true,
					Verb = "runas"
				}
			};
			// The working directory is the application folder, not the temp folder that holds the
			// downloaded file.
			process.Start();
		}
	}
}
