using System;
using System.ComponentModel;

namespace CaldaVel.Entity
{
    /// 审阅者
    public class CXReview : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the notifying properties; writing them directly raises no
        /// PropertyChanged.
        /// </summary>
        private string _token;
        private DateTime _expiredAt;
        /// <summary>
        /// Not computed from expiredAt; whoever changes expiredAt must set this as well.
        /// </summary>
        private bool _isValidLink;

        public string id { get; set; }
        public string name { get; set; }
        public string wholeName { get; set; }
        /// 讨论数
        public int? chatNum { get; set; }

        /// 审阅链接的令牌
        public string token
        {
            get { return _token; }
            set
            {
                // Every assignment raises PropertyChanged, even with an unchanged value, so bound
                // views refresh each time.
                _token = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("token"));
                }
            }
        }

        /// 链接到期时间
        public DateTime expiredAt
        {
            get { return _expiredAt; }
            set
            {
                _expiredAt = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("expiredAt"));
                }
            }
        }

        /// 链接是否有效
        public bool isValidLink
        {
            get { return _isValidLink; }
            set
            {
                _isValidLink = value;

                // 属性发生变化了
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isValidLink"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
