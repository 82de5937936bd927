using System.ComponentModel;

namespace Lightning.MAUI.Core.Model
{
    /// <summary>
    ///     Base class for all notify items
    /// </summary>
    public abstract class NotifyItemBase : INotifyPropertyChanged
    {
        /// <summary>
        ///     Handler for changed properties
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Raise when a property changed
        /// </summary>
        /// <param name="member">Name of the property</param>
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string member = "")
        {
            // Nothing is raised when no listener subscribed; called without an argument from a
            // property setter, member holds that property's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(member));
        }
    }
}
