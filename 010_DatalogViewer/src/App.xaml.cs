namespace DatalogViewer
{
    public partial class App : DatalogViewerApplication
    {
    }
}
