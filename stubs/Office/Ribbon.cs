// 宿主替身：VSTO 功能区设计器 Microsoft.Office.Tools.Ribbon（CXMenu 继承的 RibbonBase 及其控件）。
// 控件由 RibbonFactory 创建。
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Imitates the VSTO ribbon designer types as plain in-memory objects: each RibbonBase adds
    /// itself to the factory it is built with, and GetRibbon returns the first ribbon of the
    /// requested type found there, creating one otherwise.
    /// </summary>
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        internal RibbonControlEventArgs()
        {
        }
    }

    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1
    }

    /// <summary>
    /// 创建功能区控件；也记下用它创建的功能区，供 RibbonCollectionBase.GetRibbon 取用
    /// </summary>
    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();

        internal RibbonFactory()
        {
        }

        public RibbonTab CreateRibbonTab() { return new RibbonTab(); }

        public RibbonGroup CreateRibbonGroup() { return new RibbonGroup(); }

        public RibbonButton CreateRibbonButton() { return new RibbonButton(); }

        public RibbonToggleButton CreateRibbonToggleButton() { return new RibbonToggleButton(); }

        public RibbonMenu CreateRibbonMenu() { return new RibbonMenu(); }
    }

    /// <summary>
    /// 设计器功能区的基类
    /// </summary>
    public class RibbonBase : Component
    {
        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            Tabs = new List<RibbonTab>();
            factory.Ribbons.Add(this);
        }

        public RibbonFactory Factory { get; private set; }

        public IList<RibbonTab> Tabs { get; private set; }

        public string Name { get; set; }

        public string RibbonType { get; set; }
    }

    /// <summary>
    /// 插件的功能区集合（ThisRibbonCollection 继承）：GetRibbon 取得该类功能区，尚无时创建
    /// </summary>
    public class RibbonCollectionBase
    {
        private readonly RibbonFactory _factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            _factory = factory;
        }

        public T GetRibbon<T>() where T : RibbonBase
        {
            return _factory.Ribbons.OfType<T>().FirstOrDefault() ?? (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    /// <summary>
    /// 功能区控件的共同部分；Id 即控件名
    /// </summary>
    public class RibbonControl
    {
        public RibbonControl()
        {
            Enabled = true;
            Visible = true;
        }

        public string Name { get; set; }

        public string Id { get { return Name; } }

        public object Tag { get; set; }

        public bool Enabled { get; set; }

        public bool Visible { get; set; }
    }

    public class RibbonTab : RibbonControl
    {
        internal RibbonTab()
        {
            Groups = new List<RibbonGroup>();
        }

        public string Label { get; set; }

        public IList<RibbonGroup> Groups { get; private set; }
    }

    public class RibbonGroup : RibbonControl
    {
        internal RibbonGroup()
        {
            Items = new List<RibbonControl>();
        }

        public string Label { get; set; }

        public IList<RibbonControl> Items { get; private set; }
    }

    public class RibbonButton : RibbonControl
    {
        internal RibbonButton()
        {
        }

        /// <summary>
        /// Nothing in this stub raises Click, so its handlers never run; in VSTO, Office raises it
        /// when the user clicks the button.
        /// </summary>
        public event RibbonControlEventHandler Click;

        public string Label { get; set; }

        public Image Image { get; set; }

        public bool ShowImage { get; set; }

        public string SuperTip { get; set; }

        public string ScreenTip { get; set; }

        public RibbonControlSize ControlSize { get; set; }
    }

    public class RibbonToggleButton : RibbonControl
    {
        internal RibbonToggleButton()
        {
        }

        public event RibbonControlEventHandler Click;

        public string Label { get; set; }

        public Image Image { get; set; }

        public bool ShowImage { get; set; }

        public RibbonControlSize ControlSize { get; set; }

        /// <summary>
        /// Checked changes only when code sets it; in VSTO a click also flips it.
        /// </summary>
        public bool Checked { get; set; }
    }

    public class RibbonMenu : RibbonControl
    {
        internal RibbonMenu()
        {
            Items = new List<RibbonControl>();
        }

        public string Label { get; set; }

        public Image Image { get; set; }

        public bool ShowImage { get; set; }

        public string SuperTip { get; set; }

        public RibbonControlSize ControlSize { get; set; }

        /// <summary>
        /// 菜单项在打开时才生成（可在运行时增减）
        /// </summary>
        public bool Dynamic { get; set; }

        public IList<RibbonControl> Items { get; private set; }
    }
}
