/*
 * Reports the operating system name and processor architecture as deferred async values. The OS
 * name comes from a hidden WebView: it loads a small page, runs a script that returns the
 * browser's user agent, and takes the Windows token from it. A timeout or error yields the default
 * "Windows 8". That result is cached in a one-item replay subject that Dispose releases. The
 * processor value comes from GetNativeSystemInfo and is recomputed on every read.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Runtime.InteropServices;
using Windows.UI.Xaml.Controls;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Contract;
using velneNex.Umbrella.Concurrency;
using Windows.UI.Xaml.Navigation;


namespace velneNex.Umbrella.Services.Environment
{
    public class EnvironmentService : IEnvironmentService, IDisposable
    {
        /// <summary>
        /// Every step that creates or touches the WebView runs on this scheduler, as does the
        /// timeout, so it must be able to create XAML controls.
        /// </summary>
        private readonly IScheduler _dispatcherScheduler;
        /// <summary>
        /// Holds only the most recent OS string, which is handed to LazyValue on each read of
        /// OsVersion.
        /// </summary>
        private ReplaySubject<string> _osVersion = new ReplaySubject<string>(1);

        public EnvironmentService(IScheduler dispatcherScheduler)
        {
            _dispatcherScheduler = dispatcherScheduler;
            // Seeds the one-item replay buffer with null, so the subject always has a value to
            // replay even before a version is computed.
            _osVersion.OnNext(null);
        }

        private class EnvironmentNativeMethods
        {
            internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
            internal const ushort PROCESSOR_ARCHITECTURE_MIPS = 1;
            internal const ushort PROCESSOR_ARCHITECTURE_ALPHA = 2;
            internal const ushort PROCESSOR_ARCHITECTURE_PPC = 3;
            internal const ushort PROCESSOR_ARCHITECTURE_SHX = 4;
            internal const ushort PROCESSOR_ARCHITECTURE_ARM = 5;
            internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
            internal const ushort PROCESSOR_ARCHITECTURE_ALPHA64 = 7;
            internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
            internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

            [DllImport("kernel32.dll")]
            internal static extern void GetNativeSystemInfo(ref SystemInfo lpSystemInfo);

            //struct must be align sequentially!!!
            internal struct SystemInfo
            {
                /// <summary>
                /// Fields are marshalled in declaration order, so this order and these widths must
                /// match the native structure. IntPtr and UIntPtr follow the process bitness.
                /// </summary>
                public UInt16 wProcessorArchitecture;
                public UInt16 wReserved;
                public UInt32 dwPageSize;
                public IntPtr lpMinimumApplicationAddress;
                public IntPtr lpMaximumApplicationAddress;
                public UIntPtr dwActiveProcessorMask;
                public UInt32 dwNumberOfProcessors;
                public UInt32 dwProcessorType;
                public UInt32 dwAllocationGranularity;
                public UInt16 wProcessorLevel;
                public UInt16 wProcessorRevision;
            }
        }

        /// <summary>
        /// Gets a deferred computation of the current OS Version.
        /// </summary>
        public IAsyncValue<string> OsVersion
        {
            get
            {
                // LoadCompleted is subscribed before NavigateToString runs (DoOnSubscribe), so the
                // event cannot fire before the handler is attached. The script result is only read
                // after the page has loaded. Any failure, including exceeding the one-second
                // timeout, is caught and replaced by "Windows 8".
                return _osVersion.LazyValue(() =>
                       AsyncValue.Defer(() => AsyncValue.Return(new WebView(), _dispatcherScheduler))
                       .SelectValue(webView => Observable.FromEventPattern<LoadCompletedEventHandler, NavigationEventArgs>
                                                        (h => webView.LoadCompleted += h, h => webView.LoadCompleted -= h
                                                        ).DoOnSubscribe(() => webView.NavigateToString(@"<html><body><script type=""text/javascript"">function GetUserAgent () {return navigator.userAgent;}</script></body><html>"))
                                                        .Select(c => webView.InvokeScript("GetUserAgent", new string[0]))
                                                        .AsAsyncValue())
                       .SubscribeOn(_dispatcherScheduler)
                       .Timeout(TimeSpan.FromSeconds(1), _dispatcherScheduler)
                       .Select(r =>
                       {
                           // Captures from "; Windows" up to the next semicolon. For example
                           // "(compatible; MSIE 10.0; Windows NT 6.2; ARM)" gives "Windows NT
                           // 6.2".
                           var osVersionRegEx = new Regex("; (?<OsFromUA>Windows[^;]*)");
                           var m = osVersionRegEx.Match(r);
                           if (!m.Success)
                           {
                               // A user agent with no "; Windows" segment falls back to the same
                               // default as the error path.
                               return "Windows 8";
                           }

                           return m.Groups["OsFromUA"].Value;
                       })
                       .Catch((Exception ex) => AsyncValue.Return("Windows 8", Schedulers.Default))
                       .AsAsyncValue()
                   , _dispatcherScheduler);
            }
        }

        /// <summary>
        /// Gets a deferred computation of the current processor architecture.
        /// </summary>
        public IAsyncValue<Platform> ProcessorArchitecture
        {
            get
            {
                // Runs the native call on the default scheduler and builds a fresh deferred value
                // on each read; nothing is cached.
                return AsyncValue.DeferredStart(() =>
                {
                    EnvironmentNativeMethods.SystemInfo sysInfo = new EnvironmentNativeMethods.SystemInfo();
                    EnvironmentNativeMethods.GetNativeSystemInfo(ref sysInfo);

                    // Only four architecture codes map to named platforms. Every other code,
                    // including MIPS, Alpha and the 0xFFFF unknown value, ends in
                    // Platform.Unknown.
                    switch (sysInfo.wProcessorArchitecture)
                    {
                        case (EnvironmentNativeMethods.PROCESSOR_ARCHITECTURE_INTEL):
                            return Platform.Intel;

                        case (EnvironmentNativeMethods.PROCESSOR_ARCHITECTURE_ARM):
                            return Platform.ARM;

                        case (EnvironmentNativeMethods.PROCESSOR_ARCHITECTURE_AMD64):
                            return Platform.AMD64;

                        case (EnvironmentNativeMethods.PROCESSOR_ARCHITECTURE_IA64):
                            return Platform.IA64;

                        default:
                            return Platform.Unknown;
                    }
                }, Schedulers.Default);
            }
        }

        #region IDisposable

        ~EnvironmentService()
        {
            // With disposing false nothing is released, because the only resource is the managed
            // subject, which the finalizer must not touch.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Dispose already released the subject, so finalization is skipped.
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                _osVersion.SafeDispose();
                // Cleared after disposal, so a second Dispose call passes null to SafeDispose.
                _osVersion = null;
            }
        }

        #endregion
    }
}
