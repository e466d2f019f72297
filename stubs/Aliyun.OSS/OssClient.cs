/*
 * Stand-in for the Aliyun OSS SDK and its server, which no package source here serves. It holds
 * only the members that src/Helpers/OssHelper.cs calls. A bucket is the local folder
 * Endpoint/BucketName and an object's key is its path below that folder, with '/' between the
 * parts. The keys and secrets are not checked and no network is used.
 */
using Aliyun.OSS.Common;

namespace Aliyun.OSS.Common
{
    /// <summary>
    /// 客户端配置（替代品中不起作用）
    /// </summary>
    public class ClientConfiguration
    {
        public bool IsCname { get; set; }

        public bool EnableCrcCheck { get; set; }

        public bool EnalbeMD5Check { get; set; }
    }
}

namespace Aliyun.OSS
{
    /// <summary>
    /// 对象存储客户端，存储空间为本地文件夹
    /// </summary>
    public class OssClient
    {
        private readonly string endpoint;

        /// <summary>
        /// The keys and the configuration are ignored and no requests are signed or sent, whereas
        /// the real OssClient uses the credentials to authenticate each request to the endpoint.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, ClientConfiguration configuration)
        {
            this.endpoint = endpoint;
        }

        /// <summary>
        /// 获取对象，对象不存在时抛出异常
        /// </summary>
        public OssObject GetObject(GetObjectRequest request)
        {
            // The endpoint is used as a local folder path here, not as a service URL as in the
            // real SDK.
            var path = Path.Combine(endpoint, request.BucketName, request.Key);
            if (!File.Exists(path))
            {
                // The real SDK reports a missing object as an OssException with error code
                // NoSuchKey, while this stub throws FileNotFoundException, so code that catches
                // only OssException does not catch it.
                throw new FileNotFoundException("NoSuchKey: " + request.Key);
            }
            return new OssObject { Content = new ProgressStream(File.OpenRead(path), request) };
        }

        /// <summary>
        /// 按前缀、标记、分隔符列出对象，每页最多 MaxKeys 项
        /// </summary>
        public ObjectListing ListObjects(ListObjectsRequest request)
        {
            var bucketDir = Path.Combine(endpoint, request.BucketName);
            var prefix = request.Prefix ?? "";
            var marker = request.Marker ?? "";
            var keys = Directory.Exists(bucketDir)
                ? Directory.GetFiles(bucketDir, "*", SearchOption.AllDirectories)
                    .Select(f => Path.GetRelativePath(bucketDir, f).Replace(Path.DirectorySeparatorChar, '/'))
                : Enumerable.Empty<string>();

            var listing = new ObjectListing();
            var count = 0;
            foreach (var key in keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).OrderBy(k => k, StringComparer.Ordinal))
            {
                // 含分隔符的键折叠为公共前缀（含分隔符本身）
                var at = string.IsNullOrEmpty(request.Delimiter) ? -1 : key.IndexOf(request.Delimiter, prefix.Length, StringComparison.Ordinal);
                var entry = at < 0 ? key : key.Substring(0, at + request.Delimiter.Length);
                // 条目按序递增：不大于上一条（或标记）的是已列出的公共前缀
                if (string.CompareOrdinal(entry, listing.NextMarker ?? marker) <= 0)
                {
                    continue;
                }
                if (count == (request.MaxKeys ?? 100))
                {
                    listing.IsTruncated = true;
                    break;
                }
                if (at < 0)
                {
                    listing.ObjectSummaries.Add(new OssObjectSummary { Key = key });
                }
                else
                {
                    listing.CommonPrefixes.Add(entry);
                }
                listing.NextMarker = entry;
                count++;
            }
            return listing;
        }

        /// <summary>
        /// 读取时按实际字节数报告进度的流
        /// </summary>
        private class ProgressStream : Stream
        {
            private readonly Stream inner;
            private readonly GetObjectRequest request;
            private long transferred;

            public ProgressStream(Stream inner, GetObjectRequest request)
            {
                this.inner = inner;
                this.request = request;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var read = inner.Read(buffer, offset, count);
                if (read > 0)
                {
                    transferred += read;
                    request.OnProgress(new StreamTransferProgressArgs(transferred, inner.Length));
                }
                return read;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => inner.Length;
            public override long Position { get => transferred; set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                if (disposing) inner.Dispose();
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// 获取对象的请求
    /// </summary>
    public class GetObjectRequest
    {
        public GetObjectRequest(string bucketName, string key)
        {
            BucketName = bucketName;
            Key = key;
        }

        public string BucketName { get; }

        public string Key { get; }

        public event EventHandler<StreamTransferProgressArgs> StreamTransferProgress;

        internal void OnProgress(StreamTransferProgressArgs args) => StreamTransferProgress?.Invoke(this, args);
    }

    /// <summary>
    /// 传输进度
    /// </summary>
    public class StreamTransferProgressArgs : EventArgs
    {
        public StreamTransferProgressArgs(long transferredBytes, long totalBytes)
        {
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        public long TransferredBytes { get; }

        public long TotalBytes { get; }
    }

    /// <summary>
    /// 对象
    /// </summary>
    public class OssObject
    {
        public Stream Content { get; internal set; }
    }

    /// <summary>
    /// 列出对象的请求
    /// </summary>
    public class ListObjectsRequest
    {
        public ListObjectsRequest(string bucketName)
        {
            BucketName = bucketName;
        }

        public string BucketName { get; }

        public string Marker { get; set; }

        public int? MaxKeys { get; set; }

        public string Prefix { get; set; }

        public string Delimiter { get; set; }
    }

    /// <summary>
    /// 列出对象的结果
    /// </summary>
    public class ObjectListing
    {
        public List<OssObjectSummary> ObjectSummaries { get; } = new List<OssObjectSummary>();

        public List<string> CommonPrefixes { get; } = new List<string>();

        public string NextMarker { get; internal set; }

        public bool IsTruncated { get; internal set; }
    }

    /// <summary>
    /// 对象摘要
    /// </summary>
    public class OssObjectSummary
    {
        public string Key { get; internal set; }
    }
}
