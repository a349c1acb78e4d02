/*
 * Drives a PowerPoint task-pane control that sends a prompt to an AI service and appends the
 * answers as cards in the spMain list. A one-second timer keeps txtQuestion prefilled from the
 * selected slide shape and relabels the result cards' buttons to match the selection, pausing
 * while _busy marks a request in progress. The command picked in the popup menu sets type, which
 * Canvas_MouseLeftButtonDown uses to route to a streaming text request (SearchTxtByKey) or a
 * one-shot request that may return images (SearchImageByKey). Each card is built by serializing a
 * hidden template element with XamlWriter, editing its text and parsing it back. Click handlers
 * are then reattached so the card can write its text or image into the slide.
 */
using CaldaVel.Entity;
using CaldaVel.Utils;
using CaldaVel.View;
using CaldaVel.View.AI.Ver;
using CaldaVel.View.CXMessage;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;

namespace CaldaVel.View.AI.OptimizeImageText
{
    /// <summary>
    /// ucOptimizeImageText.xaml 的交互逻辑
    /// </summary> 
    public partial class ucOptimizeImageText : UserControl
    {
        /// <summary>
        /// Shadows the inherited DispatcherObject.Dispatcher. The constructor sets it to the
        /// dispatcher of the creating UI thread, and the timer callback marshals its control access
        /// through it.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }
        /// <summary>
        /// True while a request is running. RefreshSelText returns at once in that state, so
        /// polling neither overwrites the prompt nor relabels buttons mid-request. Both request
        /// methods clear it in their finally blocks.
        /// </summary>
        private bool _busy = false;
        CXDoc cxDoc = new CXDoc();
        CancellationTokenSource _task = new CancellationTokenSource();
        /// <summary>
        /// Fires every 1000 ms on a thread-pool thread because no SynchronizingObject is set. That
        /// is why RefreshSelText goes through Dispatcher.Invoke. It keeps running until
        /// ClearResource stops it.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer(1000);
        private string _selTxt = "";
        private bool _changed;
        private bool _undone = true;
        /// <summary>
        /// Shared by the enter, leave and click handlers of the bdGL and bdBottom popups. A leave
        /// handler clears it, waits, and hides the popup only if it is still false afterwards.
        /// </summary>
        private bool isPopupVisible = false;
        /// <summary>
        /// Selected command: 0 generate, 1 summarise, 2 expand, 3 streamline, 4 AI image, 5
        /// recommended images. The menu buttons set it, it starts at 0, and values 4 and up route
        /// to SearchImageByKey.
        /// </summary>
        private int type = 0;
        /// <summary>
        /// Shape id captured when the last request started. RefreshSelText compares the current
        /// selection against it to set _changed.
        /// </summary>
        private string _shapeId = "";
        public ucOptimizeImageText()
        {
            InitializeComponent();
            // Must run on the UI thread, since CurrentDispatcher returns the dispatcher of the
            // calling thread.
            Dispatcher = Dispatcher.CurrentDispatcher;
            // Polling starts immediately. RefreshRemain is async void, so the constructor returns
            // before the counts arrive.
            StartTask();
            RefreshRemain();
            this.DataContext = cxDoc;
        }

