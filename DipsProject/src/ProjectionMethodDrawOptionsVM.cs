/*
 * Pairs each projection draw option value with a display name, as a fixed set of selectable
 * instances built on the generic enum wrapper.
 */
using DipsAPI;

namespace DipsProject
{
    public class ProjectionMethodDrawOptionsVM : EnumViewModel<eProjectionMethodDrawOption, ProjectionMethodDrawOptionsVM>
    {
        /// <summary>
        /// Protected, so outside code uses the static instances below and cannot construct its own.
        /// </summary>
        protected ProjectionMethodDrawOptionsVM(eProjectionMethodDrawOption enumValue, string displayName) : base(enumValue, displayName)
        {
        }

        /// <summary>
        /// Meets the base class's self-typed generic by returning this instance unchanged.
        /// </summary>
        protected override ProjectionMethodDrawOptionsVM convertToSelf() => this;

        public static readonly ProjectionMethodDrawOptionsVM EqualAngle = new ProjectionMethodDrawOptionsVM(eProjectionMethodDrawOption.EqualAngle, "Equal Angle");
        public static readonly ProjectionMethodDrawOptionsVM EqualArea = new ProjectionMethodDrawOptionsVM(eProjectionMethodDrawOption.EqualArea, "Equal Area");

    }
}
