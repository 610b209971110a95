using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using OpenTK.Graphics.OpenGL;

namespace Stereonet3D
{
    /// <summary>
    /// Manages mouse selection and highlighting for SelectableEntity objects.
    /// Handles GPU-to-CPU readback of selection colors and manages entity highlighting.
    /// </summary>
    public class SelectionManager : IDisposable
    {
        /// <summary>
        /// This manager subscribes to mouse and key events on this control. Dispose must run to
        /// remove those handlers.
        /// </summary>
        private readonly Stereonet3D _stereonetControl;
        private readonly HashSet<ISelectableEntity3DView> _registeredViews = new HashSet<ISelectableEntity3DView>();
        private readonly Dictionary<ISelectableEntity, ISelectableEntity3DView> _entityToViewMap = new Dictionary<ISelectableEntity, ISelectableEntity3DView>();
        
        // Centralized selection ID generation
        private uint _nextGlobalSelectionId = 1;
        /// <summary>
        /// _entityToId and _idToEntity are kept as mirror maps. A change to one must be matched in
        /// the other so that a readback ID resolves to the right entity.
        /// </summary>
        private readonly Dictionary<ISelectableEntity, uint> _entityToId = new Dictionary<ISelectableEntity, uint>();
        private readonly Dictionary<uint, ISelectableEntity> _idToEntity = new Dictionary<uint, ISelectableEntity>();
        
        // Multi-selection support
        private readonly HashSet<ISelectableEntity3DView> _selectedViews = new HashSet<ISelectableEntity3DView>();
        
        // Business entity mapping for multi-selection requests
        private readonly Dictionary<object, ISelectableEntity3DView> _businessEntityToViewMap = new Dictionary<object, ISelectableEntity3DView>();
        /// <summary>
        /// This is updated on every click from the Ctrl key, and by OnRequestSelection from the
        /// number of requested entities.
        /// </summary>
        private bool _isMultiSelectionMode = false;
        
        // Callbacks for external components
        public Action<IReadOnlyList<object>> SelectionChanged { get; set; }
        public Action<object> PropertiesChanged { get; set; }
        
        // Ultra-compact OpenGL resources - reuse existing framebuffer
        private int _selectingColorTex = 0;
        /// <summary>
        /// While this is false, clicks and hover are ignored. A failed setup therefore turns
        /// picking off without raising an error.
        /// </summary>
        private bool _selectingSetupComplete = false;  
        private int _selectingTexWidth = 0, _selectingTexHeight = 0;
        
        // Hover state tracking to reduce redundant work
        private uint _lastHoveredSelectingId = 0;      // Last hovered object ID
        /// <summary>
        /// -1 marks "no cached position", so the first hover after ClearHoverState always renders a
        /// selection pass.
        /// </summary>
        private int _lastHoverX = -1;                  // Last hover position X
        private int _lastHoverY = -1;                  // Last hover position Y
        /// <summary>
        /// This lets hover be cleared once, when dragging starts, instead of on every move.
        /// </summary>
        private bool _wasDragging = false;             // Track drag state transitions
        private IHoverableEntity3DView _currentHoveredView = null; // Track currently hovered view

        /// <summary>
        /// The control must not be null. Event handlers are attached here and removed only in
        /// Dispose.
        /// </summary>
        public SelectionManager(Stereonet3D stereonetControl)
        {
            _stereonetControl = stereonetControl ?? throw new ArgumentNullException(nameof(stereonetControl));
            _stereonetControl.MouseLeftButtonDown += this.OnMouseClick;
            _stereonetControl.KeyDown += this.OnKeyDown;
            _stereonetControl.MouseMove += this.OnMouseMove;
        }

        /// <summary>
        /// Registers a selectable entity view with the SelectionManager and assigns unique selectionIds to its entities.
        /// </summary>
        public void RegisterSelectableEntityView(ISelectableEntity3DView view)
        {
            // Registering the same view twice is harmless: the set ignores duplicates and entities
            // that are already known keep their IDs.
            if (view == null) throw new ArgumentNullException(nameof(view));
            
            _registeredViews.Add(view);
            
            // Register business entity mapping if available
            if (view.BusinessEntity != null)
            {
                // A later view with the same business entity replaces the earlier one in this map.
                _businessEntityToViewMap[view.BusinessEntity] = view;
            }
            
            // Register each entity with the manager
            foreach (var entity in view.GetSelectableEntities())
            {
                // Each entity gets an ID the first time it is registered. A view that is
                // registered again reuses the existing IDs.
                RegisterSelectableEntity(entity, view);
            }
            
            // Ultra-lightweight setup if needed
            EnsureSelectingSetup();
        }

