/*
 * Keeps a PowerPoint presentation in step with a cloud document service through static helpers
 * built on the Office interop object model. Identity lives in presentation and slide Tags: a
 * document key, a branch key, a per-slide version id, an MD5 of the slide's exported JPG, and
 * update timestamps. Upload paths export slides into CommonUtil.TempPath, send the files through
 * NetworkUtil, register them on the server and then write the returned ids back into tags. Change
 * checks re-export each slide and compare MD5s. The static fields slideFileId and snapImageID
 * carry upload results from UploadFileImage to its caller, so slide uploads must run one at a
 * time.
 */
using CaldaVel.Entity;
using CaldaVel.View.CXMessage;
using HandyControl.Controls;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;
using Color = System.Drawing.Color;
using Window = System.Windows.Window;
using System.Threading.Tasks;
using Ionic.Zip;

namespace CaldaVel.Utils
{
    //<summary>
    //封装公用的PPT功能
    //</summary>

    public class PPTUtil
    {

        #region Fields
        /// <summary>
        /// Backing store for EnableEvent; it is true until a caller clears it through the property.
        /// </summary>
        private static bool _enableEvent = true;
        /// <summary>
        /// Backing store for EnableReplaceSlide; it is false until a caller sets it through the
        /// property.
        /// </summary>
        private static bool _enableReplaceSlide = false;
        /// <summary>
        /// Id of the PPTX that UploadSlide(Slide) uploaded last. It is reset to null before each
        /// attempt, so a null value after UploadFileImage means that upload failed. All callers
        /// share this one field, so two uploads in flight at once would overwrite each other's
        /// value.
        /// </summary>
        private static String slideFileId = null;
        /// <summary>
        /// Id of the JPG snapshot that UploadImage uploaded last. Like slideFileId, it is cleared
        /// before each attempt and shared by every caller. UploadSlide, UploadNewLocalSlides and
        /// UploadSlideToDocument test both fields for null before they register a version.
        /// </summary>
        private static String snapImageID = null;
        public static List<CXMedia> meidaList = new List<CXMedia>();
        private static bool forceUpdated = false;
        /// <summary>
        /// Logger used in the catch blocks of AddDoc, AddDocToCloud, UploadSlideToDocument,
        /// UploadDocument, UpdateDocumentAsync and CheckDiff. AddDocToCloud logs under the label
        /// "AddDoc".
        /// </summary>
        private static LogUtil log = new LogUtil("CaldaVel.Utils");
        #endregion
        /// <summary>
        /// True when the update info's forceVersion contains the running CommonUtil.CurrentVersion.
        /// A null forceVersion gives false instead of throwing, because the null check
        /// short-circuits before Contains.
        /// </summary>
        public static bool ForceUpdated
        {
            get
            {
                return ThisAddIn.UpdateInfo.forceVersion != null && ThisAddIn.UpdateInfo.forceVersion.Contains(CommonUtil.CurrentVersion);
            }
        }
        //<summary>
        //允许触发事件
        //</summary>
        public static bool EnableEvent
        {
            get { return PPTUtil._enableEvent; }
            set { PPTUtil._enableEvent = value; }
        }

        public static bool EnableReplaceSlide
        {
            get { return PPTUtil._enableReplaceSlide; }
            set { PPTUtil._enableReplaceSlide = value; }
        }

        //<summary>
        //清除所有的key
        //</summary>
        public static bool ClearAllTags(Tags tags)
        {
            int i;
            String key;
            int tagCount = tags.Count;

            try
            {
                // Walks from the last tag down to index 1, because Tags is 1-based. Deleting from
                // the end keeps the lower indexes, which are still to be visited, pointing at the
                // same tags.
                for (i = tagCount; i > 0; i--)
                {
                    key = tags.Name(i);
                    tags.Delete(key);
                }
            }
            catch (Exception e)
            {
            }
            // Returns true even when a delete throws, so the result does not report success. If a
            // failure happens midway, the remaining lower-indexed tags stay in place.
            return true;
        }

        //<summary>
        //判断数据key是否存在
        //</summary>
        public static bool IsExistedKey(Tags tags, String name)
        {
			try
			{
                // Linear scan over 1-based tag indexes that compares names with exact,
                // case-sensitive string equality. Any COM error during the scan is ignored and
                // reported as not found.
                for (int i = 1; i <= tags.Count; i++)
                {
                    if (tags.Name(i).Equals(name))
                    {
                        return true;
                    }
                }
            }
			catch (Exception e)
			{
			}
			return false;
        }

