/*
 * Hosts a dialog view model in a themed window and keeps the two closing paths in step. The view
 * model's Closing event closes the window, optionally after ValidateParameters approves a
 * confirmed result. The window's own Closing event calls the view model's Close. The shared
 * closeWasInvoked flag stops each path from triggering the other again. View models implementing
 * IResizableDialogViewModel set the window size through DialogWidth and DialogHeight change
 * notifications. The OK/Cancel variant repeats this wiring but allows resizing only when
 * isResizable is true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using LORRAVIA.CommonCode;

namespace LORRAVIA.CommonCode_WPF
{
    public partial class DialogContainerView : BaseWindow
    {
        /// <summary>
        /// Set by whichever side starts closing first; while it is true, later Closing events from
        /// either side do nothing. It is reset only when validation rejects a confirmed result.
        /// </summary>
        private bool closeWasInvoked;

        public DialogContainerView(DialogViewModelBase vm, bool validate = false, Window parentWindow = null)
        {
            
            if (parentWindow is not null)
            {
                this.Owner = parentWindow;
            }

            // DataContext is assigned before InitializeComponent, so the XAML bindings resolve
            // against vm from the start.
            this.DataContext = vm;

            void closingHandler(object o, EventArgs e)
            {
                if (!closeWasInvoked)
                {
                    // Set before Close so the window's Closing handler below sees it and does not
                    // call vm.Close back.
                    closeWasInvoked = true;
                    // When the dialog was confirmed but validation fails, the result is reset and
                    // the window stays open; closeWasInvoked is cleared.
                    if(vm.DialogResult && !ValidateParameters())
                    {
                        vm.InvalidateDialogResult();
                        closeWasInvoked = false;
                        return;
                    }
                    Close();
                }
            }

            void closingHandlerSimple(object o, EventArgs e)
            {
                if (!closeWasInvoked)
                {
                    closeWasInvoked = true;
                    Close();
                }
            }

            void resize()
            {
                // Runs later on the dispatcher and does nothing if the data context is no longer a
                // resizable view model by then.
                if(DataContext is IResizableDialogViewModel dialog)
                {
                    Width = dialog.DialogWidth;
                    Height = dialog.DialogHeight;
                }
            }

            void resizeHandler(object sender, PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    // A null property name reports that all properties changed, so it also
                    // triggers a resize.
                    case null:
                    case "DialogWidth":
                    case "DialogHeight":
                        // InvokeAsync queues the resize on the window's dispatcher instead of
                        // touching the window inside the notification; each matching change queues
                        // its own resize.
                        Dispatcher.InvokeAsync(resize);
                        break;

                    default:
                        break;
                }
            }

            // Only the validating handler checks DialogResult; with validate false, every Closing
            // from the view model closes the window.
            if (validate)
            {
                vm.Closing += closingHandler;
            }
            else
            {
                vm.Closing += closingHandlerSimple;
            }

            InitializeComponent();

            if (vm is IResizableDialogViewModel dialogvm)
            {
                ResizeMode = ResizeMode.CanResizeWithGrip;
                // Manual sizing makes the window use the Width and Height from the view model
                // instead of recomputing them from its content.
                SizeToContent = SizeToContent.Manual;
                resize();

                INotifyPropertyChanged inpc = vm;
                if (inpc is not null)
                {
                    inpc.PropertyChanged += resizeHandler;
                    // Unsubscribing on Closed keeps the view model's event from holding a
                    // reference to this window after it closes.
                    Closed += delegate (object a, EventArgs d)
                    {
                        inpc.PropertyChanged -= resizeHandler;
                    };
                }
            }
            // Close started from the window, for example by the title bar button. The flag is set
            // first, then the view model is asked to close, so any vm.Closing handler reached from
            // that call sees the flag and skips Close on a window that is already closing.
            Closing += (object o, CancelEventArgs m) =>
            {
                if (!closeWasInvoked)
                {
                    if (DataContext is DialogViewModelBase vmbase)
                    {
                        closeWasInvoked = true;
                        vmbase.Close();
                    }
                }
            };

        }
    }
    public partial class OKCancelDialogContainerView : BaseWindow
    {
        private bool closeWasInvoked;

        public OKCancelDialogContainerView(DialogViewModelBase vm, bool validate = false, Window parentWindow = null)
        {

            if (parentWindow is not null)
            {
                this.Owner = parentWindow;
            }

            this.DataContext = vm;

            void closingHandler(object o, EventArgs e)
            {
                if (!closeWasInvoked)
                {
                    closeWasInvoked = true;
                    // Same check as in DialogContainerView: a rejected confirmation keeps the
                    // window open and lets closing start again.
                    if (vm.DialogResult && !ValidateParameters())
                    {
                        vm.InvalidateDialogResult();
                        closeWasInvoked = false;
                        return;
                    }
                    Close();
                }
            }

            void closingHandlerSimple(object o, EventArgs e)
            {
                if (!closeWasInvoked)
                {
                    closeWasInvoked = true;
                    Close();
                }
            }

            void resize()
            {
                if (DataContext is IResizableDialogViewModel dialog)
                {
                    Width = dialog.DialogWidth;
                    Height = dialog.DialogHeight;
                }
            }

            void resizeHandler(object sender, PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case null:
                    case "DialogWidth":
                    case "DialogHeight":
                        Dispatcher.InvokeAsync(resize);
                        break;

                    default:
                        break;
                }
            }

            if (validate)
            {
                vm.Closing += closingHandler;
            }
            else
            {
                vm.Closing += closingHandlerSimple;
            }

            InitializeComponent();

            // Unlike DialogContainerView, this window becomes resizable only when the view model
            // also reports isResizable; otherwise it keeps its XAML sizing.
            if (vm is IResizableDialogViewModel dialogvm && dialogvm.isResizable)
            {
                ResizeMode = ResizeMode.CanResizeWithGrip;
                SizeToContent = SizeToContent.Manual;
                resize();

                INotifyPropertyChanged inpc = vm;
                if (inpc is not null)
                {
                    inpc.PropertyChanged += resizeHandler;
                    Closed += delegate (object a, EventArgs d)
                    {
                        inpc.PropertyChanged -= resizeHandler;
                    };
                }
            }
            Closing += (object o, CancelEventArgs m) =>
            {
                if (!closeWasInvoked)
                {
                    if (DataContext is DialogViewModelBase vmbase)
                    {
                        closeWasInvoked = true;
                        vmbase.Close();
                    }
                }
            };

        }
    }
}
