/*
 * Looks up the status and the likes of one slide in an open presentation. Each query first finds
 * the presentation by full path among PPTApp.App.Presentations and reads its id. It then maps the
 * slide version tag to a slide id through PPTUtil and awaits a NetworkUtil call. The outcome goes
 * into a DocResult code instead of being thrown: any exception, whether from the network call or
 * from parsing, becomes code -1 with its message.
 */
using CaldaVel.Entity;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 文稿中幻灯片的状态、点赞查询
    /// </summary>
    public class DocService
    {
        /// <summary>
        /// 取幻灯片状态。code：0 成功（data 为状态），1 没有状态或不是彩漩的幻灯片，2 文稿尚未共建，-1 出错（msg）
        /// </summary>
        /// <param name="fullName">文稿全路径</param>
        /// <param name="slideVersionId">幻灯片的版本ID标签</param>
        public static async Task<DocResult<ESlideStatus>> GetDocStatus(string fullName, string slideVersionId)
        {
            // data starts as the default, ESlideStatus.none, and keeps that value for codes 1, 2
            // and -1.
            var ret = new DocResult<ESlideStatus>();
            try
            {
                string pptId = GetPPTId(fullName);
                if (string.IsNullOrEmpty(pptId))
                {
                    ret.code = 2;
                    return ret;
                }
                // A null or empty slide id means the tag does not belong to a known slide, which
                // is reported as code 1.
                string slideId = PPTUtil.GetSlideIdByVerId(slideVersionId);
                if (string.IsNullOrEmpty(slideId))
                {
                    ret.code = 1;
                    return ret;
                }
                var response = await NetworkUtil.getSlideDetail(slideId);
                if (response == null || response.error != null)
                {
                    ret.code = -1;
                    // When response itself is null there is no error to read, so the generic
                    // server error message is used.
                    ret.msg = response?.error?.message ?? CXError.serverError.message;
                    return ret;
                }
                CXPPTSlideItem item = response.result;
                if (item == null || string.IsNullOrEmpty(item.status))
                {
                    ret.code = 1;
                    return ret;
                }
                // Enum.Parse is case-sensitive here: "doing" gives ESlideStatus.doing, while an
                // unknown string throws ArgumentException, which the catch turns into code -1.
                ret.data = (ESlideStatus)Enum.Parse(typeof(ESlideStatus), item.status);
            }
            catch (Exception ex)
            {
                ret.code = -1;
                ret.msg = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// 取当前用户对幻灯片的点赞。code：0 成功（data 为点赞列表），2 文稿尚未共建，-1 出错（msg）
        /// </summary>
        /// <param name="fullName">文稿全路径</param>
        /// <param name="slideVersionId">幻灯片的版本ID标签</param>
        public static async Task<DocResult<List<CXLike>>> GetLikeWithCount(string fullName, string slideVersionId)
        {
            var ret = new DocResult<List<CXLike>>();
            try
            {
                if (string.IsNullOrEmpty(GetPPTId(fullName)))
                {
                    ret.code = 2;
                    return ret;
                }
                string slideId = PPTUtil.GetSlideIdByVerId(slideVersionId);
                if (string.IsNullOrEmpty(slideId))
                {
                    // 不是彩漩的幻灯片：没有点赞
                    ret.data = new List<CXLike>();
                    // Code stays 0 with an empty list, the same result as a slide that has no
                    // likes; unlike GetDocStatus, this method never returns code 1.
                    return ret;
                }
                var response = await NetworkUtil.getSlideLikeListAsync(slideId);
                if (response == null || response.error != null)
                {
                    ret.code = -1;
                    ret.msg = response?.error?.message ?? CXError.serverError.message;
                    return ret;
                }
                ret.data = response.result;
            }
            catch (Exception ex)
            {
                ret.code = -1;
                ret.msg = ex.Message;
            }
            return ret;
        }

        // 按全路径找到打开的文稿，取它的彩漩文稿ID
        private static string GetPPTId(string fullName)
        {
            // string.Equals compares ordinally and case-sensitively, so the path must match
            // FullName character for character. The first match wins; null means no open
            // presentation has that path.
            foreach (Presentation pt in PPTApp.App.Presentations)
            {
                if (pt.FullName.Equals(fullName))
                {
                    return PPTUtil.GetPPTId(pt);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// DocService 的查询结果
    /// </summary>
    public class DocResult<T>
    {
        /// <summary>
        /// Defaults to 0, so a result returned before any assignment reads as success.
        /// </summary>
        public int code { get; set; }
        public T data { get; set; }
        public string msg { get; set; }
    }
}
