/*
 * Provides a themed dialog window base and a style selector for header items. When its source is
 * initialized, the window copies header items from a DialogViewModelBase data context, merges the
 * shared styling dictionary and applies its window style. Each change to HasValidationError is
 * forwarded to the view model's HasViewValidationErrors. Subclasses override ValidateParameters to
 * block a confirmed close, and closing the window hands activation back to a loaded owner.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using LORRAVIA.CommonCode;

namespace LORRAVIA.CommonCode_WPF
{
    public class BaseWindow : ThemedWindow
    {
        /// <summary>
        /// Registered with a change callback, so a binding that sets this property also updates the
        /// view model.
        /// </summary>
        public static readonly DependencyProperty HasValidationErrorProperty =
            DependencyProperty.Register("HasValidationError", typeof(bool), typeof(BaseWindow), new PropertyMetadata(new PropertyChangedCallback(HasValidationErrorPropertyChanged)));
        
        public BaseWindow()
        {
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// The default accepts all input; the dialog containers call this only when validation is
        /// on and the dialog result is true.
        /// </summary>
        public virtual bool ValidateParameters()
        {
            return true;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            if (DataContext is DialogViewModelBase viewmodel)
            {
                HeaderItemsSource = viewmodel.HeaderItems;
            }

            ResourceDictionary dic = new ResourceDictionary();
            dic.Source = new Uri("pack://application:,,,/CommonCode_WPF;component/ControlsStyling.xaml");
            Resources.MergedDictionaries.Add(dic);
            // If the merged dictionary has no Style under this key, the cast yields null and the
            // window's Style is cleared.
            Style = Resources["ThemedWindowLORRAVIAStyle"] as Style;
        }

        public bool HasValidationError
        {
            get
            {
                return (bool)GetValue(HasValidationErrorProperty);
            }
            set
            {
                SetValue(HasValidationErrorProperty, value);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (Owner != null && Owner.IsLoaded)
            {
                Owner.Activate();
                Owner.Focus();
            }
        }

        private static void HasValidationErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseWindow window)
            {
                if(window.DataContext is DialogViewModelBase vm)
                {
                    vm.HasViewValidationErrors = (bool)e.NewValue;
                }
            }
        }
    }

    public class ThemedWindowHeaderItemContainerStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            var headerItem = item as BaseHeaderItemModel;
            var headerItemControl = container as HeaderItemControl;

            // A null item or container, or a key without a Style resource, falls back to the base
            // selector.
            return SelectStyle(headerItem, headerItemControl) ?? base.SelectStyle(item, container);
        }

        protected Style SelectStyle(BaseHeaderItemModel item, HeaderItemControl container)
        {
            return container?.TryFindResource(item?.ResourceKey) as Style;
        }
    }
}
