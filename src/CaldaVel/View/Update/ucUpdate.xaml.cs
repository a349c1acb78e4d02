/*
 * Shows the current version and, when CommonUtil.NeedUpdate reports a newer one, swaps the
 * latest-version button for an update button labelled with that version. The update click asks for
 * confirmation and requires the installer in the temp folder. It then saves and closes
 * presentations that have a path, polls until the file reaches the expected size, starts
 * UpdateCaldaVel.exe and kills the presentation process. The other handlers log the click and then
 * close the window, open the website or drag the hosting form.
 */
using CaldaVel.Entity;
using CaldaVel.Properties;
using CaldaVel.Utils;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
namespace CaldaVel.View.Update {
    public partial class ucUpdate : UserControl {

        private System.Windows.Forms.Form parent;
        public ucUpdate(System.Windows.Forms.Form form) {
            InitializeComponent();
            parent = form;

        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            InitForm();
        }

        /// <summary>
        /// If the check throws, the catch leaves every control as it was, including the
        /// current-version label, because its suffix is appended only after the await returns.
        /// </summary>
        private async void InitForm() {

            var ver = CommonUtil.CurrentVersion;
            try {
                var needUpdate = await CommonUtil.NeedUpdate(false);
                lblCurVer.Text += ": " + ver;
                if (needUpdate) {
                    btnLatest.Visibility = Visibility.Collapsed;
                    var latestVer = ThisAddIn.UpdateInfo.latestVersion;
                    btnUpdate.Content += latestVer;
                    btnUpdate.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex) {
            }

        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e) {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "更新窗体-更新版本按钮", "", EActionType.click);
            string title, msg;
            string latestFileName;
            // Passed unchanged as the updater's second argument.
            var pid = "0";
            msg = CommonUtil.ResourceDict["key27"].ToString();
            title = CommonUtil.ResourceDict["key28"].ToString();
            if (MessageBox.Show(msg, title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel) {
                return;
            }
            // The installer is looked up in the user temp folder under the file name held in
            // UpdateInfo.
            latestFileName = String.Format("{0}\\{1}", System.IO.Path.GetTempPath(), ThisAddIn.UpdateInfo.latestVersionFile);
            //安装包不在临时目录时不关闭文稿，也不结束程序
            if (!System.IO.File.Exists(latestFileName)) {
                MessageBox.Show("未找到更新安装包，请稍后重试。", title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Only presentations that already have a file location are saved and closed; unsaved
            // ones are left open.
            foreach (Microsoft.Office.Interop.PowerPoint.Presentation p in Entity.PPTApp.App.Presentations) {

                if (!String.IsNullOrEmpty(p.Path)) {
                    p.Save();
                    p.Close();
                }
            }
            if (System.IO.File.Exists(latestFileName)) {
                // lastSize starts at -1 so the loop always runs while the size is short. For
                // example, with an expected size of 1000, reads of 600 then 800 loop again; a
                // second read of 800 stops the loop and fails the size check below.
                long fileSize = new System.IO.FileInfo(latestFileName).Length, lastSize = -1;
                //安装包仍在下载时稍候再看；不再变大（下载中断或损坏）时不再等待
                while (fileSize != ThisAddIn.UpdateInfo.latestVersionFileSize && fileSize != lastSize) {
                    System.Threading.Thread.Sleep(3000);
                    lastSize = fileSize;
                    fileSize = new System.IO.FileInfo(latestFileName).Length;
                }
                //1.UpdateCaldaVel文件路径 2.下载下来的安装包路径 
                if (fileSize == ThisAddIn.UpdateInfo.latestVersionFileSize) {
                    // The updater receives the quoted installer path followed by pid.
                    System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "UpdateCaldaVel.exe",
                        $"\"{latestFileName}\" {pid}");
                }
                else {
                    //安装包不完整时没有启动更新，不结束程序
                    MessageBox.Show("更新安装包不完整，请稍后重试。", title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // After the updater starts, the first process found is killed: POWERPNT when the host
            // is PowerPoint, wpp otherwise.
            if (Entity.PPTApp.IsPowerPoint == true) {
                Process.GetProcessesByName("POWERPNT").ToList()[0].Kill();
            }
            else {
                //WPS case
                Process.GetProcessesByName("wpp").ToList()[0].Kill();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "更新窗体-关闭按钮", "", EActionType.click);
            CommonUtil.CloseWindowForm();
        }

        private void hl_Click(object sender, RoutedEventArgs e) {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "更新窗体-云帆官网链接", "", EActionType.click);
            Process.Start(new ProcessStartInfo("https://yunfan.example/"));
        }

        /// <summary>
        /// Pressing anywhere on the control drags the WinForms parent, which has no border of its
        /// own to grab.
        /// </summary>
        private void form_MouseDown(object sender, MouseButtonEventArgs e) {
            CommonUtil.MoveForm(parent);

        }


    }
}
