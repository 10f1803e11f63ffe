/*
 * Runs FileDownloader against an in-process HTTP server on a free loopback port, writing to a temp
 * path unique to each test. Results from StatusChanged go into a blocking queue and the last
 * ProgressChanged value is kept, so a test can wait for an outcome and then check the result, the
 * file's bytes and what the server received. TestServer can honour byte ranges, send a chunked
 * body with no length, or stop partway through a body until Release is set, which lets Pause and
 * Cancel act while a transfer is still open. Dispose frees any held response, closes the listener
 * and deletes the file.
 */
namespace MVAMS.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using FileDownloads;
    using Xunit;

    public class FileDownloaderTests : IDisposable
    {
        private readonly TestServer server = new TestServer();
        /// <summary>
        /// No file exists at this path yet, so a test that writes no partial file starts with
        /// nothing to resume.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
        /// <summary>
        /// Filled by the StatusChanged handler and drained by NextResult with a timeout, so a test
        /// waits for results without polling.
        /// </summary>
        private readonly BlockingCollection<FileDownloader.DownloadResult> results = new BlockingCollection<FileDownloader.DownloadResult>();
        private readonly ManualResetEvent progressed = new ManualResetEvent(false);
        /// <summary>
        /// Stays -1 until the first ProgressChanged arrives.
        /// </summary>
        private int lastProgress = -1;

        public void Dispose()
        {
            server.Dispose();
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WholeDownloadCompletesWithTheServedFile(bool lengthUnknown)
        {
            // With Chunked the response has no Content-Length, yet progress is still expected to
            // reach 100. No Range header is expected, because no partial file exists.
            server.Body = Content(5000);
            server.Chunked = lengthUnknown;
            FileDownloader downloader = Downloader();

            Assert.True(downloader.Start());

            Assert.Equal(FileDownloader.DownloadResult.Completed, NextResult());
            Assert.Equal(server.Body, File.ReadAllBytes(path));
            Assert.Equal(100, lastProgress);
            Assert.Null(server.LastRange);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PartialFileIsResumedOnlyWhenTheServerAcceptsRanges(bool acceptRanges)
        {
            server.Body = Content(1000);
            server.AcceptRanges = acceptRanges;
            // The first 400 bytes are written as a partial file. A Range of bytes=400- is expected
            // whether or not the server accepts ranges. Without ranges the server sends all 1000
            // bytes, and the file must still equal Body, so those bytes must not be appended to
            // the partial file.
            byte[] partial = new byte[400];
            Array.Copy(server.Body, partial, 400);
            File.WriteAllBytes(path, partial);
            FileDownloader downloader = Downloader();

            downloader.Start();

            Assert.Equal(FileDownloader.DownloadResult.Completed, NextResult());
            Assert.Equal("bytes=400-", server.LastRange);
            Assert.Equal(acceptRanges ? 600 : 1000, server.LastSent);
            Assert.Equal(server.Body, File.ReadAllBytes(path));
        }

        [Fact]
        public void CancelDeletesThePartialFile()
        {
            server.Body = Content(8192);
            // The server sends 2048 of the 8192 bytes and then waits, so the first progress event
            // comes while the response is still open.
            server.HoldAfter = 2048;
            FileDownloader downloader = Downloader();

            downloader.Start();
            Assert.True(progressed.WaitOne(10000));
            Assert.True(downloader.Cancel());
            // Lets the held server thread finish its write or fail on the closed connection, so it
            // does not block Dispose.
            server.Release.Set();

            Assert.Equal(FileDownloader.DownloadResult.Cancelled, NextResult());
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void PauseKeepsThePartialFileAndResumeCompletesIt()
        {
            server.Body = Content(8192);
            server.AcceptRanges = true;
            server.HoldAfter = 2048;
            FileDownloader downloader = Downloader();

            downloader.Start();
            Assert.True(progressed.WaitOne(10000));
            Assert.True(downloader.Pause());
            server.Release.Set();

            Assert.Equal(FileDownloader.DownloadResult.Paused, NextResult());
            // The file length is read only after the run has stopped, so nothing is still writing
            // to it.
            Assert.True(SpinWait.SpinUntil(() => !downloader.IsRunning, 10000));
            long kept = new FileInfo(path).Length;
            // Bytes past the hold point may arrive after Release, so only "some but not all" of
            // the 8192 bytes can be asserted.
            Assert.InRange(kept, 1, 8191);

            Assert.True(downloader.Resume());

            Assert.Equal(FileDownloader.DownloadResult.Completed, NextResult());
            // The resumed request must start exactly at the kept length.
            Assert.Equal("bytes=" + kept + "-", server.LastRange);
            Assert.Equal(server.Body, File.ReadAllBytes(path));
        }

        /// <summary>
        /// A 404 with a body and a 200 with an empty body must both end in Failed.
        /// </summary>
        [Theory]
        [InlineData(404, 100)]
        [InlineData(200, 0)]
        public void ErrorStatusOrEmptyBodyFails(int status, int length)
        {
            server.Status = status;
            server.Body = Content(length);

            Downloader().Start();

            Assert.Equal(FileDownloader.DownloadResult.Failed, NextResult());
        }

        private FileDownloader Downloader()
        {
            FileDownloader downloader = new FileDownloader(server.Address, path);
            downloader.StatusChanged += (sender, result) => results.Add(result);
            downloader.ProgressChanged += (sender, progress) =>
            {
                lastProgress = progress;
                progressed.Set();
            };
            return downloader;
        }

        /// <summary>
        /// The next result that ends a run, past Starting and Resuming.
        /// </summary>
        private FileDownloader.DownloadResult NextResult()
        {
            FileDownloader.DownloadResult result;
            do
            {
                // Waits up to 10 seconds for each result; Starting and Resuming are skipped
                // because they do not end a run.
                Assert.True(results.TryTake(out result, 10000), "no result");
            }
            while (result == FileDownloader.DownloadResult.Starting || result == FileDownloader.DownloadResult.Resuming);
            return result;
        }

        private static byte[] Content(int length)
        {
            byte[] content = new byte[length];
            // Seeding with the length gives the same bytes for the same length, and these bytes
            // differ from all zeros.
            new Random(length).NextBytes(content);
            return content;
        }

        /// <summary>
        /// Serves Body on 127.0.0.1: the part a Range header asks for when AcceptRanges is set,
        /// else the whole of it, chunked with no length when Chunked is set; with HoldAfter set,
        /// it waits for Release after that many bytes.
        /// </summary>
        private sealed class TestServer : IDisposable
        {
            internal byte[] Body;
            internal int Status = 200;
            internal bool AcceptRanges;
            internal bool Chunked;
            internal int HoldAfter = -1;
            internal readonly ManualResetEvent Release = new ManualResetEvent(false);
            internal string LastRange;
            internal int LastSent;
            internal readonly Uri Address;
            private readonly HttpListener listener = new HttpListener();

            internal TestServer()
            {
                // Port 0 makes the system pick a free port. The probe is stopped at once so
                // HttpListener can bind that port on 127.0.0.1.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Address = new Uri("http://127.0.0.1:" + port + "/setup.exe");
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Serve re-arms BeginGetContext before answering, so a second request, such as the
                // resume, is accepted while a held response is still waiting.
                listener.BeginGetContext(Serve, null);
            }

            public void Dispose()
            {
                Release.Set();
                listener.Close();
            }

            private void Serve(IAsyncResult request)
            {
                try
                {
                    HttpListenerContext context = listener.EndGetContext(request);
                    listener.BeginGetContext(Serve, null);
                    Answer(context);
                }
                catch (Exception)
                {
                    // The client hung up early, or the listener was closed.
                }
            }

            private void Answer(HttpListenerContext context)
            {
                HttpListenerResponse response = context.Response;
                // The Range header is recorded even when AcceptRanges is off, so a test can see
                // the client asked for a range that was not honoured.
                LastRange = context.Request.Headers["Range"];
                response.StatusCode = Status;
                int offset = 0;
                if (AcceptRanges)
                {
                    response.AddHeader("Accept-Ranges", "bytes");
                    if (LastRange != null)
                    {
                        // Only open-ended ranges are parsed: "bytes=400-" becomes "400-" after
                        // Substring(6) and 400 after TrimEnd.
                        offset = int.Parse(LastRange.Substring(6).TrimEnd('-'));
                        response.StatusCode = 206;
                        // For a 1000-byte body from 400 this is "bytes 400-999/1000", sent with
                        // status 206.
                        response.AddHeader("Content-Range", "bytes " + offset + "-" + (Body.Length - 1) + "/" + Body.Length);
                    }
                }

                LastSent = Body.Length - offset;
                if (Chunked)
                {
                    response.SendChunked = true;
                }
                else
                {
                    response.ContentLength64 = LastSent;
                }

                // With HoldAfter 2048 and 8192 bytes to send, 2048 are written before the wait.
                // HoldAfter is then reset, so only the first response holds.
                int held = HoldAfter < 0 ? LastSent : Math.Min(HoldAfter, LastSent);
                HoldAfter = -1;
                response.OutputStream.Write(Body, offset, held);
                response.OutputStream.Flush();
                if (held < LastSent)
                {
                    // Release is a ManualResetEvent, so once set it never blocks later responses.
                    Release.WaitOne();
                    response.OutputStream.Write(Body, offset + held, LastSent - held);
                }

                response.Close();
            }
        }
    }
}
