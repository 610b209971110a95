namespace LORRAVIA.CommonCode
{
    // Interface that is exclusively used to determine, via the ViewModelRepository
    // whether a particular object that is returned when calling viewmodel.Content, will
    // cause the container object (the object whose property is the viewmodel) to be changed.
    public interface IModifiesContainer
    {
        /// <summary>
        /// True when the returned content changes its container.
        /// </summary>
        bool doesModifyContainer { get; }
    }
}
