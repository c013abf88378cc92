namespace VelriRen.Data
{
    /// <summary>
    /// Lookup of units of measurement by their id
    /// </summary>
    public interface IDataUnitRegistry
    {
        /// <summary>
        /// Units are looked up by an int id, not by name.
        /// </summary>
        DataUnit GetDataUnit(int unit);
    }
}
