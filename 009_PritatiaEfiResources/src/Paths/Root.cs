/*
 * Holds the top of a folder tree and builds such trees from path-bearing objects. Each object is
 * placed under the folder its path names, with a position and annotation parsed from that path.
 * The BuildTree overloads mark the root as BuildingTree while inserting, and the array overload
 * that takes a root name hands its work to the overload taking an existing root. GetPritatiaPath,
 * AncestorPath and SubPath turn a node's place in the tree back into path text, either plain or
 * decorated with each node's index among its siblings and its annotation. TreeItem calls
 * GetPritatiaPath when an annotation changes, so the decoration format here decides the paths
 * written back into content objects.
 */
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources.Paths;
using System.Collections;

namespace Pritatia.Efi.Resources.Paths
{
    /// <summary>
    /// A special Folder associated with some non-local content, not necessarily on any file share.
    /// </summary>
    public class Root : Folder
    {
        /// <summary>
        /// Format for one decorated segment: the position padded to four digits, then the name,
        /// then the annotation. For example, position 7, name "a" and annotation "x" give
        /// "!0007!a:x", and a null annotation leaves the tail empty, as in "!0007!a:".
        /// </summary>
        private const string DecoratedNameFormatString = "!{0:D4}!{1}:{2}";
        public object? Tag { get; set; }

        /// <summary>
        /// When set, GetPritatiaPath returns decorated paths instead of plain folder paths.
        /// </summary>
        public bool IncludeDecorationsInPath { get; set; }

        public bool NormalizeRequired { get; internal set; }

        public bool IncludeRootInPath { get; internal set; }

        internal bool BuildingTree { get; private set; }

        public Root(string name) : this(name, null, null)
        {
        }

        public Root(string name, object? tag) : this(name, tag, null)
        {
        }
        public Root(string name, object? tag, IPritatiaLogger? logger) : base(name, null, null)
        {
            Tag = tag;
            Logger = logger!;
            IncludeRootInPath = false;
            Logger = DebugLogger.SafeLogger(logger);
        }

        public override string ToString()
        {
            // Returns empty unless IncludeRootInPath is set, so a direct child's Path, built as
            // parent text plus '/' plus name, comes out as "/child" with no root name in front.
            return IncludeRootInPath ? base.ToString() : string.Empty;
        }

        /// <summary>
        /// A root is its own Top.
        /// </summary>
        public override Root Top => this;

        public IPritatiaLogger Logger { get; set; }

        /// <summary>
        /// Returns the path of the folder holding a content item, or the path of a folder,
        /// decorated with positions and annotations when IncludeDecorationsInPath is set.
        /// </summary>
        /// <param name="treeItem">The item whose directory path is needed</param>
        /// <returns>The item's directory path</returns>
        public string GetPritatiaPath(TreeItem treeItem)
        {
            // Content is tested first. Folders, the root included, fall to the second branch, and
            // any other item yields an empty string.
            if (treeItem is TreeContent content)
            {
                if (IncludeDecorationsInPath)
                    return ToPathWithDecorations(content);
                // Without decorations, content maps to its parent folder's Path, or to empty when
                // it has no parent.
                return content.Parent?.Path ?? string.Empty;
            }

            if (treeItem is Folder folder)
            {
                if (IncludeDecorationsInPath)
                    return ToPathWithPosition(folder);
                return folder.Path;
            }
            return string.Empty;
        }

        private static string ToPathWithDecorations(TreeContent? content)
        {
            if (content == null || content.Parent == null) return string.Empty;
            // Position is the content's index in its parent's Contents, and the name slot is left
            // empty. For example, content at index 0 with annotation "n" under a folder decorated
            // "/!0002!a:/" yields "/!0002!a:/!0000!:n".
            var position = content.Parent.Contents.IndexOf(content);
            return ToPathWithPosition(content.Parent) + string.Format(DecoratedNameFormatString, position, string.Empty, content.Annotation);
        }

        private static string ToPathWithPosition(Folder? fld)
        {
            if (fld == null) return string.Empty;
            // Recursion stops at the Root, which contributes only "/". Every other folder appends
            // its decorated segment and a trailing slash, so folder "a" at index 2 with no
            // annotation directly under the root gives "/!0002!a:/".
            if ((fld as Root) != null)
            {
                return '/'.ToString();
            }
            else
            {
                var position = fld.Parent!.Contents.IndexOf(fld);
                return ToPathWithPosition(fld.Parent) + string.Format(DecoratedNameFormatString, position, fld.Name, fld.Annotation) + '/'.ToString();
            }
        }

