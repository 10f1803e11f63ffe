/*
 * Downloads one URI to a local file on a background thread, resuming from whatever bytes the file
 * already holds. Start and Resume launch the worker through StartThread, which raises Starting or
 * Resuming first. Pause and Cancel only change a shared state field that the worker checks after
 * each 1024-byte block. The worker reports percentage changes through ProgressChanged and a final
 * DownloadResult through StatusChanged, both raised on the worker thread. DiscardPartial deletes
 * the local file and clears the source unless the download completed and the caller asks to keep
 * it.
 */
namespace FileDownloads
{
    using Strings;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    internal class FileDownloader
    {
        /// <summary>
        /// Cancel and Pause write this from the caller's thread, and the worker loop reads it,
        /// continuing only while the value is Running.
        /// </summary>
        private enum DownloadState
        {
            Running = 0,
            Cancelled = 1,
            Paused = 2,
        }

        /// <summary>
        /// Values passed to StatusChanged: Starting or Resuming before the worker starts, then at
        /// most one of Completed, Cancelled, Paused or Failed from the worker.
        /// </summary>
        public enum DownloadResult
        {
            Starting = 0,
            Completed = 1,
            Cancelled = 2,
            Paused = 3,
            Resuming = 4,
            Failed = 5,
        }

        public delegate void ProgressChangedHandler(object sender, int progress);

        public delegate void StatusChangedHandler(object sender, DownloadResult result);
        private System.Threading.Thread thread;
        private string filePath;
        private System.Uri uri;
        /// <summary>
        /// Last percentage reported, from 0 to 100; each new value is compared with it so
        /// ProgressChanged fires only when the whole percent changes.
        /// </summary>
        private int progress;
        private DownloadState state;
        private ProgressChangedHandler progressChanged;
        private StatusChangedHandler statusChanged;
        /// <summary>
        /// Runs on the background thread, so every event it raises reaches handlers on that thread,
        /// and any exception becomes a Failed status rather than escaping.
        /// </summary>
        private void DownloadWorker()
        {
            WebResponse response = null;
            try
            {
                // Bytes already on disk; a nonzero count turns this into a ranged request that
                // continues the file.
                long received = 0L;
                if (File.Exists(filePath))
                {
                    received = new FileInfo(filePath).Length;
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                if (received > 0L)
                {
                    // Asks the server for bytes from this offset onward, so ContentLength covers
                    // only the rest.
                    request.AddRange(received);
                }

                response = request.GetResponse();
                // For example, 3000 bytes on disk and a reply of 7000 bytes give a total of 10000.
                long total = response.ContentLength + received;
                // Case-insensitive comparison of a reply header with an expected value, both
                // strings taken from TextTable; only a match keeps the bytes on disk and appends
                // after them.
                bool canAppend = string.Compare(response.Headers[TextTable.GetString0()], TextTable.GetString1(), true) == 0;
                byte[] buffer = new byte[1024];
                using (System.IO.FileStream output = File.OpenWrite(filePath))
                {
                    if (canAppend)
                    {
                        output.Seek(0L, System.IO.SeekOrigin.End);
                    }
                    else
                    {
                        // Without the match the file is written from its start, so counting
                        // restarts at zero against the reply's own length.
                        received = 0L;
                        total = response.ContentLength;
                    }

                    // A length the server leaves out (-1) is known only when the stream ends.
                    if (response.ContentLength < 0L)
                    {
                        // With this total the percentage stays at 0 until the stream ends.
                        total = long.MaxValue;
                    }

                    using (Stream input = response.GetResponseStream())
                    {
                        int read = input.Read(buffer, 0, buffer.Length);
                        // Pause or Cancel take effect here, after the current block, leaving what
                        // was already written on disk.
                        while (read > 0 && state == DownloadState.Running)
                        {
                            output.Write(buffer, 0, read);
                            received += read;
                            // Percentage from the byte counts, truncated: 512 of 2048 bytes gives
                            // 25.
                            int percent = (int)((double)received / total * 100d);
                            if (percent != progress)
                            {
                                progress = percent;
                                if (progressChanged != null)
                                {
                                    progressChanged.Invoke(this, percent);
                                }
                            }

                            read = input.Read(buffer, 0, buffer.Length);
                            // Flushing after each block keeps the file length in step with
                            // received, which a later Resume reads back as its start offset.
                            output.Flush();
                        }

                        // A download of unknown length that ended normally is now taken as
                        // complete, so received equals total and the result below is Completed
                        // whenever any bytes arrived.
                        if (read == 0 && total == long.MaxValue)
                        {
                            total = received;
                            progress = 100;
                            if (progressChanged != null)
                            {
                                progressChanged.Invoke(this, progress);
                            }
                        }

                        input.Close();
                    }

                    output.Flush();
                    output.Close();
                }

                // A cancelled download that stopped short loses its file, so nothing is left to
                // resume.
                if (state == DownloadState.Cancelled)
                {
                    if (received < total && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    progress = 0;
                }

                if (statusChanged != null)
                {
                    // Cancelled takes precedence over completeness, a zero total counts as Failed,
                    // and a paused download that stopped short reports Paused. A running download
                    // whose stream ends short of total raises no status.
                    if (state == DownloadState.Cancelled)
                    {
                        statusChanged.Invoke(this, DownloadResult.Cancelled);
                    }
                    else if (received >= total)
                    {
                        if (total > 0L)
                        {
                            statusChanged.Invoke(this, DownloadResult.Completed);
                        }
                        else
                        {
                            statusChanged.Invoke(this, DownloadResult.Failed);
                        }
                    }
                    else if (state == DownloadState.Paused)
                    {
                        statusChanged.Invoke(this, DownloadResult.Paused);
                    }
                }
            }
            catch (IOException ioException)
            {
                // Each failure is logged to an attached debugger under a TextTable category and
                // reported as Failed.
                Debugger.Log(0, TextTable.GetString2(), ioException.ToString());
                if (statusChanged != null)
                {
                    statusChanged.Invoke(this, DownloadResult.Failed);
                }
            }
            catch (WebException webException)
            {
                Debugger.Log(0, TextTable.GetString3(), webException.ToString());
                if (statusChanged != null)
                {
                    statusChanged.Invoke(this, DownloadResult.Failed);
                }
            }
            catch (System.Exception exception)
            {
                Debugger.Log(0, TextTable.GetString4(), exception.ToString());
                if (statusChanged != null)
                {
                    statusChanged.Invoke(this, DownloadResult.Failed);
                }
            }
            finally
            {
                // This also runs after a failure, so the response is closed on every path.
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Returns false without doing anything while the worker is still alive, so only one
        /// download thread exists at a time.
        /// </summary>
        private bool StartThread(bool resume)
        {
            if (IsRunning)
            {
                return false;
            }

            thread = new System.Threading.Thread(DownloadWorker);
            // The state is set before the thread starts so the worker loop does not see a leftover
            // Paused or Cancelled and stop at once.
            state = DownloadState.Running;
            if (statusChanged != null)
            {
                if (resume)
                {
                    statusChanged.Invoke(this, DownloadResult.Resuming);
                }
                else
                {
                    statusChanged.Invoke(this, DownloadResult.Starting);
                }
            }

            thread.Start();
            return true;
        }

        public event ProgressChangedHandler ProgressChanged
        {
            add
            {
                // Lock-free subscription: the combined delegate is built from a snapshot and
                // swapped in only if the field still holds that snapshot, retrying otherwise, so
                // concurrent adds are not lost.
                ProgressChangedHandler current = progressChanged;
                ProgressChangedHandler previous;
                do
                {
                    previous = current;
                    ProgressChangedHandler combined = (ProgressChangedHandler)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<ProgressChangedHandler>(ref progressChanged, combined, previous);
                }
                while ((object)current != (object)previous);
            }

            remove
            {
                // Same retry loop as add, with the handler removed from the snapshot.
                ProgressChangedHandler current = progressChanged;
                ProgressChangedHandler previous;
                do
                {
                    previous = current;
                    ProgressChangedHandler remaining = (ProgressChangedHandler)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<ProgressChangedHandler>(ref progressChanged, remaining, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public event StatusChangedHandler StatusChanged
        {
            add
            {
                // Same compare-and-swap subscription scheme as ProgressChanged.
                StatusChangedHandler current = statusChanged;
                StatusChangedHandler previous;
                do
                {
                    previous = current;
                    StatusChangedHandler combined = (StatusChangedHandler)System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<StatusChangedHandler>(ref statusChanged, combined, previous);
                }
                while ((object)current != (object)previous);
            }

            remove
            {
                StatusChangedHandler current = statusChanged;
                StatusChangedHandler previous;
                do
                {
                    previous = current;
                    StatusChangedHandler remaining = (StatusChangedHandler)System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<StatusChangedHandler>(ref statusChanged, remaining, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Only flags the worker; it returns true when the worker was alive, and the status arrives
        /// later from the worker thread.
        /// </summary>
        public bool Cancel(bool discard = false)
        {
            if (IsRunning)
            {
                state = DownloadState.Cancelled;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only flags the worker; the partial file stays on disk so Resume can continue from its
        /// length.
        /// </summary>
        public bool Pause()
        {
            if (IsRunning)
            {
                state = DownloadState.Paused;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts a new worker that reads the file's current length and requests the remaining
        /// range.
        /// </summary>
        public bool Resume()
        {
            return StartThread(true);
        }

        public bool IsRunning
        {
            get
            {
                return thread != null && thread.IsAlive;
            }
        }

        public void DiscardPartial(bool keepCompleted)
        {
            // Deletion is skipped only when progress is 100 and keepCompleted is true.
            if (progress != 100 || !keepCompleted)
            {
                try
                {
                    if (filePath != null && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                        // These fields are cleared only when a file was actually deleted.
                        progress = 0;
                        filePath = null;
                        uri = null;
                    }
                }
                catch (IOException ioException)
                {
                    Debugger.Log(0, TextTable.GetString2(), ioException.ToString());
                }
                catch (System.Exception exception)
                {
                    Debugger.Log(0, TextTable.GetString4(), exception.ToString());
                }
            }
        }

        public FileDownloader(System.Uri sourceUri, string path)
        {
            uri = sourceUri;
            filePath = path;
        }

        public int Progress
        {
            get
            {
                return progress;
            }
        }

        public System.Uri SourceUri
        {
            get
            {
                return uri;
            }
        }

        public bool Start()
        {
            return StartThread(false);
        }
    }
}
