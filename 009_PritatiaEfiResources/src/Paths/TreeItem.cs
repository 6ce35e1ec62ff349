/*
 * Base for every node in the path tree, providing parent links, sibling position, root lookup,
 * slash-joined paths and change notifications for selection, visibility, expansion and annotation.
 * A node's Path is its parent's text, a slash and its name, so the parent's text decides the
 * prefix. Changing an annotation walks the subtree below the node and rewrites each content's
 * stored path through the root's GetPritatiaPath. It then raises a Path change on every node it
 * visits.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pritatia.Efi.Resources.Paths
{
    public abstract class TreeItem : INotifyPropertyChanged
    {
        protected string? _annotation;
        protected bool _isSelected;
        protected bool _isVisible;
        protected bool _isExpanded;

        public abstract string Name { get; set; }

        public abstract bool IsFolder { get; }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters raise events
        /// without naming themselves.
        /// </summary>
        internal void RaisePropChanged([CallerMemberName] string propName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));

        public TreeItem(Folder? parent = null, string? annotation = null)
        {
            Parent = parent;
            _annotation = annotation;
            // Nodes start visible, while selection and expansion start false.
            _isVisible = true;
        }

        public int Position
        {
            get
            {
                // A parentless node reports 0. Any other node reports its index in the parent's
                // Contents, which is the same index the root writes into decorated segments.
                if (Parent == null)
                    return 0;
                return Parent.Contents.IndexOf(this);
            }
        }

        public string? Annotation
        {
            get => _annotation;
            set
            {
                // Only a real change rewrites the paths below this node and notifies listeners;
                // setting the same value does nothing.
                if (_annotation != value)
                {
                    _annotation = value;
                    RecurseNotify(this);
                    RaisePropChanged();
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropChanged();
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropChanged();
                }
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropChanged();
                }
            }
        }

        public Folder? Parent { get; internal set; }

        public bool IsRelative(TreeItem item)
        {
            // Both nodes must share a non-null Root, so nodes outside any rooted tree are never
            // relatives.
            var root = Top;
            return root != null && root == item.Top;
        }

        public bool IsRelative(object? item)
        {
            var ti = item as TreeItem;
            return ti != null && IsRelative(ti);
        }

        public bool IsAncestor(TreeItem item)
        {
            // True when item is one of this node's parents at any depth. The node itself is not
            // counted, and the loop stops at the first match.
            var isAncestor = false;
            for (var anc = this.Parent; anc != null && !isAncestor; anc = anc.Parent)
            {
                isAncestor = (anc == item);
            }
            return isAncestor;
        }

        /// <summary>
        /// Returns the root of the tree.
        /// </summary>
        public virtual Root? Top
        {
            get
            {
                // A root returns itself. Other nodes walk to the topmost parent, and the result is
                // null when there is no parent or that topmost node is not a Root.
                if (this as Root != null) return this as Root;
                Folder? tp = null;
                for (var tr = Parent; tr != null; tr = tr.Parent)
                {
                    tp = tr;
                }
                return tp as Root;
            }
        }

        /// <summary>
        /// A null Parent interpolates as empty, so a parentless node's Path is "/" followed by its
        /// name.
        /// </summary>
        public string Path => $"{Parent}{'/'}{Name}";

        public override string ToString()
        {
            return Path;
        }

        protected void RecurseNotify(TreeItem? treeItem)
        {
            if (treeItem != null)
            {
                if (treeItem is Folder fld)
                {
                    // Folders pass the notification to every child, so the whole subtree below is
                    // reached.
                    foreach (var item in fld.Contents)
                    {
                        RecurseNotify(item);
                    }
                }
                else if (treeItem is TreeContent content)
                {
                    var path = content.PathObject;
                    // The stored path becomes the folder path from GetPritatiaPath, decorated when
                    // the root asks for decorations.
                    var newPath = Top?.GetPritatiaPath(content);
                    Top?.Logger.Info($"noti path chg![{path!.Path}>{path.Name}] -> [{newPath}]");
                    // Top comes from the node RecurseNotify was first called on. When it is null,
                    // newPath is null and the stored path is left unchanged.
                    if (newPath != null) path.Path = newPath;
                }
                // Raised for folders and content alike, after any path rewrite.
                treeItem.RaisePropChanged(nameof(Path));
            }
        }
    }
}
