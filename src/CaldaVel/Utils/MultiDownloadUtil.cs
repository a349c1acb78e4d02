/*
 * Downloads one URL into a local file, in parallel byte ranges when the server honours range
 * requests and as one stream when it does not. Start either runs Download on the calling thread or
 * queues it on the thread pool. Download sends a one-byte range request to learn the total size,
 * pre-sizes the file and gives each thread a contiguous slice for DownloadPart. Every slice opens
 * the same file with shared write access and writes at its own offset. One failed slice deletes
 * the file and fails the whole download.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 多线程分段下载：把 url 按 Range 分成 threadNum 段并行下载，写入 fileName
    /// </summary>
    public class MultiDownloadUtil
    {
        private static LogUtil log = new LogUtil("CaldaVel.Utils.MultiDownloadUtil");
        private readonly int _threadNum;
        private readonly string _url;
        private readonly string _fileName;
        private readonly int _timeout;

        /// <param name="threadNum">线程数</param>
        /// <param name="url">下载地址</param>
        /// <param name="fileName">保存的文件</param>
        /// <param name="timeout">每次请求与读取的超时（秒）</param>
        public MultiDownloadUtil(int threadNum, string url, string fileName, int timeout)
        {
            // At least one thread, so a zero or negative count still gives a single slice.
            _threadNum = Math.Max(threadNum, 1);
            _url = url;
            _fileName = fileName;
            _timeout = timeout;
        }

        /// <summary>
        /// 开始下载。wait 为 true 时等下载完成，返回是否成功
        /// </summary>
        public bool Start(bool wait)
        {
            if (!wait)
            {
                // With wait false, true only means the work was queued; the result of Download is
                // dropped and failures are only logged.
                Task.Run(() => Download());
                return true;
            }
            return Download();
        }

        private HttpWebRequest CreateRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url);
            // The timeout is in seconds and caps both the wait for a response and each stream
            // read, e.g. 30 becomes 30000 ms.
            request.Timeout = _timeout * 1000;
            request.ReadWriteTimeout = _timeout * 1000;
            // Raises the per-host connection limit to at least the thread count; otherwise range
            // requests beyond the current limit would wait for a free connection instead of
            // running in parallel.
            request.ServicePoint.ConnectionLimit = Math.Max(request.ServicePoint.ConnectionLimit, _threadNum);
            return request;
        }

        private bool Download()
        {
            try
            {
                long total;
                // 先取第一个字节，看服务器是否支持分段、文件多大
                HttpWebRequest probe = CreateRequest();
                // A server that supports ranges answers bytes 0-0 with 206 and a Content-Range
                // such as "bytes 0-0/1048576"; any other success status is taken to mean no range
                // support, and the body is the whole file.
                probe.AddRange(0L, 0L);
                // Error statuses such as 404 make GetResponse throw, which ends in the catch below
                // with a false result.
                using (HttpWebResponse response = (HttpWebResponse)probe.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        // 不支持分段：整个文件单线程写入
                        using (Stream input = response.GetResponseStream())
                        using (FileStream output = new FileStream(_fileName, FileMode.Create, FileAccess.Write))
                        {
                            input.CopyTo(output);
                        }
                        return true;
                    }
                    string range = response.Headers[HttpResponseHeader.ContentRange];
                    // The total is the text after the last '/', e.g. 1048576 from "bytes
                    // 0-0/1048576"; a missing header or a non-numeric total throws and the
                    // download reports false.
                    total = long.Parse(range.Substring(range.LastIndexOf('/') + 1));
                }

                using (FileStream file = new FileStream(_fileName, FileMode.Create, FileAccess.Write))
                {
                    // DownloadPart opens the file with FileMode.Open, so it must exist at full
                    // length before any thread starts; each part then seeks into space that is
                    // already allocated.
                    file.SetLength(total);
                }
                if (total == 0)
                {
                    return true;
                }

                // Never more slices than bytes, so every slice has at least one byte. Example:
                // total 10 with 4 threads gives partSize 2 and slices 0-1, 2-3, 4-5 and 6-9, the
                // last taking the remainder.
                int count = (int)Math.Min(_threadNum, total);
                long partSize = total / count;
                bool[] done = new bool[count];
                Thread[] threads = new Thread[count];
                for (int i = 0; i < count; i++)
                {
                    // A per-iteration copy: the lambdas would otherwise all share the single loop
                    // variable i and see its later values.
                    int index = i;
                    long from = index * partSize;
                    long to = index == count - 1 ? total - 1 : from + partSize - 1;
                    // Each thread writes only its own slot of done, and the slots are read only
                    // after every Join has returned.
                    threads[i] = new Thread(() => done[index] = DownloadPart(from, to));
                    // Background threads do not keep the process alive if it exits while the
                    // download is running.
                    threads[i].IsBackground = true;
                    threads[i].Start();
                }
                foreach (Thread thread in threads)
                {
                    thread.Join();
                }
                foreach (bool ok in done)
                {
                    if (!ok)
                    {
                        // The file already has full length, so a failed slice would leave a file
                        // that looks complete but holds zero bytes; deleting it avoids that.
                        File.Delete(_fileName);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Download:" + _url, ex);
                return false;
            }
        }

        // 下载 [from, to] 这一段，写到文件的同一位置
        private bool DownloadPart(long from, long to)
        {
            try
            {
                // Each part uses its own request and its own FileStream; FileShare.Write lets all
                // parts hold the same file open for writing at once.
                HttpWebRequest request = CreateRequest();
                request.AddRange(from, to);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(_fileName, FileMode.Open, FileAccess.Write, FileShare.Write))
                {
                    // A 200 here would carry the whole file rather than this slice, so the part
                    // fails instead of writing the wrong bytes at offset from.
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        return false;
                    }
                    output.Seek(from, SeekOrigin.Begin);
                    byte[] buffer = new byte[81920];
                    long left = to - from + 1;
                    int read;
                    // Each read asks for no more than the slice still needs, so a longer response
                    // cannot spill into the next slice. Example: a 100000-byte slice reads up to
                    // 81920 bytes, then up to 18080.
                    while (left > 0 && (read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
                    {
                        output.Write(buffer, 0, read);
                        left -= read;
                    }
                    // True only when exactly to - from + 1 bytes arrived; a stream that ends early
                    // leaves left above zero.
                    return left == 0;
                }
            }
            catch (Exception ex)
            {
                log.Error("DownloadPart:" + from + "-" + to, ex);
                return false;
            }
        }
    }
}
