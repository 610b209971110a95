/*
 * Abstract base for a group of UI commands: subclasses register their commands into a shared
 * lookup in CreateCommands and expose name–command pairs through commandTupleList, which starts
 * empty, while the retriever tells whether the operation manager is idle.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA.CommonCode
{
    public abstract class CommandList
    {
        public List<Tuple<string, IUICommandModel>> commandTupleList { get; }

        public abstract void CreateCommands(Dictionary<string, IUICommandModel> lookup);

        protected IActiveOpViewRetriever avr { get; }

        public CommandList(IActiveOpViewRetriever avr) 
        {
            this.avr = avr;
            commandTupleList = new List<Tuple<string, IUICommandModel>>();
        }
        /// <summary>
        /// Returns false when the retriever has no OperationManager.
        /// </summary>
        public bool IsIdleState() 
            => avr.OperationManager?.isIdleState ?? false;
        public static Tuple<string, IUICommandModel> CreateTuple(string str, IUICommandModel model) 
            => Tuple.Create(str, model);
    }
}
