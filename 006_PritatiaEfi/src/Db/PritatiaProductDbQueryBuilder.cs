/*
 * Base for product-database query builders. It holds a product id and an optional single-id
 * filter, and QueryString returns whatever the subclass's ToString produces. Filtered turns true
 * only when Filter is set, which the two-argument constructor does.
 */
using Pritatia.Efi.HTL;
using Pritatia.Efi.Sdk;

namespace Pritatia.Efi.Db
{
    #region PritatiaProductDbQueryBuilder
    public abstract class PritatiaProductDbQueryBuilder
    {
        /// <summary>
        /// Placeholder that subclasses replace with their filter clause, or with an empty string
        /// when the query is unfiltered.
        /// </summary>
        internal const string EntityFilterStringToken = @"%%PARAM_FILTER%%";

        private PritatiaProductDbQueryBuilder()
        { }
        public PritatiaProductDbQueryBuilder(int productId, int filterId) : this(productId)
        {
            Filter = filterId;
        }
        public PritatiaProductDbQueryBuilder(int productId)
        {
            ProductId = productId;
        }

        public bool Filtered { get; internal set; }
        private int _id = 0;
        public int Filter
        {
            get { return _id; }
            set { _id = value; Filtered = true; }
        }

        public int ProductId { get; set; }

        public string QueryString => ToString();
    }
    #endregion
}
