using System;
using System.ComponentModel;
using System.Text.Json;

namespace CaldaVel.Entity
{
    /// 通知
    public class CXNotice : INotifyPropertyChanged
    {
        /// <summary>
        /// isNewNotice and status are stored separately; changing one does not update the other.
        /// </summary>
        private bool _isNewNotice;
        private string _status;
        /// <summary>
        /// Setting contentValue to null makes the next read parse content again.
        /// </summary>
        private CXContent _contentValue;

        public string id { get; set; }
        public string type { get; set; }
        public string targetType { get; set; }
        public string docId { get; set; }
        public string creatorId { get; set; }
        public creator creator { get; set; }
        /// 内容（JSON 字符串）
        public string content { get; set; }
        public string description { get; set; }
        public DateTime createdAt { get; set; }

        /// 解析后的内容
        public CXContent contentValue
        {
            get
            {
                // Parsed once and cached, so later changes to content do not refresh it. Empty
                // content yields null, and malformed JSON throws from the getter.
                if (_contentValue == null && !string.IsNullOrEmpty(content))
                {
                    _contentValue = JsonSerializer.Deserialize<CXContent>(content);
                }
                return _contentValue;
            }
            set { _contentValue = value; }
        }

        /// 显示的头像（本地路径）
        public string avatar { get; set; }
        /// 显示的内容
        public string contentStr { get; set; }

        /// 状态：unread、read
        public string status
        {
            get { return _status; }
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                _status = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("status"));
                }
            }
        }

        /// 是否未读
        public bool isNewNotice
        {
            get { return _isNewNotice; }
            set
            {
                _isNewNotice = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isNewNotice"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
