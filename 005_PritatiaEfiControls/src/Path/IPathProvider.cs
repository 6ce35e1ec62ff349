using Pritatia.Efi.Resources;
using Pritatia.Efi.Resources.Paths;
using System;
using System.Windows;

namespace Pritatia.Efi.Controls.Path;

/// <summary>
/// Signature for handlers given the TreeContent that navigation arrived at.
/// </summary>
public delegate void NavigatedToContentHandler(TreeContent content);

/// <summary>
/// Path provider that backs a Browser instance
/// </summary>
public interface IPathProvider
{
	/// <summary>
	/// Root item to display
	/// </summary>
	Root GetRoot();

	/// <summary>
	/// Objects to display here
	/// </summary>
	IPritatiaPath[] GetObjects();

	/// <summary>
	/// Content in taskbar to use for display
	/// </summary>
	DataTemplate GetTemplate(IPritatiaPath pritatiaPath, DependencyObject container);

	/// <summary>
	/// Whether or not these two objects can be used as a move source/destination.
	/// </summary>
	bool CanMove(TreeItem source, TreeItem destination);

	/// <summary>
	/// Whether or not the object can be deleted
	/// </summary>
	bool CanDelete(TreeItem from);

	/// <summary>
	/// Called upon an object to delete
	/// </summary>
    void Delete(IPritatiaPath[] pritatiaPathObj, TreeItem from);

    /// <summary>
	/// Create a new object from current item
	/// </summary>
	IPritatiaPath Create(string path, object treeContext);

    /// <summary>
	/// Create many new objects from the current object
	/// </summary>
	void CreateMany(string path, object treeContext);

    /// <summary>
    /// What type does the content that can be "created" produce.
    /// </summary>
    Type NewContentType(string path, object treeContext);
}
