/*
 * Holds a user or space member with account, membership, quota and current-space fields. Only
 * isOwnerLogin, isAdminLogin, isDisabled and selIndex raise PropertyChanged. Every other property,
 * including isOwner and isAdded, changes silently, so bound views showing the derived isNotOwner
 * and isNotAdded do not refresh either.
 */
using CaldaVel.Utils;

using System;
using System.ComponentModel;

namespace CaldaVel.Entity
{
    public class CXUser: INotifyPropertyChanged
    {
		private bool _isOwnerLogin = false;
		private bool _isAdminLogin = false;
		private bool _isDisabled = false;

		/// <summary>
		/// name, wholeName, mobile, role, status and token start empty rather than null; the
		/// remaining strings start null.
		/// </summary>
		public string name { get; set; } = string.Empty;
        public string wholeName { get; set; } = string.Empty;
        public string mobile { get; set; } = string.Empty;
        public string role { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
        public string token { get; set; } = string.Empty;
        public string avatar { get; set; }
        public string memberAvatar { get; set; }
        public string memberName { get; set; }
        public string memberStatus { get; set; }
        public bool isActivated { get; set; }
        public string id { get; set; }
        public string isDeleted { get; set; }
        public pptUser user { get; set; }
        public pptUser invitee { get; set; }
        public bool isOwner { get; set; }
        public string type { get; set; }

		public bool isNotOwner
		{
			get { return isOwner == false; }
		}

		public bool isOwnerLogin
		{
			get { return _isOwnerLogin; }
			set
			{
				_isOwnerLogin = value;

				// 属性发生变化了
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("isOwnerLogin"));
				}
			}
		}

		public bool isAdminLogin
		{
			get { return _isAdminLogin; }
			set
			{
				_isAdminLogin = value;

				// 属性发生变化了
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("isAdminLogin"));
				}
			}
		}

		public bool isDisabled
		{
			get { return _isDisabled; }
			set
			{
				_isDisabled = value;

				// 属性发生变化了
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("isDisabled"));
				}
			}
		}
		public string userId { get; set; }

		private int _selIndex;
		/// <summary>
		/// Each set raises selIndex, even when the index is unchanged.
		/// </summary>
		public int selIndex
		{
			get { return _selIndex; }
			set
			{
				_selIndex = value;

				// 属性发生变化了
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("selIndex"));
				}
			}
		}

		public int maxDocsNum { get; set; }
		public int usedDocsNum { get; set; }
		public bool isAdded { get; set; }
		/// <summary>
		/// The setter discards the value, so assigning isNotAdded has no effect; change isAdded
		/// instead.
		/// </summary>
		public bool isNotAdded { get { return !isAdded; } set { } }
		public int superDocNumPerMonth { get; set; }
		public int superDocNumLeft { get; set; }
		public int maxPerDocSizeMB { get; set; }
        /// <summary>
        /// Disk use is in KB while the limit is in MB, so convert one before comparing the two.
        /// </summary>
        public int usedDiskKB { get; set; }
        public int maxDiskMB { get; set; }
		public bool isPro
		{
			get
			{
				// type defaults to null and must be set first, because a null type throws here.
				// Only the exact ConstUtil.Personal value gives false; any other value, including
				// an empty string, gives true.
				if (type.Equals(ConstUtil.Personal))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		public bool selected { get; set; }
		public DateTime createdAt { get; set; }
		public string curSpaceId { get; set; }
		public string curDocSpaceId { get; set; }
        /// 个人空间 或者 团队空间
		public string curSpaceType { get; set; }
        /// 资料库类型：个人空间 或者 团队空间
		public string curDocSpaceType { get; set; }
        /// 格者AI可用次数
        public int zaldanoAITimes { get; set; }
        public Auth auth { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
