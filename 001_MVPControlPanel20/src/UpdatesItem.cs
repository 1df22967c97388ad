namespace MVPControlPanel20
{
    /// <summary>
    /// One file of a software update, as the Advanced page lists it.
    /// </summary>
    class UpdatesItem
    {
    }
}
