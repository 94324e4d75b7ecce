namespace aqua.Services.Lookup
{
    /// <summary>
    /// Gives the item-name substitution of the current customer.
    /// </summary>
    public interface IItemNameSubstitutionService
    {
        ItemNameSubstitution GetItemNameSubstitution();
    }
}
