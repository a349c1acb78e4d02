// 替身：SharpVectors（SVG 显示库，此处的包源不提供）。SvgViewbox 只保存 Source，不绘制 SVG。
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://sharpvectors.codeplex.com/svgc/", "SharpVectors.Converters")]

namespace SharpVectors.Converters
{
    public class SvgViewbox : Viewbox
    {
        public Uri Source { get; set; }
    }
}
