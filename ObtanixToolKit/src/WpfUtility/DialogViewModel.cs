/*
 * Base view model that takes charge of a dialog window. Every constructor goes through the first
 * one, which makes the view model the window's DataContext and stores the window as View. The
 * other constructors then attach an owner: a WPF Window, a Windows Forms window through its native
 * handle, or the view passed to IUserInteraction.SetOwner. ShowDialog, Show and CloseWindow act on
 * the stored View, so they need an instance built with a non-null view.
 */
using System.Windows;
using System.Windows.Interop;

namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// Base viewModel for dialog boxes.
    /// </summary>
    public class DialogViewModel
    {
        public DialogViewModel(Window view)
        {
            if (view != null)
            {
                view.DataContext = this;
                View = view;
            }
        }
        public DialogViewModel(Window view, Window owner)
            : this(view)
        {
            if (view != null)
            {
                view.Owner = owner;
            }
        }
        public DialogViewModel(Window view, System.Windows.Forms.IWin32Window owner)
            : this(view)
        {
            // A Windows Forms owner is not a WPF Window, so ownership is set on the native window
            // handle through WindowInteropHelper.
            WindowInteropHelper helper = new WindowInteropHelper(view);
            // set the owner so minimize,maximize work as expected
            helper.Owner = owner.Handle;
            // center the dialog on the parent.
            int parentLeft = (owner as System.Windows.Forms.Control).Left;
            int parentWidth = (owner as System.Windows.Forms.Control).Width;
            int parentTop = (owner as System.Windows.Forms.Control).Top;
            int parentHeight = (owner as System.Windows.Forms.Control).Height;
            view.WindowStartupLocation = WindowStartupLocation.Manual;
            // Uses the view's explicit Width and Height. For example, a parent at Left 100 and
            // Width 800 with a 400-wide dialog gives Left = 100 + (800 - 400) / 2 = 300.
            view.Left = parentLeft + (parentWidth - view.Width) / 2;
            view.Top = parentTop + (parentHeight - view.Height) / 2;
            
        }
        public DialogViewModel(Window view, IUserInteraction userInteraction, bool setUserInteractionOwner = true)
            : this(view)
        {
            if (setUserInteractionOwner)
            {
                userInteraction.SetOwner(view);
            }
        }

        protected Window View { get; private set; }

        public Result ShowDialog()
        {
            View.ShowDialog();
            // DialogResult is a nullable bool, and only an explicit true counts as approved. A
            // false result and closing with no result both yield Canceled.
            return new Result(View.DialogResult == true);
        }
        public void Show()
        {
            View.Show();
            View.WindowState = WindowState.Normal;
        }
        public void CloseWindow()
        {
            View.Close();
        }

        public class Result
        {
            public Result(bool approved)
            {
                Approved = approved;
            }

            public bool Approved { get; private set; }
            public bool Canceled { get { return !Approved; } }
        }
    }

}
