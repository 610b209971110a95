/*
 * A named action with a Guid ID and a log text, whose Do and Undo each return a bool.
 */
using System;

namespace LORRAVIA.CommonCode;
public interface IUndoableAction
{
    string Name { get; }
    Guid ID { get; }
    string Log { get; }
    bool Do();
    bool Undo();
}
