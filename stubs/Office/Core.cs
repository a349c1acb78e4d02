// 宿主替身：Office 共享库 Microsoft.Office.Core（office.dll 互操作程序集）中插件用到的部分。
// 真实的 Office 在此无法获得；这里是普通 C# 类型，数值与 Office 相同。
// CommandBarControl、IRibbonControl 由 src/CaldaVel/Utils/OfficeCoreInterfaces.cs 声明。
namespace Microsoft.Office.Core
{
    public interface _IMsoOleAccDispObj { }

    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoTriStateMixed = -2
    }

    public enum MsoShapeType
    {
        msoAutoShape = 1,
        msoGroup = 6,
        msoPicture = 13,
        msoPlaceholder = 14,
        msoTextBox = 17
    }

    public enum MsoAutoShapeType
    {
        msoShapeRoundedRectangle = 5
    }

    public enum MsoAutoSize
    {
        msoAutoSizeNone = 0,
        msoAutoSizeTextToFitShape = 2
    }

    public enum MsoZOrderCmd
    {
        msoBringToFront = 0
    }

    public enum MsoTextOrientation
    {
        msoTextOrientationHorizontal = 1
    }

    public enum MsoControlType
    {
        msoControlButton = 1
    }

    public enum MsoLineDashStyle
    {
        msoLineSolid = 1,
        msoLineDash = 4
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionRight = 2
    }

    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNone = 0,
        msoCTPDockPositionRestrictNoChange = 1
    }

    /// <summary>
    /// 功能区 XML 扩展：PowerPoint 调用 GetCustomUI 取得标记
    /// </summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>
    /// 功能区界面（onLoad 回调收到），InvalidateControl 使该控件的回调重新取值
    /// </summary>
    public interface IRibbonUI
    {
        void InvalidateControl(string ControlID);
    }

    /// <summary>
    /// 文本框架2（Shape.TextFrame2），与 TextFrame 共用同一段文字
    /// </summary>
    public class TextFrame2
    {
        private readonly TextRange2 _textRange;

        internal TextFrame2(System.Func<string> get, System.Action<string> set)
        {
            _textRange = new TextRange2(get, set);
        }

        /// <summary>
        /// AutoSize is only stored in this stub. In Office, setting it to msoAutoSizeTextToFitShape
        /// also shrinks the text to fit the shape.
        /// </summary>
        public MsoAutoSize AutoSize { get; set; }

        public TextRange2 TextRange { get { return _textRange; } }
    }

    public class TextRange2
    {
        private readonly System.Func<string> _get;
        private readonly System.Action<string> _set;

        internal TextRange2(System.Func<string> get, System.Action<string> set)
        {
            _get = get;
            _set = set;
        }

        public string Text
        {
            get { return _get(); }
            set { _set(value); }
        }
    }

    /// <summary>
    /// 命令栏：ExecuteMso 执行内置命令，FindControl 查找内置控件（插件只查 Id 21“剪切”，有选中的形状时可用）
    /// </summary>
    public class CommandBars
    {
        private const int CutId = 21;
        private readonly System.Action<string> _executeMso;
        private readonly System.Func<bool> _cutEnabled;

        internal CommandBars(System.Action<string> executeMso, System.Func<bool> cutEnabled)
        {
            _executeMso = executeMso;
            _cutEnabled = cutEnabled;
        }

        public void ExecuteMso(string idMso)
        {
            _executeMso(idMso);
        }

        /// <summary>
        /// This stub ignores Type and knows only Id 21: it returns a button whose Enabled comes
        /// from the supplied delegate, and null for any other Id. In Office, FindControl finds any
        /// built-in control by its Id.
        /// </summary>
        public CommandBarButton FindControl(MsoControlType Type, int Id)
        {
            return Id == CutId ? new CommandBarButton { Enabled = _cutEnabled() } : null;
        }
    }

    public class CommandBarButton
    {
        public bool Enabled { get; set; }
    }
}
