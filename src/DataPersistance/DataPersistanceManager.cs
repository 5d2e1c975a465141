/*
 * Loads the save file at start and saves it on request. It builds a file handler from the
 * inspector settings and gathers every scene MonoBehaviour that implements IDataPersistance.
 * Loading passes one shared GameData to each gathered object, and saving lets each object write
 * into that same instance by ref before the handler writes it to disk. It registers itself in a
 * shared socket asset in Awake, so other scripts can reach it without a scene reference.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DataPersistance
{
    public class DataPersistanceManager : MonoBehaviour, IDataPersistanceManager
    {
        [SerializeField] private DataPersistanceManagerSocket dataPersistanceManagerSocket;

        [SerializeField] private string fileName;
        private FileDataHandler _dataHandler;
        [SerializeField] private bool useEncryption;

        private List<IDataPersistance> _dataPersistanceObjects;
        private GameData _gameData;

        private void Awake()
        {
            dataPersistanceManagerSocket.Instance = this;
        }
        
        private void Start()
        {
            // The handler and the object list are only built here, so LoadGame or SaveGame called
            // before Start finds them null.
            _dataHandler = new FileDataHandler(Application.persistentDataPath, fileName, useEncryption);
            _dataPersistanceObjects = FindAllDataPersistanceObjects();
            LoadGame();
        }

        public void NewGame()
        {
            _gameData = new GameData();
        }

        public void LoadGame()
        {
            _gameData = _dataHandler.Load();

            // When the file is missing or could not be read, a fresh GameData is kept and no
            // object's LoadData is called, so each object keeps its own defaults.
            if (_gameData == null)
            {
                Debug.Log("No game data found. Creating new game data.");
                _gameData = new GameData();
                return;
            }

            foreach (IDataPersistance dataPersistance in _dataPersistanceObjects)
            {
                dataPersistance.LoadData(_gameData);
            }
        }

        public void SaveGame()
        {
            foreach (var dataPersistanceObject in _dataPersistanceObjects)
            {
                dataPersistanceObject.SaveData(ref _gameData);
            }

            _dataHandler.Save(_gameData);
        }

        private List<IDataPersistance> FindAllDataPersistanceObjects()
        {
            return FindObjectsOfType<MonoBehaviour>().OfType<IDataPersistance>().ToList();
        }
    }
}
