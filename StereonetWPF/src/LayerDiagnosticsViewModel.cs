/*
 * Exposes a draw layer's frame statistics for data binding. Each frame-draw event increments a
 * counter and stores the reported milliseconds as text, and each setter raises PropertyChanged.
 * Dispose detaches the handler.
 */
using StereonetRender.BaseRender;
using StereonetRender.SKRender;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace StereonetWPF;

public class LayerDiagnosticsViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Kept in a field so Dispose can remove the same delegate instance that was added; a new
    /// lambda would not unsubscribe.
    /// </summary>
    private readonly Action<long> _eventHandler;
    private readonly ResolvedDrawLayer<SKRenderContext> resolvedDrawLayer;

    public LayerDiagnosticsViewModel(ResolvedDrawLayer<SKRenderContext> resolvedDrawLayer)
    {
        this.resolvedDrawLayer = resolvedDrawLayer;
        _eventHandler = (t) =>
        {
            FrameDrawCounter++;
            LastFrameDrawTime = t.ToString();
        };
        this.resolvedDrawLayer.FrameDrawEventWithTimeInMilliSeconds += _eventHandler;
    }
    /// <summary>
    /// The runtime class name of the wrapped drawer, not its declared type.
    /// </summary>
    public string LayerType => resolvedDrawLayer.drawer.GetType().Name;
    private int _frameDrawCounter;
    public int FrameDrawCounter
    {
        get { return _frameDrawCounter; }
        set { _frameDrawCounter = value; PropertyChanged?.Invoke(this, new(nameof(FrameDrawCounter))); }
    }
    private string _lastFrameDrawTime;
    public string LastFrameDrawTime
    {
        get { return _lastFrameDrawTime; }
        set { _lastFrameDrawTime = value; PropertyChanged?.Invoke(this, new(nameof(LastFrameDrawTime))); }
    }
    public event PropertyChangedEventHandler? PropertyChanged;

    public void Dispose()
    {
        resolvedDrawLayer.FrameDrawEventWithTimeInMilliSeconds -= _eventHandler;
    }
}
