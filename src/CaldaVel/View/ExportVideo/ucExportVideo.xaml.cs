/*
 * WPF content of the video export dialog. Slider settings for slide duration, quality and frame
 * rate are loaded from app settings at start, written back to CaldaVel.dll.config on export, then
 * mapped to PowerPoint CreateVideo arguments. After the user picks an .mp4 path, the host form is
 * hidden. A background thread then waits for PowerPoint to finish, opens the output folder on
 * success and closes the window.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CaldaVel.Entity;
using CaldaVel.View.CXMessage;
using Form = System.Windows.Forms.Form;
using MessageBox = System.Windows.MessageBox;
using ParameterizedThreadStart = System.Threading.ParameterizedThreadStart;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using CaldaVel.Utils;

namespace CaldaVel.View.ExportVideo {
    /// <summary>
    /// ucExportVideo.xaml 的交互逻辑
    /// </summary>
    public partial class ucExportVideo : UserControl {

        private Form _parent;

        public ucExportVideo() {
            InitializeComponent();
        }

        public ucExportVideo(Form parent) {
            this.InitializeComponent();
            this._parent = parent;
            this.InitData();
        }

        private void InitData() {
            string period=ConfigurationManager.AppSettings["VideoPeriod"];
            string rate = ConfigurationManager.AppSettings["VideoRate"];
            string quality = ConfigurationManager.AppSettings["VideoQuality"];
            // A missing duration, or one over 30, falls back to 30 seconds. Quality and rate
            // outside 1 to 3 fall back to the middle value 2.
            if (String.IsNullOrEmpty(period)||int.Parse(period)>30) {
                this.sldPeriod.Value = 30;
            } else {
                this.sldPeriod.Value = int.Parse(period);
            }
            if (String.IsNullOrEmpty(quality) || int.Parse(quality) > 3|| int.Parse(quality)<1) {
                this.sldQuality.Value = 2;
            } else {
                this.sldQuality.Value = int.Parse(quality);
            }
            if (String.IsNullOrEmpty(rate) || int.Parse(rate) > 3||int.Parse(rate)<1) {
                this.sldRate.Value = 2;
            } else {
                this.sldRate.Value = int.Parse(rate);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            string branchId = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTBranchKey];
            SqliteUtil.Instance.InsertLog(ERelationType.branch, "导出视频-关闭按钮", branchId, EActionType.click);
            CommonUtil.CloseWindowForm();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e) {
            Presentation pres = PPTApp.App.ActivePresentation;
            int videoRate = 30;
            int videoResolution = 720;
            string videoName;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap {
                    ExeConfigFilename = CommonUtil.GetAppPath() + "\\CaldaVel.dll.config"
                }, ConfigurationUserLevel.None);
            string period = sldPeriod.Value.ToString();
            string quality = sldQuality.Value.ToString();
            string rate = sldRate.Value.ToString();
            // Each key must already exist in the mapped config. The settings are saved before the
            // unsaved-presentation check, so they persist even when the export stops there.
            config.AppSettings.Settings["VideoPeriod"].Value = period;
            config.AppSettings.Settings["VideoQuality"].Value = quality;
            config.AppSettings.Settings["VideoRate"].Value = rate;
            config.Save(System.Configuration.ConfigurationSaveMode.Modified);
            // An empty Path means the presentation has never been saved to disk.
            if (String.IsNullOrEmpty(pres.Path)) {
                new CXMessage.CXMessage(Utils.EMessageType.info, "导出视频", "请保存文稿后再导出视频。", false, "确定").ShowDialog();
            } else {
                videoName = Path.GetFileNameWithoutExtension(pres.Name);
                SaveFileDialog saveDialog = new SaveFileDialog();
                saveDialog.Filter = "MPEG-4 视频 (*.mp4)|*.mp4";
                saveDialog.Title = "导出视频文件";
                saveDialog.FileName = videoName;
                saveDialog.RestoreDirectory = true; //保存对话框是否记忆上次打开的目录
                if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    string path;
                    // The host is only hidden here. CreateVideo closes it through
                    // CommonUtil.CloseWindowForm once encoding ends.
                    this._parent.Visible = false;
                    new CXTipMessage("正在导出视频，导出完成前请勿关闭 PowerPoint", EMessageType.warning, 5000).Show();
                    path = saveDialog.FileName;
                    string[] parts = path.Split('\\');
                    videoName = parts[parts.Length - 1];
                    // Strips the file name to get the folder: C:\out\talk.mp4 splits to talk.mp4,
                    // which leaves C:\out\.
                    string outputPath = path.Replace(videoName, "");

                    // Quality 1 and 2 both give 720 lines and 3 gives 1080. Rate 1 and 2 both give
                    // 30 fps and 3 gives 60, because the defaults above cover 1.
                    if (quality.Equals("2")) {
                        videoResolution = 720;
                    } else if (quality.Equals("3")) {
                        videoResolution = 1080;
                    }
                    if (rate.Equals("2")) {
                        videoRate = 30;
                    } else if (rate.Equals("3")) {
                        videoRate = 60;
                    }
                    //开始导出视频
                    pres.CreateVideo(path, true, int.Parse(period), videoResolution, videoRate, 85);
                    // The CreateVideo call above returns while PowerPoint encodes in the
                    // background, with timings and narrations on, the slider value as seconds per
                    // slide and quality 85. This thread watches the encoding status.
                    Thread openFileThread = new Thread(new ParameterizedThreadStart(this.CreateVideo));
                    openFileThread.Start(outputPath);
                }
            }
        }


        /// <summary>
        /// 等待视频创建完成
        /// </summary>
        /// <param name="path"></param>
        private void CreateVideo(object path) {
            Presentation pres = PPTApp.App.ActivePresentation;
            bool? state = null;
            // Polls until the status is final: Done yields true, None or Failed yields false, and
            // queued or in-progress states keep the loop spinning.
            while (!state.HasValue) {
                if (pres.CreateVideoStatus ==
                    PpMediaTaskStatus.ppMediaTaskStatusDone) {
                    state = true;
                } else if (pres.CreateVideoStatus ==
                    PpMediaTaskStatus.ppMediaTaskStatusNone || pres.CreateVideoStatus ==
                    PpMediaTaskStatus.ppMediaTaskStatusFailed) {
                    state = false;
                }
            }

            if (state == true) {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                //打开视频所在目录
                startInfo.FileName = path.ToString();
                startInfo.WindowStyle = ProcessWindowStyle.Maximized;
                Process p = new Process();
                p.StartInfo = startInfo;
                p.Start();
            }
            CommonUtil.CloseWindowForm();
        }



        private void nuPeriod_LostFocus(object sender, RoutedEventArgs e) {
            string value = this.nuPeriod.Value.ToString();
            // Empty or out-of-range input resets the box to 30 without touching the slider. Valid
            // values from 1 to 30 are copied to sldPeriod.
            if (String.IsNullOrEmpty(value) || int.Parse(value) < 1 || int.Parse(value) > 30) {
                this.nuPeriod.Value = 30;
            }else{
                this.sldPeriod.Value = int.Parse(value);
            }
        }
    }
}
