using System;
using System.ComponentModel;

namespace CaldaVel.Entity
{
    /// 本地与云端幻灯片的冲突
    public class SlideConflict : INotifyPropertyChanged
    {
        /// <summary>
        /// The only stored choice. isCloudSel is its negation, so the two are never both true. The
        /// default false selects the cloud version.
        /// </summary>
        private bool _isLocalSel;

        public string slideId { get; set; }
        /// 本地幻灯片序号
        public int slideIndex { get; set; }
        /// 本地幻灯片的 SlideID
        public int localSlideId { get; set; }
        /// 本地幻灯片图片
        public string localImage { get; set; }
        /// 云端幻灯片图片
        public string cloudImage { get; set; }
        /// 云端幻灯片下载地址
        public string cloudFile { get; set; }
        /// 云端版本ID
        public string cloudVerId { get; set; }
        /// 云端更新时间
        public DateTime cloudUpdatedAt { get; set; }
        /// 本地新增
        public bool isNewLocal { get; set; }
        /// 云端新增
        public bool isNewCLoud { get; set; }
        /// 云端已删除
        public bool isDelCloud { get; set; }
        /// 本地已删除
        public bool isDelLocal { get; set; }

        /// 是否保留本地
        public bool isLocalSel
        {
            get { return _isLocalSel; }
            set
            {
                _isLocalSel = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    // isCloudSel has no field of its own, so its change is announced here as well.
                    // Setting isCloudSel also goes through this setter.
                    PropertyChanged(this, new PropertyChangedEventArgs("isLocalSel"));
                    PropertyChanged(this, new PropertyChangedEventArgs("isCloudSel"));
                }
            }
        }

        /// 是否使用云端
        public bool isCloudSel
        {
            get { return !isLocalSel; }
            set { isLocalSel = !value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
