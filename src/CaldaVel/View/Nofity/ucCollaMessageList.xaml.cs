/*
 * WPF list of collaboration notices for the active presentation, identified by the document id
 * stored in its tags. RefreshList clears the bound collection, fetches the important notices for
 * that id and adds each one as display text from CommonUtil.ParseContent. When ToMe is set, only
 * mention and reply notices are kept. RefreshLabel then shows the count in the title.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using CaldaVel.Entity;
using CaldaVel.Utils;

namespace CaldaVel.View.Nofity
{
    /// <summary>
    /// ucCollaMessageList.xaml 的交互逻辑：当前文稿的协作消息列表
    /// </summary>
    public partial class ucCollaMessageList : UserControl
    {
        private ObservableCollection<string> _list = new ObservableCollection<string>();

        /// <summary>
        /// 只列出与我相关的消息（@我、回复我）
        /// </summary>
        public bool ToMe { get; set; }

        public ucCollaMessageList()
        {
            InitializeComponent();
            lb.ItemsSource = _list;
            // ToMe is still false when the constructor runs, so the first title always reads as
            // all messages with a count of 0 until a refresh.
            RefreshLabel();
        }

        /// <summary>
        /// 刷新标题上的消息数
        /// </summary>
        public void RefreshLabel()
        {
            tbTitle.Text = (ToMe ? "@我的消息" : "全部消息") + "（" + _list.Count + "）";
        }

        public void RefreshList()
        {
            // Starts the refresh without waiting for it; the caller goes on before the list is
            // filled.
            _ = RefreshList(null);
        }

        /// <summary>
        /// 重新读取当前文稿的消息
        /// </summary>
        /// <param name="sessionId">上传会话标识</param>
        public async Task RefreshList(string sessionId)
        {
            string docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            // The list is cleared before the request, so it shows empty while the request runs and
            // after a failure.
            _list.Clear();
            if (!string.IsNullOrEmpty(docId))
            {
                try
                {
                    CXResponse<CXNotice[]> response = await NetworkUtil.getUserNoticeAsync(0, "", "important", docId);
                    if (response != null && response.result != null)
                    {
                        foreach (CXNotice notice in response.result)
                        {
                            // Only types mentionInChat and repliedChat pass the filter; every
                            // other notice type is dropped from the list shown when ToMe is set.
                            if (ToMe && !notice.type.Equals("mentionInChat") && !notice.type.Equals("repliedChat"))
                            {
                                continue;
                            }
                            _list.Add(CommonUtil.ParseContent(notice));
                        }
                    }
                }
                catch (Exception ex)
                {
                    SqliteUtil.Instance.InsertLog(ERelationType.doc, "协作消息-刷新列表错误：" + ex.StackTrace, docId, EActionType.error);
                }
            }
            // The title count is refreshed on every path, including when there is no document id
            // and when the request fails.
            RefreshLabel();
        }
    }
}
