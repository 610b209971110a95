using OpenTK.Graphics.OpenGL;
using System.Linq; // For .FirstOrDefault()

namespace Stereonet3D
{
    /// <summary>
    /// Base class for 3D visual entities that can be selected.
    /// Provides default implementations for selection ID handling and hooks for selection-specific rendering.
    /// </summary>
    public abstract class SelectableEntityBase : ShaderCompatibleEntityBase, ISelectableEntity, IShaderCompatible, ISelectionIdReceiver, ISelectionShaderProvider
    {
        /// <summary>
        /// The ID is kept within 24 bits so it can be written as an RGB8 colour in the selection
        /// pass and read back as an integer.
        /// </summary>
        protected uint _entitySelectionId;
        private bool _isSelectableEnabled = true;

        protected SelectableEntityBase()
        {
            // 1 is used until SetSelectionId is called. Because 0 is not used here, a new entity
            // is not mistaken for the cleared background.
            _entitySelectionId = 1; // Default fallback ID
        }

        /// <summary>
        /// Called by RegisterStandardRenderingProfiles to register the selection profile.
        /// Derived classes must implement this to define how their selection profile is set up.
        /// </summary>
        protected abstract void RegisterSelectionProfile();

        /// <summary>
        /// Gets the appropriate shader that should be used during selection rendering.
        /// This is typically a constant color shader that renders all features of the entity
        /// with its unique selection ID color.
        /// </summary>
        /// <returns>The selection shader to use for this entity.</returns>
        public abstract Shader GetSelectionShader();

        /// <summary>
        /// Called when the entity's selection state changes.
        /// Derived classes should update their internal state and potentially create new
        /// rendering profiles or update uniforms to reflect the visual change.
        /// </summary>
        /// <param name="selected">True if the entity is now selected, false if deselected.</param>
        public abstract void SetSelected(bool selected);

        /// <summary>
        /// The base profiles are registered first, and then the selection profile, so every
        /// selectable entity has both.
        /// </summary>
        protected override void RegisterStandardRenderingProfiles()
        {
            base.RegisterStandardRenderingProfiles();
            RegisterSelectionProfile(); // Call the abstract/virtual hook
        }

        public virtual void SetSelectionId(uint selectionId)
        {
            // Higher bits are discarded. For example, 0x1000005 becomes 0x000005, so IDs that
            // differ only above bit 23 collide.
            _entitySelectionId = selectionId & 0xFFFFFF; // Make sure it fits in 24 bits
        }

        /// <summary>
        /// This returns null when no Selecting profile has been registered. Callers then pass null
        /// to SupportsProfile.
        /// </summary>
        public virtual ShaderRenderingProfile GetSelectionProfile()
        {
            // Find the registered selection profile, if any
            return GetSupportedProfiles().FirstOrDefault(p => p.Kind == ShaderProfileKind.Selecting);
        }

        public bool IsSelectableEnabled => _isSelectableEnabled;

        public virtual void SetSelectableEnabled(bool enabled)
        {
            _isSelectableEnabled = enabled;
        }
    }
}
