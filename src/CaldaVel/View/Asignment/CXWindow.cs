using System.Linq;
using System.Windows.Forms;
using CaldaVel.Entity;
using CaldaVel.Utils;

namespace CaldaVel.View.Asignment
{
    /// <summary>
    /// 文稿窗口的指派信息：显示在幻灯片上方的小窗，列出被指派的成员
    /// </summary>
    public partial class CXWindow : Form
    {
        /// <summary>
        /// 文稿窗口句柄
        /// </summary>
        public int DocumentHwnd { get; set; }

        /// <summary>
        /// 文稿 id
        /// </summary>
        public string PPTID { get; set; }

        private string _listAssignUserid;

        /// <summary>
        /// 被指派成员的 id，逗号分隔
        /// </summary>
        public string ListAssignUserid
        {
            get { return _listAssignUserid; }
            set
            {
                _listAssignUserid = value;
                lblUser.Text = "指派给：" + GetUserNames(value);
            }
        }

        /// <param name="hwnd">文稿窗口句柄</param>
        /// <param name="assignedUser">被指派成员的 id，逗号分隔</param>
        public CXWindow(int hwnd, string assignedUser)
        {
            InitializeComponent();
            DocumentHwnd = hwnd;
            PPTID = PPTApp.App.ActivePresentation.Tags[ConstUtil.PPTKey];
            ListAssignUserid = assignedUser;
        }

        /// <summary>
        /// 成员 id 换成文稿成员的姓名，找不到的保留 id
        /// </summary>
        private static string GetUserNames(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return string.Empty;
            }
            var names = ids.Split(',').Select(id =>
            {
                CXUser user = NetworkUtil.UserList.FirstOrDefault(u => id.Equals(u.userId) || id.Equals(u.id));
                return user != null ? user.name : id;
            });
            return string.Join("、", names);
        }
    }
}
