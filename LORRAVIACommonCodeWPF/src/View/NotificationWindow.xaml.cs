/*
 * Small popup shown at a given screen point, optionally with an arrow and an OK button, that
 * closes on a click or when it loses keyboard focus. It also closes when its animation completes,
 * unless it was told to stay until the user clicks. Its properties are plain values bound through
 * DataContext = this, so they are set before InitializeComponent loads the XAML.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace LORRAVIA.CommonCode_WPF.View;

public partial class NotificationWindow : Window
{
    private System.TimeSpan _shortTime = new TimeSpan(0, 0, 3);
    private System.TimeSpan _longTime = new TimeSpan(0, 0, 15);

    private bool _displayUntilUserClick;
    private bool is_closing;

    public NotificationWindow(System.Windows.Point top_left_corner, string Message, Window parent, string Header = "Error", bool displayUntilClick = false, bool ShowOKButton = false, bool ShowArrow = true)
    {
        if (parent != null)
        {
            this.Owner = parent;

            // need to convert parent's top left into DPI to window's DPI
            top_left_corner = PresentationSource.FromVisual(parent).CompositionTarget.TransformFromDevice.Transform(top_left_corner);
        }

        this.Header = Header;
        this.Message = Message;
        this.DataContext = this;

        this.LostKeyboardFocus += OnUserClickOrFocusLost;
        this.MouseUp += OnUserClickOrFocusLost;

        this.Left = top_left_corner.X;
        this.Top = top_left_corner.Y;

        this.OKIsVisible = ShowOKButton ? Visibility.Visible : Visibility.Collapsed;
        this.ArrowIsVisible = ShowArrow ? Visibility.Visible : Visibility.Collapsed;

        _displayUntilUserClick = displayUntilClick;

        InitializeComponent();

        this.Closing += NotificationWindow_Closing;
    }

    private void NotificationWindow_Closing(object sender, CancelEventArgs e)
    {
        // The named elements are unregistered as the window closes.
        this.UnregisterName("ArrowPath");
        this.UnregisterName("MainStackPanel");
        this.UnregisterName("MessageGrid");
    }

    void OnUserClickOrFocusLost(object sender, EventArgs e)
    {
        CloseWindow();
    }

    void AnimationCompleted(object sender, EventArgs e)
    {
        if (!_displayUntilUserClick)
        {
            CloseWindow();
        }
    }

    /// <summary>
    /// The is_closing flag ensures Close runs once even if a click, focus loss and animation end
    /// all fire.
    /// </summary>
    void CloseWindow()
    {
        if (!is_closing)
        {
            is_closing = true;
            this.Close();
        }
    }

    void OnContentRendered(object sender, EventArgs e)
    {
        // The arrow is lifted above the message grid by its height plus 25, e.g. a 60-high grid
        // gives a top margin of -85.
        ArrowPath.Margin = new Thickness(7, -MessageGrid.ActualHeight - 25, 0, 0);
        MainStackPanel.RenderTransformOrigin = new Point(0, this.ActualHeight);
    }

    public Visibility OKIsVisible { get; set; }
    public Visibility ArrowIsVisible { get; set; }
    public string Header { get; set; }
    public string Message { get; set; }
    /// <summary>
    /// 1 when the window waits for a click and 0 otherwise, exposed for bindings.
    /// </summary>
    public double SetFinalValue
    {
        get
        {
            return _displayUntilUserClick == false ? 0 : 1;
        }
    }
}
