// 宿主替身：PowerPoint 对象模型 Microsoft.Office.Interop.PowerPoint（插件用到的部分）。
// 真实的 PowerPoint 在此无法获得；这里是一个内存中的演示文稿模型，让插件代码能运行：
// 应用程序、演示文稿、窗口与选择、幻灯片、形状、标记（Tags）、备注页，保存为文件再打开，导出图片与视频。
// 集合与 Office 一样从 1 开始编号。文件格式：zip 包，内含 ppt/presentation.xml（幻灯片、标记、形状文字）与 ppt/media/ 下的图片。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public delegate void EApplication_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);


    public delegate void EApplication_SlideSelectionChangedEventHandler(SlideRange SldRange);

    public enum PpSlideLayout
    {
        ppLayoutTitleOnly = 11,
        ppLayoutBlank = 12
    }

    public enum PpSaveAsFileType
    {
        ppSaveAsDefault = 11
    }

    public enum PpMediaTaskStatus
    {
        ppMediaTaskStatusNone = 0,
        ppMediaTaskStatusDone = 3,
        ppMediaTaskStatusFailed = 4
    }

    /// <summary>
    /// 从 1 开始编号的只读集合（Office 集合的共同部分）
    /// </summary>
    public abstract class OfficeCollection<T> : IEnumerable
    {
        internal abstract IList<T> Items { get; }

        public int Count { get { return Items.Count; } }

        internal T Item(int index)
        {
            if (index < 1 || index > Items.Count)
            {
                throw new COMException("集合中的索引超出范围：" + index);
            }
            return Items[index - 1];
        }

        // 与 COM 枚举一样：遍历时删除元素不会中断遍历
        public IEnumerator GetEnumerator()
        {
            return Items.ToArray().GetEnumerator();
        }
    }

    /// <summary>
    /// PowerPoint 应用程序。宿主 new Application()，再 Presentations.Add / Open。
    /// </summary>
    public class Application
    {
        private DocumentWindow _activeWindow;
        // 剪贴板上复制的幻灯片（Slide.Copy 放入，ExecuteMso("PasteSourceFormatting") 粘贴）
        private Slide _clipboardSlide;

        public Application()
        {
            Presentations = new Presentations(this);
            Windows = new DocumentWindows();
            CommandBars = new CommandBars(ExecuteMso, () => _activeWindow != null && _activeWindow.Selection.ShapeRange.Count > 0);
        }

        public event EApplication_WindowActivateEventHandler WindowActivate;

        public event EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged;

        public Presentations Presentations { get; private set; }

        public DocumentWindows Windows { get; private set; }

        public CommandBars CommandBars { get; private set; }

        public DocumentWindow ActiveWindow
        {
            get
            {
                if (_activeWindow == null)
                {
                    throw new COMException("没有活动的演示文稿窗口。");
                }
                return _activeWindow;
            }
        }

        public Presentation ActivePresentation
        {
            get { return ActiveWindow.Presentation; }
        }

        /// <summary>
        /// 退出：关闭所有演示文稿
        /// </summary>
        public void Quit()
        {
            // This stub only closes the presentations, dropping unsaved changes, and the
            // Application stays usable; PowerPoint's Quit ends the application itself.
            foreach (Presentation pres in Presentations)
            {
                pres.Close();
            }
        }

        internal void Activate(DocumentWindow window)
        {
            if (window == _activeWindow)
            {
                return;
            }
            _activeWindow = window;
            if (window != null)
            {
                WindowActivate?.Invoke(window.Presentation, window);
            }
        }

        internal void CloseWindow(DocumentWindow window)
        {
            Windows.List.Remove(window);
            if (window == _activeWindow)
            {
                Activate(Windows.List.LastOrDefault());
            }
        }

        internal void OnSlideSelectionChanged(SlideRange range)
        {
            SlideSelectionChanged?.Invoke(range);
        }

        internal void CopyToClipboard(Slide slide)
        {
            // The copy lives only inside this Application object: unlike PowerPoint, Slide.Copy
            // here never touches the Windows clipboard, so only
            // ExecuteMso("PasteSourceFormatting") on the same Application can paste it.
            _clipboardSlide = slide.CloneTo(new Presentation(this), 1);
        }

        private void ExecuteMso(string idMso)
        {
            // Only PasteSourceFormatting is implemented and any other idMso throws a COMException,
            // whereas PowerPoint's ExecuteMso runs any enabled built-in command.
            if (idMso != "PasteSourceFormatting")
            {
                throw new COMException("不支持的命令：" + idMso);
            }
            if (_clipboardSlide == null)
            {
                throw new COMException("剪贴板上没有幻灯片。");
            }
            // 粘贴到活动窗口当前幻灯片之后，并选中粘贴的幻灯片
            DocumentWindow window = ActiveWindow;
            List<Slide> selected = window.Selection.SelectedSlides();
            int index = selected.Count > 0 ? selected.Max(s => s.SlideIndex) + 1 : window.Presentation.Slides.Count + 1;
            _clipboardSlide.CloneTo(window.Presentation, index).Select();
        }
    }

    public class Presentations : OfficeCollection<Presentation>
    {
        private readonly Application _application;
        private readonly List<Presentation> _list = new List<Presentation>();
        private int _untitled;

        internal Presentations(Application application)
        {
            _application = application;
        }

        internal override IList<Presentation> Items { get { return _list; } }

        public Presentation this[int Index] { get { return Item(Index); } }

        public Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            var pres = new Presentation(_application);
            pres.Name = "演示文稿" + (++_untitled);
            return Register(pres, WithWindow);
        }

        /// <summary>
        /// ReadOnly is ignored in this stub, and Load reads only the layout that Write produces, so
        /// a genuine .pptx fails to load; PowerPoint opens real presentations and honours ReadOnly.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            var pres = new Presentation(_application);
            pres.Load(FileName);
            if (Untitled == MsoTriState.msoTrue)
            {
                pres.Name = "演示文稿" + (++_untitled);
            }
            else
            {
                pres.FullName = Path.GetFullPath(FileName);
            }
            return Register(pres, WithWindow);
        }

        private Presentation Register(Presentation pres, MsoTriState withWindow)
        {
            pres.Saved = MsoTriState.msoTrue;
            _list.Add(pres);
            if (withWindow == MsoTriState.msoTrue)
            {
                var window = new DocumentWindow(pres);
                pres.Window = window;
                _application.Windows.List.Add(window);
                _application.Activate(window);
            }
            return pres;
        }

        internal void Remove(Presentation pres)
        {
            _list.Remove(pres);
        }
    }

    public class Presentation
    {
        private string _name;
        private int _nextSlideId = 256;
        private PpMediaTaskStatus _createVideoStatus = PpMediaTaskStatus.ppMediaTaskStatusNone;

        internal Presentation(Application application)
        {
            Application = application;
            Slides = new Slides(this);
            Tags = new Tags(this);
            PageSetup = new PageSetup(this);
        }

        public Application Application { get; private set; }

        public Slides Slides { get; private set; }

        public Tags Tags { get; private set; }

        public PageSetup PageSetup { get; private set; }

        public MsoTriState Saved { get; set; }

        internal DocumentWindow Window { get; set; }

        /// <summary>
        /// 完整路径；从未保存过时与 Name 相同
        /// </summary>
        public string FullName { get; internal set; }

        public string Name
        {
            get { return string.IsNullOrEmpty(Path) ? _name : System.IO.Path.GetFileName(FullName); }
            internal set { _name = value; FullName = value; }
        }

        /// <summary>
        /// 所在文件夹；从未保存过时为空
        /// </summary>
        public string Path
        {
            get { return System.IO.Path.IsPathRooted(FullName ?? "") ? System.IO.Path.GetDirectoryName(FullName) : ""; }
        }

        /// <summary>
        /// 文稿中用到的字体：有文字时为主题字体（本模型的文字都用主题字体）
        /// </summary>
        public Fonts Fonts
        {
            get
            {
                bool hasText = Slides.List.SelectMany(s => s.Shapes.List).Any(sh => sh.Text.Length > 0);
                return new Fonts(hasText ? new List<Font> { new Font(Shape.ThemeFont) } : new List<Font>());
            }
        }

        public PpMediaTaskStatus CreateVideoStatus { get { return _createVideoStatus; } }

        internal int NewSlideId()
        {
            return _nextSlideId++;
        }

        // 从文件读入的幻灯片保留原 SlideID，此后新建的编号排在其后
        internal int LoadedSlideId(int slideId)
        {
            _nextSlideId = Math.Max(_nextSlideId, slideId + 1);
            return slideId;
        }

        internal void Changed()
        {
            Saved = MsoTriState.msoFalse;
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(Path))
            {
                SaveAs(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _name + ".pptx"));
                return;
            }
            Write(FullName);
            Saved = MsoTriState.msoTrue;
        }

        /// <summary>
        /// FileFormat and EmbedTrueTypeFonts are ignored; whatever the extension, the output is
        /// what Write produces, not the Open XML file that PowerPoint writes.
        /// </summary>
        public void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed)
        {
            Write(FileName);
            FullName = System.IO.Path.GetFullPath(FileName);
            Saved = MsoTriState.msoTrue;
        }

        public void SaveCopyAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed)
        {
            Write(FileName);
        }

        public void Close()
        {
            Application.Presentations.Remove(this);
            if (Window != null)
            {
                Application.CloseWindow(Window);
                Window = null;
            }
        }

        /// <summary>
        /// 导出视频：按幻灯片顺序写入各页画面（JPEG 帧），写完即完成
        /// </summary>
        public void CreateVideo(string FileName, bool UseTimingsAndNarrations = true, int DefaultSlideDuration = 5, int VertResolution = 720, int FramesPerSecond = 30, int Quality = 85)
        {
            // Unlike PowerPoint, which encodes an actual video in the background and reports
            // progress through CreateVideoStatus, this stub writes the frames synchronously,
            // ignores timings, duration, frame rate and quality, and sets the status to done
            // before returning.
            int height = VertResolution;
            int width = (int)(height * PageSetup.SlideWidth / PageSetup.SlideHeight);
            using (var stream = File.Create(FileName))
            {
                foreach (Slide slide in Slides.List)
                {
                    using (Bitmap frame = slide.Render(width, height))
                    {
                        frame.Save(stream, ImageFormat.Jpeg);
                    }
                }
            }
            _createVideoStatus = PpMediaTaskStatus.ppMediaTaskStatusDone;
        }

        #region 文件读写

        private const string PartName = "ppt/presentation.xml";

        internal void Write(string fileName)
        {
            var media = new List<KeyValuePair<string, byte[]>>();
            var root = new XElement("presentation",
                new XAttribute("slideWidth", PageSetup.SlideWidth),
                new XAttribute("slideHeight", PageSetup.SlideHeight),
                Tags.ToXml(),
                Slides.List.Select(s => s.ToXml(media)));
            using (var stream = File.Create(fileName))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry(PartName).Open()))
                {
                    writer.Write(root.ToString());
                }
                foreach (var item in media)
                {
                    using (var entry = zip.CreateEntry(item.Key).Open())
                    {
                        entry.Write(item.Value, 0, item.Value.Length);
                    }
                }
            }
        }

        internal void Load(string fileName)
        {
            using (var zip = ZipFile.OpenRead(fileName))
            {
                XElement root;
                ZipArchiveEntry part = zip.GetEntry(PartName) ?? throw new COMException("不是本替身保存的演示文稿：" + fileName);
                using (var reader = new StreamReader(part.Open()))
                {
                    root = XElement.Parse(reader.ReadToEnd());
                }
                Func<string, byte[]> readMedia = name =>
                {
                    using (var source = zip.GetEntry(name).Open())
                    using (var copy = new MemoryStream())
                    {
                        source.CopyTo(copy);
                        return copy.ToArray();
                    }
                };
                PageSetup.SlideWidth = (float)root.Attribute("slideWidth");
                PageSetup.SlideHeight = (float)root.Attribute("slideHeight");
                Tags.FromXml(root.Element("tags"));
                foreach (XElement e in root.Elements("slide"))
                {
                    Slides.Insert(Slides.Count + 1, Slide.FromXml(this, e, readMedia));
                }
            }
        }

        #endregion
    }

    public class PageSetup
    {
        private readonly Presentation _presentation;
        private float _slideWidth = 960;
        private float _slideHeight = 540;

        internal PageSetup(Presentation presentation)
        {
            _presentation = presentation;
        }

        public float SlideWidth
        {
            get { return _slideWidth; }
            set { _slideWidth = value; _presentation.Changed(); }
        }

        public float SlideHeight
        {
            get { return _slideHeight; }
            set { _slideHeight = value; _presentation.Changed(); }
        }
    }

    public class Fonts : OfficeCollection<Font>
    {
        private readonly List<Font> _list;

        internal Fonts(List<Font> list)
        {
            _list = list;
        }

        internal override IList<Font> Items { get { return _list; } }
    }

    public class Font
    {
        internal Font(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// 标记：名称按 PowerPoint 的做法存为大写，取值时不区分大小写；没有的名称取得空字符串
    /// </summary>
    public class Tags
    {
        private readonly Presentation _presentation;
        private readonly List<KeyValuePair<string, string>> _list = new List<KeyValuePair<string, string>>();

        internal Tags(Presentation presentation)
        {
            _presentation = presentation;
        }

        public int Count { get { return _list.Count; } }

        public string this[string Name]
        {
            get
            {
                int i = IndexOf(Name);
                return i < 0 ? "" : _list[i].Value;
            }
        }

        public void Add(string Name, string Value)
        {
            var item = new KeyValuePair<string, string>(Name.ToUpperInvariant(), Value);
            int i = IndexOf(Name);
            if (i < 0)
            {
                _list.Add(item);
            }
            else
            {
                _list[i] = item;
            }
            _presentation.Changed();
        }

        public void Delete(string Name)
        {
            int i = IndexOf(Name);
            if (i >= 0)
            {
                _list.RemoveAt(i);
                _presentation.Changed();
            }
        }

        public string Name(int Index)
        {
            return _list[Index - 1].Key;
        }

        private int IndexOf(string name)
        {
            return _list.FindIndex(p => p.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        internal void CopyTo(Tags target)
        {
            target._list.AddRange(_list);
        }

        internal XElement ToXml()
        {
            return new XElement("tags", _list.Select(p => new XElement("tag", new XAttribute("name", p.Key), new XAttribute("value", p.Value ?? ""))));
        }

        internal void FromXml(XElement e)
        {
            foreach (XElement tag in e.Elements("tag"))
            {
                _list.Add(new KeyValuePair<string, string>((string)tag.Attribute("name"), (string)tag.Attribute("value")));
            }
        }
    }

    public class Slides : OfficeCollection<Slide>
    {
        private readonly Presentation _presentation;
        internal readonly List<Slide> List = new List<Slide>();

        internal Slides(Presentation presentation)
        {
            _presentation = presentation;
        }

        internal override IList<Slide> Items { get { return List; } }

        public Slide this[int Index] { get { return Item(Index); } }

        public Slide Add(int Index, PpSlideLayout Layout)
        {
            var slide = new Slide(_presentation, _presentation.NewSlideId());
            if (Layout == PpSlideLayout.ppLayoutTitleOnly)
            {
                slide.Shapes.AddPlaceholder("标题 1");
            }
            Insert(Index, slide);
            return slide;
        }

        /// <summary>
        /// 不带参数时为全部幻灯片；参数为序号数组时为这几张
        /// </summary>
        public SlideRange Range(object Index = null)
        {
            // Index must be a sequence of ints here; a single number or a slide name, which
            // PowerPoint's Slides.Range accepts, makes the cast throw InvalidCastException.
            return new SlideRange(Index == null ? List.ToList() : ((IEnumerable<int>)Index).Select(Item).ToList());
        }

        internal void Insert(int index, Slide slide)
        {
            if (index < 1 || index > List.Count + 1)
            {
                throw new COMException("幻灯片位置超出范围：" + index);
            }
            List.Insert(index - 1, slide);
            _presentation.Changed();
        }
    }

    /// <summary>
    /// 一组幻灯片（选择、Slides.Range、备注页）；单页属性取第一张
    /// </summary>
    public class SlideRange : OfficeCollection<Slide>
    {
        private readonly List<Slide> _list;

        internal SlideRange(List<Slide> list)
        {
            _list = list;
        }

        internal override IList<Slide> Items { get { return _list; } }

        public Slide this[int Index] { get { return Item(Index); } }

        public Tags Tags { get { return Item(1).Tags; } }

        public string Name { get { return Item(1).Name; } }

        public Shapes Shapes { get { return Item(1).Shapes; } }

        public void Delete()
        {
            foreach (Slide slide in _list)
            {
                slide.Delete();
            }
        }
    }

    public class Slide
    {
        private readonly Presentation _presentation;
        private string _name;
        private Slide _notesPage;

        internal Slide(Presentation presentation, int slideId)
        {
            _presentation = presentation;
            SlideID = slideId;
            Tags = new Tags(presentation);
            Shapes = new Shapes(this);
        }

        internal Presentation Presentation { get { return _presentation; } }


        public int SlideID { get; private set; }

        public int SlideIndex { get { return _presentation.Slides.List.IndexOf(this) + 1; } }

        public int SlideNumber { get { return SlideIndex; } }

        public string Name
        {
            get { return _name ?? "Slide" + SlideID; }
            set { _name = value; _presentation.Changed(); }
        }

        public Tags Tags { get; private set; }

        public Shapes Shapes { get; private set; }

        /// <summary>
        /// 备注页：占位符 1 为幻灯片图像，占位符 2 为备注正文
        /// </summary>
        public SlideRange NotesPage
        {
            get
            {
                if (_notesPage == null)
                {
                    // 备注页随幻灯片而有，建立它不算修改文稿
                    MsoTriState saved = _presentation.Saved;
                    _notesPage = new Slide(_presentation, 0);
                    _notesPage.Shapes.AddPlaceholder("幻灯片图像占位符 1");
                    _notesPage.Shapes.AddPlaceholder("备注占位符 2");
                    _presentation.Saved = saved;
                }
                return new SlideRange(new List<Slide> { _notesPage });
            }
        }

        public void Delete()
        {
            _presentation.Slides.List.Remove(this);
            _presentation.Changed();
        }

        public void MoveTo(int toPos)
        {
            List<Slide> list = _presentation.Slides.List;
            if (toPos < 1 || toPos > list.Count)
            {
                throw new COMException("幻灯片位置超出范围：" + toPos);
            }
            list.Remove(this);
            list.Insert(toPos - 1, this);
            _presentation.Changed();
        }

        public void Copy()
        {
            _presentation.Application.CopyToClipboard(this);
        }

        /// <summary>
        /// 在其演示文稿的窗口中选中本页（引发 SlideSelectionChanged）
        /// </summary>
        public void Select()
        {
            if (_presentation.Window == null)
            {
                throw new COMException("演示文稿没有窗口。");
            }
            _presentation.Window.Selection.Select(new List<Slide> { this }, new List<Shape>());
        }

        /// <summary>
        /// 导出：FilterName 为 pptx 时写出只含本页的演示文稿，否则写出图片（jpg，其余为 png）；
        /// 宽高为 0 时取页面大小（96 dpi）
        /// </summary>
        public void Export(string FileName, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0)
        {
            string filter = FilterName.TrimStart('.').ToLowerInvariant();
            if (filter == "pptx")
            {
                var single = new Presentation(_presentation.Application);
                single.PageSetup.SlideWidth = _presentation.PageSetup.SlideWidth;
                single.PageSetup.SlideHeight = _presentation.PageSetup.SlideHeight;
                CloneTo(single, 1);
                single.Write(FileName);
                return;
            }
            int width = ScaleWidth > 0 ? ScaleWidth : (int)(_presentation.PageSetup.SlideWidth * 96 / 72);
            int height = ScaleHeight > 0 ? ScaleHeight : (int)(_presentation.PageSetup.SlideHeight * 96 / 72);
            using (Bitmap image = Render(width, height))
            {
                // Only jpg or jpeg give JPEG; every other filter, including gif, bmp or tif, which
                // PowerPoint writes in their own formats, is saved as PNG under the given name.
                image.Save(FileName, filter == "jpg" || filter == "jpeg" ? ImageFormat.Jpeg : ImageFormat.Png);
            }
        }

        /// <summary>
        /// 画出本页：白底，各形状的外框、图片与文字
        /// </summary>
        internal Bitmap Render(int width, int height)
        {
            var image = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                g.ScaleTransform(width / _presentation.PageSetup.SlideWidth, height / _presentation.PageSetup.SlideHeight);
                // Fill is ignored and text is always drawn in 18-point black sans serif, so
                // exported images do not carry the fills and text formatting that PowerPoint
                // renders.
                foreach (Shape shape in Shapes.List)
                {
                    shape.Draw(g);
                }
            }
            return image;
        }

        internal Slide CloneTo(Presentation target, int index)
        {
            var copy = new Slide(target, target.NewSlideId());
            copy._name = _name;
            Tags.CopyTo(copy.Tags);
            foreach (Shape shape in Shapes.List)
            {
                shape.CloneTo(copy);
            }
            copy.NotesPage.Shapes.Placeholders[2].Text = NotesPage.Shapes.Placeholders[2].Text;
            target.Slides.Insert(index, copy);
            return copy;
        }

        internal XElement ToXml(List<KeyValuePair<string, byte[]>> media)
        {
            return new XElement("slide",
                new XAttribute("id", SlideID),
                _name == null ? null : new XAttribute("name", _name),
                Tags.ToXml(),
                Shapes.List.Select(sh => sh.ToXml(media)),
                new XElement("notes", NotesPage.Shapes.Placeholders[2].Text));
        }

        internal static Slide FromXml(Presentation presentation, XElement e, Func<string, byte[]> readMedia)
        {
            var slide = new Slide(presentation, presentation.LoadedSlideId((int)e.Attribute("id")));
            slide._name = (string)e.Attribute("name");
            slide.Tags.FromXml(e.Element("tags"));
            foreach (XElement s in e.Elements("shape"))
            {
                Shape.FromXml(slide, s, readMedia);
            }
            slide.NotesPage.Shapes.Placeholders[2].Text = (string)e.Element("notes");
            return slide;
        }
    }

    public class Shapes : OfficeCollection<Shape>
    {
        private readonly Slide _slide;
        private int _nextShapeId = 2;
        internal readonly List<Shape> List = new List<Shape>();

        internal Shapes(Slide slide)
        {
            _slide = slide;
        }

        internal override IList<Shape> Items { get { return List; } }

        /// <summary>
        /// 占位符（按加入顺序编号）
        /// </summary>
        public Placeholders Placeholders
        {
            get { return new Placeholders(List.Where(s => s.Type == MsoShapeType.msoPlaceholder).ToList()); }
        }

        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            // Orientation is ignored in this stub; the text box is always drawn horizontally,
            // unlike PowerPoint, which honours vertical orientations.
            return Add(MsoShapeType.msoTextBox, "文本框", Left, Top, Width, Height);
        }

        public Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height)
        {
            // The Type argument is ignored: every auto shape is named 圆角矩形 and drawn as a plain
            // rectangle, whereas PowerPoint creates the requested shape.
            return Add(MsoShapeType.msoAutoShape, "圆角矩形", Left, Top, Width, Height);
        }

        /// <summary>
        /// 插入图片（图片内容存入文稿）；宽高为 -1 时取图片原始大小
        /// </summary>
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            // LinkToFile and SaveWithDocument are ignored and the picture bytes are always
            // embedded; PowerPoint can instead keep only a link to the file.
            byte[] data = File.ReadAllBytes(FileName);
            using (var stream = new MemoryStream(data))
            using (Image picture = Image.FromStream(stream))
            {
                if (Width < 0)
                {
                    Width = picture.Width * 72 / picture.HorizontalResolution;
                }
                if (Height < 0)
                {
                    Height = picture.Height * 72 / picture.VerticalResolution;
                }
            }
            Shape shape = Add(MsoShapeType.msoPicture, "图片", Left, Top, Width, Height);
            shape.Picture = data;
            return shape;
        }

        internal Shape AddPlaceholder(string name)
        {
            Shape shape = Add(MsoShapeType.msoPlaceholder, null, 0, 0, _slide.Presentation.PageSetup.SlideWidth, 100);
            shape.Name = name;
            return shape;
        }

        internal Shape Add(MsoShapeType type, string namePrefix, float left, float top, float width, float height)
        {
            var shape = new Shape(_slide, _nextShapeId++, type)
            {
                Left = left,
                Top = top,
                Width = width,
                Height = height
            };
            shape.Name = namePrefix + " " + shape.Id;
            List.Add(shape);
            _slide.Presentation.Changed();
            return shape;
        }
    }

    public class Placeholders : OfficeCollection<Shape>
    {
        private readonly List<Shape> _list;

        internal Placeholders(List<Shape> list)
        {
            _list = list;
        }

        internal override IList<Shape> Items { get { return _list; } }

        public Shape this[int Index] { get { return Item(Index); } }
    }

    public class ShapeRange : OfficeCollection<Shape>
    {
        private readonly List<Shape> _list;

        internal ShapeRange(List<Shape> list)
        {
            _list = list;
        }

        internal override IList<Shape> Items { get { return _list; } }

        public Shape this[int Index] { get { return Item(Index); } }

        public TextFrame2 TextFrame2 { get { return Item(1).TextFrame2; } }
    }

    public class Shape
    {
        private readonly Slide _slide;
        private string _text = "";

        internal Shape(Slide slide, int id, MsoShapeType type)
        {
            _slide = slide;
            Id = id;
            Type = type;
            TextFrame = new TextFrame(this);
            TextFrame2 = new TextFrame2(() => Text, v => Text = v);
            Fill = new FillFormat();
            Line = new LineFormat();
            Adjustments = new Adjustments();
        }

        public int Id { get; private set; }

        public string Name { get; set; }

        public MsoShapeType Type { get; private set; }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public TextFrame TextFrame { get; private set; }

        public TextFrame2 TextFrame2 { get; private set; }

        public FillFormat Fill { get; private set; }

        public LineFormat Line { get; private set; }

        public Adjustments Adjustments { get; private set; }

        internal string Text
        {
            get { return _text; }
            set { _text = value ?? ""; _slide.Presentation.Changed(); }
        }

        internal const string ThemeFont = "等线";

        internal byte[] Picture { get; set; }

        public void Delete()
        {
            _slide.Shapes.List.Remove(this);
            _slide.Presentation.Changed();
        }

        public void ZOrder(MsoZOrderCmd ZOrderCmd)
        {
            // 置于顶层：移到形状列表末尾
            _slide.Shapes.List.Remove(this);
            _slide.Shapes.List.Add(this);
            _slide.Presentation.Changed();
        }

        internal void Draw(Graphics g)
        {
            var bounds = new RectangleF(Left, Top, Width, Height);
            if (Picture != null)
            {
                using (var stream = new MemoryStream(Picture))
                using (Image picture = Image.FromStream(stream))
                {
                    g.DrawImage(picture, bounds);
                }
            }
            if (Line.Visible == MsoTriState.msoTrue)
            {
                using (var pen = new Pen(Color.FromArgb(Line.ForeColor.RGB & 0xFF, (Line.ForeColor.RGB >> 8) & 0xFF, (Line.ForeColor.RGB >> 16) & 0xFF), Line.Weight))
                {
                    g.DrawRectangle(pen, Left, Top, Width, Height);
                }
            }
            if (_text.Length > 0)
            {
                using (var font = new System.Drawing.Font(FontFamily.GenericSansSerif, 18))
                {
                    g.DrawString(_text, font, Brushes.Black, bounds);
                }
            }
        }

        internal Shape CloneTo(Slide slide)
        {
            Shape copy = slide.Shapes.Add(Type, null, Left, Top, Width, Height);
            copy.Name = Name;
            copy._text = _text;
            copy.Picture = Picture;
            return copy;
        }

        internal XElement ToXml(List<KeyValuePair<string, byte[]>> media)
        {
            string mediaName = null;
            if (Picture != null)
            {
                mediaName = "ppt/media/image" + (media.Count + 1) + ".bin";
                media.Add(new KeyValuePair<string, byte[]>(mediaName, Picture));
            }
            return new XElement("shape",
                new XAttribute("name", Name),
                new XAttribute("type", Type),
                new XAttribute("left", Left),
                new XAttribute("top", Top),
                new XAttribute("width", Width),
                new XAttribute("height", Height),
                mediaName == null ? null : new XAttribute("media", mediaName),
                _text);
        }

        internal static void FromXml(Slide slide, XElement e, Func<string, byte[]> readMedia)
        {
            Shape shape = slide.Shapes.Add((MsoShapeType)Enum.Parse(typeof(MsoShapeType), (string)e.Attribute("type")), null,
                (float)e.Attribute("left"), (float)e.Attribute("top"), (float)e.Attribute("width"), (float)e.Attribute("height"));
            shape.Name = (string)e.Attribute("name");
            shape._text = e.Value;
            string mediaName = (string)e.Attribute("media");
            if (mediaName != null)
            {
                shape.Picture = readMedia(mediaName);
            }
        }
    }

    public class TextFrame
    {
        internal TextFrame(Shape shape)
        {
            TextRange = new TextRange(shape);
        }

        public TextRange TextRange { get; private set; }
    }

    public class TextRange
    {
        private readonly Shape _shape;

        internal TextRange(Shape shape)
        {
            _shape = shape;
        }

        public string Text
        {
            get { return _shape.Text; }
            set { _shape.Text = value; }
        }

        /// <summary>
        /// 用剪贴板上的文字替换本段文字
        /// </summary>
        public void Paste()
        {
            _shape.Text = System.Windows.Forms.Clipboard.GetText();
        }
    }

    public class FillFormat
    {
        internal FillFormat()
        {
            Visible = MsoTriState.msoTrue;
        }

        public MsoTriState Visible { get; set; }
    }

    public class LineFormat
    {
        internal LineFormat()
        {
            Visible = MsoTriState.msoFalse;
            Weight = 0.75F;
            ForeColor = new ColorFormat();
            DashStyle = MsoLineDashStyle.msoLineSolid;
        }

        public MsoTriState Visible { get; set; }

        public float Weight { get; set; }

        public ColorFormat ForeColor { get; private set; }

        public float Transparency { get; set; }

        public MsoLineDashStyle DashStyle { get; set; }
    }

    public class ColorFormat
    {
        /// <summary>
        /// 颜色值：红 + 绿 * 256 + 蓝 * 65536
        /// </summary>
        public int RGB { get; set; }
    }

    /// <summary>
    /// 形状调整值（从 1 开始编号）
    /// </summary>
    public class Adjustments
    {
        private readonly Dictionary<int, float> _values = new Dictionary<int, float>();

        public float this[int Index]
        {
            get { return _values.TryGetValue(Index, out float value) ? value : 0; }
            set { _values[Index] = value; }
        }
    }

    public class DocumentWindows : OfficeCollection<DocumentWindow>
    {
        internal readonly List<DocumentWindow> List = new List<DocumentWindow>();

        internal override IList<DocumentWindow> Items { get { return List; } }

        public DocumentWindow this[int Index] { get { return Item(Index); } }
    }

    public class DocumentWindow
    {
        private static int _nextHwnd = 0x10010;

        internal DocumentWindow(Presentation presentation)
        {
            Presentation = presentation;
            // Handles are made-up numbers, the first window getting 0x10012 and each later one 2
            // more; unlike PowerPoint's HWND, no Windows window exists behind them.
            HWND = _nextHwnd += 2;
            Selection = new Selection(this);
            View = new View(this);
        }


        public Presentation Presentation { get; private set; }

        /// <summary>
        /// 窗口标题：演示文稿的文件名
        /// </summary>
        public string Caption { get { return Presentation.Name; } }

        public int HWND { get; private set; }

        public Selection Selection { get; private set; }

        public View View { get; private set; }

        public void Activate()
        {
            Presentation.Application.Activate(this);
        }
    }

    /// <summary>
    /// 窗口中的选择：选中的幻灯片与形状。没有选中时视图停在第一张幻灯片上；
    /// 选中的幻灯片被删除后，停在原位置的幻灯片上。
    /// </summary>
    public class Selection
    {
        private readonly DocumentWindow _window;
        private List<Slide> _slides = new List<Slide>();
        private List<Shape> _shapes = new List<Shape>();
        private int _lastIndex = 1;

        internal Selection(DocumentWindow window)
        {
            _window = window;
        }

        public SlideRange SlideRange { get { return new SlideRange(SelectedSlides()); } }

        public ShapeRange ShapeRange
        {
            get
            {
                _shapes.RemoveAll(s => !SelectedSlides().Any(sl => sl.Shapes.List.Contains(s)));
                return new ShapeRange(_shapes.ToList());
            }
        }

        /// <summary>
        /// 组合内选中的形状（本模型没有组合，故为空）
        /// </summary>
        public ShapeRange ChildShapeRange { get { return new ShapeRange(new List<Shape>()); } }

        /// <summary>
        /// 选中形状的文字
        /// </summary>
        public TextRange TextRange { get { return ShapeRange[1].TextFrame.TextRange; } }

        internal List<Slide> SelectedSlides()
        {
            List<Slide> all = _window.Presentation.Slides.List;
            _slides.RemoveAll(s => !all.Contains(s));
            if (_slides.Count == 0 && all.Count > 0)
            {
                _slides.Add(all[Math.Min(_lastIndex, all.Count) - 1]);
            }
            if (_slides.Count > 0)
            {
                _lastIndex = _slides[0].SlideIndex;
            }
            return _slides.ToList();
        }

        internal void Select(List<Slide> slides, List<Shape> shapes)
        {
            _slides = slides;
            _shapes = shapes;
            _window.Presentation.Application.OnSlideSelectionChanged(SlideRange);
        }
    }

    public class View
    {
        private readonly DocumentWindow _window;

        internal View(DocumentWindow window)
        {
            _window = window;
        }

        /// <summary>
        /// 当前显示的幻灯片
        /// </summary>
        public object Slide { get { return _window.Selection.SlideRange[1]; } }

        public void GotoSlide(int Index)
        {
            _window.Presentation.Slides[Index].Select();
        }
    }
}
