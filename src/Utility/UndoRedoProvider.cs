using System.Collections.Generic;

namespace GarroTra.Utility
{
    /// <summary>A drawing step that can be done and undone.</summary>
    public interface IDrawCommand
    {
        void Execute();
        void UnExecute();
    }

    /// <summary>The drawing steps in order, for undo.</summary>
    public class UndoRedoProvider
    {
        private readonly Stack<IDrawCommand> _undo = new Stack<IDrawCommand>();

        /// <summary>Records a step that is already on the canvas.</summary>
        public void InsertCommand(IDrawCommand command)
        {
            _undo.Push(command);
        }

        /// <summary>Undoes up to the given number of the latest steps.</summary>
        public void Undo(int levels)
        {
            for (int i = 0; i < levels && _undo.Count > 0; i++)
            {
                _undo.Pop().UnExecute();
            }
        }
    }
}
