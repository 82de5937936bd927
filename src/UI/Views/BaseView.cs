/*
 * Declares an empty generic view base constrained to BaseViewModel types.
 */
using Lightning.MAUI.Core.ViewModels;

namespace Lightning.MAUI.UI.Views;
public abstract class BaseView<TViewModel>
    where TViewModel : BaseViewModel
{
}
