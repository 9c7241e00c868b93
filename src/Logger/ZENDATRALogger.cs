/*
 * Appends lines to App_Data/ZENDATRALog.txt under the host root when constructed with enabled
 * true, and lets callers empty or read that file. A static semaphore shared by every instance
 * serialises appends, clears and reads within the process.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Referral.ProductRewards.Logger
{
    /// <summary>The plug-in's debug log: a plain text file in the host's App_Data, written while debugging is on</summary>
    public class ZENDATRALogger
    {
        private static readonly SemaphoreSlim _fileLock = new(1, 1);
        private readonly bool _enabled;

        public ZENDATRALogger(bool enabled)
        {
            _enabled = enabled;
        }

        public string GetLogFilePath() => EngineContext.Current.Resolve<INopFileProvider>().MapPath("~/App_Data/ZENDATRALog.txt");

        public async Task LogMessageAsync(string message)
        {
            if (!_enabled)
                return;

            var path = GetLogFilePath();
            await _fileLock.WaitAsync();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Each line starts with the UTC time in the sortable "u" format, followed by the
                // message. The folder is created first in case App_Data does not exist.
                await File.AppendAllTextAsync(path, $"{DateTime.UtcNow:u} {message}{Environment.NewLine}");
            }
            finally
            {
                _fileLock.Release();
            }
        }

        /// <summary>
        /// Clearing ignores the enabled flag and blocks synchronously on the lock. It empties the
        /// file rather than deleting it, and a missing file stays missing.
        /// </summary>
        public void ClearLogFile()
        {
            var path = GetLogFilePath();
            _fileLock.Wait();
            try
            {
                if (File.Exists(path))
                    File.WriteAllText(path, string.Empty);
            }
            finally
            {
                _fileLock.Release();
            }
        }

        /// <summary>The log's content; null where there is no log file</summary>
        public async Task<byte[]> ReadAllBytesAsync()
        {
            var path = GetLogFilePath();
            await _fileLock.WaitAsync();
            try
            {
                // The read happens under the lock, so it never sees half of an append.
                return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
            }
            finally
            {
                _fileLock.Release();
            }
        }
    }
}
