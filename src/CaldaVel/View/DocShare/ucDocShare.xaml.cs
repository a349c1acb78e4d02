/*
 * WPF content of the share dialog. OK asks the server to open sharing for the active presentation,
 * then replaces this dialog with ShareSetForm for the new share id. Close and Cancel report false
 * through setFormButtonFlag, so the host form closes with Cancel. OK is only enabled when
 * CXRibbon._inviteEnabled is true.
 */
using System;
using System.Windows.Input;
using CaldaVel.Entity;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows;
using System.Windows.Controls;
using CommonUtil = CaldaVel.Utils.CommonUtil;
using ConstUtil = CaldaVel.Utils.ConstUtil;
using NetworkUtil = CaldaVel.Utils.NetworkUtil;
using EPerform = CaldaVel.Utils.EPerform;
using EMessageType = CaldaVel.Utils.EMessageType;
using SqliteUtil = CaldaVel.Utils.SqliteUtil;
using ERelationType = CaldaVel.Utils.ERelationType;
using EActionType = CaldaVel.Utils.EActionType;
using Form = System.Windows.Forms.Form;
using PerformUtil = CaldaVel.Utils.PerformUtil;

namespace CaldaVel.View.DocShare {
    /// <summary>
    /// ucDocShare.xaml 的交互逻辑
    /// </summary>
    public partial class ucDocShare : UserControl {

        private Form _parent;
        public ucDocShare(Form parent) {
            InitializeComponent();
            this._parent = parent;
            // CXRibbon._inviteEnabled is read once here, so later changes to it do not reach a
            // dialog that is already open.
            this.btnOK.IsEnabled = CXRibbon._inviteEnabled;
            if (!CXRibbon._inviteEnabled) {
                bd.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 触发返回布尔值按钮委托事件
        /// </summary>
        public delegate void setButtonFlag(bool? flag);

        /// <summary>
        /// <para>外调用按钮事件</para>
        /// 返回布尔值，用于确认框
        /// </summary>
        public event setButtonFlag setFormButtonFlag;

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            this.setFormButtonFlag(false);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.setFormButtonFlag(false);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            // Cancel is locked and OK is replaced by btnEnable while the request runs, so the
            // share cannot be started twice from this dialog.
            this.btnCancel.IsEnabled = false;
            this.btnOK.Visibility = Visibility.Collapsed;
            this.btnEnable.Visibility = Visibility.Visible;
            EnableShare();
        }

        private async void EnableShare() {
            Presentation pres = CaldaVel.Entity.PPTApp.App.ActivePresentation;
            // The document id comes from the presentation's tag. This read sits outside the try,
            // so errors here are not logged.
            string docId = pres.Tags[ConstUtil.PPTKey];
            try {
                string tip = CaldaVel.Utils.CommonUtil.ResourceDict["key80"].ToString();
                //打点
                PerformUtil.BeginAction(EPerform.openShare, docId);
                CXResponse<CXShare> shareResponse = await NetworkUtil.openShareAsync(docId);
                if (shareResponse != null && shareResponse.result != null) {
                    string shareId = shareResponse.result.id;
                    // Sharing is switched on only after a share record comes back, and the perform
                    // action is ended only on this path.
                    await NetworkUtil.setShareAsync(docId, "yes");
                    PerformUtil.EndAction(docId);
                    if (!String.IsNullOrEmpty(shareId)) {
                        // Shifting the host 10000 pixels right moves it off screen while
                        // ShareSetForm shows. It is closed only after that modal dialog returns.
                        this._parent.Left = this._parent.Left + 10000;
                        if (PPTApp.IsPowerPoint == true) {
                            new CXMessage.CXTipMessage(tip, EMessageType.success, 5000).Show();
                        }
                        CommonUtil.Sleep(800);
                        new ShareSetForm(shareId).ShowDialog(CaldaVel.Entity.PPTApp.Instance);
                        this._parent.Close();
                    }
                }
            } catch (Exception ex) {
                // A failure in the server calls or in opening ShareSetForm is logged against the
                // document id with its stack trace, and this dialog stays open.
                SqliteUtil.Instance.InsertLog(ERelationType.doc, "开启文稿分享错误：" + ex.StackTrace, docId, EActionType.error);
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e) {
            CommonUtil.MoveForm(this._parent);
        }
    }
}
