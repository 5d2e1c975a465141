namespace DataPersistance
{
    /// <summary>
    /// A scene object with state in the save file. The manager finds every MonoBehaviour that
    /// implements it at Start, hands it the loaded data and lets it write into the data on save.
    /// </summary>
    public interface IDataPersistance
    {
        void LoadData(GameData data);
        void SaveData(ref GameData data);
    }
}
