using System;
using System.Windows;

namespace BRASATEC.Windows.Application
{
    /// <summary>
    /// Opens the window of a view model: the Window class beside it whose name is the view model's
    /// without its trailing "Model" (AttributeInfoViewModel opens AttributeInfoView).
    /// </summary>
    public static class WindowViewLoadService
    {
        public static void ShowWindow(object viewmodel, bool modal, Window owner)
        {
            Type vmtype = viewmodel.GetType();
            if (!vmtype.FullName.EndsWith("ViewModel"))
                throw new ArgumentException("No window belongs to " + vmtype.FullName + ".");
            Type viewtype = vmtype.Assembly.GetType(vmtype.FullName.Substring(0, vmtype.FullName.Length - "Model".Length), true);

            Window window = (Window)Activator.CreateInstance(viewtype);
            window.DataContext = viewmodel;
            window.Owner = owner;
            if (modal)
                window.ShowDialog();
            else
                window.Show();
        }
    }
}
