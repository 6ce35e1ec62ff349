// Stand-in for Infragistics' ContentPane (Infragistics.Windows.DockManager), written from 005
// ContentPanes/PESContentPane.cs: a headered content control carrying the SerializationId by which a
// dock layout matches the pane when saving and restoring.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.DockManager
{
    public class ContentPane : HeaderedContentControl
    {
        public static readonly DependencyProperty SerializationIdProperty = DependencyProperty.Register(
            "SerializationId", typeof(string), typeof(ContentPane), new PropertyMetadata(string.Empty));
    }
}
