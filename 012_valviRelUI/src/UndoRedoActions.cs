/*
 * Bundles the undo and redo callbacks with observables that report whether each action is
 * currently possible. The constructor stores all four unchanged in get-only properties.
 */
using System;

namespace valviRel.UI
{
    public class UndoRedoActions
    {
        public UndoRedoActions(Action fnUndo, Action fnRedo, IObservable<bool> obsCanUndo, IObservable<bool> obsCanRedo)
        {
            Undo = fnUndo;
            Redo = fnRedo;   
            ObsCanUndo = obsCanUndo;
            ObsCanRedo = obsCanRedo;
        }

        public Action Undo { get; }
        public Action Redo { get; }         
        public IObservable<bool> ObsCanUndo { get; }
        public IObservable<bool> ObsCanRedo { get; }
    }
}
