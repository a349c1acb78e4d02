namespace CaldaVel
{
    using CaldaVel.Utils;
    using Microsoft.Office.Core;
    using Microsoft.Office.Tools.Ribbon;

    partial class CXMenu : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        public CXMenu()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.pridevelTab = this.Factory.CreateRibbonTab();
            this.gpAccount = this.Factory.CreateRibbonGroup();
            this.btnLogin = this.Factory.CreateRibbonButton();
            this.mnuMyCX = this.Factory.CreateRibbonMenu();
            this.btnLogout = this.Factory.CreateRibbonButton();
            this.group1 = this.Factory.CreateRibbonGroup();
            this.btnDoc = this.Factory.CreateRibbonButton();
            this.btnSuperDoc = this.Factory.CreateRibbonToggleButton();
            this.btnAllDoc = this.Factory.CreateRibbonToggleButton();
            this.btnSharedDoc = this.Factory.CreateRibbonToggleButton();
            this.btnUpdateDoc = this.Factory.CreateRibbonButton();
            this.group2 = this.Factory.CreateRibbonGroup();
            this.btnColla = this.Factory.CreateRibbonToggleButton();
            this.btnInvite = this.Factory.CreateRibbonButton();
            this.tbMyInvite = this.Factory.CreateRibbonToggleButton();
            this.mnuTeamworker = this.Factory.CreateRibbonMenu();
            this.tbUnAssign = this.Factory.CreateRibbonToggleButton();
            this.group3 = this.Factory.CreateRibbonGroup();
            this.mnuStatus = this.Factory.CreateRibbonMenu();
            this.tbWzt = this.Factory.CreateRibbonToggleButton();
            this.tbDcl = this.Factory.CreateRibbonToggleButton();
            this.tbJxz = this.Factory.CreateRibbonToggleButton();
            this.tbYwc = this.Factory.CreateRibbonToggleButton();
            this.btnSlideStatus = this.Factory.CreateRibbonButton();
            this.btnStatusNone = this.Factory.CreateRibbonToggleButton();
            this.btnStatusTodo = this.Factory.CreateRibbonToggleButton();
            this.btnStatusDoing = this.Factory.CreateRibbonToggleButton();
            this.btnStatusDone = this.Factory.CreateRibbonToggleButton();
            this.btnWzt = this.Factory.CreateRibbonButton();
            this.btnDcl = this.Factory.CreateRibbonButton();
            this.btnJxz = this.Factory.CreateRibbonButton();
            this.btnYwc = this.Factory.CreateRibbonButton();
            this.gpColl = this.Factory.CreateRibbonGroup();
            this.mnuPostion = this.Factory.CreateRibbonMenu();
            this.tbZan = this.Factory.CreateRibbonToggleButton();
            this.tbYi = this.Factory.CreateRibbonToggleButton();
            this.tbWa = this.Factory.CreateRibbonToggleButton();
            this.tbZha = this.Factory.CreateRibbonToggleButton();
            this.tbBang = this.Factory.CreateRibbonToggleButton();
            this.btnZan = this.Factory.CreateRibbonButton();
            this.btnYi = this.Factory.CreateRibbonButton();
            this.btnWa = this.Factory.CreateRibbonButton();
            this.btnZha = this.Factory.CreateRibbonButton();
            this.btnBang = this.Factory.CreateRibbonButton();
            this.group4 = this.Factory.CreateRibbonGroup();
            this.btnVersion = this.Factory.CreateRibbonToggleButton();
            this.btnUploadSlides = this.Factory.CreateRibbonToggleButton();
            this.btnUploadSelSlide = this.Factory.CreateRibbonButton();
            this.btnUploadAllSlide = this.Factory.CreateRibbonButton();
            this.btnChat = this.Factory.CreateRibbonToggleButton();
            this.groupStart = this.Factory.CreateRibbonGroup();
            this.btnPlay = this.Factory.CreateRibbonButton();
            this.btnPlayMode = this.Factory.CreateRibbonToggleButton();
            this.groupShare = this.Factory.CreateRibbonGroup();
            this.btnShare = this.Factory.CreateRibbonButton();
            this.gpNotice = this.Factory.CreateRibbonGroup();
            this.btnNotice = this.Factory.CreateRibbonToggleButton();
            this.btnHelp = this.Factory.CreateRibbonButton();
            this.btnHelpCenter = this.Factory.CreateRibbonButton();
            this.btnFeedback = this.Factory.CreateRibbonButton();
            this.btnJoinUserGroup = this.Factory.CreateRibbonButton();
            this.gpTip = this.Factory.CreateRibbonGroup();
            this.btnUpdate = this.Factory.CreateRibbonButton();
            this.btnUpgrade = this.Factory.CreateRibbonButton();
            // 
            // pridevelTab
            // 
            this.pridevelTab.Groups.Add(this.gpAccount);
            this.pridevelTab.Groups.Add(this.group1);
            this.pridevelTab.Groups.Add(this.group2);
            this.pridevelTab.Groups.Add(this.group3);
            this.pridevelTab.Groups.Add(this.gpColl);
            this.pridevelTab.Groups.Add(this.group4);
            this.pridevelTab.Groups.Add(this.groupStart);
            this.pridevelTab.Groups.Add(this.groupShare);
            this.pridevelTab.Groups.Add(this.gpNotice);
            this.pridevelTab.Groups.Add(this.gpTip);
            this.pridevelTab.Label = "彩漩";
            this.pridevelTab.Name = "pridevelTab";
            // 
            // gpAccount
            // 
            this.gpAccount.Items.Add(this.btnLogin);
            this.gpAccount.Items.Add(this.mnuMyCX);
            this.gpAccount.Label = "账号";
            this.gpAccount.Name = "gpAccount";
            // 
            // btnLogin
            // 
            this.btnLogin.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnLogin.Image = global::CaldaVel.Properties.Resources.login;
            this.btnLogin.Label = "登录";
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.ShowImage = true;
            this.btnLogin.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnLogin_Click);
            // 
            // mnuMyCX
            // 
            this.mnuMyCX.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.mnuMyCX.Visible = false;
            this.mnuMyCX.SuperTip = "我的彩漩";
            this.mnuMyCX.Image = global::CaldaVel.Properties.Resources.avatar;
            this.mnuMyCX.Items.Add(this.btnLogout);
            this.mnuMyCX.Label = "我的\n";
            this.mnuMyCX.Name = "mnuMyCX";
            this.mnuMyCX.ShowImage = true;
            // 
            // btnLogout
            // 
            this.btnLogout.Image = global::CaldaVel.Properties.Resources.logout;
            this.btnLogout.Label = "退出登录";
            this.btnLogout.Name = "btnLogout";
            this.btnLogout.ShowImage = true;
            this.btnLogout.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnLogout_Click);
            // 
            // group1
            // 
            this.group1.Items.Add(this.btnDoc);
            this.group1.Items.Add(this.btnSuperDoc);
            this.group1.Items.Add(this.btnAllDoc);
            this.group1.Items.Add(this.btnSharedDoc);
            this.group1.Items.Add(this.btnUpdateDoc);
            this.group1.Label = "文稿";
            this.group1.Name = "group1";
            // 
            // btnDoc
            // 
            this.btnDoc.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnDoc.SuperTip = "将当前文稿上传到彩漩";
            this.btnDoc.Image = global::CaldaVel.Properties.Resources.updateDoc;
            this.btnDoc.Label = "上传文稿";
            this.btnDoc.Name = "btnDoc";
            this.btnDoc.ShowImage = true;
            this.btnDoc.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnDoc_Click);
            // 
            // btnSuperDoc
            // 
            this.btnSuperDoc.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnSuperDoc.Image = global::CaldaVel.Properties.Resources.SuperDoc;
            this.btnSuperDoc.Label = "协作文稿\n";
            this.btnSuperDoc.Name = "btnSuperDoc";
            this.btnSuperDoc.ShowImage = true;
            this.btnSuperDoc.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSuperDoc_Click);
            // 
            // btnAllDoc
            // 
            this.btnAllDoc.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnAllDoc.Image = global::CaldaVel.Properties.Resources.search;
            this.btnAllDoc.Label = "全部文稿\n";
            this.btnAllDoc.Name = "btnAllDoc";
            this.btnAllDoc.ShowImage = true;
            this.btnAllDoc.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAllDoc_Click);
            // 
            // btnSharedDoc
            // 
            this.btnSharedDoc.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnSharedDoc.Image = global::CaldaVel.Properties.Resources.share;
            this.btnSharedDoc.Label = "共享文稿\n";
            this.btnSharedDoc.Name = "btnSharedDoc";
            this.btnSharedDoc.ShowImage = true;
            this.btnSharedDoc.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSharedDoc_Click);
            // 
            // btnUpdateDoc
            // 
            this.btnUpdateDoc.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnUpdateDoc.Image = global::CaldaVel.Properties.Resources.updateDoc;
            this.btnUpdateDoc.Label = "同步文稿\n";
            this.btnUpdateDoc.Name = "btnUpdateDoc";
            this.btnUpdateDoc.ShowImage = true;
            this.btnUpdateDoc.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnUpdateDoc_Click);
            // 
            // group2
            // 
            this.group2.Items.Add(this.btnColla);
            this.group2.Items.Add(this.btnInvite);
            this.group2.Items.Add(this.tbMyInvite);
            this.group2.Items.Add(this.mnuTeamworker);
            this.group2.Label = "协作";
            this.group2.Name = "group2";
            // 
            // btnColla
            // 
            this.btnColla.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnColla.Image = global::CaldaVel.Properties.Resources.colla;
            this.btnColla.Label = "待办\n";
            this.btnColla.Name = "btnColla";
            this.btnColla.ShowImage = true;
            this.btnColla.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnColla_Click);
            // 
            // btnInvite
            // 
            this.btnInvite.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnInvite.Image = global::CaldaVel.Properties.Resources.invite;
            this.btnInvite.Label = "文稿成员\n";
            this.btnInvite.Name = "btnInvite";
            this.btnInvite.ShowImage = true;
            this.btnInvite.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnInvite_Click);
            // 
            // tbMyInvite
            // 
            this.tbMyInvite.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.tbMyInvite.Image = global::CaldaVel.Properties.Resources.addMember;
            this.tbMyInvite.Label = "邀请成员\n";
            this.tbMyInvite.Name = "tbMyInvite";
            this.tbMyInvite.ShowImage = true;
            this.tbMyInvite.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbMyInvite_Click);
            // 
            // mnuTeamworker
            // 
            this.mnuTeamworker.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.mnuTeamworker.Enabled = false;
            this.mnuTeamworker.Dynamic = true;
            this.mnuTeamworker.Image = global::CaldaVel.Properties.Resources.assign;
            this.mnuTeamworker.Items.Add(this.tbUnAssign);
            this.mnuTeamworker.Label = "指派\n";
            this.mnuTeamworker.Name = "mnuTeamworker";
            this.mnuTeamworker.ShowImage = true;
            // 
            // tbUnAssign
            // 
            this.tbUnAssign.Tag = "F";
            this.tbUnAssign.Image = global::CaldaVel.Properties.Resources.unAssign;
            this.tbUnAssign.Label = "取消指派";
            this.tbUnAssign.Name = "tbUnAssign";
            this.tbUnAssign.ShowImage = true;
            this.tbUnAssign.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbAssignUser_Click);
            // 
            // group3
            // 
            this.group3.Items.Add(this.mnuStatus);
            this.group3.Items.Add(this.btnSlideStatus);
            this.group3.Items.Add(this.btnStatusNone);
            this.group3.Items.Add(this.btnStatusTodo);
            this.group3.Items.Add(this.btnStatusDoing);
            this.group3.Items.Add(this.btnStatusDone);
            this.group3.Items.Add(this.btnWzt);
            this.group3.Items.Add(this.btnDcl);
            this.group3.Items.Add(this.btnJxz);
            this.group3.Items.Add(this.btnYwc);
            this.group3.Label = "状态";
            this.group3.Name = "group3";
            // 
            // mnuStatus
            // 
            this.mnuStatus.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.mnuStatus.Image = global::CaldaVel.Properties.Resources.status;
            this.mnuStatus.Items.Add(this.tbWzt);
            this.mnuStatus.Items.Add(this.tbDcl);
            this.mnuStatus.Items.Add(this.tbJxz);
            this.mnuStatus.Items.Add(this.tbYwc);
            this.mnuStatus.Label = "状态\n";
            this.mnuStatus.Name = "mnuStatus";
            this.mnuStatus.ShowImage = true;
            // 
            // tbWzt
            // 
            this.tbWzt.Image = global::CaldaVel.Properties.Resources.snone;
            this.tbWzt.Label = "无状态";
            this.tbWzt.Name = "tbWzt";
            this.tbWzt.ShowImage = true;
            this.tbWzt.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbWzt_Click);
            // 
            // tbDcl
            // 
            this.tbDcl.Image = global::CaldaVel.Properties.Resources.stodo;
            this.tbDcl.Label = "待处理";
            this.tbDcl.Name = "tbDcl";
            this.tbDcl.ShowImage = true;
            this.tbDcl.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbDcl_Click);
            // 
            // tbJxz
            // 
            this.tbJxz.Image = global::CaldaVel.Properties.Resources.sdoing;
            this.tbJxz.Label = "进行中";
            this.tbJxz.Name = "tbJxz";
            this.tbJxz.ShowImage = true;
            this.tbJxz.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbJxz_Click);
            // 
            // tbYwc
            // 
            this.tbYwc.Image = global::CaldaVel.Properties.Resources.sdone;
            this.tbYwc.Label = "已完成";
            this.tbYwc.Name = "tbYwc";
            this.tbYwc.ShowImage = true;
            this.tbYwc.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbYwc_Click);
            // 
            // btnSlideStatus
            // 
            this.btnSlideStatus.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnSlideStatus.Image = global::CaldaVel.Properties.Resources.none;
            this.btnSlideStatus.Label = "页面状态\n";
            this.btnSlideStatus.Name = "btnSlideStatus";
            this.btnSlideStatus.ShowImage = true;
            // 
            // btnStatusNone
            // 
            this.btnStatusNone.Image = global::CaldaVel.Properties.Resources.snone;
            this.btnStatusNone.Label = "无状态";
            this.btnStatusNone.Name = "btnStatusNone";
            this.btnStatusNone.ShowImage = true;
            this.btnStatusNone.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnStatusNone_Click);
            // 
            // btnStatusTodo
            // 
            this.btnStatusTodo.Image = global::CaldaVel.Properties.Resources.stodo;
            this.btnStatusTodo.Label = "待处理";
            this.btnStatusTodo.Name = "btnStatusTodo";
            this.btnStatusTodo.ShowImage = true;
            this.btnStatusTodo.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnStatusTodo_Click);
            // 
            // btnStatusDoing
            // 
            this.btnStatusDoing.Image = global::CaldaVel.Properties.Resources.sdoing;
            this.btnStatusDoing.Label = "进行中";
            this.btnStatusDoing.Name = "btnStatusDoing";
            this.btnStatusDoing.ShowImage = true;
            this.btnStatusDoing.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnStatusDoing_Click);
            // 
            // btnStatusDone
            // 
            this.btnStatusDone.Image = global::CaldaVel.Properties.Resources.sdone;
            this.btnStatusDone.Label = "已完成";
            this.btnStatusDone.Name = "btnStatusDone";
            this.btnStatusDone.ShowImage = true;
            this.btnStatusDone.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnStatusDone_Click);
            // 
            // btnWzt
            // 
            this.btnWzt.Visible = false;
            this.btnWzt.Image = global::CaldaVel.Properties.Resources.none;
            this.btnWzt.Label = "无状态";
            this.btnWzt.Name = "btnWzt";
            this.btnWzt.ShowImage = true;
            // 
            // btnDcl
            // 
            this.btnDcl.Visible = false;
            this.btnDcl.Image = global::CaldaVel.Properties.Resources.todo;
            this.btnDcl.Label = "待处理";
            this.btnDcl.Name = "btnDcl";
            this.btnDcl.ShowImage = true;
            // 
            // btnJxz
            // 
            this.btnJxz.Visible = false;
            this.btnJxz.Image = global::CaldaVel.Properties.Resources.doing;
            this.btnJxz.Label = "进行中";
            this.btnJxz.Name = "btnJxz";
            this.btnJxz.ShowImage = true;
            // 
            // btnYwc
            // 
            this.btnYwc.Visible = false;
            this.btnYwc.Image = global::CaldaVel.Properties.Resources.done;
            this.btnYwc.Label = "已完成";
            this.btnYwc.Name = "btnYwc";
            this.btnYwc.ShowImage = true;
            // 
            // gpColl
            // 
            this.gpColl.Items.Add(this.mnuPostion);
            this.gpColl.Items.Add(this.btnZan);
            this.gpColl.Items.Add(this.btnYi);
            this.gpColl.Items.Add(this.btnWa);
            this.gpColl.Items.Add(this.btnZha);
            this.gpColl.Items.Add(this.btnBang);
            this.gpColl.Label = "表态";
            this.gpColl.Name = "gpColl";
            // 
            // mnuPostion
            // 
            this.mnuPostion.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.mnuPostion.Image = global::CaldaVel.Properties.Resources.position;
            this.mnuPostion.Items.Add(this.tbZan);
            this.mnuPostion.Items.Add(this.tbYi);
            this.mnuPostion.Items.Add(this.tbWa);
            this.mnuPostion.Items.Add(this.tbZha);
            this.mnuPostion.Items.Add(this.tbBang);
            this.mnuPostion.Label = "表态";
            this.mnuPostion.Name = "mnuPostion";
            this.mnuPostion.ShowImage = true;
            // 
            // tbZan
            // 
            this.tbZan.Tag = ConstUtil.Good;
            this.tbZan.Image = global::CaldaVel.Properties.Resources.szan;
            this.tbZan.Label = "赞";
            this.tbZan.Name = "tbZan";
            this.tbZan.ShowImage = true;
            this.tbZan.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbZan_Click);
            // 
            // tbYi
            // 
            this.tbYi.Tag = ConstUtil.Thinking;
            this.tbYi.Image = global::CaldaVel.Properties.Resources.syi;
            this.tbYi.Label = "疑";
            this.tbYi.Name = "tbYi";
            this.tbYi.ShowImage = true;
            this.tbYi.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbYi_Click);
            // 
            // tbWa
            // 
            this.tbWa.Tag = ConstUtil.Like;
            this.tbWa.Image = global::CaldaVel.Properties.Resources.swa;
            this.tbWa.Label = "哇";
            this.tbWa.Name = "tbWa";
            this.tbWa.ShowImage = true;
            this.tbWa.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbWa_Click);
            // 
            // tbZha
            // 
            this.tbZha.Tag = ConstUtil.Celebrate;
            this.tbZha.Image = global::CaldaVel.Properties.Resources.szha;
            this.tbZha.Label = "炸";
            this.tbZha.Name = "tbZha";
            this.tbZha.ShowImage = true;
            this.tbZha.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbZha_Click);
            // 
            // tbBang
            // 
            this.tbBang.Tag = ConstUtil.Applause;
            this.tbBang.Image = global::CaldaVel.Properties.Resources.sbang;
            this.tbBang.Label = "棒";
            this.tbBang.Name = "tbBang";
            this.tbBang.ShowImage = true;
            this.tbBang.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tbBang_Click);
            // 
            // btnZan
            // 
            this.btnZan.Tag = ConstUtil.Good;
            this.btnZan.Visible = false;
            this.btnZan.Image = global::CaldaVel.Properties.Resources.zan;
            this.btnZan.Label = "赞";
            this.btnZan.Name = "btnZan";
            this.btnZan.ShowImage = true;
            this.btnZan.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnZan_Click);
            // 
            // btnYi
            // 
            this.btnYi.Tag = ConstUtil.Thinking;
            this.btnYi.Visible = false;
            this.btnYi.Image = global::CaldaVel.Properties.Resources.yi;
            this.btnYi.Label = "疑";
            this.btnYi.Name = "btnYi";
            this.btnYi.ShowImage = true;
            this.btnYi.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnYi_Click);
            // 
            // btnWa
            // 
            this.btnWa.Tag = ConstUtil.Like;
            this.btnWa.Visible = false;
            this.btnWa.Image = global::CaldaVel.Properties.Resources.wa;
            this.btnWa.Label = "哇";
            this.btnWa.Name = "btnWa";
            this.btnWa.ShowImage = true;
            this.btnWa.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnWa_Click);
            // 
            // btnZha
            // 
            this.btnZha.Tag = ConstUtil.Celebrate;
            this.btnZha.Visible = false;
            this.btnZha.Image = global::CaldaVel.Properties.Resources.zha;
            this.btnZha.Label = "炸";
            this.btnZha.Name = "btnZha";
            this.btnZha.ShowImage = true;
            this.btnZha.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnZha_Click);
            // 
            // btnBang
            // 
            this.btnBang.Tag = ConstUtil.Applause;
            this.btnBang.Visible = false;
            this.btnBang.Image = global::CaldaVel.Properties.Resources.bang;
            this.btnBang.Label = "棒";
            this.btnBang.Name = "btnBang";
            this.btnBang.ShowImage = true;
            this.btnBang.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnBang_Click);
            // 
            // group4
            // 
            this.group4.Items.Add(this.btnVersion);
            this.group4.Items.Add(this.btnUploadSlides);
            this.group4.Items.Add(this.btnUploadSelSlide);
            this.group4.Items.Add(this.btnUploadAllSlide);
            this.group4.Items.Add(this.btnChat);
            this.group4.Label = "版本";
            this.group4.Name = "group4";
            // 
            // btnVersion
            // 
            this.btnVersion.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnVersion.Image = global::CaldaVel.Properties.Resources.version;
            this.btnVersion.Label = "版本\n";
            this.btnVersion.Name = "btnVersion";
            this.btnVersion.ShowImage = true;
            this.btnVersion.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnVersion_Click);
            // 
            // btnUploadSlides
            // 
            this.btnUploadSlides.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnUploadSlides.Image = global::CaldaVel.Properties.Resources.uploadVersion;
            this.btnUploadSlides.Label = "上传版本\n";
            this.btnUploadSlides.Name = "btnUploadSlides";
            this.btnUploadSlides.ShowImage = true;
            this.btnUploadSlides.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnUploadSlides_Click);
            // 
            // btnUploadSelSlide
            // 
            this.btnUploadSelSlide.Image = global::CaldaVel.Properties.Resources.uploadSelSlides;
            this.btnUploadSelSlide.Label = "上传选中页";
            this.btnUploadSelSlide.Name = "btnUploadSelSlide";
            this.btnUploadSelSlide.ShowImage = true;
            this.btnUploadSelSlide.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnUploadSelSlide_Click);
            // 
            // btnUploadAllSlide
            // 
            this.btnUploadAllSlide.Image = global::CaldaVel.Properties.Resources.uploadCurSlide;
            this.btnUploadAllSlide.Label = "上传全部页";
            this.btnUploadAllSlide.Name = "btnUploadAllSlide";
            this.btnUploadAllSlide.ShowImage = true;
            this.btnUploadAllSlide.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnUploadAllSlide_Click);
            // 
            // btnChat
            // 
            this.btnChat.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnChat.Image = global::CaldaVel.Properties.Resources.discuss;
            this.btnChat.Label = "讨论\n";
            this.btnChat.Name = "btnChat";
            this.btnChat.ShowImage = true;
            this.btnChat.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnChat_Click);
            // 
            // groupStart
            // 
            this.groupStart.Items.Add(this.btnPlay);
            this.groupStart.Items.Add(this.btnPlayMode);
            this.groupStart.Label = "播放";
            this.groupStart.Name = "groupStart";
            // 
            // btnPlay
            // 
            this.btnPlay.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnPlay.SuperTip = "通过彩漩播放";
            this.btnPlay.Image = global::CaldaVel.Properties.Resources.play;
            this.btnPlay.Label = "播放\n";
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.ShowImage = true;
            this.btnPlay.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnPlay_Click);
            // 
            // btnPlayMode
            // 
            this.btnPlayMode.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnPlayMode.Image = global::CaldaVel.Properties.Resources.play;
            this.btnPlayMode.Label = "预览\n";
            this.btnPlayMode.Name = "btnPlayMode";
            this.btnPlayMode.ShowImage = true;
            this.btnPlayMode.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnPlayMode_Click);
            // 
            // groupShare
            // 
            this.groupShare.Items.Add(this.btnShare);
            this.groupShare.Label = "分享";
            this.groupShare.Name = "groupShare";
            // 
            // btnShare
            // 
            this.btnShare.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnShare.SuperTip = "通过彩漩分享";
            this.btnShare.Image = global::CaldaVel.Properties.Resources.share;
            this.btnShare.Label = "分享\n";
            this.btnShare.Name = "btnShare";
            this.btnShare.ShowImage = true;
            this.btnShare.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnShare_Click);
            // 
            // gpNotice
            // 
            this.gpNotice.Items.Add(this.btnNotice);
            this.gpNotice.Items.Add(this.btnHelp);
            this.gpNotice.Items.Add(this.btnHelpCenter);
            this.gpNotice.Items.Add(this.btnFeedback);
            this.gpNotice.Items.Add(this.btnJoinUserGroup);
            this.gpNotice.Label = "通知";
            this.gpNotice.Name = "gpNotice";
            // 
            // btnNotice
            // 
            this.btnNotice.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnNotice.Image = global::CaldaVel.Properties.Resources.notice;
            this.btnNotice.Label = "通知\n";
            this.btnNotice.Name = "btnNotice";
            this.btnNotice.ShowImage = true;
            this.btnNotice.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnNotice_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.Image = global::CaldaVel.Properties.Resources.help;
            this.btnHelp.Label = "帮助";
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.ShowImage = true;
            this.btnHelp.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnHelp_Click);
            // 
            // btnHelpCenter
            // 
            this.btnHelpCenter.Image = global::CaldaVel.Properties.Resources.helpCenter;
            this.btnHelpCenter.Label = "帮助中心";
            this.btnHelpCenter.Name = "btnHelpCenter";
            this.btnHelpCenter.ShowImage = true;
            this.btnHelpCenter.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnHelpCenter_Click);
            // 
            // btnFeedback
            // 
            this.btnFeedback.Image = global::CaldaVel.Properties.Resources.feedBack;
            this.btnFeedback.Label = "产品反馈";
            this.btnFeedback.Name = "btnFeedback";
            this.btnFeedback.ShowImage = true;
            this.btnFeedback.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnFeedback_Click);
            // 
            // btnJoinUserGroup
            // 
            this.btnJoinUserGroup.Image = global::CaldaVel.Properties.Resources.callCenter;
            this.btnJoinUserGroup.Label = "客服";
            this.btnJoinUserGroup.Name = "btnJoinUserGroup";
            this.btnJoinUserGroup.ShowImage = true;
            this.btnJoinUserGroup.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnJoinUserGroup_Click);
            // 
            // gpTip
            // 
            this.gpTip.Items.Add(this.btnUpdate);
            this.gpTip.Items.Add(this.btnUpgrade);
            this.gpTip.Label = "更新";
            this.gpTip.Name = "gpTip";
            this.gpTip.Visible = false;
            // 
            // btnUpdate
            // 
            this.btnUpdate.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnUpdate.Visible = false;
            this.btnUpdate.SuperTip = "发现新版本，点击查看";
            this.btnUpdate.Image = global::CaldaVel.Properties.Resources.update1;
            this.btnUpdate.Label = "软件更新\n";
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.ShowImage = true;
            this.btnUpdate.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnUpdate_Click);
            // 
            // btnUpgrade
            // 
            this.btnUpgrade.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            this.btnUpgrade.Image = global::CaldaVel.Properties.Resources.update;
            this.btnUpgrade.Label = "检查更新\n";
            this.btnUpgrade.Name = "btnUpgrade";
            this.btnUpgrade.ShowImage = true;
            // 
            // CXMenu
            // 
            this.Name = "CXMenu";
            this.RibbonType = "Microsoft.PowerPoint.Presentation";
            this.Tabs.Add(this.pridevelTab);
        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnLogin;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu mnuMyCX;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnLogout;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnDoc;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnSuperDoc;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnAllDoc;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnSharedDoc;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnUpdateDoc;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnColla;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnInvite;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbMyInvite;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu mnuTeamworker;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbUnAssign;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu mnuStatus;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbWzt;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbDcl;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbJxz;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbYwc;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSlideStatus;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnStatusNone;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnStatusTodo;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnStatusDoing;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnStatusDone;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnWzt;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnDcl;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnJxz;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnYwc;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu mnuPostion;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbZan;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbYi;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbWa;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbZha;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tbBang;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnZan;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnYi;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnWa;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnZha;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnBang;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnVersion;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnUploadSlides;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnUploadSelSlide;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnUploadAllSlide;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnChat;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupStart;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnPlay;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnPlayMode;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupShare;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnShare;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnNotice;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnHelp;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnHelpCenter;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnFeedback;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnJoinUserGroup;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup gpTip;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnUpdate;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnUpgrade;
    }
}
