/*
 * Reports background-job progress through a BackgroundWorker. ABFProcessProgressReporterBW keeps
 * one ABFProcessProgressStatus and updates its stage, message and target in place on each call. It
 * then hands that same object to BackgroundWorker.ReportProgress along with a whole percentage.
 * The shorter overloads pass NA or null so earlier values stay, and receivers hold a reference
 * that later reports keep changing.
 */
using System;
using System.ComponentModel;			// for backgroundWorker

namespace Zenronex.Files
{
	public class ABFProcessProgressStatus
	{
		public string TargetName { get;  set; }
		public string Message { get; set; }
		public ABFProcessProgressStage Stage { get; set; }
		public ABFProcessProgressStatus(string targetName, ABFProcessProgressStage stage, string message)
		{
			TargetName = targetName; Stage = stage; Message = message;
		}
		public ABFProcessProgressStatus(string targetName, ABFProcessProgressStage stage)
			: this(targetName, stage, "")
		{
		}
		public ABFProcessProgressStatus(string targetName)
			: this(targetName, ABFProcessProgressStage.NA, "")
		{
		}
		public ABFProcessProgressStatus()
			: this("", ABFProcessProgressStage.NA, "")
		{
		}
	}

	public abstract class ABFProcessProgressReporter
	{
		public ABFProcessProgressStatus Status { get; protected set; }

		/// <summary>
		/// Reports progress to BackgroundWorker.
		/// </summary>
		/// <param name="progressRatio"></param>
		/// <param name="stage"></param>
		/// <param name="message"></param>
		/// <param name="targetName"></param>
		public abstract void ReportProgress(double progressRatio, ABFProcessProgressStage stage, String message, string targetName);
		public abstract void ReportProgress(double progressRatio, ABFProcessProgressStage stage, string message);
		public abstract void ReportProgress(double progressRatio, ABFProcessProgressStage stage);
		public abstract void ReportProgress(double progressRatio, string message);

		protected ABFProcessProgressReporter()
		{
			this.Status = new ABFProcessProgressStatus();
		}

		/// <summary>
		/// BackgroundWorker.ReportProgress throws InvalidOperationException unless
		/// WorkerReportsProgress is true, so the worker passed here needs it set.
		/// </summary>
		public static ABFProcessProgressReporter Create(BackgroundWorker backgroundWorker)
		{
			return new ABFProcessProgressReporterBW(backgroundWorker);
		}
	}
	public class ABFProcessProgressReporterBW : ABFProcessProgressReporter
	{
		private BackgroundWorker backgroundWorker;
		public ABFProcessProgressReporterBW(BackgroundWorker backgroundWorker)
		{
			this.backgroundWorker = backgroundWorker;
		}
		public override void ReportProgress(double progressRatio, ABFProcessProgressStage stage, String message, string targetName)
		{
			// NA, like null for message and targetName below, keeps the value from the previous
			// report.
			if (stage != ABFProcessProgressStage.NA)
			{
				Status.Stage = stage;
			}
			if (message != null)
			{
				Status.Message = message;
			}
			if (targetName != null)
			{
				Status.TargetName = targetName;
			}
			// Truncated, then clamped to 0..100: 0.456 gives 45, 1.2 gives 100, and -0.1 gives 0.
			int p = (int)(100.0 * progressRatio);
			if (p < 0)
			{
				p = 0;
			}
			else if (p > 100)
			{
				p = 100;
			}
			backgroundWorker.ReportProgress(p, Status);
		}
		public override void ReportProgress(double progressRatio, ABFProcessProgressStage stage, string message)
		{
			this.ReportProgress(progressRatio, stage, message, null);
		}
		public override void ReportProgress(double progressRatio, string message)
		{
			this.ReportProgress(progressRatio, ABFProcessProgressStage.NA, message);
		}
		public override void ReportProgress(double progressRatio, ABFProcessProgressStage stage)
		{
			this.ReportProgress(progressRatio, stage, null);
		}
	}


}
