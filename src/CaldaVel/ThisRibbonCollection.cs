/*
 * Exposes the CXMenu ribbon through the Office Tools ribbon collection, looking it up with
 * GetRibbon<CXMenu> on each property read.
 */
namespace CaldaVel
{
    using Microsoft.Office.Tools.Ribbon;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal CXMenu CXMenu
        {
            get
            {
                return this.GetRibbon<CXMenu>();
            }
        }

        /// <summary>
        /// Passes the factory straight to RibbonCollectionBase and sets nothing else.
        /// </summary>
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : base(factory)
        {
        }
    }
}
