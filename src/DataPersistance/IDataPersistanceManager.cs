namespace DataPersistance
{
    /// <summary>
    /// What other objects may ask of the save manager through its socket: writing the current
    /// state of the scene to the save file.
    /// </summary>
    public interface IDataPersistanceManager
    {
        void SaveGame();
    }
}
