/*
 * Declares what an endless-mode manager offers: its bus stops and how many sit on each side,
 * spawning and removing chunks by arrays of indexes, two chunk distances, and the stops-survived,
 * time and highscore figures for the end screen. It also holds two serializable pairs: a chunk
 * index with a passenger count, and an index with a Y rotation.
 */
using System;
using System.Collections.Generic;
using Bus.Stops;
using UnityEngine;

namespace Endless
{
    [Serializable]
    public struct ChunkIndexPassengersAmount
    {
        public int chunkIndex;
        public int passengersAmount;
    }
    
    public interface IEndlessManager
    {
        List<BusStop> BusStops { get; }
        int BusStopsPerSide { get; }
        void SpawnChunksByIndeces(int[] indeces);
        void RemoveChunksByIndeces(int[] indeces);
        float StraightChunkDistance { get; }
        float CornerChunkDistance { get; }
        void SetStopsSurvived(int stopsSurvived);
        void InitializeEndScreenStats();
        int StopsSurvived { get; }
        float TimeSpent { get; }
        int HighscoreStopsSurvived { get; }
    }
    
    [Serializable]
    public struct IndecesRotationsY
    {
        public int index;
        public float rotationY;
    }
}
