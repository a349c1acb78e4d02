/*
 * Switches the UI language at runtime. UpdateLanguage finds the merged resource dictionary whose
 * source path contains "<lan>.xaml" and publishes it to CommonUtil.ResourceDict. RefreshMenu then
 * copies that dictionary's strings into CXRibbon's static label fields and refreshes each ribbon
 * control. Finally the dictionary is moved to the end of the merged list and the choice is saved
 * to the executable's appSettings under "Language". RefreshMenu reads the dictionary it is given,
 * so that dictionary must be selected before it is called.
 */
using System.Configuration;
using System.Linq;
using System.Windows;
using CaldaVel.Utils;
using HandyControl.Controls;

namespace CaldaVel
{
    public partial class App
    {
        public App()
        {
            InitializeComponent();
        }

        public static void UpdateLanguage(string lan)
        {
            // The match is by substring in merge order, so lan "en" picks the first source
            // containing "en.xaml", such as "Lang/en.xaml".
            string reqLan = $"{lan}.xaml";

            var dict = Current.Resources.MergedDictionaries.FirstOrDefault(d =>
                d.Source != null && d.Source.OriginalString.Contains(reqLan));
            CommonUtil.ResourceDict = dict;
            RefreshMenu(dict);

            // Removing and re-adding places the dictionary last in MergedDictionaries. WPF
            // resolves duplicate keys from the last merged dictionary, so its strings win over
            // other language dictionaries.
            Current.Resources.MergedDictionaries.Remove(dict);
            Current.Resources.MergedDictionaries.Add(dict);

            //修改语言后将语言保存到本地，以便读取
            var config =
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key is added on the first save and overwritten after that, so the setting always
            // holds a single value.
            if (config.AppSettings.Settings["Language"] == null)
                config.AppSettings.Settings.Add("Language", lan);
            else
                config.AppSettings.Settings["Language"].Value = lan;
            // Modified mode writes only the changed sections to the .config file. RefreshSection
            // drops the cached appSettings so later reads in this process see the new language.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");

        }

        /// <summary>
        /// 改变语言刷新菜单
        /// </summary>
        /// <param name="dic"></param>
        private static void RefreshMenu(ResourceDictionary dic)
        {
            // 关联协作 菜单
            CXRibbon._cxMenu = dic["key1"].ToString();
            // Each step assigns a label field and then refreshes the control with that ConstUtil
            // id. The field is set first so the refresh picks up the new text.
            CXRibbon.RefreshControl(ConstUtil.CXMenu);
            //关联协作组
            CXRibbon._gpMy = dic["key244"].ToString();
            CXRibbon.RefreshControl(ConstUtil.GPMy);
            // 文档操作 菜单
            CXRibbon._gpDoc = dic["key2"].ToString();
            CXRibbon.RefreshControl(ConstUtil.GPDoc);
            // 协作 按钮
            CXRibbon._collaLabel = $"{dic["key3"]}\n";
            // Button labels end with "\n". Group and menu labels such as GPMy do not.
            CXRibbon.RefreshControl(ConstUtil.CollaButton);
            //同步 按钮
            CXRibbon._updateDoc = $"{dic["key4"]}\n";
            CXRibbon.RefreshControl(ConstUtil.SyncButton);

            // 审阅 按钮
            CXRibbon._reviewDoc = $"{dic["key6"]}\n";
            CXRibbon.RefreshControl(ConstUtil.ReviewDocButton);

            // 分享 按钮
            CXRibbon._share = $"{dic["key7"]}\n";
            CXRibbon.RefreshControl(ConstUtil.ShareButton);

            // 版本管理组
            CXRibbon._gpVersion = dic["key172"].ToString();
            CXRibbon.RefreshControl(ConstUtil.GPVersion);
            dic["key8"].ToString();
            // These two labels are literals rather than dictionary lookups, so they stay the same
            // whatever language is chosen.
            CXRibbon._versionLabel = "未上传\n";
            CXRibbon.RefreshControl(ConstUtil.VersionButton);
            CXRibbon._teamworkerLabel = "未指派\n";
            CXRibbon.RefreshControl(ConstUtil.MenuTeamworker);
            CXRibbon._statusLabel = $"{dic["key10"]}";
            CXRibbon.RefreshControl(ConstUtil.MenuStatus);
            CXRibbon._wzt = $"{dic["key254"]}";
            CXRibbon.RefreshControl(ConstUtil.WztButton);
            CXRibbon._dcl = $"{dic["key255"]}";
            CXRibbon.RefreshControl(ConstUtil.DclButton);
            CXRibbon._jxz = $"{dic["key256"]}";
            CXRibbon.RefreshControl(ConstUtil.JxzButton);
            CXRibbon._ywc = $"{dic["key257"]}";
            CXRibbon.RefreshControl(ConstUtil.YwcButton);


            // AI助手 菜单
            CXRibbon._chatLabel = $"{dic["key11"]}\n";
            CXRibbon.RefreshControl(ConstUtil.ChatButton);
            // The AI group caption is read from key259, separately from the chat button label
            // above it.
            CXRibbon._gpAI = dic["key259"].ToString();
            CXRibbon.RefreshControl(ConstUtil.GPAI);
            // 生成ppt 按钮
            CXRibbon._genPPT = $"{dic["key12"]}\n";
            CXRibbon.RefreshControl(ConstUtil.GenPPTButton);
            // AI 优化文本 按钮
            CXRibbon._optimizeContent = $"{dic["key13"]}\n";
            CXRibbon.RefreshControl(ConstUtil.SmartPictureButton);

            // 工具菜单
            CXRibbon._gpTool = dic["key262"].ToString();
            CXRibbon.RefreshControl(ConstUtil.GPTool);
            // 按页拆分 按钮
            CXRibbon._splitSlide = $"{dic["key15"]}\n";
            CXRibbon.RefreshControl(ConstUtil.SplitSlideButton);

            // Like the other group captions, the About group label is assigned without a trailing
            // newline.
            CXRibbon._gpAbout = dic["key265"].ToString();
            CXRibbon.RefreshControl(ConstUtil.GPAbout);

            // 公告 按钮
            CXRibbon._noticeLabel = $"{dic["key16"]}\n";
            CXRibbon.RefreshControl(ConstUtil.NoticeButton);

            // 关于我们
            CXRibbon._about = $"{dic["key18"]}";
            // Entries from here to the end are menu items, so their labels have no "\n" suffix.
            CXRibbon.RefreshControl(ConstUtil.MenuAbout);
            //  版本更新 菜单
            CXRibbon._softUpdate = $"{dic["key19"]}";
            CXRibbon.RefreshControl(ConstUtil.UpdateButton);
            // 帮助中心 菜单
            CXRibbon._helpCenter = $"{dic["key20"]}";
            CXRibbon.RefreshControl(ConstUtil.HelpCenterButton);
            //  问题反馈 菜单
            CXRibbon._feedback = $"{dic["key21"]}";
            CXRibbon.RefreshControl(ConstUtil.FeedbackButton);
        }
    }
}
