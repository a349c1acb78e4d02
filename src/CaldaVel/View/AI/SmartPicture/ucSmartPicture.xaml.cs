/*
 * WPF control that shows the picture-generation web page in a WebView2 and inserts the images it
 * sends back into the active PowerPoint presentation. The constructor starts InitializeAsync,
 * which sets a user data folder, waits for the browser core and navigates. The
 * initialization-completed handler adds the user's access token cookie, tags the user agent and
 * hooks up messaging. After each navigation a style rule is injected, and "genImg" messages go to
 * WebViewUtil.InsertImage.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Web.WebView2.Core;
using System.Text.Json;

namespace CaldaVel.View.AI.SmartPicture
{
    // ucSmartPicture.xaml 的交互逻辑
    public partial class ucSmartPicture : UserControl
    {
        private static LogUtil log = new LogUtil("CaldaVel.View.AI.SmartPicture.ucSmartPicture");


        List<CXWebView> _fileList = new List<CXWebView>();
        public ucSmartPicture()
        {
            InitializeComponent();


            InitializeAsync();

        }
        private void wv2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            String baseUrl = System.Configuration.ConfigurationManager.AppSettings["CXBaseUrl"];
            // The leading dot makes the cookie apply to subdomains of the configured base,
            // including the add-ins host that InitializeAsync navigates to.
            CoreWebView2Cookie cookie = wv2.CoreWebView2.CookieManager.CreateCookie("access_token", NetworkUtil.CurrentUser.token, "." + baseUrl, "/");
            log.Info("ucSmartPicture,baseUrl=" + baseUrl);
            wv2.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);


            wv2.CoreWebView2.Settings.UserAgent += " CaldaVel";

            // Page script can reach a WebViewHost instance under the name "WebViewHost".
            wv2.CoreWebView2.AddHostObjectToScript("WebViewHost", new WebViewHost());
            wv2.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
        }

        /// <summary>
        /// 打开网页
        /// </summary>
        private async void InitializeAsync()
        {
            String baseUrl = System.Configuration.ConfigurationManager.AppSettings["CXBaseUrl"];
            String url = "https://add-ins." + baseUrl + "/office/#/aigc/picture";

            // CreationProperties only take effect if they are set before the core is created, so
            // this step comes before EnsureCoreWebView2Async.
            wv2.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties
            {
                UserDataFolder = CommonUtil.TempPath + "\\WebView2UDF"
            };
            await wv2.EnsureCoreWebView2Async();
            wv2.CoreWebView2.Navigate(url);


        }

        private void wv2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {

            AddCss();

        }

        private async void AddCss()
        {
            var style = ".vsto-none {display: none !important; }";
            // The style text is placed inside single quotes in the script, so it must not contain
            // a single quote itself.
            string script = $"var style = document.createElement('style'); style.type='text/css'; style.innerHTML = '{style}'; document.head.appendChild(style);";

            await wv2.CoreWebView2.ExecuteScriptAsync(script);

        }


        /// <summary>
        /// 接收网页消息，插入生成的图片
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            CXWebView cxWebView = null;
            Microsoft.Office.Interop.PowerPoint.Presentation presentation = PPTApp.App.ActivePresentation;
            try
            {
                // Messages must be posted as strings. Any message that fails to read, parse or
                // insert is dropped without notice.
                cxWebView = JsonSerializer.Deserialize<CXWebView>(e.TryGetWebMessageAsString());

                if(cxWebView.action == "genImg")
                {
                    WebViewUtil.InsertImage(presentation, cxWebView);
                }
            }
            catch (Exception)
            {

            }
        }

        public void ClearWebView()
        {
            try
            {
                wv2.Dispose();
            }
            catch (Exception)
            {

            }
        }
    }

}
