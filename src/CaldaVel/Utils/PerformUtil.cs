/*
 * Times actions and writes a log row through SqliteUtil when an action runs past its limit. A
 * caller starts a timer with BeginAction under a string key and later calls EndAction with that
 * key and an optional size. EndAction stamps the end time and passes the record to DealPerform,
 * which compares the elapsed seconds with a per-action threshold. The timing map and the threshold
 * table are static and shared by all callers, and the table is filled on the first comparison.
 */
using CaldaVel.Entity;
using System;
using System.Collections.Generic;

namespace CaldaVel.Utils
{
    public class PerformUtil
    {
        /// <summary>
        /// Thresholds in seconds; for openDoc, compareVer and coverCloud they apply per unit of
        /// size rather than to the whole duration.
        /// </summary>
        static Dictionary<EPerform, double> _performDic = new Dictionary<EPerform, double>();

        private static void InitPerformDic()
        {
            // The Count guard makes the fill run once; a second run would Add existing keys and
            // throw ArgumentException.
            if (_performDic.Count == 0)
            {
  
                _performDic.Add(EPerform.compareVer, 1.5);
                _performDic.Add(EPerform.coverCloud, 2);
                _performDic.Add(EPerform.loadDoc, 5);
                _performDic.Add(EPerform.openDoc, 1.3);
                _performDic.Add(EPerform.uploadDoc, 5);
                _performDic.Add(EPerform.uploadVer, 5);
                _performDic.Add(EPerform.inviteMember, 3);
                _performDic.Add(EPerform.inviteReview, 2);
                _performDic.Add(EPerform.updateAssign, 2);
                _performDic.Add(EPerform.updateStatus, 2);
                _performDic.Add(EPerform.updateChat, 3);
                _performDic.Add(EPerform.openShare, 5);

            }

        }

        /// <summary>
        /// Timings keyed by a caller-chosen string; entries are never removed, so a key keeps its
        /// last record until BeginAction replaces it.
        /// </summary>
        static Dictionary<string, Perform> dic = new Dictionary<string, Perform>();

        /// <summary>
        /// Reusing a key discards the earlier start time, so only the latest BeginAction for that
        /// key is measured.
        /// </summary>
        static public void BeginAction(EPerform ePerform, string key)
        {
            Perform perform = new Perform()
            {
                key = key,
                beginAt = System.DateTime.Now,
                ePerform = ePerform
            };

            if (dic.ContainsKey(key))
            {
                dic[key] = perform;
                return;
            }
            dic.Add(key, perform);
        }


        static public void EndAction(string key, long size = 0)
        {
            // An EndAction with no matching BeginAction logs nothing.
            if (!dic.ContainsKey(key))
            {
                return;
            }

            dic[key].endAt = System.DateTime.Now;

            // Sizes above 1000 are divided by a million and rounded up: 2,500,000 becomes 3 and
            // 1500 becomes 1, while 40 stays 40.
            if (size > 1000)
            {
                size = (long)Math.Ceiling((size / 1000000.0));
            }

            dic[key].size = size;

            // A second EndAction on the same key still measures from the original start time, so
            // it may log again.
            DealPerform(dic[key]);
        }

        static private void DealPerform(Perform perform)
        {
            double seconds = 0;

            // Must run before the lookups below, which would throw KeyNotFoundException on an
            // empty table.
            InitPerformDic();

            TimeSpan diff = perform.endAt - perform.beginAt;

            double duration = diff.TotalSeconds;
            seconds = duration;

            switch (perform.ePerform)
            {
                case EPerform.loadDoc:
                    {
                        if (duration > _performDic[perform.ePerform])
                        {

                            SqliteUtil.Instance.InsertLog(ERelationType.user, "加载文稿列表耗时" + seconds.ToString() + "秒", "", EActionType.loadDoc);
                        }
                    }
                    break;
                case EPerform.openDoc:
                    // Compares whole seconds per unit: 10 units in 25 s gives floor(2.5)=2 > 1.3
                    // and logs, while 19 s gives 1 and does not. With size 0 and a positive
                    // duration the quotient is infinity, so the row is written.
                    if (Math.Floor(duration/perform.size) > _performDic[perform.ePerform])
                    {

                        SqliteUtil.Instance.InsertLog(ERelationType.doc, "打开文稿耗时" + seconds.ToString() + "秒，页数：" + perform.size.ToString(), perform.key, EActionType.openPPT);
                    }

                    break;
                case EPerform.inviteMember:
                    if (duration > _performDic[perform.ePerform])
                    {

                        SqliteUtil.Instance.InsertLog(ERelationType.doc, "文稿邀请成员耗时" + seconds.ToString() + "秒", perform.key, EActionType.exceedLimit);
                    }

                    break;
                case EPerform.inviteReview:
                    if (duration > _performDic[perform.ePerform])
                    {

                        SqliteUtil.Instance.InsertLog(ERelationType.doc, "文稿邀请审阅耗时" + seconds.ToString() + "秒", perform.key, EActionType.exceedLimit);
                    }

                    break;
                case EPerform.updateAssign:
                    if (duration > _performDic[perform.ePerform])
                    {

                        SqliteUtil.Instance.InsertLog(ERelationType.slide, "幻灯片指派成员耗时" + seconds.ToString() + "秒", perform.key, EActionType.exceedLimit);
                    }

                    break;
                case EPerform.updateStatus:
                    if (duration > _performDic[perform.ePerform])
                    {

                        SqliteUtil.Instance.InsertLog(ERelationType.slide, "更新幻灯片状态耗时" + seconds.ToString() + "秒", perform.key, EActionType.exceedLimit);
                    }

                    break;
                case EPerform.updateChat:
                    if (duration > _performDic[perform.ePerform])
                    {

                        SqliteUtil.Instance.InsertLog(ERelationType.slide, "幻灯片更新讨论耗时" + seconds.ToString() + "秒", perform.key, EActionType.exceedLimit);
                    }

                    break;
                case EPerform.openShare:
                    if (duration > _performDic[perform.ePerform])
                    {

                        SqliteUtil.Instance.InsertLog(ERelationType.doc, "文稿开启分享耗时" + seconds.ToString() + "秒", perform.key, EActionType.exceedLimit);
                    }

                    break;
                case EPerform.compareVer:
                    // Same per-unit rule with 1.5: 4 units in 8 s gives 2 > 1.5 and logs.
                    if (Math.Floor(duration / perform.size) > _performDic[perform.ePerform])
                    {

                        SqliteUtil.Instance.InsertLog(ERelationType.doc, "版本比对更新耗时" + seconds.ToString() + "秒，页数：" + perform.size.ToString(), perform.key, EActionType.exceedLimit);
                    }

                    break;
                case EPerform.coverCloud:
                    // With threshold 2 the floored quotient must reach 3: 3 units in 9 s logs, in
                    // 8.9 s it does not.
                    if (Math.Floor(duration / perform.size) > _performDic[perform.ePerform])
                    {

                        SqliteUtil.Instance.InsertLog(ERelationType.doc, "覆盖云端耗时" + seconds.ToString() + "秒，页数：" + perform.size.ToString(), perform.key, EActionType.exceedLimit);
                    }

                    break;
                case EPerform.uploadVer:
                    if (duration > _performDic[perform.ePerform])
                    {

                        SqliteUtil.Instance.InsertLog(ERelationType.slide, "上传幻灯片版本耗时" + seconds.ToString() + "秒", perform.key, EActionType.exceedLimit);
                    }

                    break;
                // uploadDoc ends here without a log, even though the table gives it a threshold.
                case EPerform.uploadDoc:
                    break;
            }

        }
    }
}
