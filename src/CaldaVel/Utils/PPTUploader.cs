/*
 * Creates the record for a document upload in its uploading state; callers set the outcome and end
 * time later.
 */
using System;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 文稿上传
    /// </summary>
    public class PPTUploader
    {
        /// <summary>
        /// 开始上传文稿时建立上传记录（上传结束后由调用方填写结果与结束时间）
        /// </summary>
        public static UploadPost UploadDocumentPost()
        {
            // Only status is set; UploadEndTime stays null until the caller fills it in.
            return new UploadPost
            {
                status = UploadPost.Uploading
            };
        }
    }

    /// <summary>
    /// 一次文稿上传的记录
    /// </summary>
    public class UploadPost
    {
        // 上传中；结束后 "0" 成功，"-1" 失败
        public const string Uploading = "1";

        public string status { get; set; }
        public string UploadEndTime { get; set; }
    }
}
