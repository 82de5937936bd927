/*
 * Wraps one option item for display in a report list, together with a flag that the owning page
 * sets to show or hide an error image.
 */
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Services;

namespace Lightning.MAUI.Core.ViewModels.Reports
{
    public class ItemViewModel : BaseViewModel
    {
        private OptionItem _option;
        private bool _isErrorImageVisible;
        
        public OptionItem Option
        {
            get { return _option; }
            set
            {
                // SetProperty returns true only when the option actually changes, so the derived
                // SelectActionMessage is announced only then.
                if (SetProperty(ref _option, value))
                {
                    OnPropertyChanged(nameof(SelectActionMessage));
                }
            }
        }

        public bool IsErrorImageVisible
        {
            get => _isErrorImageVisible;
            set => SetProperty(ref _isErrorImageVisible, value);
        }

        public virtual string SelectActionMessage { get { return Option.OptionText; } }
    }
}