        /// <summary>
        /// Loads the remaining AI usage count into tbRemain. When a space package exists, it also
        /// fills the #1 and #2 placeholders in tbExpire with the first package's amount and the
        /// whole days until it ends. The click and mouse-leave handlers read tbRemain to decide
        /// whether to show the bdBottom popup.
        /// </summary>
        private async void RefreshRemain()
        {
            int num = await CommonUtil.GetAITimes();
            tbRemain.Text = num.ToString();
            CXResponse<CXSpacePackage[]> spacePackage = await NetworkUtil.getSpacePackageAsync();
            if (!(spacePackage == null || spacePackage.result == null || spacePackage.result.Length == 0))
            {
                // The placeholders are replaced in the current text, so they are filled by the
                // first call that finds a package.
                tbExpire.Text = tbExpire.Text.Replace("#1", spacePackage.result[0].amount.ToString());
                // TimeSpan.Days truncates. An end time 3 days 20 hours away gives 3, and anything
                // under a full day gives 0, so tbExpire is not made visible here in that case.
                TimeSpan timeSpan = spacePackage.result[0].endTime.Subtract(DateTime.Now);
                int day = timeSpan.Days;
                if (day > 0)
                {
                    tbExpire.Text = tbExpire.Text.Replace("#2", day.ToString());
                    tbExpire.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Hooks RefreshSelText to the timer and enables it. AutoReset keeps it firing every
        /// interval rather than once.
        /// </summary>
        private void StartTask()
        {
            _timer.Elapsed += RefreshSelText;
            _timer.AutoReset = true;
            _timer.Enabled = true;
        }

        /// <summary>
        /// 周期性刷新己选中的文本内容
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public void RefreshSelText(Object source, ElapsedEventArgs e)
        {
            string txt;
            string shapeId = null;
            string questionTxt = "";
            try
            {
                if (_busy)
                {
                    return;
                }
                // txtQuestion can only be read on the UI thread, so its text is copied out through
                // a blocking Invoke before the source of txt is chosen.
                Dispatcher.Invoke(new Action(() =>
                {
                     questionTxt = txtQuestion.Text.Trim();
                }), System.Windows.Threading.DispatcherPriority.DataBind);
                // An empty prompt box means the prompt comes from the slide. GetSlideShape returns
                // the text and sets shapeId, and a null shapeId ends this tick without further
                // work.
                if (questionTxt.Length == 0)
                {
                    txt = CommonUtil.GetSlideShape(ref shapeId);
                    if (shapeId == null)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                        }), System.Windows.Threading.DispatcherPriority.DataBind);
                        return;
                    }
                    else
                    {
                        // _changed records whether the selection differs from the shape captured
                        // when the last request started.
                        if (shapeId.Equals(_shapeId))
                        {
                            this._changed = false;
                        }
                        else
                        {
                            this._changed = true;
                        }
                    }
                }
                else
                {
                    txt = questionTxt;
                }
                // Called from the timer thread, CheckAccess is false, so InitButton normally runs
                // through Invoke. The direct branch only covers a call made on the UI thread.
                if (Dispatcher.CheckAccess())
                {
                    InitButton(txt);
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        InitButton(txt);
                    }), System.Windows.Threading.DispatcherPriority.DataBind);
                }
                // Labels are refreshed on every tick so existing result cards follow the current
                // selection.
                Dispatcher.Invoke(new Action(() =>
                {
                    RefreshButtonContent();
                }), System.Windows.Threading.DispatcherPriority.DataBind);
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Fills the prompt box only when it is empty, so text the user typed or edited is never
        /// replaced by polling. Once the box has text, later ticks read it back and leave it
        /// unchanged.
        /// </summary>
        private void InitButton(string txt)
        {
            if (string.IsNullOrEmpty(txtQuestion.Text))
            {
                txtQuestion.Text = txt;
            }
        }

        private void btnOptimizeTxt_Initialized(object sender, EventArgs e)
        {

        }

        private void btnOptimizeImage_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// With no uses left (tbRemain shows 0), opens the bdBottom popup and sets isPopupVisible
        /// so a pending mouse-leave check does not close it. Otherwise the click does nothing here.
        /// </summary>
        private void btnOptimizeImage_Click(object sender, RoutedEventArgs e)
        {
            if (tbRemain.Text.Equals("0"))
            {
                isPopupVisible = true;
                bdBottom.Visibility = Visibility.Visible;
            }
        }

        private void btnOptimizeTxt_Click(object sender, RoutedEventArgs e)
        {
            if (tbRemain.Text.Equals("0"))
            {
                isPopupVisible = true;
                bdBottom.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the enabled send canvas only while the box has text. Whitespace-only text passes
        /// this check, but the request methods trim it and return.
        /// </summary>
        private void txtQuestion_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtQuestion.Text))
            {
                cvDisable.Visibility = Visibility.Visible;
                cvEnable.Visibility = Visibility.Collapsed;
            }
            else
            {
                cvDisable.Visibility = Visibility.Collapsed;
                cvEnable.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Stops the polling timer; call it when the control is discarded, or RefreshSelText keeps
        /// being invoked. Exceptions from Stop are ignored.
        /// </summary>
        public void ClearResource()
        {
            try
            {
                _timer.Stop();
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// 根据关键词搜图文
        /// </summary>
        private async void SearchTxtByKey()
        {
            string tipType = "summary";
            string prompt;
            UIElement mainUI;
            string loadTip = "";
            string shapeId = null;
            string tip;
            string content; 

            try
            {
                // The finally block still runs on this return, so the send controls end up
                // enabled.
                if (string.IsNullOrEmpty(txtQuestion.Text.Trim()))
                {
                    return;
                }
                // Disables the command area and shows the disabled send canvas so a second request
                // cannot start while this one runs. The finally block undoes all three.
                bdCommand.IsEnabled = false;
                cvEnable.Visibility = Visibility.Collapsed;
                cvDisable.Visibility = Visibility.Visible;
                prompt = "为我概括选中的文本";
                tip = "以下是该段文字的简要概括";
                // Maps type to the echo text, loading text, result heading and service type; for
                // example, type 3 sends streamline and shows 精简内容. Types 0 and 2 both send
                // expansion and differ only in their labels. Any other value keeps the summary
                // defaults with an empty loading text.
                if (type == 0)
                {
                    prompt = "生成内容";
                    loadTip = "正在生成内容";
                    tip = "已生成内容";
                    tipType = EAIGCType.expansion.ToString();
                }
                else if (type == 1)
                {
                    prompt = "概括要点";
                    loadTip = "正在概括内容";
                    tip = "已完成概括";
                    tipType = EAIGCType.summary.ToString();
                }
                else if (type == 2)
                {
                    prompt = "扩写内容";
                    loadTip = "正在扩写内容";
                    tip = "已完成扩写";
                    tipType = EAIGCType.expansion.ToString();
                }
                else if (type == 3)
                {
                    prompt = "精简内容";
                    loadTip = "正在精简内容";
                    tip = "已完成精简";
                    tipType = EAIGCType.streamline.ToString();
                }
                tbSumLoading.Text = loadTip;
                // Clones the hidden bdSelMenuTxt template as the request bubble. Every Collapsed
                // in the serialized XAML becomes Visible, so collapsed children inside the
                // template show too, and the template sentence is swapped for the command text.
                mainUI = (UIElement)XamlReader.Parse(XamlWriter.Save(bdSelMenuTxt).Replace("Collapsed", "Visible").
                   Replace("为我概括选中的文本", prompt));
                spMain.Children.Add(mainUI);
                sv.ScrollToEnd();
                cxDoc.imagePath = "";
                // Set before the slide is read so the timer leaves the prompt box and button
                // labels alone until finally clears it.
                _busy = true;
                CommonUtil.Sleep(10);
                bdLoading.Visibility = Visibility.Visible;
                CommonUtil.ShowLoading(gd.ActualWidth, img);
                // Records the current selection, and _shapeId becomes the reference that
                // RefreshSelText compares against.
                _selTxt = CommonUtil.GetSlideShape(ref shapeId);
                _shapeId = shapeId;
                // Picks the label for the result card's main button: 替换 only when a shape is
                // selected and IsCopyMenuEnabled is true, otherwise 插入. DoAsStatus later acts on
                // that label.
                bool isEnabled = IsCopyMenuEnabled();
                if (string.IsNullOrEmpty(_shapeId))
                {
                    content = "插入";
                }
                else
                {

                    if (isEnabled)
                    {
                        content = "替换";
                    }
                    else
                    {
                        content = "插入";
                    }
                }

                tbTyperResult.Text = "";
                tbTyperTip.Text = loadTip;
                // Streams the answer into tbTyperResult as it arrives. On failure the request
                // bubble stays in spMain, and the return still passes through finally, which hides
                // the typer and loading views.
                if (!await GetAITxtAsync(txtQuestion.Text, tipType))
                {
                    new CXTipMessage(prompt + "失败，请重试！", EMessageType.error, 5000).Show(Entity.PPTApp.Instance);
                    return;
                }
                // Copies the streamed text into tbResult before bdResult is serialized, so the
                // clone carries the complete answer.
                bdTyper.Visibility = Visibility.Collapsed;
                tbResult.Text = tbTyperResult.Text;
                // The #插入# marker becomes the chosen button label and the heading becomes this
                // command's tip. XamlWriter does not keep event handlers, so AddTextEvent must
                // reattach them to the clone's buttons.
                mainUI = (UIElement)XamlReader.Parse(XamlWriter.Save(bdResult).Replace("Collapsed", "Visible").
                   Replace("#插入#", content).Replace("以下是该段文字的简要概括", tip));
                mainUI = AddTextEvent(mainUI);
                spMain.Children.Add(mainUI);
                sv.ScrollToEnd();
                _busy = false;
                // The usage count is reloaded only on the success path; a failed request skips
                // this.
                RefreshRemain();
            }
            catch (Exception)
            {
                new CXTipMessage("处理失败，请重试！", EMessageType.error, 5000).Show(Entity.PPTApp.Instance);
            }
            finally
            {
                //失败时也要恢复选中文本的轮询并隐藏加载框
                _busy = false;
                // Runs on every exit, including the empty-prompt return, a failed stream and an
                // exception.
                bdLoading.Visibility = Visibility.Collapsed;
                bdTyper.Visibility = Visibility.Collapsed;
                bdCommand.IsEnabled = true;
                cvEnable.Visibility = Visibility.Visible;
                cvDisable.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Adds the headers for the streaming call: the current user's token, CommonUtil.UUID, and
        /// Cache-Control no-transform plus X-Accel-Buffering no. The last two ask caches and
        /// proxies not to alter or buffer the event stream.
        /// </summary>
        internal void fillHeaders(System.Net.WebHeaderCollection headers, bool token = true)
        {
            headers.Add("Cache-Control", "no-cache,no-transform");
            headers.Add("X-Accel-Buffering", "no");
            headers.Add("X-Auth-Token", NetworkUtil.CurrentUser.token);
            headers.Add("X-Auth-UUID", CommonUtil.UUID);
            headers.Add("Response-Event-Stream", "yes");
        }
        /// <summary>
        /// Posts prompt, type and stream (the string true) as JSON to NetworkUtil.AIUrl, formatted
        /// with the current space id, and hands the response stream to ProcessSSEEvents. Returns
        /// true once the stream ends and false on any exception. An exception thrown mid-stream
        /// leaves the text already appended in tbTyperResult.
        /// </summary>
        private async Task<bool> GetAITxtAsync(String prompt, String type)
        {
            Dictionary<String, Object> param = new Dictionary<string, object>();
            string url = string.Format(NetworkUtil.AIUrl, NetworkUtil.CurrentUser.curSpaceId);
            try
            {
                param.Add("prompt", prompt);
                param.Add("type", type);
                param.Add("stream", "true");

                var request = (HttpWebRequest)WebRequest.Create(url);
                fillHeaders(request.Headers, true);
                request.Method = "POST";
                // Without Expect: 100-continue, the body goes out with the headers instead of
                // waiting for an interim reply from the server.
                request.ServicePoint.Expect100Continue = false;
                request.ProtocolVersion = HttpVersion.Version11;
                // The read/write timeout is 300000 ms (5 minutes), so a long generation with gaps
                // between events is not cut off early.
                request.ReadWriteTimeout = 300000;
                request.ContentType = "application/json";
                // ContentLength must equal the serialized byte count, because the body is written
                // by hand to the request stream.
                byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(param);
                request.ContentLength = bytes.Length;

                var requestStream = request.GetRequestStream();
                await requestStream.WriteAsync(bytes, 0, bytes.Length);

                using (var response = (HttpWebResponse)await request.GetResponseAsync())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        // The response and its stream are disposed once ProcessSSEEvents has read
                        // to the end.
                        await ProcessSSEEvents(stream);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the server-sent event stream line by line until it ends. Only lines longer than 5
        /// characters that start with data: are used: the rest is parsed as an SSEEvent and its
        /// delta.content appended to tbTyperResult. For example, data:{"delta":{"content":"Hi"}}
        /// appends Hi. A bare data: line, blank separators and lines such as event: are skipped.
        /// </summary>
        private async Task ProcessSSEEvents(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                // The response has started, so the spinner gives way to the typer view. The awaits
                // resume on the UI thread's context, which lets the controls be updated directly.
                bdTyper.Visibility = Visibility.Visible;
                bdLoading.Visibility = Visibility.Collapsed;
                while (!reader.EndOfStream)
                {
                    SSEEvent sseEvent;
                    var line = await reader.ReadLineAsync();
                    if (!string.IsNullOrEmpty(line) && line.Length>5)
                    {
                        if (line.StartsWith("data:"))
                        {  
                            // Malformed JSON, or a payload without delta, throws here or on the
                            // next line. The exception ends the read, and GetAITxtAsync returns
                            // false.
                            sseEvent = System.Text.Json.JsonSerializer.Deserialize<SSEEvent>(line.Substring(5));

                            tbTyperResult.Text += sseEvent.delta.content;
                            CommonUtil.Sleep(1);
                            sv.ScrollToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据关键词搜图文
        /// </summary>
        private async void SearchImageByKey()
        {
            string tipType = "summary";
            string errorTip = "";
            string loadTip = "";
            string prompt;
            UIElement mainUI;
            string shapeId = null;
            string tip;
            string content;
            bool isImage = false;
            try
            {
                if (string.IsNullOrEmpty(txtQuestion.Text.Trim()))
                {
                    return;
                }
                bdCommand.IsEnabled = false;
                cvEnable.Visibility = Visibility.Collapsed;
                cvDisable.Visibility = Visibility.Visible;
                prompt = "为我概括选中的文本";
                tip = "以下是该段文字的简要概括";
                // Uses the same mapping as SearchTxtByKey for types 0 to 3, plus an error text per
                // command. Types 4 and 5 ask for generated or searched images and set isImage.
                // Canvas_MouseLeftButtonDown sends only types 4 and 5 here.
                if (type == 0)
                {
                    prompt = "生成内容";
                    loadTip = "正在生成内容";
                    tip = "已生成内容";
                    tipType = EAIGCType.expansion.ToString();
                    errorTip = "生成内容失败，请重试！";
                }
                else if (type == 1)
                {
                    prompt = "概括要点";
                    loadTip = "正在概括内容";
                    tip = "已完成概括";
                    tipType = EAIGCType.summary.ToString();
                    errorTip = "概括内容失败，请重试！";
                }
                else if (type == 2)
                {
                    prompt = "扩写内容";
                    loadTip = "正在扩写内容";
                    tip = "已完成扩写";
                    tipType = EAIGCType.expansion.ToString();
                    errorTip = "扩写内容失败，请重试！";
                }
                else if (type == 3)
                {
                    prompt = "精简内容";
                    loadTip = "正在精简内容";
                    tip = "已完成精简";
                    tipType = EAIGCType.streamline.ToString();
                    errorTip = "精简内容失败，请重试！";
                }
                else if (type == 4)
                {
                    prompt = "生成配图";
                    loadTip = "正在作图";
                    tip = "AI 创作的图片，点击可插入或替换当前选中的图片";
                    tipType = EAIGCType.image_generation.ToString();
                    errorTip = "作图失败，请重试！";
                    isImage = true;
                }
                else if (type == 5)
                {
                    prompt = "推荐配图";
                    loadTip = "正在搜索配图";
                    tip = "推荐的图片，点击可插入或替换当前选中的图片";
                    tipType = EAIGCType.image_searching.ToString();
                    errorTip = "搜索配图失败，请重试！";
                    isImage = true;
                }
                // Setting tbSumLoading to loadTip is what lets the error branch below find loadTip
                // inside the serialized bdLoading.
                tbSumLoading.Text = loadTip;
                mainUI = (UIElement)XamlReader.Parse(XamlWriter.Save(bdSelMenuTxt).Replace("Collapsed", "Visible").
                   Replace("为我概括选中的文本", prompt));
                spMain.Children.Add(mainUI);
                sv.ScrollToEnd();
                cxDoc.imagePath = "";
                _busy = true;
                CommonUtil.Sleep(10);
                bdLoading.Visibility = Visibility.Visible;
                CommonUtil.ShowLoading(gd.ActualWidth, img);
                _selTxt = CommonUtil.GetSlideShape(ref shapeId);
                _shapeId = shapeId;
                bool isEnabled = IsCopyMenuEnabled();
                if (string.IsNullOrEmpty(_shapeId))
                {
                    content = "插入";
                }
                else
                {

                    if (isEnabled)
                    {
                        content = "替换";
                    }
                    else
                    {
                        content = "插入";
                    }
                }
                // A single non-streaming call. The result carries either raw text (format txt) or
                // a list of image URLs.
                CXResponse<CXAI> response = await NetworkUtil.getAIAsync(txtQuestion.Text, tipType, isImage, "STABLE_DIFFUSION", 4);
                if (response != null && response.result != null)
                {
                    bdLoading.Visibility = Visibility.Collapsed;
                    // A txt result is shown like a streamed answer: bdResult is cloned with the
                    // label and heading swapped, and then AddTextEvent wires its buttons.
                    if (response.result.format.Equals("txt"))
                    {
                        tbResult.Text = response.result.rawText;
                        mainUI = (UIElement)XamlReader.Parse(XamlWriter.Save(bdResult).Replace("Collapsed", "Visible").Replace("#插入#", content).
                            Replace("以下是该段文字的简要概括", tip));
                        mainUI = AddTextEvent(mainUI);
                        spMain.Children.Add(mainUI);
                        sv.ScrollToEnd();
                    }
                    else
                    {
                        // Up to four URLs go into img1 to img4 before bdImage is serialized. URLs
                        // past the fourth are ignored, and slots with no URL keep whatever a
                        // previous request left.
                        for (int i = 0; i < response.result.images.Length; i++)
                        {
                            if (i == 0)
                            {
                                img1.ImageSource = new BitmapImage(new Uri(response.result.images[i]));
                            }
                            if (i == 1)
                            {
                                img2.ImageSource = new BitmapImage(new Uri(response.result.images[i]));
                            }
                            if (i == 2)
                            {
                                img3.ImageSource = new BitmapImage(new Uri(response.result.images[i]));
                            }
                            if (i == 3)
                            {
                                img4.ImageSource = new BitmapImage(new Uri(response.result.images[i]));
                            }
                        }
                        // The clone has no handlers. Each Border in its panel with a non-null Tag
                        // is therefore made visible and given img_PreviewMouseLeftButtonDown,
                        // which reads the Tag as the URL to insert.
                        var imageXaml = XamlWriter.Save(bdImage).Replace("Collapsed", "Visible").
                            Replace("正在为您生成图片", tip);
                        var handler = new MouseButtonEventHandler(img_PreviewMouseLeftButtonDown);
                        UIElement imageElement = (UIElement)XamlReader.Parse(imageXaml);
                        foreach (UIElement e in ((Panel)((Decorator)imageElement).Child).Children)
                        {
                            if (e is Border && ((Border)e).Tag != null)
                            {
                                e.Visibility = Visibility.Visible;
                                e.PreviewMouseLeftButtonDown += handler;
                            }
                        }
                        spMain.Children.Add(imageElement);
                        sv.ScrollToEnd();
                    }
                }
                else
                {
                    bdLoading.Visibility = Visibility.Collapsed;
                    // A null response or result becomes an error bubble cloned from bdLoading,
                    // with loadTip replaced by errorTip. This path still continues to
                    // RefreshRemain.
                    mainUI = (UIElement)XamlReader.Parse(XamlWriter.Save(bdLoading).Replace("Collapsed", "Visible").Replace(loadTip, errorTip));
                    spMain.Children.Add(mainUI);
                    sv.ScrollToEnd();
                }
                _busy = false;
                RefreshRemain();
            }
            catch (Exception)
            {
                new CXTipMessage(errorTip, EMessageType.error, 5000).Show(Entity.PPTApp.Instance);
            }
            finally
            {
                //失败时也要恢复选中文本的轮询并隐藏加载框
                _busy = false;
                bdLoading.Visibility = Visibility.Collapsed;
                bdCommand.IsEnabled = true;
                cvEnable.Visibility = Visibility.Visible;
                cvDisable.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Wires DoAsStatus to every Button directly inside the Panel held by the given Decorator,
        /// replacing handlers lost in the XAML round trip. The element must be a Decorator whose
        /// Child is a Panel, or the casts throw. Returns the same element.
        /// </summary>
        private UIElement AddTextEvent(UIElement element)
        {
            var handler = new MouseButtonEventHandler(DoAsStatus);
            foreach (var item in ((Panel)((Decorator)element).Child).Children)
            {
                if (item is System.Windows.Controls.Button)
                {
                    ((Button)item).PreviewMouseLeftButtonUp += handler;
                }
            }
            return element;
        }

        /// <summary>
        /// Downloads imgPath to a uniquely named .jpg in CommonUtil.TempPath and adds it to the
        /// first slide in the active window's selection. If the selected shape is an autoshape or
        /// picture, it is deleted and the picture takes its left and top. Otherwise the picture
        /// goes one fifth of the slide size from the top-left, e.g. (192, 108) on a 960 x 540
        /// slide. A failed download adds nothing.
        /// </summary>
        private async void InsertImage(String imgPath)
        {
            Microsoft.Office.Interop.PowerPoint.Presentation presentation = PPTApp.App.ActivePresentation;
            Shape selectedShape = null;
            string tempFile = CommonUtil.TempPath + System.Guid.NewGuid().ToString("N") + ".jpg";
            if (await NetworkTool.DownloadFileAsync(imgPath, tempFile))
            {
                try
                {
                    // This throws when nothing is selected in the first window; the catch leaves
                    // selectedShape null, so the picture is simply added.
                    selectedShape = PPTApp.App.Windows[1].Selection.ShapeRange[1];
                }
                catch (Exception)
                {
                }
                Slide slide = PPTApp.App.ActiveWindow.Selection.SlideRange[1];
                float picWidth, picHeight, top, left;
                if (selectedShape != null && (selectedShape.Type == MsoShapeType.msoAutoShape || selectedShape.Type == MsoShapeType.msoPicture))
                {
                    picWidth = selectedShape.Width;
                    picHeight = selectedShape.Height;
                    top = selectedShape.Top;
                    left = selectedShape.Left;
                    selectedShape.Delete();
                    // AddPicture arguments: not linked to the file, saved with the document,
                    // placed at the old shape's left and top, with -1 for width and height to keep
                    // the picture's own size.
                    Shape newPic = slide.Shapes.AddPicture(tempFile, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, -1, -1);
                    newPic.ZOrder(MsoZOrderCmd.msoBringToFront);
                }
                else
                {
                    picWidth = presentation.PageSetup.SlideWidth / 5;
                    picHeight = presentation.PageSetup.SlideHeight / 5;
                    Shape newPic = slide.Shapes.AddPicture(tempFile, MsoTriState.msoFalse, MsoTriState.msoTrue, picWidth, picHeight, -1, -1);
                    newPic.ZOrder(MsoZOrderCmd.msoBringToFront);
                }
            }
        }

        /// <summary>
        /// Passes the clicked TextBox's text to CommonUtil.FillSlideShape with false, the same call
        /// the 替换 button makes.
        /// </summary>
        private void txt_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CommonUtil.FillSlideShape(((TextBox)sender).Text, false);
        }

        private void bdResult_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CommonUtil.FillSlideShape(tbResult.Text, false);
        }

        /// <summary>
        /// The clicked Border's Tag holds the image URL. InsertImage is async void, so this handler
        /// returns before the download finishes.
        /// </summary>
        private void img_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string imageUrl = ((Border)(sender)).Tag.ToString();
            InsertImage(imageUrl);
        }

        /// <summary>
        /// Closes the command menu and restores the arrow icons that btnCommand_Click flips.
        /// </summary>
        private void HidePopMenu()
        {
            mnuCommandPopup.IsOpen = false;
            vbDown.Visibility = Visibility.Collapsed;
            vbUp.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Each command button closes the menu, sets type, and updates the watermark and the
        /// command caption.
        /// </summary>
        private void btnSumKey_Click(object sender, RoutedEventArgs e)
        {
            HidePopMenu();
            type = 1;
            tbWaterMark.Text = "输入要概括的内容";
            tbCommand.Text = "概括要点";
        }

        private void btnGenContent_Click(object sender, RoutedEventArgs e)
        {
            HidePopMenu();
            type = 0;
            tbWaterMark.Text = "输入关键词";
            tbCommand.Text = "生成内容";  
        }

        private void btnSpanContent_Click(object sender, RoutedEventArgs e)
        {
            HidePopMenu();
            type = 2;
            tbWaterMark.Text = "输入要扩写的内容";
            tbCommand.Text = "扩写内容";
        }

        private void btnSumContent_Click(object sender, RoutedEventArgs e)
        {
            HidePopMenu();
            type = 3;
            tbWaterMark.Text = "输入要精简的内容";
            tbCommand.Text = "精简内容";
        }

        private void btnAIImage_Click(object sender, RoutedEventArgs e)
        {
            HidePopMenu();
            type = 4;
            tbWaterMark.Text = "输入作图提示词";
            tbCommand.Text = "AI 作图";
        }

        private void btnSearchImage_Click(object sender, RoutedEventArgs e)
        {
            HidePopMenu();
            type = 5;
            tbWaterMark.Text = "输入图片关键词";
            tbCommand.Text = "推荐配图";
        }

        /// <summary>
        /// Shows the bdGL popup on hover. The space type comes from the presentation tag when
        /// CXRibbon._isValidDoc is set and the tag is non-empty, and otherwise from the current
        /// user. For a team space, btnSpan, btnBottom and tbInvite are collapsed; nothing here
        /// shows them again.
        /// </summary>
        private void spGL_MouseEnter(object sender, MouseEventArgs e)
        {

            Microsoft.Office.Interop.PowerPoint.Presentation presentation;
            string spaceType = null;

            presentation = PPTApp.App.ActivePresentation;
            if (CXRibbon._isValidDoc)
            {
                spaceType = presentation.Tags[ConstUtil.SpaceType];
            }
            if (string.IsNullOrEmpty(spaceType))
            {
                spaceType = NetworkUtil.CurrentUser.curSpaceType;
            }
            if (spaceType.Equals(ESpaceType.team.ToString()))
            {
                btnSpan.Visibility = Visibility.Collapsed;
                btnBottom.Visibility = Visibility.Collapsed;
                tbInvite.Visibility = Visibility.Collapsed;
            }
            isPopupVisible = true;
            bdGL.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears isPopupVisible, waits through CommonUtil.Sleep(500), and hides only if the flag
        /// is still false. bdGL is hidden when open, otherwise bdBottom.
        /// </summary>
        private void spGL_MouseLeave(object sender, MouseEventArgs e)
        {
            isPopupVisible = false;
            CommonUtil.Sleep(500);
            if (!isPopupVisible)
            {
                if (bdGL.Visibility == Visibility.Visible)
                {
                    bdGL.Visibility = Visibility.Collapsed;
                }
                else
                {
                    bdBottom.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Leaving the popup itself hides it at once, with no delay.
        /// </summary>
        private void bdGL_MouseLeave(object sender, MouseEventArgs e)
        {
            isPopupVisible = false;
            if (bdGL.Visibility == Visibility.Visible)
            {
                bdGL.Visibility = Visibility.Collapsed;
            }
            else
            {
                bdBottom.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Entering bdGL sets the flag so a pending spGL_MouseLeave check keeps the popup open.
        /// </summary>
        private void bdGL_MouseEnter(object sender, MouseEventArgs e)
        {
            isPopupVisible = true;
        }

        private void btnSpan_Click(object sender, RoutedEventArgs e)
        {
            ShowMask();
        }
        /// <summary>
        /// Acts only when no uses remain. int.Parse throws if tbRemain holds non-numeric text.
        /// </summary>
        private void btnOptimizeTxt_MouseLeave(object sender, MouseEventArgs e)
        {
            if (int.Parse(tbRemain.Text) > 0)
            {
                return;
            }
            isPopupVisible = false;
            CommonUtil.Sleep(500);
            if (!isPopupVisible)
            {
                if (bdBottom.Visibility == Visibility.Visible)
                {
                    bdBottom.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Same check as btnOptimizeTxt_MouseLeave, with a 1000 ms wait.
        /// </summary>
        private void btnOptimizeImage_MouseLeave(object sender, MouseEventArgs e)
        {
            if (int.Parse(tbRemain.Text) > 0)
            {
                return;
            }
            isPopupVisible = false;
            CommonUtil.Sleep(1000);
            if (!isPopupVisible)
            {
                if (bdBottom.Visibility == Visibility.Visible)
                {
                    bdBottom.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void btnCommand_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens the command menu and flips the arrow icons; HidePopMenu reverses both.
        /// </summary>
        private void btnCommand_Click(object sender, RoutedEventArgs e)
        {
            vbDown.Visibility = Visibility.Visible;
            vbUp.Visibility = Visibility.Collapsed;
            mnuCommandPopup.IsOpen = true;
        }

        private void btnCommand_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Entry point for sending a request. With no uses left it opens bdBottom instead.
        /// Otherwise type 4 or 5 goes to SearchImageByKey and types 0 to 3 go to SearchTxtByKey.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (tbRemain.Text.Equals("0"))
                {
                    isPopupVisible = true;
                    bdBottom.Visibility = Visibility.Visible;
                    return;
                }
                if (type >= 4)
                {
                    SearchImageByKey();
                }
                else
                {
                    SearchTxtByKey();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Handles the buttons on result cards: the text comes from the Button's Tag and the action
        /// from its Content. 插入 adds a 600 x 200 textbox at (100, 100) that shrinks text to fit
        /// when IsCopyMenuEnabled is true or no shape is selected, and otherwise calls
        /// FillSlideShape with true. 替换 calls FillSlideShape with false. 复制 puts the text on the
        /// clipboard and shows a confirmation.
        /// </summary>
        private void DoAsStatus(object sender, MouseButtonEventArgs e)
        {
            Button button = (Button)sender;
            string selText;
            string shapeId = null;
            // Only the shapeId output is used; the returned text is discarded.
            CommonUtil.GetSlideShape(ref shapeId);
            selText = button.Tag.ToString();
            if (button.Content.Equals("插入"))
            {
                if (IsCopyMenuEnabled() || string.IsNullOrEmpty(shapeId))
                {
                    Shape textbox = PPTApp.App.ActiveWindow.Selection.SlideRange[1].Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 100, 100, 600, 200);
                    textbox.TextFrame2.AutoSize = MsoAutoSize.msoAutoSizeTextToFitShape;
                    textbox.TextFrame.TextRange.Text = selText;
                }
                else
                {
                    CommonUtil.FillSlideShape(selText, true);
                }
            }
            else if (button.Content.Equals("替换"))
            {
                CommonUtil.FillSlideShape(selText, false);
            }
            else if (button.Content.Equals("复制"))
            {
                Clipboard.SetDataObject(selText);
                new CXTipMessage("复制成功。", EMessageType.success, 5000).Show(Entity.PPTApp.Instance);
            }
        }

        /// <summary>
        /// Returns whether the command-bar button found by FindControl with id 21 is currently
        /// enabled.
        /// </summary>
        private bool IsCopyMenuEnabled()
        {
            bool isEnabled = true;
            if (PPTApp.App.CommandBars.FindControl(MsoControlType.msoControlButton, 21).Enabled)
            {
                isEnabled = true;
            }
            else
            {
                isEnabled = false;
            }
            return isEnabled;
        }

        /// <summary>
        /// Relabels the main buttons of every result card by the same rule the request methods use:
        /// 替换 when a shape is selected and IsCopyMenuEnabled is true, otherwise 插入. Cards are found
        /// as direct Border children of spMain named bdResult, which works because the XAML clones
        /// keep the template's Name. Buttons showing 复制 are left alone, and any exception is
        /// swallowed so the timer tick ends quietly.
        /// </summary>
        private void RefreshButtonContent()
        {
            string content;
            string shapeId = null;
            try
            {
                CommonUtil.GetSlideShape(ref shapeId);
                if (string.IsNullOrEmpty(shapeId))
                {
                    content = "插入";
                }
                else
                {
                    if (IsCopyMenuEnabled())
                    {
                        content = "替换";
                    }
                    else
                    {
                        content = "插入";
                    }
                }
                foreach (var child in this.spMain.Children)
                {
                    if (child.GetType().Name.Equals("Border"))
                    {
                        if (((Border)child).Name.Equals("bdResult"))
                        {
                            foreach (var item in ((Panel)((Decorator)child).Child).Children)
                            {
                                if (item is System.Windows.Controls.Button)
                                {
                                    Button bt = (Button)item;
                                    if (!bt.Content.Equals("复制"))
                                    {
                                        bt.Content = content;
                                    }
                                }
                            }
                        } 
                    }
                }
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Shows bdMask with a version panel, but only when the effective space type is user; it is
        /// resolved the same way as in spGL_MouseEnter. spVer is cleared first so it hosts only one
        /// panel, chosen from CurrentUser.type. The panel's CloseForm event is tied to
        /// frm_closeForm.
        /// </summary>
        private void ShowMask()
        {
            ucPersonalVer ucPersonalVer = new ucPersonalVer();
            ucTeamVer ucTeamVer = new ucTeamVer();
            Microsoft.Office.Interop.PowerPoint.Presentation presentation;
            string spaceType = null;

            presentation = PPTApp.App.ActivePresentation;
            if (CXRibbon._isValidDoc)
            {
                spaceType = presentation.Tags[ConstUtil.SpaceType];
            }
            if (string.IsNullOrEmpty(spaceType))
            {
                spaceType = NetworkUtil.CurrentUser.curSpaceType;
            }

            if (spaceType.Equals(ESpaceType.user.ToString()))
            {
                bdMask.Visibility = Visibility.Visible;
                this.spVer.Children.Clear();
                if (NetworkUtil.CurrentUser.type.Equals(ConstUtil.Personal))
                {
                    ucPersonalVer.CloseForm += frm_closeForm;
                    this.spVer.Children.Add(ucPersonalVer);
                }
                else
                {
                    ucTeamVer.CloseForm += frm_closeForm;
                    this.spVer.Children.Add(ucTeamVer);
                }
            }
        }

        /// <summary>
        /// Hides the mask but leaves the panel in spVer until the next ShowMask clears it.
        /// </summary>
        public void frm_closeForm()
        {
            bdMask.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same delayed-close check as btnOptimizeImage_MouseLeave, applied when the pointer leaves
        /// the enabled send canvas.
        /// </summary>
        private void cvEnable_MouseLeave(object sender, MouseEventArgs e)
        {
            if (int.Parse(tbRemain.Text) > 0)
            {
                return;
            }
            isPopupVisible = false;
            CommonUtil.Sleep(1000);
            if (!isPopupVisible)
            {
                if (bdBottom.Visibility == Visibility.Visible)
                {
                    bdBottom.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Clicking the remaining-uses count opens the same mask as btnSpan.
        /// </summary>
        private void tbRemain_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowMask();
        }

        /// <summary>
        /// Opens the hyperlink by passing its NavigateUri's absolute URI to Process.Start.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo((sender as System.Windows.Documents.Hyperlink).NavigateUri.AbsoluteUri));
        }
    }
}
