/*
 * Four catalogue applications that differ only in sort order. One follows the configured default
 * sort, read when opened, and the other three fix name, ascending-price or descending-price order.
 */
namespace RenlaLin
{
    public class MoonCatalogueApplication : BaseMoonCatalogueApplication
    {
        protected override CatalogueSortMode SortMode => Configuration.DefaultSort.Value;
    }

    public class MoonCatalogueNameApplication : BaseMoonCatalogueApplication
    {
        protected override CatalogueSortMode SortMode => CatalogueSortMode.Name;
    }

    public class MoonCataloguePriceApplication : BaseMoonCatalogueApplication
    {
        protected override CatalogueSortMode SortMode => CatalogueSortMode.PriceAscending;
    }

    public class MoonCataloguePriceDescendingApplication : BaseMoonCatalogueApplication
    {
        protected override CatalogueSortMode SortMode => CatalogueSortMode.PriceDescending;
    }
}
