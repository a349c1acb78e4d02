// 宿主替身：VSTO 运行时 Microsoft.VisualStudio.Tools.Applications.Runtime 中宿主启动插件的入口。
namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>
    /// 宿主（PowerPoint 一方）启动、询问、关闭插件的入口，由 AddInBase 实现
    /// </summary>
    public interface IEntryPoint
    {
        void Initialize();

        void FinishInitialization();

        object RequestService(System.Guid serviceGuid);

        void OnShutdown();
    }
}
