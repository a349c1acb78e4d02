/*
 * Runs a login control hosted inside a WinForms form. It offers phone-number login or registration
 * with an SMS code, QR-code scan login, binding a phone to a scan-login account that has no mobile
 * number, and activation-code entry for registrations that come back unactivated. Each stage is a
 * panel (spCode, spWebChat, spBindPhone, spActiveCode, spLoad), and the handlers move between
 * stages by toggling panel visibility. One DispatcherTimer, the counter cnt and the field btn
 * drive the resend countdown for both code buttons. The reply to a code request sets
 * registeredUser, which then decides whether UserNameLogin logs in or registers. Every successful
 * path saves the user, sets UserUtil.IsLogin, fills the avatar and then calls
 * CommonUtil.CloseWindowForm.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CaldaVel.View.Login
{
    public partial class ucLogin : UserControl
    {
        /// <summary>
        /// Host form passed to the constructor; GetWechatUser resizes its ClientSize for the
        /// bind-phone stage, and UserControl_MouseDown passes it to CommonUtil.MoveForm for
        /// dragging.
        /// </summary>
        private System.Windows.Forms.Form parent;
        /// <summary>
        /// 记录窗体客户区原始大小
        /// </summary>
        private System.Drawing.Size originalSize;

        /// <summary>
        /// Captured in the constructor from the creating thread; RefreshQRCode checks against it to
        /// decide whether it must marshal onto that thread.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }
        /// <summary>
        /// Cancelled by btnJumpCode_Click to stop LoadQRCode polling; btnJumpWebChat_Click replaces
        /// it before each new poll, because a cancelled source stays cancelled.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        /// <summary>
        /// A width of 0 means the bind-phone size has not been computed yet; after the first
        /// computation the cached size is reused.
        /// </summary>
        private System.Drawing.Size bindPhoneSize = new System.Drawing.Size(0, 0);

        /// <summary>
        /// Filled with each URL seen by wb_Navigating and cleared by RefreshQRCode.
        /// </summary>
        System.Collections.ArrayList addressList = new System.Collections.ArrayList();

        /// <summary>
        /// Account id from a registration reply; btnSubmit_Click sends it with the activation code.
        /// </summary>
        private string userId;
        private string url = "";
        private string webChatToken;
        private string codeUrl = "";
        /// <summary>
        /// The code button that last started a countdown; both tick handlers write the remaining
        /// seconds into its caption.
        /// </summary>
        private System.Windows.Controls.Button btn;
        /// <summary>
        /// Seconds left before a code can be requested again, shared by both countdowns. Tick 1
        /// shows 59 and leaves 58, tick 59 shows 1 and leaves 0, and tick 60 stops the timer,
        /// resets the counter to 59 and restores the caption, so the wait is about 60 seconds.
        /// </summary>
        int cnt = 59;
        /// <summary>
        /// Time the current QR code was issued. Starting at MinValue makes the first elapsed time
        /// in LoadQRCode far above 600 seconds, so the clock is set on the first run.
        /// </summary>
        DateTime startTime = DateTime.MinValue;
        /// <summary>
        /// Id of the current QR session; null means no code is held. LoadQRCode reuses a non-null
        /// value instead of fetching a new code.
        /// </summary>
        private string uid;

        /// <summary>
        /// 定时器
        /// </summary>
        System.Windows.Threading.DispatcherTimer dtClockTime = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Set true when the scan panel opens and false when the user switches back to code login.
        /// </summary>
        private bool qrCode = false;
        /// <summary>
        /// Defaults to true, so UserNameLogin logs in. Only a code-request reply equal to
        /// EUserRegisterStatus.user sets it false, which makes the next login register instead, and
        /// nothing here sets it back to true.
        /// </summary>
        private bool registeredUser = true;

        /// <summary>
        /// 登录初始化
        /// </summary>
        /// <param name="frm"></param>
        public ucLogin(System.Windows.Forms.Form frm)
        {
            this.InitializeComponent();
            parent = frm;
            // Records the thread that built the control so that timer callbacks can later be
            // routed back to it.
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCode_Click(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-获取验证码按钮", "", EActionType.click);
            // The caption check lets clicks through only when the button shows its idle caption;
            // during a countdown the tick handler has replaced the caption, so repeated clicks are
            // ignored.
            btn = (Button)sender;
            if (!btn.Content.Equals("获取验证码"))
            {
                return;
            }

            if (string.IsNullOrEmpty(txtPhone.Text))
            {
                MessageBox.Show("手机号不能为空。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // After the message box closes, focus goes back to the window whose handle
                // PPTApp.Handle holds.
                DllUtil.SetForegroundWindow(PPTApp.Handle);
                return;
            }

            //校验数据
            if ((string.IsNullOrEmpty(txtPhone.Text) || (!NumberUtil.IsInt(txtPhone.Text)) || txtPhone.Text.Length != 11))
            {
                MessageBox.Show("手机号格式不正确。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                DllUtil.SetForegroundWindow(PPTApp.Handle);
                return;
            }
            // This second check runs only after the phone has passed the 11-digit integer test;
            // CommonUtil.IsMobilePhone then decides whether the number is acceptable.
            if (!CommonUtil.IsMobilePhone(txtPhone.Text))
            {
                MessageBox.Show("手机号格式不正确。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                DllUtil.SetForegroundWindow(PPTApp.Handle);
                return;
            }
            // Consent gate: OK ticks the checkbox and continues, Cancel aborts. The same gate
            // appears in btnLogin_Click and btnJumpWebChat_Click.
            if (chk.IsChecked == false)
            {
                if (MessageBox.Show("根据相关政策要求，为了更好地体验彩漩服务，请阅读并同意《服务条款》与《隐私政策》。", "登录提示", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    chk.IsChecked = true;
                }
                else
                {
                    return;
                }
            }
            // SendIdentityingCode is async void, so this handler returns at its first await; any
            // failure is logged inside it.
            SendIdentityingCode();
        }


        /// <summary>
        /// 发送验证码
        /// </summary>
        private async void SendIdentityingCode()
        {
            try
            {
                //设置定时器时间间隔
                dtClockTime.Interval = new System.TimeSpan(0, 0, 1);
                //绑定事件
                dtClockTime.Tick -= new EventHandler(dtClockTime_Tick);
                // Removing the handler before adding it keeps at most one subscription of this
                // handler, so repeated sends do not make it run twice per tick.
                dtClockTime.Tick += new EventHandler(dtClockTime_Tick);

                // The reply says whether the phone already has an account; a match with
                // EUserRegisterStatus.user switches UserNameLogin to the registration call.
                var res = await NetworkUtil.sendIdentifyingCodeAsync(txtPhone.Text);
                if (res != null && res.result != null)
                {
                    if (res.result.Equals(EUserRegisterStatus.user.ToString()))
                    {
                        this.registeredUser = false;
                    }
                }
                // The phone box stays locked during the countdown so the number cannot change
                // after the code was sent; dtClockTime_Tick unlocks it when the countdown ends.
                this.txtPhone.IsEnabled = false;
                // The countdown starts whether or not the reply carried a result; only an
                // exception skips it.
                dtClockTime.Start();
            }
            catch (Exception e)
            {
                // On an exception only the stack trace is logged; the phone box stays enabled and
                // no countdown runs.
                SqliteUtil.Instance.InsertLog(ERelationType.user, "登录-发送验证码错误：" + e.StackTrace, "", EActionType.error);
            }
        }

        private void dtClockTime_Tick(object sender, EventArgs e)
        {
            if (cnt > 0)
            {
                btn.Content = cnt.ToString() + "秒后重新发送";
                cnt--;
            }
            else
            {
                // Restoring the idle caption is what lets btnCode_Click accept the next click.
                dtClockTime.Stop();
                cnt = 59;
                btn.Content = "获取验证码";
                this.txtPhone.IsEnabled = true;
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-登录按钮", "", EActionType.click);
            if (chk.IsChecked == false)
            {
                if (MessageBox.Show("根据相关政策要求，为了更好地体验彩漩服务，请阅读并同意《服务条款》与《隐私政策》。", "登录提示", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    chk.IsChecked = true;
                }
                else
                {
                    return;

                }
            }

            // The returned task is not awaited here. On success UserNameLogin closes the window
            // itself, and on failure it shows its own message.
            UserNameLogin(this.txtPhone.Text, this.txtCode.Text);
        }

        /// <summary>
        /// Validates the input, shows the loading panel, then calls login or register depending on
        /// registeredUser. isLogin starts true and is cleared on each failure branch inside the try
        /// block.
        /// </summary>
        private async Task<bool> UserNameLogin(string accountText, string passwordText)
        {
            bool encrypt = true;
            CXResponse<CXUser> users = null;
            bool isLogin = true;
            //失败时恢复验证码面板原来的显示状态（绑定手机号时它本就不显示）
            Visibility codeVisibility = this.spCode.Visibility;
            if (VerifyLoginData(accountText, passwordText))
            {
                try
                {
                    // Shows the loading panel in place of the code panel while the network call is
                    // awaited; every failure branch below reverses this.
                    this.spCode.Visibility = Visibility.Hidden;
                    this.spLoad.Visibility = Visibility.Visible;
                    SqliteUtil.Instance.InsertLog(ERelationType.user, "发起登录", "", EActionType.startLogin);
                    if (registeredUser)
                    {
                        // Success needs both a reply and a result. The user then becomes
                        // NetworkUtil.CurrentUser, is saved, is marked logged in, and the window
                        // closes once the avatar has been filled.
                        users = await NetworkUtil.loginAsync(accountText, passwordText, encrypt);
                        if (users != null && users.result != null)
                        {
                            NetworkUtil.CurrentUser = users.result;
                            UserUtil.SaveUserInfo(users.result);
                            UserUtil.IsLogin = true;
                            await UserUtil.FillUserAvatar(users.result.avatar, users.result.name);
                            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录成功", "", EActionType.finishLogin);
                            CommonUtil.CloseWindowForm();
                        }
                        else
                        {
                            // Puts the code panel back to its earlier visibility and hides the
                            // loading panel before showing the server's message.
                            isLogin = false;
                            this.spCode.Visibility = codeVisibility;
                            this.spLoad.Visibility = Visibility.Hidden;
                            MessageBox.Show(users.error.message, "登录提示", MessageBoxButton.OK, MessageBoxImage.Error);
                            DllUtil.SetForegroundWindow(PPTApp.Handle);
                        }
                    }
                    else
                    {
                        // The phone and SMS code serve as the registration credentials for a phone
                        // that the code request reported as unregistered.
                        users = await NetworkUtil.registerUserAsync(accountText, passwordText);
                        if (users != null && users.result != null && users.result.isActivated)
                        {
                            NetworkUtil.CurrentUser = users.result;
                            userId = users.result.id;
                            // An activated registration supplies the token for NetworkTool, and
                            // the rest of this path matches the login success path.
                            NetworkTool.authToken = users.result.token;
                            spCode.Visibility = Visibility.Hidden;
                            UserUtil.SaveUserInfo(users.result);

                            UserUtil.IsLogin = true;
                            await UserUtil.FillUserAvatar(users.result.avatar, users.result.name);
                            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录成功", "", EActionType.finishLogin);
                            CommonUtil.CloseWindowForm();
                        }
                        else if (users != null && users.result != null)
                        {
                            //注册成功但账号未激活，转到激活码验证
                            isLogin = false;
                            // Keeps the new account id for btnSubmit_Click. spBindPhone is
                            // collapsed because this path is also reached from the bind-phone
                            // panel via btnBind_Click.
                            userId = users.result.id;
                            this.spLoad.Visibility = Visibility.Hidden;
                            this.spBindPhone.Visibility = Visibility.Collapsed;
                            this.spActiveCode.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            isLogin = false;
                            this.spCode.Visibility = codeVisibility;
                            this.spLoad.Visibility = Visibility.Hidden;
                            // Uses the server's error text when there is one, otherwise a generic
                            // registration-failed message.
                            MessageBox.Show(users != null && users.error != null ? users.error.message : "注册失败，请稍后重试。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Error);
                            DllUtil.SetForegroundWindow(PPTApp.Handle);
                        }
                    }

                }
                catch (Exception e)
                {
                    // Any exception from the network or avatar calls ends here; the panels are
                    // restored, a generic message is shown and the stack trace is logged.
                    isLogin = false;
                    this.spCode.Visibility = codeVisibility;
                    this.spLoad.Visibility = Visibility.Hidden;
                    MessageBox.Show("登录失败，请稍后重试。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Error);
                    SqliteUtil.Instance.InsertLog(ERelationType.user, "登录-手机号登录错误：" + e.StackTrace, "", EActionType.error);
                }
            }
            return isLogin;
        }

        private void txtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits in the typed text. The event is not marked
            // handled, so the text still reaches the box and the message only warns.
            Regex re = new Regex("[^0-9]+");
            if (re.IsMatch(e.Text))
            {
                MessageBox.Show("手机号格式不正确。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }


        /// <summary>
        /// Checks, in order, that the phone is present, that it is an 11-digit integer and that
        /// CommonUtil.IsMobilePhone accepts it, then that the code is numeric with at least 6
        /// characters. For example "12345" fails the code check, while "1234567" passes because
        /// only a minimum length is checked. Each failure shows its own message and returns false.
        /// </summary>
        private bool VerifyLoginData(string phone, string code)
        {
            try
            {
                if (string.IsNullOrEmpty(phone))
                {
                    System.Windows.MessageBox.Show("手机号不能为空。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    DllUtil.SetForegroundWindow(PPTApp.Handle);
                    return false;
                }

                //校验数据
                if ((string.IsNullOrEmpty(phone) || (!NumberUtil.IsInt(phone)) || phone.Length != 11))
                {
                    System.Windows.MessageBox.Show("手机号格式不正确。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    DllUtil.SetForegroundWindow(PPTApp.Handle);
                    return false;
                }
                if (!CommonUtil.IsMobilePhone(phone))
                {
                    System.Windows.MessageBox.Show("手机号格式不正确。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    DllUtil.SetForegroundWindow(PPTApp.Handle);
                    return false;
                }


                if ((string.IsNullOrEmpty(code)) ||
                  (!NumberUtil.IsInt(code) || code.Length < 6))
                {
                    System.Windows.MessageBox.Show("请输入有效的6位验证码。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    DllUtil.SetForegroundWindow(PPTApp.Handle);
                    return false;
                }
            }
            catch (Exception e)
            {
                // An exception thrown by any of the validators counts as invalid input.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fetches the page synchronously, reads the body as UTF-8 text, collects image sources
        /// with GetHtmlImageUrlList and returns the first one joined to a fixed origin.
        /// </summary>
        public string GetImageUrl(string httpUrl)
        {
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(httpUrl);
            request.ServicePoint.Expect100Continue = false;
            request.Method = "GET";
            request.KeepAlive = true;
            request.ContentType = "image/png";
            string strSourceCode = new System.IO.StreamReader(((System.Net.HttpWebResponse)request.GetResponse()).GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")).ReadToEnd();
            string[] strUrl = GetHtmlImageUrlList(strSourceCode);
            // The src value is treated as a host-relative path, so it is prefixed with the origin
            // rather than used as it stands.
            string imageUrl = "https://open.weixin.qq.com" + strUrl[0];
            return imageUrl;
        }

        /// <summary>      
        /// 获取HTML中所有图片的信息      
        /// </summary>      
        public string[] GetHtmlImageUrlList(string sHtmlText)
        {
            // 定义正则表达式用来匹配 img 标签    
            System.Text.RegularExpressions.Regex regImg = new System.Text.RegularExpressions.Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // 搜索匹配的字符串    
            System.Text.RegularExpressions.MatchCollection matches = regImg.Matches(sHtmlText);
            // The pattern captures an img tag's src value with optional quotes, ending at
            // whitespace, a quote or an angle bracket. For example, <img class="q" src="/a/b.png">
            // yields "/a/b.png". With no matches the result is a zero-length array.
            int i = 0;
            string[] sUrlList = new string[matches.Count];

            // 取得匹配项列表      
            foreach (System.Text.RegularExpressions.Match match in matches)
                sUrlList[i++] = match.Groups["imgUrl"].Value;
            return sUrlList;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 获取二维码
        /// </summary>
        private async void LoadNewQRCode()
        {
            // Clears the old session, fetches a QR code and shows its image, then polls its status
            // until it is no longer pending. The spWebChat visibility checks before and after each
            // check call end the loop once the user has left the scan panel.
            uid = null;
            var qrCode = await NetworkUtil.getQrcodeAsync();
            if (qrCode != null && qrCode.result != null)
            {
                this.imgQRCode.Source = new BitmapImage(new Uri(qrCode.result.url));
                uid = qrCode.result.uid;
                CXResponse<CXWebChatCheck> res;
                do
                {
                    if (this.spWebChat.Visibility == Visibility.Collapsed)
                    {
                        return;
                    }
                    res = await NetworkUtil.getWebchatCheckAsync(uid);
                    if (this.spWebChat.Visibility == Visibility.Collapsed)
                    {
                        return;
                    }
                    Thread.Sleep(10000);
                } while (res == null || (res.result == null || res.result.status.Equals("pending")));
                // The loop exits only when a result exists and its status is not "pending"; that
                // result's code then completes login.
                GetWechatUser(res.result.code);
            }
        }

        /// <summary>
        /// 获取二维码
        /// </summary>
        private async void LoadQRCode()
        {
            // The token is read once, so each run watches the source that btnJumpWebChat_Click
            // created just before starting it.
            CancellationToken ct = tokenSource.Token;
            double timeSpan = (DateTime.Now - startTime).TotalSeconds;
            bool isExcept = true;
            // A new code is fetched only when no session is held, so reopening the scan panel
            // keeps showing the same code.
            if (uid == null)
            {
                uid = null;
                var qrCode = await NetworkUtil.getQrcodeAsync();
                if (qrCode != null && qrCode.result != null)
                {
                    this.imgQRCode.Source = new BitmapImage(new Uri(qrCode.result.url));
                    uid = qrCode.result.uid;
                }
            }
            // Restarts the 600-second window once the code is at least that old; on the first run
            // startTime is MinValue, so this always happens then.
            if (timeSpan >= 600)
            {
                startTime = DateTime.Now;
            }
            if (uid != null)
            {

                CXResponse<CXWebChatCheck> res;
                do
                {
                    // Polls roughly every 3 seconds plus the request time, and the loop runs while
                    // there is no reply, no result or a "pending" status.
                    res = await NetworkUtil.getWebchatCheckAsync(uid);
                    await Task.Delay(3 * 1000);
                    timeSpan = (DateTime.Now - startTime).TotalSeconds;
                    // Once 600 seconds have passed since the code was issued, a fresh code and uid
                    // replace the old ones and the clock restarts, so later polls check the new
                    // session.
                    if (timeSpan >= 600)
                    {
                        var qrCode = await NetworkUtil.getQrcodeAsync();
                        if (qrCode != null && qrCode.result != null)
                        {
                            this.imgQRCode.Source = new BitmapImage(new Uri(qrCode.result.url));
                            uid = qrCode.result.uid;
                        }
                        startTime = DateTime.Now;
                    }
                    // Cancellation is checked only after the delay, so stopping can take up to one
                    // request plus 3 seconds. Breaking out with isExcept false skips
                    // GetWechatUser.
                    if (ct.IsCancellationRequested)
                    {
                        isExcept = false;
                        break;
                    }
                } while (res == null || (res.result == null || res.result.status.Equals("pending")));
                if (isExcept)
                {
                    GetWechatUser(res.result.code);
                }
            }
        }


        /// <summary>
        /// 切换到验证码登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnJumpCode_Click(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-跳转验证码登录按钮", "", EActionType.click);
            qrCode = false;
            // Cancelling ends LoadQRCode's polling; uid is kept, so returning to the scan panel
            // reuses the same session.
            tokenSource.Cancel();
            this.spWebChat.Visibility = Visibility.Collapsed;
            this.spCode.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 切换到微信扫码登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnJumpWebChat_Click(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-跳转微信登录按钮", "", EActionType.click);
            if (chk.IsChecked == false)
            {
                if (MessageBox.Show("根据相关政策要求，为了更好地体验彩漩服务，请阅读并同意《服务条款》与《隐私政策》。", "登录提示", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    chk.IsChecked = true;
                }
                else
                {
                    return;

                }
            }
            qrCode = true;
            // A fresh source is needed because the previous one may already be cancelled.
            // LoadQRCode is async void and returns at its first await, before the panels switch.
            tokenSource = new CancellationTokenSource();
            LoadQRCode();
            this.spWebChat.Visibility = Visibility.Visible;
            this.spCode.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 轮询检测
        /// </summary>
        private async void RefreshCheck()
        {
            // Calls the check endpoint with no delay between calls, and every reply that carries a
            // result triggers GetWechatUser with that reply's code.
            while (uid != null)
            {
                var res = await NetworkUtil.getWebchatCheckAsync(uid);
                while (res != null && res.result != null)
                {
                    GetWechatUser(res.result.code);
                    res = await NetworkUtil.getWebchatCheckAsync(uid);
                }
            }

        }

        private void wb_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            // Keeps the latest navigation target in url and appends it to addressList.
            this.url = e.Url.ToString();
            addressList.Add(url);
        }

        private void wbWechat_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Trades a scan-login code for the user. An account with no mobile number is sent to the
        /// bind-phone stage; otherwise it is logged in and the window closes.
        /// </summary>
        private async void GetWechatUser(string code)
        {
            try
            {
                CXResponse<CXUser> res = null;
                SqliteUtil.Instance.InsertLog(ERelationType.user, "发起登录", "", EActionType.startLogin);
                res = await NetworkUtil.getWebchatUserAsync(code);
                if (res != null)
                {
                    if (res.result == null || res.result.mobile == null)
                    {
                        // Before binding, the account's token is put into NetworkTool.authToken
                        // and also kept in webChatToken.
                        NetworkTool.authToken = res.result.token;
                        this.spWebChat.Visibility = Visibility.Collapsed;
                        this.spBindPhone.Visibility = Visibility.Visible;
                        originalSize = parent.ClientSize;
                        parent.CreateGraphics();
                        //设置窗体可见区域
                        if (bindPhoneSize.Width == 0)
                        {
                            // The first time, the client area keeps the form's outer width and
                            // takes 75% of its outer height: a 400x600 form becomes a 400x450
                            // client area. That size is cached and reused on later switches.
                            this.parent.ClientSize = new System.Drawing.Size(this.parent.Width, (int)(this.parent.Height * 0.75));
                            bindPhoneSize = this.parent.ClientSize;
                        }
                        else {
                            this.parent.ClientSize = bindPhoneSize;
                        }
                        webChatToken = res.result.token;
                        return;
                    }
                }
                if (res != null)
                {
                    // Path for an account that already has a mobile number: it is saved, marked
                    // logged in, and the window closes once the avatar has been filled.
                    webChatToken = res.result.token;
                    UserUtil.SaveUserInfo(res.result);

                    UserUtil.IsLogin = true;
                    await UserUtil.FillUserAvatar(res.result.avatar, res.result.name);
                    CommonUtil.CloseWindowForm();
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so the user stays on whichever panel was showing.
                SqliteUtil.Instance.InsertLog(ERelationType.user, "登录-微信登录错误：" + e.StackTrace, "", EActionType.error);
            }
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-隐私政策链接", "", EActionType.click);
            // Opens the hyperlink's absolute URI through the shell, which hands it to the system's
            // default handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo((sender as System.Windows.Documents.Hyperlink).NavigateUri.AbsoluteUri));
        }

        private void chk_Checked(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-勾选政策复选框", "", EActionType.click);
            // Removes the highlight border once consent is given; chk_Unchecked puts a 1-unit
            // border back.
            this.chk.BorderThickness = new Thickness(0);
        }

        private void chk_Unchecked(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-去掉勾选政策复选框", "", EActionType.click);
            this.chk.BorderThickness = new Thickness(1);
        }

        /// <summary>
        /// 验证激活码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-验证激活码按钮", "", EActionType.click);
            // An empty activation code is rejected before any network call.
            if (string.IsNullOrEmpty(txtActiveCode.Text))
            {
                MessageBox.Show("请输入激活码。", "注册提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Uses the userId kept from the unactivated registration in UserNameLogin; success
            // follows the same save, mark, avatar and close steps as the other logins.
            var res = await NetworkUtil.activeUserAsync(userId, txtActiveCode.Text);
            if (res != null && res.result != null && res.result.isActivated)
            {
                UserUtil.SaveUserInfo(res.result);
                UserUtil.IsLogin = true;
                await UserUtil.FillUserAvatar(res.result.avatar, res.result.name);
                CommonUtil.CloseWindowForm();
            }
            else
            {
                MessageBox.Show("激活码错误，请检查输入是否正确。", "注册提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #region 引用微信群

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows imgActiveCode while the pointer is over the text; Hidden on leave keeps its
            // layout space reserved.
            imgActiveCode.Visibility = Visibility.Visible;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            imgActiveCode.Visibility = Visibility.Hidden;
        }
        #endregion

        private async void btnBind_Click(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-注册手机号按钮", "", EActionType.click);
            // VerifyLoginData runs here and again inside UserNameLogin. Whether that call logs in
            // or registers depends on registeredUser, as set by the last code request.
            if (VerifyLoginData(txtBindPhone.Text, txtBindCode.Text))
            {
                if (await UserNameLogin(txtBindPhone.Text, txtBindCode.Text))
                {
                    CommonUtil.CloseWindowForm();
                }

            }
        }

        private void btnBindCode_Click(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-获取验证码，绑定手机号按钮", "", EActionType.click);
            // Same idle-caption gate and phone checks as btnCode_Click, but for the bind fields,
            // with no consent prompt and without locking the phone box.
            btn = (Button)sender;
            if (!btn.Content.Equals("获取验证码"))
            {
                return;
            }

            if (string.IsNullOrEmpty(txtBindPhone.Text))
            {
                MessageBox.Show("手机号不能为空。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                DllUtil.SetForegroundWindow(PPTApp.Handle);
                return;
            }

            //校验数据
            if ((string.IsNullOrEmpty(txtBindPhone.Text) || (!NumberUtil.IsInt(txtBindPhone.Text)) || txtBindPhone.Text.Length != 11))
            {
                MessageBox.Show("手机号格式不正确。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                DllUtil.SetForegroundWindow(PPTApp.Handle);
                return;
            }
            if (!CommonUtil.IsMobilePhone(txtBindPhone.Text))
            {
                MessageBox.Show("手机号格式不正确。", "登录提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                DllUtil.SetForegroundWindow(PPTApp.Handle);
                return;
            }
            SendBindIdentityingCode();
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        private async void SendBindIdentityingCode()
        {
            try
            {
                //设置定时器时间间隔
                dtClockTime.Interval = new System.TimeSpan(0, 0, 1);
                //绑定事件
                dtClockTime.Tick -= new EventHandler(dtBindClockTime_Tick);
                // Same remove-then-add pattern as SendIdentityingCode, but on the shared timer
                // with the bind tick handler; exceptions here are swallowed without logging.
                dtClockTime.Tick += new EventHandler(dtBindClockTime_Tick);

                var res = await NetworkUtil.sendIdentifyingCodeAsync(txtBindPhone.Text);
                if (res != null && res.result != null)
                {
                    if (res.result.Equals(EUserRegisterStatus.user.ToString()))
                    {
                        this.registeredUser = false;
                    }
                }
                dtClockTime.Start();
            }
            catch (Exception e)
            {
            }
        }

        private void dtBindClockTime_Tick(object sender, EventArgs e)
        {
            // Same countdown as dtClockTime_Tick, but it does not touch txtPhone because the bind
            // path never disables it.
            if (cnt > 0)
            {
                btn.Content = cnt.ToString() + "秒后重新发送";
                cnt--;
            }
            else
            {
                dtClockTime.Stop();
                cnt = 59;
                btn.Content = "获取验证码";
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Switches panels by visibility alone; unlike btnJumpCode_Click it leaves tokenSource
            // and qrCode unchanged.
            this.spWebChat.Visibility = Visibility.Collapsed;
            this.spCode.Visibility = Visibility.Visible;
        }

        private void RefreshQRCode(object source, ElapsedEventArgs e)
        {
            // The signature matches a System.Timers.Timer Elapsed handler, which may run on a pool
            // thread. Off the captured thread, two synchronous Invoke calls at DataBind priority
            // clear the list and then start LoadQRCode, in that order.
            if (this.Dispatcher.CheckAccess())
            {
                this.addressList.Clear();
                LoadQRCode();
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => { this.addressList.Clear(); }), System.Windows.Threading.DispatcherPriority.DataBind);
                this.Dispatcher.Invoke(new Action(() => { this.LoadQRCode(); }), System.Windows.Threading.DispatcherPriority.DataBind);
            }

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            SqliteUtil.Instance.InsertLog(ERelationType.user, "登录窗体-关闭登录窗体按钮", "", EActionType.click);
            CommonUtil.CloseWindowForm();
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the host form by pressing on the control.
            CommonUtil.MoveForm(parent);
        }
    }
}