        /// <summary>
        /// Apply the decorations added to the path objects to reflect the location on the tree
        /// where they were inserted.
        /// </summary>
        public void Normalize(bool forceNormalize = false)
        {
            // DoNormalize runs only when NormalizeRequired is set or the caller forces it;
            // otherwise the call does nothing.
            if (NormalizeRequired || forceNormalize)
            {
                DoNormalize();
            }
        }

        public static string AncestorPath(TreeItem startNode, bool decortate = false)
        {
            if (startNode == null) return string.Empty;
            var nd = startNode as Folder;
            var tc = startNode as TreeContent;
            // Content starts from its parent folder, so its own name never appears in the result.
            if (tc != null) nd = tc.Parent!;
            var decorations = new List<string> { };
            var includeRoot = nd!.Top.IncludeRootInPath;
            // Walks up to the top, inserting each name at the front so the list reads top-down.
            // The top node itself is included, and Skip(1) drops it unless its Top has
            // IncludeRootInPath. For example, root "r" with folders "a" and "b" gives "a/b" or
            // "r/a/b", with no leading slash.
            for (; nd != null; nd = nd.Parent)
            {
                var str = decortate ? Component.Decorate(nd.Name, nd.Position, nd.Annotation) : nd.Name;
                decorations.Insert(0, str);
            }
            var pp = string.Join('/', decorations.Skip(includeRoot ? 0 : 1));
            return pp;
        }

        public static string SubPath(TreeContent node, Folder? startNode = null, bool decortate = false)
        {
            if (!decortate)
                throw new NotImplementedException("Implement non decorated version");

            // With no start folder, or with the root as the start, the content's stored
            // path-object path is returned as it stands.
            if (startNode == null || startNode is Root)
                return node.PathObject!.Path;

            var nd = node.Parent!;
            var decorations = new List<string> { };
            _ = new Path(node.PathObject!.Path);
            // Collects decorated folder names top-down, from the content's parent up to but not
            // including startNode; the content's own name is not added.
            for (; nd != startNode; nd = nd.Parent!)
            {
                var str = Component.Decorate(nd.Name, nd.Position, nd.Annotation);
                decorations.Insert(0, str);
            }
            var ppath = string.Join('/', decorations);
            return ppath;
        }

        public static Root BuildTree(IEnumerable<IPritatiaPath>? objs, string rootName, object? rootTag = null, IPritatiaLogger? logger = null)
        {
            // A null sequence yields an empty root.
            if (objs == null) return new Root(rootName, rootTag, logger);

            Root root = new(rootName, rootTag, logger);
            root.IncludeRootInPath = false;
            // BuildingTree stays true only while objects are inserted, and the finally block
            // clears it even after a failure.
            root.BuildingTree = true;
            try
            {
                foreach (var obj in objs)
                {
                    Folder fld = root;

                    // Objects whose path is at the root go straight into the root; the others go
                    // into the folder GetFolder finds from the path.
                    if (!Pritatia.Efi.Resources.Paths.Path.AtRoot(obj.Path))
                        fld = root.GetFolder(obj.Path, true);

                    // The position and annotation parsed from the path are passed to NewContent
                    // together with the object.
                    Pritatia.Efi.Resources.Paths.Path.GetObjectDecorations(obj.Path, out var pos, out var ann);
                    fld.NewContent(obj, pos, ann);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop. Its message is logged, and the root is returned
                // holding only the objects inserted before the failure.
                root?.Logger.Error(ex.Message);
            }
            finally
            {
                root!.BuildingTree = false;
            }
            return root;
        }

        public static Root BuildTree(Root root, IPritatiaPath[]? objs, IPritatiaLogger? logger = null, bool tagView = false)
        {
            if (objs == null) return root;
            root.BuildingTree = true;
            try
            {
                for (int i = 0; i < objs.Length; i++)
                {
                    var obj = objs[i];
                    Folder fld = root;

                    // With tagView, every object is put directly in the root, whatever its path.
                    if (!Pritatia.Efi.Resources.Paths.Path.AtRoot(obj.Path) && !tagView)
                        fld = root.GetFolder(obj.Path, true);

                    Pritatia.Efi.Resources.Paths.Path.GetObjectDecorations(obj.Path, out var pos, out var ann);
                    fld.NewContent(obj, pos, ann);
                }
            }
            catch (Exception ex)
            {
                root?.Logger.Error(ex.Message);
            }
            finally
            {
                root.BuildingTree = false;
            }
            return root;
        }

        public static Root BuildTree(IPritatiaPath[]? objs, string rootName, object? rootTag = null, IPritatiaLogger? logger = null)
        {
            if (objs == null) return new Root(rootName, rootTag, logger);

            Root root = new(rootName, rootTag);
            root.IncludeRootInPath = false;

            // Hands the new root to the overload above, with tagView false.
            return BuildTree(root, objs, logger);
        }
    }
}
