using System.Reflection;

namespace Pritatia.Efi.Resources.Path
{
    /// <summary>
    /// An implementation of IPritatiaPath that returns static name and path definitions
    /// </summary>
    public class LiteralIPritatiaPath : IPritatiaPath
    {
        /// <summary>
        /// These reflection fields are never assigned in this class.
        /// </summary>
        private PropertyInfo? _pathProp;
        private PropertyInfo? _nameProp;

        /// <summary>
        /// Instantiate
        /// </summary>
        /// <param name="obj">The object to wrap</param>
        /// <param name="path">The literal path</param>
        /// <param name="name">The literal name</param>
        public LiteralIPritatiaPath(object obj, string path, string name )
        {
            // Name and path are plain stored values here; the wrapped object is never read for
            // them.
            Object = obj;
            Name = name;
            Path = path;
        }

        /// <summary>
        /// The wrapped object
        /// </summary>
        public object Object { get; }

        public PritatiaPathFlags PathFlags { get; set; }
        public long Created { get; set; }
        public long Modified { get; set; }

        /// <summary>
        /// Gets or Sets the name
        /// </summary>
        public string? Name { get; set; }
        public string? Path { get; set; }
    }
}
