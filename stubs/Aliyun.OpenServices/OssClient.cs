// Replacement for the object-storage SDK that Common/AliOss.cs uses: OssClient reads objects by
// plain HTTP from https://<bucket>.<endpoint host>/<key> (GET, with a Range for SetRange, and HEAD
// for the length), through the proxy given in ClientConfiguration. A failed answer throws.
using System;
using System.IO;
using System.Net;

namespace Aliyun.OpenServices
{
    public class ClientConfiguration
    {
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
    }
}

namespace Aliyun.OpenServices.OpenStorageService
{
    public class GetObjectRequest
    {
        public GetObjectRequest(string bucketName, string key)
        {
            BucketName = bucketName;
            Key = key;
        }

        public string BucketName { get; private set; }
        public string Key { get; private set; }
        public long RangeStart { get; private set; } = -1;
        public long RangeEnd { get; private set; } = -1;

        /// <summary>
        /// Both ends are inclusive.
        /// </summary>
        public void SetRange(long start, long end)
        {
            RangeStart = start;
            RangeEnd = end;
        }
    }

    public class OssObject
    {
        public Stream Content { get; internal set; }
    }

    public class ObjectMetadata
    {
        public long ContentLength { get; internal set; }
    }

    public class OssClient
    {
        private readonly Uri endpoint;
        private readonly ClientConfiguration configuration;

        /// <summary>
        /// The access ID and key are dropped here, so requests go out unsigned; the real OssClient
        /// signs each request with them.
        /// </summary>
        public OssClient(Uri endpoint, string accessId, string accessKey)
            : this(endpoint, accessId, accessKey, null)
        {
        }

        public OssClient(Uri endpoint, string accessId, string accessKey, ClientConfiguration configuration)
        {
            this.endpoint = endpoint;
            this.configuration = configuration;
        }

        public OssObject GetObject(string bucketName, string key)
        {
            return GetObject(new GetObjectRequest(bucketName, key));
        }

        public OssObject GetObject(GetObjectRequest getObjectRequest)
        {
            HttpWebRequest request = CreateRequest(getObjectRequest.BucketName, getObjectRequest.Key, "GET");
            if (getObjectRequest.RangeStart >= 0)
            {
                request.AddRange(getObjectRequest.RangeStart, getObjectRequest.RangeEnd);
            }
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            return new OssObject { Content = response.GetResponseStream() };
        }

        public ObjectMetadata GetObjectMetadata(string bucketName, string key)
        {
            using (HttpWebResponse response = (HttpWebResponse)CreateRequest(bucketName, key, "HEAD").GetResponse())
            {
                return new ObjectMetadata { ContentLength = response.ContentLength };
            }
        }

        private HttpWebRequest CreateRequest(string bucketName, string key, string method)
        {
            // Only the endpoint's host is kept and https is always used, whereas the real client
            // keeps the endpoint's scheme.
            Uri uri = new Uri("https://" + bucketName + "." + endpoint.Host + "/" + key);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            if (configuration != null && !string.IsNullOrEmpty(configuration.ProxyHost))
            {
                request.Proxy = new WebProxy(configuration.ProxyHost, configuration.ProxyPort);
            }
            return request;
        }
    }
}
