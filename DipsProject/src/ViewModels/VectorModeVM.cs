/*
 * Offers the two vector modes, pole and dip, as view model instances with display names over
 * eVectorMode.
 */
using DipsAPI;

namespace DipsProject.ViewModels
{
    public class VectorModeVM : EnumViewModel<eVectorMode, VectorModeVM>
    {
        public static readonly VectorModeVM Pole = new VectorModeVM(eVectorMode.Pole, "Pole");
        public static readonly VectorModeVM Dip = new VectorModeVM(eVectorMode.Dip, "Dip");
        /// <summary>
        /// The constructor is protected, so outside subclasses the two static fields are the only
        /// instances.
        /// </summary>
        protected VectorModeVM(eVectorMode enumValue, string displayName) : base(enumValue, displayName)
        { }
        protected override VectorModeVM convertToSelf()
        {
            // Each instance already is the view model type, so it returns itself.
            return this;
        }
    }
}
