/*
 * Checks the DynamicValue chains and the undo-redo, operation and search-bar parts of the common
 * code through xUnit facts. The DynamicValue facts drive an ObservableObject whose generated
 * properties raise PropertyChanged, then read the lists that ValueChanged or a tracker fill. The
 * other facts build a minimal container, manager or workspace and assert on list contents, stacks,
 * events and counts after each step. Each fact builds its own objects, so no state is shared
 * between them.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Ribbons;
using Xunit;

namespace Dips.Tests;

public partial class CommonCodeTests
{
    private partial class Source : ObservableObject
    {
        /// <summary>
        /// The toolkit generates Number and Other properties that raise PropertyChanged with those
        /// names, and the facts filter on "Number".
        /// </summary>
        [ObservableProperty] private int number;
        [ObservableProperty] private string other = "";
    }

    [Fact]
    public void DynamicValueChainRecomputesOnSourceChangeAndCachesBetween()
    {
        var source = new Source { Number = 2 };
        int mapCalls = 0;
        var mapped = source.DynamicValueFromINotifyProperty("Number", () => source.Number)
            .Map(n => { mapCalls++; return n * 10; });
        // Creating the cache reads mapped.Value once, so mapCalls is 1 and the cached value is 20
        // before any change.
        var cached = mapped.CachedDV();
        var seen = new List<int>();
        // Track passes the cached 20 to seen.Add straight away, without calling the map again.
        using var tracker = cached.Track(seen.Add);

        // A change named Other is not forwarded, so it adds nothing to seen.
        source.Other = "unrelated";
        // Setting 3 runs the map once more, making mapCalls 2, and pushes 30 to the cache and then
        // to seen.
        source.Number = 3;
        int callsAfterChange = mapCalls;
        _ = cached.Value;
        _ = cached.Value;

        Assert.Equal(new[] { 20, 30 }, seen);
        Assert.Equal(30, cached.Value);
        // Reading the cache twice left mapCalls unchanged, while reading mapped directly below
        // maps again and adds one.
        Assert.Equal(callsAfterChange, mapCalls);
        _ = mapped.Value;
        Assert.Equal(callsAfterChange + 1, mapCalls);
    }

    [Fact]
    public void BoundDynamicValueFollowsOnlyTheCurrentInnerSource()
    {
        var first = new Source { Number = 1 };
        var second = new Source { Number = 100 };
        var holder = new Source { Number = 0 };
        // Holder's Number picks which inner Source is followed: 0 picks first, and any other value
        // picks second.
        var bound = holder.DynamicValueFromINotifyProperty("Number", () => holder.Number == 0 ? first : second)
            .Bind(s => s.DynamicValueFromINotifyProperty("Number", () => s.Number));
        var seen = new List<int>();
        bound.ValueChanged += seen.Add;

        // The switch drops the handler on first's value and reports second's 100, so first
        // changing to 5 is not seen.
        holder.Number = 1;
        first.Number = 5;
        second.Number = 200;

        Assert.Equal(new[] { 100, 200 }, seen);
        Assert.Equal(200, bound.Value);
    }

    [Fact]
    public void PropertyOfADynamicItemFollowsOnlyTheCurrentItem()
    {
        var first = new Source { Number = 1 };
        var second = new Source { Number = 100 };
        var holder = new Source { Number = 0 };
        // This chain moves its PropertyChanged handler from first to second when holder changes,
        // and expects the same result as the Bind fact.
        var watched = holder.DynamicValueFromINotifyProperty("Number", () => holder.Number == 0 ? first : second)
            .DynamicValueFromDynamicINotifyProperty("Number", (Source s) => s.Number);
        var seen = new List<int>();
        watched.ValueChanged += seen.Add;

        holder.Number = 1;
        first.Number = 5;
        second.Number = 200;

        Assert.Equal(new[] { 100, 200 }, seen);
    }

    [Fact]
    public void MaybeINotifyChainReportsPropertyChangesOfTheFirstItem()
    {
        var item = new Source { Number = 7 };
        // A constant source never changes, so the only event can come from the handler hooked on
        // item when the chain is built.
        var maybe = DynamicValue.DynamicValueFromConstant(Maybe<Source>.From(item));
        var dv = maybe.DynamicValueFromDynamicMaybeINotify<Source, int>("Number", m => m.HasValue ? m.Value.Number : -1);
        var seen = new List<int>();
        dv.ValueChanged += seen.Add;

        item.Number = 8;

        Assert.Equal(new[] { 8 }, seen);
    }

    private class Container : IUndoRedoContainer
    {
        public Container() => UndoRedoManager = new UndoRedoManager(this);
        public IUndoRedoManager UndoRedoManager { get; }
        public bool IsModified { get; set; }
        public bool IsNewNoLocation => false;
        public Guid CleanActionID { get; set; }
    }

    [Fact]
    public void TrackableSetEditsAreUndoneAndRedoneWithChangeEvents()
    {
        var container = new Container();
        var manager = container.UndoRedoManager;
        var list = new List<ProtoReference<string>> { ProtoReference<string>.Create("A") };
        int followed = 0;
        // followed counts calls of the last callback, and the expected six equals two edits, two
        // undos and two redos.
        var set = new StateTrackedSet<string>("joints", list, s => s, s => s, manager, () => followed++);
        var events = new List<string>();
        // The expected events begin with +A@0, so tracking must report the item already in the
        // list as added.
        using var tracking = set.TrackSet((item, i) => events.Add($"+{item.GetValueRaw()}@{i}"),
            (item, i) => events.Add($"-{item.GetValueRaw()}@{i}"));
        set.OrderedEdited += (item, i) => events.Add($"~{item.GetValueRaw()}@{i}");

        set.Append(ProtoReference<string>.Create("B")).Do();
        set.GetAllTrackedStates.Last().SetState("C").Do();
        Assert.True(container.IsModified);
        // Undo stack index 0 holds the first action, which is why undoing until its ID below
        // undoes all three actions.
        Assert.Equal(new[] { "Add B to joints", "Update B" }, manager.UndoStack.Select(a => a.Name));

        Assert.True(manager.UndoAction());
        Assert.True(manager.UndoAction());
        Assert.Equal(new[] { "A" }, list.Select(r => r.Value()));
        // Undoing back to the start clears IsModified again.
        Assert.False(container.IsModified);
        Assert.False(manager.CanUndo());

        // Redoing until RedoStack[0] replays both undone actions, as the list A, C shows.
        Assert.True(manager.RedoActionsUntil(manager.RedoStack[0].ID));
        Assert.Equal(new[] { "A", "C" }, list.Select(r => r.Value()));
        Assert.Equal(new[] { "+A@0", "+B@1", "~C@1", "~B@1", "-B@1", "+B@1", "~C@1" }, events);
        Assert.Equal(6, followed);

        set.Remove(0).Do();
        // A new action after undos leaves nothing to redo.
        Assert.False(manager.CanRedo());
        Assert.True(manager.UndoActionsUntil(manager.UndoStack[0].ID));
        Assert.Equal(new[] { "A" }, list.Select(r => r.Value()));
        Assert.Equal(3, manager.RedoStack.Count);
    }

    private class NameVM
    {
        public string Name;
        public event Action Edited;
        public void Rename(string name) { Name = name; Edited?.Invoke(); }
    }

    [Fact]
    public void SetEditHelperAppliesRemovesEditsAndInsertsAsOneUndoStep()
    {
        var manager = new Container().UndoRedoManager;
        var list = new[] { "A", "B", "C" }.Select(ProtoReference<string>.Create).ToList();
        var set = new StateTrackedSet<string>("sets", list, s => s, s => s, manager);
        var helper = new TrackedSetEditHelper<string, NameVM>(set, s => new NameVM { Name = s }, vm => vm.Name,
            (vm, edited) => vm.Edited += edited);

        helper.RemoveAt(1);
        // After B is removed, index 1 refers to C, so the rename turns C into C2.
        helper[1].Rename("C2");
        helper.Add(new NameVM { Name = "D" });
        helper.BuildAction().Do();

        Assert.Equal(new[] { "A", "C2", "D" }, list.Select(r => r.Value()));
        // The removal, the rename and the insertion are recorded as a single undo step.
        Assert.Single(manager.UndoStack);
        manager.UndoAction();
        Assert.Equal(new[] { "A", "B", "C" }, list.Select(r => r.Value()));
        manager.RedoAction();
        Assert.Equal(new[] { "A", "C2", "D" }, list.Select(r => r.Value()));
    }

    [Fact]
    public void OperationStartedThroughTheManagerEndsAndRestoresIdleState()
    {
        var messenger = new StrongReferenceMessenger();
        var operations = new OperationManager(messenger);
        var commands = new LORRAVIA.CommonCode.CommandManager(messenger);
        // CanExecute follows isIdleState, so the command is blocked while an operation runs.
        var rotate = new RelayCommand(() => { }, () => operations.isIdleState);
        LORRAVIA.CommonCode.CommandManager.AddCommandToLookup("Rotate", new UICommandModel("Rotate", "Rotate", "Rotate Data", "Rotate data", "", rotate), commands.Commands);
        int notified = 0;
        rotate.CanExecuteChanged += (s, e) => notified++;
        var announced = new List<string>();
        // The list itself is the recipient, and the strong-reference messenger keeps it registered
        // for the whole fact.
        messenger.Register<ActiveOperationChangedMessage>(announced, (r, m) => announced.Add(m.Value.operationDescription));

        operations.SetOperation(new Operation("Rotate data"));
        Assert.False(operations.isIdleState);
        Assert.False(rotate.CanExecute(null));

        operations.SetIdleState();
        Assert.True(operations.isIdleState);
        Assert.Same(Operation.Idle, operations.currentOperation);
        Assert.True(rotate.CanExecute(null));
        // Starting and ending the operation are expected to raise CanExecuteChanged twice in
        // total.
        Assert.Equal(2, notified);
        Assert.Equal(new[] { "Rotate data", "Idle" }, announced);
    }

    private class TestWorkspace : Workspace
    {
        /// <summary>
        /// Passes null to the base and to OperationManager, so the workspace runs here without a
        /// messenger.
        /// </summary>
        public TestWorkspace() : base(null) { }
        public override IOperationManager OperationManager { get; } = new OperationManager(null);
        public override string AppString => "Test";
        protected override IProject CreateNewProject() => null;
        public override void CreateCommandLists(LORRAVIA.CommonCode.CommandManager commandManager) { }
        protected override IUICommandModel GetHelpCommand() => new UICommandModel("Help", "Help", "Help", "Help", "");
        /// <summary>
        /// Exposes the protected InitializeSearchBar so the fact can index the ribbon items it
        /// adds.
        /// </summary>
        public void IndexRibbon() => InitializeSearchBar(ribbonViewModel.GetAllItems());
    }

    [Fact]
    public void WorkspaceSearchBarFindsRibbonCommandsByTheirWords()
    {
        var workspace = new TestWorkspace();
        int rotated = 0;
        var rotate = new UICommandModel("RotateData", "Rotate Data", "Rotate Data", "Rotate the data", "", new RelayCommand(() => rotated++));
        var contours = new UICommandModel("Contours", "Contours", "Contour Options", "Contour options", "", new RelayCommand(() => { }));
        var group = new RibbonTabGroupModel();
        // The extra word transform is attached only to rotate, and the search for it below finds
        // rotate.
        RibbonCreator.AddToGroup(group, RibbonCreator.CreateRibbonItemModel(rotate, ""), new[] { "transform" });
        RibbonCreator.AddToGroup(group, RibbonCreator.CreateRibbonItemModel(contours, ""));
        RibbonCreator.AddToGroup(group, RibbonCreator.CreateRibbonSeparatorItemModel());
        var tab = new RibbonTabModel();
        tab.Groups.Add(group);
        var category = new CategoryModel("Main");
        category.Tabs.Add(tab);
        workspace.ribbonViewModel.Categories.Add(category);
        // Rotate is also added as a file menu item, yet the search below returns a single result
        // for it.
        workspace.ribbonViewModel.MenuItems.Add(RibbonCreator.CreateFileMenuItem(rotate, "Rotate Data"));

        workspace.IndexRibbon();
        var search = workspace.searchBarVM;

        // Mixed case and partial words in either order still match Rotate Data, while rotate
        // contour, whose words belong to two commands, matches nothing.
        search.SearchText = "dat ROT";
        var found = Assert.Single(search.Results);
        Assert.Same(rotate, found.uiCommand);
        Assert.Same(rotate, Assert.Single(search.Search("transform")).uiCommand);
        Assert.Empty(search.Search("rotate contour"));
        Assert.Empty(search.Search("   "));

        // Running a result executes its command once and then clears both the text and the
        // results.
        search.ExecuteItemCommand.Execute(found);
        Assert.Equal(1, rotated);
        Assert.Equal(string.Empty, search.SearchText);
        Assert.Empty(search.Results);
    }
}
