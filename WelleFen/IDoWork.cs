namespace WelleFen
{
    interface IDoWork
    {
        /// <summary>
        /// Writes the update file onto the inverter; true once the inverter accepted it.
        /// </summary>
        bool Update(string file);
    }
}