        /// <summary>
        /// Registers a single selectable entity with the SelectionManager and assigns a unique selectionId.
        /// Internal method used by RegisterSelectableEntityView.
        /// </summary>
        private void RegisterSelectableEntity(ISelectableEntity entity, ISelectableEntity3DView view)
        {
            // An entity that is already known keeps its ID and only changes which view it maps to.
            if (_entityToId.ContainsKey(entity))
            {
                // Entity already registered, just update view mapping
                _entityToViewMap[entity] = view;
                return;
            }
            
            // Assign unique 24-bit selection ID starting from 1
            // Handle wraparound by resetting to 1 if we reach 16,777,215
            if (_nextGlobalSelectionId >= 0xFFFFFF) // Maximum 24-bit value
            {
                // Wraparound: reset to 1 (0 is reserved for background)
                _nextGlobalSelectionId = 1;
            }
            
            // IDs increase from 1. At 0xFFFFFF the counter goes back to 1, which could reuse an ID
            // still held in _idToEntity and overwrite that mapping.
            var selectionId = _nextGlobalSelectionId++;

            // Store mappings
            _entityToId[entity] = selectionId;
            // The view mapping is what turns a picked entity into the view that receives the
            // selection and hover callbacks.
            _entityToViewMap[entity] = view;
            // A readback ID is looked up here. An ID with no entry, including the background value
            // 0, selects nothing.
            _idToEntity[selectionId] = entity;
            
            // Set the ID on the entity
            entity.SetSelectionId(selectionId);
        }

        /// <summary>
        /// Unregisters a selectable entity view and its entities from the SelectionManager, cleaning up all mappings.
        /// </summary>
        public void UnregisterSelectableEntityView(ISelectableEntity3DView view)
        {
            // The view's entities are enumerated again here. Entities it no longer returns stay
            // registered.
            foreach (var entity in view.GetSelectableEntities())
            {
                // Freed IDs are never handed out again before the counter wraps.
                UnregisterSelectableEntity(entity);
            }
            
            // Unregister business entity mapping if available
            if (view.BusinessEntity != null)
            {
                // This removes the map entry even if a different view registered the same business
                // entity later.
                _businessEntityToViewMap.Remove(view.BusinessEntity);
            }
            
            // A view that is unregistered while selected is also removed from _selectedViews.
            _selectedViews.Remove(view);
            _registeredViews.Remove(view);
        }

        /// <summary>
        /// Unregisters a single selectable entity from the SelectionManager, cleaning up all mappings.
        /// Internal method used by UnregisterSelectableEntityView.
        /// </summary>
        private void UnregisterSelectableEntity(ISelectableEntity entity)
        {
            // Both ID maps are cleared together. An entity that was never registered only loses
            // its view mapping.
            if (_entityToId.TryGetValue(entity, out var selectionId))
            {
                _idToEntity.Remove(selectionId);
                _entityToId.Remove(entity);
            }
            
            _entityToViewMap.Remove(entity);
        }

        /// <summary>
        /// Picking needs selection to be allowed, at least one registered entity, and a finished
        /// texture setup. Only press events start a pick.
        /// </summary>
        private void OnMouseClick(object sender, MouseButtonEventArgs e)
        {
            // Failures during a click are swallowed, so a GL error never reaches the UI event.
            if (!_stereonetControl.IsSelectionAllowed() || _entityToViewMap.Count == 0 || !_selectingSetupComplete || e.ButtonState != MouseButtonState.Pressed)
                return;

            try
            {
                var mousePos = e.GetPosition(_stereonetControl.OpenTkControl);
                // Ctrl held at click time decides whether this click toggles the selection or
                // replaces it.
                bool isMultiSelectionMode = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                
                // Update multi-selection mode
                SetMultiSelectionMode(isMultiSelectionMode);
                
                PerformSelecting((int)mousePos.X, (int)mousePos.Y);
            }
            catch (Exception)
            {
                // Silent fallback
            }
        }

        /// <summary>
        /// Escape does nothing when nothing is selected, so no empty SelectionChanged callback is
        /// sent.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // If the Escape key is pressed, clear all selections
            if (e.Key == Key.Escape && _selectedViews.Count > 0)
            {
                ClearAllSelections();
            }
        }

