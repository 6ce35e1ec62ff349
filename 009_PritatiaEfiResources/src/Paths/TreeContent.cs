using System.IO;

using Pritatia.Efi.Resources.Path;

namespace Pritatia.Efi.Resources.Paths
{
    /// <summary>
    /// A leaf file in the path tree
    /// </summary>
    public class TreeContent : TreeItem
    {
        /// <inheritdoc/>
        public override bool IsFolder => false;

        /// <summary>
        /// Instantiate
        /// </summary>
        /// <param name="pathObj">IPritatiaPath interface to an object</param>
        /// <param name="parent">The parent folder (can be null)</param>
        /// <param name="annotation">An annotation for the content</param>
        internal TreeContent(IPritatiaPath pathObj, Folder? parent, string? annotation = null)
            : base(parent, annotation)
        {
            // The path object is kept as given; Name below guards against it being null, so a null
            // wrapper yields a null name rather than throwing.
            PathObject = pathObj;
        }

        /// <summary>
        /// IPritatiaPath interface to an object
        /// </summary>
        public IPritatiaPath PathObject { get; }

        /// <inheritdoc/>
        public override string? Name
        {
            get
            {
                return PathObject?.Name;
            }

            set
            {
                if (PathObject != null)
                {
                    PathObject.Name = value;
                    // The change is raised only after the wrapped object accepted the new name,
                    // and never when there is no path object.
                    RaisePropChanged();
                }
            }
        }

        /// <inheritdoc/>
        public override string? ToString() => Path;
    }
}
