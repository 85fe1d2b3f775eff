/*
 * Finds a room as an observable of user providers, or creates a tutorial room.
 */
using System;
using Model;
using UniRx;

namespace Core
{
    public interface IMultiplayerContext : IContextComponent
    {
        IObservable<IMultiplayerUserProvider> FindRoomObservable();
        void CreateTutorialRoom();
    }
}
