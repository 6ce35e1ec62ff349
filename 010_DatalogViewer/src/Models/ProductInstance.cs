/*
 * Plain data holder for a product's display name and tooltip text.
 */
namespace DatalogViewer.Models
{
    public class ProductInstance
    {
        public ProductInstance()
        {

        }

        public string Name { get; set; }

        public string Tooltip { get; set; }
    }
}
