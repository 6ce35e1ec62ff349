using System.Reflection;

namespace Pritatia.Efi.Resources.Path
{
    /// <summary>
    /// An implementation of IPritatiaPath that returns static or property based name and path definitions
    /// </summary>
    public class AsIPritatiaPath : IPritatiaPath
    {
        private bool _useStaticValues;
        private string _path;
        private string _name;
        private PropertyInfo? _pathProp;
        private PropertyInfo? _nameProp;

        /// <summary>
        /// Instantiate
        /// </summary>
        /// <param name="obj">The object to wrap</param>
        /// <param name="propertyPath">The member path on obj or the static value of a virtual path </param>
        /// <param name="propertyName">The member name on obj or the static value of a virtual name</param>
        /// <param name="staticValues">If true, the name and path are static values</param>
        public AsIPritatiaPath(object obj, string propertyPath, string propertyName, bool staticValues = false)
        {
            // With static values the strings themselves are returned as the name and path;
            // otherwise they are property names looked up by reflection below.
            _useStaticValues = staticValues;
            _path = propertyPath;
            _name = propertyName;
            Object = obj;
            // The path property is matched first, so if propertyPath and propertyName are the same
            // string only the path property is found and the non-static check throws.
            foreach (var prop in Object.GetType().GetProperties())
            {
                if (prop.Name == propertyPath)
                {
                    _pathProp = prop;
                }
                else if (prop.Name == propertyName)
                {
                    _nameProp = prop;
                }

                // The scan stops once both properties are found, since later public properties
                // cannot change the result.
                if (_nameProp != null && _pathProp != null)
                {
                    break;
                }
            }

            // In static mode the property lookups may stay null, which is allowed only because the
            // getters never touch them in that mode.
            if (!staticValues)
            {
                if (_nameProp == null || _pathProp == null)
                {
                    throw new System.Exception($"Invalid object properties:{_pathProp}, {_nameProp}");
                }
            }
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
        public string? Name
        {
            get
            {
                if (_useStaticValues)
                {
                    return _name;
                }

                // A property whose value is not a string reads back as null rather than throwing.
                return _nameProp.GetValue(Object) as string;
            }

            set
            {
                if (_useStaticValues)
                {
                    _name = value!;
                    return;
                }

                // Read-only properties ignore the assignment silently instead of throwing.
                if (_nameProp.SetMethod != null)
                {
                    _nameProp.SetValue(Object, value);
                }
            }
        }

        public string? Path
        {
            get
            {
                if (_useStaticValues)
                {
                    return _path;
                }

                return _pathProp.GetValue(Object) as string;
            }

            set
            {
                if (_useStaticValues)
                {
                    _path = value!;
                    return;
                }

                if (_pathProp.SetMethod != null)
                {
                    _pathProp.SetValue(Object, value);
                }
            }
        }
    }
}
