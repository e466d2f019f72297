/*
 * Downloads objects from one object storage bucket to local disk. Each download method creates the
 * local folders it needs and builds its own client from the shared static connection fields. It
 * copies the object stream to a file in 1 MiB chunks and returns false instead of throwing on any
 * failure. Single-file downloads report progress from the SDK's transfer events, either as a
 * percent string or as raw arguments. The folder download first lists every key under a prefix
 * through GetFileList, then reports progress per finished file.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Aliyun.OSS;
using Aliyun.OSS.Common;
using Serilog;

namespace RALNOVIA.M3App.Helpers;

/// <summary>
/// 对象存储帮助类
/// </summary>
public class OssHelper
{
    /// <summary>
    /// 访问域名
    /// </summary>
    public static string Endpoint = "";
    /// <summary>
    /// 访问密钥ID
    /// </summary>
    public static string AccessKeyId = "";
    /// <summary>
    /// 访问密钥
    /// </summary>
    public static string AccessKeySecret = "";
    /// <summary>
    /// 存储空间名称
    /// </summary>
    public static string BucketName = "";

    /// <summary>
    /// Runs once before first use and fills the fields that every client is built from.
    /// </summary>
    static OssHelper()
    {
        Endpoint = "oss-bucket.example";
        AccessKeyId = "<ACCESS_KEY_ID>";
        AccessKeySecret = "<ACCESS_KEY_SECRET>";
        BucketName = "<BUCKET_NAME>";
    }

    /// <summary>
    /// 下载单个文件并以百分比报告进度
    /// </summary>
    /// <param name="path"></param>
    /// <param name="objectName"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    public static bool DownloadOSSFileProgress(string path, string objectName, Action<string> action = null)
    {
        try
        {
            // Creates the parent folder of the target file, because File.Open will not create
            // folders.
            var dirPath = Path.GetDirectoryName(path);
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            var conf = new ClientConfiguration();
            // IsCname makes the client treat Endpoint as a custom domain bound to the bucket; CRC
            // and MD5 comparison of received data is turned off.
            conf.IsCname = true;
            conf.EnableCrcCheck = false;
            conf.EnalbeMD5Check = false;
            // Reports 0% before connecting, so a listener sees a start even if no progress event
            // arrives.
            action?.Invoke("0%");
            var client = new OssClient(Endpoint, AccessKeyId, AccessKeySecret, conf);
            var request = new GetObjectRequest(BucketName, objectName);
            request.StreamTransferProgress += (sender, args) =>
            {
                // Integer math on the long byte counts: 3,145,728 of 12,582,912 bytes gives 25%.
                action?.Invoke($"{args.TransferredBytes * 100 / args.TotalBytes}%");
            };

            using (var stream = client.GetObject(request).Content)
            {
                // The 1 MiB buffer is reused for every read; the loop ends when Read returns 0 at
                // the end of the stream.
                var buffer = new byte[1024 * 1024];
                var read = 0;
                using var fs = File.Open(path, FileMode.Create);//准备将获取的对象数据写入路径为path的文件中。以新创建的形式打开输出目标文件（如果文件存在则删除后重建）。
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fs.Write(buffer, 0, read);
                }
                fs.Close();
            }
            return true;
        }
        catch (Exception ex)
        {
            // Any failure, from folder creation to the copy, is logged and reported to the caller
            // only as false.
            Log.Error(ex.Message);
            return false;
        }
    }
    /// <summary>
    /// 下载目录并以百分比报告进度
    /// </summary>
    /// <param name="saveDirPath"></param>
    /// <param name="objectDirPath"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    public static bool DownloadOSSDir(string saveDirPath, string objectDirPath, Action<string> action = null)
    {
        try
        {
            if (!Directory.Exists(saveDirPath))
            {
                Directory.CreateDirectory(saveDirPath);
            }
            var conf = new ClientConfiguration();
            conf.IsCname = true;
            conf.EnableCrcCheck = false;
            conf.EnalbeMD5Check = false;
            action?.Invoke("0%");
            var client = new OssClient(Endpoint, AccessKeyId, AccessKeySecret, conf);
            List<string> fileList = new List<string>();
            // All keys are gathered before downloading, so the total is known for the percentages.
            GetFileList(fileList, client, objectDirPath);
            // An empty prefix still finishes with 100%.
            if (fileList.Count == 0)
            {
                action?.Invoke("100%");
                return true;
            }
            int index = 0;
            int maxIndex = fileList.Count;

            foreach (var file in fileList)
            {
                var request = new GetObjectRequest(BucketName, file);

                using (var stream = client.GetObject(request).Content)
                {
                    var buffer = new byte[1024 * 1024];
                    var read = 0;

                    // Strips the prefix and switches to backslashes: with prefix fw/ and key
                    // fw/a/b.img, the file lands at saveDirPath\a\b.img.
                    var path = Path.Combine(saveDirPath, file.Remove(0, objectDirPath.Length).Replace('/', '\\'));

                    var dirPath = Path.GetDirectoryName(path);
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    using (var fs = File.Open(path, FileMode.Create))//准备将获取的对象数据写入路径为path的文件中。以新创建的形式打开输出目标文件（如果文件存在则删除后重建）。
                    {
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fs.Write(buffer, 0, read);
                        }
                        fs.Close();
                    }
                }

                // Progress counts finished files, not bytes: with 3 files it reports 33%, 66% and
                // 100%.
                action?.Invoke($"{++index * 100 / maxIndex}%");
            }

            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// 下载单个文件并传出原始进度参数
    /// </summary>
    /// <param name="path"></param>
    /// <param name="objectName"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    public static bool DownloadOSSFileProgressArgs(string path, string objectName, Action<StreamTransferProgressArgs> action = null)
    {
        // Copies the same way as DownloadOSSFileProgress, but the listener gets the raw transfer
        // arguments, no 0% report is sent and failures are not logged.
        try
        {
            var dirPath = Path.GetDirectoryName(path);
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            var conf = new ClientConfiguration();
            conf.IsCname = true;
            conf.EnableCrcCheck = false;
            conf.EnalbeMD5Check = false;
            var client = new OssClient(Endpoint, AccessKeyId, AccessKeySecret, conf);
            var request = new GetObjectRequest(BucketName, objectName);
            request.StreamTransferProgress += (sender, args) =>
            {
                action?.Invoke(args);
            };

            using (var stream = client.GetObject(request).Content)
            {
                var buffer = new byte[1024 * 1024];
                var read = 0;
                using var fs = File.Open(path, FileMode.Create);//准备将获取的对象数据写入路径为path的文件中。以新创建的形式打开输出目标文件（如果文件存在则删除后重建）。
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fs.Write(buffer, 0, read);
                }
                fs.Close();
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// 递归获取前缀下的文件列表
    /// </summary>
    /// <param name="fileList"></param>
    /// <param name="client"></param>
    /// <param name="prefixName"></param>
    public static void GetFileList(List<string> fileList, OssClient client, string prefixName)
    {
        // Adds every object key under prefixName, including keys in nested folders, to the list
        // passed in.
        ObjectListing list;
        string nextMarker = string.Empty;
        do
        {
            // The slash delimiter returns only direct children, with subfolders given as common
            // prefixes; each page holds at most 100 keys.
            var listObjectsRequest = new ListObjectsRequest(BucketName)
            {
                Marker = nextMarker,
                MaxKeys = 100,
                Prefix = prefixName,
                Delimiter = "/"
            };
            list = client.ListObjects(listObjectsRequest);

            foreach (var summary in list.ObjectSummaries)
            {
                // Skips the key equal to the prefix itself, since it names the folder rather than
                // a file inside it.
                if (summary.Key == prefixName) continue;
                fileList.Add(summary.Key);
            }
            foreach (var dirName in list.CommonPrefixes)
            {
                // Recurses into each subfolder with the same client and list.
                GetFileList(fileList, client, dirName);
            }
            // The marker resumes the listing after the last page for as long as IsTruncated
            // reports more keys.
            nextMarker = list.NextMarker;
        } while (list.IsTruncated);

    }

}
