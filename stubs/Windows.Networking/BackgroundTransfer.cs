/*
 * Stand-in for Windows.Networking.BackgroundTransfer, not the platform: downloads and uploads are
 * real HTTP requests through HttpClient, run while the application runs (nothing survives it). A
 * download writes the response into its result file; an upload sends the bytes of its source
 * stream and keeps the response.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.IO;
using global::System.Net.Http;
using global::System.Threading;
using global::System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Networking.BackgroundTransfer
{
	public interface IBackgroundTransferBase
	{
		string Group { get; set; }

		string Method { get; set; }

		void SetRequestHeader(string headerName, string headerValue);
	}

	/// <summary>
	/// Only the byte counts are here; the platform struct also carries the transfer status and
	/// flags for a changed response and a restarted transfer.
	/// </summary>
	public struct BackgroundDownloadProgress
	{
		public ulong BytesReceived;
		public ulong TotalBytesToReceive;
	}

	public struct BackgroundUploadProgress
	{
		public ulong BytesSent;
		public ulong TotalBytesToSend;
	}

	public abstract class BackgroundTransferBase : IBackgroundTransferBase
	{
		private static readonly HttpClient _client = new HttpClient();
		private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

		protected BackgroundTransferBase(string method)
		{
			Method = method;
		}

		public string Group { get; set; }

		public string Method { get; set; }

		public void SetRequestHeader(string headerName, string headerValue)
		{
			_headers[headerName] = headerValue;
		}

		internal Task<HttpResponseMessage> Send(Uri uri, byte[] content, CancellationToken ct)
		{
			var request = new HttpRequestMessage(new HttpMethod(Method), uri);
			if (content != null)
			{
				request.Content = new ByteArrayContent(content);
			}
			foreach (var header in _headers)
			{
				if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
				{
					request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			return _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
		}
	}

	public class BackgroundDownloader : BackgroundTransferBase
	{
		public BackgroundDownloader()
			: base("GET")
		{
		}

		public DownloadOperation CreateDownload(Uri uri, IStorageFile resultFile)
		{
			return new DownloadOperation(this, uri, resultFile);
		}
	}

	public class DownloadOperation
	{
		private readonly BackgroundDownloader _downloader;
		private readonly Uri _uri;

		internal DownloadOperation(BackgroundDownloader downloader, Uri uri, IStorageFile resultFile)
		{
			_downloader = downloader;
			_uri = uri;
			ResultFile = resultFile;
		}

		public IStorageFile ResultFile { get; private set; }

		public BackgroundDownloadProgress Progress { get; private set; }

		public IAsyncOperationWithProgress<DownloadOperation, DownloadOperation> StartAsync()
		{
			AsyncOperation<DownloadOperation, DownloadOperation> operation = null;
			operation = new AsyncOperation<DownloadOperation, DownloadOperation>(async ct =>
			{
				await Task.Yield();
				using (var response = await _downloader.Send(_uri, null, ct))
				{
					response.EnsureSuccessStatusCode();
					var total = (ulong)(response.Content.Headers.ContentLength ?? 0);
					using (var source = await response.Content.ReadAsStreamAsync(ct))
					using (var target = new FileStream(ResultFile.Path, FileMode.Create, FileAccess.Write))
					{
						var buffer = new byte[16384];
						int read;
						while ((read = await source.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
						{
							await target.WriteAsync(buffer, 0, read, ct);
							Progress = new BackgroundDownloadProgress { BytesReceived = Progress.BytesReceived + (ulong)read, TotalBytesToReceive = total };
							operation.Report(this);
						}
					}
				}
				return this;
			});
			return operation;
		}

		public IInputStream GetResultStreamAt(ulong position)
		{
			var stream = new FileStream(ResultFile.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
			stream.Position = (long)position;
			return stream.AsInputStream();
		}
	}

	public class BackgroundUploader : BackgroundTransferBase
	{
		private static readonly List<UploadOperation> _uploads = new List<UploadOperation>();

		public BackgroundUploader()
			: base("POST")
		{
		}

		/// <summary>
		/// The uploads of this application that have not ended.
		/// </summary>
		public static IAsyncOperation<IReadOnlyList<UploadOperation>> GetCurrentUploadsAsync()
		{
			lock (_uploads)
			{
				return new AsyncOperation<IReadOnlyList<UploadOperation>, object>(Task.FromResult<IReadOnlyList<UploadOperation>>(_uploads.ToArray()));
			}
		}

		/// <summary>
		/// Reads the whole source now, as the request content.
		/// </summary>
		public IAsyncOperation<UploadOperation> CreateUploadFromStreamAsync(Uri uri, IInputStream sourceStream)
		{
			var content = new MemoryStream();
			sourceStream.AsStreamForRead().CopyTo(content);
			return new AsyncOperation<UploadOperation, object>(Task.FromResult(new UploadOperation(this, uri, content.ToArray())));
		}

		internal static void Track(UploadOperation upload, bool isRunning)
		{
			lock (_uploads)
			{
				if (isRunning)
				{
					_uploads.Add(upload);
				}
				else
				{
					_uploads.Remove(upload);
				}
			}
		}
	}

	public class UploadOperation
	{
		private readonly BackgroundUploader _uploader;
		private readonly Uri _uri;
		private readonly byte[] _content;
		private byte[] _response = new byte[0];

		internal UploadOperation(BackgroundUploader uploader, Uri uri, byte[] content)
		{
			_uploader = uploader;
			_uri = uri;
			_content = content;
		}

		public BackgroundUploadProgress Progress { get; private set; }

		public IAsyncOperationWithProgress<UploadOperation, UploadOperation> StartAsync()
		{
			AsyncOperation<UploadOperation, UploadOperation> operation = null;
			operation = new AsyncOperation<UploadOperation, UploadOperation>(async ct =>
			{
				await Task.Yield();
				BackgroundUploader.Track(this, true);
				try
				{
					using (var response = await _uploader.Send(_uri, _content, ct))
					{
						response.EnsureSuccessStatusCode();
						// Progress is reported once, after the response headers arrive, with every
						// byte counted as sent, whereas the platform reports bytes as they go out.
						Progress = new BackgroundUploadProgress { BytesSent = (ulong)_content.Length, TotalBytesToSend = (ulong)_content.Length };
						operation.Report(this);
						_response = await response.Content.ReadAsByteArrayAsync(ct);
					}
				}
				finally
				{
					BackgroundUploader.Track(this, false);
				}
				return this;
			});
			return operation;
		}

		public IInputStream GetResultStreamAt(ulong position)
		{
			return new MemoryStream(_response, (int)position, _response.Length - (int)position, false).AsInputStream();
		}
	}
}
