namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
	/// <summary>
	/// A step of a transfer: its progress while uploading or downloading, then its completion.
	/// </summary>
	public class BackgroundTransferState
	{
		private BackgroundTransferState(BackgroundTransferStep step, double? progress, string file)
		{
			Step = step;
			Progress = progress;
			File = file;
		}

		public BackgroundTransferStep Step { get; private set; }

		/// <summary>
		/// From 0 to 1, when known.
		/// </summary>
		public double? Progress { get; private set; }

		/// <summary>
		/// The file being downloaded, when known.
		/// </summary>
		public string File { get; private set; }

		public static BackgroundTransferState CreateUpload(double progress)
		{
			return new BackgroundTransferState(BackgroundTransferStep.Uploading, progress, null);
		}

		public static BackgroundTransferState CreateDownload(string file, double progress)
		{
			return new BackgroundTransferState(BackgroundTransferStep.Downloading, progress, file);
		}

		public static BackgroundTransferState CreateComplete(double? progress)
		{
			return new BackgroundTransferState(BackgroundTransferStep.Completed, progress, null);
		}
	}

	public enum BackgroundTransferStep
	{
		Uploading,
		Downloading,
		Completed
	}
}
