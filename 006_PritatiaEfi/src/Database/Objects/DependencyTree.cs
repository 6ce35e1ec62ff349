/*
 * Models conditions on parameter values as a tree. Each Dependency pairs a parameter id with an
 * expected value and may hold sub-dependencies. A tree holds only when every node and every
 * sub-tree match the values read through a ParameterAccessor.
 */
using Pritatia.Efi.IO;
using System.Collections.Generic;
using System.Linq;

namespace Pritatia.Efi.Database.Objects
{
    public class Dependency
    {
        #region ORM
        public Dependency()
        {
            SubDependencies = new DependencyTree();
        }

        [DbFieldName("dependency_id")]
        public Sdk.Parameters Id { get; internal set; }

        [DbFieldName("value")]
        public object Value { get; internal set; }
        #endregion

        #region Accessors
        public DependencyTree SubDependencies { get; }
        #endregion

        public override string ToString()
        {
            return $"{(Sdk.Parameters)Id}(?={Value}";
        }

        /// <summary>
        /// Both sides are converted to int before comparing, so a stored "3" matches a read value
        /// of 3. Any read or conversion exception yields false.
        /// </summary>
        public bool IsTrue(ParameterAccessor parameterAccessor)
        {
            bool rVal = false;
            try
            {

                int v = System.Convert.ToInt32(Value);
                int ex = System.Convert.ToInt32(parameterAccessor.Read((Sdk.Parameters)Id, 0));
                rVal = v == ex;
            }
            catch
            {

            }

            return rVal;
        }
    }

    public class DependencyTree : List<Dependency>
    {
        /// <summary>
        /// An empty tree is true. All sub-trees are checked before the nodes themselves, and each
        /// loop stops at the first false.
        /// </summary>
        public bool IsTrue(ParameterAccessor parameterAccessor)
        {
            bool rVal = true;

            for (int i = 0; rVal && i < Count; i++)
                rVal = this.ElementAt(i).SubDependencies.IsTrue(parameterAccessor);
            for (int i = 0; rVal && i < Count; i++)
                rVal = this.ElementAt(i).IsTrue(parameterAccessor);

            return rVal;
        }
    }
}
