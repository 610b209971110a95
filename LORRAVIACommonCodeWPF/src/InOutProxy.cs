/*
 * An invisible helper element that relays a value from its In property to its Out property inside
 * the visual tree, so one binding can feed another. In is copied to Out only while Out has a
 * Binding. When Out receives a value that is not local and differs from In, it resets itself back
 * to In.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using System.Windows.Media.TextFormatting;
namespace LORRAVIA.CommonCode_WPF
{
    public class InOutProxy : FrameworkElement

    { 
        public static readonly DependencyProperty InProperty =
                DependencyProperty.Register("In", typeof(object), typeof(InOutProxy),
                new FrameworkPropertyMetadata(
                    new PropertyChangedCallback((DependencyObject p, DependencyPropertyChangedEventArgs args) =>
                    {
                        // Without a Binding on Out, the new value is not copied, so setting In
                        // alone has no effect.
                        if (BindingOperations.GetBinding(p, OutProperty) != null)
                        {
                            if (p is InOutProxy proxy)
                            {
                                proxy.Out = args.NewValue;
                            }
                        }
                    })
                )
                {
                    BindsTwoWayByDefault = false,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
        public static readonly DependencyProperty OutProperty =
                DependencyProperty.Register("Out", typeof(object), typeof(InOutProxy), new FrameworkPropertyMetadata(
                    new PropertyChangedCallback((DependencyObject p, DependencyPropertyChangedEventArgs args) =>
                    {
                        // Only values whose base source is not Local are reverted. The reset is
                        // queued at DataBind priority on the current dispatcher. The != compares
                        // references, so a boxed number equal to In still triggers the reset.
                        if (DependencyPropertyHelper.GetValueSource(p, args.Property).BaseValueSource != BaseValueSource.Local)
                        {
                            if (p is InOutProxy proxy)
                            {
                                if (args.NewValue != proxy.In)
                                {
                                    Dispatcher.CurrentDispatcher.BeginInvoke(
                                        DispatcherPriority.DataBind,
                                        new Action(() => proxy.Out = proxy.In));
                                }
                            }
                        }
                    })
                )
                {
                    // Out binds two-way by default, so the value copied into it can flow back to
                    // its binding source.
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
        public InOutProxy()
        {
            // Hidden stops the proxy from drawing, though it still reserves layout space.
            Visibility = Visibility.Hidden;
        }
        public object In
        {
            get { return GetValue(InProperty); }
            set { SetValue(InProperty, value); }
        }
        public object Out
        {
            get { return GetValue(OutProperty); }
            set { SetValue(OutProperty, value); }
        }
       
    }
}