        /// <summary>
        /// Handles mouse movement for hover detection.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // When interaction is blocked, hover is cleared at once so no highlight is left
            // showing.
            if (!_stereonetControl.IsSelectionAllowed())
            {
                // If viewport interaction is blocked, clear any hover state
                ClearHoverState();
                return;
            }
            

            // Hover is ignored until there are entities and the selection texture exists.
            if (_entityToViewMap.Count == 0 || !_selectingSetupComplete)
                return;

            // Check for drag state transitions
            bool isCurrentlyDragging = _stereonetControl.IsDragging;
            
            // If drag just started, clear any existing hover state
            if (isCurrentlyDragging && !_wasDragging)
            {
                // Hover is cleared once, when dragging starts, so the highlight does not follow a
                // moving view.
                ClearHoverState();
            }
            
            // Update drag state tracking
            _wasDragging = isCurrentlyDragging;
            
            // Skip hover while dragging - don't even render
            if (isCurrentlyDragging)
                return;

            // Positions are in device-independent units. RenderAndReadSelectingId scales them to
            // render-target pixels.
            var mousePos = e.GetPosition(_stereonetControl.OpenTkControl);
            PerformHover((int)mousePos.X, (int)mousePos.Y);
        }

        /// <summary>
        /// ULTRA-MINIMAL selecting implementation: Uses existing framebuffer, reads one pixel.
        /// </summary>
        private void PerformSelecting(int mouseX, int mouseY)
        {
            // Any GL failure resets the default framebuffer and leaves the selection unchanged.
            try
            {
                // Ultra-compact render + read (reuses existing framebuffer)
                uint selectedId = RenderAndReadSelectingId(mouseX, mouseY);

                // Find and handle selection
                ISelectableEntity3DView selectedView = null;
                // Background pixels (ID 0) and unknown IDs leave selectedView null.
                if (_idToEntity.TryGetValue(selectedId, out var selectedEntity))
                {
                    _entityToViewMap.TryGetValue(selectedEntity, out selectedView);
                }
                
                // A click on empty space with Ctrl held keeps the current selection.
                if (selectedView != null)
                {
                    // Handle view selection
                    HandleViewSelection(selectedView);
                }
                else if (!_isMultiSelectionMode)
                {
                    // Click on empty space - clear selection (only when not in multi-selection mode)
                    ClearAllSelections();
                }
            }
            catch (Exception)
            {
                // Silent fallback - reset to default framebuffer
                try
                {
                    // Rebinding framebuffer 0 keeps a failed pick from leaving the selection
                    // target bound.
                    GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
                }
                catch { }
            }
        }

        /// <summary>
        /// Performs hover detection using the same shared selecting texture as selection.
        /// </summary>
        private void PerformHover(int mouseX, int mouseY)
        {
            // Each mouse move at a new position renders a full selection pass, so hover cost grows
            // with the number of entities.
            try
            {
                // Early exit if mouse position hasn't changed
                if (mouseX == _lastHoverX && mouseY == _lastHoverY)
                    return;

                // Use same render and read mechanism as selection
                uint hoveredId = RenderAndReadSelectingId(mouseX, mouseY);

                // Find hovered entity and its view
                IHoverableEntity3DView newHoveredView = null;
                // An entity whose view does not implement IHoverableEntity3DView counts as "no
                // hover".
                if (_idToEntity.TryGetValue(hoveredId, out var hoveredEntity))
                {
                    if (_entityToViewMap.TryGetValue(hoveredEntity, out var hoveredView) && hoveredView is IHoverableEntity3DView hoverableView)
                    {
                        newHoveredView = hoverableView;
                    }
                }

                // Only process hover changes if selecting ID or position actually changed
                if (hoveredId != _lastHoveredSelectingId || mouseX != _lastHoverX || mouseY != _lastHoverY)
                {
                    // Handle hover state change between views
                    if (_currentHoveredView != null && _currentHoveredView != newHoveredView)
                    {
                        // Clear hover on previously hovered view
                        _currentHoveredView.OnEntityHovered(false, mouseX, mouseY);
                    }

                    // Set hover state on new view
                    if (newHoveredView != null)
                    {
                        // This is called again whenever the position changes over the same view,
                        // so the view receives updated coordinates.
                        newHoveredView.OnEntityHovered(true, mouseX, mouseY);
                    }

                    // Update current hovered view
                    _currentHoveredView = newHoveredView;
                    
                    // Cache the new hover state
                    _lastHoveredSelectingId = hoveredId;
                    // The position is cached so the early-exit check at the top skips repeated
                    // events at the same pixel.
                    _lastHoverX = mouseX;
                    _lastHoverY = mouseY;
                }
            }
            catch (Exception)
            {
                // Silent fallback
                try
                {
                    GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
                }
                catch { }
            }
        }

        /// <summary>
        /// ULTRA-MINIMAL: Uses existing framebuffer, temporarily modifies attachments, then restores.
        /// This eliminates ALL framebuffer allocation/building costs.
        /// </summary>
        private uint RenderAndReadSelectingId(int mouseX, int mouseY)
        {
            // Viewport, framebuffer bindings and depth function are saved here so the display pass
            // is restored after picking.
            int[] oldViewport = new int[4];
            GL.GetInteger(GetPName.Viewport, oldViewport);
            
            // Save current framebuffer bindings
            GL.GetInteger(GetPName.DrawFramebufferBinding, out int oldDrawFbo);
            GL.GetInteger(GetPName.ReadFramebufferBinding, out int oldReadFbo);
            // Only the depth function is restored. DepthTest is left enabled after picking.
            GL.GetInteger(GetPName.DepthFunc, out int oldDepthFunc);
            
            // Get the render FBO
            int renderFbo = _stereonetControl.RenderFboId;
            var (renderTargetWidth, renderTargetHeight) = _stereonetControl.GetRenderTargetSize();
            // The pick texture is recreated whenever the render-target size changes, so pixel
            // coordinates map one to one.
            EnsureSelectingTexture(renderTargetWidth, renderTargetHeight);
            
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, renderFbo);

            // Attachment 1 borrows the render FBO for picking. The texture is detached again
            // before returning.
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment1, TextureTarget.Texture2D, _selectingColorTex, 0);
            
            // Set draw buffers to our selecting texture
            GL.DrawBuffer(DrawBufferMode.ColorAttachment1);

            // Set read buffer for glReadPixels
            GL.ReadBuffer(ReadBufferMode.ColorAttachment1);
            
            // The viewport covers the full render target, matching the texture and the clamped
            // read coordinates.
            GL.Viewport(0, 0, renderTargetWidth, renderTargetHeight);
            GL.Enable(EnableCap.DepthTest);

            // Clearing sets colour and depth. The background reads as ID 0 only if the clear
            // colour is black.
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            // Ensure Camera UBO is up to date for selection rendering
            _stereonetControl.UpdateCameraUbo();
            
            // Render all visible entities with constant colors
            GL.DepthFunc(DepthFunction.Less);
            
            // Each entity draws in its own ID colour with depth testing on, so the nearest entity
            // wins at each pixel.
            foreach (var kvp in _entityToViewMap)
            {
                var entity = kvp.Key;
                
                // Disposed entities are skipped because their GL buffers may be gone.
                if (entity is ShaderCompatibleEntityBase shaderEntity && shaderEntity.IsDisposed)
                    continue;
                
                // Skip entities that are disabled for selection/hover
                if (entity is SelectableEntityBase selectableEntity && !selectableEntity.IsSelectableEnabled)
                    continue;
                
                // This is null when there is no Selecting profile, and SupportsProfile is expected
                // to reject it.
                var selectionProfile = entity.GetSelectionProfile();
                if (!entity.SupportsProfile(selectionProfile)) 
                    continue;
                
                var selectionShader = entity.GetSelectionShader();
                selectionShader.Use();
                entity.Render(selectionShader, selectionProfile);
            }

            System.Windows.Point mousePos = new System.Windows.Point(mouseX, mouseY);

            // Item3 and Item4 are used as the X and Y scale from device-independent units to
            // pixels.
            var pixelRatio = _stereonetControl.GetDevicePixelInfo();
            int scaledMouseX = (int)Math.Round(mousePos.X * pixelRatio.Item3);
            int scaledMouseY = (int)Math.Round(mousePos.Y * pixelRatio.Item4);
            // WPF's Y axis points down and GL rows start at the bottom. For example, with height
            // 600, y = 0 maps to row 599.
            scaledMouseY = renderTargetHeight - 1 - scaledMouseY; // Flip Y for OpenGL
            
            // Clamping keeps the one-pixel read inside the texture when the cursor is at or past
            // the edge.
            int scaledX = Math.Clamp(scaledMouseX, 0, renderTargetWidth - 1);
            scaledMouseY = Math.Clamp(scaledMouseY, 0, renderTargetHeight - 1);

            // Read one pixel from selecting texture
            var pixel = new byte[3];
            // The read is RGB8 with a 3-byte buffer, so the default pack alignment of 4 does not
            // matter for a single pixel.
            GL.ReadPixels(scaledX, scaledMouseY, 1, 1, PixelFormat.Rgb, PixelType.UnsignedByte, pixel);
            
            // The bytes rebuild the 24-bit ID, with R as the high byte. For example, (0, 1, 2)
            // gives 258.
            var selectedId = (uint)((pixel[0] << 16) + (pixel[1] << 8) + pixel[2]);
            
            // Detach selecting texture (leave framebuffer pristine)
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment1, TextureTarget.Texture2D, 0, 0);
            
            // Reset draw buffers to default
            GL.DrawBuffer(DrawBufferMode.ColorAttachment0);
            // This assumes the display pass draws to attachment 0. The previous draw and read
            // buffer settings are not saved.
            GL.ReadBuffer(ReadBufferMode.ColorAttachment0);
            
            // Restore old framebuffer bindings and viewport
            GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, oldReadFbo);
            // Read and draw bindings are restored separately because they may have been different
            // before.
            GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, oldDrawFbo);
            GL.Viewport(oldViewport[0], oldViewport[1], oldViewport[2], oldViewport[3]);
            
            // Restore old depth function
            GL.DepthFunc((DepthFunction)oldDepthFunc);
            
            return selectedId;
        }

        /// <summary>
        /// Handles selection of a 3D view and manages selection state.
        /// </summary>
        private void HandleViewSelection(ISelectableEntity3DView view)
        {
            // In multi-selection mode a click toggles the view; otherwise the clicked view
            // replaces the whole selection.
            if (_isMultiSelectionMode)
            {
                // Toggle selection in multi-selection mode
                if (_selectedViews.Contains(view))
                {
                    _selectedViews.Remove(view);
                    view?.OnEntitySelected(false);
                }
                else
                {
                    _selectedViews.Add(view);
                    view?.OnEntitySelected(true);
                }
            }
            else
            {
                // Single selection mode - clear previous selections silently
                ClearAllSelections(sendCallbacks: false);
                _selectedViews.Add(view);
                view?.OnEntitySelected(true);
            }
            
            // Notify callbacks
            var selectedBusinessEntities = _selectedViews.Select(v => v.BusinessEntity).ToList();
            SelectionChanged?.Invoke(selectedBusinessEntities);
            
            // Update properties panel
            if (_selectedViews.Count == 1)
            {
                // This is the same order as _selectedViews. With one view, First() is that view's
                // business entity, which may be null.
                var singleSelectedEntity = selectedBusinessEntities.First();
                PropertiesChanged?.Invoke(singleSelectedEntity);
            }
            else
            {
                PropertiesChanged?.Invoke(null); // No single entity selected
            }
        }

        /// <summary>
        /// Clears all currently selected 3D views.
        /// </summary>
        private void ClearAllSelections(bool sendCallbacks = true)
        {
            // A copy is iterated so that OnEntitySelected callbacks cannot break the enumeration.
            foreach (var view in _selectedViews.ToList())
            {
                view?.OnEntitySelected(false);
            }
            _selectedViews.Clear();
            
            // Internal callers pass false to avoid an empty notification that would come just
            // before the new selection's notification.
            if (sendCallbacks)
            {
                // Notify callbacks
                SelectionChanged?.Invoke(new List<object>());
                PropertiesChanged?.Invoke(null);
            }
        }

        /// <summary>
        /// Sets the multi-selection mode flag.
        /// </summary>
        /// <param name="isMultiSelectionMode">True to enable multi-selection mode, false to disable.</param>
        private void SetMultiSelectionMode(bool isMultiSelectionMode)
        {
            _isMultiSelectionMode = isMultiSelectionMode;
        }

        /// <summary>
        /// Clears hover state when mouse leaves or project changes.
        /// </summary>
        public void ClearHoverState()
        {
            // Clear hover state from currently hovered view
            if (_currentHoveredView != null)
            {
                // The view is told the last cached coordinates, which are -1 if it was never
                // hovered.
                _currentHoveredView.OnEntityHovered(false, _lastHoverX, _lastHoverY);
                _currentHoveredView = null;
            }
            
            // Reset hover cache state
            _lastHoveredSelectingId = 0;
            _lastHoverX = -1;
            _lastHoverY = -1;
        }

        /// <summary>
        /// Handles a selection request from external sources (e.g., TreeView).
        /// Multiple business entities = multi-selection mode, single business entity = single selection mode.
        /// </summary>
        /// <param name="selectedBusinessEntities">The business entities to select.</param>
        public void OnRequestSelection(IReadOnlyList<object> selectedBusinessEntities)
        {
            // This sends no SelectionChanged or PropertiesChanged callbacks, so an external
            // requester does not receive its own request back. Unknown business entities are
            // ignored.
            bool isMultiSelection = selectedBusinessEntities.Count > 1;
            
            // Set the appropriate selection mode
            SetMultiSelectionMode(isMultiSelection);
            
            // Clear existing selections silently
            ClearAllSelections(sendCallbacks: false);
            
            // Select the requested views by looking up their 3D view wrappers
            foreach (var businessEntity in selectedBusinessEntities)
            {
                if (_businessEntityToViewMap.TryGetValue(businessEntity, out var view))
                {
                    _selectedViews.Add(view);
                    view.OnEntitySelected(true);
                }
            }
        }

        #region Rendering Setup
        
        /// <summary>
        /// Ensures ultra-compact selecting setup is complete.
        /// </summary>
        private void EnsureSelectingSetup()
        {
            if (!_selectingSetupComplete)
            {
                SetupSelectingResources();
            }
        }
        
        /// <summary>
        /// Ultra-lightweight setup: Only create a 2D texture for pixel readback.
        /// </summary>
        private void SetupSelectingResources()
        {
            try
            {
                // Any earlier texture is deleted first, so recreating it on resize does not leak.
                CleanupSelectingResources();

                // Use current render target dimensions as fixed selecting-texture size
                var (texWidth, texHeight) = _stereonetControl.GetRenderTargetSize();
                _selectingTexWidth = texWidth;
                _selectingTexHeight = texHeight;

                // Create single 2D texture sized to render target
                _selectingColorTex = GL.GenTexture();
                GL.BindTexture(TextureTarget.Texture2D, _selectingColorTex);
                // RGB8 with no alpha holds exactly the 24 bits of an ID.
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgb8,  _selectingTexWidth, _selectingTexHeight, 0, 
                              PixelFormat.Rgb, PixelType.UnsignedByte, IntPtr.Zero);
                // Nearest filtering with clamp-to-edge keeps the texture from filtering between ID
                // values.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMinFilter.Nearest);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
                
                _selectingSetupComplete = true;
            }
            catch (Exception)
            {
                // Silent fallback - mouse selecting will be disabled
            }
        }

        /// <summary>
        /// Resizes only the selecting color texture to match current render target dimensions.
        /// </summary>
        private void EnsureSelectingTexture(int rtW, int rtH)
        {
            // Setup is retried when an earlier attempt failed, so picking can recover once GL is
            // ready.
            if (!_selectingSetupComplete || rtW != _selectingTexWidth || rtH != _selectingTexHeight)
            {
                SetupSelectingResources();
            }
        }
        
        /// <summary>
        /// Ultra-lightweight cleanup: Only 2D texture.
        /// </summary>
        private void CleanupSelectingResources()
        {
            if (_selectingColorTex != 0)
            {
                GL.DeleteTexture(_selectingColorTex);
                _selectingColorTex = 0;
            }

            // After cleanup, clicks and hover are ignored until setup runs again.
            _selectingSetupComplete = false;
        }
        #endregion

        /// <summary>
        /// Handlers are removed first so no event arrives during cleanup. This runs GL calls and
        /// needs a current context.
        /// </summary>
        public void Dispose()
        {
            _stereonetControl.MouseLeftButtonDown -= this.OnMouseClick;
            _stereonetControl.KeyDown -= this.OnKeyDown;
            _stereonetControl.MouseMove -= this.OnMouseMove;
            
            // Clear hover state before cleanup
            ClearHoverState();
            
            // Cleanup selecting resources
            CleanupSelectingResources();
        }
    }
}
