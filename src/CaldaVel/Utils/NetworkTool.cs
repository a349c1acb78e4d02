/*
 * Wraps HttpWebRequest and WebClient calls to a JSON REST backend and turns most outcomes into a
 * CXResponse<T>, which holds either a CXError or a model, so callers check the error instead of
 * catching exceptions. requestCreate builds each request with the shared authToken, a UUID header,
 * a user agent and TLS settings. getAsync, postAsync, putAsync and delAsync send the request and
 * hand the HttpWebResponse to processResponse, which maps the status and body to the result.
 * postTokenAsync instead routes the reply through processTokenResponse to parse an upload grant
 * into a FileToken, whose credentials the token-based upload methods then send as headers.
 * getAsync also copies a total-count response header into CommonUtil counters for a set of known
 * list URLs.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Text;
using System.Text.Json;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using CaldaVel.Entity;

namespace CaldaVel.Utils
{
    /// <summary>
    /// Every member is static, so the token and logger below are shared by every caller in the
    /// process.
    /// </summary>
    class NetworkTool
    {
        /// <summary>
        /// Session token sent as X-Auth-Token. While it is empty, fillHeaders leaves that header
        /// out, and the three upload methods return an unknown error before making any request.
        /// </summary>
        internal static string authToken = "";
        /// <summary>
        /// Logger named after this type's full name. Inside a static field initializer,
        /// GetCurrentMethod returns the type initializer, and its DeclaringType is NetworkTool.
        /// </summary>
        private static LogUtil log = new LogUtil(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
        /// <summary>
        /// Adds auth headers to a request's or WebClient's header collection. X-Auth-UUID is always
        /// added from CommonUtil.UUID; X-Auth-Token is added only when token is true and authToken
        /// is non-empty. Add on a name that already exists appends a value instead of replacing it,
        /// so call this once per collection.
        /// </summary>
        internal static void fillHeaders(WebHeaderCollection headers, bool token = true)
        {
            if (token)
            {
                if (authToken.Length > 0)
                {
                    headers.Add("X-Auth-Token", authToken);
                }
            }
            headers.Add("X-Auth-UUID", CommonUtil.UUID);
        }
        /// <summary>
        /// TLS certificate callback that accepts the server certificate only when no
        /// SslPolicyErrors are reported. This gives the same outcome as default validation.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        internal static HttpWebRequest requestCreate(string url, bool token = true)
        {
            // ServicePointManager settings are process-wide, so this callback and the TLS 1.2/1.3
            // restriction apply to every HttpWebRequest and WebClient in the app, not only to this
            // request.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(NetworkTool.CheckValidationResult);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // User-Agent takes the form "<OSName>,<CurrentVersion>".
            request.UserAgent = CommonUtil.OSName + "," + CommonUtil.CurrentVersion;
            // -1 is Timeout.Infinite, so the request waits for a response with no limit unless a
            // caller such as putAsync overrides it.
            request.Timeout = -1;
            NetworkTool.fillHeaders(request.Headers, true);
            request.Referer = "vsto://pridevel.ppt";
            return request;
        }
        /// <summary>
        /// 读出错误内容：不是 JSON（如网关返回的网页）时按未知错误
        /// </summary>
        private static CXError ReadError(string src)
        {
            // Example: a gateway that returns an HTML error page fails the JSON check, so the
            // caller gets unkownError("未知错误") instead of a JsonException.
            return CommonUtil.IsJson(src) ? JsonSerializer.Deserialize<CXError>(src) : CXError.unkownError("未知错误");
        }

        /// <summary>
        /// Maps a response to CXResponse&lt;T&gt;, built as (error, model); both null means success
        /// with no payload. It is called on normal responses and, from getAsync and delAsync, on
        /// the error response carried by a WebException. The response stream is disposed when this
        /// returns.
        /// </summary>
        static public async Task<CXResponse<T>> processResponse<T>(HttpWebResponse response) where T : class
        {
            // Repeats the process-wide TLS setting already applied in requestCreate; setting the
            // same value again has no further effect.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            using (Stream responseStream = response.GetResponseStream())
            {
                // Only 200, 201, 202 and 204 count as success. Any other status, e.g. a 404 passed
                // in from a WebException, has its body read as a CXError through ReadError.
                if (!(new HashSet<HttpStatusCode> { HttpStatusCode.OK, HttpStatusCode.Created, HttpStatusCode.Accepted, HttpStatusCode.NoContent }).Contains(response.StatusCode))
                {
                    CXError? error = ReadError(new StreamReader(responseStream, Encoding.UTF8).ReadToEnd());
                    // Deserialize returns null when the body is the JSON literal null; that case
                    // falls through to the generic unknown error.
                    if (error != null)
                    {
                        return new CXResponse<T>(error, null);
                    }
                    return new CXResponse<T>(CXError.unkownError("未知错误"), null);
                }

                // 204 carries no body, so success is returned without reading the stream.
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return new CXResponse<T>(null, null);
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new CXResponse<T>(CXError.unauthorized, null);
                }

                StreamReader sr = new StreamReader(responseStream, Encoding.UTF8);
                //获取返回字符串
                string returnSrc = sr.ReadToEnd();
                // A bare "Ok" text body is treated as success with no model.
                if (returnSrc.Equals("Ok"))
                {
                    return new CXResponse<T>(null, null);
                }

                T? model;
                // JSON bodies are deserialized into T. A non-JSON body is passed through only when
                // T is string, because the as cast yields null for any other T.
                if (CommonUtil.IsJson(returnSrc))
                {
                    model = JsonSerializer.Deserialize<T>(returnSrc);
                }
                else
                {
                    model = returnSrc as T;
                }
                if (model != null)
                {
                    return new CXResponse<T>(null, model);
                }
                    
                // Reached when the body produced no T, e.g. plain text with T as a model class, or
                // a JSON null.
                return new CXResponse<T>(CXError.unkownType, null);
            }
        }

        /// <summary>
        /// Parses an upload-grant response into a FileToken and returns it as T, so the model is
        /// null unless T is FileToken or a reference-compatible type. It expects a JSON array whose
        /// first element holds id, key and an auth object with url, Authorization and headers; with
        /// multiPart it also reads cloudPlatform, multipartPartSize and the first entry of
        /// multipartPartAuths. A missing key, an empty array or a non-integer size throws, and
        /// postTokenAsync's general catch turns that into unkownError with the exception message.
        /// </summary>
        public static async Task<CXResponse<T>> processTokenResponse<T>(HttpWebResponse response, bool multiPart = false) where T : class
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            CXResponse<T>? cXResponse = null;
            FileToken fileToken = new FileToken();
            using (Stream responseStream = response.GetResponseStream())
            {
                if (!(new HashSet<HttpStatusCode> { HttpStatusCode.OK, HttpStatusCode.Created, HttpStatusCode.Accepted, HttpStatusCode.NoContent }).Contains(response.StatusCode))
                {
                    // The error body is deserialized straight from the stream with no JSON check,
                    // so a non-JSON body throws JsonException out of this method.
                    CXError? error = await JsonSerializer.DeserializeAsync<CXError?>(responseStream);
                    if (error != null)
                    {
                        return new CXResponse<T>(error, null);
                    }
                    return new CXResponse<T>(CXError.unkownError("未知错误"), null);
                }

                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return new CXResponse<T>(null, null);
                }

                StreamReader sr = new StreamReader(responseStream, Encoding.UTF8);
                string returnSrc = sr.ReadToEnd();
                // Values deserialized as object become JsonElement. ToString gives raw JSON text
                // for an object element and the unquoted value for a string element, which is why
                // nested objects are parsed again from their ToString text below.
                List<Dictionary<string, object>> tokenInfo = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(returnSrc)!;
                fileToken.id = tokenInfo[0]["id"].ToString()!;
                fileToken.key = tokenInfo[0]["key"].ToString()!;

                // auth is a nested object, parsed again from its raw text to reach url,
                // Authorization and headers.
                Dictionary<string, object> authInfo = JsonSerializer.Deserialize<Dictionary<string, object>>(tokenInfo[0]["auth"].ToString())!;

                fileToken.auth = new CXAuth()
                {
                    url = authInfo["url"].ToString()!,
                    Authorization = authInfo["Authorization"].ToString()!
                };

                Dictionary<string, object> headerInfo = JsonSerializer.Deserialize<Dictionary<string, object>>(authInfo["headers"].ToString())!;

                // Multipart grants carry a second credential set for individual parts. Here the
                // whole-file headers read x-oss-meta-md5 instead of the storage class.
                if (multiPart)
                {
                    fileToken.auth.headers = new CXHeader()
                    {
                        Content_Type = headerInfo["Content-Type"].ToString()!,
                        x_oss_date = headerInfo["x-oss-date"].ToString()!,
                        x_oss_meta_md5 = headerInfo["x-oss-meta-md5"].ToString()!,
                    };
                    fileToken.cloudPlatform = tokenInfo[0]["cloudPlatform"].ToString()!;
                    // int.Parse works on the element text, e.g. 1048576 for a 1 MiB part; a
                    // non-integer value throws FormatException.
                    fileToken.multipartPartSize = int.Parse(tokenInfo[0]["multipartPartSize"].ToString()!);
                    List<Dictionary<string, object>> multipartPartAuths = JsonSerializer.Deserialize<List<Dictionary<string, object>>>(tokenInfo[0]["multipartPartAuths"].ToString()!)!;

                    // Only the first part credential is kept; authInfo and headerInfo are reused
                    // to read it.
                    authInfo = multipartPartAuths[0];
                    fileToken.multipartPartAuths = new CXAuth()
                    {
                        url = authInfo["url"].ToString()!,
                        Authorization = authInfo["Authorization"].ToString()!
                    };

                    headerInfo = JsonSerializer.Deserialize<Dictionary<string, object>>(authInfo["headers"].ToString())!;

                    // Content-Length is parsed to int, so it must be a whole number within int
                    // range or FormatException/OverflowException is thrown.
                    fileToken.multipartPartAuths.headers = new CXHeader()
                    {
                        Content_Type = headerInfo["Content-Type"].ToString()!,
                        Content_Length = int.Parse(headerInfo["Content-Length"].ToString()!),
                        x_oss_date = headerInfo["x-oss-date"].ToString()!,
                        x_oss_storage_class = headerInfo["x-oss-date"].ToString()!
                    };
                }
                else
                {
                    // Single-upload grants carry the storage-class header, which
                    // UploadFileAsync(path, token) sends with its PUT.
                    fileToken.auth.headers = new CXHeader()
                    {
                        Content_Type = headerInfo["Content-Type"].ToString()!,
                        x_oss_date = headerInfo["x-oss-date"].ToString()!,
                        x_oss_storage_class = headerInfo["x-oss-storage-class"].ToString()!
                    };
                }

                // as T yields a null model when T is not FileToken-compatible, which produces a
                // success response with no data.
                cXResponse = new CXResponse<T>(null, fileToken as T);
            }
            return cXResponse!;
        }
        /// <summary>
        /// Sends a GET with the auth headers and maps the reply through processResponse, including
        /// error replies caught as WebException.
        /// </summary>
        public static async Task<CXResponse<T>> getAsync<T>(string url) where T : class
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                HttpWebRequest request = requestCreate(url);

                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    // When the backend sends the total-count header, a URL fragment picks which
                    // CommonUtil counter receives it. Fragments are tested with Contains in this
                    // order, so the first match wins, and a URL that matches none leaves all
                    // counters unchanged.
                    if (response.Headers.Count > 0)
                    {
                        if (response.Headers[ConstUtil.RecordTotalNum] != null)
                        {
                            if (url.Contains("/notices?_startIndex=0&_maxResults=20&_sort=status%2C-createdAt&_includes=creator&status=unread"))
                            {
                                // Example: a header value of 37 on the unread-notice URL sets
                                // UnreadNoticeCnt to 37. A non-numeric value throws
                                // FormatException, which the general catch turns into unkownError,
                                // and the body is then never parsed.
                                CommonUtil.UnreadNoticeCnt = int.Parse(response.Headers[ConstUtil.RecordTotalNum].ToString());
                            }
                            else if(url.Contains("/chats?status=opened&_includes=creator,mentionUsers&_sort=status%2C-createdAt&repliedId=.null."))
                            {
                                CommonUtil.OpenedChatCnt = int.Parse(response.Headers[ConstUtil.RecordTotalNum].ToString());
                            }
                            else if (url.Contains("/chats?status=closed&_includes=creator,mentionUsers&_sort=status%2C-createdAt&repliedId=.null."))
                            {
                                CommonUtil.ClosedChatCnt = int.Parse(response.Headers[ConstUtil.RecordTotalNum].ToString());
                            }
                            else if (url.Contains("/docs?_includes=creator&_sort=-updatedAt&doc.deletedAt=.null.&_startIndex"))
                            {
                                CommonUtil.SuperDocCnt = int.Parse(response.Headers[ConstUtil.RecordTotalNum].ToString());
                            }
                            else if (url.Contains("/versions?_includes=creator&_startIndex"))
                            {
                                CommonUtil.VersionCnt = int.Parse(response.Headers[ConstUtil.RecordTotalNum].ToString());
                            }
                            else if (url.Contains("/slides?_includes=version&branchId="))
                            {
                                CommonUtil.CollaCnt = int.Parse(response.Headers[ConstUtil.RecordTotalNum].ToString());
                            }
                            else if (url.Contains("/search/versions?_includes=creator&deleted=no&_startIndex="))
                            {
                                CommonUtil.SearchSlideCnt = int.Parse(response.Headers[ConstUtil.RecordTotalNum].ToString());
                            }
                            
                        }
                    }
                    // The counter update happens before the body is parsed, so it runs even when
                    // processResponse later reports an error.
                    return await processResponse<T>(response);
                }
            }
            catch (WebException ex)
            {
                log.Error("getAsync:" + url, ex);
                // HttpWebRequest throws WebException for 4xx/5xx statuses. ProtocolError with a
                // response means the server did answer, so its body is parsed like a normal
                // response. Failures with no response, such as a timeout or a name-resolution
                // error, map to serverError.
                if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
                {
                    return await processResponse<T>((HttpWebResponse)ex.Response);
                }
                return new CXResponse<T>(CXError.serverError, null);
            }
            catch (Exception ex)
            {
                // Any other exception, including a header parse failure, becomes unkownError
                // carrying the exception message.
                return new CXResponse<T>(CXError.unkownError(ex.Message), null);
            }

        }

        /// <summary>
        /// POSTs body serialized as JSON and maps the reply through processResponse.
        /// </summary>
        public static async Task<CXResponse<T>> postAsync<T>(string url, Dictionary<string, object> body, bool needAuth = true) where T : class
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                HttpWebRequest request = requestCreate(url, needAuth);
                request.Method = "POST";
                // Disables Expect: 100-continue so the body is sent with the headers instead of
                // waiting for the server's interim 100 reply.
                request.ServicePoint.Expect100Continue = false;
                request.ProtocolVersion = HttpVersion.Version11;

                // 300000 ms is 5 minutes for writing the body and reading the response stream; the
                // overall Timeout stays infinite as set in requestCreate.
                request.ReadWriteTimeout = 300000;
                request.ContentType = "application/json";

                byte[] data = JsonSerializer.SerializeToUtf8Bytes(body);

                // ContentLength must be set before GetRequestStream. It is the UTF-8 byte count,
                // not the character count; e.g. one Chinese character in a string value counts 3
                // bytes.
                request.ContentLength = data.Length;
                Stream requestStream = request.GetRequestStream();
                await requestStream.WriteAsync(data, 0, data.Length);

                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    return await NetworkTool.processResponse<T>(response);
                }
            }
            catch (WebException ex)
            {
                // Unlike getAsync and delAsync, this path reads the error body and passes it
                // straight to ReadError, so a non-2xx reply always yields a CXError, falling back
                // to unkownError for a non-JSON body.
                if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
                {
                    Stream stream = ex.Response.GetResponseStream();
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    string returnSrc = sr.ReadToEnd();
                    return new CXResponse<T>(ReadError(returnSrc), null);
                }
                return new CXResponse<T>(CXError.serverError, null);
            }
            catch (Exception ex)
            {
                return new CXResponse<T>(CXError.unkownError(ex.Message), null);
            }
        }

        /// <summary>
        /// Sends the same JSON POST as postAsync, but the reply is parsed by processTokenResponse
        /// into a FileToken; multiPart chooses whether the part credentials are read.
        /// </summary>
        public static async Task<CXResponse<T>> postTokenAsync<T>(string url, Dictionary<string, object> body, bool multiPart) where T : class
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                HttpWebRequest request = requestCreate(url);
                request.Method = "POST";
                request.ServicePoint.Expect100Continue = false;
                request.ProtocolVersion = HttpVersion.Version11;

                request.ReadWriteTimeout = 300000;
                request.ContentType = "application/json";

                byte[] data = JsonSerializer.SerializeToUtf8Bytes(body);

                request.ContentLength = data.Length;
                Stream requestStream = request.GetRequestStream();
                await requestStream.WriteAsync(data, 0, data.Length);

                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    return await NetworkTool.processTokenResponse<T>(response, multiPart);
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
                {
                    Stream stream = ex.Response.GetResponseStream();
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    string returnSrc = sr.ReadToEnd();
                    return new CXResponse<T>(ReadError(returnSrc), null);
                }
                return new CXResponse<T>(CXError.serverError, null);
            }
            catch (Exception ex)
            {
                return new CXResponse<T>(CXError.unkownError(ex.Message), null);
            }

        }

        
        /// <summary>
        /// Sends a DELETE with no body; error responses go through processResponse, as in getAsync.
        /// </summary>
        public static async Task<CXResponse<T>> delAsync<T>(string url) where T : class
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                HttpWebRequest request = requestCreate(url);
                request.Method = "DELETE";

                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    return await NetworkTool.processResponse<T>(response);
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
                {
                    return await NetworkTool.processResponse<T>((HttpWebResponse)ex.Response);
                }
                return new CXResponse<T>(CXError.serverError, null);
            }
            catch (Exception ex)
            {
                return new CXResponse<T>(CXError.unkownError(ex.Message), null);
            }

        }
        /// <summary>
        /// PUTs a JSON body. timeout is in milliseconds and replaces the infinite default from
        /// requestCreate; e.g. 30000 aborts after 30 s with a WebException of status Timeout, which
        /// maps to serverError.
        /// </summary>
        public static async Task<CXResponse<T>> putAsync<T>(string url, Dictionary<string, object> body, int timeout = -1) where T : class
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                HttpWebRequest request = requestCreate(url);
                request.Method = "PUT";
                request.Timeout = timeout;
                request.ContentType = "application/json";

                byte[] data = JsonSerializer.SerializeToUtf8Bytes(body);

                request.ContentLength = data.Length;
                Stream requestStream = request.GetRequestStream();
                await requestStream.WriteAsync(data, 0, data.Length);

                using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    return await NetworkTool.processResponse<T>(response);
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
                {
                    Stream stream = ex.Response.GetResponseStream();
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    string returnSrc = sr.ReadToEnd();
                    return new CXResponse<T>(ReadError(returnSrc), null);
                }
                return new CXResponse<T>(CXError.serverError, null);
            }
            catch (Exception ex)
            {
                return new CXResponse<T>(CXError.unkownError(ex.Message), null);
            }

        }

        /// <summary>
        /// Streams the response body to path and reports success as a bool; any failure, HTTP or
        /// local, returns false. FileMode.Create truncates an existing file at path, and a failure
        /// mid-copy leaves the partly written file in place.
        /// </summary>
        public static async Task<bool> DownloadFileAsync(string url, string path)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                HttpWebRequest httpWebRequest = NetworkTool.requestCreate(url);
                using (HttpWebResponse response = (HttpWebResponse)await httpWebRequest.GetResponseAsync())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (Stream stream = new FileStream(path, FileMode.Create))
                        {
                            // 102400-byte buffer. The loop ends when ReadAsync returns 0 at end of
                            // stream, so files of any size are copied in chunks of at most this
                            // size.
                            byte[] buffer = new byte[1024 * 100];
                            int size = await responseStream.ReadAsync(buffer, 0, buffer.Length);
                            while (size > 0)
                            {
                                await stream.WriteAsync(buffer, 0, size);
                                size = await responseStream.ReadAsync(buffer, 0, buffer.Length);
                            }
                            return true;
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    Stream stream = ex.Response!.GetResponseStream();
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    string returnSrc = sr.ReadToEnd();
                }
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a local file to the backend with the auth headers through
        /// WebClient.UploadFileTaskAsync using its default method, then deserializes the reply body
        /// as CXUploadedInfo.
        /// </summary>
        public static async Task<CXResponse<CXUploadedInfo>> UploadFileAsync(string url, string path)
        {

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
                
                // Refuses to upload without a session token, before any network call is made.
                if (authToken.Length == 0)
                {
                    return new CXResponse<CXUploadedInfo>(CXError.unkownError("未知错误"), null);
                }

                WebClient webClient = new WebClient();
                fillHeaders(webClient.Headers);
                using (Stream memoryData = new MemoryStream(await webClient.UploadFileTaskAsync(url, path)))
                {
                    StreamReader sr = new StreamReader(memoryData, Encoding.UTF8);
                    string returnSrc = sr.ReadToEnd();
                    log.Info("UploadFileAsync:" + returnSrc);
                    // A JSON null body gives a success response with a null model. A non-JSON body
                    // throws JsonException, which the general catch turns into unkownError.
                    CXUploadedInfo? model = JsonSerializer.Deserialize<CXUploadedInfo?>(returnSrc);
                    return new CXResponse<CXUploadedInfo>(null, model);
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
                {
                    Stream stream = ex.Response!.GetResponseStream();
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    string returnSrc = sr.ReadToEnd();
                    log.Info("UploadFileAsync" + returnSrc);
                    return new CXResponse<CXUploadedInfo>(ReadError(returnSrc), null);
                }
                log.Error("WebExceptionurl=" + url + ",path=" + path, ex);
                return new CXResponse<CXUploadedInfo>(CXError.serverError, null);
            }
            catch (Exception ex)
            {

                log.Error("Exceptionurl=" + url + ",path=" + path, ex);
                return new CXResponse<CXUploadedInfo>(CXError.unkownError(ex.Message), null);
            }
        }
        /// <summary>
        /// PUTs the whole file to the storage URL from a FileToken granted by postTokenAsync. It
        /// authenticates with the grant's Authorization and headers instead of the backend's auth
        /// headers, and success carries no model.
        /// </summary>
        public static async Task<CXResponse<CXUploadedInfo>> UploadFileAsync(string path, FileToken token)
        {

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                if (authToken.Length == 0)
                {
                    return new CXResponse<CXUploadedInfo>(CXError.unkownError("未知错误"), null);
                }

                // Headers come only from the grant, so the backend's X-Auth headers are not sent
                // to the storage host.
                WebClient webClient = new WebClient
                {
                    Headers = {
                        { "Content-Type", token.auth.headers.Content_Type },
                        { "x-oss-date", token.auth.headers.x_oss_date},
                        { "x-oss-storage-class", token.auth.headers.x_oss_storage_class },
                        { "Authorization",token.auth.Authorization}
                    }
                };
                await webClient.UploadFileTaskAsync(token.auth.url, "PUT", path);
                return new CXResponse<CXUploadedInfo>(null, null);

            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
                {
                    Stream stream = ex.Response!.GetResponseStream();
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    string returnSrc = sr.ReadToEnd();
                    return new CXResponse<CXUploadedInfo>(ReadError(returnSrc), null);
                }
                return new CXResponse<CXUploadedInfo>(CXError.serverError, null);
            }
            catch (Exception ex)
            {
                return new CXResponse<CXUploadedInfo>(CXError.unkownError(ex.Message), null);
            }

        }

        public static async Task<CXResponse<CXUploadedInfo>> UploadFileBySliceAsync(byte[] data, string url, FileToken token)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                // Same session-token precondition as the other upload methods.
                if (authToken.Length == 0)
                {
                    return new CXResponse<CXUploadedInfo>(CXError.unkownError("未知错误"), null);
                }
                
                WebClient webClient = new WebClient
                    {
                        Headers = {
                        { "Content-Type", token.multipartPartAuths.headers.Content_Type },
                        { "x-oss-date", token.multipartPartAuths.headers.x_oss_date},
                        { "Authorization",token.multipartPartAuths.Authorization}
                    }
                    };
                WebHeaderCollection responseHeaders = webClient.ResponseHeaders;
                return new CXResponse<CXUploadedInfo>(null, null);
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
                {
                    Stream stream = ex.Response!.GetResponseStream();
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    string returnSrc = sr.ReadToEnd();
                    // The error body is deserialized without the JSON check that ReadError
                    // applies. An exception thrown inside this catch block is not handled by the
                    // sibling catch and reaches the caller.
                    return new CXResponse<CXUploadedInfo>(JsonSerializer.Deserialize<CXError>(returnSrc), null);
                }
                return new CXResponse<CXUploadedInfo>(CXError.serverError, null);
            }
            catch (Exception ex)
            {
                return new CXResponse<CXUploadedInfo>(CXError.unkownError(ex.Message), null);
            }
        }
    }


}
