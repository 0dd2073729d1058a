namespace BRARORIA.WebApp.ExtendPage.CtrlPage
{
    /// <summary>
    /// FileEditor 文件编辑器
    /// </summary>
    public class FileEditor
    {
    }
}
