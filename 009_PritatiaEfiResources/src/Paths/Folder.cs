/*
 * Holds one level of a tree of TreeItem objects: a Folder owns an ObservableCollection of child
 * folders and TreeContent items, and its methods walk, build and edit that tree recursively.
 * GetFolder parses a slash path and descends by child name, creating missing folders on request
 * and merging repeated annotations, which sets Top.NormalizeRequired so DoNormalize can later
 * rewrite each content's path from Top.GetPritatiaPath. NewContent, NewFolder and Adopt add or
 * move items, Filter and ExpandCollapseChildren drive IsVisible and IsExpanded, and three lazily
 * built collection views present Contents sorted for binding.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Pritatia.Efi.Resources.Paths
{
	/// <summary>
	/// Derivative of <see cref="TreeItem"/> that acts as a directory of other <see cref="Folder"/>s and/or <see cref="TreeContent"/>s.
	/// </summary>
	public class Folder : TreeItem
	{
		public Folder(Component component, Folder? parent = null) : this(component.Name, parent, component.Annotation) { }
		public Folder(string name, Folder? parent = null, string? annotation = null) : base(parent, annotation)
		{
			// Contents is created once and never replaced, so the collection views built later
			// stay bound to this same instance.
			Contents = new ObservableCollection<TreeItem>();
			Contents.CollectionChanged += Contents_CollectionChanged;
			_name = name;

		}

		private void Contents_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// With recurse, every descendant folder is set depth-first before this one; TreeContent
		/// children are left untouched.
		/// </summary>
		public void ExpandCollapseChildren(bool expand, bool recurse)
		{
			if (recurse)
				foreach (var tItem in Contents)
				{
					if (tItem is Folder folder)
						folder.ExpandCollapseChildren(expand, recurse);

				}
			IsExpanded = expand;
		}

		/// <summary>
		/// Expands every ancestor up to the root and then this folder, so it is reachable in an
		/// expanded view; children keep their state.
		/// </summary>
		public void ExpandAndShowFolder()
		{
			for (Folder? parent = this.Parent; parent != null; parent = parent.Parent)
			{
				parent.IsExpanded = true;
			}
			IsExpanded = true;
		}
		/// <summary>
		/// Inserts at position clamped to the end. Example: with 4 children, position 10 gives
		/// index 4 (append), 2 inserts before the third child, and -1 or any other negative value
		/// appends.
		/// </summary>
		public TreeContent NewContent(IPritatiaPath pathObj, int position = -1, string? annotation = null)
		{
			if (pathObj == null)
				throw new Exception("Null Path Object");

			var tc = new TreeContent(pathObj, this, annotation);
			int c = Contents.Count;
			int index = (position == -1) ? c : Math.Min(position, c);
			if (index > -1)
			{
				Contents.Insert(index, tc);
			}
			else
				Contents.Add(tc);

			// While the tree is being built the path object's Path is kept as given; afterwards it
			// is rewritten to the path Top computes for the new node, and the change is logged.
			if (!Top.BuildingTree)
			{
				var ppath = Top?.GetPritatiaPath(tc);
				Top?.Logger.Info($"new cntnt path chg![{pathObj.Path}>{pathObj.Name}] -> [{ppath}]");
				pathObj.Path = ppath;
			}

			return tc;
		}
		/// <summary>
		/// Always appends, without checking for an existing child of the same name; GetFolder with
		/// create is the way to reuse folders.
		/// </summary>
		public Folder NewFolder(string name)
		{
			var folder = new Folder(name, this);
			Contents.Add(folder);
			return folder;
		}

		/// <summary>
		/// Child <see cref="Folder"/>s and <see cref="TreeContent"/>'s belonging to this <see cref="Folder"/>.
		/// </summary>
		public ObservableCollection<TreeItem> Contents { get; }
		/// <summary>
		/// View of <see cref="Contents"/> sorted by <see cref="TreeItem.Position"/>.
		/// </summary>
		public ICollectionView PositionView
		{
			// Created on first read and cached; the sort looks up the property "Position" by
			// string, so renaming it breaks the order without a compile error.
			get
			{
				if (_positionView == null)
				{
					_positionView = new ListCollectionView(Contents);
					_positionView.SortDescriptions.Add(new SortDescription("Position", ListSortDirection.Ascending));
				}
				return _positionView;
			}
		}
		/// <summary>
		/// View of <see cref="Contents"/> sorted by <see cref="TreeItem.Name"/>, filtered by <see cref="Folder"/>.
		/// </summary>
		public ICollectionView FoldersView
		{
			get
			{
				if (_foldersView == null)
				{
					_foldersView = new ListCollectionView(Contents);
					_foldersView.SortDescriptions.Add(new SortDescription("IsFolder", ListSortDirection.Ascending));
					_foldersView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
					_foldersView.Filter = tc => tc is Folder;
				}
				return _foldersView;
			}
		}
		/// <summary>
		/// View of <see cref="Contents"/> sorted by <see cref="TreeItem.Name"/> with <see cref="Folder"/>s first.
		/// </summary>
		public ICollectionView ContentsView
		{
			// IsFolder descending puts folders (true) before content (false); each group is then
			// ordered by name.
			get
			{
				if (_contentsView == null)
				{
					_contentsView = new ListCollectionView(Contents);
					_contentsView.SortDescriptions.Add(new SortDescription("IsFolder", ListSortDirection.Descending));
					_contentsView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
				}
				return _contentsView;
			}
		}

		/// <summary>
		/// Name of item.
		/// </summary>
		public override string Name
		{
			get
			{
				return _name;
			}
			// Only a changed value updates the field, calls RecurseNotify, then raises
			// PropertyChanged; assigning the same name does nothing.
			set
			{
				if (value != _name)
				{
					_name = value;
					RecurseNotify(this);
					RaisePropChanged("Name");
				}
			}
		}

		/// <summary>
		/// Folder set as true.
		/// </summary>
		public override bool IsFolder
		{
			get
			{
				return true;
			}
		}
		#region Adding/Removing Folder(s) & Content(s)
		/// <summary>
		/// Matches each component to a child Folder of the same Name. A missing level returns null
		/// unless create is set, in which case a folder is inserted at the component's Position
		/// clamped to the end; an existing level merges the component's annotation. A path with no
		/// components returns this folder.
		/// </summary>
		protected Folder? GetFolderWithPath(Path path, bool create)
		{
			var currentFolder = this;
			var nextFolder = this;
			foreach (var component in path.Components)
			{
				nextFolder = currentFolder.Contents.FirstOrDefault(t => t is Folder && component.Name == t.Name) as Folder;
				if (nextFolder == null)
				{
					// folder doesn't exist at current pritatiaPath node, if create not set return null

					if (!create)
					{
						return null;
					}
					nextFolder = new Folder(component, currentFolder);
					int c = currentFolder.Contents.Count;
					int index = (component.Position == -1) ? c : Math.Min(component.Position, c);
					if (index > -1)
					{
						currentFolder.Contents.Insert(index, nextFolder);
					}
					else
						currentFolder.Contents.Add(nextFolder);

				}
				else
				{
					Top.NormalizeRequired |= MergeDeclarations(component, nextFolder);
				}
				currentFolder = nextFolder;
			}

			return nextFolder;
		}

		/// <summary>
		/// Update the annotation when a component is declared more than once.
		/// </summary>
		private bool MergeDeclarations(Component currentComponent, Folder currentFolder)
		{
			bool ret = false;
			// The later declaration wins: its annotation, even a null one, replaces the folder's,
			// and true tells the caller normalization is needed.
			if (currentFolder.Annotation != currentComponent.Annotation)
			{
				Top?.Logger?.Warning("cnflc ann: " + currentFolder.Annotation + " -> " + currentComponent.Annotation);
				currentFolder.Annotation = currentComponent.Annotation;
				ret = true;
			}
			return ret;
		}
		/// <summary>
		/// Empty segments are dropped by Path, so "a//b/" resolves like "a/b".
		/// </summary>
		public Folder? GetFolder(string path, bool create)
		{
			if (string.IsNullOrEmpty(path))
				return this;
			return GetFolderWithPath(new Path(path), create);
		}

		/// <summary>
		/// Searches direct children only, by exact, case-sensitive name.
		/// </summary>
		public TreeContent? GetContent(string name)
		{
			return Contents.FirstOrDefault(t => (t is TreeContent) && name == t.Name) as TreeContent;
		}


		/// <summary>
		/// Depth-first in Contents order: each TreeContent passing cond, or every one when cond is
		/// null, is appended, and each Folder is descended into.
		/// </summary>
		static private void RecurseGet(Folder fldr, List<TreeContent> objs, Predicate<TreeContent> cond)
		{
			foreach (var child in fldr.Contents)
			{
				if (child is TreeContent tc)
				{
					if (cond == null || cond(tc))
					{
						objs.Add(tc);
					}
				}
				else if (child is Folder folder)
				{
					RecurseGet(folder, objs, cond);
				}

			}
		}


		public IEnumerable<TreeContent> GetAllContent(Predicate<TreeContent>? cond = null)
		{
			var tcs = new List<TreeContent>();
			RecurseGet(this, tcs, cond);
			return tcs;
		}
		/// <summary>
		/// Collects all content unfiltered, then applies cond to the PathObjects, keeping
		/// depth-first order.
		/// </summary>
		public IPritatiaPath[] GetAllPathObjects(Predicate<IPritatiaPath>? cond = null)
		{
			var tcs = new List<TreeContent>();
			RecurseGet(this, tcs, null);

			var x = tcs.Select(tc => tc.PathObject);

			return cond != null ? x.Where(p => cond(p)).ToArray() : x.ToArray();
		}
		#endregion
		#region Filtering
		/// <summary>
		/// A null predicate makes everything visible and collapses this folder and, by recursion,
		/// each subfolder. Otherwise a folder is visible and expanded only if some descendant
		/// content matches; content whose PathObject is not a T keeps its old IsVisible and does
		/// not count.
		/// </summary>
		public bool Filter<T>(Predicate<T>? pred)
		{
			if (pred == null)
			{
				foreach (var tItem in Contents)
				{
					tItem.IsVisible = true;
					if (tItem is Folder folder)
						folder.Filter<T>(null);
					if (tItem is TreeContent tc)
						tc.IsVisible = true;
				}
				IsVisible = true;
				IsExpanded = false;
				return true;
			}

			bool show = false;
			foreach (var tItem in Contents)
			{
				bool show2 = false;
				if (tItem is Folder folder)
				{
					show2 = folder.Filter(pred);
				}
				else if (tItem is TreeContent tc)
				{
					if (tc.PathObject is T tpp)
					{
						show2 = pred(tpp);
						tItem.IsVisible = show2;
					}
				}
				show |= show2;
			}
			IsVisible = show;
			if (IsVisible) IsExpanded = true;
			return show;

		}

		public void Filter(Predicate<TreeItem>? predicate = null)
		{

		}

		/// <summary>
		/// Depth-first, pre-order: returns the first content whose PathObject matches, or the first
		/// content at all when predicate is null; a match in a subfolder stops the loop before
		/// later siblings.
		/// </summary>
		public TreeContent? FirstOrDefault(Predicate<IPritatiaPath>? predicate = null)
		{
			TreeContent? tc = null;
			for (int idx = 0; tc == null && idx < Contents.Count; idx++)
			{
				if (Contents[idx] is Folder treeDirectoryInfo)
					tc = treeDirectoryInfo.FirstOrDefault(predicate);
				else if (Contents[idx] is TreeContent treeContent)
				{
					if (predicate == null)
						return treeContent;
					else if (predicate(treeContent.PathObject))
						return treeContent;
				}
			}
			return tc;
		}

		/// <summary>
		/// An item from another parent is removed there, reparented, and inserted at atIndex when 0
		/// &lt;= atIndex &lt; Count, else appended. An item already here is only reordered, and
		/// only when atIndex is not -1. Adopting itself, or an item for which IsAncestor is true,
		/// does nothing.
		/// </summary>
		public void Adopt(TreeItem treeItem, int atIndex = -1)
		{
			if (this == treeItem || IsAncestor(treeItem))
				return;

			if (treeItem.Parent != this)
			{
				if (treeItem.Parent != null)
					treeItem.Parent.Contents.Remove(treeItem);

				treeItem.Parent = this;

				if (atIndex > -1 && atIndex < Contents.Count())
				{
					Contents.Insert(atIndex, treeItem);
				}
				else
					Contents.Add(treeItem);

				RecurseNotify(treeItem);
			}
			else
			if (atIndex != -1)
			{
				// reorder
				int pos = Contents.IndexOf(treeItem);

				// atIndex counts the item before it is taken out. Example: with five items, moving
				// index 1 to atIndex 4 becomes Move(1, 3), landing it just before the item that
				// was at index 4.
				if (pos < atIndex)
					atIndex--;

				// An atIndex past the end moves the item to the last slot.
				int ndx = Math.Min(atIndex, Contents.Count - 1);
				Contents.Move(pos, ndx); // NotifyCollectionChanged.Move
				Top?.Logger.Warning("TODO: HERE, LOOP THROUGH CONTENTS AND ONLY RECURSE DOWN NODES AFFECTED");
				RecurseNotify(this);  // can't do inner portion of tree			
			}
		}
		#endregion

		/// <summary>
		/// Rewrites each content's Path, depth-first, from its current place in the tree; content
		/// with a null PathObject is skipped.
		/// </summary>
		protected void DoNormalize()
		{
			for (int i = 0; i < Contents.Count; i++)
			{
				if (Contents[i] is Folder folder)
				{
					folder.DoNormalize();
				}
				else if (Contents[i] is TreeContent tc)
				{
					var p = tc.PathObject;
					if (p != null)
					{
						var newPath = Top?.GetPritatiaPath(tc);
						p.Path = newPath;
					}
				}
			}
		}

		/// <summary>
		/// Format and print directory structure of the tree.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="level"></param>
		public void ToString(TextWriter writer, int level = 0, bool printAnnotation = false)
		{
			{
				for (int i = 0; i < level; i++)
				{
					writer.Write(" |" + "\t");
				}
				var folderName = Name;
				if (printAnnotation && !String.IsNullOrEmpty(Annotation))
					folderName += "<" + Annotation + ">";
				writer.WriteLine("[" + folderName + "]");

				// Sorts a copy, so Contents and any bound views keep their order.
				TreeItem[] itemsByPosition = new TreeItem[Contents.Count];
				Contents.CopyTo(itemsByPosition, 0);

				// prioritize directories over content.
				Array.Sort(itemsByPosition, (TreeItem a, TreeItem b) =>
				{
					// A folder always sorts ahead of a non-folder; two folders or two content
					// items compare equal.
					if (!(a is TreeContent) || !(b is TreeContent))
					{
						if ((a is Folder) && ((b is Folder)))
							return 0;
						return a is Folder ? -1 : 1;
					}
					return 0;
				});

				foreach (var t in itemsByPosition)
				{
					if (t is Folder folder)
						folder.ToString(writer, level + 1, printAnnotation);
					else
					{
						// Content lines reuse the folder's indent and add " |----", while
						// subfolders print one level deeper.
						for (int i = 0; i < level; i++)
						{
							writer.Write(" |" + "\t");
						}
						var itemName = t.Name;
						if (printAnnotation && !String.IsNullOrEmpty(t.Annotation))
							itemName += " <" + t.Annotation + ">";
						writer.WriteLine(" |----" + itemName);

					}
				}
			}
		}

		#region Private Members
		private ICollectionView _positionView;
		private ICollectionView _foldersView;
		private ICollectionView _contentsView;

		private string _name;





		#endregion



	}
}
