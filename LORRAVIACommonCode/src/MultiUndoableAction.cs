/*
 * Groups several undoable actions into one: Do runs them in order and Undo runs them in reverse.
 * When no name is given, the group takes the name of its first action.
 */
namespace LORRAVIA.CommonCode
{
    public class MultiUndoableAction : UndoableAction
    {
        private readonly IUndoableAction[] actions;

        public MultiUndoableAction(
            string name, 
            params IUndoableAction[] actions
        ) : base(ResolveCombinedName(name, actions))
        {
            this.actions = actions;
        }
        private static string ResolveCombinedName(string name, IUndoableAction[] actions)
        {
            if (!string.IsNullOrEmpty(name)) return name;

            if (actions.Length == 0) return name;

            // Nested groups without a name are searched through their first action, so a nameless
            // group that holds a nameless group around "Move" is named "Move".
            return PrimaryEditDisplayName(actions[0]);
        }

        private static string PrimaryEditDisplayName(IUndoableAction a)
        {
            if (a is MultiUndoableAction multi)
            {
                if (!string.IsNullOrEmpty(multi.Name)) return multi.Name;

                if (multi.actions.Length == 0) return "";
                return PrimaryEditDisplayName(multi.actions[0]);
            }

            return a.Name;
        }

        public override bool Do()
        {
            var result = true;
            foreach (var a in actions)
                result &= a.Do();
            return result;
        }
        public override bool Undo()
        {
            var result = true;
            for (int i = actions.Length; i > 0; i--)
                result &= actions[i - 1].Undo();
            return result;
        }
    }
}
