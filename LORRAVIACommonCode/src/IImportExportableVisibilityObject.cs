using CommunityToolkit.Mvvm.Input;


namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// An exportable object that can also import data.
    /// </summary>
    public interface IImportExportableVisibilityObject : IExportableVisibilityObject
    {
        /*
         * If this visibility has some external data source (ex: images), you can implement this command
         * so that the UI will automatically pop up menu for Importing data.
         */ 
        IRelayCommand ImportCommand { get; }
    }
}
