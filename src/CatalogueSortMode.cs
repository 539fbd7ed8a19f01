/*
 * Sort orders for the catalogue: by name, or by price up or down.
 */
namespace RenlaLin
{
    public enum CatalogueSortMode
    {
        Name,
        PriceAscending,
        PriceDescending
    }
}