        /// <summary>
        /// Uploads a saved presentation as a new cloud document. The order is: the PPTX file, then
        /// one JPG per slide, then addDocAsync with the snapshot ids, and finally tags on the
        /// presentation and each slide, followed by a save. Returns false for an unsaved file or
        /// any failed upload or registration. Tags are written only after all earlier steps
        /// succeeded.
        /// </summary>
        public static async Task<bool> AddDoc(Presentation pt, String pptFilePath, String fileName)
        {
            bool result = true;

            CXResponse<CXSuperDoc> cxSuperDoc = null;
            List<String> slideFileList = null;
            List<String> slideSnapList = new List<string>();
            string fileId;
            string slideNamePrefix;
            CXResponse<CXUploadedInfo> rsPpt;
            string slideVersionId;
            String fileMd5;
            string pptID = null;

            try
            {
                // Refuses unsaved or never-saved presentations, because the upload reads
                // pptFilePath from disk and would not include unsaved edits.
                if (pt.Saved != MsoTriState.msoTrue || string.IsNullOrEmpty(pt.Path))
                {
                    System.Windows.MessageBox.Show("请保存文稿后再上传。", "上传提示", System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }

                ///上传PPT文档
                rsPpt = await NetworkUtil.uploadFile(pptFilePath, fileName);
                // A null response or an empty result ends the method before any export, so nothing
                // is tagged.
                if (rsPpt != null && rsPpt.result != null)
                {
                    fileId = rsPpt.result.id;


                }
                else
                {
                    return false;
                }

                if (result)
                {
                    // Exports every slide to a JPG named after the slide. The returned paths
                    // follow pt.Slides order, and the MD5 loop below depends on that order.
                    slideFileList = ExportSlideSnapImage(pt);
                }


                // An empty export list, for example when exporting threw at the first slide, sets
                // result to false. Registration is then skipped and the method returns false.
                if (result && slideFileList != null && slideFileList.Count > 0)
                {
                    foreach (String localFilePath in slideFileList)
                    {
                        // Takes the last backslash-separated segment as the upload name. For
                        // example, a temp path ending in \abc.jpg is uploaded as abc.jpg.
                        String[] temp = localFilePath.Split(new char[] { '\\' });
                        slideNamePrefix = temp[temp.Length - 1];

                        rsPpt = await NetworkUtil.uploadFile(localFilePath, slideNamePrefix);
                        // One failed snapshot upload aborts the whole operation. The PPTX and any
                        // earlier snapshots have already been sent by then.
                        if (result && rsPpt != null && rsPpt.result != null)
                        {
                            slideSnapList.Add(rsPpt.result.id);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    result = false;
                }


                ///添加至云文档
                if (result && fileId != null)
                {
                    // Snapshot ids are passed in slide order, which matches the order in which
                    // slides are tagged below.
                    cxSuperDoc = await NetworkUtil.addDocAsync(fileId, slideSnapList);

                    if (cxSuperDoc == null || cxSuperDoc.result == null)
                    {
                        return false;
                    }
                    // Not awaited, so tagging continues while the upgrade request is still
                    // running, and its outcome is not checked.
                    NetworkUtil.upgradeToSuperDoc(cxSuperDoc.result.id);

                    String versionIds = "";
                    int slideNum = 1;
                    pptID = cxSuperDoc.result.id;
                    // The branch id is the document id with B1 appended; FillDocTags and
                    // FillDocDic build branch ids the same way.
                    String branchID = pptID + "B1";
                    foreach (Slide slide in pt.Slides)
                    {

                        // slideNum - 1 selects the exported JPG of the same slide, so this needs
                        // one exported file per slide. A shorter list throws, and the catch turns
                        // that into false.
                        fileMd5 = EncrypUtil.GetMD5HashFromFile(slideFileList[slideNum - 1]);
                        slide.Tags.Add(ConstUtil.PPTSlideMD5, fileMd5);
                        slideVersionId = pptID + ConstUtil.PPTSlideNamePrefix + slideNum.ToString();
                        slide.Tags.Add(ConstUtil.SlideVersionIdKey, slideVersionId);
                        // Slide version ids are pptID + PPTSlideNamePrefix + the 1-based slide
                        // number. With two slides, versionIds becomes ",id1,id2" and the stored
                        // tag becomes ",id1,id2,", so every id sits between commas.
                        versionIds = versionIds + "," + slideVersionId;
                        slideNum++;
                    }


                    pt.Tags.Add(ConstUtil.PPTKey, pptID);
                    pt.Tags.Add(ConstUtil.PPTBranchKey, branchID);
                    // Marks the document as not yet upgraded with a fixed non-empty value.
                    // IsUpgradingDoc, GetSlideIdByVerId, AddDocTag-independent checks and
                    // RefreshDocTag only test whether this tag is present or non-empty.
                    pt.Tags.Add(ConstUtil.PPTUnUpgraded, "LORDAVIO");
                    pt.Tags.Add(ConstUtil.AllSlideIds, versionIds + ",");

                    // Saves so that the new tags are stored in the file.
                    pt.Save();
                }



            }
            catch (Exception e)
            {
                log.Error("AddDoc", e);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Same flow as AddDoc, but it uploads through uploadTokenFile, makes no upgrade call, and
        /// reports failure as a message string. An empty string means success, and
        /// UploadSlideToDocument treats any non-empty return as failure. It also stores the user's
        /// current space id and space type on the presentation.
        /// </summary>
        public static async Task<String> AddDocToCloud(Presentation pt, String pptFilePath, String fileName)
        {
            String result = "";

            CXResponse<CXSuperDoc> cxSuperDoc = null;
            List<String> slideFileList = null;
            List<String> slideSnapList = new List<string>();
            string fileId;
            CXResponse<CXUploadedInfo> rsPpt;
            string slideNamePrefix;
            string slideVersionId;
            String fileMd5;
            string pptID = null;

            try
            {
                if (pt.Saved != MsoTriState.msoTrue || string.IsNullOrEmpty(pt.Path))
                {
                    result = "请保存文稿后再上传。";
                    System.Windows.MessageBox.Show("请保存文稿后再上传。", "上传提示", System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Asterisk);
                    return result;
                }

                ///上传PPT文档

                rsPpt = await NetworkUtil.uploadTokenFile(pptFilePath, fileName);
                // A null response or result throws here; the catch turns that into the generic
                // failure message.
                fileId = rsPpt.result.id;

                // result is still empty at this point, so the export always runs. The later checks
                // on result skip the remaining steps once any step has set a message.
                if (string.IsNullOrEmpty(result))
                {
                    slideFileList = ExportSlideSnapImage(pt);
                }

                if (string.IsNullOrEmpty(result) && slideFileList != null && slideFileList.Count > 0)
                {
                    foreach (String localFilePath in slideFileList)
                    {
                        String[] temp = localFilePath.Split(new char[] { '\\' });
                        slideNamePrefix = temp[temp.Length - 1];

                        rsPpt = await NetworkUtil.uploadTokenFile(localFilePath, slideNamePrefix);
                        if (string.IsNullOrEmpty(result) && rsPpt != null && rsPpt.result != null)
                        {
                            slideSnapList.Add(rsPpt.result.id);
                        }
                        else
                        {

                            result = "上传文件失败。";

                            return result;
                        }
                    }

                }
                else
                {
                    result = "上传文件失败。";

                }


                ///添加至云文档
                if (string.IsNullOrEmpty(result) && fileId != null)
                {
                    cxSuperDoc = await NetworkUtil.addDocAsync(fileId, slideSnapList);

                    if (cxSuperDoc == null || cxSuperDoc.result == null)
                    {
                        // Adds the server's error message to the failure text. If cxSuperDoc
                        // itself is null, this line throws and the catch returns the generic
                        // message instead.
                        result = "上传文件失败：" + cxSuperDoc.error.message;

                        return result;
                    }

                    String versionIds = "";
                    int slideNum = 1;
                    pptID = cxSuperDoc.result.id;
                    String branchID = pptID + "B1";
                    foreach (Slide slide in pt.Slides)
                    {
                        fileMd5 = EncrypUtil.GetMD5HashFromFile(slideFileList[slideNum - 1]);
                        slide.Tags.Add(ConstUtil.PPTSlideMD5, fileMd5);
                        slideVersionId = pptID + ConstUtil.PPTSlideNamePrefix + slideNum.ToString();
                        slide.Tags.Add(ConstUtil.SlideVersionIdKey, slideVersionId);
                        versionIds = versionIds + "," + slideVersionId;
                        slideNum++;
                    }


                    pt.Tags.Add(ConstUtil.PPTKey, pptID);
                    pt.Tags.Add(ConstUtil.PPTBranchKey, branchID);
                    pt.Tags.Add(ConstUtil.PPTUnUpgraded, "LORDAVIO");
                    pt.Tags.Add(ConstUtil.AllSlideIds, versionIds + ",");
                    // The space tags come from NetworkUtil.CurrentUser. AddChatReply later reads
                    // SpaceType from the presentation to choose avatar badges.
                    pt.Tags.Add(ConstUtil.SpaceId, NetworkUtil.CurrentUser.curSpaceId);
                    pt.Tags.Add(ConstUtil.SpaceType, NetworkUtil.CurrentUser.curSpaceType);


                    pt.Save();
                }
            }
            catch (Exception e)
            {
                log.Error("AddDoc", e);
                result = "上传文件失败。";
            }
            return result;
        }

        /// <summary>
        /// Upload flow built on a server task. It first assigns a random local ppt id and per-slide
        /// version ids, saves, uploads the file and the snapshots, and registers them with
        /// addPPTTaskAsync. It then polls the task until its status is done. If the server returns
        /// a different targetId, every tag that contains the local id is rewritten to the server
        /// id.
        /// </summary>
        public static async Task<bool> AddPPT(Presentation pt, String pptFilePath, String fileName)
        {
            bool result = true;

            CXResponse<CXTask> cxPPT = null;
            List<String> slideFileList = null;
            List<String> slideSnapList = new List<string>();

            CXResponse<CXUploadedInfo> rs;
            string fileId;
            string slideNamePrefix;
            int slideNum = 1;
            string slideVersionId;
            string slideMd5;
            string pptId;
            CXTask task;

            try
            {
                if (pt.Saved != MsoTriState.msoTrue || string.IsNullOrEmpty(pt.Path))
                {
                    System.Windows.MessageBox.Show("请保存文稿后再上传。", "上传提示", System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }

                // The local id is PPTValuePrefix plus 11 characters from CommonUtil.GetRand. The
                // branch tag appends PPTBranchValuePrefix and "1" to that id.
                pptId = ConstUtil.PPTValuePrefix + CommonUtil.GetRand(11);
                pt.Tags.Add(ConstUtil.PPTKey, pptId);
                pt.Tags.Add(ConstUtil.PPTBranchKey, pptId + ConstUtil.PPTBranchValuePrefix + "1");

                foreach (Slide sd in pt.Slides)
                {
                    // Each slide version id is built from the ppt id, the slide-name prefix, the
                    // 1-based slide number, the version prefix and 5 random characters. The slide
                    // number part therefore differs between slides of one deck.
                    slideVersionId = pptId + ConstUtil.PPTSlideNamePrefix + slideNum.ToString() + ConstUtil.PPTSlideVersionPrefix + CommonUtil.GetRand(5);
                    sd.Tags.Add(ConstUtil.SlideVersionIdKey, slideVersionId);
                    slideNum++;
                }

                // Saved before the upload so that the uploaded file already carries these tags.
                pt.Save();
                CXResponse<CXTask> tasknResponse;

                ///上传PPT文档
                rs = await NetworkUtil.uploadFile(pptFilePath, fileName);
                if (rs != null && rs.result != null)
                {
                    fileId = rs.result.id;
                    // Stores the uploaded file's server update time, converted to local time and
                    // formatted with DateTimeLongFormat.
                    pt.Tags.Add("UpdateAt", rs.result.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                }
                else
                {
                    return false;
                }

                if (result)
                {
                    slideFileList = ExportSlideSnapImage(pt);
                }

                if (result && slideFileList != null && slideFileList.Count > 0)
                {
                    foreach (String localFilePath in slideFileList)
                    {
                        String[] temp = localFilePath.Split(new char[] { '\\' });
                        slideNamePrefix = temp[temp.Length - 1];

                        rs = await NetworkUtil.uploadFile(localFilePath, slideNamePrefix);
                        if (result && rs != null && rs.result != null)
                        {
                            slideSnapList.Add(rs.result.id);
                        }
                        else
                        {

                            return false;
                        }
                    }
                }
                else
                {
                    result = false;
                }


                if (result && fileId != null)
                {
                    // Registers the upload under the locally generated pptId. The server may
                    // answer with a different targetId, which is handled below.
                    cxPPT = await NetworkUtil.addPPTTaskAsync(fileId, pptId, slideSnapList);
                    if (cxPPT == null || cxPPT.result == null)
                    {
                        return false;
                    }

                    task = cxPPT.result;
                    // Uses Slides[i + 1] because Slides is 1-based while the exported list is
                    // 0-based. The MD5 is taken from the same JPG that was uploaded as the
                    // snapshot.
                    for (int i = 0; i < slideFileList.Count; i++)
                    {
                        slideMd5 = EncrypUtil.GetMD5HashFromFile(slideFileList[i]);
                        pt.Slides[i + 1].Tags.Add(ConstUtil.PPTSlideMD5, slideMd5);
                    }

                    // When the server assigned another id, the new id is placed into each slide
                    // version id with string Replace. Version ids of the form local-id + rest
                    // become server-id + rest, and the document and branch tags are replaced as
                    // well.
                    if (!task.targetId.Equals(pptId))
                    {
                        pt.Tags.Add(ConstUtil.PPTKey, task.targetId);
                        pt.Tags.Add(ConstUtil.PPTBranchKey, task.targetId + "B1");
                        foreach (Slide sd in pt.Slides)
                        {
                            slideVersionId = sd.Tags[ConstUtil.SlideVersionIdKey];
                            slideVersionId = slideVersionId.Replace(pptId, task.targetId);
                            sd.Tags.Add(ConstUtil.SlideVersionIdKey, slideVersionId);
                        }
                    }

                    pt.Save();


                    // Calls getTaskDetail back to back, with no delay, until the status equals
                    // ETaskStatus.done. A null response throws, and the catch reports false.
                    do
                    {
                        tasknResponse = await NetworkUtil.getTaskDetail(task.id);
                    } while (!tasknResponse.result.status.Equals(ETaskStatus.done.ToString()));
                }

            }
            catch (Exception e)
            {
                // Any exception, including one from the polling loop, ends as false without
                // logging.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Uploads the presentation in fixed-size slices instead of one request. It makes sure the
        /// document and branch tags exist, gives every slide a fresh random name, saves, and
        /// streams the file in chunks to uploadePPTSlice. It then uploads slide snapshots and
        /// registers them with addPPTAsync, using the id returned for the assembled file. No
        /// version tags are written back.
        /// </summary>
        public static async Task<bool> AddPPTBySlice(Presentation pt, String pptFilePath, String fileName)
        {
            bool result = true;

            CXResponse<CXPPTDetail> cxPPT = null;
            List<String> slideFileList = null;
            List<String> slideSnapList = new List<string>();
            string pptID = null;
            string slideNamePrefix;
            string slideVersionId;
            CXResponse<CXUploadedInfo> rs;
            List<string> mySlideNameList = new List<string>();

            try
            {
                if (pt.Saved != MsoTriState.msoTrue || string.IsNullOrEmpty(pt.Path))
                {
                    System.Windows.MessageBox.Show("请保存文稿后再上传。", "上传提示", System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }

                // Keys are added only when missing, so running this again keeps existing ids. The
                // branch value here is PPTBranchValuePrefix plus random characters and is not
                // derived from the ppt id.
                if (!IsExistedKey(pt.Tags, ConstUtil.PPTKey))
                {
                    pt.Tags.Add(ConstUtil.PPTKey, ConstUtil.PPTValuePrefix + CommonUtil.GetRand(11));
                }
                if (!IsExistedKey(pt.Tags, ConstUtil.PPTBranchKey))
                {
                    pt.Tags.Add(ConstUtil.PPTBranchKey, ConstUtil.PPTBranchValuePrefix + CommonUtil.GetRand(11));
                }

                foreach (Slide sd in pt.Slides)
                {
                    // Slide names become the JPG file names in ExportSlideSnapImage, so unique
                    // random names keep snapshot files from overwriting each other.
                    // mySlideNameList prevents duplicates within this run.
                    slideVersionId = GetRandSlideName(mySlideNameList);
                    if (slideVersionId != null)
                    {
                        sd.Name = slideVersionId;
                    }
                    else
                    {
                        return false;
                    }
                }

                pt.Save();

                using (FileStream fileStream = new FileStream(pptFilePath, FileMode.Open, FileAccess.Read))  //流水线
                {
                    List<long> PkgList = new List<long>();//分块信息
                    long lAllFileLen = fileStream.Length;//文件总长度
                    // The outer for(;;) runs exactly once because of the break after the slice
                    // loop.
                    for (; ; )
                    {
                        // Splits the file length into full slices plus a remainder. With a slice
                        // length of 1000, a 2500-byte file gives chunk sizes 1000, 1000, 500; a
                        // 2000-byte file gives two chunks and no remainder entry.
                        long SliceNums = lAllFileLen / ConstUtil.Per_Slice_Len;//PPT分片后的数量
                        for (long i = 0; i < SliceNums; i++)//普通分片
                        {
                            PkgList.Add(ConstUtil.Per_Slice_Len);
                        }
                        long SliceTrail = lAllFileLen % ConstUtil.Per_Slice_Len;
                        if (SliceTrail != 0)
                        {
                            PkgList.Add(SliceTrail);
                        }
                        for (int iPkgIdx = 0; iPkgIdx < PkgList.Count; iPkgIdx++)//PPT端各个分片
                        {
                            long theChunkSize = PkgList[iPkgIdx];
                            byte[] bytes = new byte[theChunkSize];
                            // Reads sequentially, so each chunk starts where the previous read
                            // stopped. The chunk's index, total count, MD5 from MD5Encrypt32 and
                            // size are sent with the bytes.
                            fileStream.Read(bytes, 0, (int)theChunkSize);

                            // 最后一片收齐后返回合成文件的 ID
                            pptID = (await NetworkUtil.uploadePPTSlice(iPkgIdx, PkgList.Count, bytes, EncrypUtil.MD5Encrypt32(bytes), theChunkSize))?.result?.id;
                        }
                        break;
                    }
                }

                if (result)
                {
                    slideFileList = ExportSlideSnapImage(pt);
                }

                if (result && slideFileList != null && slideFileList.Count > 0)
                {
                    foreach (String localFilePath in slideFileList)
                    {
                        String[] temp = localFilePath.Split(new char[] { '\\' });
                        slideNamePrefix = temp[temp.Length - 1];

                        rs = await NetworkUtil.uploadFile(localFilePath, slideNamePrefix);
                        if (result && rs != null && rs.result != null)
                        {
                            slideSnapList.Add(rs.result.id);
                        }
                        else
                        {

                            return false;
                        }
                    }
                }
                else
                {
                    result = false;
                }


                // A null pptID here marks the whole upload as failed. An empty file produces no
                // slices and therefore no id.
                if (result && pptID != null)
                {
                    // Registers the assembled file together with the snapshot ids. The response is
                    // only checked for null, and no tags are written afterwards.
                    cxPPT = await NetworkUtil.addPPTAsync(pptID, slideSnapList);
                    if (cxPPT == null || cxPPT.result == null)
                    {
                        return false;
                    }
                }
                else
                {
                    result = false;
                }

            }
            catch (Exception e)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Exports each slide of pt (by default the active presentation) as a JPG into savePath (by
        /// default CommonUtil.TempPath), naming files after slide names, and returns the written
        /// paths. Any exception stops the loop and returns the paths written so far, which may be
        /// an empty list.
        /// </summary>
        public static List<String> ExportSlideSnapImage(Presentation pt = null, String savePath = null,
            string actualSize = "")
        {
            String pptFileName;
            List<String> slideFileList = new List<string>();
            try
            {
                if (pt == null)
                {
                    pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;
                }

                if (savePath == null)
                {
                    savePath = CommonUtil.TempPath;
                }

                foreach (Slide slide in pt.Slides)
                {
                    int width, height;

                    // savePath is concatenated directly, so it must end with a path separator.
                    // Slides with the same name would write to the same file.
                    pptFileName = slide.Name + ".jpg";
                    // The aspect ratio comes from the active presentation's page setup, not from
                    // pt. actualSize can override it with two comma-separated integers such as
                    // "1600,900".
                    if (string.IsNullOrEmpty(actualSize))
                    {
                        width = (int)CaldaVel.Entity.PPTApp.App.ActivePresentation.PageSetup.SlideWidth;
                        height = (int)CaldaVel.Entity.PPTApp.App.ActivePresentation.PageSetup.SlideHeight;
                    }
                    else
                    {
                        width = int.Parse(actualSize.Split(',')[0]);
                        height = int.Parse(actualSize.Split(',')[1]);
                    }

                    // Output width is fixed at ConstUtil.SlideWidth, and height keeps the ratio
                    // using integer arithmetic. For a 960×540 page and a width of 1280, height is
                    // 1280*540/960 = 720.
                    slide.Export(savePath + pptFileName, "jpg", ConstUtil.SlideWidth,
                        ConstUtil.SlideWidth * height / width);
                    slideFileList.Add(savePath + pptFileName);
                }
            }
            catch (Exception e)
            {
            }

            return slideFileList;
        }

        //<summary>
        //生成随机字符
        //</summary>
        public static String GetRandSlideName(Slides slides)
        {
            bool repeat = false;
            String rand = null;

            try
            {
                do
                {
                    rand = ConstUtil.PPTSlideVersionPrefix + CommonUtil.GetRand(11);
                    foreach (Slide s in slides)
                    {
                        if (s.Name.Equals(rand))
                        {
                            repeat = true;
                        }
                    }
                } while (repeat);
            }
            catch (Exception e)
            {
            }

            return rand;
        }

        //<summary>
        //生成随机字符
        //</summary>
        public static String GetRandSlideName()
        {
            bool repeat = false;
            String rand = null;

            try
            {
                Slides slides = CaldaVel.Entity.PPTApp.App.ActivePresentation.Slides;
                do
                {
                    rand = CommonUtil.GetRand(5);
                    String slideVersionId;
                    String[] temp;
                    foreach (Slide s in slides)
                    {
                        slideVersionId = s.Tags[ConstUtil.SlideVersionIdKey];
                        if (slideVersionId != null && !string.IsNullOrEmpty(slideVersionId))
                        {
                            temp = slideVersionId.Split('V');
                            slideVersionId = temp[1];
                            if (slideVersionId.Equals(rand))
                            {
                                repeat = true;
                            }
                        }

                    }
                } while (repeat);
            }
            catch (Exception e)
            {
            }

            return rand;
        }

        /// <summary>
        /// Draws candidates until one is not in slideNameList, then records it in the list so later
        /// calls with the same list avoid it. AddPPTBySlice treats a null return as failure.
        /// </summary>
        public static String GetRandSlideName(List<string> slideNameList)
        {
            bool repeat = false;
            String rand = null;

            try
            {
                do
                {
                    rand = ConstUtil.PPTSlideVersionPrefix + CommonUtil.GetRand(11);


                    if (slideNameList.Contains(rand))
                    {
                        repeat = true;
                    }
                    else
                    {
                        slideNameList.Add(rand);
                        repeat = false;
                    }
                } while (repeat);
            }
            catch (Exception e)
            {
            }

            return rand;
        }

        /// <summary>
        /// A presentation counts only when both the document and branch tags exist and the server's
        /// branch detail reports the same pptId as the local document tag. A failed request gives
        /// false.
        /// </summary>
        public static async Task<bool> IsCXPPT(Presentation pt)
        {
            bool result = false;

            result = IsExistedKey(pt.Tags, ConstUtil.PPTKey);
            if (result)
            {
                result = IsExistedKey(pt.Tags, ConstUtil.PPTBranchKey);
            }

            if (result)
            {
                CXResponse<CXPPTBranchDetail> response =
                    await NetworkUtil.getBranchDetail(pt.Tags[ConstUtil.PPTBranchKey]);
                result = response != null && response.result != null && pt.Tags[ConstUtil.PPTKey].Equals(response.result.pptId);
            }
            return result;
        }

        /// <summary>
        /// Checks the layout of a slide name: at least 16 characters, the first character equal to
        /// PPTValuePrefix, and the character at index 12 equal to PPTSlideNamePrefix. Both
        /// constants are compared with one-character substrings, so they can only match as
        /// single-character strings.
        /// </summary>
        public static bool IsCXSlide(String slideName)
        {
            bool result = false;
            String[] temp;

            if (slideName != null && slideName.Length >= 16
                                  && slideName.Substring(0, 1).Equals(ConstUtil.PPTValuePrefix)
                                  && slideName.Substring(12, 1).Equals(ConstUtil.PPTSlideNamePrefix))
            {
                temp = slideName.Split('V');
                result = true;
            }

            return result;
        }

        //<summary>
        //判断是否同时选中了多个slide
        //</summary>
        public static bool IsMulSlideSelected()
        {
            // True when the active window's selection contains more than one slide.
            bool result = false;
            if (CaldaVel.Entity.PPTApp.App.ActiveWindow.Selection.SlideRange.Count > 1)
            {
                result = true;
            }

            return result;
        }

        //<summary>
        //得到 pptId
        //</summary>
        public static String GetPPTId(Presentation pt)
        {
            return pt.Tags[ConstUtil.PPTKey];
        }

        //<summary>
        //得到 branchId
        //</summary>
        public static String GetPPTBranchId(Presentation pt)
        {
            return pt.Tags[ConstUtil.PPTBranchKey];
        }

        /// <summary>
        /// Detaches the presentation from its cloud identity. It deletes the document and branch
        /// tags and renames slides to their 1-based positions ("1", "2", ...). Slide-level tags
        /// such as version ids and MD5s are left in place.
        /// </summary>
        public static bool ClearPreSign(Presentation pt)
        {
            pt.Tags.Delete(ConstUtil.PPTKey);
            pt.Tags.Delete(ConstUtil.PPTBranchKey);

            for (int i = 1; i <= pt.Slides.Count; i++)
            {
                pt.Slides[i].Name = i.ToString();
            }
            return true;
        }

        /// <summary>
        /// Cloud check that makes no network call. It needs both tags and the ribbon's _isValidDoc
        /// flag; needCheckToken is fixed to true, so the flag check applies every time.
        /// </summary>
        public static bool IsCXPresention(Presentation pt = null)
        {
            bool needCheckToken = true;
            if (pt == null)
            {
                pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;
            }

            if (!IsExistedKey(pt.Tags, ConstUtil.PPTKey))
            {
                return false;
            }
            if (!IsExistedKey(pt.Tags, ConstUtil.PPTBranchKey))
            {
                return false;
            }
            if(needCheckToken && !CXRibbon._isValidDoc)
            {
                return false;
            }

            return true;
        }

        //<summary>
        //验证当前是否有slide
        //</summary>
        public static bool SelSlide()
        {
            // Probes ActiveWindow.View.Slide. Any exception from that probe is the signal to
            // return false.
            try
            {
                object slide = CaldaVel.Entity.PPTApp.App.ActiveWindow.View.Slide;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        //<summary>
        //上传PPT
        //</summary>
        public static async Task<String> UploadSlide(List<Slide> list)
        {
            String result = "1";
            Presentation activePres = CaldaVel.Entity.PPTApp.App.ActivePresentation;
            CXResponse<CXSlideVersion> addResponse = null;

            try
            {
                foreach (Slide slide in list)
                {
                    String slideName = slide.Tags[ConstUtil.SlideVersionIdKey];
                    // If the tag is empty, IsCXSlide also fails, because it needs at least 16
                    // characters. In effect, any non-empty version tag takes this path.
                    if (!string.IsNullOrEmpty(slideName) || IsCXSlide(slideName))
                    {
                        GetSlideIdByVerId(slide);
                        var response = await NetworkUtil.getSlideDetail(slideName);
                        if (response == null || response.result == null)
                        {
                            if (result.Equals("1"))
                            {
                                result = "0#" + slide.SlideNumber.ToString() + "、";
                            }
                            else
                            {
                                result = result + "#" + slide.SlideNumber.ToString() + "、";
                            }
                        }
                        else
                        {
                            // Version-tagged slides whose server pptId differs from this
                            // document's tag are skipped and are not counted as failures.
                            if (response.result.pptId.Equals(GetPPTId(activePres)))
                            {
                                await UploadFileImage(activePres, slide);

                                addResponse = null;
                                // UploadFileImage fills the shared slideFileId and snapImageID. A
                                // null in either field means that upload failed: no version is
                                // created, and the slide is counted as failed.
                                if (slideFileId != null && snapImageID != null)
                                {
                                    addResponse = await NetworkUtil.addSlideVersionAsync(slideName, slideFileId, snapImageID);
                                }


                                if (addResponse != null && addResponse.result != null)
                                {
                                    // The new version id replaces the old one, so later MD5 checks
                                    // and GetSlideIdByVerId work from the uploaded version.
                                    // PPTCurSlideTime records the local time of this upload.
                                    slide.Tags.Add(ConstUtil.SlideVersionIdKey, addResponse.result.id);
                                    SlideAddMD5Tag(slide);
                                    slide.Tags.Add(ConstUtil.PPTCurSlideTime, DateTime.Now.ToString(ConstUtil.DateTimeLongFormat));
                                    slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, addResponse.result.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                                }
                                else
                                {
                                    if (result.Equals("1"))
                                    {
                                        result = "0#" + slide.SlideNumber.ToString() + "、";
                                    }
                                    else
                                    {
                                        result = result + "#" + slide.SlideNumber.ToString() + "、";
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // Saves the presentation before the slide is exported as its own PPTX.
                        activePres.Save();

                        string pptBranchKey = activePres.Tags[ConstUtil.PPTBranchKey];
                        await UploadFileImage(activePres, slide);


                        CXResponse<CXPPTSlideItem> rs = null;
                        if (slideFileId != null && snapImageID != null)
                        {
                            // New slides are inserted at branch position 1. ProcessSlide and
                            // CheckDiff reorder the branch afterwards with
                            // changeBranchSlidesOrderAsync.
                            rs = await NetworkUtil.addBranchSlideAsync(pptBranchKey, slideFileId, snapImageID, 1);
                        }

                        if (rs != null && rs.result != null)
                        {
                            slide.Tags.Add(ConstUtil.SlideVersionIdKey, rs.result.version.id);
                            SlideAddMD5Tag(slide);
                            slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, rs.result.branchSlide.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                        }
                        else
                        {
                            if (result.Equals("1"))
                            {
                                result = "0#" + slide.SlideNumber.ToString() + "、";
                            }
                            else
                            {
                                result = result + "#" + slide.SlideNumber.ToString() + "、";
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            // An exception ends the loop and returns whatever string was built so far. A "1"
            // therefore does not show that every slide was reached.
            return result;
        }

        //<summary>
        //上传图片及文档
        //</summary>
        private static bool UploadFileImageForVer(Presentation activePres, Slide slide)
        {
            bool result = false;

            try
            {
                Task.WaitAll(new List<Task>()
                        {
                            Task.Run(async () =>
                            {
                                await UploadSlide(slide);
                            }),

                            Task.Run(async () =>
                            {
                                await UploadImage(slide);
                            })
                        }.ToArray());

                result = true;
            }
            catch (Exception e)
            {
            }
            return result;
        }

        //<summary>
        //上传图片及文档
        //</summary>
        private static async Task<bool> UploadFileImage(Presentation activePres, Slide slide)
        {
            bool result = true;
            String tempPath = CommonUtil.TempPath;

            try
            {
                await Task.WhenAll(new Task<bool>[] { UploadSlide(slide), UploadImage(slide) });

            }
            catch (Exception e)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Exports the single slide as a PPTX with a GUID file name in the temp folder. It then
        /// passes the file to CommonUtil.RemoveElementFromSlide, uploads it under the slide's name,
        /// and publishes the id through slideFileId. It always returns true; a failed upload shows
        /// only as a null slideFileId.
        /// </summary>
        private static async Task<bool> UploadSlide(Slide slide)
        {
            slideFileId = null;
            String tempPath = CommonUtil.TempPath;
            string imageName = Guid.NewGuid().ToString("N") + ".pptx";
            slide.Export(tempPath + imageName, "pptx", 0, 0);
            imageName = tempPath + imageName;
            await CommonUtil.RemoveElementFromSlide(imageName);//删除后台高亮
            // The upload name is the slide name plus .pptx, while the local file keeps its GUID
            // name.
            CXResponse<CXUploadedInfo> rs = await NetworkUtil.uploadTokenFile(imageName, slide.Name + ".pptx");
            if (rs != null && rs.result != null)
            {
                slideFileId = rs.result.id;
            }

            return true;
        }

        /// <summary>
        /// Exports the slide as a JPG at ConstUtil.SlideWidth, with height scaled by the active
        /// presentation's page ratio, uploads it and stores the id in snapImageID. The field is
        /// cleared first, so a failed upload leaves it null.
        /// </summary>
        private static async Task<bool> UploadImage(Slide slide)
        {
            snapImageID = null;
            int imageHeight;
            String tempPath = CommonUtil.TempPath;
            string imageName = Guid.NewGuid().ToString("N") + ".jpg";
            imageHeight = (int)(ConstUtil.SlideWidth *
                                CaldaVel.Entity.PPTApp.App.ActivePresentation.PageSetup.SlideHeight /
                                CaldaVel.Entity.PPTApp.App.ActivePresentation.PageSetup.SlideWidth);
            slide.Export(string.Format(@"{0}{1}", tempPath, imageName), "jpg", ConstUtil.SlideWidth, imageHeight);

            CXResponse<CXUploadedInfo> rs = await NetworkUtil.uploadTokenFile(tempPath + imageName, slide.Name + ".jpg");
            if (rs != null && rs.result != null)
            {
                snapImageID = rs.result.id;
            }

            return true;
        }

        //<summary>
        //添加填充页备注
        //</summary>
        public static async void FillSlideNote(Slide slide)
        {
            try
            {
                string versionId = GetSlideIdByVerId(slide);
                if (!string.IsNullOrEmpty(versionId))
                {
                    CXResponse<CXPPTSlideItem> rsSlide = await NetworkUtil.getSlideDetail(versionId);
                    if (rsSlide != null && rsSlide.result != null)
                    {
                        string notes = rsSlide.result.notes;
                        slide.NotesPage.Shapes.Placeholders[2].TextFrame.TextRange.Text = notes;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Uploads each slide and keeps the DocDic cache in step. Slides without a slide id are
        /// added to the branch at the position SlidePos computes; slides with one get a new
        /// version. Notes are sent with ModifySlideNotesAsync without awaiting. The first failure
        /// returns false, and slides uploaded before it keep their new tags. verFlag is not read.
        /// </summary>
        public static async Task<bool> UploadNewLocalSlides(List<Slide> list, bool verFlag = false)
        {
            CXPPTSlideItem item;
            bool result = false;
            Presentation activePres = CaldaVel.Entity.PPTApp.App.ActivePresentation;
            CXResponse<CXSlideVersion> verResponse = null;
            int pos;
            CXDoc cxDoc = new CXDoc();

            try
            {
                // Saves once before the loop.
                activePres.Save();
                foreach (Slide slide in list)
                {
                    string pptBranchKey = activePres.Tags[ConstUtil.PPTBranchKey];
                    string pptid = activePres.Tags[ConstUtil.PPTKey];

                    await UploadFileImage(activePres, slide);
                    if (slideFileId != null && snapImageID != null)
                    {
                        string verId = GetSlideIdByVerId(slide);
                        string notes = slide.NotesPage.Shapes.Placeholders[2].TextFrame.TextRange.Text;
                        if (string.IsNullOrEmpty(verId))
                        {
                            // The position comes from the nearest already-uploaded neighbour, so
                            // the new slide lands next to it in the branch order.
                            pos = await SlidePos(pptBranchKey, slide);

                            var addResponse = await NetworkUtil.addBranchSlideAsync(pptBranchKey, slideFileId, snapImageID, pos);
                            if (addResponse != null && addResponse.result != null)
                            {
                                item = addResponse.result;
                                NetworkUtil.ModifySlideNotesAsync(item.id, notes);
                                // Needs a CommonUtil.DocDic entry for this pptid. Without one, the
                                // KeyNotFoundException is caught below and the method returns
                                // false after the slide has already been added on the server.
                                CXPPTSlideItem sld = CommonUtil.DocDic[pptid].SlideList.Where(p => p.slideId.Equals(item.id)).FirstOrDefault();
                                if (sld == null)
                                {
                                    // Builds a cache entry with one version record, shaped like
                                    // the records FillSlideVersionList creates, so the new slide
                                    // appears without a reload. The thumbnail path is set only
                                    // when the download succeeded.
                                    sld = new CXPPTSlideItem { slideId = item.id, status = item.status, versionId = item.version.id };
                                    sld.versionList = new List<CXDoc>();
                                    cxDoc = new CXDoc();
                                    string filePath = string.Format(@"{0}\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                                    bool suc = await NetworkTool.DownloadFileAsync(item.version.smallSnapImage, filePath);
                                    if (suc)
                                    {
                                        cxDoc.imagePath = filePath;
                                    }

                                    cxDoc.versionId = item.id;
                                    cxDoc.docPath = item.version.path;
                                    cxDoc.deletedAt = item.version.deletedAt;
                                    cxDoc.isDelVersion = true;
                                    if (item.version.creatorId != null)
                                    {
                                        if (CXRibbon._teamworkerAvatarDic.ContainsKey(item.version.creatorId))
                                        {
                                            cxDoc.avatar = CXRibbon._teamworkerAvatarDic[item.version.creatorId];
                                        }
                                        CXUser tw = CommonUtil.DocDic[pptid].userList.Where(p => p.userId.Equals(item.version.creatorId)).FirstOrDefault();
                                        if (tw != null)
                                        {
                                            cxDoc.wholeCreator = tw.name;
                                            // Names longer than 15 characters are shortened with
                                            // GetSubStr for display, while wholeCreator keeps the
                                            // full name.
                                            if (tw.name.Length <= 15)
                                            {
                                                cxDoc.creator = cxDoc.wholeCreator;
                                            }
                                            else
                                            {
                                                cxDoc.creator = CommonUtil.GetSubStr(cxDoc.wholeCreator, 15);
                                            }
                                        }
                                    }
                                    cxDoc.updateAtString = item.version.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeMidFormat);
                                    cxDoc.isCurrentVersion = true;
                                    cxDoc.isCurVersion = false;
                                    cxDoc.curVerImgPath = CommonUtil.GetAppPath() + "\\Resources\\currentVersion.png";
                                    sld.versionList.Add(cxDoc);

                                    CommonUtil.DocDic[pptid].SlideList.Add(sld);
                                }
                                slide.Tags.Add(ConstUtil.SlideVersionIdKey, addResponse.result.version.id);
                                SlideAddMD5Tag(slide);
                                slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, addResponse.result.branchSlide.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            NetworkUtil.ModifySlideNotesAsync(verId, notes);
                            // Creates a new version under the existing slide id from the uploaded
                            // file and snapshot.
                            verResponse = await NetworkUtil.addSlideVersionAsync(verId, slideFileId, snapImageID);
                            if (verResponse != null && verResponse.result != null)
                            {
                                // Stores the new version in CommonUtil.uploadSlide. The creator's
                                // avatar and name are attached when the creator is in the cached
                                // member list.
                                CommonUtil.uploadSlide = verResponse.result;
                                CXUser tw = CommonUtil.DocDic[pptid].userList.Where(p => p.userId.Equals(verResponse.result.creatorId)).FirstOrDefault();
                                if (tw != null)
                                {
                                    CommonUtil.uploadSlide.creator = new creator { avatar = tw.avatar, name = tw.name };
                                }
                                slide.Tags.Add(ConstUtil.SlideVersionIdKey, verResponse.result.id);
                                SlideAddMD5Tag(slide);
                                slide.Tags.Add(ConstUtil.PPTCurSlideTime, DateTime.Now.ToString(ConstUtil.DateTimeLongFormat));
                                slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, verResponse.result.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                result = true;
            }
            catch (Exception e)
            {
            }
            return result;
        }

        /// <summary>
        /// Finds the 1-based branch position for a new slide from its nearest uploaded neighbour in
        /// the local deck. It looks left first; the first slide, or a slide with no uploaded slide
        /// to its left, looks right instead. A left neighbour at index i of sortedSlideIds gives i
        /// + 2 (just after it), and a right neighbour gives i + 1 (its place). With sortedSlideIds
        /// a,b,c and left neighbour b, pos is 3. With no neighbour, no match or a failed request,
        /// the result is 1.
        /// </summary>
        private static async Task<int> SlidePos(string pptBranchKey, Slide slide)
        {
            CXResponse<CXPPTBranchDetail> rs = null;
            int pos = 1;
            string slideId = null;
            Presentation pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;
            bool isLeft = true;
            rs = await NetworkUtil.getBranchDetail(pptBranchKey);
            if (rs != null && rs.result != null)
            {
                int slideIndex = slide.SlideIndex;
                // sortedSlideIds is compared with slide ids from GetSlideIdByVerId, so it is read
                // as a comma-separated list of slide ids, not version ids.
                String[] vers = rs.result.sortedSlideIds.Split(',');
                if (slideIndex == 1)
                {
                    if (pt.Slides.Count > 1)
                    {
                        for (int i = slideIndex + 1; i <= pt.Slides.Count; i++)
                        {
                            if (IsExistedKey(pt.Slides[i].Tags, ConstUtil.SlideVersionIdKey))
                            {
                                slideId = GetSlideIdByVerId(pt.Slides[i]);
                                isLeft = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = slideIndex - 1; i >= 1; i--)
                    {
                        if (IsExistedKey(pt.Slides[i].Tags, ConstUtil.SlideVersionIdKey))
                        {
                            slideId = GetSlideIdByVerId(pt.Slides[i]);
                            break;
                        }
                    }

                    if (slideId == null)
                    {
                        for (int i = slideIndex + 1; i <= pt.Slides.Count; i++)
                        {
                            if (IsExistedKey(pt.Slides[i].Tags, ConstUtil.SlideVersionIdKey))
                            {
                                slideId = GetSlideIdByVerId(pt.Slides[i]);
                                isLeft = false;
                                break;
                            }
                        }
                    }
                }

                if (slideId != null)
                {
                    for (int i = 0; i < vers.Length; i++)
                    {
                        if (vers[i].Equals(slideId))
                        {
                            if (isLeft)
                            {
                                pos = i + 2;
                                break;
                            }
                            else
                            {
                                pos = i + 1;
                                break;
                            }
                        }
                    }
                }
            }

            return pos;
        }

        /// <summary>
        /// Looks up userId among the document's members and parses that member's role string into
        /// EUserRole. An unknown member or a failed request gives EUserRole.none. An empty pptid
        /// falls back to the active presentation's document tag. A role string that is not an
        /// EUserRole name makes Enum.Parse throw to the caller.
        /// </summary>
        public static async Task<EUserRole> GetUserRole(string userId, string pptid = "")
        {
            if (string.IsNullOrEmpty(pptid))
            {
                pptid = CaldaVel.Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            }
            var response = await NetworkUtil.getPPTMember(pptid);
            if (response != null && response.result != null)
            {
                var tUser = response.result.Where(p => p.userId == userId).FirstOrDefault();
                if (tUser != null)
                {
                    return (EUserRole)Enum.Parse(typeof(EUserRole), tUser.role);
                }
                else
                {
                    return EUserRole.none;
                }
            }
            else
            {
                return EUserRole.none;
            }
        }

        //<summary>
        //本地文件与云端对比
        //</summary>
        public static async Task<ObservableCollection<SlideConflict>> GetSlideConflictList()
        {
            String slideId;
            ObservableCollection<SlideConflict> list = new ObservableCollection<SlideConflict>();
            Presentation pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;
            List<string> curVerList = new List<string>();
            List<CXPPTVersionItem> pptCurVerList = new List<CXPPTVersionItem>();
            string cloudImage = "";


            try
            {
                // When the branch lookup returns nothing, the cloud side is empty, but local
                // slides are still compared and every match lookup gives null.
                var rs = await NetworkUtil.getBranchDetail(pt.Tags[ConstUtil.PPTBranchKey]);
                if (rs != null && rs.result != null)
                {
                    foreach (var iSlide in rs.result.versions)
                    {
                        pptCurVerList.Add(iSlide);
                        curVerList.Add(iSlide.id);
                        bool isExisted = false;
                        foreach (Slide sd in pt.Slides)
                        {
                            slideId = GetSlideIdByVerId(sd);
                            if (slideId != null && slideId.Equals(iSlide.slideId))
                            {
                                isExisted = true;
                                break;
                            }
                        }

                        if (isExisted == false)
                        {


                            cloudImage = CommonUtil.TempPath + Guid.NewGuid().ToString("N") + ".jpg";
                            if (await NetworkTool.DownloadFileAsync(iSlide.snapImage, cloudImage))
                            {
                                list.Add(new SlideConflict { slideId = iSlide.slideId, isLocalSel = true, isNewLocal = true, cloudImage = cloudImage, cloudVerId = iSlide.id, cloudFile = iSlide.path });
                            }
                        }
                    }
                }

                // A new subfolder keeps this scan's JPGs apart from other temp files. Their paths
                // are handed to the caller through localImage.
                string tempFolder = CommonUtil.TempPath + Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(tempFolder);
                tempFolder = tempFolder + "\\";
                foreach (Slide slide in pt.Slides)
                {
                    string imagePath = tempFolder + Guid.NewGuid().ToString("N") + ".jpg";

                    int imageHeight = (int)(ConstUtil.SlideWidth *
                                            CaldaVel.Entity.PPTApp.App.ActivePresentation.PageSetup.SlideHeight /
                                            CaldaVel.Entity.PPTApp.App.ActivePresentation.PageSetup.SlideWidth);
                    slide.Export(imagePath, "jpg", ConstUtil.SlideWidth, imageHeight);

                    // The MD5 tag, not the version tag, decides whether the slide is treated as
                    // previously uploaded.
                    if (IsExistedKey(slide.Tags, ConstUtil.PPTSlideMD5))
                    {
                        String slideVer = slide.Tags[ConstUtil.SlideVersionIdKey];

                        String oriMd5 = slide.Tags[ConstUtil.PPTSlideMD5];
                        String curMd5 = EncrypUtil.GetMD5HashFromFile(imagePath);
                        slideId = GetSlideIdByVerId(slide);
                        // Matching by slide id finds the cloud version of the same slide even when
                        // its version id differs from the local tag.
                        CXPPTVersionItem verItem = pptCurVerList.Where(p => p.slideId.Equals(slideId)).FirstOrDefault();

                        if (verItem != null)
                        {
                            cloudImage = CommonUtil.TempPath + Guid.NewGuid().ToString("N") + ".jpg";
                            await NetworkTool.DownloadFileAsync(verItem.snapImage, cloudImage);
                        }

                        // Unchanged content conflicts only when the local version id is absent
                        // from the branch's current version ids. That covers a slide updated or
                        // removed in the cloud.
                        if (oriMd5.Equals(curMd5))
                        {
                            if (!curVerList.Contains(slideVer))
                            {

                                if (verItem == null)
                                {
                                    // isDelCloud marks a local slide whose slide id has no current
                                    // cloud version.
                                    list.Add(new SlideConflict { slideId = slide.Tags[ConstUtil.SlideVersionIdKey], slideIndex = slide.SlideIndex, isLocalSel = true, localSlideId = slide.SlideID, localImage = imagePath, isDelCloud = true });
                                }
                                else
                                {
                                    list.Add(new SlideConflict { slideId = slide.Tags[ConstUtil.SlideVersionIdKey], slideIndex = slide.SlideIndex, isLocalSel = true, localImage = imagePath, cloudImage = cloudImage, cloudVerId = verItem.id, localSlideId = slide.SlideID, cloudFile = verItem.path });
                                }
                            }
                        }
                        else
                        {
                            if (verItem == null)
                            {
                                list.Add(new SlideConflict { slideId = slide.Tags[ConstUtil.SlideVersionIdKey], slideIndex = slide.SlideIndex, localSlideId = slide.SlideID, isLocalSel = true, localImage = imagePath, isDelCloud = true });
                            }
                            else
                            {
                                list.Add(new SlideConflict { slideId = slide.Tags[ConstUtil.SlideVersionIdKey], slideIndex = slide.SlideIndex, localSlideId = slide.SlideID, isLocalSel = true, localImage = imagePath, cloudImage = cloudImage, cloudVerId = verItem.id, cloudFile = verItem.path });
                            }

                        }
                    }
                    else
                    {
                        // New slides are keyed by their PowerPoint SlideID as a string, because
                        // they have no cloud id yet.
                        list.Add(new SlideConflict { slideId = slide.SlideID.ToString(), slideIndex = slide.SlideIndex, localSlideId = slide.SlideID, isLocalSel = true, localImage = imagePath, isNewCLoud = true });
                    }
                }

            }
            catch (Exception e)
            {
            }

            return list;
        }

        //<summary>
        //根据版本ID得到ID
        //</summary>
        public static String GetSlideIdByVerId(Slide slide)
        {
            string slideId;
            String id = "";
            String unUpgradeKey = CaldaVel.Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTUnUpgraded];
            slideId = slide.Tags[ConstUtil.SlideVersionIdKey];
            if (slideId != null && !string.IsNullOrEmpty(slideId))
            {
                if (slideId.Length >= 20)
                {
                    id = slideId.Substring(0, slideId.Length - 6);
                }
                else if (slideId.Length == 14 && !string.IsNullOrEmpty(unUpgradeKey))
                {
                    id = slideId;
                }
            }

            return id;
        }
        /// <summary>
        /// String version of the same rule, without the 14-character case: 20 or more characters
        /// lose the last 6, and anything else gives an empty string.
        /// </summary>
        public static String GetSlideIdByVerId(string versionId)
        {

            String id = "";
            if (!string.IsNullOrEmpty(versionId))
            {
                if (versionId.Length >= 20)
                {
                    id = versionId.Substring(0, versionId.Length - 6);
                }
            }

            return id;
        }

        /// <summary>
        /// Stores the MD5 of a freshly exported JPG of the slide. Later change checks recompute it
        /// through GetSlideMD5 and compare. Always returns true.
        /// </summary>
        public static bool SlideAddMD5Tag(Slide slide)
        {
            bool result = true;
            slide.Tags.Add(ConstUtil.PPTSlideMD5, GetSlideMD5(slide));
            return result;
        }

        /// <summary>
        /// Exports the slide to a fixed local path numbered by cnt, at the size of the given image.
        /// image must be non-null, since its Width and Height are read.
        /// </summary>
        public static string GetSlideSnap(Slide slide, System.Drawing.Image image = null, int cnt = 1)
        {
            string path = "D:\\ttt\\local" + cnt.ToString() + ".jpg";
            int width = image.Width;
            int height = image.Height;
            slide.Export(path, "jpg", width, height);

            return path;
        }

        /// <summary>
        /// Exports the slide to a new GUID-named JPG at the standard snapshot size and hashes that
        /// file with EncrypUtil.GetFileMD5. Each call writes a new temp file. Stored and fresh
        /// hashes compare equal only when both came from this same export size and page ratio.
        /// </summary>
        public static string GetSlideMD5(Slide slide)
        {
            var path = CommonUtil.TempPath + Guid.NewGuid().ToString("N") + ".jpg";
            int imageHeight = (int)(ConstUtil.SlideWidth *
                                CaldaVel.Entity.PPTApp.App.ActivePresentation.PageSetup.SlideHeight /
                                CaldaVel.Entity.PPTApp.App.ActivePresentation.PageSetup.SlideWidth);
            slide.Export(path, "jpg", ConstUtil.SlideWidth, imageHeight);

            return EncrypUtil.GetFileMD5(path);
        }
        //<summary>
        //上传新增加的slide
        //</summary>
        public static async Task<bool> UploadNewSlides(List<Slide> dealList = null)
        {
            List<Slide> list = new List<Slide>();

            try
            {
                if (dealList == null)
                {
                    dealList = new List<Slide>();
                    foreach (Slide sd in CaldaVel.Entity.PPTApp.App.ActiveWindow.Selection.SlideRange)
                    {
                        dealList.Add(sd);
                    }
                }


                foreach (Slide slide in dealList)
                {
                    // A slide counts as new when GetSlideIdByVerId returns an empty string for it.
                    if (string.IsNullOrEmpty(GetSlideIdByVerId(slide)))
                        {
                        list.Add(slide);
                    }
                }

                if (list.Count > 0)
                {
                    await UploadSlide(list);
                }
            }
            catch (Exception e)
            {
            }

            return true;
        }

        //<summary>
        //强行设置云端
        //</summary>
        public static async Task<bool> CoverCloudByClient(bool needToPublish = false)
        {
            bool check = await CheckDiff();
            string msg = "文稿已同步。";
            if (check)
            { 
                if (needToPublish)
                {
                    check = await PublishDoc();
                    msg += "已同时更新文稿分享。";
                }
                else
                {
                    var suc = new CXTipMessage(msg, EMessageType.success, 5000);
                    suc.Show(PPTApp.Instance);
                }

                // The deleted-slide record is cleared once the cloud matches the deck.
                CaldaVel.Entity.PPTApp.App.ActivePresentation.Tags.Delete(ConstUtil.DELSlideIds);
                
            }
            else
            {
                var fail = new CXTipMessage("文稿同步失败！", EMessageType.error, 5000);
                fail.Show(PPTApp.Instance);
            }
            return check;
        }

        //<summary>
        //检查当前文稿是否需要上传：-1 未登录，1 有修改需要上传，2 没有修改
        //</summary>
        public static PPTUploadInfo IsNeedUploadSlideAndPPT()
        {
            PPTUploadInfo info = new PPTUploadInfo { Code = 2 };
            if (!NetworkUtil.CheckLogin())
            {
                info.Code = -1;
                return info;
            }

            Presentation pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;
            bool isCloud = IsCXPresention(pt);
            if (!isCloud)
            {
                info.Code = 1;
            }

            foreach (Slide slide in pt.Slides)
            {
                string md5 = slide.Tags[ConstUtil.PPTSlideMD5];
                // For a non-cloud presentation isCloud is false, so short-circuiting marks every
                // slide changed and skips the MD5 export.
                bool unchanged = isCloud && !string.IsNullOrEmpty(GetSlideIdByVerId(slide))
                                 && !string.IsNullOrEmpty(md5) && md5.Equals(GetSlideMD5(slide));
                info.Slides.Add(new SlideUploadInfo { Selected = unchanged ? MsoTriState.msoTrue : MsoTriState.msoFalse });
                if (!unchanged)
                {
                    info.Code = 1;
                }
            }

            return info;
        }

        //<summary>
        //上传一页幻灯片到云端文稿：code 0 成功，-1 网络异常，-2 状态异常，1 失败
        //文稿尚未上传时先将整个文稿上传为云文稿
        //</summary>
        public static async Task<UploadResult<CXSlideVersion>> UploadSlideToDocument(PPTUploadInfo info, int index)
        {
            UploadResult<CXSlideVersion> ret = new UploadResult<CXSlideVersion> { code = 1 };
            Presentation pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;

            try
            {
                // DocBranchID also records that this run created the document, so after a
                // successful AddDocToCloud the later calls skip this block.
                if (string.IsNullOrEmpty(info.DocBranchID) && !IsCXPresention(pt))
                {
                    string msg = await AddDocToCloud(pt, pt.FullName, pt.Name);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        return ret;
                    }
                    CXRibbon._isValidDoc = true;
                    info.DocBranchID = pt.Tags[ConstUtil.PPTBranchKey];
                    foreach (SlideUploadInfo item in info.Slides)
                    {
                        item.Selected = MsoTriState.msoTrue;
                    }
                }

                Slide slide = pt.Slides[index];
                string versionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                // info.Slides is 0-based while index is 1-based.
                if (info.Slides[index - 1].Selected == MsoTriState.msoTrue && !string.IsNullOrEmpty(versionId))
                {
                    //没有修改，沿用云端版本
                    ret.result = new CXSlideVersion { id = versionId };
                    ret.code = 0;
                    ret.success = true;
                    return ret;
                }

                string branchId = pt.Tags[ConstUtil.PPTBranchKey];
                await UploadFileImage(pt, slide);
                if (slideFileId == null || snapImageID == null)
                {
                    ret.code = -1;
                    return ret;
                }

                string slideId = GetSlideIdByVerId(slide);
                if (string.IsNullOrEmpty(slideId))
                {
                    // The slide's index is passed as its branch position, so slides added in deck
                    // order land in that order.
                    CXResponse<CXPPTSlideItem> rs = await NetworkUtil.addBranchSlideAsync(branchId, slideFileId, snapImageID, index);
                    if (rs == null)
                    {
                        ret.code = -1;
                    }
                    else if (rs.result == null)
                    {
                        ret.code = -2;
                    }
                    else
                    {
                        ret.result = rs.result.version;
                        slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, rs.result.branchSlide.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                    }
                }
                else
                {
                    CXResponse<CXSlideVersion> rs = await NetworkUtil.addSlideVersionAsync(slideId, slideFileId, snapImageID);
                    if (rs == null)
                    {
                        ret.code = -1;
                    }
                    else if (rs.result == null)
                    {
                        ret.code = -2;
                    }
                    else
                    {
                        ret.result = rs.result;
                        // Makes the new version the branch's current one. A slide newly added to
                        // the branch does not go through this step.
                        await NetworkUtil.modifyAtomVersion(branchId, rs.result.id);
                        slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, rs.result.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                    }
                }

                // Tags change only on success, and the MD5 is taken from the slide as it is now.
                if (ret.result != null)
                {
                    slide.Tags.Add(ConstUtil.SlideVersionIdKey, ret.result.id);
                    SlideAddMD5Tag(slide);
                    ret.code = 0;
                    ret.success = true;
                }
            }
            catch (Exception e)
            {
                log.Error("UploadSlideToDocument", e);
            }

            return ret;
        }

        //<summary>
        //上传文稿：发布云端文稿，返回文稿ID。code 0 成功，-1 网络异常，-2 状态异常
        //</summary>
        public static async Task<UploadResult<string>> UploadDocument(PPTUploadInfo info)
        {
            UploadResult<string> ret = new UploadResult<string> { code = 1 };
            Presentation pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;

            try
            {
                string branchId = string.IsNullOrEmpty(info.DocBranchID) ? pt.Tags[ConstUtil.PPTBranchKey] : info.DocBranchID;
                CXResponse<CXSuperDoc> rs = await NetworkUtil.publisDocAsync(branchId, "yes");
                if (rs == null)
                {
                    ret.code = -1;
                }
                else if (rs.result == null)
                {
                    ret.code = -2;
                }
                else
                {
                    ret.result = pt.Tags[ConstUtil.PPTKey];
                    ret.code = 0;
                    ret.success = true;
                }
            }
            catch (Exception e)
            {
                log.Error("UploadDocument", e);
            }

            return ret;
        }

        //<summary>
        //上传文稿：文稿未上传或有修改时上传，上传失败时删除新建的文稿分支
        //</summary>
        public static async Task<bool> UploadDocument_Ready()
        {
            PPTUploadInfo info = IsNeedUploadSlideAndPPT();
            if (info.Code == -1)
            {
                return false;
            }
            if (info.Code == 2)
            {
                return true;
            }

            for (int i = 1; i <= info.Slides.Count; i++)
            {
                // Slides are uploaded strictly in order, and the first failure stops the loop.
                UploadResult<CXSlideVersion> slideRes = await UploadSlideToDocument(info, i);
                if (!slideRes.success)
                {
                    if (info.DocBranchID != null)
                    {
                        await NetworkUtil.delDocumentBranchAsync(info.DocBranchID);
                    }
                    return false;
                }
            }

            UploadResult<string> docRes = await UploadDocument(info);
            if (!docRes.success)
            {
                if (info.DocBranchID != null)
                {
                    await NetworkUtil.delDocumentBranchAsync(info.DocBranchID);
                }
                return false;
            }
            return true;
        }

        //<summary>
        //更新文稿：找出需要上传的幻灯片（新增或有修改）。code -1 没有幻灯片，-2 没有修改，0 成功，1 失败
        //</summary>
        public static async Task<UploadResult<List<Slide>>> UpdateDocumentAsync(bool onlySelected)
        {
            UploadResult<List<Slide>> ret = new UploadResult<List<Slide>> { code = 1, result = new List<Slide>() };
            List<Slide> dealList = new List<Slide>();

            try
            {
                if (!NetworkUtil.CheckLogin())
                {
                    return ret;
                }

                if (onlySelected)
                {
                    // SelSlide guards views with no current slide. When it fails, dealList stays
                    // empty and the result is -1.
                    if (SelSlide())
                    {
                        foreach (Slide sd in CaldaVel.Entity.PPTApp.App.ActiveWindow.Selection.SlideRange)
                        {
                            dealList.Add(sd);
                        }
                    }
                }
                else
                {
                    foreach (Slide sd in CaldaVel.Entity.PPTApp.App.ActivePresentation.Slides)
                    {
                        dealList.Add(sd);
                    }
                }

                if (dealList.Count == 0)
                {
                    ret.code = -1;
                    return ret;
                }

                foreach (Slide slide in dealList)
                {
                    string md5 = slide.Tags[ConstUtil.PPTSlideMD5];
                    // Short-circuit evaluation means a fresh MD5 export happens only for slides
                    // that have both a slide id and an MD5 tag.
                    if (string.IsNullOrEmpty(GetSlideIdByVerId(slide)) || string.IsNullOrEmpty(md5) || !md5.Equals(GetSlideMD5(slide)))
                    {
                        ret.result.Add(slide);
                    }
                }

                if (ret.result.Count == 0)
                {
                    ret.code = -2;
                    return ret;
                }

                ret.code = 0;
                ret.success = true;
            }
            catch (Exception e)
            {
                log.Error("UpdateDocumentAsync", e);
            }

            return ret;
        }

        //<summary>
        //上传需要更新的幻灯片，并按本地顺序整理云端分支。code 1 成功
        //</summary>
        public static async Task<UploadResult<string>> ProcessSlide(UploadResult<List<Slide>> res)
        {
            UploadResult<string> ret = new UploadResult<string> { code = 0 };
            Presentation pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;
            string branchId = pt.Tags[ConstUtil.PPTBranchKey];

            ret.result = await UploadSlide(res.result);
            if (!ret.result.Equals("1"))
            {
                return ret;
            }

            var rs = await NetworkUtil.getBranchDetail(branchId);
            if (rs == null || rs.result == null)
            {
                return ret;
            }
            // Processed slides whose new version id is not among the branch's current versions are
            // made current with modifyAtomVersion before the reorder.
            List<string> slideVerList = rs.result.versions.Select(p => p.id).ToList();
            List<int> dealIds = res.result.Select(p => p.SlideID).ToList();
            List<string> orderList = new List<string>();
            foreach (Slide slide in pt.Slides)
            {
                string versionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                if (dealIds.Contains(slide.SlideID) && !slideVerList.Contains(versionId))
                {
                    await NetworkUtil.modifyAtomVersion(branchId, versionId);
                }
                // The order list holds every local slide's version id in deck order, including
                // slides that were not processed.
                orderList.Add(versionId);
            }
            await NetworkUtil.changeBranchSlidesOrderAsync(branchId, orderList);

            ret.code = 1;
            ret.success = true;
            return ret;
        }

        /// <summary>
        /// Refreshes the document's default share to the branch's latest update time. It does
        /// nothing when the branch or document lookup fails or no default share exists. Always
        /// returns true.
        /// </summary>
        public static async Task<bool> PublishDoc()
        {
            var pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;
            string branchId = pt.Tags[ConstUtil.PPTBranchKey];
            string docId = pt.Tags[ConstUtil.PPTKey];
            var response = await NetworkUtil.getBranchDetail(branchId);
            if (response != null && response.result != null)
            {
                var rs = await NetworkUtil.getDocDetail(docId);
                if (rs != null && rs.result != null && rs.result.defaultShareId != null)
                {
                    await NetworkUtil.updateReleaseAsync(rs.result.defaultShareId, response.result.updatedAt);
                }
            }
            return true;
        }

        /// <summary>
        /// Makes the cloud branch match the local deck, slide by slide in order. A version id
        /// already seen in this pass, or one not containing the document id, has its tags cleared
        /// and is uploaded as a new slide. Otherwise a changed MD5 uploads a new version, a slide
        /// id absent from sortedSlideIds is added again, and a version not current in the branch is
        /// made current. Unmatched cloud slides are then deleted and the branch reordered. Any
        /// failure returns false, and server changes already made remain.
        /// </summary>
        private static async Task<bool> CheckDiff()
        {
            Presentation pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;

            string docId = pt.Tags[ConstUtil.PPTKey];
            string branchId = pt.Tags[ConstUtil.PPTBranchKey];
            String slideId = "";
            List<string> slideVerList = new List<string>();
            List<string> removeList = new List<string>();
            List<string> orderList = new List<string>();
            List<string> repeatedList = new List<string>();

            try
            {
                var rs = await NetworkUtil.getBranchDetail(branchId);
                if (rs == null || rs.result == null)
                {
                    return false;
                }

                // sortedSlideIds lists slide ids. removeList starts with every cloud slide id and
                // loses each one that a local slide matches.
                List<string> sortedSlideIds = rs.result.sortedSlideIds.Split(new char[] { ',' }).ToList();

                foreach (var iSlide in rs.result.versions)
                {
                    slideVerList.Add(iSlide.id);
                    removeList.Add(iSlide.slideId);
                }

                for (int i = 1; i <= pt.Slides.Count; i++)
                {
                    Slide slide = pt.Slides[i];
                    var versionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                    slideId = GetSlideIdByVerId(slide);

                    var notes = slide.NotesPage.Shapes.Placeholders[2].TextFrame.TextRange.Text;
                    //这里主要处理复制的情况
                    if (repeatedList.Contains(versionId) || !versionId.Contains(docId))
                    {
                        // Clearing all tags makes UploadSlide treat the slide as new, so it is
                        // added at branch position 1 with a fresh version id.
                        PPTUtil.ClearAllTags(slide.Tags);
                        if (!(await UploadSlide(new List<Slide>() { slide })).Equals("1"))
                        {
                            return false;
                        }
                        NetworkUtil.ModifySlideNotesAsync(slideId, notes);
                        versionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                        // Only ids that contain this document's id are recorded as seen.
                        if (versionId.Contains(docId))
                        {
                            repeatedList.Add(versionId);
                        }
                    }
                    else
                    {
                        repeatedList.Add(versionId);
                        var md5msg = slide.Tags[ConstUtil.PPTSlideMD5];
                        var slideMd5msg = GetSlideMD5(slide);
                        if (!md5msg.Equals(slideMd5msg))//内容有更新，需要处理slideid
                        {
                            if (!(await UploadSlide(new List<Slide>() { slide })).Equals("1"))
                            {
                                return false;
                            }
                            NetworkUtil.ModifySlideNotesAsync(slideId, notes);
                            versionId = slide.Tags[ConstUtil.SlideVersionIdKey];
                        }
                        if (!sortedSlideIds.Contains(slideId))
                        {
                            // Adds the slide to the branch through the two-argument overload with
                            // its version id. The returned version id is recorded so the
                            // current-version check below does not repeat the work.
                            var response = await NetworkUtil.addBranchSlideAsync(branchId, versionId);
                            if (!slideVerList.Contains(response.result.versionId))
                            {
                                slideVerList.Add(response.result.versionId);
                            }
                        }

                        if (!slideVerList.Contains(versionId))
                        {
                            await NetworkUtil.modifyAtomVersion(branchId, versionId);
                        }                       
                        // A matched slide id is removed, so its cloud slide survives the delete
                        // loop below.
                        if (removeList.Contains(slideId))
                        {
                            removeList.Remove(slideId);
                        }
                    }
                    orderList.Add(versionId);

                }
                
                // Each remaining entry is a cloud slide id with no local counterpart.
                foreach (string ver in removeList)
                {
                    await NetworkUtil.delBranchSlideAsync(branchId, ver);
                }

                // Not awaited, so CheckDiff returns true before the reorder request completes, and
                // its outcome is not checked.
                NetworkUtil.changeBranchSlidesOrderAsync(branchId, orderList);
            }
            catch (Exception e)
            {
                log.Error("CheckDiff", e);
                return false;
            }

            return true;
        }

        public static bool IsValidCXDoc(string docId)
        {
            bool result = false;

            return result;
        }

        public static bool IsValidSuperDoc(string branchId)
        {
            bool result = false;

            return result;
        }

        /// <summary>
        /// True while the un-upgraded marker tag written by AddDoc and AddDocToCloud is non-empty.
        /// RefreshDocTag deletes that tag.
        /// </summary>
        public static bool IsUpgradingDoc()
        {
            bool result = false;
            string unUpgraded = CaldaVel.Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTUnUpgraded];
            if (!string.IsNullOrEmpty(unUpgraded))
            {
                result = true;
            }

            return result;
        }

        //<summary>
        //升级文档
        //</summary>
        public static async Task<bool> RefreshDocTag()
        {
            try
            {
                if (PPTApp.IsPowerPoint == false)
                {
                    CommonUtil.Sleep(50);
                }
                Presentation pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;

                string docId = pt.Tags[ConstUtil.PPTKey];
                string branchId = pt.Tags[ConstUtil.PPTBranchKey];
                String oldId;
                String newId;
                String newTime;
                Dictionary<string, CXPPTSlideItem> slideDic = new Dictionary<string, CXPPTSlideItem>();

                if (NetworkUtil.CurrentUser == null)
                {
                    return false;
                }
                if (!IsExistedKey(pt.Tags, ConstUtil.PPTUnUpgraded))
                {
                    return true;
                }


                CXResponse<CXSuperDoc> rs = await NetworkUtil.getDocDetail(docId);
                // Tags are converted only when the server reports super as "yes". Until then the
                // marker stays, so a later call can try again.
                if (rs != null && rs.result != null && rs.result.super.Equals("yes"))
                {
                    // Requests as many branch slides as the deck has. A duplicate slideId in the
                    // response makes Dictionary.Add throw, which ends the refresh through the
                    // catch.
                    CXResponse<CXPPTSlideItem[]> rsSlide = await NetworkUtil.getDocBranchSlides(branchId, "", 0, pt.Slides.Count);
                    if (rsSlide != null && rsSlide.result != null)
                    {
                        foreach (CXPPTSlideItem item in rsSlide.result)
                        {
                            slideDic.Add(item.slideId, item);
                        }
                    }

                    if (slideDic.Count > 0)
                    {
                        foreach (Slide slide in pt.Slides)
                        {
                            oldId = slide.Tags[ConstUtil.SlideVersionIdKey];
                            // Only slides whose current version tag matches a branch slide id are
                            // rewritten; other slides keep their tags.
                            if (slideDic.ContainsKey(oldId))
                            {
                                newId = slideDic[oldId].versionId;
                                newTime = slideDic[oldId].updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat);


                                slide.Tags.Add(ConstUtil.SlideVersionIdKey, newId);
                                slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, newTime);
                            }


                        }

                        pt.Tags.Delete(ConstUtil.PPTUnUpgraded);

                        string delSlideIds = pt.Tags[ConstUtil.DELSlideIds];
                        if (!string.IsNullOrEmpty(delSlideIds))
                        {
                            // DELSlideIds entries are matched as key#, so each old slide id
                            // followed by # is replaced by its version id. For example, "A#x,B#y"
                            // with A mapped to V becomes "V#x,B#y". The comma appended first is
                            // removed again after the loop.
                            delSlideIds = delSlideIds + ",";
                            foreach (String key in slideDic.Keys)
                            {
                                if (delSlideIds.Contains(key + "#"))
                                {
                                    delSlideIds = delSlideIds.Replace(key + "#", slideDic[key].versionId + "#");
                                }
                            }
                            delSlideIds =  delSlideIds.Substring(0, delSlideIds.Length - 1);
                            pt.Tags.Add(ConstUtil.DELSlideIds, delSlideIds);
                        }
                        CXRibbon._isValidDoc = true;
                    }
                }
            }
            catch (Exception e)
            {
            }

            return true;
        }

        /// <summary>
        /// Fills in PPTSlideUpdatedTime and MD5 tags for slides that have a version id but no
        /// update time. It returns early when the branch tag is missing, the document is not valid,
        /// the server says the document is not super, or every versioned slide already has a time.
        /// A slide's slide id is its version id minus the last 6 characters. Always returns true.
        /// </summary>
        public static async Task<bool> AddDocTag()
        {
            try
            {
                if (PPTApp.IsPowerPoint == false)
                {
                    CommonUtil.Sleep(50);
                }
                Presentation pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;

                string branchId = pt.Tags[ConstUtil.PPTBranchKey];
                string cloudVerId;

                String oldId;
                String newTime;
                Dictionary<string, CXPPTSlideItem> slideDic = new Dictionary<string, CXPPTSlideItem>();
                bool existedMd5 = true;
                if (string.IsNullOrEmpty(branchId) || !CXRibbon._isValidDoc)
                {
                    return true;
                }

                
                CXResponse<CXSuperDoc> doc = await NetworkUtil.getDocDetail(pt.Tags[ConstUtil.PPTKey]);
                // A failed document lookup does not stop the method here; only an explicit
                // non-super answer does.
                if(doc!= null && doc.result != null && !doc.result.super.Equals("yes"))
                {
                    return true;
                }
                foreach (Slide slide in pt.Slides)
                {
                    // The first versioned slide without an update time triggers the fill for the
                    // whole deck.
                    if (IsExistedKey(slide.Tags, ConstUtil.SlideVersionIdKey) && !IsExistedKey(slide.Tags, ConstUtil.PPTSlideUpdatedTime))
                    {
                        existedMd5 = false;
                        break;
                    }
                }
                if (existedMd5)
                {
                    return true;
                }

                // Fetches up to 1000 branch slides in one request.
                CXResponse<CXPPTSlideItem[]> rs = await NetworkUtil.getDocBranchSlides(branchId, "", 0, 1000);


                // This checks doc rather than rs, so a null rs or rs.result throws in the loop
                // below and the catch ends the method with true.
                if (doc != null && doc.result != null)
                {
                    foreach (CXPPTSlideItem item in rs.result)
                    {
                        slideDic.Add(item.slideId, item);
                    }

                    foreach (Slide slide in pt.Slides)
                    {
                        cloudVerId = slide.Tags[ConstUtil.SlideVersionIdKey];
                        if (string.IsNullOrEmpty(cloudVerId))
                        {
                            continue;
                        }
                        // Tags shorter than 6 characters make Substring throw, which ends the
                        // method through the catch.
                        oldId = cloudVerId.Substring(0, cloudVerId.Length - 6);
                        if (slideDic.ContainsKey(oldId))
                        {
                            var curItem = slideDic[oldId];
                                                      
                            // When the local version is the current one, a deleted branch slide
                            // uses the version's creation time and a live one uses the branch
                            // slide's update time. Otherwise the version history, up to 1000
                            // entries, is searched for the local version's creation time.
                            if (cloudVerId.Equals(curItem.versionId))
                            {
                                if(curItem.deletedAt.HasValue)
                                {
                                    newTime = curItem.version.createdAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat);                  
                                }
                                else
                                {
                                    newTime = curItem.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat);
                                }           

                                slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, newTime);
                            }
                            else
                            {
                                var rsv = await NetworkUtil.getSlideVersion(oldId, 0, 1000, 1000,"");
                                if(rsv != null && rsv.result != null)
                                {
                                    foreach(var iSlideVer in rsv.result)
                                    {
                                        if(cloudVerId.Equals(iSlideVer.id))
                                        {
                                            newTime = iSlideVer.createdAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat);
                                            slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, newTime);
                                            break;
                                        }
                                    }
                                }
                            }


                            // The MD5 tag is refreshed for every slide found in the branch, even
                            // when no time was found.
                            SlideAddMD5Tag(slide);
                        }
                    }
                   
                }
            }
            catch (Exception e)
            {
            }
            return true;
        }

        /// <summary>
        /// True when the branch reports a publishedAt value; a failed lookup gives false.
        /// </summary>
        public static async Task<bool> CheckDocPublishedStatus()
        {
            bool result = false;
            var response = await NetworkUtil.getBranchDetail(CaldaVel.Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey]);
            if (response != null && response.result != null)
            {
                if(response.result.publishedAt != null)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// True when the document has a default share id; a failed lookup gives false.
        /// </summary>
        public static async Task<bool> CheckDocSharedStatus()
        {
            bool result = false;
            var response = await NetworkUtil.getDocDetail(CaldaVel.Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey]);
            if (response != null && response.result != null)
            {
                if (response.result.defaultShareId != null)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the open presentation with the given name, calls CommonUtil.Sleep(1000), and
        /// activates the window at the same index in Windows. It stops at the first name match.
        /// </summary>
        public static void ActivateWindow(string name)
        {
            var presentations = CaldaVel.Entity.PPTApp.App.Presentations;
            var windowCount = presentations.Count;
            for(int i =1; i <= windowCount; i++)
            {
                if(presentations[i].Name.Equals(name))
                {
                    CommonUtil.Sleep(1000);
                    CaldaVel.Entity.PPTApp.App.Windows[i].Activate();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the names from GetDocFontList that are not contained in systemFontList, in
        /// document order.
        /// </summary>
        public static async Task<List<string>> GetLostFontList(Presentation pre = null)
        {
            List<string> lostList = new List<string>();
            List<string> systemFontList = new List<string>();

            if (pre == null)
            {
                pre = PPTApp.App.ActivePresentation;
            }

            var docFontList = PPTUtil.GetDocFontList(pre);

            foreach (var docFontName in docFontList)
            {
                if (!systemFontList.Contains(docFontName))
                {
                    lostList.Add(docFontName);
                }
            }

            //获取系统中没有的字体
            return lostList;
        }

        /// <summary>
        /// When any font is reported missing, it turns on the ribbon's add-font button and
        /// refreshes that control. Later calls skip the refresh while the flag stays true.
        /// </summary>
        public static async Task<bool> ShowAddFont()
        {
            bool result = false;
            if ((await GetLostFontList()).Count > 0)
            {
                if(!CXRibbon._addFontVisible)
                {
                    CXRibbon._addFontVisible = true;
                    CXRibbon.RefreshControl(ConstUtil.AddFontButton);
                }
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Lists the Name of every entry in the presentation's Fonts collection, in collection
        /// order.
        /// </summary>
        private static List<string> GetDocFontList(Presentation pre = null)
        {
            List<string> docFontList = new List<string>();

            if (pre == null)
            {
                pre = PPTApp.App.ActivePresentation;
            }

            //获取文档包含的字体类型
            foreach (Microsoft.Office.Interop.PowerPoint.Font docFont in pre.Fonts)
            {
                docFontList.Add(docFont.Name);
            }

            return docFontList;
        }

        /// <summary>
        /// Deletes shapes whose names contain shapeName anywhere, not only at the start.
        /// </summary>
        public static void RemoveShapeByNamePre(Slide slide, string shapeName)
        {
            foreach (Shape shape in slide.Shapes)
            {
                if (shape.Name.Contains(shapeName))
                {
                    shape.Delete();
                }
            }
        }

        /// <summary>
        /// Deletes shapes whose names equal shapeName exactly, using a case-sensitive comparison.
        /// </summary>
        public static void RemoveShapeByName(Slide slide, string shapeName)
        {
            foreach (Shape shape in slide.Shapes)
            {
                if (shape.Name.Equals(shapeName))
                {
                    shape.Delete();
                }
            }
        }

        /// <summary>
        /// Collects every slide index from last to first, for example [3, 2, 1] for three slides,
        /// and deletes them in one Range call.
        /// </summary>
        public static void DelAllSlides(Presentation pt)
        {
            int cnt = 0;
            int[] indexs = new int[pt.Slides.Count];
            for (int i = pt.Slides.Count; i > 0; i--)
            {
                indexs[cnt] = i;
                cnt++;
            }

            pt.Slides.Range(indexs).Delete();
        }

        /// <summary>
        /// Matches on SlideID, which stays with a slide when slides are moved, unlike SlideIndex.
        /// Returns null when no slide matches.
        /// </summary>
        public static Slide GetSlideById(int slideId)
        {
            Slide result = null;
            foreach (Slide sd in CaldaVel.Entity.PPTApp.App.ActivePresentation.Slides)
            {
                if (sd.SlideID == slideId)
                {
                    result = sd;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first shape on the slide whose Id equals id, or null.
        /// </summary>
        public static Shape GetShapeById(Slide slide, int id)
        {
            Shape result = null;

            foreach (Shape sd in slide.Shapes)
            {
                if (sd.Id == id)
                {
                    result = sd;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// async void. It polls the branch docId + "B1" every CommonUtil.Sleep(500) until a result
        /// arrives, then tags the presentation as that cloud document. Each slide gets the version
        /// id, update time and MD5 of the branch version at the same position. versions[i - 1]
        /// pairs local slide i with the i-th cloud version, so the deck and the branch must be in
        /// the same order, with at least as many versions as slides.
        /// </summary>
        public static async void FillDocTags(string docId)
        {
            Presentation pt = CaldaVel.Entity.PPTApp.App.ActivePresentation;
            string branchId = docId + "B1";
            int i;

            CXResponse< CXPPTBranchDetail >  response;
            string sortedSlideIds;
            do
            {
                CommonUtil.Sleep(500);
                response = await NetworkUtil.getBranchDetail(branchId);
            } while (response == null || response.result == null);

            if (response != null && response.result != null)
            {
                CXRibbon._isValidDoc = true;
                pt.Tags.Add(ConstUtil.PPTKey, docId);
                pt.Tags.Add(ConstUtil.PPTBranchKey, branchId);
                sortedSlideIds = response.result.sortedSlideIds;
                // The sorted slide ids are stored with a trailing comma appended.
                pt.Tags.Add(ConstUtil.AllSlideIds, sortedSlideIds + ",");
                pt.Tags.Add(ConstUtil.PPTCurSlide, "1");
                pt.Tags.Add(ConstUtil.SpaceId, NetworkUtil.CurrentUser.curSpaceId);
                pt.Tags.Add(ConstUtil.SpaceType, NetworkUtil.CurrentUser.curSpaceType);
                CXPPTVersionItem[] versions = response.result.versions;
                for (i = 1; i <= pt.Slides.Count; i++)
                {
                    Slide slide = pt.Slides[i];
                    slide.Tags.Add(ConstUtil.SlideVersionIdKey, versions[i - 1].id);
                    slide.Tags.Add(ConstUtil.PPTSlideUpdatedTime, versions[i - 1].updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeLongFormat));
                    SlideAddMD5Tag(slide);

                }

                CXRibbon.RefreshAssignUser("");
                CXRibbon.RefreshSlideVersion();
            }
        }

        /// <summary>
        /// Saves a copy of the active presentation under a .zip name and tries to open it with
        /// Ionic.Zip. An encrypted OOXML file is stored as a compound file rather than a zip
        /// package, so reading fails and the method returns true. Any other failure, including the
        /// save itself, also returns true.
        /// </summary>
        public static bool IsEncryptPPT()
        {
            bool result = false;
            try
            {
                string tempFullName = string.Format(@"{0}\{1}.zip", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                

                // msoTriStateMixed is passed as the EmbedTrueTypeFonts argument of SaveCopyAs.
                PPTApp.App.ActivePresentation.SaveCopyAs(tempFullName, PpSaveAsFileType.ppSaveAsDefault, MsoTriState.msoTriStateMixed);
                // The using block only has to open the archive; the archive is disposed right
                // away.
                using (ZipFile zip = ZipFile.Read(tempFullName))
                {

                }
            }
            catch (Exception ex)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Loads a document's server state into CommonUtil.DocDic once: members, slides with their
        /// versions, and open and closed chats. It then refreshes the ribbon panels. It returns
        /// true on every path, including an empty id, an existing cache entry, or a failed branch
        /// lookup, which leaves no entry.
        /// </summary>
        public static async Task<bool> FillDocDic(string pptId)
        {
            //主要为了第三方打开的做准备
            string versionIds = "";
            if (string.IsNullOrEmpty(pptId))
            {
                return true;
            }
            if (CommonUtil.DocDic.ContainsKey(pptId))
            {
                return true;
            }
            string branchId = pptId + "B1";
            // Current version ids come from the branch named in the presentation's tag, while
            // slides are loaded from pptId + "B1".
            CXResponse<CXPPTBranchDetail> rsBranch = await NetworkUtil.getBranchDetail(CaldaVel.Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey]);
            if (rsBranch != null && rsBranch.result != null)
            {
                for (int i = 0; i < rsBranch.result.versions.Length; i++)
                {
                    // Ids are concatenated without a separator; FillSlideVersionList only tests
                    // Contains on this string.
                    versionIds += rsBranch.result.versions[i].id + "";
                }
            }
            else
            {
                return true;
            }

            if (!CommonUtil.DocDic.ContainsKey(pptId))
            {
                CommonUtil.DocDic.Add(pptId, new CXSlideCollection());
            }
            await PPTUtil.FillUserList(pptId);

            CXResponse<CXPPTSlideItem[]> rsDetail = await NetworkUtil.getBranchSlideDetail(branchId, "");
            if (rsDetail != null && rsDetail.result != null)
            {
                CommonUtil.DocDic[pptId].SlideList = new List<CXPPTSlideItem>();
                // The role is read once per fill and decides which chats show action buttons.
                EUserRole role = await GetUserRole(NetworkUtil.CurrentUser.id, "");

                var list = rsDetail.result;

                foreach (CXPPTSlideItem item in list)
                {
                    // Chats are loaded twice, once per status, into the unresolved and resolved
                    // lists.
                    await PPTUtil.FillSlideVersionList(pptId, item, versionIds);
                    await PPTUtil.FillSlideChat(pptId, item, role, ESlideChatStatus.opened);
                    await PPTUtil.FillSlideChat(pptId, item, role, ESlideChatStatus.closed);
                }

            }

            CXRibbon.RefreshSlideVersion();
            CXRibbon.RefreshAssignUser("");
            CXRibbon.RefreshSlideStatus();
            CXRibbon.RefreshSlideOpenedChat();
            return true;
        }
        
        /// <summary>
        /// Fetches up to 999 versions of the slide and turns each into a CXDoc with thumbnail,
        /// creator avatar and flags. Each one is appended to item.versionList, or inserted at the
        /// front when con is non-empty. Versions already listed with the same versionId are
        /// skipped. The slide item is added to the DocDic cache when it is not there yet. Nothing
        /// is added when the server returns no versions.
        /// </summary>
        public static async Task<bool>FillSlideVersionList(string pptId, CXPPTSlideItem item,string versionIds, string con = "")
        {
            CXDoc cxDoc;
            string filePath;
            if (item.versionList == null)
            {
                item.versionList = new List<CXDoc>();
            }

            // con is forwarded to getSlideVersion and also chooses insert-at-front ordering below.
            CXResponse < CXSlideVersion[] > rsVersions = await NetworkUtil.getSlideVersion(item.slideId, 0, 999, 999, con);
            if (rsVersions != null && rsVersions.result != null && rsVersions.result.Length > 0)
            {
                foreach (CXSlideVersion sv in rsVersions.result)
                {

                    filePath = string.Format(@"{0}\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                    bool suc = await NetworkTool.DownloadFileAsync(sv.smallSnapImage, filePath);

                    cxDoc = new CXDoc();
                    cxDoc.versionId = sv.id;
                    cxDoc.docPath = sv.path;
                    cxDoc.deletedAt = sv.deletedAt;
                    // isDelVersion is set true when the version has no deletedAt value.
                    if(!sv.deletedAt.HasValue)
                    {
                        cxDoc.isDelVersion = true;
                    }
                    else
                    {
                        cxDoc.isDelVersion = false;
                    }
                    if (suc)
                    {
                        cxDoc.imagePath = filePath;
                    }

                    if (sv.creator != null)
                    {
                        if (sv.creator.avatar != null)
                        {
                            filePath = string.Format(@"{0}\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                            // The avatar path is reused only when this second download succeeds;
                            // the badge is chosen from the creator's type.
                            if (suc = await NetworkTool.DownloadFileAsync(sv.creator.avatar, filePath))
                            {
                                GraphicsUtil.AddAvatarPro(filePath, sv.creator.type);
                                cxDoc.avatar = filePath;
                            }
                        }

                        cxDoc.wholeCreator = sv.creator.name;
                        // Length is measured with CommonUtil.GetStrLength; names over 15 are cut
                        // with GetSubStr for display, while wholeCreator keeps the full name.
                        if (CommonUtil.GetStrLength(sv.creator.name) <= 15)
                        {
                            cxDoc.creator = sv.creator.name;
                        }
                        else
                        {
                            cxDoc.creator = CommonUtil.GetSubStr(sv.creator.name, 15);
                        }
                    }
                    cxDoc.updateAtString = sv.updatedAt.ToLocalTime().ToString(ConstUtil.DateTimeMidFormat);

                    // A version named in versionIds ends with isCurrentVersion true and
                    // isCurVersion false. Every other version gets isCurVersion true.
                    if (versionIds != null && versionIds.Contains(sv.id))
                    {
                        cxDoc.isCurVersion = true;
                        cxDoc.isCurrentVersion = true;
                        cxDoc.isCurVersion = false;
                    }
                    else
                    {
                        cxDoc.isCurVersion = true;
                    }

                    cxDoc.curVerImgPath = CommonUtil.GetAppPath() + "\\Resources\\currentVersion.png";


                    // lock(item) serialises the duplicate check and the insert on this slide's
                    // version list.
                    lock (item)
                    {
                        var existing = item.versionList.Where(p => p.versionId.Equals(cxDoc.versionId)).FirstOrDefault();
                        if (existing == null)
                        {
                            if (!string.IsNullOrEmpty(con))
                            {
                                item.versionList.Insert(0, cxDoc);
                            }
                            else
                            {
                                item.versionList.Add(cxDoc);
                            }

                        }
                    }
                }

                var slide = CommonUtil.DocDic[pptId].SlideList.Where(p => p.slideId.Equals(item.slideId)).FirstOrDefault();
                if (slide == null)
                {
                    CommonUtil.DocDic[pptId].SlideList.Add(item);
                }
            }

            return true;
        }

        /// <summary>
        /// Fills the cached member list of DocDic[pptId] from the document's members and returns
        /// that same collection; the entry must already exist. Members without an avatar get a
        /// letter avatar. For public team documents, team members not yet listed are added too.
        /// Entries whose userId is already present are skipped.
        /// </summary>
        public static async Task<ObservableCollection<CXUser>> FillUserList(string pptId)
        {
            CXUser cxUser;
            ObservableCollection<CXUser> userList = new ObservableCollection<CXUser>();
            CXResponse<CXSuperDoc> rsSuper = await NetworkUtil.getDocDetail(pptId);
            if(CommonUtil.DocDic[pptId].userList == null)
            {
                CommonUtil.DocDic[pptId].userList = new ObservableCollection<CXUser>();
            }
            userList = CommonUtil.DocDic[pptId].userList;
            CXResponse<pptUser[]> rsSpaceUser = await NetworkUtil.getPPTMember(pptId);
            if (rsSpaceUser != null && rsSpaceUser.result != null)
            {
                bool suc;
                string avatarPath;
                foreach (pptUser item in rsSpaceUser.result)
                {
                    cxUser = new CXUser();
                    cxUser.id = item.id;
                    if (item.user != null)
                    {
                        cxUser.userId = item.user.id;
                        cxUser.role = item.role;
                        cxUser.mobile = item.user.mobile;
                        cxUser.type = item.user.type;
                        avatarPath = string.Format(@"{0}\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                        if (string.IsNullOrEmpty(item.user.avatar))
                        {
                            // The letter avatar uses the first character of the name on a light
                            // gray background; an empty name makes Substring throw.
                            GraphicsUtil.CreateAvatar(avatarPath, item.user.name.Substring(0, 1), Color.LightGray);
                            suc = true;
                        }
                        else
                        {
                            suc = await NetworkTool.DownloadFileAsync(item.user.avatar, avatarPath);
                        }
                        
                        if (suc)
                        {
                            // In a personal space (ESpaceType.user) the member's own type picks
                            // the badge; otherwise ConstUtil.Personal is used.
                            if (rsSuper.result.spaceType.Equals(ESpaceType.user.ToString()))
                            {
                                GraphicsUtil.AddAvatarPro(avatarPath, item.user.type);
                            }
                            else
                            {
                                GraphicsUtil.AddAvatarPro(avatarPath, ConstUtil.Personal);
                            }
                            cxUser.avatar = avatarPath;
                        }

                        
                        cxUser.name = item.user.name;
                        cxUser.mobile = item.user.mobile;
                        cxUser.memberStatus = "member";
                    }

                    if (userList.Where(p => p.userId.Equals(cxUser.userId)).ToList().Count == 0)
                    {
                        userList.Add(cxUser);
                    }
                }
                // Team members are merged only for public documents in a team space.
                if (rsSuper != null && rsSuper.result != null && rsSuper.result.isPublic)
                {
                    if (rsSuper.result.spaceType.Equals(ESpaceType.team.ToString()))
                    {
                        CXResponse<CXUser[]> rsTeamWorkers = await NetworkUtil.getTeamMembersAsync(0);
                        if (rsTeamWorkers != null && rsTeamWorkers.result != null)
                        {
                            foreach (CXUser item in rsTeamWorkers.result)
                            {
                                if (userList.Where(p => p.userId.Equals(item.userId)).FirstOrDefault() == null)
                                {
                                    avatarPath = string.Format(@"{0}\{1}", CommonUtil.TempPath, Guid.NewGuid().ToString("N") + ".jpg");
                                    if (string.IsNullOrEmpty(item.avatar))
                                    {
                                        GraphicsUtil.CreateAvatar(avatarPath, item.name.Substring(0, 1), Color.LightGray);
                                        suc = true;
                                    }
                                    else
                                    {
                                        suc = await NetworkTool.DownloadFileAsync(item.avatar, avatarPath);
                                    }
                                    
                                    if (suc)
                                    {
                                        item.avatar = avatarPath;
                                    }
                                    userList.Add(item);
                                }                                
                            }
                        }                        
                    }
                }
            }

            return userList;
        }

        /// <summary>
        /// Loads the slide's chats with the given status and builds a UserChat for each top-level
        /// chat (repliedId null). Each goes into unresolvedList for opened or resolvedList
        /// otherwise, skipping ids already present. Readers see action buttons only on their own
        /// chats. A chat with an area on the slide's current version is marked as an annotation.
        /// Replies are loaded by AddChatReply, which is async void, so they arrive after this
        /// method returns.
        /// </summary>
        public static async Task<bool> FillSlideChat(string pptId, CXPPTSlideItem item, EUserRole role, ESlideChatStatus status)
        {
            // Creates the list this status needs. The else branch also runs for opened when
            // unresolvedList already exists, and then creates resolvedList if it is null.
            if (status.Equals(ESlideChatStatus.opened) && item.unresolvedList == null)
            {
                item.unresolvedList = new ObservableCollection<UserChat>();
            }
            else if (item.resolvedList == null)
            {
                item.resolvedList = new ObservableCollection<UserChat>();
            }
            UserChat userChat;
            string filePath;
            CXResponse<CXChat[]> rsChat = await NetworkUtil.getSlideChatList(item.slideId, status.ToString());
            if (rsChat != null && rsChat.result != null)
            {
                foreach (CXChat chat in rsChat.result)
                {
                    userChat = new UserChat();
                    if (role == EUserRole.reader && !chat.creatorId.Equals(NetworkUtil.CurrentUser.id))
                    {
                        userChat.showButton = false;
                    }
                    else
                    {
                        userChat.showButton = true;
                    }
                    userChat.isAnnotation = false;
                    string verId = item.versionId;
                    // An annotation needs both a non-empty area and a chat versionId equal to the
                    // slide item's current versionId, so areas drawn on older versions show as
                    // plain chats.
                    if (!string.IsNullOrEmpty(chat.area) && chat.versionId.Equals(verId))
                    {
                        userChat.isAnnotation = true;
                        userChat.area = chat.area;
                    }

                    if (chat.repliedId == null)
                    {
                        filePath = string.Format(@"{0}\{1}.jpg", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                        if (chat.creator != null)
                        {
                            if (chat.creator.avatar != null)
                            {
                                if (await NetworkTool.DownloadFileAsync(chat.creator.avatar, filePath))
                                {
                                    GraphicsUtil.AddAvatarPro(filePath, ConstUtil.Personal);
                                }
                            }
                            else
                            {
                                GraphicsUtil.CreateAvatar(filePath, chat.creator.name.Substring(0, 1), Color.LightGray);
                            }

                            userChat.avatar = filePath;
                            userChat.creator = chat.creator.name;
                        }

                        userChat.notReplied = true;
                        userChat.replied = false;
                        userChat.id = chat.id;
                        userChat.status = chat.status;
                        userChat.voice = chat.voice;
                        userChat.duration = chat.duration;

                        userChat.creatorId = chat.creatorId;
                        // Mentions in the text are rewritten to names using the cached member list
                        // of DocDic[pptId].
                        userChat.content = GetContent(CommonUtil.DocDic[pptId].userList, chat.content, chat.mentionUsers);
                        userChat.createdAt = chat.createdAt;
                        if (chat.creatorId.Equals(NetworkUtil.CurrentUser.id))
                        {
                            userChat.isOwner = true;
                        }
                        else
                        {
                            userChat.isOwner = false;
                        }

                        userChat.creatorList = CommonUtil.DocDic[pptId].userList;
                        if (chat.replyNum > 0)
                        {
                            userChat.hasReply = true;
                        }
                        // Replies are fetched only when the chat's own status equals the requested
                        // status.
                        if (chat.status.Equals(status.ToString()))
                        {
                            AddChatReply(pptId, userChat, chat.id, rsChat.result);
                        }
                        
                        if (status.Equals(ESlideChatStatus.opened))
                        {
                            if (item.unresolvedList.Where(p => p.id.Equals(userChat.id)).FirstOrDefault() == null)
                            {
                                item.unresolvedList.Add(userChat);
                            }
                        }  
                        else
                        {
                            if (item.resolvedList.Where(p => p.id.Equals(userChat.id)).FirstOrDefault() == null)
                            {
                                item.resolvedList.Add(userChat);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Fetches the replies to one chat and appends a UserChat per reply to userChat.replyList,
        /// setting hasReply. Avatars get the creator's type badge when either the current user's
        /// document space type or the presentation's SpaceType tag is ESpaceType.user; otherwise
        /// they get ConstUtil.Personal. Only the current user's own replies get removeReply.
        /// </summary>
        private static async void AddChatReply(string pptId, UserChat userChat, string chatId, CXChat[] list)
        {
            string filePath;
            UserChat replyItem;

            CXResponse<CXChat[]> rsChatReply = await NetworkUtil.getReplyByIdAsync(chatId);
            string spaceType = CaldaVel.Entity.PPTApp.App.ActivePresentation.Tags[ConstUtil.SpaceType];
            if (rsChatReply != null && rsChatReply.result != null)
            {
                CXChat[] chatReplyList = rsChatReply.result;

                foreach (CXChat rItem in chatReplyList)
                {
                    replyItem = new UserChat();
                    if (userChat.replyList == null)
                    {
                        userChat.replyList = new ObservableCollection<UserChat>();
                    }

                    filePath = string.Format(@"{0}\{1}.jpg", CommonUtil.TempPath, Guid.NewGuid().ToString("N"));
                    if (rItem.creator.avatar != null)
                    {
                        if (await NetworkTool.DownloadFileAsync(rItem.creator.avatar, filePath))
                        {
                            if (NetworkUtil.CurrentUser.curDocSpaceType.Equals(ESpaceType.user.ToString())
                                || spaceType.Equals(ESpaceType.user.ToString()))
                            {
                                GraphicsUtil.AddAvatarPro(filePath, rItem.creator.type);
                            }
                            else
                            {
                                GraphicsUtil.AddAvatarPro(filePath, ConstUtil.Personal);
                            }
                        }

                    }
                    else
                    {
                        GraphicsUtil.CreateAvatar(filePath, rItem.creator.name.Substring(0, 1), Color.LightGray);
                    }

                    replyItem.avatar = filePath;

                    replyItem.id = rItem.id;
                    replyItem.status = rItem.status;
                    replyItem.content = GetContent(CommonUtil.DocDic[pptId].userList, rItem.content, rItem.mentionUsers);
                    replyItem.createdAt = rItem.createdAt;
                    replyItem.creator = rItem.creator.name;
                    if (rItem.creator.id.Equals(NetworkUtil.CurrentUser.id))
                    {
                        replyItem.isOwner = true;
                        replyItem.removeReply = true;
                    }
                    else
                    {
                        replyItem.isOwner = false;
                        replyItem.removeReply = false;
                    }

                    userChat.replyList.Add(replyItem);
                    userChat.hasReply = true;
                }
            }
        }

        private static string GetContent(ObservableCollection<CXUser> userList, string content, creator[] mentionUsers = null)
        {
            string result = content;
            List<string> atList = new List<string>();
            result = content;

            if (string.IsNullOrEmpty(content))
            {
                return null;
            }

            foreach (CXUser tw in userList)
            {
                result = result.Replace("@" + tw.userId, "@" + tw.name);
            }

            if (mentionUsers != null)
            {
                foreach (creator user in mentionUsers)
                {
                    result = result.Replace("@" + user.id, "@" + user.name);
                }
            }

            return result;
        }
    }

    //<summary>
    //文稿上传检查结果
    //</summary>
    public class PPTUploadInfo
    {
        //-1：未登录 1：有修改，需要上传 2：没有修改
        public int Code { get; set; }
        //文稿各页幻灯片的上传信息
        public List<SlideUploadInfo> Slides { get; set; } = new List<SlideUploadInfo>();
        //本次上传新建的云文稿分支
        public string DocBranchID { get; set; }
    }

    //<summary>
    //幻灯片上传信息
    //</summary>
    public class SlideUploadInfo
    {
        //msoTrue：已上传且没有修改
        public MsoTriState Selected { get; set; }
    }

    //<summary>
    //上传结果
    //</summary>
    public class UploadResult<T>
    {
        /// <summary>
        /// Meaning depends on the method. UploadSlideToDocument and UploadDocument use 0 for
        /// success. ProcessSlide uses 1 for success. UpdateDocumentAsync uses 0 with slides to
        /// upload, and -1 or -2 when there is nothing to do.
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// Set to true only together with a method's success code, so UploadDocument_Ready tests
        /// this flag instead of code.
        /// </summary>
        public bool success { get; set; }
        public T result { get; set; }
    }
}
