/*
 * Manages review invitations for the active presentation. On load it fetches the document's
 * reviewers, and the invite button adds a reviewer by name and copies an invitation message with
 * the review link to the clipboard. Each row can copy its link again or refresh it. The handlers
 * read the document id from a tag on PPTApp.App.ActivePresentation. Reviewers live in
 * recentContact, which is bound to ic; bdEmpty gives way to spTitle once the list has entries.
 * Failures are written to the SqliteUtil log, not shown.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View.CXMessage;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Threading.Tasks;

namespace CaldaVel.View.ReviewDoc
{
    /// <summary>
    /// ucReviewDoc.xaml 的交互逻辑
    /// </summary>
    public partial class ucReviewDoc : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The hosting form is set only by the one-argument constructor; with the parameterless one
        /// it stays null, yet the warning dialog and MoveForm still receive it.
        /// </summary>
        Form parent;
        /// <summary>
        /// This single instance stays bound to ic, so Insert and in-place edits show up without
        /// rebinding.
        /// </summary>
        ObservableCollection<CXReview> recentContact = new ObservableCollection<CXReview>();
        int maxDocUserNum = 8, userNum = 1;

        public ucReviewDoc()
        {
            this.InitializeComponent();
        }
        public ucReviewDoc(Form frm)
        {
            this.InitializeComponent();
            parent = frm;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitData();
        }

        private void InitData()
        {
            // The returned task is not awaited, so the list fills in after the Loaded handler
            // returns; errors are caught inside InitReviewHisList.
            InitReviewHisList();
        }

        /// <summary>
        /// Always returns true, even after a logged failure, so the result says nothing about
        /// success.
        /// </summary>
        private async Task<bool> InitReviewHisList()
        {
            string docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            try
            {
                // The list is cleared before the request, so a failed call leaves it empty rather
                // than stale.
                this.recentContact.Clear();
                CXResponse<CXReview[]> response = await NetworkUtil.getDocReviewerListAsync(docId);
                if (response != null && response.result != null && response.result.Length > 0)
                {
                    bdEmpty.Visibility = Visibility.Collapsed;
                    spTitle.Visibility = Visibility.Visible;
                    foreach (CXReview cx in response.result)
                    {
                        // wholeName keeps the full name. For example, a name whose GetStrLength is
                        // 20 is shown as GetSubStr(name, 15) plus "...", while names of 15 or less
                        // are shown unchanged; btnSearch_Click applies the same rule.
                        string s = cx.name;
                        cx.wholeName = s;
                        if (CommonUtil.GetStrLength(s) > 15)
                        {
                            s = CommonUtil.GetSubStr(s, 15);
                            cx.name = s + "...";
                        }
                        // A missing chatNum becomes 0 so that every row has a number to display.
                        if (!cx.chatNum.HasValue)
                        {
                            cx.chatNum = 0;
                        }
                        this.recentContact.Add(cx);
                    }
                }
                this.ic.ItemsSource = this.recentContact;
                if (this.recentContact.Count > 0)
                {
                    bdEmpty.Visibility = Visibility.Collapsed;
                    spTitle.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.doc, "审阅-初始化审阅者信息错误：" + ex.StackTrace, docId, EActionType.error);
            }
            return true;
        }

        /// <summary>
        /// The new reviewer goes to index 0 so the latest invitation is listed first, and the
        /// invitation text is copied at once.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "邀请审阅-审阅按钮", branchId, EActionType.click);
            string docId;
            string tip;
            try
            {
                // The success text is read first, so a missing key167 resource lands in the catch
                // before any request is sent.
                tip = CommonUtil.ResourceDict["key167"].ToString();
                txtName.Text = txtName.Text.Trim();
                // Whitespace-only input trims to empty and gets the warning below, even though
                // txtName_TextChanged enabled the button for it.
                if (txtName.Text.Length > 0)
                {
                    docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                    PerformUtil.BeginAction(EPerform.inviteReview, docId);
                    CXReview contact = await AddReviewer(txtName.Text.Trim());
                    // A null contact adds nothing and shows no message, but the timing is still
                    // closed below.
                    if (contact != null)
                    {
                        contact.chatNum = 0;
                        string s = contact.name;
                        contact.wholeName = s;
                        if (CommonUtil.GetStrLength(s) > 15)
                        {
                            s = CommonUtil.GetSubStr(s, 15);
                            contact.name = s + "...";
                        }
                        this.recentContact.Insert(0, contact);
                        System.Windows.Clipboard.SetDataObject(GetToken(contact.token));
                        txtName.Text = "";
                        new CXTipMessage(tip, EMessageType.success, 5000).Show(PPTApp.Instance);

                        if (bdEmpty.Visibility == Visibility.Visible)
                        {
                            bdEmpty.Visibility = Visibility.Collapsed;
                            spTitle.Visibility = Visibility.Visible;
                        }
                    }
                    // EndAction runs only if nothing above threw; an exception goes straight to
                    // the log.
                    PerformUtil.EndAction(docId, 0);
                }
                else
                {
                    new CXMessage.CXMessage(EMessageType.warning, "邀请审阅", "请输入审阅人姓名。", false, "确定", 0, "取消").ShowDialog(parent);
                }
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "审阅-生成审阅信息错误：" + ex.StackTrace, branchId, EActionType.error);
            }
        }

        /// <summary>
        /// Returns null when the response or its result is missing; exceptions from the request
        /// propagate to btnSearch_Click's catch.
        /// </summary>
        private async Task<CXReview> AddReviewer(string name = "")
        {
            string docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            CXReview contact = null;
            CXResponse<CXReview> response = await NetworkUtil.addDocReviewerAsync(docId, name);
            if (response != null && response.result != null)
            {
                contact = response.result;
            }
            return contact;
        }

        /// <summary>
        /// Example: token "abc" becomes the RegisterUrl setting + "review/abc", then UniMsg wraps
        /// it in the invitation sentence, so the caller copies a full message, not a bare link.
        /// </summary>
        private string GetToken(string token)
        {
            string docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            token = ConfigurationManager.AppSettings["RegisterUrl"] + "review/" + token;
            token = UniMsg(token);
            return token;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "成员-关闭按钮", branchId, EActionType.click);
            CommonUtil.CloseWindowForm();
        }

        /// <summary>
        /// The button Tag holds a reviewer id matched with EndsWith, so the first entry whose id
        /// ends with that text is used; with no match nothing happens.
        /// </summary>
        private void btnCopySync_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            string id = btn.Tag.ToString();
            CXReview cx = this.recentContact.Where(p => p.id.EndsWith(id)).FirstOrDefault();
            string tip = CommonUtil.ResourceDict["key167"].ToString();
            if (cx != null)
            {
                string docId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
                System.Windows.Clipboard.SetDataObject(GetToken(cx.token));
                new CXTipMessage(tip, EMessageType.success, 5000).Show(PPTApp.Instance);
            }
        }

        /// <summary>
        /// Only the text before the first dot of the presentation name is used as the title, e.g.
        /// "Plan.v2.pptx" gives "Plan"; the sender is NetworkUtil.CurrentUser.
        /// </summary>
        private string UniMsg(string token)
        {
            string[] str = PPTApp.App.ActivePresentation.Name.Split('.');
            return NetworkUtil.CurrentUser.name + " 邀请您审阅文稿 " + str[0] + " 点击链接开始审阅 " + token;
        }

        private void txtName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (this.txtName.Text.Length == 0)
            {
                this.btnSearch.IsEnabled = false;
            }
            else
            {
                this.btnSearch.IsEnabled = true;
            }
        }

        /// <summary>
        /// Asks the server for a new link by reviewer id and updates the existing entry in place.
        /// Unlike the copy button, the id must match exactly here.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            string id = btn.Tag.ToString();
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            try
            {
                CXResponse<CXReview> response = await NetworkUtil.refreshDocReviewerAsync(id);
                if(response != null && response.result != null)
                {
                    CXReview reviewer = response.result;
                    if(reviewer != null)
                    {
                        CXReview cx = this.recentContact.Where(p => p.id.Equals(id)).FirstOrDefault();
                        cx.token = reviewer.token;
                        cx.expiredAt = reviewer.expiredAt;
                        // Marking the link valid locally avoids reloading the whole list.
                        cx.isValidLink = true;
                    }
                }
            }
            catch (Exception ex)
            {
                SqliteUtil.Instance.InsertLog(ERelationType.branch, "审阅-刷新审阅链接错误：" + ex.StackTrace, branchId, EActionType.error);
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging is delegated to CommonUtil.MoveForm with the hosting form; ReviewDoc has no
            // border to drag by.
            CommonUtil.MoveForm(this.parent);
        }
    }
}
